/*
 * Function that calls BR_CANCELAR_ULTIMO on the current ItemsSelectionWT instance, but only on
 * Brazil setups; elsewhere execution does nothing. Its properties, created once and cached, refuse
 * execution when the active employee has neither the delete-document permission nor the
 * void-invoice permission.
 */
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46435)]
    public class BRCancelLast : XDFunction
    {
        BRCancelLastProperties _properties;

        public void ExecuteFunction(XRest.ItemsSelectionWT functionPanel, string buttonParameter)
        {
            if (GlobalVars.GlobalIsBrazil)
            {
                // Uses the instance from GetInstance, not the functionPanel argument.
                ItemsSelectionWT.GetInstance().BR_CANCELAR_ULTIMO();
            }
        }

        public string GetFunctionName()
        {
            return Language.Translate(46448);
	    }

        public FunctionProperties GetFunctionProperties()
        {
            return _properties ?? (_properties = new BRCancelLastProperties());
        }

        public class BRCancelLastProperties : FunctionProperties
        {
            private string _unableToExecuteMessage;

            public override bool CanBeLoaded()
            {
                return true;
            }

            public override bool CanExecute()
            {
                // Looks up the employee whose Id equals the global employee number.
                var activeUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);

                // If no employee matches, the check passes. Only a found employee who lacks both
                // permissions is refused.
                if (activeUser != null && !Function.ValidatePermission(activeUser, "xdpos_operations_deletedocument") && !Function.ValidatePermission(activeUser, Permission.AllowVoidInvoice))
                {
                    _unableToExecuteMessage = Language.Translate(57);
                    return false;
                }

                // Cleared on success so an earlier refusal message is not reported later.
                _unableToExecuteMessage = "";
                return true;
            }

            public override string UnableToExecuteMessage => _unableToExecuteMessage;
        }
    }
}
