/*
 * Lets the user edit one bank account that belongs to an entity, using a JSON copy of that account
 * as the working copy. It exposes the account's country and account-number parts for binding, and
 * saves or deletes through BankAccountPresenter. The Account setter is the only way a working copy
 * is loaded: it makes the copy, clears the new flag, reloads the direct debits and raises change
 * notifications, so NewEntity and the CurrentEntity setter set the new flag again afterwards.
 * Direct debits are changed only in memory by SetDirectDebit and RemoveDirectDebit, and are
 * written only by a successful SaveEntity, which replaces all stored debits for the account id.
 * When IsLinkedBankNew is true, saving keeps a copy in _tempaccount instead of persisting it, and
 * the next CurrentEntity assignment restores that copy as a new account.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using Newtonsoft.Json;
using RalnoRa.GC.Core.Presenter;
using System.Collections.ObjectModel;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Utils;


namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// ViewModel class of the BankAccount
    /// </summary>
    public class BankAccountViewModel : EntityViewModel<RalnoRa.Entities.BankAccount>
    {
        #region PrivateVars

        /// <summary>
        /// Replaced with a new instance, bound to the current entity's KeyId, after each successful
        /// save or delete, so that its account list is read again.
        /// </summary>
        private RalnoRa.GC.Core.Presenter.BankAccountPresenter _presenter;
        private RalnoRa.Entities.Entity _currentEntity;
        /// <summary>
        /// Working copy of the account being edited. Every member that reads account fields
        /// dereferences it, and NewEntity and the Account setter replace it.
        /// </summary>
        private RalnoRa.Entities.BankAccount _account;
        /// <summary>
        /// Holds a clone made by SaveEntity while IsLinkedBankNew is true. The CurrentEntity setter
        /// takes it, restores it as a new account, then sets it back to null.
        /// </summary>
        private RalnoRa.Entities.BankAccount _tempaccount ;
        /// <summary>
        /// Maps country codes to display names. Country looks up _account.Country in it, and
        /// SaveEntity stores the first two IBAN letters as that code.
        /// </summary>
        private Dictionary<string, string> _countries;

        /// <summary>
        /// Indica se é uma conta nova ou existente
        /// </summary>
        private bool _isnew;


        /// <summary>
        /// When true, SaveEntity keeps a clone of the account in _tempaccount instead of saving it.
        /// </summary>
        private bool _isLinkedBankNew;
        

        /// <summary>
        /// Both flags are written only by the Country getter and are always set as opposites: "ES"
        /// gives final true and middle false, and any other code gives the reverse.
        /// </summary>
        private bool _dcinFinal;
        private bool _dcinMiddle;

        private MenuGroups _menu;

        private ObservableCollection<Column> _tableAccountsColumns;

        #region Direct Debits

        /// <summary>
        /// In-memory direct debits of the current account. The Account setter reloads them by
        /// account id, and SaveEntity writes them after the account itself is saved.
        /// </summary>
        private List<CustomerDirectDebit> _directDebits;
        private CustomerDirectDebit _selectedDirectDebit;
        private CustomerDirectDebitPresenter _directDebitPresenter;
        private ObservableCollection<Column> _directDebitColumns;
        /// <summary>
        /// Raised after every change to the direct-debit list, so the view can refresh its grid
        /// beyond the DirectDebits property notification.
        /// </summary>
        public event EventHandler RefreshDirectDebits;

        #endregion
        #endregion

        #region Begin & End

        /// <summary>
        /// Builds the presenter, columns, country map, menu and direct-debit helpers before loading
        /// an account, because the Account setter and NewEntity both use _presenter and
        /// _directDebitPresenter.
        /// </summary>
        public BankAccountViewModel(RalnoRa.Entities.Entity bank)
        {
            AllowMultipleInstances = false;

            _currentEntity = bank;

            if (_currentEntity != null)
            {
                // With no entity, the presenter is created without an entity key.
                _presenter = new BankAccountPresenter(_currentEntity.KeyId, BankAccountType.Account);
            }
            else
            {
                _presenter = new BankAccountPresenter(BankAccountType.Account);
            }
            _tableAccountsColumns = FillColumnAccountList();

            _countries = Localization.GetISO31661Alpha2();


            CreateMenu();

            _directDebitColumns = RalnoRa.Framework.Extensions.GetColumns(typeof(CustomerDirectDebit));

            _directDebitPresenter = new CustomerDirectDebitPresenter();
            _directDebits = new List<CustomerDirectDebit>();

            // The first account in the entity's list is opened for editing. With no entity, or
            // with an empty list, or with a null first item, a new account is started instead.
            if (_currentEntity != null && _currentEntity.AccountList != null && _currentEntity.AccountList.Count > 0 && _currentEntity.AccountList[0] != null)
            {
                this.Account = _currentEntity.AccountList[0];
            }
            else
            { 
                // If _currentEntity is null, NewEntity throws when it reads KeyId, and its catch
                // block logs the exception and shows an error message.
                NewEntity(new CommandParameter("new"));  
            }
        }

        /// <summary>
        /// Destructor of the bank account
        /// </summary>
        ~BankAccountViewModel()
        {
            // The finalizer removes all subscribers to RefreshDirectDebits.
            this.RefreshDirectDebits = null;
        }

        /// <summary>
        /// Both base-class configuration options are switched off for this view model.
        /// </summary>
        protected override bool AllowExtraFieldsConfig => false;
        protected override bool AllowViewConfig => false;

        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets the account
        /// </summary>
        public BankAccount Account
        {
            get
            {
                return _account;
            }
            set
            {
                // Resets the editing state before the working copy is replaced.
                this.IsBeingEdited = false;
                if (value != null)
                {
                    this.CheckModelEdition(value.Id);
                        // The serialize and deserialize round trip builds a separate BankAccount,
                        // so edits made in this view do not reach the instance that was passed in
                        // until it is saved.
                        _account = JsonConvert.DeserializeObject<RalnoRa.Entities.BankAccount>(JsonConvert.SerializeObject(value));
                    // Any value assigned here counts as existing. Callers that assign a fresh
                    // account must set _isnew back to true after this assignment.
                    _isnew = false;

                    // Direct debits are fetched for the new account's id. For an account created
                    // by NewEntity, this is the suggested id.
                    _directDebits = _directDebitPresenter.GetAll(_account.Id);
                    RaisePropertyChanged("DirectDebits");
                    if (this.RefreshDirectDebits != null)
                    {
                        this.RefreshDirectDebits(this, EventArgs.Empty);
                    }

                }
                else
                {
                    // With null, the direct-debit list and the event are left as they were.
                    _account = null;
                }
                // Raises change notifications for every derived property that reads _account, so
                // bound fields show the values of the new copy.
                RaisePropertyChanged("Account");
                RaisePropertyChanged("Country");
                RaisePropertyChanged("CABank");
                RaisePropertyChanged("CAAgency");
                RaisePropertyChanged("CASimpleAccount");
                RaisePropertyChanged("CheckDigit");                               
                RaisePropertyChanged("IBAN");
                RaisePropertyChanged("CASimpleAccount");

            }
        }



        /// <summary>
        /// CurrentEntity , actual selected client
        /// </summary>
        public RalnoRa.Entities.Entity CurrentEntity
        {
            get
            {
                return _currentEntity;
            }
            set
            {
                // A null value, or the same entity, leaves _currentEntity unchanged, but the lines
                // after this block still run.
                if (_currentEntity != value)
                {
                    if (value != null)
                    {
                        _currentEntity = value;
                        if (_currentEntity.AccountList == null)
                        {
                            // The presenter's entity key is updated only when the list has not
                            // been loaded yet, so the lazy load in AccountList then fetches the
                            // list for this entity.
                            _presenter.CurrentEntity = _currentEntity.KeyId;
                        }
                    }
                }
                // Changing the entity always starts a blank account, which clears whatever was
                // being edited.
                NewEntity(new CommandParameter("new"));

                RaisePropertyChanged("AccountList");
                RaisePropertyChanged("Title");
                                
                // Restores the account held back by SaveEntity for a linked bank, so that it can
                // be saved under the entity that has just been set.
                if(_tempaccount != null)
                {
                    Account = _tempaccount.Clone();
                    // The held account was never persisted, so it is still new.
                    _isnew = true;
                    _tempaccount = null ;
                }

                

            }
        }


        /// <summary>
        /// Gets the Account list of the actual selected entity
        /// </summary>
        public List<BankAccount> AccountList
        {
            get
            {
                // Loads the list lazily through the presenter and caches it on the entity, so
                // later reads do not query again until a save or delete resets the list.
                if (_currentEntity != null)
                {
                    if (_currentEntity.AccountList == null)
                    {
                        _currentEntity.AccountList = _presenter.GetEntityList(true);
                    }
                    return _currentEntity.AccountList;
                }
                // With no entity, a new empty list is returned on each read, and nothing is
                // cached.
                return new List<BankAccount>();
            }
        }


        /// <summary>
        /// Only read by SaveEntity, and it raises no change notification.
        /// </summary>
        public bool IsLinkedBankNew
        {
            get
            {
                return _isLinkedBankNew;
            }
            set
            {
                _isLinkedBankNew = value;
            }
        }
        
        /// <summary>
        /// Gets the List of all the countries
        /// </summary>
        public Dictionary<string, string> Countries
        {
            get
            {
                return _countries;
            }
        }

        
        
        /// <summary>
        /// Gets or sets the actual country selected
        /// </summary>
        public KeyValuePair<string, string> Country
        {
            get
            {
                string country;
                // The default pair comes from the client country code. The Countries indexer needs
                // that code to be a key, or the read fails.
                KeyValuePair<string, string> defaultval = new KeyValuePair<string, string>(Localization.GetCountryCode(SolroMex.ClientCountryCode), Countries[Localization.GetCountryCode(SolroMex.ClientCountryCode)]);
                if (_account != null)
                {
                    // A null or empty country is looked up as "", so it normally falls to the else
                    // branch and gets the default.
                    if (Countries.TryGetValue(String.IsNullOrEmpty(_account.Country) ? "" : _account.Country, out country))
                    {

                        // Reading this getter has side effects: it sets DCinFinal and DCinMiddle,
                        // which raise their own notifications. For example, "ES" gives DCinFinal
                        // true, and "PT" gives DCinMiddle true.
                        if (_account.Country == "ES")
                        {
                            DCinFinal = true;
                            DCinMiddle = false;
                        }
                        else
                        {
                            DCinFinal = false;
                            DCinMiddle = true;
                        }
                        return new KeyValuePair<string, string>(_account.Country, Countries[_account.Country]);
                    }
                    else
                    {
                        // An unknown or missing code is overwritten on the working copy with the
                        // default code, so the getter itself changes the account.
                        _account.Country = defaultval.Key;
                        if (_account.Country == "ES")
                        {
                            DCinFinal = true;
                            DCinMiddle = false;
                        }
                        else
                        {
                            DCinFinal = false;
                            DCinMiddle = true;
                        }
                    }
                }
                return defaultval;

            }
            set
            {
                // Needs a loaded account. The three account-number parts are cleared, so values
                // typed for the previous country do not carry over.
                _account.Country = value.Key;
                _account.CABank = null;
                _account.CAAgency = null;
                _account.CASimpleAccount = null;
                RaisePropertyChanged("Country");
                RaisePropertyChanged("CABank");
                RaisePropertyChanged("CAAgency");
                RaisePropertyChanged("CASimpleAccount");
            }
        }


        public bool DCinFinal
        {
            get
            {
                return _dcinFinal;
            }
            set
            {
                _dcinFinal = value;
                RaisePropertyChanged("DCinFinal");
            }
        }

        public bool DCinMiddle
        {
            get
            {
                return _dcinMiddle;
            }
            set
            {
                _dcinMiddle = value;
                RaisePropertyChanged("DCinMiddle");
            }
        }


        public string CheckDigit
        {
            get
            {
                // Like CABank, CAAgency and CASimpleAccount, this maps null or empty to "" for
                // binding. IBAN is passed through as stored.
                if (!String.IsNullOrEmpty(_account.CheckDigit))
                {
                    return _account.CheckDigit;
                }
                return "";
            }
            set
            {
                _account.CheckDigit = value;
            }
        }


        public string CABank
        {
            get
            {
                if (!String.IsNullOrEmpty(_account.CABank))
                {
                    return _account.CABank;
                }
                return "";
            }
            set
            {
                _account.CABank = value;
            }
        }

        public string CAAgency
        {
            get
            {
                if (!String.IsNullOrEmpty(_account.CAAgency))
                {
                    return _account.CAAgency;
                }
                return "";
            }
            set
            {
                _account.CAAgency = value;
            }
        }

        public string CASimpleAccount
        {
            get
            {
                if (!String.IsNullOrEmpty(_account.CASimpleAccount))
                {
                    return _account.CASimpleAccount;
                }
                return "";
            }
            set
            {
                _account.CASimpleAccount = value;
            }
        }

        public string IBAN
        {
            get
            {
                return _account.IBAN;
            }
            set
            {
                _account.IBAN = value;
            }
        }


        /// <summary>
        /// Inicializa o MenuGroups 
        /// </summary>
        private void CreateMenu()
        {
            // Builds the ribbon-style menu: a General group with the Operations buttons, and Close
            // placed as its last item.
            _menu = new MenuGroups();
            _menu.Caption = Localization.Language.Translate(31065);

            //------------------------------------------------
            //--------------- Menu Group General -------------
            //------------------------------------------------
            MenuGroup general = new MenuGroup("General", Localization.Language.Translate(31066));

            // Operations
            //------------
            MenuGroup oper = new MenuGroup("Operations", Localization.Language.Translate(33337));
            //New Bank account
            oper.Items.Add(this.CreateMenuButton("new", Localization.Language.Translate(31068), "new", "16x16/application-add.png", "32x32/application-add.png", NewEntity));
            //Save Bank account
            oper.Items.Add(this.CreateMenuButton("save", Localization.Language.Translate(31069), "save", "16x16/save.png", "32x32/save.png", SaveEntity));
            //Delete Bank account
            oper.Items.Add(this.CreateMenuButton("delete", Localization.Language.Translate(31070), "delete", "16x16/delete.png", "32x32/delete.png", this.DeleteEntity));


            //Close
            //-----
            MenuGroup Close = new MenuGroup("Close", Localization.Language.Translate(31071));
            //Close
            Close.Items.Add(this.CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", this.CloseView));

            // CanExecute checks the action strings "save" and "delete", the same strings given to
            // those buttons here.
            general.Items.Add(oper);
            general.LastItem = Close;        

            //Add Menus to MenuGroups
            _menu.Items.Add(general);
            
        }




        /// <summary>
        /// Fills Columns For the Account list of the actual entity
        /// </summary>
        public ObservableCollection<Column> AccountColumns
        {
            get
            {
                return _tableAccountsColumns;
            }
        }

        /// <summary>
        /// Columns of the account grid, named after BankAccount properties, with widths of 150,
        /// 250, 100, 250 and 200.
        /// </summary>
        private ObservableCollection<Column> FillColumnAccountList()
        {
            ObservableCollection<Column> columns = new ObservableCollection<Column>()
            {

                new Column("Id", Localization.Language.Translate(33338),true,null,150 ,true,true), 
                new Column("Description", Localization.Language.Translate(33339), true, null,250,true,true),
                new Column("Country", Localization.Language.Translate(33340), true, null,100,true,true),
                new Column("BankName",Localization.Language.Translate(33341), true,null,250,true,true),
                new Column("IBAN", Localization.Language.Translate(33342),true,null,200,true,true),
            };
            return columns;

        }
        #endregion

        #region Methods

        /// <summary>
        /// Saves the account
        /// </summary>
        /// <param name="param">parameter for command invoking by the view</param>
        public override void SaveEntity(CommandParameter param)
        {
            // The permission key is the class name plus ".new" or ".edit", for example
            // "BankAccountViewModel.new" for an unsaved account.
            if (_isnew)
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(BankAccountViewModel).Name + ".new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33343), Localization.Language.Translate(33344));
                    return;
                }
            }
            else
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(BankAccountViewModel).Name + ".edit"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33343), Localization.Language.Translate(33344));
                    return;
                }
            }

            // The IBAN is validated before the required-field check in CanSave, so an invalid IBAN
            // only shows the IBAN error.
            if (BankCalcs.ValidateIBAN(_account.IBAN) != ValidationResult.IsValid)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(40448), Localization.Language.Translate(40570));
                return;
            }
            // The country always comes from the IBAN prefix, for example "pt50…" gives "PT". This
            // replaces any country chosen through the Country property.
            _account.Country = _account.IBAN.Substring(0,2).ToUpper();
            if (!CanSave(true))
            {
                return;
            }
            else
            {
                bool res = false;
                try
                {
                    // A linked new bank is not persisted. It is kept in _tempaccount until
                    // CurrentEntity is next assigned.
                    if (!this.IsLinkedBankNew)
                    {
                        // The second argument tells the presenter whether to insert or update.
                        res = _presenter.Save(this._account, _isnew);

                        if (res)
                        {
                            // The stored direct debits for this account id are deleted and then
                            // rewritten from the in-memory list, so removals done through
                            // RemoveDirectDebit take effect only here.
                            _directDebitPresenter.DeleteAll(_account.Id);
                            _directDebitPresenter.SaveAll(_directDebits);

                        }

                        // The single & evaluates Validate even when the save failed. Success needs
                        // both the validation response and the save result.
                        FunctionResponse response = this.Validate(param);
                        if (response.Success & res)
                        {
                            this.OnResponseSuccess();

                            MessageDispatcher.ViewMessage(Localization.Language.Translate(33345), Localization.Language.Translate(33346));
                            //reset presenter
                            _presenter = new BankAccountPresenter(_currentEntity.KeyId, BankAccountType.Account);
                            // The entity's list is replaced with a fresh load from the new
                            // presenter, so the grid shows the saved row.
                            _currentEntity.AccountList = _presenter.GetEntityList(true);
                            // Later saves of the same copy now use the edit permission and an
                            // update.
                            _isnew = false;

                            this.OnEntitySaved(_account);

                            RaisePropertyChanged("AccountList");
                        }
                        else
                        {
                            this.OnResponseUnsuccess(response);
                        }

                    }
                    else
                    {
                        // A clone is kept, so later edits to _account do not change the held copy.
                        _tempaccount = _account.Clone();

                        MessageDispatcher.ViewMessage(Localization.Language.Translate(33347), Localization.Language.Translate(33348));
                    }


                }
                catch (Exception ex)
                {
                    // Any exception from saving the account or its direct debits is logged, and a
                    // generic message is shown.
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(Localization.Language.Translate(33347), Localization.Language.Translate(33348));
                }
            }
        }


        /// <summary>
        /// Can the Save able to be done
        /// </summary>
        /// <param name="showMessage">Flag to indicate if message should to be shown to user</param>
        /// <returns>true for success; false otherwise</returns>
        private bool CanSave(bool showMessage = true)
        {
            // Collects one translated line, ending in a newline, per missing field, and counts
            // them in nValidations.
            string Aux = "";
            int nValidations = 0;           
            // With no account loaded, no checks run and the result is true.
            if (_account != null)
            {
                if (String.IsNullOrEmpty(_account.Description))
                {
                    Aux += Localization.Language.Translate(33350) + "\n";
                    nValidations++;
                }
                if (String.IsNullOrEmpty(_account.IBAN))
                {
                    Aux += Localization.Language.Translate(40571) + "\n";
                    nValidations++;
                }
            }
            if (Aux != "")
            {
                if (showMessage)
                {
                    // Up to three failures are shown in a plain error message. More than three go
                    // through MessageValidation in a dialog with extra captions.
                    if (nValidations <= 3)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32301), Aux);
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(Localization.Language.Translate(32290), Localization.Language.Translate(32494), Localization.Language.Translate(32495), MessageValidation.Message(Aux), ViewMessageImage.Error);
                    }
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Creates a new entity
        /// </summary>
        /// <param name="param">param</param>
        public override void NewEntity(CommandParameter param)
        {
            try
            {
                // Assigning through Account makes the JSON copy, clears _isnew and loads direct
                // debits for the suggested id.
                this.Account = new BankAccount
                {
                    Id = _presenter.GetNextSugestedBankAccountId(),
                    BankAccountType = BankAccountType.Account,
                    EntityKeyId = _currentEntity.KeyId
                };

                // Must come after the Account assignment above, because the setter sets _isnew to
                // false.
                _isnew = true;
                RaisePropertyChanged("Account");
                RaisePropertyChanged("Title");
                // Starts blank extra-field records for the new account.
                NewExtraFieldsRegistries();
            }
            catch (Exception ex)
            {
                // Failures are logged and reported. A missing entity or a presenter error here
                // leaves the previous account in place.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33347), Localization.Language.Translate(33354));
            }
        }





        /// <summary>
        /// Deletes the current entity of the ViewModel
        /// </summary>
        /// <param name="param">parameter for command invoking by the view</param>
        public override void DeleteEntity(CommandParameter param)
        {

            // Unsaved accounts cannot be deleted, so CanDelete shows its message and stops here.
            if (!CanDelete(true))
            {
                return;
            }


            // An account with bank receipts is refused with an error, and nothing is deleted.
            if (!_presenter.HasBankReceipts(_account.Id))
            {
                MessageResult res = MessageResult.OK;
                // Confirmation is asked only when the user's preference requires it. Otherwise the
                // result stays OK and deletion goes ahead.
                if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
                {
                    res = MessageDispatcher.Show(Localization.Language.Translate(33355), Localization.Language.Translate(33356), MessageButton.OKCancel, MessageImage.Warning, MessageResult.Cancel);
                }


                if (res == MessageResult.OK)
                {
                    try
                    {
                        // If Delete returns false, nothing else happens and no message is shown.
                        if (this._presenter.Delete(this._account))
                        {
                            this.DeleteExtraFieldsRegistries();

                            //reset presenter
                            _presenter = new BankAccountPresenter(_currentEntity.KeyId, BankAccountType.Account);
                            // Reloads the entity's list through a fresh presenter, so the deleted
                            // row disappears from the grid.
                            _currentEntity.AccountList = _presenter.GetEntityList(true);
                            RaisePropertyChanged("AccountList");
                            // After deleting, the view moves to a blank new account.
                            NewEntity(new CommandParameter("new"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33347), Localization.Language.Translate(33357));
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(35938), Localization.Language.Translate(39331));
            }


        }


        /// <summary>
        /// Can the delete able to be done
        /// </summary>
        /// <param name="showMessage">Flag to indicate if message should to be shown to user</param>
        /// <returns>true for success; false otherwise</returns>
        private bool CanDelete(bool showMessage = true)
        {
            // The only rule is that a new account cannot be deleted. The shown message joins a
            // translated prefix with that reason.
            string Aux = string.Empty;
            if (_isnew)
            {
                Aux += Localization.Language.Translate(33358);
            }

            if (Aux != string.Empty)
            {
                if (showMessage) { MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33359), Localization.Language.Translate(33360) + Aux); }
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Gets the current keys values for the entity
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                // Returns a single key, the account Id as text, or "" when there is no account.
                if (this.Model != null)
                {
                    return new string[] { Model.Id.ToString() };
                }
                else
                {
                    return new string[] { "" };
                }
            }
        }

        /// <summary>
        /// Gets the current BankAccount of the viewModel.
        /// </summary>
        public override BankAccount Model
        {
            get { return _account;  }
        }

        /// <summary>
        /// Gets the current presenter of the viewModel
        /// </summary>
        public override PresenterBase<RalnoRa.Entities.BankAccount> Presenter
        {
            get { return _presenter; }
        }

        /// <summary>
        /// Gets the type of the entity of the EntityViewModel
        /// </summary>
        public override Type ModelType
        {
            get { return typeof(RalnoRa.Entities.BankAccount); }
        }


        /// <summary>
        /// Title of the viewModel window
        /// </summary>
        public override string Title
        {
            get
            {
                // With an entity, the title is a translated prefix followed by the entity's name,
                // passed through SetTitle.
                if (_currentEntity != null)
                    return RalnoRa.GC.Core.Utils.Utils.SetTitle(false, "", Localization.Language.Translate(33336) + _currentEntity.Name);
                else
                    return Localization.Language.Translate(33361);
            }
        }

        /// <summary>
        /// Executes the command that check if can be realized by criteria above. 
        /// </summary>
        /// <param name="param">parameter for command.</param>
        /// <returns>true for success; false otherwise.</returns>
        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter is always allowed.
            if (param == null)
            {
                return true;
            }

            switch (param.Action)
            {                
                // Save and delete run their checks with showMessage false, so checking whether a
                // command is enabled never opens a message.
                case "save":
                    return this.CanSave(false);               
                case "delete":
                    return this.CanDelete(false);
                default:
                    return true;
            }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return this.Model; }
        }

        /// <summary>
        /// The protected setter writes the same _isnew flag used for permissions, saving and
        /// deletion.
        /// </summary>
        public override bool IsNew
        {
            get
            {
                return _isnew;
            }
            protected set
            {
                _isnew = value;
            }
        }


        /// <summary>
        /// Updates the Model of the viewModel
        /// </summary>
        /// <param name="model">model of the viewModel</param>
        /// <param name="isEntityModel">flag to indicate if the model passed in parameter is model of the viewmodel</param>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            // Goes through the Account setter, so the model is copied and its direct debits are
            // reloaded. Objects that are not BankAccount are ignored.
            if (model is BankAccount)
            {
                this.Account = (BankAccount)model;
            }
        }
        #endregion

        #region Props
        public bool ISES
        {
            get
            {
                // True only when the client country code equals 34.
                return SolroMex.ClientCountryCode == 34;
            }
        }

        public bool IsPT
        {
            get
            {
                return SolroMex.IsPT;
            }
        }
        /// <summary>
        /// Picks the label text from SolroMex.IsPT.
        /// </summary>
        public string LabelRemittanceAccount
        {
            get
            {
                if (SolroMex.IsPT)
                {
                    return Localization.Language.Translate(39332);
                }
                else
                {
                    return Localization.Language.Translate(33376);
                }
            }
        }


        #endregion

        #region Direct Debits
        /// <summary>
        /// Does nothing without a selection. Removal changes only the in-memory list, and the
        /// stored debits change on the next successful save.
        /// </summary>
        public void RemoveDirectDebit()
        {
            if (_selectedDirectDebit != null)
            {

                // The presenter decides whether the debit may be removed. If not, the same error
                // text as a blocked account deletion is shown.
                if (_presenter.CanDeleteDirectDebit(_selectedDirectDebit))
                {
                    _directDebits.Remove(_selectedDirectDebit);
                    RaisePropertyChanged("DirectDebits");
                    if (this.RefreshDirectDebits != null)
                    {
                        this.RefreshDirectDebits(this, EventArgs.Empty);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(35938), Localization.Language.Translate(39331));
                }
            }
        }


        public void SetDirectDebit(CustomerDirectDebit directDebit)
        {
            // IndexOf uses the Equals of CustomerDirectDebit. A match is replaced in place, and
            // anything else is appended.
            var index = _directDebits.IndexOf(directDebit);
            if (index >= 0)
            {
                _directDebits[index] = directDebit;
            }
            else
            {
                _directDebits.Add(directDebit);
            }
            RaisePropertyChanged("DirectDebits");
            if (this.RefreshDirectDebits != null)
            {
                this.RefreshDirectDebits(this, EventArgs.Empty);
            }
        }



        /// <summary>
        /// Bound list of the account's direct debits.
        /// </summary>
        public List<CustomerDirectDebit> DirectDebits
        {
            get
            {
                return _directDebits;
            }
            // Assigning here raises no notification and does not fire RefreshDirectDebits.
            set
            {
                _directDebits = value;
            }
        }

        public CustomerDirectDebit SelectedDirectDebit
        {
            get
            {
                return _selectedDirectDebit;
            }
            set
            {
                _selectedDirectDebit = value;
            }
        }

        public ObservableCollection<Column> DirectDebitColumns
        {
            get
            {
                return _directDebitColumns;
            }
        }

        #endregion
    }
}
