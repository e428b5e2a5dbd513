/*
 * Holds the choices made on the setup step of a bulk payment wizard: payment type, bank account,
 * document type, series, and whether a SEPA document is produced. The constructor builds the
 * option lists from global lists and a bank account provider, then preselects defaults. The
 * payment type and bank account lists each start with a placeholder entry. Changing the payment
 * type rebuilds the bank account list through FillBankAccounts, raises property change
 * notifications, and fires AccountMatchChangedEvent. The wizard gets the view from CreateNew, and
 * that view calls IsValid before it allows navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace RalnoRa.GC.Views.BulkPayment
{
    public class BulkPaymentSetupObject : IWizardObject, INotifyPropertyChanged
    {
        string _keyId;

        /// <summary>
        /// Defaults to five minutes after the moment the object is built.
        /// </summary>
        private DateTime _createDate = System.DateTime.Now.AddMinutes(Convert.ToDouble(5));

        List<BankAccount> _bankAccounts;
        BankAccount _selectedBankAccount;
        List<PaymentTypeBE> _paymentTypes;
        PaymentTypeBE _selectedPaymentType;
        XConfigDocumentsSeriesBE _selectedSeries;
        XConfigDocumentsTypesBE _selectedDocType;
        List<XConfigDocumentsTypesBE> _documentTypesList;
        List<XConfigDocumentsSeriesBE> _documentSeriesList;
        bool _generateSepaDocument;

        /// <summary>
        /// Public delegate field, fired with null event args after the bank account or payment type
        /// is set.
        /// </summary>
        public EventHandler AccountMatchChangedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public BulkPaymentSetupObject(WizardBarItem barItem)
        {
            this._keyId = barItem.KeyId;
            this.BarItem = barItem;
            _paymentTypes = new List<PaymentTypeBE>();
            // Placeholder with Id 0, which IsValid rejects, so a real type must be picked before
            // moving on.
            _selectedPaymentType = new PaymentTypeBE() { Id = 0, Description = Language.Translate(33975) };
            this._paymentTypes.Add(_selectedPaymentType);
            // Only the NU, CH and TB mechanisms are offered, grouped in that order after the
            // placeholder; other entries in the global list are left out.
            this._paymentTypes.AddRange(GlobalVars.GlobalListPaymentType.FindAll(x => x.PaymentMechanism == PaymentMechanism.NU.ToString()));
            this._paymentTypes.AddRange(GlobalVars.GlobalListPaymentType.FindAll(x => x.PaymentMechanism == PaymentMechanism.CH.ToString()));
            this._paymentTypes.AddRange(GlobalVars.GlobalListPaymentType.FindAll(x => x.PaymentMechanism == PaymentMechanism.TB.ToString()));

            // A series qualifies only if it is neither rectifying nor inactive; when offline it
            // must also be in the terminal's offline series list.
            _documentSeriesList = GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Rectifying && !x.Inactive && (GlobalVars.IsOffline ? TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
            List<XConfigDocumentsTypesBE> list = GlobalVars.GlobalListXConfigDocumentsTypes;
            // Only active document types with DocumentType 2 and InvoiceType "PF" are offered.
            _documentTypesList = list.Where(doc => doc.DocumentType == 2 && doc.Inactive == false && doc.InvoiceType == "PF").ToList();

            if (_documentSeriesList.Count > 0)
            {
                // Prefer the terminal's default series and fall back to the first in the list; if
                // the list is empty, the selection stays null and IsValid blocks the step.
                _selectedSeries = _documentSeriesList.FirstOrDefault(x => x.Id == TerminalConfiguration.DefaultSerieId);

                if (_selectedSeries == null)
                {
                    _selectedSeries = _documentSeriesList[0];
                }
            }
            if (_documentTypesList.Count > 0)
            {
                _selectedDocType = _documentTypesList[0];
            }

            // Initial list holds the Banco-type accounts, with a placeholder of Id -1 inserted at
            // index 0 and selected.
            BankAccountProvider provider = new BankAccountProvider();
            _bankAccounts = provider.GetAll(BankAccountType.Banco);

            _selectedBankAccount = new BankAccount() { Id = -1, Description = Language.Translate(41105) };
            _bankAccounts.Insert(0, _selectedBankAccount);

            // Loads the stored SEPA flag, defaulting to false when nothing is saved.
            _generateSepaDocument = ConfigHelper.Load<bool>("GenerateSepaDocument", string.Empty, false);
        }
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        public bool IsBankTransfer
        {
            get
            {
                if (_selectedPaymentType != null) return _selectedPaymentType.PaymentMechanism == PaymentMechanism.TB.ToString();
                return false;
                

            }
        }

        public bool HasBankAccount
        {
            get 
            {
                // False for the -1 placeholder, because only a positive Id counts as a chosen
                // account, and also false for any mechanism other than TB.
                return IsBankTransfer && _selectedBankAccount != null && _selectedBankAccount.Id > 0;
            }
        }

        public bool GenerateSepaDocument
        {
            get
            {
                return _generateSepaDocument;
            }
            set
            {
                _generateSepaDocument = value;
                // Saved on every set, so the next setup object starts from this value.
                ConfigHelper.Save<bool>("GenerateSepaDocument",string.Empty,_generateSepaDocument, false);
            }
        }

        /// <summary>
        /// Constant, yet it is still included in the notifications raised when the payment type
        /// changes.
        /// </summary>
        public bool RequiresBankAccount => true;

        public List<BankAccount> BankAccounts
        {
            get { return _bankAccounts; }
        }

        public BankAccount SelectedBankAccount
        {
            get
            {
                return _selectedBankAccount;
            }
            set
            {
                _selectedBankAccount = value;
                if (AccountMatchChangedEvent != null)
                    AccountMatchChangedEvent(this, null);
                RaisePropertyChanged("HasBankAccount");
            }
        }

        public List<PaymentTypeBE> PaymentTypes
        {
            get { return _paymentTypes; }
        }

        public PaymentTypeBE SelectedPaymentType
        {
            get {
                return _selectedPaymentType;
            }
            set {
                // The value must not be null, because FillBankAccounts reads its PaymentMechanism.
                // The list is rebuilt before the notifications so that bound controls read the new
                // list.
                _selectedPaymentType = value;
                FillBankAccounts();
                RaisePropertyChanged("IsBankTransfer");
                RaisePropertyChanged("RequiresBankAccount");
                RaisePropertyChanged("HasBankAccount");
                if (AccountMatchChangedEvent != null)
                    AccountMatchChangedEvent(this, null);
            }
        }

        /// <summary>
        /// Discards the previous list and selection and starts again with a fresh -1 placeholder.
        /// For CC, business accounts of Type 1 are copied in as BankAccount entries. For NU, only
        /// the placeholder remains. Any other mechanism, such as CH or TB, gets the Banco accounts
        /// from the provider.
        /// </summary>
        void FillBankAccounts()
        {
            _selectedBankAccount = new BankAccount() { Id = -1, Description = Language.Translate(41105) };

            _bankAccounts = new List<BankAccount>();
            _bankAccounts.Add(_selectedBankAccount);

            if (_selectedPaymentType.PaymentMechanism == PaymentMechanism.CC.ToString())
            {
                List<BusinessAccount> businessAccounts = RalnoRa.Utils.GlobalVars.GlobalListBusinessAccount.FindAll(x => x.Type == 1);
                foreach (BusinessAccount account in businessAccounts)
                {
                    BankAccount _account = new BankAccount { Id = account.Id, Description = account.Description };
                    _bankAccounts.Add(_account);
                }
            }
            else if (_selectedPaymentType.PaymentMechanism != PaymentMechanism.NU.ToString())
            {
                BankAccountProvider provider = new BankAccountProvider();
                _bankAccounts.AddRange(provider.GetAll(BankAccountType.Banco));
            }

            // Both are raised so bound controls show the new list and the reset selection.
            RaisePropertyChanged("SelectedBankAccount");
            RaisePropertyChanged("BankAccounts");
        }


        public XConfigDocumentsSeriesBE SelectedSeries
        {
            get { return _selectedSeries; }
            set
            {
                _selectedSeries = value;
            }
        }

        public XConfigDocumentsTypesBE SelectedDocType
        {
            get { return _selectedDocType; }
            set
            {
                _selectedDocType = value;
            }
        }



        public List<XConfigDocumentsTypesBE> DocumentTypesList
        {
            get
            {
                return _documentTypesList;
            }
        }

        public List<XConfigDocumentsSeriesBE> DocumentSeriesList
        {
            get
            {
                return _documentSeriesList;
            }
        }


        /// <summary>
        /// Checks in this order: document type, series, payment type, then the Id 0 placeholder. It
        /// shows a warning for the first failure only and returns false. The bank account is not
        /// checked.
        /// </summary>
        public bool IsValid()
        {
            if (_selectedDocType == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41106));
                return false;
            }

            if (_selectedSeries == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41107));
                return false;
            }

            if (_selectedPaymentType == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41108));
                return false;
            }
            if (_selectedPaymentType.Id == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41109));
                return false;
            }

            return true;
        }

        #region Wizard Object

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

        public Type GetSlideType()
        {
            return typeof(Views.BulkPayment.BulkPaymentSetupView);
        }

        /// <summary>
        /// Passes this object in, and the view uses it as its data context and Result.
        /// </summary>
        public IWizardSlide CreateNew()
        {
            return new BulkPaymentSetupView(this.KeyId, this);
        }

        #endregion

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }



        /// <summary>
        /// The selected payment type must not be null. Returns true only for TB or CH with a
        /// positive-Id account and GenerateSepaDocument on. For example, CH with account Id 5 and
        /// SEPA off gives false, and NU always gives false.
        /// </summary>
        public bool needsAccountMatching()
        {
            if (_selectedPaymentType.PaymentMechanism == PaymentMechanism.TB.ToString() || _selectedPaymentType.PaymentMechanism == PaymentMechanism.CH.ToString())
                {
                if (SelectedBankAccount.Id > 0) return GenerateSepaDocument;
            }
            return false;
        }


    }
}
