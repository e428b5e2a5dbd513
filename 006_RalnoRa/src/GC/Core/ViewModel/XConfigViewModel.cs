using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The company settings screen: a copy of the settings (XConfigBE) edited and saved as the
    /// settings of the program, the barcode masks of weighed and priced labels, the welcome page,
    /// and the buttons that open the other configuration screens (e-mail, AT web services, automatic
    /// updates, network, e-invoicing...), asked of the screen through its request events.
    /// </summary>
    public class XConfigViewModel : ViewModelBase<XConfigBE>
    {
        private readonly XConfigProvider _provider = new XConfigProvider();
        private XConfigBE _xconfig;
        private ObservableCollection<BarcodeMaskBE> _barcodeMasks;
        private BarcodeMaskBE _selectedBarcodeMask;
        private MenuGroups _menu;

        public EventHandler<RequestEventArgsViewModel> RequestEmailConfig;
        public EventHandler<RequestEventArgsViewModel> RequestBarcodeMask;
        public EventHandler<RequestEventArgsViewModel> RequestWebServicesAT;
        public EventHandler<RequestEventArgsViewModel> RequestAutoUpdateServer;
        public EventHandler<RequestEventArgsViewModel> RequestAdvancedNetwork;
        public EventHandler<RequestEventArgsViewModel> RequestAutoUpdate;
        public EventHandler<RequestEventArgsViewModel> RequestPDTDocumentDefinition;
        public EventHandler<RequestEventArgsViewModel> RequestXDRetailCommandsConfig;
        public EventHandler<RequestEventArgsViewModel> RequestFTPRepositoryConfig;
        public EventHandler<RequestEventArgsViewModel> RequestEInvoicingConfig;
        public EventHandler<RequestEventArgsViewModel> RequestAdvancedSettings;
        public EventHandler<RequestEventArgsViewModel> RequestConfigViewGenericScales;
        public EventHandler<RequestEventArgsViewModel> RequestSafeConfigView;

        public XConfigViewModel()
        {
            ViewId = nameof(XConfigViewModel);
            AllowMultipleInstances = false;
            Reload();
        }

        /// <summary>Reads the settings again (the edits not saved are dropped).</summary>
        public void Reload()
        {
            XConfigBE stored = GlobalVars.GlobalXConfigBE ?? _provider.Get(IniFile.ConfigID);
            _xconfig = stored != null ? stored.Clone() : new XConfigBE();
            _barcodeMasks = new ObservableCollection<BarcodeMaskBE>(_xconfig.BarcodeMasks ?? GlobalVars.GlobalBarcodeMasksList ?? new List<BarcodeMaskBE>());
            RaisePropertyChanged("XConfig");
            RaisePropertyChanged("BarcodeMasks");
        }

        /// <summary>The settings being edited.</summary>
        public XConfigBE XConfig
        {
            get { return _xconfig; }
            set { _xconfig = value; RaisePropertyChanged("XConfig"); }
        }

        public ObservableCollection<BarcodeMaskBE> BarcodeMasks
        {
            get { return _barcodeMasks; }
            set { SetProperty(ref _barcodeMasks, value, "BarcodeMasks"); }
        }

        public BarcodeMaskBE SelectedBarcodeMask
        {
            get { return _selectedBarcodeMask; }
            set { _selectedBarcodeMask = value; RaisePropertyChanged("SelectedBarcodeMask"); }
        }

        public ObservableCollection<Column> BarcodeMasksColumns => typeof(BarcodeMaskBE).GetColumns();

        /// <summary>Where the welcome page comes from: 0 a local file, 1 an address.</summary>
        public int WelcomeHtmlType
        {
            get { return ConfigHelper.Load<int>(ViewId + ".WelcomeHtmlType", "0", true); }
            set { ConfigHelper.Save<int>(ViewId + ".WelcomeHtmlType", "0", value, true); RaisePropertyChanged("WelcomeHtmlType"); }
        }

        public string WelcomeHtmlPath
        {
            get { return ConfigHelper.Load<string>(ViewId + ".WelcomeHtmlPath", "0", true); }
            set { ConfigHelper.Save<string>(ViewId + ".WelcomeHtmlPath", "0", value, true); RaisePropertyChanged("WelcomeHtmlPath"); }
        }

        /// <summary>The address being typed for the welcome page (copied to WelcomeHtmlPath when accepted).</summary>
        public string WelcomeHtmlUrlPath { get; set; }

        /// <summary>Saves the settings as the program's (and the barcode masks with them).</summary>
        public bool Save()
        {
            if (SystemSettings.CurrentUser != null && !SystemSettings.CurrentUser.CheckActionPermission(nameof(XConfigViewModel) + ".edit"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                return false;
            }
            _xconfig.BarcodeMasks = _barcodeMasks.ToList();
            if (!_provider.Save(_xconfig, false))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32296), Language.Translate(32323));
                return false;
            }
            GlobalVars.GlobalXConfigBE = _xconfig.Clone();
            GlobalVars.GlobalBarcodeMasksList = _xconfig.BarcodeMasks;
            NetworkSyncUtils.SendReloadDataListMessage(typeof(XConfigBE));
            MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(30427));
            return true;
        }

        /// <summary>Whether the phone box (true) or the mobile phone box (false) of the settings shows its text.</summary>
        public bool IsPhoneNumberTextShown { get; private set; }

        /// <summary>Shows the text of the phone box (true) or of the mobile phone box (false).</summary>
        public void ShowPhoneText(bool phoneNumber)
        {
            IsPhoneNumberTextShown = phoneNumber;
            RaisePropertyChanged("IsPhoneNumberTextShown");
        }

        public void OnRequestAdvancedSettings()
        {
            Raise(RequestAdvancedSettings);
        }

        /// <summary>
        /// The AT series communication settings being edited (the password in clear while edited;
        /// it is stored encrypted with the user name).
        /// </summary>
        public SeriesCommunicationConfig SeriesCommunicationConfig { get; private set; } = new SeriesCommunicationConfig();

        /// <summary>Reads the stored AT series communication settings for the AT web services screen.</summary>
        public void LoadingATCredentials()
        {
            var config = new SeriesCommunicationConfig();
            new ConfigProvider().Get(config);
            if (!string.IsNullOrEmpty(config.Password))
                config.Password = SimpleCrypt.Decrypt(config.Password, config.Username);
            SeriesCommunicationConfig = config;
            RaisePropertyChanged("SeriesCommunicationConfig");
        }

        /// <summary>
        /// Stores the AT series communication settings; false, with a warning, when the communication
        /// is active without a user name and a password.
        /// </summary>
        public bool ValidateCommunicationSeriesCredentials()
        {
            var config = SeriesCommunicationConfig;
            if (config.Active && (string.IsNullOrWhiteSpace(config.Username) || string.IsNullOrEmpty(config.Password)))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "AT", "Username / Password");
                return false;
            }
            new ConfigProvider().Save(new SeriesCommunicationConfig
            {
                Active = config.Active,
                Username = config.Username,
                Password = string.IsNullOrEmpty(config.Password) ? config.Password : SimpleCrypt.Encrypt(config.Password, config.Username)
            });
            return true;
        }

        /// <summary>
        /// Asks the AT series web service for the series registered with the credentials typed, and
        /// tells its answer.
        /// </summary>
        public bool TestCommunicationSeries()
        {
            var config = SeriesCommunicationConfig;
            string password = string.IsNullOrEmpty(config.Password) ? config.Password : SimpleCrypt.Encrypt(config.Password, config.Username);
            ConsultSeriesCommunicationResp answer;
            try
            {
                answer = new SeriesCommunicationWebService(config.Username, password).ConsultOperation(new ConsultSeriesRequest());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "AT", ex.Message);
                return false;
            }
            MessageDispatcher.ViewMessage(answer.IsValidResponse ? ViewMessageImage.Information : ViewMessageImage.Error, "AT",
                answer.InfoResultOper?.CodResultOper + " " + answer.InfoResultOper?.MsgResultOper);
            return answer.IsValidResponse;
        }

        private void Raise(EventHandler<RequestEventArgsViewModel> request)
        {
            request?.Invoke(this, new RequestEventArgsViewModel());
        }

        #region ViewModelBase

        public override XConfigBE Model => _xconfig;

        public override PresenterBase<XConfigBE> Presenter => null;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => _xconfig;

        public override Type ModelType => typeof(XConfigBE);

        public override string Title => Language.Translate(30102);

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    var options = new MenuGroup("Options", Language.Translate(30326));
                    var edit = new MenuGroup("edit", Language.Translate(30425));
                    edit.Items.Add(CreateMenuButton("save", Language.Translate(30427), "save", "16x16/save.png", "32x32/save.png", p => Save()));
                    var screens = new MenuGroup("Configurations", Language.Translate(30102));
                    screens.Items.Add(CreateMenuButton("EmailConfig", "E-mail", "EmailConfig", "16x16/mail.png", "32x32/mail.png", p => Raise(RequestEmailConfig)));
                    screens.Items.Add(CreateMenuButton("BarcodeMask", Language.Translate(32352), "BarcodeMask", "16x16/barcode.png", "32x32/barcode.png", p => Raise(RequestBarcodeMask)));
                    screens.Items.Add(CreateMenuButton("WebServicesAT", "AT", "WebServicesAT", "16x16/web.png", "32x32/web.png", p => Raise(RequestWebServicesAT)));
                    screens.Items.Add(CreateMenuButton("AutoUpdate", "Update", "AutoUpdate", "16x16/update.png", "32x32/update.png", p => Raise(RequestAutoUpdate)));
                    screens.Items.Add(CreateMenuButton("AutoUpdateServer", "Update server", "AutoUpdateServer", "16x16/update.png", "32x32/update.png", p => Raise(RequestAutoUpdateServer)));
                    screens.Items.Add(CreateMenuButton("AdvancedNetwork", "Network", "AdvancedNetwork", "16x16/network.png", "32x32/network.png", p => Raise(RequestAdvancedNetwork)));
                    screens.Items.Add(CreateMenuButton("PDTDocumentDefinition", "PDT", "PDTDocumentDefinition", "16x16/pdt.png", "32x32/pdt.png", p => Raise(RequestPDTDocumentDefinition)));
                    screens.Items.Add(CreateMenuButton("FTPRepository", "FTP", "FTPRepository", "16x16/ftp.png", "32x32/ftp.png", p => Raise(RequestFTPRepositoryConfig)));
                    screens.Items.Add(CreateMenuButton("EInvoicing", "e-Invoicing", "EInvoicing", "16x16/einvoice.png", "32x32/einvoice.png", p => Raise(RequestEInvoicingConfig)));
                    screens.Items.Add(CreateMenuButton("GenericScales", "Scales", "GenericScales", "16x16/scale.png", "32x32/scale.png", p => Raise(RequestConfigViewGenericScales)));
                    screens.Items.Add(CreateMenuButton("AdvancedSettings", "Advanced", "AdvancedSettings", "16x16/settings.png", "32x32/settings.png", p => OnRequestAdvancedSettings()));
                    var close = new MenuGroup("CloseGroup", Language.Translate(30429));
                    close.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", p => RaiseViewClosureRequest()));
                    options.Items.Add(edit);
                    options.Items.Add(screens);
                    options.LastItem = close;
                    _menu.Items.Add(options);
                }
                return _menu;
            }
        }

        #endregion
    }
}
