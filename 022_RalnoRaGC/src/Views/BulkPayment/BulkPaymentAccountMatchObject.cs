/*
 * Acts as the wizard data object for the bulk-payment step where each entity gets a bank account.
 * SetEntityKeys must run first: it loads every bank account once, builds one AccountMatching row
 * per known entity key and raises PropertyChanged so the bound view refreshes. The wizard then
 * calls CreateNew to get a BulkPaymentAccountMatchView bound to this object. That view calls
 * IsValid before moving on. SetPaymentTypeMechanishm stores the payment mechanism code that
 * IsCheck and IsBankTransfer compare against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.BulkPayment
{
    public class BulkPaymentAccountMatchObject : IWizardObject, INotifyPropertyChanged
    {
        string _keyId;

        List<BankAccount> _accounts;

        string _paymentTypeMechanism;

        List<AccountMatching> _accountMatching;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public BulkPaymentAccountMatchObject(WizardBarItem barItem)
        {
            _keyId = barItem.KeyId;

            this.BarItem = barItem;
        }

        #endregion

        public string KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                _keyId = value;
            }
        }

        public WizardBarItem BarItem
        {
            get;
            set;
        }

        /// <summary>
        /// Compares the stored code with the name of the CH enum member, so the mechanism must be
        /// passed in exactly that spelling.
        /// </summary>
        public bool IsCheck
        {
            get
            {
                return _paymentTypeMechanism == RalnoRa.Utils.PaymentMechanism.CH.ToString();
            }
        }

        public bool IsBankTransfer
        {
            get
            {
                return _paymentTypeMechanism == RalnoRa.Utils.PaymentMechanism.MB.ToString();
            }
        }

        public List<AccountMatching> AccountMatching
        {
            get
            {
                return _accountMatching;
            }
        }

        /// <summary>
        /// Stops at the first row with no real account chosen (the -1 placeholder or 0). It shows
        /// one error message and returns false. An empty list is valid.
        /// </summary>
        public bool IsValid()
        {
            bool result = true;
            foreach (AccountMatching item in _accountMatching)
            {
                if (item.AccountId <= 0)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41021), Language.Translate(41061));
                    result = false;
                    break;
                }
            }
            return result;
        }

        #region IWizardObject Members

        public Type GetSlideType()
        {
            return typeof(BulkPaymentAccountMatchView);
        }

        public IWizardSlide CreateNew()
        {
            return new BulkPaymentAccountMatchView(this.KeyId, this);
        }

        #endregion

        /// <summary>
        /// Rebuilds the matching list from scratch on every call. Keys not found in the global
        /// entity dictionary are skipped without any message.
        /// </summary>
        public void SetEntityKeys(List<string> entityKeys)
        {
            _accountMatching = new List<AccountMatching>();

            BankAccountPresenter presenter = new BankAccountPresenter(BankAccountType.BankAccounts);
            try
            {
                // If loading fails, the list becomes empty, so each row gets only the placeholder
                // and stays at -1 until the user picks an account.
                _accounts = (List<BankAccount>)presenter.GetAll(BankAccountType.BankAccounts);
            }
            catch (Exception)
            {
                _accounts = new List<BankAccount>();
            }

            foreach (string entityKey in entityKeys)
            {
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entityKey))
                {
                    AccountMatching matching = new AccountMatching { Entitykey = entityKey, AccountId = 0 };

                    matching.Accounts = new List<BankAccount>(_accounts.Where(x => x.EntityKeyId == entityKey));

                    // The placeholder with id -1 always sits at index 0, ahead of the entity's own
                    // accounts.
                    matching.Accounts.Insert(0, new BankAccount { Id = -1, Description = Language.Translate(41062) });

                    // A count of 2 means exactly one real account, which is chosen automatically.
                    // For example, an entity whose only account has id 7 yields [-1, 7] and
                    // AccountId 7. With three accounts the count is 4, so AccountId stays -1 and
                    // the user must pick one.
                    if (matching.Accounts.Count == 2)
                    {
                        matching.AccountId = matching.Accounts[1].Id; // Should be the index 1 (Should be the account 0)
                    }
                    else
                    {
                        matching.AccountId = -1;
                    }

                    matching.EntityDescription = GlobalVars.GlobalDictionaryEntities[entityKey].Name;

                    _accountMatching.Add(matching);
                }
            }

            RaisePropertyChanged("AccountMatching");
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only stores the value and raises no change event. The view raises IsBankTransfer itself
        /// when the slide loads.
        /// </summary>
        public void SetPaymentTypeMechanishm(string mechanism)
        {
            _paymentTypeMechanism = mechanism;

        }
    }
}
