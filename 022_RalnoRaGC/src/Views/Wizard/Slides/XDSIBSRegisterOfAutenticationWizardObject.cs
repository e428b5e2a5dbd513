using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard.Slides
{
    /// <summary>
    /// The account step of the SIBS wizard: signing in with the account's name and password (its
    /// token and row key are then kept, encrypted with the licence number, as the POS keeps them),
    /// registering a new account, or recovering the password with the token and secret key and
    /// setting a new one, all through the SIBS payment service (SibsManager).
    /// </summary>
    public class XDSIBSRegisterOfAutenticationWizardObject : IWizardObject, INotifyPropertyChanged
    {
        private bool _userValidation;
        private bool _userTesting;

        public XDSIBSRegisterOfAutenticationWizardObject(WizardBarItem barItem, SIBSPayment sibs)
        {
            BarItem = barItem;
            KeyId = barItem?.KeyId ?? string.Empty;
            SIBS = sibs;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public SIBSPayment SIBS { get; }

        public SIBSPaymentManager SibsManager { get; set; }

        public EventHandler<RoutedEventArgs> ValidateSIBSFieldRequest { get; set; }

        public EventHandler<CancelEventArgs> ValidateSIBSRequest { get; set; }

        /// <summary>The account (or the token and key) was accepted by the service.</summary>
        public bool UserValidation
        {
            get { return _userValidation; }
            set
            {
                _userValidation = value;
                RaisePropertyChanged("UserValidation");
                RaisePropertyChanged("UserIsNotValid");
            }
        }

        public bool UserIsNotValid => !_userValidation;

        /// <summary>A check with the service is running.</summary>
        public bool UserTesting
        {
            get { return _userTesting; }
            set
            {
                _userTesting = value;
                RaisePropertyChanged("UserTesting");
            }
        }

        /// <summary>The service knows the account being signed in with.</summary>
        public async Task<bool> CheckingExistsUserAsync()
        {
            var response = await SibsManager.CheckUserAccountAsync(SIBS.MainName).ConfigureAwait(false);
            if (response != null && response.Success)
                return true;
            ShowMessage(Language.Translate(46978));
            return false;
        }

        /// <summary>Signs in; the account's token, row key, name, VAT and webhook user are kept.</summary>
        public bool UserAuthentication()
        {
            var response = Task.Run(() => SibsManager.AccessAccountAsync(SIBS.MainName, SIBS.MainPassword)).Result;
            if (response == null || !response.Success || response.Data == null)
            {
                ShowMessage(Language.Translate(42172));
                return false;
            }
            SIBS.Token = SimpleCrypt.Encrypt(response.Data.Token, SolroMex.Number);
            SIBS.RowKey = SimpleCrypt.Encrypt(response.Data.RowKey, SolroMex.Number);
            SIBS.Name = response.Data.UserName;
            SIBS.Nif = response.Data.Vat;
            SIBS.WebhookUserId = response.Data.WebhookUserId;
            return true;
        }

        /// <summary>The token and secret key given for a password recovery are accepted.</summary>
        public async Task<bool> ForgotPasswordAsync()
        {
            var response = await SibsManager.ForgotPasswordAsync(SIBS.SibsToken, SIBS.SecretKey).ConfigureAwait(false);
            if (response != null && response.Success)
                return true;
            ShowMessage(Language.Translate(42172));
            return false;
        }

        /// <summary>Sets the new password of the recovered account.</summary>
        public async Task<bool> ResetPasswordAsync()
        {
            var response = await SibsManager.ResetPasswordAsync(SIBS.SibsToken, SIBS.SecretKey, SIBS.Password).ConfigureAwait(false);
            if (response != null && response.Success)
                return true;
            ShowMessage(Language.Translate(44739));
            return false;
        }

        private static void ShowMessage(string message)
        {
            XDSIBSSettingsWizardObject.ShowErrorMessage(Framework.ViewMessageImage.Warning, Language.Translate(32275), message);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IWizardObject

        public IWizardSlide CreateNew()
        {
            return new XDSIBSRegisterOfAutenticationWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDSIBSRegisterOfAutenticationWizardSlide);
        }

        #endregion
    }
}
