using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    /// <summary>
    /// Same rule as TableProperties: table selection or administrator permission is required.
    /// </summary>
    public class TableNProperties : FunctionProperties
    {
        /// <summary>
        /// Unable to execute message
        /// </summary>
        private string _unableToExecuteMessage;

        /// <summary>
        /// Can this function be loaded this time
        /// </summary>
        /// <returns>Always true</returns>
        public override bool CanBeLoaded()
        {
            return true;
        }

        /// <summary>
        /// Can this function be executed?
        /// </summary>
        /// <returns>True if yes, false if no</returns>
        public override bool CanExecute()
        {
            // Get current employee
            UserBE emp = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
            // When the current employee is not in the list, execution is allowed without a check.
            if (emp != null)
            {
                // Check if user has permissions
                if (!Function.ValidatePermission(emp, "xdpos_operations_tableselection") && !Function.ValidatePermission(emp, Permission.Administrator))
                {
                    _unableToExecuteMessage = Language.Translate(LanguageIndex.YouCantDoThis);
                    return false;
                }
            }
            // Cleared on success so that an earlier refusal message does not remain.
            _unableToExecuteMessage = "";

            return true;
        }

        /// <summary>
        /// Gets the message reason for not being able to execute this function
        /// </summary>
        public override string UnableToExecuteMessage
        {
            get
            {
                return _unableToExecuteMessage;
            }
        }
    }
}
