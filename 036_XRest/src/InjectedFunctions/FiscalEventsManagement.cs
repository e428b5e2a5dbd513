/*
 * Opens the fiscal event management view and is loaded only when the global Brazil flag is set;
 * once loaded, it can always run. ExecuteFunction wires a fresh view model into a new view and
 * discards the view reference. The properties object is created on first request and reused.
 */
using XRest.ViewModel.Brazil;
using XRest.UI_Forms.Brazil;
using RalnoRa.Utils;

namespace XRest.InjectedFunctions
{
    [FunctionDescription("Função responsável pelo gerenciamento de eventos fiscais.")]
    public class FiscalEventsManagement : XDFunction
    {
        private FiscalEventsManagementProperties _properties;

        public class FiscalEventsManagementProperties : FunctionProperties
        {
            public override bool CanBeLoaded() => GlobalVars.GlobalIsBrazil;

            public override bool CanExecute() => true;
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            var viewModel = new FiscalEventsManagementViewModel();
            _ = new FiscalEventsManagementView(viewModel);
        }

        public string GetFunctionName() => "FISCAL_EVENT_MANAGER";

        public FunctionProperties GetFunctionProperties() => _properties ??= new FiscalEventsManagementProperties();
    }
}
