/*
 * Provides the authentication step of the importer wizard and works on the shared slide object.
 * The check-user button marks the importer for registration with account checking, waits three
 * seconds, authenticates and records the outcome in the object's user flags. The wizard's next and
 * finish path goes through CanNavigateNextSlide, ValidateFields and UserAuthentication, which
 * switch to authentication mode and authenticate again behind a waiting dialog. Both paths call
 * CheckAccountAuthentication, which sends the importer to
 * DocumentImporterManager.UserAuthentication and picks a message from the response. Field checks
 * are passed back to the wizard manager through the object's ValidateFieldRequest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;

namespace RalnoRa.Views.Wizard.Slides
{
    public partial class IAInvoiceImporterAuthenticationSlide : UserControl, IWizardSlide
    {
        private IAInvoiceImporterAuthenticationSlideObject _obj;

        public IAInvoiceImporterAuthenticationSlide(IAInvoiceImporterAuthenticationSlideObject obj)
        {
            _obj = obj;
            // Password fields on the importer are cleared each time a new slide control is built.
            _obj.ViewModel.ClearPasswordFields();
            InitializeComponent();
        }

        public IAInvoiceImporterAuthenticationSlideObject Obj
        {
            get { return _obj; }
        }

        public string KeyId
        {
            get { return _obj.KeyId; }
            set { } //Do not set, don't even bother
        }

        public string NextButtonText
        {
            get
            {
                return string.Empty;
            }
        }

        public object Result
        {
            get { return _obj; }
        }

        public List<Button> ExtraButtons
        {
            // Returns a new empty list on every read, so this slide adds no buttons.
            get { return new List<Button>(); }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public bool CanNavigateNextSlide()
        {
            if (!NetworkUtils.CheckForInternetConnection(true))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(63), Localization.Language.Translate(38145));
                return false;
            }

            // This check short-circuits. Unless an earlier check already succeeded (UserValidation
            // true), navigation is refused without contacting the service. Otherwise
            // authentication runs again, and its result replaces UserValidation.
            return _obj.UserValidation && ValidateFields();
        }

        public bool CanNavigatePreviousSlide()
        {
            // Going back drops registration mode on the importer and never blocks.
            _obj.ViewModel.IsRegistration = false;
            return true;
        }

        public void SlideLoaded()
        {
            
        }

        public void SlideUnLoaded()
        {
           
        }

        private void ValidateValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            // With no handler attached, nothing is validated and each editor's HasValidationError
            // keeps its old value.
            _obj.ValidateFieldRequest?.Invoke(sender, e);
        }

        private async void CheckIsUserExistsClick(object sender, RoutedEventArgs e)
        {
            Validate(UserName, e);
            Validate(Password, e);
            // HasValidationError is read after the manager's handler has set or cleared each
            // editor's error.
            if (UserName.HasValidationError || Password.HasValidationError)
            {
                return;
            }

            CancelEventArgs objCancelEventArgs = new CancelEventArgs();
            _obj.ValidateRequest?.Invoke(null, objCancelEventArgs);

            if (!NetworkUtils.CheckForInternetConnection(true))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(63), Localization.Language.Translate(38145));
                return;
            }

            _obj.UserTesting = true;

            // The three-second delay runs while UserTesting is true. The authentication after it
            // continues on the UI thread and runs synchronously.
            await Task.Delay(3000);

            _obj.ViewModel.IsAuthentication = false;
            _obj.ViewModel.IsRegistration = true;
            // Account-check mode makes CheckAccountAuthentication return the result without
            // storing a token or showing its information message.
            _obj.ViewModel.IsAccountCheckEnabled = true;
            _obj.UserValidation = CheckAccountAuthentication();
            if (_obj.UserValidation)
            {
                CheckAccountSuccess();
            } else
            {
                CheckAccountFailure();

            }
        }

        private void CheckAccountSuccess()
        {
            _obj.UserIsNotValid = false;
            // UserIsValid copies UserValidation, which is true on this path.
            _obj.UserIsValid = _obj.UserValidation;
            _obj.RaisePropertyChanged("UserIsNotValid");
            _obj.UserTesting = false;
        }

        private void CheckAccountFailure()
        {
            _obj.UserTesting = false;
            _obj.UserValidation = false;
            _obj.UserIsNotValid = true;

        }

        private bool UserAuthentication()
        {
            // The editors are validated with null event arguments, which the manager's handler
            // does not read.
            Validate(UserName, null);
            Validate(Password, null);

            _obj.ViewModel.IsAuthentication = true;
            _obj.ViewModel.IsRegistration = false;
            // Authentication mode with account checking off lets CheckAccountAuthentication store
            // the token when no configuration exists yet.
            _obj.ViewModel.IsAccountCheckEnabled = false;

            if (UserName.HasValidationError || Password.HasValidationError)
            {
                return false;
            }

            CancelEventArgs objCancelEventArgs = new CancelEventArgs();
            _obj.ValidateRequest?.Invoke(null, objCancelEventArgs);

            try
            {
                // The waiting dialog's token source is kept on the slide object, and the finally
                // block cancels and disposes it even when authentication throws.
                _obj.CancellationToken = MessageDispatcher.ShowWaitingDialog(Localization.Language.Translate(44282), true);
                _obj.UserValidation = CheckAccountAuthentication();

                return _obj.UserValidation;
            }
            finally
            {
                _obj.CancellationToken.Cancel();
                _obj.CancellationToken.Dispose();
            }
        }

        /// <summary>
        /// Every branch returns the service's Success flag; the branches only choose the message
        /// and whether the token is kept. A 401 is reported as an error first, then status 0 or a
        /// missing token as a warning, then account-check mode returns without a message. For
        /// example, status 200 with a token, no account check and no configuration stores the token
        /// and shows the information message. The same response with a configuration present shows
        /// the response Message as a warning.
        /// </summary>
        private bool CheckAccountAuthentication()
        {
            var authenticeUser = _obj.DocumentImporterManager.UserAuthentication(_obj.ViewModel);
            if (authenticeUser.StatusCode == 401)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(63), Localization.Language.Translate(43043));
                return authenticeUser.Success;
            } else if(authenticeUser.StatusCode == 0 || authenticeUser.Data?.Token == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(65), Localization.Language.Translate(46827));
                return authenticeUser.Success;
            }
            else if (_obj.ViewModel.IsAccountCheckEnabled)
            {
                return authenticeUser.Success;
            }
            else if(authenticeUser.Success && !_obj.DocumentImporterManager.HasConfiguration)
            {
                // The token is stored on the importer only when no configuration exists yet.
                _obj.ViewModel.Token = authenticeUser.Data.Token.ToString();
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Localization.Language.Translate(67), Localization.Language.Translate(46648));
                return authenticeUser.Success;
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(65), authenticeUser.Message?.ToString());
            return authenticeUser.Success;
        }

        private bool ValidateFields() {
            return UserAuthentication();
        }

        private void RecoveryAccountClick(object sender, RoutedEventArgs e)
        {
            // The recovery view model shares the wizard's DocumentImporterManager and
            // smart-connections view model.
            var viewModel = new IADocumentImporterAccountRecoveryViewModel(_obj.SmartConnectionsViewModel);
            viewModel.DocumentImporterManager = _obj.DocumentImporterManager;
            var viewToShow = Services.ViewFactoryService.GetService(viewModel.ModelType);

            // Nothing opens when no view is registered for the model type or when the view is not
            // a dialog.
            if (viewToShow == null)
            {
                return;
            }

            if (viewToShow.IsDialog)
            {
                viewToShow.ShowDialog(viewModel);
            }
        }
    }
}
