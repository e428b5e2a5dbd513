/*
 * Function that opens a CashierManagementView built on a new CashierManagementViewModel; the view
 * is built and not kept. Its properties are created once and reused, and refuse execution while
 * the global employee number is zero or below, using message code 10170 just as the Cashier
 * function does.
 */
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46946)]
    public class CashierManagement : XDFunction
    {
        CashierManagementProperties _properties;

        public void ExecuteFunction(XRest.ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // The button parameter and the panel are not used.
            new XRest.UI_Forms.CashierManagementView(new CashierManagementViewModel());
        }

        public string GetFunctionName()
        {
            return Language.Translate(46961);
        }

        public FunctionProperties GetFunctionProperties()
        {
            return _properties ?? (_properties = new CashierManagementProperties());
        }

        public class CashierManagementProperties : FunctionProperties
        {
            private string _unableToExecuteMessage;

            public override bool CanBeLoaded()
            {
                return true;
            }

            public override bool CanExecute()
            {
                if (GlobalVars.GlobalEmployeeNumber <= 0)
                {
                    _unableToExecuteMessage = Language.Translate(10170);
                    return false;
                }
                else
                {
                    // Cleared on success so an earlier refusal message is not reported later.
                    _unableToExecuteMessage = "";
                }
                return true;
            }

            public override string UnableToExecuteMessage => _unableToExecuteMessage;
        }
    }
}
