using System.Collections.Generic;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Helpers
{
    /// <summary>
    /// Asks the user, in the password dialog, for the password of a business account (cashier):
    /// true only when the dialog accepted the account's password.
    /// </summary>
    public class BusinessAccountPasswordRequester : IBusinessAccountPasswordRequester
    {
        public bool RequestPassword(BusinessAccount businessAccount)
        {
            var request = new PasswordSelectionEventArgs(new List<string> { businessAccount.Password });
            var view = new PasswordSelectionView(new PasswordSelectionViewModel(request));
            return view.ShowDialog() == true;
        }
    }
}
