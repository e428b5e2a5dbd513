using RalnoRa.Framework;

namespace RalnoRa.ViewModel
{
    public partial class CashierManagementViewModel
    {
        /// <summary>
        /// Recomputes what the selected session allows: printing any selected session, closing an
        /// open one, and editing the declared values of a closed one (for users holding the edit
        /// permission when permissions are checked).
        /// </summary>
        private void UpdatePermissions()
        {
            var session = SelectedCashierSession;
            bool closed = session != null && session.EndDate.HasValue;

            CanPrintSession = session != null;
            CanCloseSession = session != null && !closed;
            CanEditDeclaredValuesInSession = closed
                && (!_shouldValidatePermission
                    || (SystemSettings.CurrentUser != null && SystemSettings.CurrentUser.CheckActionPermission(_permissionToValidate)));

            RaisePropertyChanged("CanPrintSession");
            RaisePropertyChanged("CanCloseSession");
            RaisePropertyChanged("CanEditDeclaredValuesInSession");
        }
    }
}
