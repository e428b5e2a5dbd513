using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The direct debit mandate dialog of a bank account (CustomerDirectDebitDialog, from the bank
    /// account screen): a new mandate on the account, or the one given, edited in place; Save
    /// checks it, and the bank account screen keeps it (BankAccountViewModel.SetDirectDebit) until
    /// the account is saved.
    /// </summary>
    public class CustomerDirectDebitViewModel : BindableBase
    {
        private CustomerDirectDebit _directDebit;

        public CustomerDirectDebitViewModel(BankAccount bankAccount)
        {
            DirectDebit = new CustomerDirectDebit { BusinessAccountId = bankAccount.Id, DateOfSignature = DateTime.Today, IsNew = true };
        }

        public CustomerDirectDebit DirectDebit
        {
            get { return _directDebit; }
            set { _directDebit = value; RaisePropertyChanged("DirectDebit"); }
        }

        /// <summary>A mandate needs its id and the customer who signed it.</summary>
        public bool Save()
        {
            if (string.IsNullOrWhiteSpace(_directDebit.MandateId) || string.IsNullOrWhiteSpace(_directDebit.EntityKeyId))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(38407));
                return false;
            }
            return true;
        }
    }
}
