/*
 * Shows a password-change dialog in three modes: startup, where the signed-in user must set a new
 * password; reset, where a new password is set for a given user; and ordinary change, which also
 * asks for the old password. The constructors pick the mode, the icon, the title and the layout;
 * startup and reset hide the old-password box and move the other boxes up. On confirm, a GDPR
 * strength check runs first. Then the entries are checked for being non-empty and matching, and
 * the new password is hashed with SHA256. Only startup mode writes the hash through UserProvider;
 * the other modes leave it on the passed UserBE, and CanLogin reports the outcome once the window
 * closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ChangePasswordUserView.xaml
    /// </summary>
    public partial class ChangePasswordUserView : DXWindow
    {
        /// <summary>
        /// User whose password is changed; set only by the four-argument constructor and null
        /// otherwise, so the ordinary change mode (neither startup nor reset) needs that
        /// constructor because it reads _user.Password.
        /// </summary>
        UserBE _user;
        bool _canLogin;
        /// <summary>
        /// Serves as the DataContext and supplies StartupPresenter.CurrentUser, which startup mode
        /// updates and ordinary mode compares against _user.
        /// </summary>
        StartupViewModel _viewModel = new StartupViewModel();
        /// <summary>
        /// Reused by the strength meter to turn its hex colour strings into brushes.
        /// </summary>
        private BrushConverter _brushConverter = new BrushConverter();
        private bool _isStartUp;
        private bool _isReset;
        /// <summary>
        /// Wraps this window and is created before InitializeComponent; later branches replace its
        /// DXWindowStyle only to change the window icon.
        /// </summary>
        private DXToolWindow toolWindow;

        /// <summary>
        /// IsStartup picks the layout, and showMessagePasswordStrenght decides whether the strength
        /// message starts visible.
        /// </summary>
        public ChangePasswordUserView(bool IsStartup, bool showMessagePasswordStrenght = false)
        {
            toolWindow = new DXToolWindow(this, new DXToolWindowStyle());
            this.InitializeComponent();
            DataContext = _viewModel;

            
            _isStartUp = IsStartup;
            
            // The error label stays hidden until a check in the confirm handler fails; every edit
            // handler hides it again.
            labelInvalidPasswords.Visibility = Visibility.Hidden;

            // When no theme is set or the theme is DeepBlue, the strength grid gets its own
            // Office2013LightGray theme while the rest of the window keeps the application theme.
            if(string.IsNullOrEmpty(ApplicationThemeHelper.ApplicationThemeName) || ApplicationThemeHelper.ApplicationThemeName=="DeepBlue")
            {
                DevExpress.Xpf.Core.ThemeManager.SetThemeName(gridPasswordStrength, "Office2013LightGray");
            }

            // Startup needs no old password, so that box is disabled and collapsed and the new,
            // strength and confirm boxes take fixed margins higher up; the reset branch of the
            // other constructor applies the same margins.
            if (_isStartUp)
            {
                PasswordOld.IsEnabled = false;
                PasswordOld.Visibility = Visibility.Collapsed;
                PasswordNew.Margin = new Thickness(248, 89, 112, 166);
                gridPasswordStrength.Margin = new Thickness(248, 56, 112, 84);
                PasswordConfirm.Margin = new Thickness(248, 139, 112, 116);
                // _user is still null here, even when this runs through the four-argument
                // constructor, because that constructor assigns _user only after this body runs;
                // the picture therefore comes from the current user.
                SetImageUser();

                FocusManager.SetFocusedElement(this, PasswordNew);
                Keyboard.Focus(PasswordNew);
            }
            else
            {
                // Ordinary mode keeps the old-password box, shows a key icon and starts with focus
                // in the old-password box.
                DXToolWindowStyle dXToolWindowStyle = new DXToolWindowStyle
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/employee-key.png",
                    IconPathType = UriKind.Absolute
                };
                toolWindow.DXWindowStyle = dXToolWindowStyle;

                FocusManager.SetFocusedElement(this, PasswordOld);
                Keyboard.Focus(PasswordOld);
            }

            // When this runs through the four-argument constructor the flag is always false, and
            // that constructor sets the visibility again afterwards.
            if (showMessagePasswordStrenght)
                TBPasswordStrenght.Visibility = Visibility.Visible;
            else
                TBPasswordStrenght.Visibility = Visibility.Hidden;

            // Routes key presses to ChangePasswordUserView_KeyUp, which passes only Enter on to
            // Utils.Utils.FocusNext.
            this.KeyDown += new KeyEventHandler(ChangePasswordUserView_KeyUp);
        }

        /// <summary>
        /// Runs the two-argument constructor first with the strength message off, then stores the
        /// user and the reset flag. _isReset is assigned only here, so the other constructor never
        /// enters reset mode.
        /// </summary>
        public ChangePasswordUserView(bool IsStartup, UserBE user, bool isReset, bool showMessagePasswordStrenght = false)
            : this(IsStartup, false)
        {
            _user = user;
            _isReset = isReset;

            // Startup or reset gets the lock icon and the translated title. The picture is set
            // again now that _user is known, so it shows the given user rather than the current
            // one.
            if (_isStartUp || _isReset)
            {
                DXToolWindowStyle dXToolWindowStyle = new DXToolWindowStyle
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/employee-lock.png",
                    IconPathType = UriKind.Absolute
                };
                toolWindow.DXWindowStyle = dXToolWindowStyle;

                Title = Language.Translate(43771); // CAMBIO CONTRASEÑA
                labelTitle.Content = Language.Translate(43771); // CAMBIO CONTRASEÑA
                
                SetImageUser();

                PasswordOld.IsEnabled = false;
                PasswordOld.Visibility = Visibility.Collapsed;
                PasswordNew.Margin = new Thickness(248, 89, 112, 166);
                gridPasswordStrength.Margin = new Thickness(248, 56, 112, 84);
                PasswordConfirm.Margin = new Thickness(248, 139, 112, 116);
            }

            if (showMessagePasswordStrenght)
                TBPasswordStrenght.Visibility = Visibility.Visible;
            else
                TBPasswordStrenght.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Takes the thumbnail from _user when it is set, otherwise from the startup presenter's
        /// current user. A BitmapImage result is used directly and a Uri result is wrapped in a new
        /// BitmapImage; any other result leaves the image unchanged.
        /// </summary>
        private void SetImageUser()
        {
            var _converter = new BinaryImageLogoUserConverter();
            object _img ;
            if (_user != null)
                _img = _converter.Convert(_user.ThumbId, null, null, null);
            else
                _img = _converter.Convert(_viewModel.StartupPresenter.CurrentUser.ThumbId, null, null, null);

            if (_img is BitmapImage)
                imageChangePass.Source = _img as BitmapImage;
            else if (_img is Uri)
                imageChangePass.Source = new BitmapImage(_img as Uri);
        }

        private void ChangePasswordUserView_KeyUp(object sender, KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Enter.Equals(e.Key))
            {
                Utils.Utils.FocusNext();
            }
        }

        /// <summary>
        /// False by default. It becomes true after a successful startup or reset change, or when
        /// users change their own password. It stays false on cancel, on failed checks and when
        /// another user's password is changed in ordinary mode.
        /// </summary>
        public bool CanLogin
        {
            get { return _canLogin; }
            set { _canLogin = value; }
        }

        private void OnButtonCancelLoginClick(object sender, RoutedEventArgs e)
        {
            CanLogin = false;
            Close();
        }

        /// <summary>
        /// The strength gate runs before any mode check and relies on PasswordScore ordering. For
        /// example, with GDPR active and a minimum of Medium, a new password scoring Weak only
        /// shows the message naming Medium and changes nothing.
        /// </summary>
        private void OnButtonLoginClick(object sender, RoutedEventArgs e)
        {
            if (GlobalVars.GDPR.Active && PasswordAdvisor.CheckStrength(PasswordNew.Password) < GlobalVars.GDPR.MinimumPasswordScore)
            {
                string sInvalidStrength="";
                // The text names the required minimum level, not the score the password reached,
                // and is inserted into the translated template.
                switch (GlobalVars.GDPR.MinimumPasswordScore)
                {
                    case PasswordScore.VeryWeak:
                        sInvalidStrength = Language.Translate(39901);
                        break;
                    
                    case PasswordScore.Weak:
                        sInvalidStrength = Language.Translate(39902);
                        break;

                    case PasswordScore.Medium:
                        sInvalidStrength = Language.Translate(39903);
                        break;

                    case PasswordScore.Strong:
                        sInvalidStrength = Language.Translate(39904);
                        break;
                    
                    case PasswordScore.VeryStrong:
                        sInvalidStrength = Language.Translate(39905);
                        break;
                    
                    default:
                        sInvalidStrength = Language.Translate(39906);
                        break;
                }

                TBPasswordStrenght.Text = Language.Translate(39923, new string[] { sInvalidStrength});
                TBPasswordStrenght.Visibility = Visibility.Visible;
            }
            else if (_isStartUp)
            {
                // Startup success clears ChangePassword to 0, stores the SHA256 hash on the
                // current user and writes the id, hash and flag through
                // UserProvider.UpdatePassword before closing.
                if (PasswordNew.Password.Count() > 0)
                {
                    if (PasswordNew.Password == PasswordConfirm.Password)
                    {
                        UserProvider provider = new UserProvider();
                        _viewModel.StartupPresenter.CurrentUser.ChangePassword = 0;
                        _viewModel.StartupPresenter.CurrentUser.Password = Hash.GetHash(PasswordNew.Password, Hash.HashType.SHA256);
                        provider.UpdatePassword(_viewModel.StartupPresenter.CurrentUser.Id, _viewModel.StartupPresenter.CurrentUser.Password, _viewModel.StartupPresenter.CurrentUser.ChangePassword);
                        this.Close();
                        CanLogin = true;
                    }
                    else
                    {
                        // On a mismatch both new boxes are cleared and the error is shown, so the
                        // user retypes both; the other branches follow the same pattern.
                        PasswordNew.Text = "";
                        PasswordConfirm.Text = "";

                        labelInvalidPasswords.Content = Language.Translate(43772); // Las contraseñas nuevas no coinciden
                        labelInvalidPasswords.Visibility = Visibility.Visible;

                        FocusManager.GetFocusedElement(PasswordNew);
                        Keyboard.Focus(PasswordNew);
                    }
                }
                else
                {
                    PasswordNew.Text = "";
                    PasswordConfirm.Text = "";

                    labelInvalidPasswords.Content = Language.Translate(43773); // No se puede introducir una contraseña en blanco
                    labelInvalidPasswords.Visibility = Visibility.Visible;

                    FocusManager.GetFocusedElement(PasswordNew);
                    Keyboard.Focus(PasswordNew);

                }
            }
            else if (_isReset)
            {
                // Reset success stores the hash on _user with ChangePassword set to 1; nothing is
                // written to the database in this method.
                if (PasswordNew.Password.Count() > 0)
                {
                    if (PasswordNew.Password == PasswordConfirm.Password)
                    {
                        string Password = Hash.GetHash(PasswordNew.Password, Hash.HashType.SHA256);
                        _user.Password = Password;
                        _user.ChangePassword = 1;
                        CanLogin = true;
                        this.Close();

                    }
                    else
                    {
                        PasswordNew.Text = "";
                        PasswordConfirm.Text = "";

                        labelInvalidPasswords.Content = Language.Translate(43772); // Las contraseñas nuevas no coinciden
                        labelInvalidPasswords.Visibility = Visibility.Visible;

                        FocusManager.GetFocusedElement(PasswordNew);
                        Keyboard.Focus(PasswordNew);
                    }
                }
                else
                {
                    PasswordNew.Text = "";
                    PasswordConfirm.Text = "";

                    labelInvalidPasswords.Content = Language.Translate(43773); // No se puede introducir una contraseña en blanco
                    labelInvalidPasswords.Visibility = Visibility.Visible;

                    FocusManager.GetFocusedElement(PasswordNew);
                    Keyboard.Focus(PasswordNew);
                }
            }
            else
            {
                // The old password is accepted when its SHA256 hash equals the stored hash, or
                // when it is empty and the user has no stored password (null).
                if (Hash.GetHash(PasswordOld.Password, Hash.HashType.SHA256) == _user.Password || (PasswordOld.Password == "" && _user.Password == null))
                {
                    if (PasswordNew.Password.Count() > 0)
                    {
                        if (PasswordNew.Password == PasswordConfirm.Password)
                        {
                            string Password = Hash.GetHash(PasswordNew.Password, Hash.HashType.SHA256);
                            // Users changing their own password get the new hash and CanLogin
                            // true. Another user's password gets the hash with ChangePassword set
                            // to 1 and leaves CanLogin false. Neither path writes to the database
                            // here.
                            if (_viewModel.StartupPresenter.CurrentUser.Id == _user.Id)
                            {
                                _user.Password = Password;
                                CanLogin = true;
                                this.Close();
                            }
                            else
                            {
                                _user.Password = Password;
                                _user.ChangePassword = 1;
                                this.Close();
                            }

                        }
                        else
                        {
                            PasswordNew.Text = "";
                            PasswordConfirm.Text = "";

                            labelInvalidPasswords.Content = Language.Translate(43772); // Las contraseñas nuevas no coinciden
                            labelInvalidPasswords.Visibility = Visibility.Visible;

                            FocusManager.GetFocusedElement(PasswordNew);
                            Keyboard.Focus(PasswordNew);
                        }
                    }
                    else
                    {
                        PasswordNew.Text = "";
                        PasswordConfirm.Text = "";

                        labelInvalidPasswords.Content = Language.Translate(43773); // No se puede introducir una contraseña en blanco
                        labelInvalidPasswords.Visibility = Visibility.Visible;

                        FocusManager.GetFocusedElement(PasswordNew);
                        Keyboard.Focus(PasswordNew);
                    }
                }
                else
                {
                    // A wrong old password clears all three boxes and returns focus to the
                    // old-password box.
                    PasswordOld.Text = "";
                    PasswordNew.Text = "";
                    PasswordConfirm.Text = "";

                    labelInvalidPasswords.Content = Language.Translate(43775); // Contraseña actual incorrecta
                    labelInvalidPasswords.Visibility = Visibility.Visible;

                    FocusManager.GetFocusedElement(PasswordOld);
                    Keyboard.Focus(PasswordOld);
                }
            }
        }

        /// <summary>
        /// Any edit hides a shown error, so a message only stays up until the user types again.
        /// </summary>
        private void PasswordConfirm_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            labelInvalidPasswords.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Recomputes the score on every edit of the new password and drives the meter: Blank hides
        /// it, and VeryWeak to VeryStrong set the bar to 1 to 5 with a matching translated label
        /// and colour.
        /// </summary>
        private void PasswordNew_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            labelInvalidPasswords.Visibility = Visibility.Hidden;

            PasswordScore passwordScore = RalnoRa.Utils.PasswordAdvisor.CheckStrength(PasswordNew.Password);

            // Both meter parts are made visible first, so only the Blank and default cases need to
            // hide them again.
            pbarPasswordStrength.Visibility = Visibility.Visible;
            labelProgress.Visibility = Visibility.Visible;

            switch (passwordScore)
            {
                case PasswordScore.Blank:
                    pbarPasswordStrength.Visibility = Visibility.Hidden;
                    labelProgress.Visibility = Visibility.Hidden;
                    break;
                case PasswordScore.VeryWeak:
                    pbarPasswordStrength.Value = 1;
                    labelProgress.Text = Language.Translate(39901);
                    pbarPasswordStrength.Foreground = (System.Windows.Media.Brush)_brushConverter.ConvertFromString("#E5FF0000");
                    break;
                case PasswordScore.Weak:
                    pbarPasswordStrength.Value = 2;
                    labelProgress.Text = Language.Translate(39902);
                    pbarPasswordStrength.Foreground = (System.Windows.Media.Brush)_brushConverter.ConvertFromString("#B2FF0000");
                    break;
                case PasswordScore.Medium:
                    pbarPasswordStrength.Value = 3;
                    labelProgress.Text = Language.Translate(39903);
                    pbarPasswordStrength.Foreground = (System.Windows.Media.Brush)_brushConverter.ConvertFromString("#B2FFE750");
                    break;
                case PasswordScore.Strong:
                    pbarPasswordStrength.Value = 4;
                    labelProgress.Text = Language.Translate(39904);
                    pbarPasswordStrength.Foreground = (System.Windows.Media.Brush)_brushConverter.ConvertFromString("#B290FF50");
                    break;
                case PasswordScore.VeryStrong:
                    pbarPasswordStrength.Value = 5;
                    labelProgress.Text = Language.Translate(39905);
                    pbarPasswordStrength.Foreground = (System.Windows.Media.Brush)_brushConverter.ConvertFromString("#B201B912");
                    break;
                // Any score outside the five named levels and Blank hides the meter as Blank does.
                default:
                    pbarPasswordStrength.Visibility = Visibility.Hidden;
                    labelProgress.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void PasswordOld_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            labelInvalidPasswords.Visibility = Visibility.Hidden;
        }

        /// <summary>
        ///  Gets a value indicating whether [reset pasword].
        /// </summary>
        /// <value><c>true</c> if [reset pasword]; otherwise, <c>false</c>.</value>
        public bool ResetPasword
        {
            get { return _resetPasword; }
        }

        private bool _resetPasword = false;

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

    }
}
