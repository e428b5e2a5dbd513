/*
 * Opens the view for managing invalidated fiscal numbers and builds its view model with a null
 * argument. The function is loaded only when the global Brazil flag is set, and it can run only
 * while an employee number above zero is set.
 */
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription("Função responsável pelo gerenciamento de numerações fiscais inutilizadas.")]
    public class FiscalNumberInvalidationFunction : XDFunction
    {
        private FiscalNumberInvalidationProperties _properties;

        public class FiscalNumberInvalidationProperties : FunctionProperties
        {
            public override bool CanBeLoaded() => GlobalVars.GlobalIsBrazil;

            public override bool CanExecute()
            {
                // A zero or negative employee number blocks execution. The translated refusal goes
                // into the field below, which starts empty and is written only here.
                if (GlobalVars.GlobalEmployeeNumber <= 0)
                {
                    _unableToExecuteMessage = Language.Translate(10170);
                    return false;
                }

                return true;
            }

            public override string UnableToExecuteMessage => _unableToExecuteMessage;
            private string _unableToExecuteMessage = string.Empty;
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
            => new UI_Forms.Brazil.FiscalNumberInvalidationView(new ViewModel.Brazil.FiscalNumberInvalidationViewModel(null));

        public string GetFunctionName() => "FISCAL_INUTILIZATION_MANAGER";

        public FunctionProperties GetFunctionProperties() => _properties ??= new FiscalNumberInvalidationProperties();
    }
}
