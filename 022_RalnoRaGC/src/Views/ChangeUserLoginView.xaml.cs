/*
 * Runs a login dialog in one of two modes chosen by the constructor flag: switching to another
 * user, or re-entering the password of the user already selected while the username box is locked.
 * The password is checked through StartupViewModel.ValidateSelectedUser, and a successful check
 * closes the window with DialogResult true. Accounts with an empty stored password, a pending
 * password change, or a password too weak under active GDPR rules go through
 * ChangePasswordUserView first. Focus handlers give each input border a blue edge and a white glow
 * while focused, and restore a white border afterwards.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using DevExpress.Xpf.Editors;
using System;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using static RalnoRa.Framework.Extensions;
using System.Windows.Media.Effects;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ChangeUserLoginView.xaml
    /// </summary>
    public partial class ChangeUserLoginView : Window
    {
        /// <summary>
        /// Set true on exactly the paths that also call SaveInitialUserIdSettings. A plain re-entry
        /// of the current user's password closes with DialogResult true but leaves this false, so
        /// callers in that mode should read DialogResult.
        /// </summary>
        private bool _canLogin;

        /// <summary>
        /// True when switching to another user; false when re-entering the password of the
        /// preselected user.
        /// </summary>
        private bool _changeUser;

        /// <summary>
        /// Used as the DataContext, so the bindings and the handlers below share one
        /// StartupViewModel.
        /// </summary>
        private StartupViewModel _viewModel = new();

        #region Constructor

        public ChangeUserLoginView(bool changeUser)
        {
            Owner = App.ContextWindow();

            InitializeComponent();
            _changeUser = changeUser;
            DataContext = _viewModel;

            // In re-entry mode the user cannot be changed, both buttons get translated captions
            // for that mode, and the caret goes straight to the password box.
            if (!_changeUser)
            {
                comboboxUsername.IsEnabled = false;
                this.buttonLogin.Content = RalnoRa.Utils.Localization.Language.Translate(12268);
                this.buttonCancelLogin.Content = RalnoRa.Utils.Localization.Language.Translate(30025);
                this.textboxPassword.Focus();
            }
        }
        #endregion

        #region  Propertys

        public bool CanLogin
        {
            get { return _canLogin; }
            set { _canLogin = value; }
        }
        #endregion

        #region Events

        /// <summary>
        /// Restarts the ErrorLoginAnimation storyboard every time the invalid-login label changes
        /// visibility, whether it appears or hides.
        /// </summary>
        private void labelInvalidLogin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (Window.Resources["ErrorLoginAnimation"] as Storyboard).Begin();
        }

        private void comboboxUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            ComboBoxEdit cb = sender as ComboBoxEdit;
            // Queued on the dispatcher so the text is selected after the focus change finishes,
            // rather than inside it.
            Dispatcher.BeginInvoke(new Action(() => cb.SelectAll()));
            DropShadowEffect glowEffect = new();
            BrushConverter bc = new();

            Brush brush = (Brush)bc.ConvertFromString("#FF59C2E6");
            this.borderUsername.BorderBrush = brush;
            glowEffect.Color = Colors.White;
            glowEffect.ShadowDepth = 0;
            glowEffect.Opacity = 1;
            glowEffect.BlurRadius = 5;
            this.borderUsername.Effect = glowEffect;
        }


        private void comboboxUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            this.borderUsername.Effect = null;
            this.borderUsername.BorderBrush = Brushes.White;
        }

        private void textboxPassword_GotFocus(object sender, RoutedEventArgs e)
        {

            DropShadowEffect glowEffect = new();
            BrushConverter bc = new();

            Brush brush = (Brush)bc.ConvertFromString("#FF59C2E6");
            this.borderPassword.BorderBrush = brush;
            glowEffect.Color = Colors.White;
            glowEffect.ShadowDepth = 0;
            glowEffect.Opacity = 1;
            glowEffect.BlurRadius = 5;
            this.borderPassword.Effect = glowEffect;

            // RedefinePassword is cleared first, so the change-password prompt appears only once
            // and not on every later focus of the password box.
            if (_viewModel.RedefinePassword)
            {
                _viewModel.RedefinePassword = false;
                // Validation runs with an empty password. Only when it passes is the user sent to
                // change the password, and a successful change completes the login without
                // pressing the button.
                if (_viewModel.ValidateSelectedUser(""))
                {
                    ChangePasswordUserView changePass = new ChangePasswordUserView(true);
                    changePass.ShowDialog();

                    if (changePass.CanLogin)
                    {
                        _viewModel.SaveInitialUserIdSettings();
                        CanLogin = true;
                        DialogResult = true;
                    }
                }
            }
        }

        private void textboxPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            this.borderPassword.Effect = null;
            this.borderPassword.BorderBrush = Brushes.White;
        }

        private void textboxPassword_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Any edit to the password clears the invalid-login state set by a failed
            // OnButtonLoginClick.
            _viewModel.IsInvalidLogin = false;
        }
        private void comboboxUsername_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.IsInvalidLogin = false;
            // A new user selection clears the typed password, so it is never checked against a
            // different account.
            textboxPassword.Text = "";
        }
        private void OnButtonCancelLoginClick(object sender, RoutedEventArgs e)
        {
            if (_changeUser)
            {
                CanLogin = false;
                DialogResult = false;
            }
            else
            {
                DialogResult = false;
            }

        }

        private void OnButtonLoginClick(object sender, RoutedEventArgs e)
        {

            // When the POS screen is not in the foreground, a selected user must hold the
            // xdRetail_showBackoffice permission. Otherwise a translated warning is shown and the
            // password is not checked.
            if (!GlobalVars.PosInForeground && _viewModel.StartupPresenter.SelectedUser != null)
            {
                if (!_viewModel.StartupPresenter.SelectedUser.CheckActionPermission("xdRetail_showBackoffice"))
                {
                    _ = MessageBox.Show(RalnoRa.Utils.Localization.Language.Translate(39997), RalnoRa.Utils.Localization.Language.Translate(39590), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return;
                }
            }


            // A valid password for an account with ChangePassword 0 and a non-empty stored
            // password logs in here. Any other valid account is sent to ChangePasswordUserView
            // first.
            if (_viewModel.ValidateSelectedUser(textboxPassword.Text))
            {
                if (_viewModel.StartupPresenter.CurrentUser.ChangePassword == 0 &&
                    _viewModel.StartupPresenter.CurrentUser.Password != null &&
                    _viewModel.StartupPresenter.CurrentUser.Password != "")
                {
                    // With GDPR rules active, a correct password that scores below the minimum
                    // still forces a change before login. In switch-user mode a successful change
                    // sets CanLogin and saves the user id.
                    if (GlobalVars.GDPR.Active && PasswordAdvisor.CheckStrength(textboxPassword.Text) < GlobalVars.GDPR.MinimumPasswordScore)
                    {
                        ChangePasswordUserView changePass = new ChangePasswordUserView(true, true);
                        changePass.ShowDialog();

                        if (changePass.CanLogin)
                        {
                            if (_changeUser)
                            {
                                _viewModel.SaveInitialUserIdSettings();
                                CanLogin = true;
                            }
                            DialogResult = true;
                        }
                    }
                    else
                    {
                        if (_changeUser)
                        {
                            _viewModel.SaveInitialUserIdSettings();
                            CanLogin = true;
                            DialogResult = true;
                        }
                        else
                        {
                            DialogResult = true;
                        }
                    }

                }
                else
                {

                    // After the change dialog closes, the CurrentUser fields are read again. The
                    // login completes in either mode only if the change left ChangePassword at 0
                    // and a non-empty password.
                    ChangePasswordUserView changePass = new ChangePasswordUserView(true);
                    changePass.ShowDialog();
                    if (_viewModel.StartupPresenter.CurrentUser.ChangePassword == 0 &&
                        _viewModel.StartupPresenter.CurrentUser.Password != null &&
                        _viewModel.StartupPresenter.CurrentUser.Password != "")
                    {
                        _viewModel.SaveInitialUserIdSettings();
                        CanLogin = true;
                        DialogResult = true;
                    }
                }
            }
            else
            {
                // A wrong password keeps the window open and raises IsInvalidLogin, which the edit
                // and selection handlers clear again.
                _viewModel.IsInvalidLogin = true;
            }


        }


        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down while it runs.
            DragMove();
        }
        #endregion
    }
}
