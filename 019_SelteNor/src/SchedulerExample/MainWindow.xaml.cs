/*
 * Builds the scheduler window after App has accepted an XDOPEN start. The constructor checks the
 * license, loads settings, culture and the MySQL database, and looks up the user whose id came
 * from the command line, advancing App.StartupView as it goes. When a check fails it shows a
 * message and shuts the application down before InitializeComponent runs. On success it fills
 * shared global data, then LoadBaseData creates the view model and SchedulerView and sets them as
 * the window content. Once the window handle exists, WndProc handles the registered messages that
 * later launches broadcast, switching user, closing or refreshing the running scheduler.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.UI.Utils;
using RalnoRa.UI.Views;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;

namespace SchedulerExample;

public partial class MainWindow : Window
{
    SchedulerView _view;
    RalnoRa.ViewModel.SchedulerViewModel _viewModel = null;

    /// <summary>
    /// Public and static, and null until LoadBaseData creates it and registers it for custom-field
    /// updates.
    /// </summary>
    public static SelteNor.Utils.SelteNorPipe SchedulerSyncService;

    public MainWindow()
    {
        DevExpress.XtraScheduler.SchedulerCompatibility.Base64XmlObjectSerialization = false;

        App.StartupView.UpdateProgressBar(3);

        // Only a user successfully loaded from the database sets this true. Every other branch
        // leaves it false, and the window then shuts down.
        bool apploaded = false;

        if (App.ReceivedMessage.Equals("XDOPEN", StringComparison.InvariantCultureIgnoreCase))
        {
            // Only positive ids are accepted. A failed parse in App leaves 0, which is rejected
            // here.
            if (App.ReceivedUserId > 0)
            {
                bool dbconnected = false;

                App.StartupView.UpdateProgressBar(17);

                // The license path is Constant.PathConfig followed by the file name, which
                // App.GetArgs may have replaced through /LicFile=.
                SolroMex.Load(Constant.PathConfig + Constant.LicFile);

                if (SolroMex.ValidLicense)
                {

                    App.StartupView.UpdateProgressBar(4);
                    // Settings, language and culture are loaded only when no language is set yet,
                    // so an IniFile already loaded in this process is reused.
                    if (string.IsNullOrEmpty(IniFile.Lang))
                    {
                        IniFile.Load();
                        Localization.Language = new Languages(IniFile.Lang);
                        try
                        {

                            Thread.CurrentThread.CurrentCulture = new CultureInfo(IniFile.CultureName());
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(IniFile.CultureName());
                        }
                        catch (Exception ex)
                        {
                            // CultureInfo throws for a culture name the system does not know.
                            // pt-AO and pt-MZ then fall back to pt-PT. Any other failure is only
                            // logged, and the thread keeps its current culture.
                            if (IniFile.CultureName() == "pt-AO" || IniFile.CultureName() == "pt-MZ")
                            {
                                Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                                Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-PT");
                            }
                            else
                                Log.Write(ex);
                        }
                    }
                    App.StartupView.UpdateProgressBar(5);

                    // Only MySQL counts as connected. With no current database it configures and
                    // connects; with an existing one it only checks the type. Any other type
                    // closes the startup view and shows an error, leaving dbconnected false.
                    if (Db.CurrentDatabase == null)
                    {
                        if (IniFile.DbType == DbTypes.MySql)
                        {
                            dbconnected = true;
                            Db.Configure();
                            Db.Connect();
                        }
                        else
                        {
                            App.StartupView.Close(true);
                            MessageBox.Show(Localization.Language.Translate(36294), Localization.Language.Translate(36293), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                    }
                    else
                        if (IniFile.DbType == DbTypes.MySql)
                    {
                        dbconnected = true;
                    }
                    else
                    {
                        App.StartupView.Close(true);
                        MessageBox.Show(Localization.Language.Translate(36294), Localization.Language.Translate(36293), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    try
                    {
                        // A failure to read the terminal configuration is logged and rethrown,
                        // which ends construction of the window.
                        IniFile.TerminalConfiguration = new RalnoRa.Data.TerminalProvider().Get(IniFile.Terminal);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        throw ex;
                    }

                    App.StartupView.UpdateProgressBar(6);

                    if (dbconnected)
                    {
                        // The exception is kept so the message can include its text. A null user
                        // without an exception gets a separate message.
                        Exception connectexception = null;
                        try
                        {
                            SystemSettings.CurrentUser = new RalnoRa.Data.UserProvider().Get(App.ReceivedUserId);
                        }
                        catch (Exception ex)
                        {
                            connectexception = ex;
                        }
                        if (SystemSettings.CurrentUser != null)
                        {
                            apploaded = true;
                        }
                        else
                        {
                            App.StartupView.Close(true);
                            if (connectexception != null)
                                MessageBox.Show(Localization.Language.Translate(45176) + ":\n\"" + connectexception.Message + "\"", Localization.Language.Translate(36293), MessageBoxButton.OK, MessageBoxImage.Hand);
                            else
                                MessageBox.Show(Localization.Language.Translate(36295), Localization.Language.Translate(36293), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
                else
                {
                    App.StartupView.Close(true);
                    MessageBox.Show(SelteNor.Utils.Language.Translate(18), SelteNor.Utils.Language.Translate(0), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                App.StartupView.Close(true);
                MessageBox.Show(SelteNor.Utils.Language.Translate(2), SelteNor.Utils.Language.Translate(0), MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
        else if (!App.ReceivedMessage.Equals("XDCLOSE", StringComparison.InvariantCultureIgnoreCase) &&
               !App.ReceivedMessage.Equals("XDREFRESH", StringComparison.InvariantCultureIgnoreCase))
        {
            App.StartupView.Close(true);
            MessageBox.Show(SelteNor.Utils.Language.Translate(1), SelteNor.Utils.Language.Translate(0), MessageBoxButton.OK, MessageBoxImage.Hand);
        }


        // The failure paths above close the startup view themselves. Returning here skips
        // InitializeComponent, so no scheduler UI is built.
        if (!apploaded)
        {
            Application.Current.Shutdown();
            return;
        }

        App.StartupView.UpdateProgressBar(7);

        // Preferences come from the user's stored configuration, fall back to defaults when none
        // are saved, and are left alone if already set.
        if (SystemSettings.CurrentUser.Preferences == null)
        {
            SystemSettings.CurrentUser.Preferences = ConfigHelper.Load<RalnoRa.Entities.Preferences>(SecondaryIdMode.User);
            if (SystemSettings.CurrentUser.Preferences == null)
            {
                SystemSettings.CurrentUser.Preferences = new RalnoRa.Entities.Preferences();
            }
        }

        App.StartupView.UpdateProgressBar(8);

        // Each global load runs only while its value is still null, so data already loaded in this
        // process is not fetched again.
        if (GlobalVars.GlobalXConfigBE == null)
            GlobalVars.GlobalXConfigBE = new RalnoRa.Data.XConfigProvider().Get(IniFile.ConfigID);

        if (GlobalVars.GlobalCurrency == null)
            GlobalVars.LoadCurrency();

        App.StartupView.UpdateProgressBar(9);

        // GlobalListEntity alone guards all three list loads, including payment types and modes.
        if (GlobalVars.GlobalListEntity == null)
        {
            GlobalVars.LoadListPaymentTypes();
            GlobalVars.LoadListPaymentModes();
            GlobalVars.LoadListEntities();
        }
        App.StartupView.UpdateProgressBar(10);
        InitializeComponent();
        // Maximized with no border, so the window fills the screen.
        WindowState = WindowState.Maximized;
        WindowStyle = WindowStyle.None;
        App.StartupView.UpdateProgressBar(11);

        LoadBaseData();

        App.StartupView.UpdateProgressBar(14);
        App.StartupView.Close(false);

    }

    /// <summary>
    /// Order matters here. The view model is handed to MainWindowViewModel, and the static progress
    /// event is subscribed, before SchedulerView is constructed. As a result the view receives the
    /// view model, and progress it reports while loading reaches App.StartupView.
    /// </summary>
    void LoadBaseData()
    {
        GlobalVars.XDSpa = true;
        MessageDispatcher.Dispatcher = new RalnoRa.GC.Utils.MessageDispatcherClient();
        FileChooserDispatcher.SetDispatcherClient(new RalnoRa.UI.Utils.FileChooserDispatcherClient());

        SchedulerSyncService = new SelteNor.Utils.SelteNorPipe();
        // The pipe is created and registered before the view, so it is in place for
        // UpdateCustomField operations from the start.
        DataOperationsManager.Register(SchedulerSyncService, DataOperations.UpdateCustomField);

        _viewModel = new RalnoRa.ViewModel.SchedulerViewModel();
        RalnoRa.GC.Core.ViewModel.MainWindowViewModel.SetSchedulerViewModel(_viewModel);

        RalnoRa.UI.Views.SchedulerView.UpdateLoadingProgressBarRequest += App.StartupView.UpdateProgressBar;

        _view = new SchedulerView(this, _viewModel);
        // The same view instance is published through RequestNavigate.SchedulerView and shown as
        // Content.
        RequestNavigate.SchedulerView = _view;

        Content = _view;
    }

    /// <summary>
    /// Called when the source of the window is initialized.
    /// </summary>
    /// <param name="e">An <see cref="EventArgs"/> that contains data related to this event.</param>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The HwndSource exists only once the source is initialized, so the hook that receives the
        // broadcast messages is added here rather than in the constructor.
        HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
        source.AddHook(this.WndProc);

        this.ContentRendered += MainWindow_ContentRendered;

    }

    private void MainWindow_ContentRendered(object? sender, EventArgs e)
    {
        // Unsubscribes immediately, so the resources filter is set only after the first render and
        // not on later ones.
        this.ContentRendered -= MainWindow_ContentRendered;

        if (_viewModel != null)
        {
            // Setting ResourcesFilter to "refresh" once content is on screen leaves the view model
            // to act on the first visible layout.
            _viewModel.ResourcesFilter = "refresh";
        }
    }

    /// <param name="hwnd">A handle to the window procedure that receives the message.</param>
    /// <param name="msg">The message ID.</param>
    /// <param name="wParam">The message's wParam field.</param>
    /// <param name="lParam">The message's lParam field.</param>
    /// <param name="handled">
    /// A value that indicates whether the message was handled. Set the value to true if the
    /// message was handled; otherwise, false.
    /// </param>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
        ref bool handled)
    {
        // lParam carries the user id posted by a later XDOPEN launch. If the window is running as
        // user 42 and receives 42, it is only shown; a different id switches the whole session to
        // that user.
        if (msg == NativeMethods.XDSPA_SHOWSCHEDULER)
        {
            if (lParam.ToInt32().Equals(App.ReceivedUserId))
            {
                Application.Current.MainWindow.Show();
            }
            else
            {
                int newUserId = -1;
                // IntPtr.ToString yields the decimal value, so a posted 7 parses to 7. Zero or
                // negative ids get their own message.
                if (int.TryParse(lParam.ToString(), out newUserId))
                {
                    if (newUserId > 0)
                    {
                        RalnoRa.Entities.UserBE user = new RalnoRa.Data.UserProvider().Get(newUserId);
                        if (user != null)
                        {
                            Application.Current.MainWindow.Show();
                            WindowState = WindowState.Maximized;
                            Topmost = true;

                            // Updating App.ReceivedUserId means a later message with this id only
                            // shows the window. Preferences are reloaded for the new user before
                            // the view model switches.
                            App.ReceivedUserId = newUserId;
                            SystemSettings.CurrentUser = user;
                            SystemSettings.CurrentUser.Preferences = ConfigHelper.Load<RalnoRa.Entities.Preferences>(SecondaryIdMode.User);
                            if (SystemSettings.CurrentUser.Preferences == null)
                            {
                                SystemSettings.CurrentUser.Preferences = new RalnoRa.Entities.Preferences();
                            }

                            _viewModel.ChangeUser();
                        }
                        else
                        {
                            MessageBox.Show(Localization.Language.Translate(36295), Localization.Language.Translate(36293), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Localization.Language.Translate(36296), Localization.Language.Translate(36293), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    MessageBox.Show(Localization.Language.Translate(36297), Localization.Language.Translate(36293), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            // handled is set for each of the three registered messages whatever the outcome, and
            // the hook returns zero in every case.
            handled = true;
        }
        else if (msg == NativeMethods.XDSPA_CLOSESCHEDULER)
        {
            Application.Current.Shutdown();
            handled = true;
        }
        else if (msg == NativeMethods.XDSPA_REFRESHSCHEDULER)
        {
            int vr = lParam.ToInt32();

            // Values not defined in SchedulerRefresh are ignored rather than cast and passed to
            // the view.
            if (Enum.IsDefined(typeof(RalnoRa.Utils.SchedulerRefresh), vr))
                _view.ExternalRefresh((RalnoRa.Utils.SchedulerRefresh)vr);

            handled = true;
        }
        return IntPtr.Zero;
    }
}
