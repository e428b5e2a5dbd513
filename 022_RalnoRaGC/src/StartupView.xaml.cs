/*
 * Runs the startup window: language and license setup, database configuration, login, and the
 * loading splash. The constructor wires storyboards and view-model events. ContentRendered loads
 * language and login labels and starts the fade-in, whose completion shows the header elements,
 * may loop the video, runs the view model's InitializeApplication and installs the global message,
 * file-chooser and waiter clients. Most step changes set visibility flags on the view model, and
 * buttons call its operations. A successful login plays the remove-login storyboard, whose
 * completion locks the buttons and shows the progress bars that the public Set... methods feed.
 */
#region Using

using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views;
using RalnoRa.Interfaces;
using RalnoRa.License;
using RalnoRa.UI.Utils;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;
using AutoUpdateViewModel = RalnoRa.ViewModel.AutoUpdateViewModel;

#endregion

// nullable conversion for CS8602
#pragma warning disable CS8602,CS0067

namespace RalnoRa.GC;

/// <summary>
/// Interaction logic for StartupView.xaml
/// </summary>
public partial class StartupView : Window
{
    #region Private members

    /// <summary>
    /// Set by Video_MediaFailed and read when the fade-in completes, so it only stops playback if
    /// the failure is reported before the fade-in finishes.
    /// </summary>
    private bool _videoLoadingFailed;
    /// <summary>
    /// Begun from StartupView_ContentRendered; its completion handler removes itself, so that setup
    /// runs only on the first completion.
    /// </summary>
    private Storyboard _windowFadeInAnimation;
    /// <summary>
    /// Begun after a successful login or password change; its completion switches the window into
    /// the loading state.
    /// </summary>
    private Storyboard _removeLoginAnimationRun;
    /// <summary>
    /// Also the DataContext, so XAML bindings and this code-behind share one view-model instance
    /// and its visibility flags.
    /// </summary>
    private StartupViewModel _viewModel = new StartupViewModel();
    /// <summary>
    /// Null until the fade-in completes; UpdateCapsLockWarning checks for null, so keyboard events
    /// before then do nothing.
    /// </summary>
    private ToolTip toolTipCapsLock;
    /// <summary>
    /// Exposes the storyboards so code outside the window can react to or drive the same
    /// animations.
    /// </summary>
    public Storyboard FadeInAnimation => _windowFadeInAnimation;

    public Storyboard LoggedInAnimation => _removeLoginAnimationRun;

    #endregion

    #region Constructor

    /// <summary>
    /// Eventgen :: This function initializes the StartupView.
    /// </summary>
    public StartupView()
    {
        // InitializeComponent must run first because the storyboard resources and named elements
        // come from the XAML; each key must resolve to a Storyboard, or the cast yields null and
        // the following subscription throws.
        InitializeComponent();
        DataContext = _viewModel;
        _windowFadeInAnimation = Window.Resources["WindowFadeIn"] as Storyboard;
        _windowFadeInAnimation.Completed += WindowFadeInAnimation_Completed;
        _removeLoginAnimationRun = Window.Resources["RemoveLoginAnimation"] as Storyboard;
        _removeLoginAnimationRun.Completed += removeLoginAnimationRun_Completed;
        // Only IsLoadingInitialConfigurations is acted on in the handler; other property changes
        // are ignored here.
        _viewModel.PropertyChanged += _viewModel_PropertyChanged;
        // WPF raises Loaded before ContentRendered, so canvases are placed and the waiting state
        // is set before the language load and fade-in begin.
        Loaded += StartupView_Loaded;
        this.ContentRendered += new EventHandler(this.StartupView_ContentRendered);
    }

    /// <summary>
    /// Finishes window setup once the fade-in has run; unsubscribing first keeps a later Begin of
    /// the same storyboard from repeating the setup.
    /// </summary>
    private void WindowFadeInAnimation_Completed(object sender, EventArgs e)
    {
        _windowFadeInAnimation.Completed -= WindowFadeInAnimation_Completed;

        // When IsPalanca is set, the background and foreground of the first bar and the foreground
        // of the second bar become yellow.
        if (_viewModel.IsPalanca)
        {

            pbar.Background = pbar.Foreground = new SolidColorBrush(Colors.Yellow);
            pbar2.Foreground = new SolidColorBrush(Colors.Yellow);
        }

        // Only the IsXDGC-without-IsPalanca case shows ProgTitle; every other combination shows
        // the background and the back-office title instead.
        if (_viewModel.IsXDGC && !_viewModel.IsPalanca) ProgTitle.Visibility = Visibility.Visible;
        else
        {
            Backgroud.Visibility = Visibility.Visible;
            ProgTitleBackoffice.Visibility = Visibility.Visible;
        }
        Services.Visibility = Visibility.Visible;
        // Raised after Services becomes visible so the binding re-reads ServiceName;
        // InformationText is refreshed the same way below.
        _viewModel.RaisePropertyChanged(nameof(_viewModel.ServiceName));
        Version.Visibility = Visibility.Visible;
        Copyright.Visibility = Visibility.Visible;
        InformationTb.Visibility = Visibility.Visible;

        _viewModel.RaisePropertyChanged(nameof(_viewModel.InformationText));

        // Playback needs no reported media failure, no IsPalanca, and XDProgram equal to GD or
        // GDBack; Play is queued on the dispatcher at Send priority rather than called inline.
        if (!_videoLoadingFailed && !_viewModel.IsPalanca)
        {
            if (SolroMex.XDProgram == XDProg.GD || SolroMex.XDProgram == XDProg.GDBack)
            {
                Video.MediaEnded += Video_MediaEnded;
                this.Dispatcher.BeginInvoke(() => Video.Play(), DispatcherPriority.Send);
            }
        }
        // Application initialization starts only after the header elements are shown; the retry
        // and continue buttons call the same method to run it again.
        _viewModel.InitializeApplication();

        //Add Caps Lock validation to password box and respective tool tip.
        toolTipCapsLock = textboxPassword.ToolTip as ToolTip;
        // Reuses a ToolTip declared on the password box if there is one; otherwise it creates one
        // and attaches it so the caps-lock methods always have an instance to open.
        if (toolTipCapsLock == null)
        {
            toolTipCapsLock = new ToolTip();
            textboxPassword.ToolTip = toolTipCapsLock;
        }
        toolTipCapsLock.ContentTemplate = textboxPassword.CapsLockWarningToolTipTemplate;

        // Database-step captions are translated only if Localization.Language is already non-null
        // when this runs.
        InitializeButtonCommand();

        // These static hooks are process-wide; they are assigned here, after the fade-in, so calls
        // routed through them before this point do not reach these clients.
        MessageDispatcher.Dispatcher = (IMessageDispatcher)new MessageDispatcherClient();
        FileChooserDispatcher.SetDispatcherClient((IFileChooserDispatcher)new RalnoRa.UI.Utils.FileChooserDispatcherClient());
        MessagePumpParallelWaiter.ParallelWaiter = (IMessagePumpParallelWaiter)new DispatcherFrameWaiter();
    }

    /// <summary>
    /// Language and login labels are loaded before the fade-in begins, so the first visible frame
    /// already shows translated text.
    /// </summary>
    private void StartupView_ContentRendered(object sender, EventArgs e)
    {
        this._viewModel.InitLanguage();
        this._viewModel.LoadLabelsLogin();
        _windowFadeInAnimation.Begin();
    }

    /// <summary>
    /// Public path that reruns language and application initialization without replaying any
    /// animation.
    /// </summary>
    public void InitializeSettings()
    {
        _viewModel.InitLanguage();
        _viewModel.InitializeApplication();
    }
    /// <summary>
    /// Turns on the waiting state and aligns every overlay canvas with the main grid before the
    /// first render.
    /// </summary>
    private void StartupView_Loaded(object sender, RoutedEventArgs e)
    {
        _viewModel.IsWaitingVisible = true;
        PlaceControls();
    }

    /// <summary>
    /// The view model may raise this from a worker thread, so visibility is changed through the
    /// canvas dispatcher with a synchronous Send-priority Invoke.
    /// </summary>
    private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(_viewModel.IsLoadingInitialConfigurations)))
        {
            if (_viewModel.IsLoadingInitialConfigurations)
            {
                canvasLoadInitialConfigurations.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
                {
                    canvasLoadInitialConfigurations.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                canvasLoadInitialConfigurations.Dispatcher.Invoke(DispatcherPriority.Send, new Action(delegate
                {
                    // Hidden rather than Collapsed, so the canvas keeps its layout slot when not
                    // shown.
                    canvasLoadInitialConfigurations.Visibility = Visibility.Hidden;
                }));
            }
        }
    }

    /// <summary>
    /// Loops the video by seeking to 50 ms and playing again; if the position reads exactly zero at
    /// the end, nothing is replayed and the video stays stopped.
    /// </summary>
    private void Video_MediaEnded(object sender, RoutedEventArgs e)
    {
        if (Video.Position.Ticks != 0)
        {
            Video.Position = new TimeSpan(0, 0, 0, 0, 50);
            Video.Play();
        }
    }

    /// <summary>
    /// Copies the grid's margin onto every step canvas so all overlays cover the same area; for
    /// example a grid margin of 20,40,20,10 is applied unchanged to each canvas, and a new canvas
    /// must be added to this list to line up.
    /// </summary>
    private void PlaceControls()
    {
        double l = grid.Margin.Left;
        double t = grid.Margin.Top;
        double r = grid.Margin.Right;
        double b = grid.Margin.Bottom;

        canvasLanguage.Margin = new Thickness(l, t, r, b);
        canvasLicenses.Margin = new Thickness(l, t, r, b);
        canvasDatabaseConfig.Margin = new Thickness(l, t, r, b);
        canvasBusiness.Margin = new Thickness(l, t, r, b);
        canvasNewDatabase.Margin = new Thickness(l, t, r, b);
        canvasLoadInitialConfigurations.Margin = new Thickness(l, t, r, b);
        canvasGeneralWaitOperation.Margin = new Thickness(l, t, r, b);
        canvasDatabaseError.Margin = new Thickness(l, t, r, b);
        canvasLicenseError.Margin = new Thickness(l, t, r, b);
        canvasLogin.Margin = new Thickness(l, t, r, b);
        canvasTestingConnection.Margin = new Thickness(l, t, r, b);
        canvasAssembliesLoading.Margin = new Thickness(l, t, r, b);
        canvasCountersMessage.Margin = new Thickness(l, t, r, b);
        canvasForceUpdate.Margin = new Thickness(l, t, r, b);
        canvasContinueCancel.Margin = new Thickness(l, t, r, b);
        canvasDefaultsWarning.Margin = new Thickness(l, t, r, b);
        canvasOfflineMode.Margin = new Thickness(l, t, r, b);
        canvasWaiting.Margin = new Thickness(l, t, r, b);
    }

    /// <summary>
    /// The four buttons share the view model's ButtonCommand wrapped in CommandWrapper; only the
    /// CommandParameter string tells the command which step is being applied.
    /// </summary>
    private void InitializeButtonCommand()
    {
        buttonApplyLanguage.Command = new CommandWrapper(_viewModel.ButtonCommand);
        buttonApplyLanguage.CommandParameter = new CommandParameter("applyLanguage");

        buttonApplyLicense.Command = new CommandWrapper(_viewModel.ButtonCommand);
        buttonApplyLicense.CommandParameter = new CommandParameter("applyLicense");

        buttonApplyDatabaseConfig.Command = new CommandWrapper(_viewModel.ButtonCommand);
        buttonApplyDatabaseConfig.CommandParameter = new CommandParameter("applyDatabaseConfig");

        buttonApplyNewDatabase.Command = new CommandWrapper(_viewModel.ButtonCommand);
        buttonApplyNewDatabase.CommandParameter = new CommandParameter("applyNewDatabase");

        if (Localization.Language != null)
        {
            lb_Server.Content = Localization.Language.Translate(30296);
            lb_db.Content = Localization.Language.Translate(30297);
            lb_user.Content = Localization.Language.Translate(30298);
            lb_pass.Content = Localization.Language.Translate(30299);
            lb_port.Content = Localization.Language.Translate(30300);
            bt_test.Content = Localization.Language.Translate(30301);
            buttonApplyDatabaseConfig.Content = Localization.Language.Translate(30302);
            buttonBackToLicense.Content = Localization.Language.Translate(30303);
            buttonApplyNewDatabase.Content = Localization.Language.Translate(30304);
            buttonCancelNewDatabase.Content = Localization.Language.Translate(30305);
        }
    }

    /// <summary>
    /// Thickness is a struct, so it is passed by ref for the assignments to reach the caller's
    /// value; the result is always 10,10,0,0.
    /// </summary>
    private void PlaceMargin(ref Thickness m)
    {
        m.Left = 10;
        m.Top = 10;
        m.Bottom = 0;
        m.Right = 0;
    }

    #endregion

    #region Startup Events

    /// <summary>
    /// Rebuilds the language only when the current one differs from IniFile.Lang ignoring case,
    /// then retranslates the two first-step buttons; Localization.Language must already be set or
    /// the comparison throws.
    /// </summary>
    private void ComboBox_LanguageChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Localization.Language.CurrentLanguage.Equals(IniFile.Lang, StringComparison.InvariantCultureIgnoreCase) == false)
        {
            Localization.Language = new Languages(IniFile.Lang);
        }

        buttonApplyLanguage.Content = Localization.Language.Translate(30292);
        buttonCancelStartup.Content = Localization.Language.Translate(30293);
    }

    #endregion

    #region Button Events

    /// <summary>
    /// Moves to the application-configuration step and translates that step's buttons with the
    /// language chosen on the first step.
    /// </summary>
    private void OnButtonApplyLanguageClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IsConfigApplicationVisible = true;

        buttonApplyLicense.Content = Localization.Language.Translate(30294);
        buttonBackToLanguage.Content = Localization.Language.Translate(30295);
    }

    private void OnButtonBackToLanguageClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IsConfigLanguageVisible = true;
    }

    /// <summary>
    /// Moving to the database step preselects the first database type, but only when the combo has
    /// at least one item.
    /// </summary>
    private void OnButtonApplyLicenseClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IsConfigDatabaseVisible = true;
        if (ComboDatabaseType.Items != null && ComboDatabaseType.Items.Count > 0)
        {
            ComboDatabaseType.SelectedIndex = 0;
        }
    }

    private void OnButtonBackToLicenseClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IsConfigApplicationVisible = true;
    }

    /// <summary>
    /// Persists the database configuration through the view model; nothing is saved from the view
    /// itself.
    /// </summary>
    private void OnButtonApplyDatabaseConfigClick(object sender, RoutedEventArgs e)
    {
        _viewModel.SaveCurrentSettings();
    }

    private void OnButtonApplyNewDatabaseClick(object sender, RoutedEventArgs e)
    {
        _viewModel.InitializeApplication();
    }

    private void OnButtonCancelLoginClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }

    /// <summary>
    /// Rejects the login with the same warning when no user is selected, or when neither the ini
    /// POS setting nor the global POS mode is on and the user lacks the show-back-office
    /// permission; permissions are reloaded first so the check uses current data.
    /// </summary>
    private void OnButtonLoginClick(object sender, RoutedEventArgs e)
    {
        var user = _viewModel.StartupPresenter.SelectedUser;
        if (user != null)
        {
            user.ReloadPermissions();

            //Verify if have access to login only on POS/POSControlCenter
            if (!IniFile.TerminalConfiguration.TerminalMisc.UsePOSMode && !GlobalVars.POSModeActive && !user.CheckActionPermission(PermissionBE.Action.xdRetail_showBackoffice))
            {
                MessageBox.Show(Localization.Language.Translate(39997), Localization.Language.Translate(39590), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
        }
        else
        {
            MessageBox.Show(Localization.Language.Translate(39997), Localization.Language.Translate(39590), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            return;
        }

        // On a valid password the box is locked; a user with ChangePassword equal to zero and a
        // non-empty stored password goes straight in, unless the GDPR check forces a change, and
        // any other user is sent to the change-password dialog.
        if (_viewModel.ValidateSelectedUser(textboxPassword.Text))
        {
            textboxPassword.IsEnabled = false;
            DemoNotification.Visibility = Visibility.Hidden;

            if (
                _viewModel.StartupPresenter.CurrentUser.ChangePassword == 0
                && _viewModel.StartupPresenter.CurrentUser.Password != null && _viewModel.StartupPresenter.CurrentUser.Password != ""
               )
            {
                // Example: with GDPR active and a minimum score of 3, a typed password scoring 2
                // opens the change dialog with the strength message instead of logging in.
                if (GlobalVars.GDPR.Active && PasswordAdvisor.CheckStrength(this.textboxPassword.Text) < GlobalVars.GDPR.MinimumPasswordScore)
                {
                    this.ChangePassword(true);
                }
                else
                {
                    _removeLoginAnimationRun.Begin();
                }

            }
            else
                ChangePassword();
        }
        else
        {
            // A failed validation only raises IsInvalidLogin; editing the password or switching
            // user clears it again.
            _viewModel.IsInvalidLogin = true;
        }
    }
    /// <summary>
    /// Shows the change-password dialog modally; if it reports CanLogin the remove-login animation
    /// runs, otherwise the password box is re-enabled so the user can try again.
    /// </summary>
    private void ChangePassword(Boolean showMessagePasswordStrenght = false)
    {
        ChangePasswordUserView changePasswordUserView = new ChangePasswordUserView(true, showMessagePasswordStrenght);
        changePasswordUserView.ShowDialog();

        if (changePasswordUserView.CanLogin)
        {
            DemoNotification.Visibility = Visibility.Hidden;
            _removeLoginAnimationRun.Begin();
        }
        else
            this.textboxPassword.IsEnabled = true;
    }

    /// <summary>
    /// Saves the initial user id setting and switches to the loading state; showing
    /// labelLoadingUser here also makes Window_Closing refuse to close from now on.
    /// </summary>
    private void removeLoginAnimationRun_Completed(object sender, EventArgs e)
    {
        _viewModel.SaveInitialUserIdSettings();

        //disable to prevent multiple clicks
        buttonLogin.IsEnabled = false;
        buttonCancelLogin.IsEnabled = false;
        labelLoadingUser.Visibility = Visibility.Visible;
        labelProgressCounterLoadGC.Visibility = Visibility.Visible;
        labelTimeRemainingLoadGC.Visibility = Visibility.Visible;

        pbar.Visibility = Visibility.Visible;
        pbar2.IsActive = true;
        pbar2.Visibility = Visibility.Visible;
    }

    #endregion

    #region Window commands

    /// <summary>
    /// A non-null effect on the password border marks that box as focused (set in its GotFocus);
    /// the caps-lock tooltip is hidden during the drag and reopened under the box afterwards.
    /// </summary>
    private void MoveWindow(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        Boolean hasCapsLock = false;
        if (this.borderPassword.Effect != null)
        {
            toolTipCapsLock.IsOpen = false;
            toolTipCapsLock.Visibility = Visibility.Hidden;
            if (System.Windows.Input.Keyboard.GetKeyStates(System.Windows.Input.Key.Capital) == System.Windows.Input.KeyStates.Toggled)
                hasCapsLock = true;
        }

        // DragMove blocks until the mouse button is released, so the code after it runs only once
        // the window has stopped moving.
        DragMove();


        if (hasCapsLock)
        {
            toolTipCapsLock.Visibility = Visibility.Visible;
            toolTipCapsLock.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            toolTipCapsLock.PlacementTarget = textboxPassword;
            toolTipCapsLock.IsOpen = true;
        }
    }
    #endregion

    #region Old Stuff

    /// <summary>
    /// Always returns null.
    /// </summary>
    public object Ribbon => null;

    #endregion

    /// <summary>
    /// Any edit of the password clears the invalid-login state.
    /// </summary>
    private void textboxPassword_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        _viewModel.IsInvalidLogin = false;
    }

    /// <summary>
    /// Changing user clears the invalid-login state and empties the password so it is not reused
    /// for another account.
    /// </summary>
    private void comboboxUsername_SelectedIndexChanged(object sender, RoutedEventArgs e)
    {
        _viewModel.IsInvalidLogin = false;
        textboxPassword.Text = "";
    }

    /// <summary>
    /// Opens the License Extension Window; if the code is valid it is saved and the application is restarted.
    /// </summary>
    private void buttonExtendLick_Click(object sender, RoutedEventArgs e)
    {
        // ReturnCode is set before the dialog opens, and ExecutionCode is read after it closes and
        // passed to the verifier.
        LicenseExtensionView ev = new LicenseExtensionView();
        ev.ReturnCode = true;
        ev.ShowDialog();
        var executionCode = ev.ExecutionCode;

        // On a valid code it is saved, the launcher is started, and the process shuts down; a
        // failure to start the launcher is swallowed and shutdown still happens.
        var verifyBPTR = new CodeVerificationManager();
        if (verifyBPTR.Verify(executionCode))
        {
            verifyBPTR.Save(executionCode);
            MessageBox.Show(Localization.Language.Translate(39407), "XD");
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = "RalnoRa.GC.Launcher.exe"
                };

                // If there are Ini or License parameters, clone them to arguments
                if (RalnoRa.Utils.Constant.IniFile != "xd.ini")
                    processInfo.Arguments += $" /IniFile={RalnoRa.Utils.Constant.IniFile}";
                // Only non-default ini and license names are forwarded; Arguments starts out null
                // and += treats that as empty, so a custom ini yields " /IniFile=" plus that name.
                if (RalnoRa.Utils.Constant.LicFile != "xd.lic")
                    processInfo.Arguments += $" /LicFile={RalnoRa.Utils.Constant.LicFile}";
                Process.Start(processInfo);
            }
            catch
            {

            }
            Shutdown.Now(false);

            return;
        }
        else
        {
            // An invalid code leaves the window open on the current step.
            MessageBox.Show("XD", Localization.Language.Translate(39408));
        }
    }

    /// <summary>
    /// Cancel the StarUp form and exit.
    /// </summary>
    private void buttonCancelStartup_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Plays the login storyboard whenever the canvas visibility changes while IsLoginVisible is
    /// true, subscribing Story_Completed before each Begin.
    /// </summary>
    private void canvasLogin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_viewModel.IsLoginVisible)
        {
            var storyboard = Window.Resources["LoginAnimation"] as Storyboard;
            storyboard.Completed += Story_Completed;
            storyboard.Begin();
        }
    }

    /// <summary>
    /// Brings the process main window to the foreground, prefills the user name from the selected
    /// user, and focuses the password box when a name is present, otherwise the user combo.
    /// </summary>
    void Story_Completed(object sender, EventArgs e)
    {
        SwitchWindow.ToThis(Process.GetCurrentProcess().MainWindowHandle);
        if (_viewModel.SelectedUser != null)
            comboboxUsername.Text = _viewModel.SelectedUser.Name;

        if (!string.IsNullOrEmpty(comboboxUsername.Text))
            textboxPassword.Focus();
        else
            comboboxUsername.Focus();

        // The demo notice follows SolroMex.IsDemo each time the login animation finishes.
        if (SolroMex.IsDemo)
        {
            DemoNotification.Visibility = Visibility.Visible;
        }
        else
        {
            DemoNotification.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Closes the dialog only after the user answers Yes to the confirmation.
    /// </summary>
    private void buttonCancelNewDatabase_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(Localization.Language.Translate(32780), "XD GC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            DialogResult = false;
    }

    private void buttonDatabaseConfiguration_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.IsConfigDatabaseVisible = true;
    }

    private void buttonRetryConnection_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.InitializeApplication();
    }

    private void buttonCancelDatabaseError_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Runs the error animation on every visibility change of the label, both when it appears and
    /// when it is hidden.
    /// </summary>
    private void labelInvalidLogin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var storyboard = Window.Resources["ErrorLoginAnimation"] as Storyboard;
        storyboard.Begin();
    }

    #region InputFocus Events
    /// <summary>
    /// SelectAll is queued with BeginInvoke so it runs after the focus change has finished; the
    /// border then gets the highlight brush parsed from the color string and a white glow with zero
    /// depth and blur radius 5.
    /// </summary>
    private void comboboxUsername_GotFocus(object sender, RoutedEventArgs e)
    {
        var combo = sender as DevExpress.Xpf.Editors.ComboBoxEdit;
        this.Dispatcher.BeginInvoke(() => { combo.SelectAll(); });

        var dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
        var brushConverter = new System.Windows.Media.BrushConverter();
        var brush = (System.Windows.Media.Brush)brushConverter.ConvertFromString("#FF59C2E6");
        borderUsername.BorderBrush = brush;
        dropShadowEffect.Color = Colors.White;
        dropShadowEffect.ShadowDepth = 0;
        dropShadowEffect.Opacity = 1;
        dropShadowEffect.BlurRadius = 5;

        borderUsername.Effect = dropShadowEffect;
    }

    /// <summary>
    /// Removing the effect also clears the focus marker that MoveWindow checks for the password
    /// box's sibling pattern.
    /// </summary>
    private void comboboxUsername_LostFocus(object sender, RoutedEventArgs e)
    {
        borderUsername.Effect = null;
        borderUsername.BorderBrush = Brushes.White;
    }

    /// <summary>
    /// Sets the same highlight as the user combo; the non-null Effect on borderPassword is what
    /// MoveWindow reads to decide whether to handle the caps-lock tooltip.
    /// </summary>
    private void textboxPassword_GotFocus(object sender, RoutedEventArgs e)
    {
        var dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
        var brushConverter = new System.Windows.Media.BrushConverter();
        var brush = (System.Windows.Media.Brush)brushConverter.ConvertFromString("#FF59C2E6");
        borderPassword.BorderBrush = brush;

        dropShadowEffect.Color = Colors.White;
        dropShadowEffect.ShadowDepth = 0;
        dropShadowEffect.Opacity = 1;
        dropShadowEffect.BlurRadius = 5;

        borderPassword.Effect = dropShadowEffect;
    }

    private void textboxPassword_LostFocus(object sender, RoutedEventArgs e)
    {
        // Clearing the effect here makes MoveWindow skip the caps-lock handling while the password
        // box is unfocused.
        borderPassword.Effect = null;
        borderPassword.BorderBrush = Brushes.White;
    }
    #endregion

    private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void ButtonTestConnection_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.TestDatabaseConnection();
    }

    private void buttonCloseConnectionTesting(object sender, RoutedEventArgs e)
    {
        _viewModel.IsConfigDatabaseVisible = true;
    }

    /// <summary>
    /// Closing is refused while labelLoadingUser is visible, which is only after the remove-login
    /// animation has completed.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        if (labelLoadingUser.IsVisible == true)
            e.Cancel = true;
        else
            e.Cancel = false;
    }

    /// <summary>
    /// The public setters below let the loading code push splash text, the counter maximum, the
    /// current count and the remaining time into the view model, whose bindings update the progress
    /// display.
    /// </summary>
    public void ChangeLoadingBarLabel(string labelText)
    {
        _viewModel.SplashMessageLoadGC = labelText;
    }

    public void SetSplashMaxCounterLoadGC(int splashMaxCounterLoadGC)
    {
        _viewModel.SplashMaxCounterLoadGC = splashMaxCounterLoadGC;
    }

    public void SetSplashCurrentCountLoadGC(int splashCurrentCountLoadGC)
    {
        _viewModel.SplashCurrentCountLoadGC = splashCurrentCountLoadGC;
    }

    public void SetSplashTimeRemainingLoadGC(string splashTimeRemainingLoadGC)
    {
        _viewModel.SplashTimeRemainingLoadGC = splashTimeRemainingLoadGC;
    }

    /// <summary>
    /// Copies the chosen file over the license path with overwrite on; the path is built by plain
    /// string concatenation with no separator added, and the dialog closes whether or not a file
    /// was chosen.
    /// </summary>
    private void buttonLoadLicenseError_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog();
        dialog.DefaultExt = ".lic";
        dialog.Filter = Localization.Language.Translate(32783) + " |*.lic";

        var result = dialog.ShowDialog();

        if (result == true)
        {
            System.IO.File.Copy(dialog.FileName, Constant.PathLicense + Constant.LicFile, true);
        }

        DialogResult = false;
    }

    private void Video_MediaFailed(object sender, ExceptionRoutedEventArgs e)
    {
        Log.Write(e.ErrorException);
        _videoLoadingFailed = true;
    }

    /// <summary>
    /// Same copy as the license-error button, but it confirms with a message and closes the dialog
    /// only when a file was actually chosen.
    /// </summary>
    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog();
        dialog.DefaultExt = ".lic";
        dialog.Filter = Localization.Language.Translate(32783) + " |*.lic";

        var result = dialog.ShowDialog();

        if (result == true)
        {
            System.IO.File.Copy(dialog.FileName, Constant.PathLicense + Constant.LicFile, true);
            System.Windows.MessageBox.Show(Localization.Language.Translate(32782), Localization.Language.Translate(32781), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            DialogResult = false;
        }
    }

    /// <summary>
    /// Hides the counters message before rerunning initialization, so the next step can replace it.
    /// </summary>
    private void buttonCountersYes_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.IsCountersMessageVisible = false;
        _viewModel.InitializeApplication();
    }

    private void buttonCountersNo_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Update source priority: a LAN update numbered above 1000 and above the current version;
    /// otherwise a newer AutoPen package from the share; otherwise the web update.
    /// </summary>
    private void buttonAutoUpdate_Click(object sender, RoutedEventArgs e)
    {
        UpdateUtils updateUtils = new UpdateUtils(UpdateUtils.StartupType.XD);

        int xdLanUpdateCheck = updateUtils.LanUpdateAvailable();
        var currentVersion = updateUtils.GetCurrentUpdateFileVersion();

        // Example: LanUpdateAvailable returning 1520 with current version 1500 fetches "1520" from
        // the share and opens the local update with "D1520.zip"; a return of 900 falls through to
        // the AutoPen check.
        if (xdLanUpdateCheck > 1000 && xdLanUpdateCheck > currentVersion)
        {
            int answertovalidate = xdLanUpdateCheck;

            updateUtils.GetFileFromShare(answertovalidate.ToString());

            AutoUpdateWindow autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.LocalFileStart, "D" + answertovalidate.ToString() + ".zip");
            autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
            autoUpdate.ShowDialog();
        }
        else if (updateUtils.AutoPenAvailable())
        {
            updateUtils.GetFileFromShare("AutoPen");
            if (updateUtils.GetFileVersionFromZip("AutoPen.zip") > currentVersion)
            {
                AutoUpdateWindow autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.LocalFileStart, "AutoPen.zip");
                autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
                autoUpdate.ShowDialog();
            }
            else
            {
                //Check for updates on the web
                AutoUpdateWindow autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.NormalStart);
                autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
                autoUpdate.ShowDialog();
            }
        }
        else
        {
            //Check for updates on the web
            AutoUpdateWindow autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.NormalStart);
            autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
            autoUpdate.ShowDialog();
        }

        // The static flag is set and the dialog closed whichever update path ran.
        UpdateSelectorView.OPERATION_COMPLETED = true;
        DialogResult = false;
    }

    /// <summary>
    /// Follows the same LAN and shared AutoPen checks as the auto-update button, but falls back to
    /// asking the user for a zip instead of the web update.
    /// </summary>
    private void buttonAutoPen_Click(object sender, RoutedEventArgs e)
    {
        UpdateUtils updateUtils = new UpdateUtils(UpdateUtils.StartupType.XD);

        int xdLanUpdateCheck = updateUtils.LanUpdateAvailable();
        var currentVersion = updateUtils.GetCurrentUpdateFileVersion();

        if (xdLanUpdateCheck > 1000 && xdLanUpdateCheck > currentVersion)
        {
            int answertovalidate = xdLanUpdateCheck;

            updateUtils.GetFileFromShare(answertovalidate.ToString());

            AutoUpdateWindow autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.LocalFileStart, "D" + answertovalidate.ToString() + ".zip");
            autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
            autoUpdate.ShowDialog();
        }
        else if (updateUtils.AutoPenAvailable())
        {
            updateUtils.GetFileFromShare("AutoPen");
            if (updateUtils.GetFileVersionFromZip("AutoPen.zip") > currentVersion)
            {
                var autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.LocalFileStart, "AutoPen.zip");
                autoUpdate.ShowDialog();
            }
            else
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.DefaultExt = ".zip";
                dialog.Filter = "AutoPen Files (*.zip)|*.zip";
                var result = dialog.ShowDialog();

                if (result == true)
                {
                    // The window is closed before the update runs, so IsVisible is false at the
                    // end and the DialogResult assignment is skipped; setting DialogResult on a
                    // closed window would throw.
                    Close();
                    var fileName = dialog.FileName;
                    try
                    {
                        // Only a package whose version is newer than the current update file is
                        // applied; otherwise a warning is shown, and a failure while reading the
                        // zip is logged and ignored.
                        if (updateUtils.GetFileVersionFromZip(fileName) > currentVersion)
                        {
                            AutoUpdateWindow autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.LocalFileStart, fileName);
                            autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
                            autoUpdate.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show(Localization.Language.Translate(37089), "AutoPen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
            }
        }
        else
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = ".zip";
            dialog.Filter = "AutoPen Files (*.zip)|*.zip";
            var result = dialog.ShowDialog();

            if (result == true)
            {
                Close();
                var fileName = dialog.FileName;
                try
                {
                    if (updateUtils.GetFileVersionFromZip(fileName) > currentVersion)
                    {
                        AutoUpdateWindow autoUpdate = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.LocalFileStart, fileName);
                        autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
                        autoUpdate.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show(Localization.Language.Translate(37089), "AutoPen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        // IsVisible stays true only when no file was picked or no dialog was shown, which is when
        // DialogResult can still be set.
        UpdateSelectorView.OPERATION_COMPLETED = true;
        if (IsVisible)
            DialogResult = false;
    }

    private void buttonCancelUpdate_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Hides the continue/cancel prompt and resumes initialization.
    /// </summary>
    private void buttonCCContinue_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.IsContinueCancelVisible = false;
        _viewModel.InitializeApplication();
    }

    private void buttonCCCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Hides the defaults warning and resumes initialization.
    /// </summary>
    private void buttonCCCContinue_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.IsDefaultsWarningVisible = false;
        _viewModel.InitializeApplication();
    }

    /// <summary>
    /// Rechecks caps lock on each key press in the password box.
    /// </summary>
    private void textboxPassword_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        UpdateCapsLockWarning(e.KeyboardDevice);
    }

    /// <summary>
    /// Fills the combo text from SelectedUser when an item is selected but the text is empty, then
    /// handles a pending password reset once.
    /// </summary>
    private void textboxPassword_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        UpdateCapsLockWarning(e.KeyboardDevice);
        if (comboboxUsername.SelectedItem != null && string.IsNullOrEmpty(comboboxUsername.Text))
            comboboxUsername.Text = _viewModel.SelectedUser.Name;

        if (_viewModel.RedefinePassword)
        {
            // The flag is cleared before validating, so the change dialog opens at most once per
            // request even if focus returns.
            _viewModel.RedefinePassword = false;

            // Validates the selected user with an empty password; only if that succeeds is the
            // change-password dialog opened without the strength message.
            if (_viewModel.ValidateSelectedUser(""))
            {
                ChangePassword(false);
            }
        }
    }

    /// <summary>
    /// Hides the caps-lock tooltip when the password box loses keyboard focus.
    /// </summary>
    private void textboxPassword_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        toolTipCapsLock.IsOpen = false;
        toolTipCapsLock.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Visible opens the tooltip beneath the password box and Collapsed closes it; no other value
    /// is produced by the toggle check.
    /// </summary>
    private void UpdateCapsLockWarning(System.Windows.Input.KeyboardDevice keyboard)
    {
        if (toolTipCapsLock != null)
        {
            toolTipCapsLock.Visibility = keyboard.IsKeyToggled(System.Windows.Input.Key.Capital)
                                             ? Visibility.Visible
                                             : Visibility.Collapsed;

            if (toolTipCapsLock.Visibility == Visibility.Visible)
            {
                toolTipCapsLock.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                toolTipCapsLock.PlacementTarget = textboxPassword;
                toolTipCapsLock.IsOpen = true;
            }
            else if (toolTipCapsLock.Visibility == Visibility.Collapsed)
            {
                toolTipCapsLock.IsOpen = false;
            }
        }
    }

    /// <summary>
    /// On success it shows a fixed, untranslated message and restarts; otherwise it shows a fixed
    /// message pointing to the manual license method.
    /// </summary>
    private void buttonLoadOnlineLicenseError_Click(object sender, RoutedEventArgs e)
    {
        if (SolroMex.LoadOnlineLicense(false))
        {
            MessageBox.Show("Foi encontrada uma licença valida, a aplicação sera reiniciada.", "Licença", MessageBoxButton.OK);
            Shutdown.RestartGC();
        }
        else
            MessageBox.Show("Não Foi encontrada nenhuma licença mais recente, por favor utilize o método manual para indicar uma licença valida.", "Licença", MessageBoxButton.OK);
    }

    /// <summary>
    /// Retries the online connection through the view model.
    /// </summary>
    private void buttonRetryOnlineConnection_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.RetryOnlineConnection();
    }

    /// <summary>
    /// Restarts in offline mode through the view model.
    /// </summary>
    private void buttonOkOfflineMode_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.RestartInOfflineMode();
    }

}
