/*
 * Registers a function that shows an information message about the .NET Framework 4.8 upgrade on
 * the active window. Its properties class overrides nothing from the base class.
 */
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.TestSoFunction)]
    public class TesteSoFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties()
        {
            return new TesteSoFunctionProperties();
        }

        public string GetFunctionName()
        {
            return "TESTE_SO";
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // The translated upgrade text is passed as the title, and the message from
            // FeatureSupport is passed as the body.
            MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), Language.Translate(LanguageIndex.UPGRADE_TO_NET48_NECESSARY), FeatureSupport.GetNet48UpgradeMessage());
        }

        private class TesteSoFunctionProperties : FunctionProperties
        {
        }
    }
}
