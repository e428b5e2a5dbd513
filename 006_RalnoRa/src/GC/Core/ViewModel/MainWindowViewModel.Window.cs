using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The main window's view model: it holds the ribbon (_menu, built by CreateMainMenu), the
    /// scheduler and user tasks view models the ribbon's tabs drive, and the requests the ribbon's
    /// commands make of the main window (dialogs and wizards the program shows when asked).
    /// </summary>
    public partial class MainWindowViewModel : BindableBase
    {
        private readonly IViewManager _window;
        private static SchedulerViewModel _schedulerVM;
        private readonly UserTasksViewModel _userTasksVM;
        private readonly ViewHelper _viewHelper = new ViewHelper();
        private readonly MenuGroups _menu = new MenuGroups();
        private readonly List<GCAddinEntryPoint> _plugins = new List<GCAddinEntryPoint>();

        private MenuGroup _favoritesPage;
        private MenuGroup _schedulerGroup;
        private MenuGroup _userTasksGroup;
        private MenuGroup _SATMenugroup;
        private MenuGroup _xdfree;
        private MenuGroup _saleDocumentsGroup;
        private MenuGroup _purchaseDocumentsGroup;
        private MenuGroup _stockDocumentsGroup;
        private MenuGroup _scriptGroup;
        private MenuGroup _dynamicReportsGroup;
        private MenuGroup _dynamicPivotReportsGroup;
        private MenuGroup _dynamicChartsGroup;
        private MenuGroup _dynamicDashboardGroup;
        private MenuGroup _diverseConfigGroup;

        private bool _canMinimizeRibbon;
        private bool _showDocumentsByNature;
        private bool _showButtonConfigDashboard;
        private bool _updatesAvailable;
        private bool _checkCovenantAgreementsAtStartUp;
        private string _backgroundProcessText;

        /// <summary>
        /// The window (its view manager hosts the screens the ribbon opens), the scheduler and the
        /// user tasks view models come first: the ribbon's scheduler and tasks tabs bind their
        /// commands. The ribbon is built once here; the plug-ins add to it through GetMainMenuDelegate.
        /// </summary>
        public MainWindowViewModel(IViewManager window, SchedulerViewModel schedulerVM, UserTasksViewModel userTasksVM)
        {
            _window = window;
            _schedulerVM = schedulerVM;
            _userTasksVM = userTasksVM;
            ShowUserTasksThings = userTasksVM != null;
            GetMainMenuDelegate = () => _menu;
            LoadUserPreferences();
            CreateMainMenu();
        }

        /// <summary>Builds the ribbon's tabs (MainWindowViewModel.cs).</summary>
        partial void CreateMainMenu();

        #region Ribbon

        public MenuGroups Menu
        {
            get { return _menu; }
        }

        public MenuGroup FavoritesPage { get { return _favoritesPage; } }
        public MenuGroup SATMenuGroup { get { return _SATMenugroup; } }
        public MenuGroup XDfree { get { return _xdfree; } }
        public MenuGroup SalesDocumentsGroup { get { return _saleDocumentsGroup; } }
        public MenuGroup ScriptsGroup { get { return _scriptGroup; } }
        public MenuGroup DynamicReportsGroup { get { return _dynamicReportsGroup; } }
        public MenuGroup DynamicPivotReportsGroup { get { return _dynamicPivotReportsGroup; } }
        public MenuGroup DynamicChartsGroup { get { return _dynamicChartsGroup; } }
        public MenuGroup DynamicDashboardGroup { get { return _dynamicDashboardGroup; } }
        public MenuGroup DiverseConfigGroup { get { return _diverseConfigGroup; } }

        public SchedulerViewModel SchedulerVM { get { return _schedulerVM; } }

        /// <summary>A program that shows the scheduler without this window (the agenda) hands its scheduler view model here.</summary>
        public static void SetSchedulerViewModel(SchedulerViewModel viewModel)
        {
            _schedulerVM = viewModel;
        }
        public UserTasksViewModel UserTasksVM { get { return _userTasksVM; } }

        /// <summary>The user tasks tab and layouts are shown when the program has the user tasks view model.</summary>
        public static bool ShowUserTasksThings { get; set; }

        public UserBE CurrentUser { get { return SystemSettings.CurrentUser; } }

        public bool IsAdministrator { get { return SystemSettings.CurrentUser != null && SystemSettings.CurrentUser.IsAdmin; } }

        /// <summary>
        /// A button whose command (registered under its key) runs the action with the parameter;
        /// showEditViewDirectly marks the entity lists whose entity view opens without the list.
        /// </summary>
        private MenuButton CreateMenuButton(string key, string caption, CommandParameter commandParameter, string smallIcon, string icon, Action<CommandParameter> command,
            Func<CommandParameter, bool> canExecute = null, bool showEditViewDirectly = false)
        {
            commandParameter.CommandId = key;
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command, canExecute ?? CanExecute));
            return new MenuButton(key, caption, key, commandParameter)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon),
                ShowEditViewDirectly = showEditViewDirectly
            };
        }

        private MenuButton CreateMenuButton(string key, string caption, string action, string smallIcon, string icon, Action<CommandParameter> command)
        {
            return CreateMenuButton(key, caption, new CommandParameter(action), smallIcon, icon, command);
        }

        /// <summary>A drop-down of buttons; with a command its main part runs it (action: the key).</summary>
        private SplitMenuButton CreateSplitMenuButton(string key, string caption, string smallIcon, string icon, Action<CommandParameter> command = null)
        {
            CommandParameter commandParameter = new CommandParameter(key) { CommandId = key };
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command, CanExecute));
            return new SplitMenuButton(key, caption, key, commandParameter)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon),
                HaveMainButton = command != null
            };
        }

        /// <summary>A check button; isChecked binds its state to the view model that owns the command.</summary>
        private CheckMenuButton CreateCheckMenuButton(string key, string caption, CommandParameter commandParameter, string smallIcon, string icon, Action<CommandParameter> command,
            BindingOperation isChecked = null)
        {
            commandParameter.CommandId = key;
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command, CanExecute));
            return new CheckMenuButton(key, caption, key, commandParameter, isChecked)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon)
            };
        }

        /// <summary>A ribbon command runs when the current user has the permission of its key.</summary>
        private bool CanExecute(CommandParameter param)
        {
            if (param == null || string.IsNullOrEmpty(param.CommandId))
                return true;
            return SystemSettings.CurrentUser != null && SystemSettings.CurrentUser.CheckActionPermission(param.CommandId);
        }

        #endregion

        #region Views

        /// <summary>Opens (or brings back the cached) screen of the parameter's view model.</summary>
        public void ShowView(CommandParameter param)
        {
            _viewHelper.ShowView(param);
        }

        /// <summary>Opens a new screen of the view model even when one is cached.</summary>
        public void ShowUncachedView(CommandParameter param)
        {
            _viewHelper.ShowUncachedView(param);
        }

        /// <summary>A screen shown once: an open one is brought to the front, else a new one is opened.</summary>
        public void ShowSingleView(CommandParameter param)
        {
            if (param == null || param.Parameter1 == null)
                return;
            if (_window != null && _window.ViewExists(param.Parameter1.Name))
                _window.ShowView(param.Parameter1.Name);
            else
                ShowView(param);
        }

        /// <summary>Opens the report of the parameter's type (ExtraData: the kind of documents or a factory of the report).</summary>
        public void ShowReportView(CommandParameter param)
        {
            try
            {
                if (param == null || param.Parameter1 == null)
                {
                    MessageDispatcher.Show(Localization.Language.Translate(32287));
                    return;
                }
                ShowReportLinkToView(param, null, null);
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32284), e.Message);
            }
        }

        /// <summary>Opens the map of the locations of the parameter's second type (the entities').</summary>
        private void ShowMapControlView(CommandParameter param)
        {
            ShowNewView(new MapControlViewModel(param.Parameter2));
        }

        private void ShowLicenseView(CommandParameter param)
        {
            ShowSingleView(new CommandParameter(typeof(LicenseViewModel)) { CommandId = param.CommandId });
        }

        private void ShowBDSystemView(CommandParameter param)
        {
            ShowSingleView(new CommandParameter(typeof(DataBaseAccessViewModel)) { CommandId = param.CommandId });
        }

        /// <summary>The manual checking account document (ExtraData: 0 customers, 1 suppliers) opens a screen of its own.</summary>
        private void ShowManualCheckingAccountView(CommandParameter param)
        {
            ShowUncachedView(param);
        }

        /// <summary>Each points discount document opens a screen of its own.</summary>
        private void ShowPointsDiscountView(CommandParameter param)
        {
            ShowUncachedView(param);
        }

        private void ShowPdfSigningManagerView(CommandParameter param)
        {
            ShowPdfSigningManagerViewRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Hands a view model to the factory of its type and shows the screen it makes.</summary>
        private void ShowNewView(ViewModelBase viewModel)
        {
            ViewFactory factory = Services.ViewFactoryService.GetService(viewModel.GetType());
            factory?.CreateOrAppendView(viewModel)?.Show();
        }

        #endregion

        #region Requests to the main window

        public event EventHandler<EventArgs> ShowExternConnViewRequest;
        public event EventHandler<EventArgs> ShowRecalculateStockViewRequest;
        public event EventHandler<CustomDataImportExportEventArgs> ShowCustomDataExportImportDialog;
        public event EventHandler<EventArgs> ShowCrmViewConfig;
        public event EventHandler<SOLRENIAEventArgs> ShowSOLRENIARequest;
        public event EventHandler ShowImportSaftDataRequest;
        public event EventHandler ShowGuitaSettingRequest;
        public event EventHandler ShowMatchingAccountsRequest;
        public event EventHandler<EventArgs> OfflineUploadRequest;
        public event EventHandler<EventArgs> OfflineDownloadRequest;
        public event EventHandler<EventArgs> PreferencesRequest;
        public event EventHandler<RequestEventArgsViewModel> RequestAutoUpdate;
        public event EventHandler<EventArgs> RequestAutoPen;
        public event EventHandler<EventArgs> RequestCashDro;
        public event EventHandler<EventArgs> RequestCashlogy;
        public event EventHandler<EventArgs> RequestPluginManager;
        public event EventHandler<EventArgs> RequestFastDemo;
        public event EventHandler<ExecuteWithWaitingDialogEventArgs> ExecuteWithWaitingDialog;
        public event EventHandler<RequestEventArgsViewModel> RequestRectifyLicense;
        public event EventHandler<EventArgs> RequestLicenseExtension;
        public event EventHandler<RequestEventArgsViewModel> RequestSupport;
        public event EventHandler OpenAccessoriesRequest;
        public event EventHandler<EventArgs> ShowBulkPaymentViewEvent;
        public event EventHandler<ExecuteWithWaitingDialogEventArgs> RebuildCheckingAccountsRequest;
        public event ClosureSlipRequestEventArgs ClosureSlipRequest;
        public event EventHandler<EventArgs> RequestShowAbout;
        public event EventHandler<EventArgs> RequestOnlineShopView;
        public event EventHandler<EventArgs> TPAMenuRequest;
        public event EventHandler<EventArgs> TPAOpenPeriodRequest;
        public event EventHandler<EventArgs> TPAClosePeriodRequest;

        public static event EventHandler<EntityModelManagerEventArgs> ShowEntityModelManagerView;
        public static event EventHandler<RefreshRibbonEventArgs> RefreshRibbonUserGroupChange;
        public static event EventHandler<ColumnChooserViewModelArgs> RequestColumnChooser;
        public static EventHandler ViewSettingReset;

        /// <summary>Actions the program runs once its main window is shown (plug-ins and views add them).</summary>
        public static List<Action> StartupActions = new List<Action>();

        /// <summary>Right-clicks of the screens, counted by the spy plug-in when it is there.</summary>
        public SpyEvent SpyEvent { get; } = new SpyEvent();

        private void ShowExternConnView(CommandParameter param)
        {
            ShowExternConnViewRequest?.Invoke(this, EventArgs.Empty);
        }

        private void RecalculateStock(CommandParameter param)
        {
            ShowRecalculateStockViewRequest?.Invoke(this, EventArgs.Empty);
        }

        private void ShowExportChooserView(CommandParameter param)
        {
            ShowCustomDataExportImportDialog?.Invoke(this, new CustomDataImportExportEventArgs { Import = false });
        }

        /// <summary>Asks for the package (a zip of exported resources) and opens its import.</summary>
        private void ShowImportOptions(CommandParameter param)
        {
            var file = ShowFileChooserDialogWithResult(this, new FileChooserEventArgs { Filter = "Zip (*.zip)|*.zip" });
            if (file.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(file.FileName))
                ShowCustomDataExportImportDialog?.Invoke(this, new CustomDataImportExportEventArgs { Import = true, FileOrFolder = file.FileName });
        }

        private void ShowCrmViewConfigView(CommandParameter param)
        {
            ShowCrmViewConfig?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Opens the SOLRENIA screen (ExtraData: 1 technician, 2 manager, 3 entry) with its saved configuration.</summary>
        private void ShowSOLRENIA(CommandParameter param)
        {
            var config = new SOLRENIA.Config();
            new ConfigProvider().Get(config);
            ShowSOLRENIARequest?.Invoke(this, new SOLRENIAEventArgs { Config = config, Screen = param.ExtraData is int screen ? screen : 0 });
        }

        private void ShowImportSaftData(CommandParameter param)
        {
            ShowImportSaftDataRequest?.Invoke(this, EventArgs.Empty);
        }

        private void ShowMatchingAccounts(CommandParameter param)
        {
            ShowMatchingAccountsRequest?.Invoke(this, EventArgs.Empty);
        }

        private void OfflineUpload(CommandParameter param)
        {
            OfflineUploadRequest?.Invoke(this, EventArgs.Empty);
        }

        private void OfflineDownload(CommandParameter param)
        {
            OfflineDownloadRequest?.Invoke(this, EventArgs.Empty);
        }

        private void ShowPreferencesOptions(CommandParameter param)
        {
            PreferencesRequest?.Invoke(this, EventArgs.Empty);
        }

        private void AutoUpdateButton(CommandParameter param)
        {
            RequestAutoUpdate?.Invoke(this, new RequestEventArgsViewModel(this) { Action = param.Action });
        }

        private void AutoPenButton(CommandParameter param)
        {
            RequestAutoPen?.Invoke(this, EventArgs.Empty);
        }

        private void ShowPluginManager(CommandParameter param)
        {
            RequestPluginManager?.Invoke(this, EventArgs.Empty);
        }

        private void ShowFastDemo(CommandParameter param)
        {
            RequestFastDemo?.Invoke(this, EventArgs.Empty);
        }

        private void RectifyLicense(CommandParameter param)
        {
            RequestRectifyLicense?.Invoke(this, new RequestEventArgsViewModel(this) { Action = param.Action });
        }

        private void ExtendLicense(CommandParameter param)
        {
            RequestLicenseExtension?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The support button (Support: the support screen behind its password).</summary>
        private void SupportButton(CommandParameter param)
        {
            RequestSupport?.Invoke(this, new RequestEventArgsViewModel(this) { Action = param.Action });
        }

        private void OpenAccessoriesView(CommandParameter param)
        {
            OpenAccessoriesRequest?.Invoke(this, EventArgs.Empty);
        }

        private void ShowBulkPaymentView(CommandParameter param)
        {
            ShowBulkPaymentViewEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Rebuilds every entity's checking account from its documents, behind the waiting dialog.</summary>
        private void RebuildCheckingAccount(CommandParameter param)
        {
            RebuildCheckingAccountsRequest?.Invoke(this, new ExecuteWithWaitingDialogEventArgs(Localization.Language.Translate(38063), () => new CheckingAccountCustomerProvider().RebuildEntityCheckingAccount()));
        }

        /// <summary>Runs a database maintenance job behind the waiting dialog; without the window it runs here.</summary>
        private void RunWithWaitingDialog(string title, Action action)
        {
            var args = new ExecuteWithWaitingDialogEventArgs(title, action);
            if (ExecuteWithWaitingDialog != null)
                ExecuteWithWaitingDialog(this, args);
            else
                action();
        }

        #endregion

        #region Preferences and startup

        public bool CanMinimizeRibbon
        {
            get { return _canMinimizeRibbon; }
            set { SetProperty(ref _canMinimizeRibbon, value, "CanMinimizeRibbon"); }
        }

        public bool ShowDocumentsByNature
        {
            get { return _showDocumentsByNature; }
            set { SetProperty(ref _showDocumentsByNature, value, "ShowDocumentsByNature"); }
        }

        public bool ShowButtonConfigDashboard
        {
            get { return _showButtonConfigDashboard; }
            set { SetProperty(ref _showButtonConfigDashboard, value, "ShowButtonConfigDashboard"); }
        }

        public bool UpdatesAvailable
        {
            get { return _updatesAvailable; }
            set { SetProperty(ref _updatesAvailable, value, "UpdatesAvailable"); }
        }

        public string BackgroundProcessText
        {
            get { return _backgroundProcessText; }
            set { SetProperty(ref _backgroundProcessText, value, "BackgroundProcessText"); }
        }

        /// <summary>Reads the current user's preferences into the window's settings.</summary>
        public void LoadUserPreferences()
        {
            var preferences = SystemSettings.CurrentUser?.Preferences;
            if (preferences == null)
                return;
            CanMinimizeRibbon = preferences.CanColapseMenu;
            ShowDocumentsByNature = preferences.ShowDocumentsByNature;
            _checkCovenantAgreementsAtStartUp = preferences.CheckCovenantAgreementsAtStartUp;
        }

        public void CheckCovenantAgreementsAtStartUpFlag()
        {
            _checkCovenantAgreementsAtStartUp = SystemSettings.CurrentUser.Preferences.CheckCovenantAgreementsAtStartUp;
        }

        /// <summary>The scheduler shows the resources' images as the user's preference says.</summary>
        public void UpdateShowResourceImage()
        {
            if (_schedulerVM != null)
                _schedulerVM.ShowResourceImage = SystemSettings.CurrentUser.Preferences.ShowSchedulerResourceImage;
        }

        /// <summary>Applies the preferences the open screens follow: their panels' lock.</summary>
        public void CheckPreferences()
        {
            UpdateLockViewPanelsInLoadedViewsRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The welcome and dashboard panels of the views' container are laid again.</summary>
        public static void SetViewContainerPanels()
        {
            SetViewContainerPanelsRequest?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Whether the configured business area (vehicles, workshops...) is one the licence's program
        /// line allows; when it is not, the user is told (showMessage) and the area's screens stay closed.
        /// </summary>
        public static bool CheckBusinnesAreaLicense(bool showMessage)
        {
            if (IsXDProgramLineValid((BusinessArea)GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea))
                return true;
            if (showMessage)
                MessageDispatcher.Show("A sua licença não permite a utilização desta área de negócio.\nPara mais informações contacte o seu parceiro distribuidor RENRELOR", "Informação de licenciamento", MessageButton.OK, MessageImage.Warning);
            return false;
        }

        #endregion

        #region Plug-ins and favourites

        /// <summary>
        /// Adds each plug-in (plugins/*.dll, enabled and authorized) to the add-ins tab: its button
        /// runs its command, or opens its view model, and its views are registered with the window;
        /// its document and entity extensions go to the screens that call them.
        /// </summary>
        /// <param name="catalog">The plug-ins' catalog; without one, PluginLoader's of plugins/.</param>
        private void LoadAllPlugins(MenuGroup addInGroup, System.ComponentModel.Composition.Primitives.ComposablePartCatalog catalog = null)
        {
            try
            {
                var container = new CompositionContainer(catalog ?? new PluginLoader().LoadPlugins());
                RalnoRa.Plugins.Manager.DocumentExtensionManager.DocumentPlugins = container.GetExports<IDocumentExtensions>();
                RalnoRa.Plugins.Manager.DocumentExtensionManager.EntityPlugins = container.GetExports<IEntityExtensions>();
                MenuGroup group = new MenuGroup("AddinsGroup", Localization.Language.Translate(32735));
                Manager.MailingManager.Extensions = container.GetExportedValues<Manager.IMailingExtensions>().ToList();
                foreach (IEntryPoint entryPoint in container.GetExportedValues<IEntryPoint>())
                {
                    GCAddinEntryPoint plugin = entryPoint.GetEntryPoint();
                    if (plugin == null)
                        continue;
                    _plugins.Add(plugin);
                    if (_window != null)
                        plugin.RegisterViews(_window);
                    var param = plugin.ViewModelType != null ? new CommandParameter(plugin.ViewModelType) : new CommandParameter(plugin.Id);
                    param.CommandId = plugin.Id;
                    var command = plugin.ExecuteCommand;
                    // Plug-ins name their commands alike ("Execute"): each is kept under its plug-in's type, without dots
                    // (the button's command id is also its WPF name).
                    string key = plugin.GetType().FullName.Replace('.', '_');
                    if (command != null)
                        CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command.Execute));
                    else
                        CommandBroker.Register(new DelegateCommand<CommandParameter>(key, ShowView, CanExecute));
                    group.Items.Add(new MenuButton(plugin.Id, plugin.Title, key, param) { SmallIcon = plugin.Icon16, Icon = plugin.Icon32 });
                }
                if (group.Items.Count > 0)
                    addInGroup.Items.Add(group);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>The vehicles (Auto) plug-in, when it is loaded.</summary>
        public GCAddinEntryPoint GetAutoPlugin()
        {
            return _plugins.FirstOrDefault(x => x.Id == "RalnoRa.GC.Auto");
        }

        /// <summary>
        /// Fills the favourites tab with a copy of each button the user marked (GlobalVars.MenuFavoritesConfig),
        /// in the order they were marked.
        /// </summary>
        public void CreateFavoritesMenu()
        {
            CreateFavoritesMenu(_menu, _favoritesPage);
        }

        /// <summary>
        /// The same for the ribbon and favourites page given (the dashboard's menu widget has only the
        /// ribbon, through GetMainMenuDelegate). The copies' keys end in "_favorite": the menu widget
        /// takes drops onto them.
        /// </summary>
        public static void CreateFavoritesMenu(MenuGroups menu, MenuGroup favoritesPage)
        {
            if (favoritesPage == null)
                return;
            favoritesPage.Items.Clear();
            if (GlobalVars.MenuFavoritesConfig == null)
                return;
            MenuGroup group = new MenuGroup("FavoritesGroup", favoritesPage.Caption);
            foreach (FavoriteMenu favorite in GlobalVars.MenuFavoritesConfig.Buttons.Values.OrderBy(x => x.Order))
            {
                MenuButton button = menu.FindButtonByKey(favorite.Key);
                if (button != null)
                    group.Items.Add(new MenuButton(button.Key + "_favorite", button.Caption, button.CommandID, button.CommandParameter) { Icon = button.Icon, SmallIcon = button.SmallIcon });
            }
            favoritesPage.Items.Add(group);
        }

        public void AddToFavorites(string commandId)
        {
            if (string.IsNullOrEmpty(commandId))
                return;
            if (GlobalVars.MenuFavoritesConfig == null)
                GlobalVars.MenuFavoritesConfig = new FavoritesMenuConfig();
            var config = GlobalVars.MenuFavoritesConfig;
            if (config.Buttons.ContainsKey(commandId))
                return;
            MenuButton button = _menu.FindButtonByKey(commandId);
            config.Buttons.Add(commandId, new FavoriteMenu(commandId) { Order = config.MaxOrder + 1, Caption = button?.Caption });
            SaveFavorites();
        }

        public void RemoveFromFavorites(string commandId)
        {
            if (string.IsNullOrEmpty(commandId) || GlobalVars.MenuFavoritesConfig == null || !GlobalVars.MenuFavoritesConfig.Buttons.Remove(commandId))
                return;
            SaveFavorites();
        }

        /// <summary>Saves the user's favourites and shows the tab again.</summary>
        private void SaveFavorites()
        {
            new ConfigProvider().Save(GlobalVars.MenuFavoritesConfig);
            CreateFavoritesMenu();
            OnMenuChanged(this, "FavoritesPage");
        }

        #endregion

        #region Diverse

        private void CallGarbageCollector(CommandParameter param)
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>Opens the address of the button's action in the system's browser.</summary>
        private void OpenWebUrl(CommandParameter param)
        {
            try
            {
                Process.Start(param.Action.Trim());
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>The user tasks tab's view buttons (simple, priority, gantt, detail, filter) go to the tasks panel.</summary>
        private void ShowTaskView(CommandParameter param)
        {
            _userTasksVM?.ShowTaskView(param);
        }

        /// <summary>Shows the database check: the tables off the schema's collation and those off InnoDB.</summary>
        private void BDDiagnosis(CommandParameter param)
        {
            Entities.BDDiagnosis diagnosis = Db.DiagnoseDatabase();
            string text = Localization.Language.Translate(42204) + ": " + diagnosis.OccurrencesCollation + Environment.NewLine
                + string.Join(Environment.NewLine, diagnosis.DetailsCollation) + Environment.NewLine + Environment.NewLine
                + Localization.Language.Translate(42205) + ": " + diagnosis.OccurrencesEngine + Environment.NewLine
                + string.Join(Environment.NewLine, diagnosis.DetailsEngine);
            MessageDispatcher.ViewMessage(diagnosis.NumTotalOccurrences == 0 ? ViewMessageImage.Information : ViewMessageImage.Warning, Localization.Language.Translate(45545), text);
        }

        /// <summary>Optimizes the database's tables (MySQL) or rebuilds its file (SQLite).</summary>
        private void CompressDatabase(CommandParameter param)
        {
            RunWithWaitingDialog(Localization.Language.Translate(32722), () => Db.VerifyDatabase());
        }

        private void FixCollation(CommandParameter param)
        {
            RunWithWaitingDialog(Localization.Language.Translate(42204), Db.FixCollation);
        }

        private void FixEngine(CommandParameter param)
        {
            RunWithWaitingDialog(Localization.Language.Translate(42205), Db.FixEngine);
        }

        /// <summary>Wipes the documents, movements and balances (master data stays) once the user confirms.</summary>
        private void ClearDocuments(CommandParameter param)
        {
            if (MessageDispatcher.Show(Localization.Language.Translate(32725) + "?", Constant.ApplicationName, MessageButton.YesNo, MessageImage.Warning, MessageResult.No) != MessageResult.Yes)
                return;
            RunWithWaitingDialog(Localization.Language.Translate(32725), () => Db.ClearAllData());
        }

        /// <summary>Reads every list the program keeps in memory (items, entities, configurations...) again.</summary>
        private void ReloadCache(CommandParameter param)
        {
            RunWithWaitingDialog(Localization.Language.Translate(37737), () => GlobalVars.LoadInitialConfigurations(false));
        }

        /// <summary>Opens the folder of the terminal's error log.</summary>
        private void RequestTerminalErrorLog(CommandParameter param)
        {
            try
            {
                System.IO.Directory.CreateDirectory(Constant.PathLog);
                Process.Start(Constant.PathLog);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>Starts the bundled remote support tool, as the POS does.</summary>
        private void RemoteSupportButton(CommandParameter param)
        {
            try
            {
                Process.Start(System.IO.Path.GetFullPath("..//..//tools//suportexd_win.exe"));
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>The update settings are asked of the window's update request, with the button's action.</summary>
        private void UpdateConfigButton(CommandParameter param)
        {
            RequestAutoUpdate?.Invoke(this, new RequestEventArgsViewModel(this) { Action = param.Action });
        }

        #endregion
    }

    /// <summary>Right-clicks of the screens, handed to the spy plug-in's handler when it is loaded.</summary>
    public class SpyEvent
    {
        public event EventHandler MouseDownEvent;

        public void MouseDown()
        {
            MouseDownEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class CustomDataImportExportEventArgs : EventArgs
    {
        public bool Import { get; set; }
        public string FileOrFolder { get; set; }
    }

    public class SOLRENIAEventArgs : EventArgs
    {
        public SOLRENIA.Config Config { get; set; }
        public int Screen { get; set; }
    }

    /// <summary>A job the main window runs behind its waiting dialog, with the dialog's title.</summary>
    public class ExecuteWithWaitingDialogEventArgs : EventArgs
    {
        public ExecuteWithWaitingDialogEventArgs(string actionTitle, Action action)
        {
            ActionTitle = actionTitle;
            Action = action;
        }

        public string ActionTitle { get; }
        public Action Action { get; }
    }

    public class EntityModelManagerEventArgs : EventArgs
    {
        public object Entity { get; set; }
        public Model.EntityModelAction Action { get; set; }
    }

    public class RefreshRibbonEventArgs : EventArgs
    {
        public MenuGroup Group { get; set; }
        public Tuple<string, string> ViewId { get; set; }
    }
}
