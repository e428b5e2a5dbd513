using System;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The account recovery of the invoice importer (DocumentImporterAccountRecoveryView, opened
    /// from the importer's sign-in slide): first the e-mail is sent a verification code
    /// (ForgotPassword), then the code and the new password reset the account's password
    /// (IsAccountRecoverd). It works on the importer being edited in the smart connections, whose
    /// field checks (IDataErrorInfo) the view uses.
    /// </summary>
    public class IADocumentImporterAccountRecoveryViewModel : ViewModelBase
    {
        private string _lastMessage;

        public IADocumentImporterAccountRecoveryViewModel(SmartConnectionsViewModel smartConnectionsViewModel)
        {
            SmartConnectionsViewModel = smartConnectionsViewModel;
        }

        public SmartConnectionsViewModel SmartConnectionsViewModel { get; }

        public IADocumentImporter IADocumentImporter
        {
            get { return SmartConnectionsViewModel?.SmartConnectionEditing as IADocumentImporter; }
        }

        public DocumentImporterManager DocumentImporterManager { get; set; }

        /// <summary>
        /// Asks the importer service to send the verification code to the e-mail; returns the
        /// service's status code. On 200 and 400 the dialog goes on to the code and new password.
        /// </summary>
        public int ForgotPassword()
        {
            var response = DocumentImporterManager.ForgotPassword(IADocumentImporter);
            _lastMessage = response?.Message;
            int statusCode = response?.StatusCode ?? 0;

            if (statusCode == 200 || statusCode == 400)
            {
                IADocumentImporter.IsForgotPasswordGroupVisible = false;
                IADocumentImporter.IsPasswordRecoveryGroupVisible = true;
            }

            return statusCode;
        }

        /// <summary>Tells the user what the service answered to the request for the code.</summary>
        public void ShowMessageForStatusCode(int statusCode, string email)
        {
            string text = string.IsNullOrEmpty(_lastMessage) ? email : _lastMessage + "\n" + email;

            if (statusCode == 200)
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(67), text);
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), text);
        }

        /// <summary>
        /// Resets the password with the verification code; true when the service took it (200 and
        /// success), otherwise its answer is shown.
        /// </summary>
        public bool IsAccountRecoverd()
        {
            var response = DocumentImporterManager.ResetPassword(IADocumentImporter);

            if (response == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), Language.Translate(14392));
                return false;
            }

            if (response.StatusCode == 200 && response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Success, Language.Translate(32275), Language.Translate(41637));
                return true;
            }

            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), response.Message ?? Language.Translate(44423));
            return false;
        }

        public override Type ModelType { get { return typeof(IADocumentImporterAccountRecoveryViewModel); } }
        public override string Title { get { return Language.Translate(46821); } }
        public override MenuGroups Menu { get { return null; } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return null; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
    }
}
