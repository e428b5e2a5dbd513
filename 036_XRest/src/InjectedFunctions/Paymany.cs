/*
 * Forwards to PAYMANY on the shared item selection instance. Its properties class is declared at
 * namespace level, always allows loading and execution, and is created once per function instance
 * on first request.
 */
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46445)]
    public class Paymany : XDFunction
    {
        private PaymanyProperties _properties;

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter) => ItemsSelectionWT.GetInstance().PAYMANY();

        public string GetFunctionName() => Language.Translate(46456);

        public FunctionProperties GetFunctionProperties() => _properties ?? (_properties = new PaymanyProperties());
    }
    public class PaymanyProperties : FunctionProperties
    {
        public override bool CanBeLoaded() => true;

        public override bool CanExecute() => true;
    }
}
