/*
 * Drives the SIBS sign-in step of a wizard in one of four modes chosen from flags on the shared
 * SIBS object: registration, forgotten password, password reset, or plain login. The connect
 * button checks credentials asynchronously and stores the outcome in UserValidation on the wizard
 * object. The wizard's Next and Result calls later read that flag through ValidateSIBS, which
 * dispatches by mode. Field checks are handed to the ValidateSIBSFieldRequest handler, and each
 * mode reads HasValidationError on its controls only after that handler has run. Going back clears
 * the forgot and reset flags and the stored UserValidation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RalnoRa.GC.Views.Wizard.Slides
{
    public partial class XDSIBSRegisterOfAutenticationWizardSlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// Shared with the wizard. Every validation result and mode flag is written to this object,
        /// not kept on the slide.
        /// </summary>
        private XDSIBSRegisterOfAutenticationWizardObject _objRegister;

        public XDSIBSRegisterOfAutenticationWizardSlide(XDSIBSRegisterOfAutenticationWizardObject objRegister)
        {
            _objRegister = objRegister;

            InitializeComponent();

            // Cleared after InitializeComponent, so the password starts empty each time the slide
            // is built, whatever the shared object held before.
            _objRegister.SIBS.Password = string.Empty;
        }

        public XDSIBSRegisterOfAutenticationWizardObject ObjectRegister => _objRegister;



        #region IWizardSlide

        public string KeyId { get => _objRegister.KeyId; set { } }

        public string NextButtonText => RalnoRa.Utils.Localization.Language.Translate(44858);

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        /// <summary>
        /// Revalidates on every read, so reading Result may call the handlers and, in reset mode,
        /// block on ResetPasswordAsync. A null result means the current mode failed.
        /// </summary>
        public object Result
        {
            get
            {
                if (!ValidateSIBS())
                    return null;

                return _objRegister.SIBS;
            }
        }

        public List<Button> ExtraButtons => null;

        /// <summary>
        /// Called when the wizard enters this slide.
        /// </summary>
        public void SlideLoaded()
        {
            // Clears the secret fields for the active mode and raises PropertyChanged so bound
            // editors show the cleared values. The final else branch is login mode.
            if (_objRegister.SIBS.RegistrationCard)
            {
                _objRegister.SIBS.MainPassword = string.Empty;

                _objRegister.SIBS.RaisePropertyChanged("Name");
                _objRegister.SIBS.RaisePropertyChanged("Nif");
                _objRegister.SIBS.RaisePropertyChanged("Password");
            }
            else if (_objRegister.SIBS.ForgotPassword)
            {
                _objRegister.SIBS.SibsToken = string.Empty;
                _objRegister.SIBS.SecretKey = string.Empty;
                _objRegister.SIBS.MainPassword = string.Empty;
                _objRegister.SIBS.Password = string.Empty;

                _objRegister.SIBS.RaisePropertyChanged("SecretKey");
                _objRegister.SIBS.RaisePropertyChanged("SibsToken");
                _objRegister.SIBS.RaisePropertyChanged("Password");
                _objRegister.SIBS.RaisePropertyChanged("MainPassword");
            }
            else
            {
                _objRegister.SIBS.MainPassword = string.Empty;

                _objRegister.SIBS.RaisePropertyChanged("MainName");
                _objRegister.SIBS.RaisePropertyChanged("MainPassword");
            }
        }

        /// <summary>
        /// Called when the wizard leaves this slide.
        /// </summary>
        public void SlideUnLoaded()
        {

        }

        /// <summary>
        /// Called to find out if the previous slide can be navigated from the current one.
        /// </summary>
        public bool CanNavigatePreviousSlide()
        {
            // Leaving backwards drops the forgot or reset mode and the earlier check, so
            // re-entering the slide starts in login mode and the connect button must be pressed
            // again.
            if (_objRegister.SIBS.ResetPassword || _objRegister.SIBS.ForgotPassword)
            {
                _objRegister.SIBS.ForgotPassword = false;
                _objRegister.SIBS.ResetPassword = false;
            }

            _objRegister.UserValidation = false;

            return true;
        }

        /// <summary>
        /// Called to find out if the next slide can be navigated from the current one.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            return ValidateSIBS();
        }

        #endregion

        #region Methods

        private bool ValidateSIBS()
        {
            // The order sets precedence: RegistrationCard wins even when ForgotPassword or
            // ResetPassword is also set.
            if (_objRegister.SIBS.RegistrationCard)
                return HandleRegistration();
            else if (_objRegister.SIBS.ForgotPassword)
                return HandleForgotPassword();               
            else if (_objRegister.SIBS.ResetPassword)
                return HandleResetPassword();
            else
                return HandleUserAuthentication();
        }

        private bool HandleRegistration()
        {
            // HasValidationError is read only after the handler has run for all three fields.
            Validate(Name, null);
            Validate(Nif, null);
            Validate(Password, null);

            if (Name.HasValidationError || Nif.HasValidationError || Password.HasValidationError)
            {
                return false;
            }       

            _objRegister.UserValidation = false;

            // With no request handler attached, registration passes. Otherwise the request handler
            // accepts by setting Cancel to true.
            if (_objRegister.ValidateSIBSRequest == null) _objRegister.UserValidation = true;
            else
            {
                var pArgs = new System.ComponentModel.CancelEventArgs() { };
                _objRegister.ValidateSIBSRequest(null, pArgs);
                _objRegister.UserValidation = pArgs.Cancel;
            }

            return _objRegister.UserValidation;
        }

        private bool HandleForgotPassword()
        {
            // UserValidation here comes from a successful ForgotPasswordAsync started by the
            // connect button. It is consumed and the mode switches to ResetPassword, so the next
            // Next runs HandleResetPassword instead.
            if (_objRegister.UserValidation)
            {
                _objRegister.UserValidation = false;
                _objRegister.SIBS.ForgotPassword = false;
                _objRegister.SIBS.ResetPassword = true;

                return true;
            }

            return false;
        }

        private bool HandleResetPassword()
        {
            // Blocks the calling thread until the async reset completes.
            return _objRegister.ResetPasswordAsync().GetAwaiter().GetResult();
        }

        private bool HandleUserAuthentication()
        {
            Validate(MainName, null);
            Validate(MainPassword, null);

            // Passes only when both fields are clean, the connect button has already confirmed the
            // user, and UserAuthentication succeeds. Because && stops at the first false,
            // UserAuthentication is not called otherwise.
            return  !MainName.HasValidationError && !MainPassword.HasValidationError && _objRegister.UserValidation && _objRegister.UserAuthentication();
        }

        private void ValidateValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        /// <summary>
        /// With no ValidateSIBSFieldRequest handler nothing is checked, and HasValidationError
        /// keeps whatever state the controls already had.
        /// </summary>
        private void Validate(object sender, RoutedEventArgs e)
        {
            if (_objRegister.ValidateSIBSFieldRequest != null)
            {
                _objRegister.ValidateSIBSFieldRequest(sender, e);
            }
        }

        #endregion

        /// <summary>
        /// Async void click handler. LoginCard runs the name and password check, ForgotPassword
        /// runs the token and secret check, and any other mode does nothing.
        /// </summary>
        private async void UserConnectClick(object sender, RoutedEventArgs e)
        {
            if (_objRegister.SIBS.LoginCard)
            {
                await HandleLoginAsync(e);
            }
            else if (_objRegister.SIBS.ForgotPassword)
            {
                await HandleForgotPasswordAsync(e);
            }
        }

        private async Task HandleLoginAsync(RoutedEventArgs e)
        {
            Validate(MainName, e);
            Validate(MainPassword, e);

            if (!MainName.HasValidationError && !MainPassword.HasValidationError)
            {
                await ValidateUserAsync(() => _objRegister.CheckingExistsUserAsync());
            }
            else
            {
                SetUserValidationState(false);
            }
        }

        private async Task HandleForgotPasswordAsync(RoutedEventArgs e)
        {
            Validate(SibsToken, e);
            Validate(SecretKey, e);

            if (!SibsToken.HasValidationError && !SecretKey.HasValidationError)
            {
                await ValidateUserAsync(() => _objRegister.ForgotPasswordAsync());
            }
            else
            {
                SetUserValidationState(false);
            }
        }

        /// <summary>
        /// UserTesting stays true for the whole await, and UserValidation takes the task's result.
        /// UserIsNotValid is raised only when the check succeeded.
        /// </summary>
        private async Task ValidateUserAsync(Func<Task<bool>> validationTask)
        {
            _objRegister.UserTesting = true;
            _objRegister.UserValidation = await validationTask();

            if (_objRegister.UserValidation)
            {
                _objRegister.RaisePropertyChanged("UserIsNotValid");
            }

            _objRegister.UserTesting = false;
        }

        /// <summary>
        /// Used when field validation fails, so no remote check is made and any earlier success is
        /// dropped.
        /// </summary>
        private void SetUserValidationState(bool isValid)
        {
            _objRegister.UserValidation = isValid;
            _objRegister.UserTesting = false;
        }
    }
}
