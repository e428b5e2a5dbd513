using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.ViewModel
{
    /// <summary>
    /// The business accounts screen (BusinessAccountView): the accounts' list and the form of one
    /// account, with the cashier's and the bank's own fields, its password, its users, its blind
    /// close and its unlocking. An account with a password is opened only after it is given.
    /// </summary>
    public class BusinessAccountViewModel : BindableBase
    {
        private readonly BusinessAccountProvider _provider = new BusinessAccountProvider();
        private BusinessAccount _account;
        private bool _isNew;

        public event EventHandler<PasswordSelectionEventArgs> AuthorizationRequest;
        public event EventHandler<CreateConfigUsersEventArgs> ShowConfigUsersRequest;
        public event EventHandler<PasswordSelectionEventArgs> SetPasswordRequest;
        public event EventHandler<ChangeTypeEventArgs> ShowCustomFieldsByAccountTypeRequest;
        public event EventHandler<SaveBusinessAccountEventArgs> SavedBusinessAccount;
        public event EventHandler ShowClosingAccount;

        public BusinessAccountViewModel()
        {
            AccountTypes = GlobalVars.GlobalListAccountType ?? new List<AccountTypeBE>();
            Users = GlobalVars.GlobalListEmployee ?? new List<UserBE>();
            CashierControlOptions = Enum.GetValues(typeof(CashierControl)).Cast<CashierControl>()
                .Select(c => new KeyValuePair<CashierControl, string>(c, c.GetEnumDisplayName())).ToList();
            BusinessAccountColumns = new List<Column>
            {
                new Column(nameof(BusinessAccount.Id), Language.Translate(4139), true),
                new Column(nameof(BusinessAccount.Name), Language.Translate(33565), true),
                new Column(nameof(BusinessAccount.Description), Language.Translate(30563), true),
                new Column(nameof(BusinessAccount.Balance), Language.Translate(30793), true)
            };
            SearchCommand = Command(nameof(SearchCommand), Search);
            EditCommand = Command(nameof(EditCommand), () => Open(SelectedBusinessAccount));
            NewCommand = Command(nameof(NewCommand), New);
            DeleteCommand = Command(nameof(DeleteCommand), () => Delete());
            SaveCommand = Command(nameof(SaveCommand), () => Save());
            SetPasswordCommand = Command(nameof(SetPasswordCommand), SetPassword);
            DeletePasswordCommand = Command(nameof(DeletePasswordCommand), () => { _account.Password = null; RaiseBusinessAccountInfo(); });
            ConfigUsersCommand = Command(nameof(ConfigUsersCommand), () => ShowConfigUsersRequest?.Invoke(this, new CreateConfigUsersEventArgs(_account)));
            ConfigBlindCloseCommand = Command(nameof(ConfigBlindCloseCommand), ConfigBlindClose);
            UnlockCashierCommand = Command(nameof(UnlockCashierCommand), UnlockCashier);
            OfflineChanged = Command(nameof(OfflineChanged), OnOfflineChanged);
            LoadList();
            New();
        }

        #region Commands
        public ICommand<CommandParameter> SearchCommand { get; }
        public ICommand<CommandParameter> EditCommand { get; }
        public ICommand<CommandParameter> NewCommand { get; }
        public ICommand<CommandParameter> DeleteCommand { get; }
        public ICommand<CommandParameter> SaveCommand { get; }
        public ICommand<CommandParameter> SetPasswordCommand { get; }
        public ICommand<CommandParameter> DeletePasswordCommand { get; }
        public ICommand<CommandParameter> ConfigUsersCommand { get; }
        public ICommand<CommandParameter> ConfigBlindCloseCommand { get; }
        public ICommand<CommandParameter> UnlockCashierCommand { get; }
        public ICommand<CommandParameter> OfflineChanged { get; }
        #endregion

        #region The list
        public List<BusinessAccount> BusinessAccountCollection { get; private set; }
        public BusinessAccount SelectedBusinessAccount { get; set; }
        public List<Column> BusinessAccountColumns { get; }
        #endregion

        #region The form
        public List<AccountTypeBE> AccountTypes { get; }
        public List<UserBE> Users { get; }
        public List<KeyValuePair<CashierControl, string>> CashierControlOptions { get; }

        public bool IsNew => _isNew;

        public int BusinessAccountID
        {
            get { return _account.Id; }
            set { _account.Id = value; }
        }

        public AccountTypeBE AccountType
        {
            get { return AccountTypes.FirstOrDefault(t => t.Id == _account.Type) ?? new AccountTypeBE { Id = _account.Type }; }
            set
            {
                if (value == null || value.Id == _account.Type)
                    return;
                _account.Type = value.Id;
                ShowCustomFieldsByAccountTypeRequest?.Invoke(this, new ChangeTypeEventArgs(value.Id));
            }
        }

        public string Name { get => _account.Name; set => _account.Name = value; }
        public string Description { get => _account.Description; set => _account.Description = value; }
        public decimal Balance { get => _account.Balance; set => _account.Balance = value; }
        public decimal MaxBalance { get => _account.MaxBalance; set => _account.MaxBalance = value; }
        public decimal WarningBalance { get => _account.WarningBalance; set => _account.WarningBalance = value; }

        public UserBE AccountOwner
        {
            get { return Users.FirstOrDefault(u => u.Id == _account.AccountOwner); }
            set { _account.AccountOwner = value?.Id ?? 0; }
        }

        /// <summary>A bank account's own fields, kept with the account's extra fields.</summary>
        public string Bank { get => CustomValue(nameof(Bank)); set => _account.CustomValues[nameof(Bank)] = value; }
        public string Iban { get => CustomValue(nameof(Iban)); set => _account.CustomValues[nameof(Iban)] = value; }
        public string Swift { get => CustomValue(nameof(Swift)); set => _account.CustomValues[nameof(Swift)] = value; }

        public KeyValuePair<CashierControl, string> CashierControlSelected
        {
            get { return CashierControlOptions.FirstOrDefault(o => (int)o.Key == _account.CashierControl); }
            set { _account.CashierControl = (int)value.Key; }
        }

        public decimal WorkingCapital { get => _account.WorkingCapital; set => _account.WorkingCapital = value; }
        public bool OfflineCashier { get => _account.Offline; set => _account.Offline = value; }
        public bool DailySession { get => _account.DailySession; set => _account.DailySession = value; }

        /// <summary>The balance of a saved account moves only through its movements.</summary>
        public bool CanEditBalance => _isNew;
        public bool CanDeleteBusinessAccount => !_isNew;
        public bool CanDeleteBusinessAccountPassword => !string.IsNullOrEmpty(_account.Password);
        public bool CanEditConfigUsers => !_isNew;
        public bool CanConfigCashierAsOffline => IsCashier;
        public bool CanConfigBlindClose => IsCashier && !_isNew;
        public bool CanUnlockCashierAccount => IsCashier && _account.IsCashierBlocked;
        #endregion

        private bool IsCashier => _account.Type == (int)BusinessAccountType.Cashier;

        private string CustomValue(string name)
        {
            return _account.CustomValues.TryGetValue(name, out var value) ? value?.ToString() : null;
        }

        private DelegateCommand<CommandParameter> Command(string name, Action action)
        {
            return new DelegateCommand<CommandParameter>(name, _ => action());
        }

        /// <summary>Tells the view every field of the form again (after the account changed).</summary>
        public void RaiseBusinessAccountInfo()
        {
            foreach (var property in new[] { nameof(BusinessAccountID), nameof(AccountType), nameof(Name), nameof(Description), nameof(Balance),
                         nameof(MaxBalance), nameof(WarningBalance), nameof(AccountOwner), nameof(Bank), nameof(Iban), nameof(Swift),
                         nameof(CashierControlSelected), nameof(WorkingCapital), nameof(OfflineCashier), nameof(DailySession), nameof(IsNew),
                         nameof(CanEditBalance), nameof(CanDeleteBusinessAccount), nameof(CanDeleteBusinessAccountPassword), nameof(CanEditConfigUsers),
                         nameof(CanConfigCashierAsOffline), nameof(CanConfigBlindClose), nameof(CanUnlockCashierAccount) })
            {
                RaisePropertyChanged(property);
            }
        }

        private void LoadList()
        {
            BusinessAccountCollection = _provider.GetAll();
            RaisePropertyChanged(nameof(BusinessAccountCollection));
        }

        private void SetAccount(BusinessAccount account, bool isNew)
        {
            int oldType = _account?.Type ?? -1;
            _account = account;
            _isNew = isNew;
            if (oldType != -1 && oldType != account.Type)
                ShowCustomFieldsByAccountTypeRequest?.Invoke(this, new ChangeTypeEventArgs(account.Type));
            RaiseBusinessAccountInfo();
        }

        private void New()
        {
            SetAccount(NewAccount(_provider.GetNextFreeBusinessAccountId()), true);
        }

        /// <summary>A cashier with the code; its texts start empty, as the table wants them.</summary>
        private static BusinessAccount NewAccount(int id)
        {
            return new BusinessAccount { Id = id, Type = (int)BusinessAccountType.Cashier, Name = string.Empty, Description = string.Empty, CreditorSchemeId = string.Empty };
        }

        /// <summary>The account whose code was typed; a free code starts a new account with it.</summary>
        private void Search()
        {
            int id = _account.Id;
            BusinessAccount account = _provider.Get(id);
            if (account != null)
                Open(account);
            else if (!_isNew)
                SetAccount(NewAccount(id), true);
        }

        /// <summary>Opens a copy of the account in the form; one with a password asks for it first.</summary>
        public bool Open(BusinessAccount account)
        {
            if (account == null)
                return false;
            if (!string.IsNullOrEmpty(account.Password))
            {
                var request = new PasswordSelectionEventArgs(new List<string> { account.Password });
                AuthorizationRequest?.Invoke(this, request);
                if (!request.Handled || !request.Result)
                    return false;
            }
            SetAccount(_provider.Get(account.Id) ?? account.Clone(), false);
            return true;
        }

        /// <summary>Saves the form's account (a name is required) and tells the view.</summary>
        public bool Save()
        {
            if (string.IsNullOrWhiteSpace(_account.Name))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Constant.ApplicationName, Language.Translate(33565));
                return false;
            }

            if (!DataOperationsManager.Save(_provider, _account, _isNew))
                return false;

            GlobalVars.GlobalListBusinessAccount?.RemoveAll(a => a.Id == _account.Id);
            GlobalVars.GlobalListBusinessAccount?.Add(_account);
            LoadList();
            BusinessAccount saved = _account;
            SetAccount(saved.Clone(), false);
            SavedBusinessAccount?.Invoke(this, new SaveBusinessAccountEventArgs(saved));
            return true;
        }

        /// <summary>
        /// Deletes the form's account when nothing refers to it (documents, bank receipts,
        /// configuration), with its blind close settings.
        /// </summary>
        public bool Delete()
        {
            string reason = _provider.HasDocumentsAssociated(_account.Id) ? Language.Translate(36183)
                : _provider.HasBankReceipts(_account.Id) ? Language.Translate(41639)
                : _provider.HasConfigAssociated(_account.Id) ? Language.Translate(37264) : null;
            if (reason != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(36182), reason);
                return false;
            }
            if (MessageDispatcher.Show(Language.Translate(36177), Language.Translate(36178), MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return false;
            if (!DataOperationsManager.Delete(_provider, _account))
                return false;

            var configProvider = new ConfigProvider();
            var blindCloseConfig = new BlindCloseConfig { SecondaryId = _account.Id.ToString() };
            if (configProvider.Get(blindCloseConfig))
                configProvider.Delete(blindCloseConfig);
            GlobalVars.GlobalListBusinessAccount?.RemoveAll(a => a.Id == _account.Id);
            LoadList();
            New();
            return true;
        }

        private void SetPassword()
        {
            var request = new PasswordSelectionEventArgs(string.IsNullOrEmpty(_account.Password) ? null : new List<string> { _account.Password });
            SetPasswordRequest?.Invoke(this, request);
            if (request.Handled && request.Result && !string.IsNullOrEmpty(request.HashedNewPassword))
            {
                _account.Password = request.HashedNewPassword;
                RaiseBusinessAccountInfo();
            }
        }

        /// <summary>The cashier's blind close (BlindCloseConfig, kept per account).</summary>
        private void ConfigBlindClose()
        {
            var configProvider = new ConfigProvider();
            var config = new BlindCloseConfig { SecondaryId = _account.Id.ToString() };
            configProvider.Get(config);
            var active = new RequestItem<bool>(Language.Translate(LanguageIndex.BLIND_CLOSE_ACTIVE), config.Active);
            var triesLimit = new RequestItem<int>(Language.Translate(LanguageIndex.BLIND_CLOSE_TRIES_LIMIT), config.TriesLimit);
            var margin = new RequestItem<decimal>(Language.Translate(LanguageIndex.BLIND_CLOSE_MARGIN), config.Margin);
            var block = new RequestItem<bool>(Language.Translate(LanguageIndex.BLIND_CLOSE_BLOCK_CASHIER), config.ShouldBlockCashier);
            if (!MessageDispatcher.RequestData(Language.Translate(47041), active, triesLimit, margin, block))
                return;
            config.Active = active.Value;
            config.TriesLimit = triesLimit.Value;
            config.Margin = margin.Value;
            config.ShouldBlockCashier = block.Value;
            DataOperationsManager.Save(configProvider, config);
        }

        /// <summary>A cashier blocked by its blind closes opens again, with its tries counted from zero.</summary>
        private void UnlockCashier()
        {
            var configProvider = new ConfigProvider();
            var config = new BlindCloseConfig { SecondaryId = _account.Id.ToString() };
            configProvider.Get(config);
            _account.IsCashierBlocked = false;
            config.TriesCount = 0;
            DataOperationsManager.Save(_provider, _account);
            DataOperationsManager.Save(configProvider, config);
            RaiseBusinessAccountInfo();
        }

        /// <summary>A cashier made offline while its session is open has the session closed first.</summary>
        private void OnOfflineChanged()
        {
            if (!_isNew && IsCashier && _account.Offline && new CashierAccountSessionProvider().IsOpenCashier(_account.Id))
                ShowClosingAccount?.Invoke(this, EventArgs.Empty);
        }
    }

    public class CreateConfigUsersEventArgs : EventArgs
    {
        public CreateConfigUsersEventArgs(BusinessAccount businessAccount)
        {
            BusinessAccount = businessAccount;
        }

        public BusinessAccount BusinessAccount { get; }
    }

    public class ChangeTypeEventArgs : EventArgs
    {
        public ChangeTypeEventArgs(int typeId)
        {
            TypeId = typeId;
        }

        public int TypeId { get; }
    }

    public class SaveBusinessAccountEventArgs : EventArgs
    {
        public SaveBusinessAccountEventArgs(BusinessAccount businessAccount)
        {
            BusinessAccount = businessAccount;
        }

        public BusinessAccount BusinessAccount { get; }
    }
}
