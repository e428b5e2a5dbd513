/*
 * Drives a three-step wizard that connects a payment account: pick an option, log in to or
 * register an account, then edit the terminal settings. One SIBSSettings object, wrapping the
 * payment entity being edited, is shared with the slide objects. The manager changes its fields in
 * place and then raises its SIBS change so bound slides refresh. Moving forward on the option
 * slide uses XDSIBSType to choose which card the next slide shows. On the register slide it
 * authenticates or creates an account, and a successful authentication saves the returned
 * credentials and jumps to the settings slide.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RalnoRa.Business.SIBS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.GC.Views.Wizard.Slides;
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard.Managers
{
    public class XDSIBSWizardManager : WizardManager
    {
        /// <summary>
        /// Set by every constructor call, so Instance returns the manager built most recently, or
        /// null before any is built.
        /// </summary>
        private static XDSIBSWizardManager _instance;
        private readonly SIBSSettings _settings;
        private readonly SmartConnectionsViewModel _viewModel;
        private readonly SIBSBusinessModel _model = new SIBSBusinessModel();
        private readonly SIBSPaymentManager _sibsManager = new SIBSPaymentManager();
        /// <summary>
        /// Holds the last account response in a field so the dispatcher callbacks in
        /// AuthenticationAsync read the same result.
        /// </summary>
        private RalnoRa.Entities.SIBS.Response<RalnoRa.Entities.SIBS.CreateAccountResponse> _accessAccountResponse;
        /// <summary>
        /// Source handed back by the waiting dialog; DisposeCancellationToken calls Cancel on it to
        /// end that wait.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        public static XDSIBSWizardManager Instance
        {
            get { return _instance; }
        }

        private readonly string _baseUrl = "https://payments-webhook.example/api/webhook/";
        public XDSIBSWizardManager(SmartConnectionsViewModel viewModel)
        {
            _viewModel = viewModel;
            _instance = this;
            // When the edited connection is not a SIBSPayment, a new empty entity is used instead,
            // and OnWizarFinish then refuses to finish on the settings slide.
            _settings = new SIBSSettings(_viewModel.SmartConnectionEditing as SIBSPayment, 0);
            AddWizardBarItem("main_settings", Language.Translate(44310), Language.Translate(46043));
            AddWizardBarItem("sibs_register", Language.Translate(44312), Language.Translate(46042));
            AddWizardBarItem("sibs_settings", Language.Translate(45852), Language.Translate(45876));

            // Objects are added in bar item order, so ObjectsList[i] belongs to BarItems[i]. The
            // last two slides share one payment manager.
            ObjectsList.Add(new XDSIBSOptionsWizardObject(BarItems[0], _settings) { NotHasAccount = !_model.HasAccount });
            ObjectsList.Add(new XDSIBSRegisterOfAutenticationWizardObject(BarItems[1], _settings.SIBS) { SibsManager = _sibsManager });
            ObjectsList.Add(new XDSIBSSettingsWizardObject(BarItems[2], _settings.SIBS) { SibsManager = _sibsManager, UserId = _model.UserId });
            // Only the register and settings objects raise validation events, so only those two
            // are wired.
            ValidationHandlers(ObjectsList[1]);
            ValidationHandlers(ObjectsList[2]);

            ShowDialog(Language.Translate(45871), 480, 400, cancel_button: true, dialog_button: true, use_wizard_finish: true);

            // Once ShowDialog returns, this calls the base handler directly, so this class's own
            // next-slide logic does not run here.
            base.BarItemRequestNextSlide(2);
        }
        private void AddWizardBarItem(string id, string title, string subtitle) => BarItems.Add(new WizardBarItem(id, title, subtitle));
        /// <summary>
        /// Subscribes the field and whole-slide validation handlers for the two slide types that
        /// raise them; any other object is left alone. Calling this twice on one object subscribes
        /// twice.
        /// </summary>
        private void ValidationHandlers(IWizardObject objWizard)
        {
            if (objWizard is XDSIBSRegisterOfAutenticationWizardObject)
            {
                ((XDSIBSRegisterOfAutenticationWizardObject)objWizard).ValidateSIBSFieldRequest += ValidateSIBSFieldRequest;
                ((XDSIBSRegisterOfAutenticationWizardObject)objWizard).ValidateSIBSRequest += ValidateSIBSRequest;
            }
            else if (objWizard is XDSIBSSettingsWizardObject)
            {
                ((XDSIBSSettingsWizardObject)objWizard).ValidateSIBSFieldRequest += ValidateSIBSFieldRequest;
                ((XDSIBSSettingsWizardObject)objWizard).ValidateSIBSRequest += ValidateSIBSRequest;
            }

        }
        /// <summary>
        /// Leaving the settings slide removes it from SlidesList and refreshes the bar before going
        /// back. The first two slides go back normally, and any other key cancels the move.
        /// </summary>
        public override void BarItemRequestPreviousSlide(int index)
        {
            switch (this.Slide.KeyId)
            {
                case "main_settings":
                case "sibs_register":
                    break;
                case "sibs_settings":
                    IWizardSlide wizardSlide = this.getWizardSlide(key_id: "sibs_settings");
                    if (wizardSlide != null)
                        this.SlidesList.Remove(wizardSlide);
                    this.verifyVisualBarItems();
                    break;
                default:
                    return;
            }
            base.BarItemRequestPreviousSlide(index);
        }
        /// <summary>
        /// Being async void, it cannot be awaited by callers. A configured type-1 setup is
        /// re-authenticated before any slide handling.
        /// </summary>
        public async override void BarItemRequestNextSlide(int index)
        {
            if (_settings.SIBS.HasConfiguration && _settings.XDSIBSType == 1)
                await ProcessSIBSConfigurationAsync();

            switch (this.Slide.KeyId)
            {
                case "main_settings":
                    // Type 1 shows the login card, 2 the forgot-password card, and 0 or any other
                    // value the registration card; for example, type 2 turns on only
                    // ForgotPassword.
                    switch (_settings.XDSIBSType)
                    {
                        case 1:
                            _settings.SIBS.LoginCard = true;
                            _settings.SIBS.RegistrationCard = false;
                            _settings.SIBS.ForgotPassword = false;
                            break;
                        case 2:
                            _settings.SIBS.LoginCard = false;
                            _settings.SIBS.RegistrationCard = false;
                            _settings.SIBS.ForgotPassword = true;
                            break;
                        default:
                            _settings.SIBS.RegistrationCard = true;
                            _settings.SIBS.LoginCard = false;
                            _settings.SIBS.ForgotPassword = false;
                            break;    
                    }
                   
                    _settings.RaisePropertyChanged("SIBS");
                    break;
                // Returns without calling the base handler: the move to the settings slide happens
                // inside AuthenticationAsync after a successful login, and type 2 stays on this
                // slide.
                case "sibs_register":
                    if (_settings.XDSIBSType == 1)
                        await AuthenticationAsync(_settings.SIBS.MainName, _settings.SIBS.MainPassword);

                    if (_settings.XDSIBSType == 0)
                        await CreateAccountAsync();

                    // A login card marks the setup as type 1, so later forward moves take the
                    // login and re-authentication path.
                    if (_settings.SIBS.LoginCard) _settings.XDSIBSType = 1;

                    _settings.RaisePropertyChanged("SIBS");
                    return;
                default:
                    return;
            }
            base.BarItemRequestNextSlide(index);
        }

        /// <summary>
        /// Re-authenticates only when the type is 1 and the stored Password is set, copying that
        /// value into MainPassword first. On the login slide the password the user typed is used
        /// instead, so it is not overwritten there.
        /// </summary>
        public async Task ProcessSIBSConfigurationAsync()
        {
            if (_settings.XDSIBSType == 1 && !string.IsNullOrEmpty(_settings.SIBS.Password) && this.Slide.KeyId != "sibs_register")
            {
                _settings.SIBS.MainPassword = _settings.SIBS.Password;
                await AuthenticationAsync(_settings.SIBS.MainName, _settings.SIBS.MainPassword);
            }

            // The change is raised even when no re-authentication ran.
            _settings.RaisePropertyChanged("SIBS");
        }

        /// <summary>
        /// Returns false on a zero status code, missing data or an unsuccessful reply. Only a
        /// successful reply saves the account data and moves to the settings slide.
        /// </summary>
        public async Task<bool> AuthenticationAsync(string userName, string password)
        {
            // Invoke with an async lambda returns that lambda's task, so the request starts on the
            // UI thread and the outer await waits for its response.
            _accessAccountResponse = await Application.Current.Dispatcher.Invoke(async () => await _sibsManager.AccessAccountAsync(userName, password));
            // A zero status code or missing data counts as no usable reply, which gets a different
            // message from a reply that reports failure.
            if (_accessAccountResponse.StatusCode == 0 || _accessAccountResponse.Data == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), Language.Translate(42172));
                DisposeCancellationToken();
                return false;
            }

            if (_accessAccountResponse.Success)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SaveConfiguration(_accessAccountResponse.Data);
                    // When the settings object is found, its card is enabled and the wizard moves
                    // to that object's position in ObjectsList.
                    XDSIBSSettingsWizardObject settingsWizard = getWizardObject(key_id: "sibs_settings") as XDSIBSSettingsWizardObject;
                    if (settingsWizard != null)
                    {
                        _settings.SIBS.ConfigurationCard = true;
                        NextSlide(ObjectsList.IndexOf(settingsWizard), false, true, true);
                    }

                });

            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _settings.SIBS.ConfigurationCard = false;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), Language.Translate(38483));
                });
            }


            // Ends the waiting dialog started by CreateAccountAsync; if no source was stored, this
            // does nothing.
            DisposeCancellationToken();

            return _accessAccountResponse.Success;
        }

        /// <summary>
        /// Registers an account with the Name, Nif and Password entered on the register slide, then
        /// logs in with that name and password. A null reply or a zero status shows an error, and a
        /// failed reply shows its first report entry.
        /// </summary>
        private async Task CreateAccountAsync()
        {
            try
            {
                // The waiting dialog stays up through the request and the follow-up login until a
                // later Cancel on its source.
                cancellationToken = WaitingDialog.ShowWaitingDialog(Language.Translate(44282), true, null);
                var createResponse = await _sibsManager.CreateAccountAsync(_settings.SIBS.Name, _settings.SIBS.Nif, _settings.SIBS.Password);
                // The awaits cover both the dispatch of this async lambda and its body, so the
                // finally block cancels the waiting dialog after the login finishes.
                await await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    if (createResponse == null || createResponse.StatusCode == 0)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), Language.Translate(42172));
                        return;
                    }
                    if (createResponse.Success)
                        await AuthenticationAsync(_settings.SIBS.Name, _settings.SIBS.Password);
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), createResponse.Report[0]?.ToString());
                        DisposeCancellationToken();
                    }
                }).Task;

            }
            catch (Exception ex)
            {
                // Any exception, including one from the login, shows a generic error and is
                // logged; the finally block still ends the waiting dialog.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), Language.Translate(46050));
                Log.Write("Error: " + ex.Message);
            }
            finally
            {
                DisposeCancellationToken();
            }
        }

        /// <summary>
        /// Can run several times in one flow; a second Cancel on the same source has no further
        /// effect.
        /// </summary>
        private void DisposeCancellationToken()
        {
            if (cancellationToken != null)
                cancellationToken.Cancel();
        }

        /// <summary>
        /// A normal close calls LoadSIBS(true) on the view model; a cancel skips it.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            if (!cancelButton)
                _viewModel.LoadSIBS(true);

            return base.OnClose(cancelButton);
        }
        /// <summary>
        /// Finishing is always allowed on slides other than sibs_settings. On that slide it needs
        /// the edited entity to be the same instance the view model is editing, the slide to allow
        /// moving on, and the save to succeed. The &amp;&amp; chain runs the save only when the
        /// first two hold.
        /// </summary>
        public override bool OnWizarFinish()
        {
            return this.Slide.KeyId != "sibs_settings" || (object.ReferenceEquals(this._settings.SIBS, this._viewModel.SmartConnectionEditing) && this.Slide.CanNavigateNextSlide() && this._viewModel.NewSmartConnectionValidateAndSave());
        }


        /// <summary>
        /// The editor's Name is used as the property name for the view model's IDataErrorInfo
        /// indexer. A non-empty message becomes the tooltip and a critical validation error, and an
        /// empty one clears both. The sender must be a BaseEdit and the view model must implement
        /// IDataErrorInfo, or the casts throw.
        /// </summary>
        private void ValidateSIBSFieldRequest(object sender, RoutedEventArgs e)
        {
            BaseEdit editor = (BaseEdit)sender;
            string xml = ((IDataErrorInfo)this._viewModel)[editor.Name];
            if (!string.IsNullOrEmpty(xml))
            {
                editor.SetToolTip((object)xml);
                BaseEditHelper.SetValidationError((DependencyObject)editor, new DevExpress.Xpf.Editors.Validation.BaseValidationError((object)xml, new Exception(xml), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
            }
            else
            {
                editor.SetToolTip((object)null);
                BaseEditHelper.SetValidationError((DependencyObject)editor, (DevExpress.Xpf.Editors.Validation.BaseValidationError)null);
            }
        }

        /// <summary>
        /// Sets e.Cancel to true exactly when every field required by the active card is filled.
        /// Cards are checked login first, then registration, then configuration, and only the first
        /// one set counts. With no card set it is false. For example, a configuration card with
        /// MinimumExpirationDays 0 gives false.
        /// </summary>
        private void ValidateSIBSRequest(object sender, CancelEventArgs e)
        {
            if (_settings.SIBS.LoginCard)
            {
                e.Cancel = !string.IsNullOrEmpty(_settings.SIBS.MainName) && !string.IsNullOrEmpty(_settings.SIBS.MainPassword);
            }
            else if (_settings.SIBS.RegistrationCard)
            {
                e.Cancel = !string.IsNullOrEmpty(_settings.SIBS.Name) &&
                           !string.IsNullOrEmpty(_settings.SIBS.Nif) &&
                           !string.IsNullOrEmpty(_settings.SIBS.Password);
            }
            else if (_settings.SIBS.ConfigurationCard)
            {
                e.Cancel = !string.IsNullOrEmpty(_settings.SIBS.ClientId.ToString()) &&
                           !string.IsNullOrEmpty(_settings.SIBS.TerminalId) &&
                           !string.IsNullOrEmpty(_settings.SIBS.SibsToken) &&
                           _settings.SIBS.MinimumExpirationDays > 0;
            }
            else
                e.Cancel = false;
        }

        /// <summary>
        /// Copies the returned account into the edited entity and encrypts the token and row key
        /// with the same passphrase. It keeps an existing Password or falls back to the
        /// MainPassword typed at login, then marks the entry inactive and saves it. Any exception
        /// shows an error, is logged and returns false.
        /// </summary>
        public bool SaveConfiguration(RalnoRa.Entities.SIBS.CreateAccountResponse accessAccount)
        {
            try
            {
                _settings.SIBS.Name = accessAccount.UserName;
                _settings.SIBS.Token = SimpleCrypt.Encrypt(value: accessAccount.Token, passphrase: SolroMex.Number);
                _settings.SIBS.WebhookUserId = accessAccount.WebhookUserId;
                _settings.SIBS.RowKey = SimpleCrypt.Encrypt(value: accessAccount.RowKey, passphrase: SolroMex.Number);
                _settings.SIBS.Password = string.IsNullOrEmpty(_settings.SIBS.Password) ? _settings.SIBS.MainPassword : _settings.SIBS.Password;
                _settings.SIBS.Active = false;
                if (new ConfigProvider().Save(_settings.SIBS))
                {
                    // The webhook endpoint is the base address followed by WebhookUserId, and it
                    // is set only after a successful save.
                    _settings.SIBS.EndPointWebhook = _baseUrl + accessAccount.WebhookUserId;
                    
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), Language.Translate(46052));
                Log.Write("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the provider's result; an exception is logged and returns false, with no message
        /// shown.
        /// </summary>
        public bool DeleteConfiguration(SIBSPayment sibs)
        {
            try
            {
                if (new ConfigProvider().Delete(sibs))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Holds the state shared by the manager and the slide objects: the payment entity and
        /// XDSIBSType, which picks the login (1), forgot-password (2) or registration (any other
        /// value) path.
        /// </summary>
        public class SIBSSettings : INotifyPropertyChanged
        {
            private int _xdSIBSType;
            private SIBSPayment _sibs;

            public SIBSSettings(SIBSPayment sibs = null, int xdSIBSType = 0)
            {
                _xdSIBSType = xdSIBSType;
                // A null entity is replaced with a new empty one, so SIBS is not null right after
                // construction.
                _sibs = sibs ?? new SIBSPayment();
            }

            public int XDSIBSType
            {
                get { return _xdSIBSType; }
                set
                {
                    _xdSIBSType = value;
                    RaisePropertyChanged("XDSIBSType");
                }
            }

            public SIBSPayment SIBS
            {
                get { return _sibs; }
                set
                {
                    _sibs = value;
                    RaisePropertyChanged("SIBS");
                }
            }

            /// <summary>
            /// With an existing configuration, switches to the login path; otherwise nothing
            /// changes.
            /// </summary>
            public void AllowAccountCreationIfDonExists()
            {
                if (_sibs.HasConfiguration)
                {
                    XDSIBSType = 1;
                    _sibs.RegistrationCard = false;
                    _sibs.LoginCard = true;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Public so the manager can announce SIBS after changing its fields in place, a change
            /// the SIBS setter alone would not report.
            /// </summary>
            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
