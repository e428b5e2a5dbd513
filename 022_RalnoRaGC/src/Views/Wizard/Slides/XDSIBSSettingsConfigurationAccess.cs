/*
 * Holds the SIBS payment configuration for a wizard step and saves it through SibsManager.
 * XDSIBSSettingsWizardObject carries the SIBS data, the validation hooks and the save logic. The
 * slide it creates validates the fields through ValidateSIBSFieldRequest and requires the webhook
 * endpoint to have been copied. On Next it calls UpdateSIBSSettings when SIBS.IsUpdateSettings is
 * set, or AddSIBSSettings otherwise. Each save shows a waiting dialog, runs the manager's async
 * call on a separate thread, blocks until that thread ends, reports the outcome through
 * MessageDispatcher, and cancels the dialog's token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities;
using RalnoRa.Entities.SIBS;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard.Slides
{
    /// <summary>
    /// Shared by the wizard and XDSIBSSettingsWizardSlide. The slide reads SIBS and the two handler
    /// properties and calls the save methods.
    /// </summary>
    public class XDSIBSSettingsWizardObject : IWizardObject, INotifyPropertyChanged
    {
        private readonly SIBSPayment _sibs;
        private SIBSSettings _sibsSettings;
        private Response<SIBSSettings> _sibSettingsResponse;
        private string _userId;

        #region Constructor

        /// <summary>
        /// Delegates to the key-based constructor, using the bar item's KeyId when an item is
        /// given, then keeps the item.
        /// </summary>
        public XDSIBSSettingsWizardObject(WizardBarItem barItem, SIBSPayment sibs) : this(barItem?.KeyId ?? "", sibs)
        {
            BarItem = barItem;
        }

        private string _webhookUserId = string.Empty;

        /// <summary>
        /// Set by each save when the waiting dialog is shown, and cancelled by
        /// DisposecancellationToken.
        /// </summary>
        private CancellationTokenSource CancellationToken { get; set; }

        public XDSIBSSettingsWizardObject(string keyId, SIBSPayment sibs)
        {
            KeyId = keyId;
            _sibs = sibs;
        }
        #endregion

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        /// <summary>
        /// Per-field hook used by the slides. When it is null, field checks do nothing.
        /// </summary>
        public System.EventHandler<RoutedEventArgs> ValidateSIBSFieldRequest { get; set; }

        /// <summary>
        /// Whole-form hook. The registration slide reads Cancel after calling it; the settings
        /// slide ignores the outcome.
        /// </summary>
        public System.EventHandler<System.ComponentModel.CancelEventArgs> ValidateSIBSRequest { get; set; }

        public SIBSPayment SIBS { get => _sibs; }

        public SIBSPaymentManager SibsManager { get; set; }

        /// <summary>
        /// Every read recomputes the value by decrypting SIBS.RowKey, so a value stored through the
        /// setter is replaced on the next get.
        /// </summary>
        public string UserId 
        {
            get => _userId = SimpleCrypt.Decrypt(SIBS.RowKey, SolroMex.Number);
            set
            {
                _userId = value;
                RaisePropertyChanged("UserId");
            }
        }

        #region Methods

        public bool AddSIBSSettings()
        {
            try
            {
                // Reset before the call, so a request that throws leaves this fresh response
                // instead of the previous one.
                _sibSettingsResponse = new Response<SIBSSettings>() { };
                string errorMessage = string.Empty;

                // Stops before any dialog or request when no user id can be derived from RowKey.
                if (string.IsNullOrEmpty(UserId))
                {
                    ShowErrorMessage(Framework.ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(32275), RalnoRa.Utils.Localization.Language.Translate(42172));
                    RalnoRa.Utils.Log.Write($"Error: {errorMessage}", RalnoRa.Utils.Localization.Language.Translate(32275));
                    return false;
                }

                CancellationToken = RalnoRa.GC.Utils.WaitingDialog.WaitingDialog.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(44282));

                _sibsSettings = new SIBSSettings(SIBS);

                // The async manager call runs on its own thread and is waited on through Result.
                // Join then blocks this thread until the lambda has stored a response or failed.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        _sibSettingsResponse = SibsManager.AddSettingsAsync(_sibsSettings).Result;
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the thread are shown here and never reach the outer catch.
                        // The response then stays the one created above.
                        ShowErrorMessage(Framework.ViewMessageImage.Error, Language.Translate(32275), ex.Message);
                        DisposecancellationToken();
                    }
                });

                thread.Start();
                thread.Join();

                // A StatusCode of 0 is treated as a failure before Success is checked, and it
                // shows the same text as the missing-user case.
                if (_sibSettingsResponse.StatusCode == 0)
                {
                    ShowErrorMessage(Framework.ViewMessageImage.Error, Language.Translate(32275), RalnoRa.Utils.Localization.Language.Translate(42172));
                    return false;
                }
                // Success shows a message with the Success image. Failure shows the first Report
                // entry.
                if (_sibSettingsResponse.Success)
                {
                    errorMessage = RalnoRa.Utils.Localization.Language.Translate(14311);
                    ShowErrorMessage(Framework.ViewMessageImage.Success, Language.Translate(15041), errorMessage);
                }
                else
                    ShowErrorMessage(Framework.ViewMessageImage.Error, Language.Translate(32275), _sibSettingsResponse.Report[0]?.ToString());

                DisposecancellationToken();
                return _sibSettingsResponse.Success;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(Framework.ViewMessageImage.Error, Language.Translate(32275), ex.Message);
                Log.Write($"Error: {ex.Message}");
                DisposecancellationToken();
                return false;
            }
        }

        /// <summary>
        /// Same flow as AddSIBSSettings, but it calls UpdateSettingsAsync with UserId and reports
        /// only failures.
        /// </summary>
        public bool UpdateSIBSSettings()
        {
            try
            {
                _sibSettingsResponse = new Response<SIBSSettings>() { };

                if (string.IsNullOrEmpty(UserId))
                {
                    string errorMessage = _sibSettingsResponse.Report[0]?.ToString();
                    ShowErrorMessage(Framework.ViewMessageImage.Error, Language.Translate(32275), errorMessage);
                    Log.Write($"Error: {errorMessage}", Language.Translate(32275));
                    return false;
                }

                CancellationToken = RalnoRa.GC.Utils.WaitingDialog.WaitingDialog.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(44282));

                _sibsSettings = new SIBSSettings(SIBS);

                Thread thread = new Thread(() =>
                {
                    try
                    {
                        _sibSettingsResponse = SibsManager.UpdateSettingsAsync(UserId, _sibsSettings).Result;
                    }
                    catch (Exception ex)
                    {
                        // Here a worker exception is only logged and the token cancelled. The
                        // checks below then run on the response created above.
                        Log.Write(ex.Message);
                        DisposecancellationToken();
                    }
                });

                thread.Start();
                thread.Join();

                if (_sibSettingsResponse.Success is false)
                    ShowErrorMessage(Framework.ViewMessageImage.Error, Language.Translate(32275), _sibSettingsResponse.Report[0]?.ToString());

                DisposecancellationToken();
                return _sibSettingsResponse.Success;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(Framework.ViewMessageImage.Error, Language.Translate(32275), ex.Message);
                Log.Write($"Error: {ex.Message}");
                DisposecancellationToken();
                return false;
            }
        }

        /// <summary>
        /// Passes the image, title and text straight to MessageDispatcher.ViewMessage. Callers also
        /// use it for success and information messages, and it is static so the slide can call it.
        /// </summary>
        public static void ShowErrorMessage(Framework.ViewMessageImage messageImage, string title, string message)
        {
            Framework.MessageDispatcher.ViewMessage(messageImage, title, message);
        }

        /// <summary>
        /// Cancels the current token if one was set; a null token is skipped.
        /// </summary>
        public void DisposecancellationToken()
        {
            if (CancellationToken != null)
                CancellationToken.Cancel();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IWizardObject

        /// <summary>
        /// Each call builds a new slide bound to this same object, so the state lives here and not
        /// in the slide.
        /// </summary>
        public IWizardSlide CreateNew()
        {
            return new XDSIBSSettingsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDSIBSSettingsWizardSlide);
        }

        #endregion
    }

    public partial class XDSIBSSettingsWizardSlide : UserControl, IWizardSlide
    {
        XDSIBSSettingsWizardObject _objSettings;
        /// <summary>
        /// Holds the endpoint text captured by btnUrl_Click. It stays empty until the button is
        /// pressed while the endpoint is filled, and until then Next is blocked.
        /// </summary>
        string _webhookUserId = string.Empty;

        public XDSIBSSettingsWizardSlide(XDSIBSSettingsWizardObject objSettings)
        {
            _objSettings = objSettings;

            InitializeComponent();
        }

        public XDSIBSSettingsWizardObject ObjSettings { get => _objSettings; }

        #region IWizardSlide

        public string KeyId { get => _objSettings.KeyId; set {} }

        public string NextButtonText => null;

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;


        /// <summary>
        /// Called to get the Output of this Input Wizard
        /// </summary>
        public object Result
        {
            // Every read triggers a full validation, and the SIBS object is returned only when the
            // fields pass.
            get
            {
                if (!ValidateSIBSConfig())
                    return null;

                return _objSettings.SIBS;
            }
        }

        public List<Button> ExtraButtons => null;

        /// <summary>
        /// Called when the wizard enters this slide.
        /// </summary>
        public void SlideLoaded()
        {
            // Refreshes the bindings for the stored values, then validates so errors show as soon
            // as the slide opens.
            _objSettings.SIBS.RaisePropertyChanged("ClientId");
            _objSettings.SIBS.RaisePropertyChanged("TerminalId");
            _objSettings.SIBS.RaisePropertyChanged("Entity");
            _objSettings.SIBS.RaisePropertyChanged("SibsToken");
            _objSettings.SIBS.RaisePropertyChanged("MbwayIsActive");
            _objSettings.SIBS.RaisePropertyChanged("SecretKey");
            ValidateSIBSConfig();
        }

        private bool SaveOrUpdateSettings()
        {
            // IsUpdateSettings on the SIBS data picks update over add.
            if (_objSettings.SIBS.IsUpdateSettings)
                return _objSettings.UpdateSIBSSettings();

            return _objSettings.AddSIBSSettings();
        }

        /// <summary>
        /// Called when the wizard leaves this slide.
        /// </summary>
        public void SlideUnLoaded()
        {
            ValidateSIBSConfig();
        }

        /// <summary>
        /// Called to find out if the previous slide can be navigated from the current one.
        /// </summary>
        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        /// <summary>
        /// Called to find out if the next slide can be navigated from the current one.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            // Checked in order: fields first, then the copied webhook endpoint, then the save. A
            // failed save keeps the wizard on this slide because its result is returned.
            if(!ValidateSIBSConfig())
                return false;

            if (string.IsNullOrEmpty(_webhookUserId))
            {
                XDSIBSSettingsWizardObject.ShowErrorMessage(Framework.ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(33749), RalnoRa.Utils.Localization.Language.Translate(46996));
                return false;
            }

            return SaveOrUpdateSettings();
        }

        #endregion

        private void Validate(object sender, RoutedEventArgs e)
        {
            if (_objSettings.ValidateSIBSFieldRequest != null) _objSettings.ValidateSIBSFieldRequest(sender, e);
        }

        private void ValidateValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private bool ValidateSIBSConfig()
        {
            // All six fields are validated before any HasValidationError is read, so every field
            // gets its error state even when an earlier one fails.
            Validate(ClientId, null);
            Validate(TerminalId, null);
            Validate(SibsToken, null);
            Validate(Entity, null);
            Validate(SecretKey, null);
            Validate(MinimumExpirationDays, null);

            if (ClientId.HasValidationError || TerminalId.HasValidationError || SibsToken.HasValidationError
              || Entity.HasValidationError || SecretKey.HasValidationError || MinimumExpirationDays.HasValidationError)
            {
                return false;
            }

            // The whole-form hook is called only for its effects. Its Cancel value is not read, so
            // the method returns true either way.
            if (_objSettings.ValidateSIBSRequest == null) 
                return true;

            var pArgs = new System.ComponentModel.CancelEventArgs() { };
            _objSettings.ValidateSIBSRequest(null, pArgs);
            return true;
        }

        private void btnUrl_Click(object sender, RoutedEventArgs e)
        {
            // Capturing the text here is what later lets CanNavigateNextSlide pass. A non-empty
            // value is also copied to the clipboard and a notice is shown.
            _webhookUserId = EndPointWebhook.Text;

            if(!string.IsNullOrEmpty(_webhookUserId))
            {
                Clipboard.SetText(_webhookUserId);
                XDSIBSSettingsWizardObject.ShowErrorMessage(Framework.ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(32284), RalnoRa.Utils.Localization.Language.Translate(46977));
            }
        }
    }
}
