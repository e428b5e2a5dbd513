/*
 * Editor view model for a single PaymentTypeBE: it loads, creates, validates, saves, deletes and
 * steps through payment types via PaymentTypePresenter. The record being edited is a JSON deep
 * copy held in _paymentType. Flags bound to the view (SendToCheckingAccountEnabled,
 * ValidForBusinessAccount, InvalidForBankTransfers, the account list to show) are derived on each
 * read from PaymentMechanism and IssueDirectDebit. The setters that change these values, and
 * RaiseProperties, raise the notifications the view depends on. Shared state ties the pieces
 * together: _isnew decides the permission action and save messages, _currentIndex drives
 * navigation and CanExecute, and _isModel changes how KeyId behaves.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class PaymentTypeViewModel : EntityViewModel<PaymentTypeBE>
    {
        public override string ColumnGenerator => "columnGeneratorStyleWithWidth";

        PaymentTypeBE _paymentType;
        /// <summary>
        /// _whithoutDocuments is recomputed from the presenter whenever PaymentType is set; when
        /// false, CanDeletePaymentType refuses deletion.
        /// </summary>
        bool _isnew, _whithoutDocuments = true;
        readonly PaymentTypePresenter _presenter = new PaymentTypePresenter();
        /// <summary>
        /// _currentIndex is a position in the presenter's payment type list, compared with
        /// LastPaymentTypeIndex by navigation and CanExecute.
        /// </summary>
        int _currentIndex;
        /// <summary>
        /// Set by UpdateModel when the object comes in as an entity model. While it is true, a
        /// KeyId for an unknown id renumbers the current object instead of replacing it.
        /// </summary>
        bool _isModel;
        private List<DocumentCurrencyBE> _currencyList;
        private List<BusinessAccount> _businessBankAccounts;
        private List<BusinessAccount> _businessCashierAccounts;
        private Dictionary<string, string> _paymentModeImages;

        public PaymentTypeViewModel() : this(false) { }

        public PaymentTypeViewModel(bool forEntityList)
        {
            this.AllowMultipleInstances = true;
            this.SupportsNavigation = true;
            _currencyList = new List<DocumentCurrencyBE>();
            // The Id 0 entry stands for "no currency"; SaveEntity swaps a CurrencyId of 0 for the
            // global currency before saving.
            _currencyList.Add(new DocumentCurrencyBE { Id = 0, Description = Language.Translate(45083) });
            _currencyList.AddRange(GlobalVars.GlobalCurrencyList);

            _businessBankAccounts = new List<BusinessAccount>();
            _businessBankAccounts.Add(new BusinessAccount { Id = 0, Name = Language.Translate(14053) });
            // The bank list holds only accounts of Type 2, after an Id 0 placeholder.
            _businessBankAccounts.AddRange(GlobalVars.GlobalListBusinessAccount.FindAll(x => x.Type == 2));

            _businessCashierAccounts = new List<BusinessAccount>();
            _businessCashierAccounts.Add(new BusinessAccount { Id = 0, Name = Language.Translate(14053) });
            _businessCashierAccounts.Add(new BusinessAccount { Id = -1, Name = Language.Translate(45084) });
            // The cashier list holds accounts of Type 2 or lower, after two placeholders with Id 0
            // and Id -1.
            _businessCashierAccounts.AddRange(GlobalVars.GlobalListBusinessAccount.FindAll(x => x.Type <= 2));

            // Imagens dos modos de pagamento
            _paymentModeImages = new Dictionary<string, string>();
            // Registers 15 images, keyed "0.png" through "14.png", so PaymentTypeImagePath
            // resolves only names of that form.
            for (int i = 0; i <= 14; i++)
            {
                _paymentModeImages.Add(i + ".png", Resources.ResourceManager.GetUri("Images/paymentstypes/" + i + ".png").OriginalString);
            }
        }

        public bool MBReferenceServiceModuleActive
        {
            get { return SolroMex.IsModuleActive(LicenseModules.MBReferenceServiceModule); }
        }

        public PaymentTypeBE PaymentType
        {
            get { return _paymentType; }
            set
            {
                // The edit lock is reset and then checked again for the incoming id, but only when
                // the user has any permission.
                this.IsBeingEdited = false;
                if (this.Permission.Any)
                {
                    base.CheckModelEdition(value.Id);
                }

                // The serialize/deserialize round trip produces a separate instance, so edits
                // touch the copy and not the object passed in.
                _paymentType = JsonConvert.DeserializeObject<PaymentTypeBE>(JsonConvert.SerializeObject(value));
                _whithoutDocuments = !_presenter.HasDocumentsAssociated(_paymentType.Id);
                // _currentIndex is recomputed for the new record; the navigation methods then
                // overwrite it with the index they used.
                _currentIndex = _presenter.GetPaymentTypeIndex(_paymentType);
                if (_isModel)
                {
                    _isModel = false;
                }
                RaiseProperties();
                // Notifications are raised before the base class receives the copy through
                // SetModel.
                base.SetModel(_paymentType);
            }
        }
        public string PaymentMechanism
        {
            get
            {
                return _paymentType.PaymentMechanism;
            }
            set
            {
                _paymentType.PaymentMechanism = value;
                // Choosing CC always forces SendToCheckingAccount on. Any other mechanism forces
                // it off, overwriting whatever the user had chosen.
                if (value.Equals(RalnoRa.Utils.PaymentMechanism.CC.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    _paymentType.SendToCheckingAccount = true;
                }
                else
                {
                    _paymentType.SendToCheckingAccount = false;
                }
                RaisePropertyChanged("PaymentType");
                // These properties all read PaymentMechanism, so the view must re-query them.
                RaisePropertyChanged("SendToCheckingAccountEnabled");
                RaisePropertyChanged("ValidForBusinessAccount");
                RaisePropertyChanged("InvalidForBankTransfers");
                RaisePropertyChanged("BusinessCashierAccounts");
            }
        }

        public string PaymentTypeImage
        {
            get
            {
                if (_paymentType != null)
                {
                    if (string.IsNullOrEmpty(_paymentType.ImageName))
                    {
                        // With no stored image name the default is the id: Id 3 gives "3.png",
                        // while Id 20 gives "20.png", which has no entry in the image map.
                        return _paymentType.Id.ToString() + ".png";
                    }

                    return _paymentType.ImageName;
                }

                return string.Empty;
            }

            set
            {
                if (_paymentType != null)
                {
                    _paymentType.ImageName = value;
                }

                // Only the resolved path is announced; PaymentTypeImage itself is not re-raised.
                RaisePropertyChanged("PaymentTypeImagePath");
            }
        }

        public string PaymentTypeImagePath
        {
            get
            {
                // Returns null when the name is not one of the 15 registered keys.
                return _paymentModeImages.ContainsKey(PaymentTypeImage) ? _paymentModeImages[PaymentTypeImage] : null;
            }
        }

        public bool IssueDirectDebit
        {
            get
            {
                return _paymentType.IssueDirectDebit;
            }

            set
            {
                _paymentType.IssueDirectDebit = value;

                //Direct Debit instantly creates a receipt on operations, so we need to force it to send to company account by default
                if (_paymentType.IssueDirectDebit)
                {
                    _paymentType.SendToCheckingAccount = true;
                }

                RaisePropertyChanged("PaymentType");
                RaisePropertyChanged("SendToCheckingAccountEnabled");
            }
        }

        public bool SendToCheckingAccountEnabled
        {
            get
            {
                // With no record or no mechanism chosen, the checkbox stays editable.
                if (_paymentType == null)
                {
                    return true;
                }

                if (_paymentType.PaymentMechanism == null)
                {
                    return true;
                }

                // RB with direct debit, and CC, lock the checkbox; the setters for both cases have
                // already forced SendToCheckingAccount to true.
                if (_paymentType.PaymentMechanism.Equals(RalnoRa.Utils.PaymentMechanism.RB.ToString(), StringComparison.InvariantCultureIgnoreCase) && _paymentType.IssueDirectDebit)
                {
                    return false;
                }

                if (_paymentType.PaymentMechanism.Equals(RalnoRa.Utils.PaymentMechanism.CC.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                return true;
            }
        }

        public bool ShowCurrencyInfo
        {
            // The currency selector is shown only when more than one global currency exists.
            get { return GlobalVars.GlobalCurrencyList.Count > 1; }
        }

        public List<DocumentCurrencyBE> CurrencyList
        {
            get { return _currencyList; }
        }

        public DocumentCurrencyBE Currency
        {
            get
            {
                // An id of 0 matches the placeholder entry. An id missing from the list falls back
                // to GlobalVars.GlobalCurrency.
                var currency = _currencyList.FirstOrDefault(x => x.Id == _paymentType.CurrencyId);

                if (currency == null)
                {
                    currency = GlobalVars.GlobalCurrency;
                }

                return currency;
            }

            set
            {
                // No change notification is raised here.
                _paymentType.CurrencyId = value.Id;
            }
        }

        public int KeyId
        {
            get
            {
                if (_paymentType != null)
                {
                    return _paymentType.Id;
                }

                else
                {
                    // Returns 1 when no record is loaded.
                    return 1;
                }
            }
            set
            {
                // An id the presenter does not know starts a new record with just that id and sets
                // _isnew.
                var paymentType = _presenter.GetPaymentType(value);

                if (paymentType == null)
                {
                    paymentType = new PaymentTypeBE();
                    paymentType.Id = value;
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                // For an entity model with a new id, only the Id of the current object changes and
                // its other fields are kept as a template. In every other case the whole record is
                // replaced through the PaymentType setter.
                if (_isModel && _isnew)
                {
                    _paymentType.Id = value;
                }
                else
                {
                    this.PaymentType = paymentType;
                }

                this.IsBeingEdited = false;
                if (this.Permission.Any)
                {
                    // The check uses _paymentType.Id, which after either branch equals value.
                    base.CheckModelEdition(_paymentType.Id);
                }
                RaiseProperties();
            }
        }

        public List<BusinessAccount> BusinessBankAccounts
        {
            get { return _businessBankAccounts; }
        }

        public List<BusinessAccount> BusinessCashierAccounts
        {
            get
            {
                // NU gets the cashier list, which includes the -1 entry and every account of Type
                // 2 or lower. Every other mechanism, including null, gets the bank list. This
                // comparison is ordinal and case-sensitive.
                if (_paymentType.PaymentMechanism == RalnoRa.Utils.PaymentMechanism.NU.ToString())
                {
                    return _businessCashierAccounts;
                }
                else
                {
                    return _businessBankAccounts;
                }
            }
        }

        public int BusinessAccountId
        {
            get { return _paymentType.BusinessAccountId; }
            set { _paymentType.BusinessAccountId = value; }
        }

        public int CashierAccountId
        {
            get { return _paymentType.CashierAccountId; }
            set { _paymentType.CashierAccountId = value; }
        }

        public bool ValidForBusinessAccount
        {
            get
            {
                bool res = false;
                // NU, RB and CL are the only mechanisms that return true.
                if (PaymentMechanism == RalnoRa.Utils.PaymentMechanism.NU.ToString() ||
                    PaymentMechanism == RalnoRa.Utils.PaymentMechanism.RB.ToString() ||
                    PaymentMechanism == RalnoRa.Utils.PaymentMechanism.CL.ToString())
                {
                    return true;
                }
                return res;
            }
        }

        public bool InvalidForBankTransfers
        {
            get
            {
                bool res = true;
                // Only RB returns false.
                if (PaymentMechanism == RalnoRa.Utils.PaymentMechanism.RB.ToString())
                {
                    return false;
                }
                return res;
            }
        }

        /// <summary>
        /// Announces every derived property at once; it is called after the whole record is
        /// replaced.
        /// </summary>
        void RaiseProperties()
        {
            RaisePropertyChanged("KeyId");
            RaisePropertyChanged("PaymentType");
            RaisePropertyChanged("PaymentMechanism");
            RaisePropertyChanged("SendToCheckingAccountEnabled");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("Currency");
            RaisePropertyChanged("ValidForBusinessAccount");
            RaisePropertyChanged("BusinessAccountId");
            RaisePropertyChanged("CashierAccountId");
            RaisePropertyChanged("BusinessCashierAccounts");
            RaisePropertyChanged("BusinessBankAccounts");
            RaisePropertyChanged("PaymentTypeImage");
            RaisePropertyChanged("InvalidForBankTransfers");
            RaisePropertyChanged("IssueDirectDebit");
        }

        /// <summary>
        /// Built fresh by reflection on each read. Keys are enum names and values are "name -
        /// display name". A member whose EnumDisplayNameAttribute reads X shows as "CC - X", and
        /// one without that attribute shows as "CC - CC".
        /// </summary>
        public Dictionary<string, string> PaymentMechanisms
        {
            get
            {
                var paymentMechanisms = new Dictionary<string, string>();
                var genericType = typeof(PaymentMechanism);

                foreach (PaymentMechanism pm in Enum.GetValues(genericType))
                {
                    var name = Enum.GetName(genericType, pm);
                    var memInfo = typeof(PaymentMechanism).GetMember(name).FirstOrDefault();

                    var enabled = true;
                    string displayName = name;

                    if (memInfo != null)
                    {
                        foreach (var attr in memInfo.GetCustomAttributes(false).Cast<Attribute>())
                        {
                            var attrCustom = attr as EnumDisplayNameAttribute;
              
                            if (attrCustom != null)
                            {
                                displayName = attrCustom.DisplayName;
                            }
                            else
                            {
                                // A failed country visibility check or an inactive module leaves
                                // the mechanism out of the dictionary altogether.
                                if (attr is LicenseCountryVisibilityAttribute visibilityAttribute)
                                {
                                    if (!visibilityAttribute.IsValid())
                                    {
                                        enabled = false;
                                    }
                                }
                                else if (attr is ModuleActiveAttribute moduleAttribute)
                                {
                                    if (!moduleAttribute.IsValid)
                                    {
                                        enabled = false;
                                    }
                                }
                            }
                        }
                    }

                    if (enabled)
                    {
                        paymentMechanisms.Add(pm.ToString(), string.Format("{0} - {1}", pm, displayName));
                    }
                }

                return paymentMechanisms;
            }
        }

        #region Methods

        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                if (_isnew)
                {
                    // The permission action is built from the class name, giving
                    // "PaymentTypeViewModel.new" here and "PaymentTypeViewModel.edit" for existing
                    // records.
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(PaymentTypeViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(PaymentTypeViewModel).Name + ".edit"))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }

                // Runs with messages shown, so the user sees every missing field at once.
                if (!CanSavePaymentType())
                {
                    return;
                }
                MessageResult res = MessageResult.None;
                string extraData = string.Empty;
                // Any failure while reading ExtraData is swallowed, leaving extraData empty.
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        extraData = param.ExtraData.ToString();
                    }
                }
                catch
                {
                }

                // The confirmation prompt applies only to existing records, only when the
                // preference asks for it, and not during a save triggered on close.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraData != "onClose")
                {
                    res = MessageDispatcher.Show(Language.Translate(32612), Language.Translate(32613), MessageButton.YesNo, MessageImage.Question);
                }
                // A save on close counts as confirmed without asking.
                if (extraData == "onClose")
                {
                    res = MessageResult.Yes;
                }
                if (_paymentType.CurrencyId == 0)
                {
                    _paymentType.CurrencyId = GlobalVars.GlobalCurrency.Id;
                }
                // Saving goes ahead for new records, for a Yes answer, or when confirmation is
                // off. A No answer leaves res unequal to Yes, so nothing is saved.
                if (_isnew || res == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    if (_isnew)
                    {
                        FunctionResponse response = base.Validate(param);

                        // RB with direct debit forces SendToCheckingAccount on again, because the
                        // flag could have been changed outside the IssueDirectDebit setter.
                        if (_paymentType.PaymentMechanism.Equals(RalnoRa.Utils.PaymentMechanism.RB.ToString(), StringComparison.InvariantCultureIgnoreCase) && _paymentType.IssueDirectDebit)
                        {
                            _paymentType.SendToCheckingAccount = true;
                        }

                        // Validation runs first; the presenter is only called when it succeeds.
                        if (response.Success && _presenter.Save(_paymentType, _isnew))
                        {
                            base.OnResponseSuccess();
                            MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32614) + " \"" + _paymentType.Description + "\" " + Language.Translate(32615));

                            // Once saved, the record stops being new, and its list position is
                            // looked up for navigation.
                            _isnew = false;
                            _currentIndex = _presenter.GetPaymentTypeIndex(_paymentType);
                            SetModel(_paymentType);
                            base.OnEntitySaved(_paymentType);
                        }
                        else
                        {
                            base.OnResponseUnsuccess(response);
                        }
                    }
                    else
                    {
                        FunctionResponse response = base.Validate(param);
                        if (_paymentType.PaymentMechanism.Equals(RalnoRa.Utils.PaymentMechanism.RB.ToString(), StringComparison.InvariantCultureIgnoreCase) && _paymentType.IssueDirectDebit)
                        {
                            _paymentType.SendToCheckingAccount = true;
                        }

                        if (response.Success && _presenter.Save(_paymentType, _isnew))
                        {
                            base.OnResponseSuccess();
                            MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32614) + " \"" + _paymentType.Description + "\" " + Language.Translate(32616));

                            SetModel(_paymentType);
                            base.OnEntitySaved(_paymentType);
                        }
                        else
                        {
                            base.OnResponseUnsuccess(response);
                        }
                    }
                    // The refresh runs after both successful and failed attempts.
                    base.RaiseRefreshData();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            // Nothing happens unless the current record can be closed.
            if (CanCloseRecord())
            {
                try
                {
                    // _isnew is set before the PaymentType setter runs, so the title and
                    // permission checks already treat the record as new.
                    _isnew = true;
                    this.PaymentType = new PaymentTypeBE() { Id = _presenter.GetNextFreePaymentTypeId() };
                    RaiseProperties();

                    base.NewExtraFieldsRegistries();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (!CanDeletePaymentType())
                {
                    return;
                }

                // Extra fields are deleted and the view closed only when the presenter reports
                // success.
                if (_presenter.Delete(_paymentType))
                {
                    base.DeleteExtraFieldsRegistries();

                    base.RaiseRefreshData();
                    this.SetModel(null);
                    this.CloseView(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override PaymentTypeBE Model
        {
            get { return _paymentType; }
        }
        public override Framework.PresenterBase<PaymentTypeBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(PaymentTypeBE); }
        }

        public override string Title
        {
            // Empty when no record is loaded. Otherwise Utils.SetTitle receives _isnew along with
            // both translated texts.
            get { return _paymentType != null ? Utils.Utils.SetTitle(_isnew, Language.Translate(32617), Language.Translate(10306) + ": " + _paymentType.Description) : string.Empty; }
        }
        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter always enables the command.
            if (param == null)
            {
                return true;
            }
            switch (param.Action)
            {
                case "save":
                    // False is passed so that repeated CanExecute checks never pop up warnings.
                    return CanSavePaymentType(false);
                case "delete":
                    return CanDeletePaymentType(false);
                case "next":
                    // Next and last are enabled below the last index, or whenever the record is
                    // new. With index 2 and last index 2, they are disabled unless the record is
                    // new.
                    return _currentIndex < _presenter.LastPaymentTypeIndex && _presenter.LastPaymentTypeIndex >= 0 ? true :
                        _isnew ? true : false;
                case "previous":
                    return _currentIndex > 0 && _presenter.LastPaymentTypeIndex >= 0 ? true :
                        _isnew ? true : false;
                case "first":
                    return _currentIndex > 0 && _presenter.LastPaymentTypeIndex >= 0 ? true :
                        _isnew ? true : false;
                case "last":
                    return _currentIndex < _presenter.LastPaymentTypeIndex && _presenter.LastPaymentTypeIndex >= 0 ? true :
                        _isnew ? true : false;
                default:
                    return true;
            }
        }

        private bool CanSavePaymentType(bool showMessage = true)
        {
            var message = "";
            if (this.PaymentType != null)
            {
                if (string.IsNullOrEmpty(this.PaymentType.Description))
                {
                    message += Language.Translate(32618) + "\n";
                }

                if (string.IsNullOrEmpty(this.PaymentType.PaymentMechanism))
                {
                    message += Language.Translate(32619) + "\n";
                }

                // The NA mechanism is rejected when SendToCheckingAccount is on; the match is
                // case-sensitive.
                if (this.PaymentType.SendToCheckingAccount && this.PaymentType.PaymentMechanism == "NA")
                {
                    message += Language.Translate(47228) + "\n";
                }
            }

            // Offline mode blocks saving even when every field is valid.
            if (GlobalVars.IsOffline)
            {
                message += Language.Translate(38543);
            }

            if (message == "")
            {
                return true;
            }
            else
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), message);
                }
                return false;
            }
        }

        private bool CanDeletePaymentType(bool showMessage = true)
        {
            string message = "";

            // Deletion is refused for unsaved records, for types linked to documents, and when
            // offline; every message that applies is joined into one warning.
            if (_isnew)
            {
                message += Language.Translate(32620) + "\n";
            }
            if (!_whithoutDocuments)
            {
                message += Language.Translate(32621) + "\n";
            }

            if (GlobalVars.IsOffline)
            {
                message += Language.Translate(38543);
            }

            if (message != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), message);
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => this.Model;

        public Dictionary<string, string> PaymentModeImages { get { return _paymentModeImages; } }

        private void CloseView(CommandParameter param)
        {
            // The parameter is ignored.
            RaiseViewClosureRequest(false);
        }

        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                // A key that is not a string, or a missing record, throws; the catch turns either
                // case into false.
                var id = (string)KeyId;
                var idSelected = _paymentType.Id.ToString();
                // True only for a saved record with the same id when the user has some permission.
                return (_paymentType != null && !_isnew && idSelected == id && this.Permission.Any) ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a single empty key when no model is loaded.
        /// </summary>
        public override string[] BindingEntityKeysValues => this.Model != null ? new string[] { this.Model.Id.ToString() } : new string[] { "" };

        /// <summary>
        /// ModelKeyType and ModelKeyString dereference Model, so they need a loaded record.
        /// </summary>
        public override Type ModelKeyType => this.Model.Id.GetType();

        public override string ModelKeyString => this.Model.Id.ToString();

        public override bool IsNew { get => _isnew; protected set => _isnew = value; }

        public override bool AllowEntityModel => true;

        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is PaymentTypeBE)
            {
                // The setter clears _isModel, so the flag is assigned afterwards and keeps the
                // caller's value.
                PaymentType = ((PaymentTypeBE)model);
                _isModel = isEntityModel;
            }
        }

        #region INavigatable Methods
        protected override void NavigateFirst()
        {
            // Navigation does nothing unless LastPaymentTypeIndex is 0 or more.
            if (_presenter.LastPaymentTypeIndex >= 0)
            {
                PaymentType = _presenter.GetPaymentTypeFromGlobalVars(0);
                _currentIndex = 0;
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
            }
        }
        protected override void NavigateLast()
        {
            if (_presenter.LastPaymentTypeIndex >= 0)
            {
                PaymentType = _presenter.GetPaymentTypeFromGlobalVars(_presenter.LastPaymentTypeIndex);
                _currentIndex = _presenter.LastPaymentTypeIndex;
                _isnew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("KeyId");
            }
        }
        /// <summary>
        /// Next wraps around: with last index 4 and current index 4, it goes to NavigateFirst and
        /// index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastPaymentTypeIndex >= 0)
            {
                if (_currentIndex < _presenter.LastPaymentTypeIndex)
                {
                    _currentIndex++;
                    PaymentType = _presenter.GetPaymentTypeFromGlobalVars(_currentIndex);
                    _isnew = false;
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("KeyId");
                }
                else
                {
                    NavigateFirst();
                }
            }
        }
        /// <summary>
        /// Previous wraps around: at index 0 it jumps to NavigateLast.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastPaymentTypeIndex >= 0)
            {
                if (_currentIndex > 0)
                {
                    _currentIndex--;
                    PaymentType = _presenter.GetPaymentTypeFromGlobalVars(_currentIndex);
                    _isnew = false;
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("KeyId");
                }
                else
                {
                    NavigateLast();
                }
            }
        }
        #endregion
    }
}
