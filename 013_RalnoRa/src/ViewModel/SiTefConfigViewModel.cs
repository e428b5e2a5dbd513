/*
 * Edits one SiTef configuration record: the constructor loads it through ConfigProvider and notes
 * whether none was stored, and the bound properties read and write that single SiTefConfig
 * instance. SaveCommand and DeleteCommand run Save and Delete, which validate into a
 * FunctionResponse, show its errors and stop on failure, and otherwise store or remove the record.
 * The _isNewConfig flag links them: it decides terminal id generation, coupon defaults, the flag
 * handed to the provider's Save and whether deletion is allowed. Exceptions in either command are
 * logged and shown, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class SiTefConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// True while no stored record backs _siTefConfig; set by the constructor, cleared after a
        /// successful Save and set again after Delete.
        /// </summary>
        private bool _isNewConfig;
        private SiTefConfig _siTefConfig = new SiTefConfig();
        private DelegateCommand<CommandParameter> _saveCommand;
        private DelegateCommand<CommandParameter> _deleteCommand;
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        public event EventHandler SiTefConfigChanged;

        public SiTefConfigViewModel()
        {
            // Get receives the already created instance; a false result marks the config as new,
            // which later drives terminal id creation and the coupon defaults.
            _isNewConfig = _configProvider.Get(_siTefConfig) == false;

            if (_siTefConfig == null)
                _siTefConfig = new SiTefConfig();
        }

        public bool Active
        {
            get { return _siTefConfig.Active; }
            set { _siTefConfig.Active = value; }
        }

        public bool AutomaticDeclarationInCashier
        {
            get { return _siTefConfig.AutomaticDeclarationInCashier; }
            set { _siTefConfig.AutomaticDeclarationInCashier = value; }
        }

        public string SiTefServerIP
        {
            get
            {
                // Under an attached debugger an empty address is replaced by loopback and written
                // into the config itself, so a later Save stores it and it passes the IP check.
                if (Debugger.IsAttached && String.IsNullOrEmpty(_siTefConfig.SiTefServerIP))
                    _siTefConfig.SiTefServerIP = "127.0.0.1";

                return _siTefConfig.SiTefServerIP;
            }
            set { _siTefConfig.SiTefServerIP = value; }
        }

        public string TLSToken
        {
            get { return _siTefConfig.TLSToken; }
            set { _siTefConfig.TLSToken = value; }
        }

        public string StoreId
        {
            get
            {
                // Likewise an empty store id becomes eight zeros while debugging, which fits the
                // eight-character limit checked in CanSave.
                if (Debugger.IsAttached && String.IsNullOrEmpty(_siTefConfig.StoreId))
                    _siTefConfig.StoreId = "00000000";

                return _siTefConfig.StoreId;
            }
            set { _siTefConfig.StoreId = value; }
        }

        public DelegateCommand<CommandParameter> SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new DelegateCommand<CommandParameter>("SaveCommand", _ => Save());

                return _saveCommand;
            }
        }

        public DelegateCommand<CommandParameter> DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                    _deleteCommand = new DelegateCommand<CommandParameter>("DeleteCommand", _ => Delete());

                return _deleteCommand;
            }
        }

        /// <summary>
        /// Each read builds a fresh list from the enum, so the selection getters below rebuild it
        /// up to twice per read and match entries by Key.
        /// </summary>
        public List<KeyValuePair<PrintTefCouponOption, string>> PrintStoreCouponOptions => GetCouponOptions();

        public List<KeyValuePair<PrintTefCouponOption, string>> PrintClientCouponOptions => GetCouponOptions();

        public KeyValuePair<PrintTefCouponOption, string> SelectedPrintStoreCouponOption
        {
            get
            {
                // A new config whose value matches no option gets the first enum value as the
                // default, which is also written into the config, so Save stores it.
                if (_isNewConfig && !PrintStoreCouponOptions.Any(x => (int)x.Key == _siTefConfig.PrintStoreCouponOption))
                {
                    var defaultOption = PrintStoreCouponOptions.First();
                    _siTefConfig.PrintStoreCouponOption = (int)defaultOption.Key;
                    return defaultOption;
                }

                // For a stored config the saved value must match one of the options, because First
                // throws when nothing matches and no default is applied on this path.
                return PrintStoreCouponOptions.First(x => (int)x.Key == _siTefConfig.PrintStoreCouponOption);
            }
            set
            {
                _siTefConfig.PrintStoreCouponOption = (int)value.Key;
                RaisePropertyChanged(nameof(SelectedPrintStoreCouponOption));
            }
        }

        public KeyValuePair<PrintTefCouponOption, string> SelectedPrintClientCouponOption
        {
            get
            {
                if (_isNewConfig && !PrintClientCouponOptions.Any(x => (int)x.Key == _siTefConfig.PrintClientCouponOption))
                {
                    var defaultOption = PrintClientCouponOptions.First();
                    _siTefConfig.PrintClientCouponOption = (int)defaultOption.Key;
                    return defaultOption;
                }

                return PrintClientCouponOptions.First(x => (int)x.Key == _siTefConfig.PrintClientCouponOption);
            }
            set
            {
                _siTefConfig.PrintClientCouponOption = (int)value.Key;
                RaisePropertyChanged(nameof(SelectedPrintClientCouponOption));
            }
        }

        /// <summary>
        /// Delete calls this after replacing the config, so views reread every value and the coupon
        /// getters apply their defaults to the fresh object.
        /// </summary>
        public void RaiseAll()
        {
            RaisePropertyChanged(nameof(Active));
            RaisePropertyChanged(nameof(AutomaticDeclarationInCashier));
            RaisePropertyChanged(nameof(SiTefServerIP));
            RaisePropertyChanged(nameof(TLSToken));
            RaisePropertyChanged(nameof(StoreId));
            RaisePropertyChanged(nameof(PrintStoreCouponOptions));
            RaisePropertyChanged(nameof(PrintClientCouponOptions));
            RaisePropertyChanged(nameof(SelectedPrintStoreCouponOption));
            RaisePropertyChanged(nameof(SelectedPrintClientCouponOption));
        }

        private void Save()
        {
            try
            {
                // The terminal id is built before validation so CanSave can check its length, and
                // only for a new config, so an existing record keeps its stored id.
                if (_isNewConfig)
                    _siTefConfig.TerminalId = BuildTerminalId();

                var response = CanSave();
                if (response.Success == false)
                {
                    response.ShowErrorMessage();
                    return;
                }

                // The flag is passed before being cleared, and the change event fires only after
                // the provider returns without throwing; failed validation leaves the flag and
                // config unchanged.
                _configProvider.Save(_siTefConfig, _isNewConfig);
                _isNewConfig = false;
                SiTefConfigChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Critical, Constant.ApplicationName, ex.Message);
            }
        }

        private FunctionResponse CanSave()
        {
            // Starts as a success and appends every failing rule, so the user sees all problems at
            // once; IPAddress.TryParse also rejects a null or empty address.
            FunctionResponse response = new FunctionResponse(true) { CanShowErrorMessage = true };
            if (!IPAddress.TryParse(_siTefConfig.SiTefServerIP, out _))
                response.AppendError(Language.Translate(45636));

            // A generated id is 'XD' plus at least six digits, so it exceeds eight characters only
            // for terminal numbers of seven or more digits, e.g. 1234567 gives XD1234567 (nine); a
            // null id passes.
            if (_siTefConfig.TerminalId?.Length > 8)
                response.AppendError("O número de terminal que está configurando a SiTef excedeu a faixa permitida");

            if (String.IsNullOrWhiteSpace(_siTefConfig.StoreId))
                response.AppendError("É necessário preencher o campo Id da Loja");

            if (_siTefConfig.StoreId?.Length > 8)
                response.AppendError("O Id da Loja não pode ter mais do que 8 caracteres");

            // Terminal numbers 900 to 999 inclusive are rejected, so 899 and 1000 pass.
            var terminal = IniFile.Terminal;
            if (terminal >= 900 && terminal <= 999)
                response.AppendError($"O número de terminal atual ({IniFile.Terminal}) é reservado para SiTef, ele não pode estar entre 900 e 999");

            return response;
        }

        private void Delete()
        {
            try
            {
                // Deleting a config that was never stored is refused before any prompt is shown.
                FunctionResponse response = CanDelete();
                if (response.Success == false)
                {
                    response.ShowErrorMessage();
                    return;
                }

                // Only a No answer aborts; any other result goes on to delete.
                if (MessageDispatcher.Show("Deseja excluir a configuração atual?",
                                           Constant.ApplicationName,
                                           MessageButton.YesNo,
                                           MessageImage.Question,
                                           MessageResult.Yes) == MessageResult.No)
                    return;

                // After removal the instance is replaced and the flag reset, so the view behaves
                // as on a first run and the next Save creates a record with a regenerated terminal
                // id.
                _configProvider.Delete(_siTefConfig);
                _siTefConfig = new SiTefConfig();
                _isNewConfig = true;
                RaiseAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Critical, Constant.ApplicationName, ex.Message);
            }
        }

        private FunctionResponse CanDelete()
        {
            FunctionResponse response = new FunctionResponse(true) { CanShowErrorMessage = true };
            if (_isNewConfig)
                response.AppendError(Language.Translate(36095));

            return response;
        }

        /// <summary>
        /// Pads the INI terminal number to six digits behind 'XD': terminal 42 yields XD000042.
        /// </summary>
        private string BuildTerminalId() => $"XD{IniFile.Terminal.ToString().PadLeft(6, '0')}";

        /// <summary>
        /// Builds one pair per enum value, named by EnumTypeConverter; Enum.GetValues orders them
        /// by underlying value, so First() in the selection getters picks the lowest-valued option.
        /// </summary>
        private List<KeyValuePair<PrintTefCouponOption, string>> GetCouponOptions()
        {
            EnumTypeConverter converter = new EnumTypeConverter(typeof(PrintTefCouponOption));
            List<KeyValuePair<PrintTefCouponOption, string>> options = new List<KeyValuePair<PrintTefCouponOption, string>>();
            foreach (PrintTefCouponOption option in Enum.GetValues(typeof(PrintTefCouponOption)))
            {
                options.Add(new KeyValuePair<PrintTefCouponOption, string>(option, converter.GetDisplayName(option)));
            }

            return options;
        }

        /// <summary>
        /// Base-class members: the model type is SiTefConfig, the title is fixed, CanExecute
        /// answers false for any parameter, and menu, presenter and model stay default or null.
        /// </summary>
        public override Type ModelType => typeof(SiTefConfig);
        public override string Title => "Configuração SiTef";
        protected override bool CanExecute(CommandParameter param)
        {
            return false;
        }

        public override MenuGroups Menu => default(MenuGroups);

        public override PresenterBase BasePresenter => null;
        public override object BaseModel => null;
    }
}
