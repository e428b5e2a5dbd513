using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest.InjectedFunctions
{
    public class UnlockCashierProperties : FunctionProperties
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
            // An employee number of zero or less means nobody is logged in.
            if (GlobalVars.GlobalEmployeeNumber <= 0)
            {
                _unableToExecuteMessage = Language.Translate(LanguageIndex.NO_USER_LOGGED_IN);
                return false;
            }

            // Requires the unlock cashier permission of the current user.
            if (!SystemSettings.CurrentUser.CheckActionPermission("xdpos_operations_unlockcashieraccount"))
            {
                _unableToExecuteMessage = Language.Translate(LanguageIndex.YouCantDoThis);
                return false;
            }
            // Cleared on success so that an earlier refusal is not shown.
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
