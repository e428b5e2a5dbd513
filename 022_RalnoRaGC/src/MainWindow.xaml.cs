/*
 * Builds the main window once login start-up has finished: the constructor waits for the start-up
 * thread, then either shuts down or runs InitializeSettings. InitializeSettings splits loading
 * between a BackgroundWorker and the UI thread. The worker loads settings and creates the
 * user-tasks, scheduler and main view models, in that order. The UI thread waits on one
 * AutoResetEvent per view model before building the views that need it. A splash screen gets a
 * step count and an estimated remaining time after each stage. The worker finally signals
 * App.StartUp.MainThread, and the UI thread waits for that before leaving the loading state and
 * starting device and document services.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System.ComponentModel.Composition.Hosting;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.Helpers;
using MahApps.Metro.Controls;
using System.Threading;
using System.Windows.Shell;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.CustomControls;
using System.Management;
using RalnoRa.Plugins;
using RalnoRa.GC.Views.POS;
using RalnoRa.DataSync;
using RalnoRa.Data;
using RalnoRa.Business;
using System.Windows.Media.Effects;
using RalnoRa.UI;
using RalnoRa.GC.Utils;
using System.Windows.Forms;
using System.Windows.Interop;
using RalnoRa.GC.ViewModel;

namespace RalnoRa.GC
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXRibbonWindow, IViewManager, ISubscriber
    {
        #region INITIALIZE DATA

        #region Properties

        /// <summary>
        /// Created on the background worker in InitializeSettings, not in the constructor; it is
        /// only safe to read on the UI thread after viewModel_wait has been passed.
        /// </summary>
        RalnoRa.GC.Core.ViewModel.MainWindowViewModel viewModel;

        DevExpress.Xpf.Docking.DocumentPanel _welcomePage;
        private Microsoft.Web.WebView2.Wpf.WebView2 _webBrowser;
        /// <summary>
        /// Filled from the config provider by LoadSIBSMBReferenceService; it stays a blank instance
        /// when no saved config exists.
        /// </summary>
        private SIBSPayment _SIBSPayment;
        DevExpress.Xpf.Docking.DocumentPanel _dashboard;
        BackgroundProcessView backgroundProcessView;

        private Views.POS.PointOfSaleView _posView;
        public Views.POS.PointOfSaleView PosView
        {
            get { return _posView; }
            set { _posView = value; }
        }

        public RibbonStatusBarControl StatusBarController => StatusBar;

        NotificationClientViewModel _notificationClientViewModel;
        /// <summary>
        /// Also assigned in LoadSIBSMBReferenceService, so it holds a value only after the
        /// background worker has reached that call.
        /// </summary>
        ConfigProvider _configProvider;
        bool _mustShutdown;
        bool _alreadyActivated;

        bool offlineMessageShowing;

        /// <summary>
        /// Entity types this window reports as subscribed to; Preferences is the only entry.
        /// </summary>
        private readonly List<Type> _subscribingTypes = new List<Type>() { typeof(Preferences) };
        String _shutDownReason = "";

        /// <summary>
        /// A fresh GUID per window instance, so each MainWindow gets a distinct subscriber key.
        /// </summary>
        private String _subscriberKey = Guid.NewGuid().ToString();

        ICollectionView themesCollection;

        #endregion Properties

        /// <summary>
        /// Static, so handlers attached here are shared across all MainWindow instances rather than
        /// tied to one window.
        /// </summary>
        public static event EventHandler<EventArgs> ShowConfigDashboardRequest;
        
        #region Constructor

        public MainWindow()
        {
            isLoading = true;
            DevExpress.XtraScheduler.SchedulerCompatibility.Base64XmlObjectSerialization = false; //Fix for crash on new scheduler with BinnarySerialization
            InitializeComponent();

            _notificationClientViewModel = new NotificationClientViewModel();

            // Only wait for thread AFTER login window gets opened (not to freeze it while app loads), and
            // ONLY if the startup has not finished it's task (shutdown-aborted, login complete)
            if (App.StartUp.Aborted == false)
            {
                // A logged-in start-up has already signalled completion, so waiting again could
                // block on an event nobody will set.
                if (App.StartUp.IsLoggedIn == false)
                {
                    App.StartUp.MainThread.WaitOne();
                }
            }

            // On a failed start-up the start-up object is disposed and shutdown is requested
            // without building the UI. The constructor still returns normally.
            if (App.StartUp.Result == false)
            {
                App.StartUp.Dispose();
                Shutdown.Now(false);
            }
            else
            {
                InitializeSettings();
            }
            
        }

        #endregion Constructor

        #region Initialization

        /// <summary>
        /// Must run on the UI thread. It blocks that thread on its own events while the worker
        /// runs, then touches WPF controls directly. A failure inside the worker is only logged,
        /// and every event is still released, so this method never waits forever on the view-model
        /// events.
        /// </summary>
        public void InitializeSettings()
        {
            StartupView splash = App.StartUp.View;
            ViewHelper.LoadCacheInfo();
            ViewHelper viewHelper = new ViewHelper();
            List<KeyValuePair<Type, ViewCacheOptions>> preloadableView = viewHelper.GetPreloadableViews();
            DateTime dateTimeLoading = DateTime.Now;
            // Time budget in milliseconds handed to the ETA helper: 15000 normally, 25000 while
            // the initial configuration is still loading.
            double loadViewInMilleSeconds = 15000;
            // Eight matches the fixed splash steps below, each of which increments the counter
            // once. Preloadable views add one step each: with 3 of them the splash maximum becomes
            // 11.
            int maxNumberOfLoadStepViewInGC = 8;
            int currentNumberOfLoadStepViewInGC = 0;

            if (GlobalVars.IsLoadingInitialConfiguration) loadViewInMilleSeconds += 10000;
            if (preloadableView != null && preloadableView.Count > 0) maxNumberOfLoadStepViewInGC += preloadableView.Count;

            splash.SetSplashMaxCounterLoadGC(maxNumberOfLoadStepViewInGC);

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(39249));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            // Each stage repeats this pattern: advance the counter, set a label, push the count,
            // and push the ETA from elapsed time and steps done, truncated to whole seconds.
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            //Active CurrentCulture
            try
            {
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(IniFile.CultureName());
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(IniFile.CultureName());
            }
            catch (Exception ex)
            {
                // If the configured culture cannot be built and it is pt-AO or pt-MZ, pt-PT is
                // used instead. Any other failure is logged and the thread keeps its current
                // culture.
                if (IniFile.CultureName() == "pt-AO" || IniFile.CultureName() == "pt-MZ")
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-PT");
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-PT");
                }
                else Log.Write(ex);
            }

            // Global Culture NumberFormat.CurrencyDecimalDigits must match Decimal Places of the Current Currency
            ApplyBaseCurrencyToCulture();

            if (SolroMex.XDProgram == RalnoRa.License.XDProg.XDRetail)
            {
                this.Title = "XD Retail - " + RalnoRa.License.Converter.ProductToName(SolroMex.XDProduct, IniFile.Lang);
            }
            else
            {
                Title = "XD GC - " + RalnoRa.License.Converter.ProductToName(SolroMex.XDProduct, IniFile.Lang);
            }

            // Polls every 100 ms on the calling thread until the initial configuration finishes,
            // so the splash cannot repaint from this method meanwhile.
            while (GlobalVars.IsLoadingInitialConfiguration)
            {
                Thread.Sleep(100);
            }

            // Each view model has a flag and an event. The flag lets the UI thread skip WaitOne
            // when the worker is already past that point. The event covers the case where the UI
            // thread arrives first.
            bool userTasksVM_Processed = false;
            AutoResetEvent userTasksVM_wait = new AutoResetEvent(false);

            bool schedulerVM_Processed = false;
            AutoResetEvent schedulerVM_wait = new AutoResetEvent(false);

            bool viewModel_Processed = false;
            AutoResetEvent viewModel_wait = new AutoResetEvent(false);

            bool all_Processed = false;
            string themeName = null;
            UserTasksViewModel userTasksVM = null;
            SchedulerViewModel schedulerVM = null;

            // Static event subscription; it lives as long as the service's event does, independent
            // of this window.
            XDDataSyncService.ShutdownRequest += DataSyncService_ShutdownRequest;

            SetupWidgetService();

            // DO NOT TOUCH
            // if we don't wait all the application 
            // views needed model will be create later on the process
            BackgroundWorker worker = new BackgroundWorker();
            // Runs on a background thread. Each view model is created in order and its event
            // signalled before its flag is set, so the UI thread below can skip waiting once the flag
            // is true. The null checks matter because the UI thread disposes each event and sets
            // it to null after it has passed its wait.
            worker.DoWork += delegate
            {
                try
                {
                SensitiveDataManager.Load();
                GlobalVars.LoadUserTasksPermissions();
                GlobalVars.LoadFilterAndViewsSettings();
                ReportGlobalVars.LoadParametersConfig();
                // Load TypeBuilder
                ReportGlobalVars.AddTypeBuilder();
                // The customized reference service is always registered. The one from
                // LoadSIBSMBReferenceService is added only when it returns a non-null service.
                GlobalVars.GlobalListMBReferenceService.Add(LoadCustomizedMBReferenceService());
                IMBReferenceService SIBS = LoadSIBSMBReferenceService();
                if (SIBS != null) GlobalVars.GlobalListMBReferenceService.Add(SIBS);

                userTasksVM = new UserTasksViewModel();
                if (userTasksVM_wait != null)
                    userTasksVM_wait.Set();
                userTasksVM_Processed = true;

                schedulerVM = new SchedulerViewModel();
                if (schedulerVM_wait != null)
                    schedulerVM_wait.Set();
                schedulerVM_Processed = true;

                viewModel = new RalnoRa.GC.Core.ViewModel.MainWindowViewModel(this, schedulerVM, userTasksVM);
                if (viewModel_wait != null)
                    viewModel_wait.Set();
                viewModel_Processed = true;

                // Resources are loaded only when loading the reminders table reports success.
                if (userTasksVM != null && userTasksVM.LoadDataTableReminders())
                    userTasksVM.LoadDataTableResources();

                themeName = SystemSettings.CurrentUser.Preferences.UserTheme;
                AddHandler(ThemeManager.ThemeChangedEvent, new ThemeChangedRoutedEventHandler(OnApplicationThemeChanged));

                App.ShortcutKeyManager.LoadShortcutKeys();

                CleanupUpdateFiles();

                SubscribeEvents();
                VerifySpyPlugin();

                // Attaching here means this window starts receiving notifications before the UI
                // thread has finished building the views.
                SubscriberManager.Attach(this);
                DevExpress.Xpf.Grid.DataViewBase.DisableOptimizedModeVerification = true;
                ViewHelper.ViewClosureRequest += ViewModel_ViewClosureRequest;
                all_Processed = true;
                if (App.StartUp.MainThread != null)
                    App.StartUp.MainThread.Set();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
                finally
                {
                    // Releases any event the try block never reached, so a failure at any step
                    // cannot leave the UI thread blocked in WaitOne. Flags that are already true
                    // mean the event was set before the failure.
                    if (!userTasksVM_Processed && userTasksVM_wait != null)
                        userTasksVM_wait.Set();
                    if (!schedulerVM_Processed && schedulerVM_wait != null)
                        schedulerVM_wait.Set();
                    if (!viewModel_Processed && viewModel_wait != null)
                        viewModel_wait.Set();
                    if (!all_Processed && App.StartUp.MainThread != null)
                        App.StartUp.MainThread.Set();
                }
            };
            worker.RunWorkerAsync();

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(32793));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            // Once past this wait, the event is disposed and nulled, which makes the worker's null
            // checks skip it from then on.
            if (!userTasksVM_Processed)
            {
                userTasksVM_wait.WaitOne();
            }
            userTasksVM_wait.Dispose();
            userTasksVM_wait = null;

            GanttViewModule gantt = null;
            // If the worker failed before creating the view model, no Gantt module is built and
            // the user-tasks panel below stays empty.
            if (userTasksVM != null)
            {
                gantt = new GanttViewModule(userTasksVM)
                {
                    Dock = System.Windows.Forms.DockStyle.Fill
                };
            }

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(32795));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            // Static factory hook, so report code can create report views through this helper
            // without a direct reference to it.
            RalnoRa.GC.Reports.Utils.EntityReportFactory.CreateReportView = EntityReportViewHelper.CreateReportView;

            if (!viewModel_Processed)
            {
                viewModel_wait.WaitOne();
            }
            viewModel_wait.Dispose();
            viewModel_wait = null;
            // The menu built by the main view model drives both this view wiring and the ribbon
            // built further down.
            WireViewsToViewModels(viewModel.Menu);

            SetupCrmViewService();
            SetupSearchService();
            SetupCustomMenuItemService();

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(38652));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            if (userTasksVM != null && gantt != null)
            {
                UserTasksContainer.Content = new UserTasksView(userTasksVM, gantt);
            }

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(38651));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            if (!schedulerVM_Processed)
            {
                schedulerVM_wait.WaitOne();
            }
            schedulerVM_wait.Dispose();
            schedulerVM_wait = null;
            SchedulerContainer.Content = new RalnoRa.UI.Views.SchedulerView(this, schedulerVM);

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(38650));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            // Load preloadable views
            foreach (KeyValuePair<Type, ViewCacheOptions> preloadableViewType in preloadableView)
            {
                // Only entries flagged Preload are built and counted. Other entries still count
                // toward the splash maximum, so the bar may end below full.
                if (preloadableViewType.Value.HasFlag(ViewCacheOptions.Preload))
                {
                    viewHelper.PreloadableView(preloadableViewType);

                    currentNumberOfLoadStepViewInGC++;
                    splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
                    splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));
                }
            }

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(32794));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            //Suppress message to detect button names.
            BarManager.CheckBarItemNames = false;

            // The bar manager binds to the window itself, while the window's own DataContext
            // becomes the view model only after the ribbon has been built.
            barManager.DataContext = this;
            RibbonBuilder.BuildRibbon(MainMenu, viewModel.Menu);

            SetRibbonMinimizeButtonVisibility();

            SetViewContainerPanelsRequest(null, null);

            DataContext = viewModel;

            currentNumberOfLoadStepViewInGC++;
            splash.ChangeLoadingBarLabel(Language.Translate(32796));
            splash.SetSplashCurrentCountLoadGC(currentNumberOfLoadStepViewInGC);
            splash.SetSplashTimeRemainingLoadGC(Language.Translate(39247, ((int)StopWatchUtils.GetEta(dateTimeLoading, loadViewInMilleSeconds, currentNumberOfLoadStepViewInGC, maxNumberOfLoadStepViewInGC).TotalSeconds).ToString()));

            // The saved user theme is applied only if it is set and differs from the current one.
            // A failure is logged and the current theme stays.
            if (!string.IsNullOrEmpty(themeName) && themeName != ApplicationThemeHelper.ApplicationThemeName)
            {
                try
                {
                    ApplicationThemeHelper.ApplicationThemeName = themeName;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            // Operation logging is registered only when both license modules are active and the
            // global setting is on.
            if (SolroMex.IsModuleActive(License.LicenseModules.GDPR2Module) && SolroMex.IsModuleActive(License.LicenseModules.GDPROperationLogModule)
                && GlobalVars.GDPR.Active)
            {
                DataOperationLogManager.RegisterFromConfig();
            }

            // Hooked to ContentRendered, which fires once after the window first renders, despite
            // the handler's name.
            ContentRendered += MainWindow_Activated;

            MainMenu.SelectedPageChanged += MainMenu_SelectedPageChanged;
            // Assumes the ribbon built above has at least one category with at least one page;
            // otherwise indexing throws.
            MainMenu.SelectedPage = MainMenu.ActualCategories[0].Pages[0];

            // The worker sets this event as its last successful step, or in its finally block on
            // failure, so this waits for the tail of the worker's work.
            if (!all_Processed)
            {
                App.StartUp.MainThread.WaitOne();
            }

            // The cash machine and B2B monitor are started only after loading is marked finished
            // and all worker steps have ended.
            isLoading = false;
            SetOldCashMachineConfigOperations();
            InitializeCashMachine();
            InitializeB2BPendingDocumentsMonitor();
        }

        private static void InitializeCashMachine()
        {
            // Null-conditional calls mean a missing current machine or startup operation does
            // nothing instead of throwing.
            if (CashMachine.HasConfiguredMachine)
            {
                CashMachine.Current?.StartupOperation?.Execute(null);
            }
        }

        private void InitializeB2BPendingDocumentsMonitor()
        {
            try
            {
                // Errors are logged and swallowed, so a monitor failure does not stop the window
                // from finishing start-up.
                if (!ZENSALIAManager.IsActiveModule) return;

                RalnoRa.Business.B2B.B2BPendingDocumentsMonitor.GetInstance().Start();
            }
            catch (Exception ex)
            {
                Log.Write($"Error initializing service 'B2BPendingDocumentsMonitor': " + ex.Message, ex);
            }
        }

        private static void SetOldCashMachineConfigOperations()
        {
            // Only the first machine found of each kind gets the command, which opens its
            // configuration view as a modal dialog. The first check matches the exact type only.
            // The second uses "is", so subclasses also match.
            if (CashMachine.AllMachines.Exists(m => m.GetType() == typeof(PosDevices.Cashlogy)))
            {
                ((PosDevices.Cashlogy)CashMachine.AllMachines.Find(m => m.GetType() == typeof(PosDevices.Cashlogy))).ShowConfigOperation =
                    new BasicCommand(() =>
                    {
                        CashlogyConfigView view = new CashlogyConfigView();
                        view.ShowDialog();
                    });
            }
            if (CashMachine.AllMachines.Exists(m => m is PosDevices.CashDro))
            {
                ((PosDevices.CashDro)CashMachine.AllMachines.Find(m => m is PosDevices.CashDro)).ShowConfigOperation =
                    new BasicCommand(() =>
                    {
                        CashDroConfigView view = new CashDroConfigView();
                        view.ShowDialog();
                    });
            }
        }

        /// <summary>
        /// Creates a new service with its own config object on every call.
        /// </summary>
        private RalnoRa.Plugins.MBReferenceServiceCustomized LoadCustomizedMBReferenceService()
        {
            return new RalnoRa.Plugins.MBReferenceServiceCustomized(new RalnoRa.GC.Views.CustomControls.MBReferenceServiceCustomizedConfig());
        }

        /// <summary>
        /// Has side effects: it replaces both _SIBSPayment and _configProvider. It returns a
        /// service only when a saved config exists and its Entity is non-empty. The service gets a
        /// new config object, not the loaded payment.
        /// </summary>
        private RalnoRa.Entities.SibsMbReferenceService LoadSIBSMBReferenceService()
        {
            _SIBSPayment = new RalnoRa.Entities.SIBSPayment();

            _configProvider = new RalnoRa.Data.ConfigProvider();
            if (_configProvider.ConfigExists(_SIBSPayment.IConfigId))
            {
                _configProvider.Get(_SIBSPayment);

                if (!String.IsNullOrEmpty(_SIBSPayment.Entity))
                {
                    return new RalnoRa.Entities.SibsMbReferenceService(new RalnoRa.Entities.MBReferenceServiceSIBSConfig());
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        private void ApplyBaseCurrencyToCulture()
        {
            try
            {
                DocumentCurrencyBE baseCurrency = GlobalVars.GlobalCurrency; //Recolher moeda guardada em memória (Despoletado no processo de login)

                // Makes currency formatting follow the base currency. With DecimalPlaces 0, for
                // example, "C" formatting shows no decimals. A null currency or a read-only
                // culture ends in the catch, and the culture keeps its own currency format.
                Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits = baseCurrency.DecimalPlaces;
                Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol = baseCurrency.Symbol;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void CleanupUpdateFiles()
        {
            try
            {
                // Resolves to the process's current working directory, which is not necessarily
                // the executable's folder.
                DirectoryInfo dirInfo = new DirectoryInfo(Path.GetFullPath("."));
                // The Extension check is needed because a three-letter pattern like "*.zip" also
                // matches longer extensions such as ".zipx". The "backup" test is case-sensitive
                // and runs on the full path, so a directory path containing it keeps every
                // package.
                FileInfo[] packages = dirInfo.GetFiles("*.zip").Where(p => p.Extension == ".zip" && !p.FullName.Contains("backup")).ToArray();
                foreach (FileInfo file in packages)
                {
                    try
                    {
                        // Clearing attributes first lets read-only packages be deleted. Any
                        // failure on one file is ignored, and the loop moves on to the next.
                        file.Attributes = FileAttributes.Normal;
                        File.Delete(file.FullName);
                    }
                    catch { }
                }
            }
            catch { }
        }

        #endregion

        #endregion INITIALIZE DATA

    }
}
