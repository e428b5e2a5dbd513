/*
 * Shows any active protection warnings on the main window and then opens the options dialog there.
 * It is loaded only for the client country codes 244, 351 and 258 and, once loaded, can always
 * run. A new properties object is built on each request.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(47140)]
    public class SaftFunction : XDFunction
    {
        public class SaftProperties : FunctionProperties
        {
            public override bool CanBeLoaded() => SolroMex.ClientCountryCode is 244 or 351 or 258;

            public override bool CanExecute() => true;

            public override string UnableToExecuteMessage => Language.Translate(47141);
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            Function.ShowActiveProtectionWarnings(functionPanel.mainWindow);

            var saftProcessor = new UI_Forms.SaftOptionsUI(functionPanel.mainWindow);
        }

        public string GetFunctionName() => "SAFT";

        public FunctionProperties GetFunctionProperties() => new SaftProperties();
    }
}
