/*
 * Backs the GDPR settings screen: it loads or creates a persisted GDPRSettings object, exposes its
 * fields and five optional consent questions for binding, and saves them back through
 * ConfigProvider. The questions are stored in the settings as a dictionary keyed by the bit values
 * 1, 2, 4, 8 and 16. They are unpacked into per-question fields on construction and packed back on
 * save. The ribbon menu is built lazily from license modules, and its activate group is rebuilt in
 * place when GDPR is switched on or off. Consent sending shares GlobalVars.GDPR and a lazily
 * created DataProtectionServiceManager, so InitializeWebDatabaseConfig must run before batches,
 * questions, SMS or emails use that manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.Utils;
using System.Web;
using RalnoRa.Entities.DataProtectionService;
using RalnoRa.Business.DataProtectionService;
using RalnoRa.Entities.SMS;
using RalnoRa.Business.SMS;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.ViewModel
{
    public class GDPRManagerViewModel : ViewModelBase<GDPRSettings>, IDisposable
    {
        /// <summary>
        /// The settings object edited by this screen; Model and BaseModel return this same
        /// instance, and SendConsentment can make it the global GDPR settings.
        /// </summary>
        GDPRSettings _gdprSettings;
        SensitiveData _selectedSensitiveData;
        /// <summary>
        /// Built once by CreateMenu on the first read of Menu, then reused.
        /// </summary>
        MenuGroups _menu;
        /// <summary>
        /// Reused across activate and deactivate so the main window can replace the group by its
        /// key; it always holds exactly one button after AddActivateGroupToMenu.
        /// </summary>
        MenuGroup _activateGroup;

        /// <summary>
        /// Each question has an Active flag and a text. FillDicQuestions stores only active
        /// questions with non-blank text.
        /// </summary>
        bool _question1Active;
        string _question1;
        bool _question2Active;
        string _question2;
        bool _question3Active;
        string _question3;
        bool _question4Active;
        string _question4;
        bool _question5Active;
        string _question5;

        DataOperationLogConfigViewModel _dataOperationConfigVM;

        /// <summary>
        /// Used to persist both _gdprSettings and GlobalVars.GDPR.
        /// </summary>
        ConfigProvider _configProvider = new ConfigProvider();

        /// <summary>
        /// Created on demand by InitializeWebDatabaseConfig; batch, question and SMS calls use it
        /// afterwards, so they rely on that method having run first.
        /// </summary>
        DataProtectionServiceManager _dataProtectionServiceManager;

        /// <summary>
        /// Set after a successful save; LoadSensitiveData then skips reloading so the saved state
        /// is not replaced.
        /// </summary>
        bool _saved = false;

        public GDPRManagerViewModel()
        {
            base.AllowMultipleInstances = false;
            
            _gdprSettings = new GDPRSettings();
            // Creates the stored config on first use with default values, so later saves find an
            // existing entry.
            if (_configProvider.ConfigExists(_gdprSettings))
            {
                _configProvider.Get(_gdprSettings);
            }
            else
            {
                _configProvider.Save(_gdprSettings, true);
            }

            // Fills the backing fields directly, without change notifications, because nothing is
            // bound yet.
            GetQuestionsFromDic(_gdprSettings.Questions);

            DataOperationConfigVM = new DataOperationLogConfigViewModel();
        }

        public GDPRSettings GDPRSettings
        {
            get { return _gdprSettings; }
            set { _gdprSettings = value; }
        }

        /// <summary>
        /// Exposes the PasswordScore enum as an int for binding; the setter casts any int back
        /// without checking it is a defined member.
        /// </summary>
        public int MinimumPasswordScore
        {
            get { return (int)_gdprSettings.MinimumPasswordScore; }
            set { _gdprSettings.MinimumPasswordScore = (PasswordScore)value; }
        }

        /// <summary>
        /// Builds a new value-to-description map on every read. Enum value 0 is skipped, so it is
        /// never offered in the list.
        /// </summary>
        public Dictionary<int, string> ListPasswordStrenght
        {
            get
            {
                Type passwordScoreType = typeof(PasswordScore);
                EnumTypeConverter converter = new EnumTypeConverter(passwordScoreType);

                Dictionary<int, string> enums = new Dictionary<int, string>();
                foreach (Object value in Enum.GetValues(passwordScoreType))
                {
                    if ((int)value != 0)
                        enums.Add((int)value, new EnumMapper(value, converter.GetDisplayName(value)).Description);
                }
                return enums;
            }
        }

        /// <summary>
        /// Only the Active setters raise PropertyChanged; the text setters of the questions do not.
        /// </summary>
        public bool Question1Active
        {
            get { return _question1Active; }
            set { _question1Active = value; RaisePropertyChanged("Question1Active"); }
        }

        public string Question1
        {
            get { return _question1; }
            set { _question1 = value; }
        }

        public bool Question2Active
        {
            get { return _question2Active; }
            set { _question2Active = value; RaisePropertyChanged("Question2Active"); }
        }

        public string Question2
        {
            get { return _question2; }
            set { _question2 = value; }
        }

        public bool Question3Active
        {
            get { return _question3Active; }
            set { _question3Active = value; RaisePropertyChanged("Question3Active"); }
        }

        public string Question3
        {
            get { return _question3; }
            set { _question3 = value; }
        }

        public bool Question4Active
        {
            get { return _question4Active; }
            set { _question4Active = value; RaisePropertyChanged("Question4Active"); }
        }

        public string Question4
        {
            get { return _question4; }
            set { _question4 = value; }
        }

        public bool Question5Active
        {
            get { return _question5Active; }
            set { _question5Active = value; RaisePropertyChanged("Question5Active"); }
        }

        public string Question5
        {
            get { return _question5; }
            set { _question5 = value; }
        }

        /// <summary>
        /// The module flags query the license on every read; they are not cached.
        /// </summary>
        public bool GDPR2ModuleActive
        {
            get { return SolroMex.IsModuleActive(License.LicenseModules.GDPR2Module); }
        }

        public bool FunctionLogModuleActive
        {
            get { return SolroMex.IsModuleActive(License.LicenseModules.GDPRFunctionLogModule); }
        }

        public bool OperationLogModuleActive
        {
            get { return SolroMex.IsModuleActive(License.LicenseModules.GDPROperationLogModule); }
        }

        public bool ExportLogModuleActive
        {
            get { return SolroMex.IsModuleActive(License.LicenseModules.GDPRExportLogModule); }
        }

        public bool IsActive
        {
            get { return _gdprSettings.Active; }
        }

        public string StampText
        {
            get { return Language.Translate( 38801); }
        }

        /// <summary>
        /// True while GDPR is inactive, the inverse of IsActive; both are raised together by
        /// ActivateGDPR and DeActivateGDPR.
        /// </summary>
        public bool CanReactivate
        {
            get { return !_gdprSettings.Active; }
        }

        /// <summary>
        /// Group order in the ribbon is edition, then the consent and report groups (only with the
        /// GDPR2 module), then config, activate and close.
        /// </summary>
        private void CreateMenu()
        {
            MenuGroup min = new MenuGroup("EditionGroup", Language.Translate(42117));
            min.Items.Add(CreateMenuButton("save", Language.Translate(31), new CommandParameter("save"), "16x16/save.png", "32x32/save.png", SaveGDPRSettings));

            // Must run before the activate group is appended below, because it creates
            // _activateGroup when it is null.
            AddActivateGroupToMenu();

            MenuGroup config = new MenuGroup("config", Language.Translate(31138));
            // The panel configuration button carries ViewId in ExtraData, which
            // ShowPanelsConfiguration needs.
            config.Items.Add(CreateMenuButton("PanelConfig", Language.Translate(30413), new CommandParameter("PanelConfig") { ExtraData = ViewId }, "16x16/window_gear.png", "32x32/panel_config.png", ShowPanelsConfiguration));

            MenuGroup close = new MenuGroup("CloseGroup", Language.Translate(30354));
            close.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            MenuGroup maximized = new MenuGroup() { Caption = Language.Translate(42118) };
            maximized.Items.Add(min);
            if (GDPR2ModuleActive)
            {
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.GDPR2Module))
                {
                    MenuGroup sendConsentmentsGroup = new MenuGroup("sendConsentmentsGroup", Language.Translate(42119));
                    sendConsentmentsGroup.Items.Add(
                        CreateMenuButton("syncResponses", Language.Translate(42120), "syncResponses",
                        "16x16/secure_ok.png", "32x32/secure_ok.png", SyncResponses));

                    maximized.Items.Add(sendConsentmentsGroup);
                }
                
                // Each report button is added only if its own log module is licensed.
                MenuGroup gdprReports = new MenuGroup("gdprReports", Language.Translate(10340));
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.GDPRFunctionLogModule))
                {
                    gdprReports.Items.Add(
                        CreateMenuButton("FunctionLogReport", Language.Translate(42013),
                        new CommandParameter(typeof(FunctionLogReport)) { Action = "FunctionLogReport" },
                        "16x16/report_open.png", "32x32/report_open.png", ShowReportView));
                }
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.GDPROperationLogModule))
                {
                    gdprReports.Items.Add(
                        CreateMenuButton("dataOpearationReport", Language.Translate(42014),
                        new CommandParameter(typeof(DataOperationLogReport)) { Action = "DataOperationLogReport" },
                        "16x16/report_open.png", "32x32/report_open.png", ShowReportView));
                }
                if (Utils.SolroMex.IsModuleActive(License.LicenseModules.GDPRExportLogModule))
                {
                    gdprReports.Items.Add(
                        CreateMenuButton("ExportLogReport", Language.Translate(42015),
                        new CommandParameter(typeof(ExportLogReport)) { Action = "ExportLogReport" },
                        "16x16/report_open.png", "32x32/report_open.png", ShowReportView));
                }
                // An empty report group is left out of the menu.
                if (gdprReports.Items.Count > 0)
                {
                    maximized.Items.Add(gdprReports);
                }
            }
            maximized.Items.Add(config);

            if (_activateGroup != null) maximized.Items.Add(_activateGroup);
            maximized.Items.Add(close);

            _menu = new MenuGroups() { Caption = Language.Translate(39917) };
            _menu.Items.Add(maximized);
        }

        /// <summary>
        /// Shows a cancellable waiting dialog, runs the response sync, reports success or failure,
        /// then cancels the token to close the dialog.
        /// </summary>
        private void SyncResponses(CommandParameter obj)
        {
            var ctSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(42056), true);

            if (SensitiveDataManager.SyncEntityResponse())
            {
                MessageDispatcher.ViewMessage(Language.Translate(41676), Language.Translate(42057));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41688), Language.Translate(42058));
            }

            ctSource.Cancel();
        }

        /// <summary>
        /// Rebuilds the single button to match the current state: a deactivate button when active
        /// and an activate button when inactive. Both buttons share the key activateGDPR.
        /// </summary>
        private void AddActivateGroupToMenu()
        {
            if (_activateGroup == null)
            {
                _activateGroup = new MenuGroup("activateGroup", Language.Translate(42121));
            }
            if (_gdprSettings.Active)
            {
                // Clearing first keeps the group at one button when it is rebuilt repeatedly.
                _activateGroup.Items.Clear();
                _activateGroup.Items.Add(CreateMenuButton("activateGDPR", Language.Translate(42122), "deactivate", "16x16/stop.png", "32x32/stop.png", DeActivateGDPR));
            }
            else
            {
                _activateGroup.Items.Clear();
                _activateGroup.Items.Add(CreateMenuButton("activateGDPR", Language.Translate(42123), "activate", "16x16/ok_button.png", "32x32/ok_button.png", ActivateGDPR));
            }
        }

        /// <summary>
        /// Changes only the in-memory flag; it is persisted when SaveGDPRSettings runs. The main
        /// window is told to swap the activate group by its key so the ribbon shows the opposite
        /// button.
        /// </summary>
        public void ActivateGDPR(CommandParameter obj)
        { 
            _gdprSettings.Active = true;
            AddActivateGroupToMenu();
            GC.Core.ViewModel.MainWindowViewModel.OnMenuChanged(this, _activateGroup.Key, _activateGroup, ViewId);

            RaisePropertyChanged("IsActive");
            RaisePropertyChanged("CanReactivate");
        }

        /// <summary>
        /// Mirror of ActivateGDPR: sets the in-memory flag to false, refreshes the ribbon group and
        /// raises the same two properties.
        /// </summary>
        private void DeActivateGDPR(CommandParameter obj)
        {
            _gdprSettings.Active = false;
            AddActivateGroupToMenu();
            GC.Core.ViewModel.MainWindowViewModel.OnMenuChanged(this, _activateGroup.Key, _activateGroup, ViewId);
            RaisePropertyChanged("IsActive");
            RaisePropertyChanged("CanReactivate");
        }

        /// <summary>
        /// Runs only when the parameter carries an action and the user does not answer No. The
        /// action is TextMessage for SMS or Email.
        /// </summary>
        private void SendConsentment(CommandParameter obj)
        {
            if (obj != null && !string.IsNullOrEmpty(obj.Action))
            {
                if (MessageDispatcher.Show(Language.Translate(42124), Language.Translate(31), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.No)
                {
                    return;
                }

                // Makes the global settings this very instance, so changes made through
                // GlobalVars.GDPR, such as DatabaseConfigSent, also show up in _gdprSettings.
                GlobalVars.GDPR = this._gdprSettings;

                // Registers or updates the database with the data protection service, and creates
                // the manager that the send methods use.
                if (!this.InitializeWebDatabaseConfig())
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(42126), Language.Translate(42125));
                    return;
                }

                if (obj.Action.Equals("TextMessage"))
                {
                    var ctSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(42127), true);
                    this.SendConsentmentTextMesssage();
                    ctSource.Cancel();
                }
                else if (obj.Action.Equals("Email"))
                {
                    var ctSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(42128), true);
                    this.SendConsentmentEmails(new List<Entity>());
                    ctSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Opens the report chosen by the command parameter with Customer as the linked view name.
        /// </summary>
        private void ShowReportView(CommandParameter Param)
        {
            MainWindowViewModel.ShowReportLinkToView(Param, this, "Customer");
        }

        /// <summary>
        /// Needs the ViewId that CreateMenu put in ExtraData; without it nothing opens.
        /// </summary>
        private void ShowPanelsConfiguration(CommandParameter parameter)
        {
            if (parameter != null && parameter.ExtraData != null)
            {
                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }

        /// <summary>
        /// Saves in this order: backup password check, optional confirmation, question validation,
        /// config save, global copy and notification, sensitive data save, data operation config
        /// save, then a success message.
        /// </summary>
        private void SaveGDPRSettings(CommandParameter param)
        {
            #region #61802: Palavra-passe obrigatória de cópias de segurança não definida
            // When backup passwords are required, an empty password aborts before any other step.
            if (_gdprSettings.UseBackupPassword)
            {
                if (string.IsNullOrEmpty(_gdprSettings.BackupPassword))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), Language.Translate(42129));
                    return;
                }
            }
            #endregion

            MessageResult result = MessageResult.None;
            string paramAction = string.Empty;

            // Reads ExtraData as an action string. An onClose value skips the confirmation and
            // counts as Yes.
            try
            {
                if (param != null && param.ExtraData != null)
                {
                    paramAction = param.ExtraData.ToString();
                }
            }
            catch { }

            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && paramAction != "onClose")
            {
                result = MessageDispatcher.Show(Language.Translate(35499), Language.Translate(35500), MessageButton.YesNo, MessageImage.Question);
            }
            if (paramAction == "onClose") result = MessageResult.Yes;

            // Also proceeds when the user preference turns confirmations off, because result is
            // still None in that case.
            if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                // Rebuilds the questions dictionary in place. On any validation error nothing is
                // saved, but the dictionary has already been cleared and partly refilled.
                FunctionResponse response = FillDicQuestions(_gdprSettings.Questions);
                if (response.Success == false)
                {
                    response.ShowErrorMessage(false, false);
                    return;
                }
                if (_configProvider.Save(_gdprSettings))
                {
                    // Copies the saved values into the shared global settings and raises Active so
                    // listeners pick up the change.
                    GlobalVars.GDPR.Fill(_gdprSettings);
                    GlobalVars.GDPR.RaisePropertyChanged("Active");

                    SensitiveDataManager.SaveAll();
                    // Logging registration is refreshed only when the data operation config saves
                    // successfully.
                    if (DataOperationConfigVM.Save())
                    {
                        DataOperationLogManager.RegisterFromConfig();
                    }

                    MessageDispatcher.ViewMessage(Language.Translate(41676), Language.Translate(35501));

                    _saved = true;
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), Language.Translate(42130));
                }
            }
        }

        /// <summary>
        /// Clears the dictionary, then adds each active question under its bit key: 1, 2, 4, 8 or
        /// 16. For example, Question3 is stored under 4. Each active question with blank text adds
        /// an error naming its position, and processing continues, so all blank questions are
        /// reported at once.
        /// </summary>
        private FunctionResponse FillDicQuestions(Dictionary<int, string> dic)
        {
            FunctionResponse response = new FunctionResponse();
            response.Success = true;
            response.CanShowErrorMessage = true;

            dic.Clear();

            if (_question1Active)
            {
                if (!string.IsNullOrWhiteSpace(Question1))
                {
                    dic.Add(1, Question1);
                }
                else
                {
                    response.AppendError(Language.Translate(42131, "1"));
                }
            }
            if (_question2Active)
            {
                if (!string.IsNullOrWhiteSpace(Question2))
                {
                    dic.Add(2, Question2);
                }
                else
                {
                    response.AppendError(Language.Translate(42131, "2"));
                }
            }
            if (_question3Active)
            {
                if (!string.IsNullOrWhiteSpace(Question3))
                {
                    // Keys are bit values, not positions: question 3 maps to 4.
                    // GetQuestionsFromDic must use the same mapping.
                    dic.Add(4, Question3);
                }
                else
                {
                    response.AppendError(Language.Translate(42131, "3"));
                }
            }
            if (_question4Active)
            {
                if (!string.IsNullOrWhiteSpace(Question4))
                {
                    dic.Add(8, Question4);
                }
                else
                {
                    response.AppendError(Language.Translate(42131, "4"));
                }
            }
            if (_question5Active)
            {
                if (!string.IsNullOrWhiteSpace(Question5))
                {
                    dic.Add(16, Question5);
                }
                else
                {
                    response.AppendError(Language.Translate(42131, "5"));
                }
            }
            return response;
        }

        /// <summary>
        /// Reverses FillDicQuestions: each key 1, 2, 4, 8 or 16 marks the matching question active
        /// and sets its text. Other keys are ignored. A null or empty dictionary leaves all
        /// questions inactive.
        /// </summary>
        private void GetQuestionsFromDic(Dictionary<int, string> dic)
        {
            if (dic != null && dic.Count > 0)
            {
                foreach (KeyValuePair<int, string> kv in dic)
                {
                    if (kv.Key == 1)
                    {
                        _question1Active = true;
                        _question1 = kv.Value;
                    }
                    else if (kv.Key == 2)
                    {
                        _question2Active = true;
                        _question2 = kv.Value;
                    }
                    else if (kv.Key == 4)
                    {
                        _question3Active = true;
                        _question3 = kv.Value;
                    }
                    else if (kv.Key == 8)
                    {
                        _question4Active = true;
                        _question4 = kv.Value;
                    }
                    else if (kv.Key == 16)
                    {
                        _question5Active = true;
                        _question5 = kv.Value;
                    }
                }
            }
        }
        /// <summary>
        /// Asks the view host to close this view; false is passed to RaiseViewClosureRequest.
        /// </summary>
        private void CloseView(CommandParameter param)
        {
            base.RaiseViewClosureRequest(false);
        }

        public string ClientFiscalName
        {
            get
            {
                return SolroMex.ClientFiscalName;
            }
        }
        #region
        public override GDPRSettings Model
        {
            get { return _gdprSettings; }
        }

        /// <summary>
        /// No presenter is used; both Presenter and BasePresenter return null.
        /// </summary>
        public override PresenterBase<GDPRSettings> Presenter
        {
            get { return null; }
        }

        public override Type ModelType
        {
            get { return typeof(GDPRSettings); }
        }

        public override string Title
        {
            get { return Language.Translate(42059); }
        }

        /// <summary>
        /// Builds the menu on first access and returns the cached instance after that.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                    CreateMenu();
                return _menu;
            }
        }

        /// <summary>
        /// Consent, report and sync actions are enabled only while GDPR is active; every other
        /// action is always allowed. The parameter must not be null, because its Action is read
        /// directly.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            string action = param.Action;
            if (action == "TextMessage" || action == "Email" ||
                action == "FunctionLogReport" || action == "DataOperationLogReport" || action == "ExportLogReport" || action == "syncResponses")
            {
                return _gdprSettings.Active;
            }
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return _gdprSettings; }
        }
        #endregion
        /// <summary>
        /// Returns a new list on each read, holding only types marked ByField.
        /// </summary>
        public static List<SensitiveData> SensitiveDataTypes
        {
            get { return SensitiveDataManager.SensitiveDataTypes.Where(x => x.ByField == true).ToList(); }
        }

        public SensitiveData SelectedSensitiveData
        {
            get { return _selectedSensitiveData; }
            set { _selectedSensitiveData = value; }
        }

        /// <summary>
        /// Reloads sensitive data only if this screen has not saved yet.
        /// </summary>
        public void LoadSensitiveData()
        {
            if (_saved == false) SensitiveDataManager.Load(false);
        }

        public DataOperationLogConfigViewModel DataOperationConfigVM
        {
            get { return _dataOperationConfigVM; }
            set { _dataOperationConfigVM = value; }
        }

        /// <summary>
        /// Sends the database details to the data protection service. The business name falls back
        /// to the client fiscal name, and the footer text is trimmed or empty. The first call adds
        /// the config and marks it sent; later calls update it.
        /// </summary>
        public bool InitializeWebDatabaseConfig()
        {
            try
            {
                bool result = false;
                DatabaseConfig dbConfig = new DatabaseConfig();
                dbConfig.DatabaseID = GlobalVars.GDPR.DatabaseIdentifier.ToString();
                dbConfig.BusinessName = string.IsNullOrWhiteSpace(GlobalVars.GDPR.BusinessName) ? SolroMex.ClientFiscalName : GlobalVars.GDPR.BusinessName;
                dbConfig.CustomizedGDPRText = string.IsNullOrWhiteSpace(GlobalVars.GDPR.FooterMessage) ? string.Empty : GlobalVars.GDPR.FooterMessage.Trim();

                // The manager created here is the one the batch, question and SMS calls use later.
                if (_dataProtectionServiceManager == null)
                {
                    _dataProtectionServiceManager = new DataProtectionServiceManager();
                }

                if (GlobalVars.GDPR.DatabaseConfigSent == false)
                {
                    result = _dataProtectionServiceManager.AddDatabaseConfig(dbConfig);

                    if (result == true)
                    {
                        GlobalVars.GDPR.DatabaseConfigSent = true;
                    }
                    else
                    {
                        // A failed first registration shows an error and leaves DatabaseConfigSent
                        // false, so the next call tries to add again.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(42126), Language.Translate(42125));
                        return false;
                    }
                }
                else
                {
                    result = _dataProtectionServiceManager.UpdateDatabaseConfig(dbConfig);
                }

                // Persists the global settings only on success, so the DatabaseConfigSent flag
                // survives a restart.
                if (result) _configProvider.Save((IConfig)GlobalVars.GDPR);

                return result;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Looks up the batch for the id from GenerateBatchId and reuses it if stored. Otherwise it
        /// creates, saves and returns a new batch holding the current global questions. Returns
        /// null if anything throws.
        /// </summary>
        public GDPREntityConsentmentBatch GetCurrentEntityConsentmentBatch()
        {
            try
            {
                GDPREntityConsentmentBatchProvider provider = new GDPREntityConsentmentBatchProvider();
                string newBatchId = GlobalVars.GDPR.GenerateBatchId();

                GDPREntityConsentmentBatch obj = null;

                if (provider.Exists(newBatchId))
                {
                    obj = provider.Get(newBatchId);
                }
                else
                {
                    obj = new GDPREntityConsentmentBatch();
                    obj.BatchId = newBatchId;
                    obj.CreationDate = DateTime.Now;
                    obj.Description = "Consentment Batch";
                    obj.Questions = GlobalVars.GDPR.Questions;

                    // Questions are sent to the service only for a newly saved batch, each with
                    // its bit key as QuestionBits. A failed question is logged and the loop
                    // continues.
                    if (provider.Save(obj, true))
                    {
                        foreach (KeyValuePair<int, string> kv in obj.Questions)
                        {
                            if (!_dataProtectionServiceManager.AddQuestion(new Question()
                            {
                                DatabaseID = GlobalVars.GDPR.DatabaseIdentifier.ToString(),
                                BatchID = obj.BatchId.ToString(),
                                Description = kv.Value,
                                QuestionBits = kv.Key
                            }))
                            {
                                Log.Write("Data Protection Service Manager (AddQuestion Method) not save");
                            }
                        }
                    }
                }

                return obj == null ? null : obj;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the current batch id, or an empty string when no batch could be obtained.
        /// </summary>
        public string CreateNewBatchId()
        {
            GDPREntityConsentmentBatch obj = GetCurrentEntityConsentmentBatch();
            if ((object)obj != null)
            {
                return obj.BatchId;
            }
            return "";
        }

        /// <summary>
        /// Does nothing without an SMS config that has a sender name. Otherwise it gets an API key
        /// and posts one SMS batch tagged with the license number, batch id and database id.
        /// </summary>
        private void SendConsentmentTextMesssage()
        {
            // Send sms
            if (GlobalVars.GlobalSMSConfig == null || string.IsNullOrWhiteSpace(GlobalVars.GlobalSMSConfig.AlfaSender)) return;

            string batchId = this.CreateNewBatchId();
            SmsManager smsManager = new SmsManager();
            SmsGetApiResponse res = smsManager.GetApiKey();

            List<SMSInfo> recipientList = new List<SMSInfo>();

            recipientList.Add(new SMSInfo { CustomerID = "00000000-0000-0000-0000-000000000000", PhoneNumber = "900000000" });

            if (recipientList.Count > 0)
            {
                SMSBatch sms = new SMSBatch
                {
                    AccountLicense = SolroMex.Number,
                    BatchID = batchId,
                    AlfaSender = GlobalVars.GlobalSMSConfig.AlfaSender,
                    APIKey = res.APIKey,
                    DatabaseID = GlobalVars.GDPR.DatabaseIdentifier.ToString(),
                    RecipientList = recipientList
                };

                _dataProtectionServiceManager.PostSMSBatch(sms);
            }
        }

        /// <summary>
        /// An empty list returns before the mail engine is configured. The engine must accept the
        /// GDPR mailing configuration, or an error is shown and nothing is sent.
        /// </summary>
        private void SendConsentmentEmails(List<Entity> entityList)
        {
            if (entityList.Count == 0) return;

            HtmlMailingEngine engine = new HtmlMailingEngine();

            if (!engine.SetEmailConfiguration(FunctionsMailling.FunctionGDPR))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(42132), Language.Translate(36265));
                return;
            }

            string batchId = this.CreateNewBatchId();
            string databaseId = GlobalVars.GDPR.DatabaseIdentifier.ToString();
            string guid = "";
            string checkSum = "";
            // Placeholders in order: database id, batch id, entity guid, checksum.
            string url = "https://consent-site.example/{0}/{1}/{2}/{3}";
            string subject = Language.Translate(42133);
            // SITELINK is a placeholder replaced per entity with that entity's link; the business
            // name is HTML-encoded before it is inserted.
            string body = @"<p>Exmo.(a) Sr.(a),</p>
                    <p>Com os meus melhores cumprimentos</p>
                    <p>A entrada em vigor do novo Regulamento Geral de Prote&ccedil;&atilde;o de Dados (RGPD) vem introduzir uma s&eacute;rie de novas regras que visam aumentar a prote&ccedil;&atilde;o de dados pessoais pelas empresas face aos cidad&atilde;os em particular.</p>
                    <p>A nossa empresa pretende manter a boa conduta que sempre mantivemos no tratamento de dados pessoais, cumprindo tamb&eacute;m agora para com&nbsp; as novas regras do RGPD, respeitando assim a privacidade dos nossos clientes.</p>
                    <p>Para que possa continuar a conhecer a nossa atividade, desde novidades, not&iacute;cias e campanhas/promo&ccedil;&otilde;es, assim como informa&ccedil;&otilde;es sobre os servi&ccedil;os prestados, necessitamos do seu consentimento expl&iacute;cito.</p>
                    <p>Nesse sentido, solicitamos-lhe, por favor, que aceda a um question&aacute;rio, clicando <a href=""SITELINK"" target=""_blank"" rel =""noopener"">aqui</a>, para dar o seu consentimento, e assinalar as op&ccedil;&otilde;es pretendidas. Demora apenas alguns segundos.</p>
                    <p>Em nome da " + HtmlEncode(string.IsNullOrWhiteSpace(GlobalVars.GDPR.BusinessName) ? SolroMex.ClientFiscalName : GlobalVars.GDPR.BusinessName) + @" agradecemos a sua aten&ccedil;&atilde;o e colabora&ccedil;&atilde;o.</p>";
            // Collects one line per entity: sent, failed with the engine log, or failed with an
            // exception.
            List<string> logList = new List<string>();

            for (int i = 0; i < entityList.Count; i++)
            {
                // Each entity has its own try block, so a failure for one entity does not stop the
                // others.
                try
                {
                    guid = entityList[i].Guid.ToString();
                    // The checksum is SHA256 over databaseId + batchId + guid joined with no
                    // separator. Changing the order, or adding a separator, changes the checksum
                    // of every link.
                    checkSum = Hash.GetHash(databaseId + batchId.ToString() + guid, Hash.HashType.SHA256, UTF8Encoding.UTF8);

                    string shortenUrl = string.Format(url, databaseId, batchId.ToString(), guid, checkSum);
                    // The short URL replaces the full link only when the shortener returns one;
                    // otherwise the full link is used.
                    string shortUrl = XDUrlShortnerServiceManager.GetShortURL(shortenUrl);
                    if (shortUrl != null) shortenUrl = shortUrl;
                    MessageEntity msg = new MessageEntity();
                    // Each entity must be an IPersonalDataHolder. A failed cast throws, and the
                    // catch records it for that entity only.
                    msg.Entity = (IPersonalDataHolder)entityList[i];
                    msg.Layout = new EngineLayout(subject, body.Replace("SITELINK", shortenUrl), true);

                    if (engine.Send(msg))
                    {
                        logList.Add(Language.Translate(37319) + " - " + entityList[i].KeyId + ":" + entityList[i].Name);
                    }
                    else
                    {
                        logList.Add(Language.Translate(38168) + " - " + entityList[i].KeyId + ":" + entityList[i].Name + "\n\t" + engine.GetLog()?.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    logList.Add(Language.Translate(42134, entityList[i].KeyId, entityList[i].Name));
                }
            }
        }

        /// <summary>
        /// Encodes with HttpUtility.HtmlEncode, then turns every remaining character above 127 into
        /// a numeric entity. For example, a character with code 321 becomes &amp;#321;. The text
        /// must not be null, because its Length is read.
        /// </summary>
        private string HtmlEncode(string text)
        {
            char[] chars = HttpUtility.HtmlEncode(text).ToCharArray();
            // The capacity is a first guess of the length plus 10 percent; StringBuilder grows if
            // the output is longer.
            StringBuilder result = new StringBuilder(text.Length + (int)(text.Length * 0.1));

            foreach (char c in chars)
            {
                int value = Convert.ToInt32(c);
                if (value > 127)
                    result.AppendFormat("&#{0};", value);
                else
                    result.Append(c);
            }

            return result.ToString();
        }

        /// <summary>
        /// Implemented explicitly, so Dispose is reached through the IDisposable interface; it
        /// calls the base class Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
