/*
 * Validates the button parameter and then forwards it to PAG_N on the shared item selection
 * instance.
 */
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46441)]
    public class PagN : XDFunction
    {
        private PagNProperties _properties;

        public class PagNProperties : FunctionProperties
        {
            public override bool CanBeLoaded() => true;

            public override bool CanExecute() => true;
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // An invalid parameter shows a translated information box over the main window and
            // stops before PAG_N is reached.
            if (!Function.ValidadeFunctionParameter(buttonParameter, true, false))
            {
                MessageDG.ShowInfo(functionPanel.mainWindow, Constant.ApplicationName, Language.Translate(2066));
                return;
            }
            ItemsSelectionWT.GetInstance().PAG_N(buttonParameter);
        }

        public string GetFunctionName() => Language.Translate(46454);

        /// <summary>
        /// Creates the properties on first request and reuses them; both of their checks always
        /// pass.
        /// </summary>
        public FunctionProperties GetFunctionProperties() => _properties ?? (_properties = new PagNProperties());
    }
}
