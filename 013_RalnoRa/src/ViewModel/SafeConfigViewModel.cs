/*
 * Drives a screen that creates or cancels a SAFE signing account and shows its progress through
 * five steps. InitializeWindow reads the account state and details from the SafeManager. Run then
 * acts as a toggle: it stops a running authorization, or, after a Yes/No confirmation, either
 * starts account creation through the authentication client or cancels a valid account. Creation
 * continues asynchronously in ClientOnTokenReceived, which gets credentials, then attributes,
 * extracts the account data and has the manager initialize and save it, marking each step Running
 * and then Success or Error. Every failure path shows a message and returns the button to
 * Authorize with the account fields editable again.
 */
namespace RalnoRa.ViewModel
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Entities;
    using Business.EInvoicing;
    using Framework;
    using Service.FA;
    using Utils;

    public class SafeConfigViewModel : BindableBase
    {
        #region Fields
        /// <summary>
        /// Shared by Run, both callbacks and CancelRunning; its local server and its events carry
        /// the authorization flow.
        /// </summary>
        private readonly FAutenticacaoClient _client = new FAutenticacaoClient();
        private readonly SafeManager _manager = new SafeManager();
        /// <summary>
        /// True only while the manager initializes and saves the account in ClientOnTokenReceived;
        /// Run and CancelRunning both check it.
        /// </summary>
        private bool _safeInitializing = false;
        #endregion

        #region Properties
        /// <summary>
        /// These are plain auto-properties, so every assignment needs an explicit
        /// RaisePropertyChanged before the view refreshes.
        /// </summary>
        public SafeAccountStatus SafeAccountStatus { get; set; }
        public ButtonStatus BStatus { get; set; }
        public bool StatusLabelVisibility { get; set; }
        public bool StatusLabelActive { get; set; }

        #region SAFE Initializing Progress Status
        /// <summary>
        /// One status per progress step, set in order by Run and ClientOnTokenReceived. A step that
        /// is never reached keeps its previous value.
        /// </summary>
        public StepStatus OauthStepStatus { get; set; }
        public StepStatus VerifyCreationStepStatus { get; set; }
        public StepStatus ObtainSafeAccountStepStatus { get; set; }
        public StepStatus ObtainCertificatesStepStatus { get; set; }
        public StepStatus SuccessStepStatus { get; set; }
        #endregion

        public string SafeAccountEmail { get; set; }
        public int SafeAccountSignatureLimit { get; set; }
        public DateTime SafeAccountExpirationDate { get; set; }

        public string SafeAccountVat
        {
            get
            {
                // When a debugger is attached, a fixed VAT number is used instead of the client's.
                if (Debugger.IsAttached)
                    return "500000000";
                return SolroMex.ClientVat;
            }
        }

        /// <summary>
        /// Set true whenever the button returns to Authorize, and false for Authorizing and Cancel.
        /// </summary>
        public bool CanEditAccountInfo { get; set; }

        /// <summary>
        /// The displayed state of the single action button. Run chooses its action from the client
        /// and account state, not from this value.
        /// </summary>
        public enum ButtonStatus
        {
            Authorize,
            Authorizing,
            Cancel,
            /// <summary>The steps can be run again (the screen then clears their marks).</summary>
            RunAgain
        }

        public enum StepStatus
        {
            Error,
            Running,
            Success
        }
        #endregion

        #region Methods
        public void InitializeWindow()
        {
            #region Get account status
            // No account or an expired account allows authorizing; any other status offers
            // cancelling.
            SafeAccountStatus = _manager.ValidateAccount();

            if (SafeAccountStatus == SafeAccountStatus.NoAccount ||
                SafeAccountStatus == SafeAccountStatus.AccountExpired)
            {
                BStatus = ButtonStatus.Authorize;
                CanEditAccountInfo = true;
            }
            else
            {
                BStatus = ButtonStatus.Cancel;
                CanEditAccountInfo = false;
            }

            RaisePropertyChanged("BStatus");
            RaisePropertyChanged("CanEditAccountInfo");
            #endregion

            #region Get account information
            // Details are read even without a valid account, and they fill the editable fields.
            SafeAccountEmail = _manager.GetAccountEmail();
            RaisePropertyChanged("SafeAccountEmail");

            SafeAccountExpirationDate = _manager.GetAccountExpirationDate();
            RaisePropertyChanged("SafeAccountExpirationDate");

            SafeAccountSignatureLimit = _manager.GetAccountSignatureLimit();
            RaisePropertyChanged("SafeAccountSignatureLimit");

            // The status label is hidden only for a valid account.
            StatusLabelVisibility = (SafeAccountStatus != SafeAccountStatus.Valid);
            RaisePropertyChanged("StatusLabelVisibility");
            #endregion
        }

        /// <summary>
        /// Handles the action button. Its branches are checked in order: a running client, then an
        /// initialization in progress, then the account status.
        /// </summary>
        public void Run()
        {
            if (_client.IsRunning())
            {
                // Stops the local server of an authorization in progress and restores the editable
                // Authorize state.
                _client.StopLocalServer();
                BStatus = ButtonStatus.Authorize;
                RaisePropertyChanged("BStatus");
                CanEditAccountInfo = true;
                RaisePropertyChanged("CanEditAccountInfo");
            }
            else if (_safeInitializing)
            {
                // During initialization only the button state is reset; nothing here stops the
                // initialization itself.
                BStatus = ButtonStatus.Authorize;
                RaisePropertyChanged("BStatus");
                CanEditAccountInfo = true;
                RaisePropertyChanged("CanEditAccountInfo");
            }
            else
            {
                var accountStatus = _manager.ValidateAccount();
                // Any status other than Valid starts creation, while a valid account leads to
                // cancelling it.
                if (accountStatus != SafeAccountStatus.Valid)
                {
                    // Detaching before attaching below keeps a single subscription per handler, so
                    // repeated runs do not call each handler several times.
                    _client.ErrorReceived -= ClientOnErrorReceived;
                    _client.TokenReceived -= ClientOnTokenReceived;
                    // The default answer is No, and No ends the run with nothing changed.
                    if (MessageDispatcher.Show("A utilização do serviço SAFE permite a assinatura qualificada de " +
                                               "documentos. Ao prosseguir com esta operação estará a assumir " +
                                               "responsabilidade sobre o conteúdo dos documentos assinados, em " +
                                               "nome da empresa associada aos seus atributos SCAP. Deseja continuar?",
                            Constant.ApplicationName, MessageButton.YesNo, MessageImage.Question, MessageResult.No) ==
                        MessageResult.No)
                    {
                        return;
                    }

                    // Activates the status label and starts the first step before the client is
                    // called.
                    StatusLabelActive = true;
                    RaisePropertyChanged("StatusLabelActive");
                    OauthStepStatus = StepStatus.Running;
                    RaisePropertyChanged("OauthStepStatus");

                    try
                    {
                        CanEditAccountInfo = false;
                        RaisePropertyChanged("CanEditAccountInfo");
                        BStatus = ButtonStatus.Authorizing;
                        RaisePropertyChanged("BStatus");
                        _client.ErrorReceived += ClientOnErrorReceived;
                        _client.TokenReceived += ClientOnTokenReceived;
                        // The VAT, email and signature limit come from the bound properties; the
                        // token or the error arrives later through the handlers.
                        _client.CreateSafeAccount(SafeAccountVat, string.Empty, SafeAccountEmail,
                            null, SafeAccountSignatureLimit);
                    }
                    catch (Exception ex)
                    {
                        // A failure while starting marks the first step as failed and restores the
                        // editable Authorize state.
                        MessageDispatcher.Show(ex.Message, "Erro a autorizar com Autenticação.gov",
                            MessageButton.OK, MessageImage.Exclamation);
                        Log.Write(ex);
                        OauthStepStatus = StepStatus.Error;
                        RaisePropertyChanged("OauthStepStatus");
                        BStatus = ButtonStatus.Authorize;
                        RaisePropertyChanged("BStatus");
                        CanEditAccountInfo = true;
                        RaisePropertyChanged("CanEditAccountInfo");
                    }
                }
                else
                {
                    // Any answer other than Yes leaves the account in place.
                    if (MessageDispatcher.Show("Esta operação irá cancelar a sua conta no serviço SAFE. Deseja continuar?",
                            "SAFE", MessageButton.YesNo, MessageImage.Question, MessageResult.No) !=
                        MessageResult.Yes)
                    {
                        return;
                    }

                    _manager.CancelAccount();
                    BStatus = ButtonStatus.Authorize;
                    RaisePropertyChanged("BStatus");
                    // The status is read again after cancelling instead of being assumed.
                    SafeAccountStatus = _manager.ValidateAccount();
                    RaisePropertyChanged("SafeAccountStatus");
                    StatusLabelVisibility = true;
                    RaisePropertyChanged("StatusLabelVisibility");
                    StatusLabelActive = false;
                    RaisePropertyChanged("StatusLabelActive");
                    CanEditAccountInfo = true;
                    RaisePropertyChanged("CanEditAccountInfo");
                }
            }
        }

        /// <summary>
        /// Runs when the client delivers a token. The part before the first await, including the
        /// 15-second pause, runs on the thread that raises the event.
        /// </summary>
        private async void ClientOnTokenReceived(FaToken token)
        {
            #region Validate Authentication
            OauthStepStatus = StepStatus.Success;
            RaisePropertyChanged("OauthStepStatus");
            VerifyCreationStepStatus = StepStatus.Running;
            RaisePropertyChanged("VerifyCreationStepStatus");

            // Blocks that thread for 15 seconds before credentials are requested.
            Thread.Sleep(15000);
            var credentials = await _client.GetAttributeManagerCredentials(token.AccessToken);
            // A null result ends the flow at the second step with an Error mark.
            if (credentials == null)
            {
                MessageDispatcher.Show("Não foi possivel obter a autorização para obter atributos. " +
                                       "Por favor tente novamente.", Constant.ApplicationName, MessageButton.OK,
                    MessageImage.Exclamation);
                VerifyCreationStepStatus = StepStatus.Error;
                RaisePropertyChanged("VerifyCreationStepStatus");
                BStatus = ButtonStatus.Authorize;
                RaisePropertyChanged("BStatus");
                CanEditAccountInfo = true;
                RaisePropertyChanged("CanEditAccountInfo");
                return;
            }
            #endregion

            #region Get attributes
            VerifyCreationStepStatus = StepStatus.Success;
            RaisePropertyChanged("VerifyCreationStepStatus");
            ObtainSafeAccountStepStatus = StepStatus.Running;
            RaisePropertyChanged("ObtainSafeAccountStepStatus");

            var attributes = await _client.GetAttributes(credentials.Token, credentials.AuthenticationContext);
            // Null attributes mark the third step as failed.
            if (attributes == null)
            {
                MessageDispatcher.Show("Alguns atributos pedidos não foram devolvidos pelo servidor. " +
                                       "Por favor tente novamente.", Constant.ApplicationName, MessageButton.OK,
                    MessageImage.Exclamation);
                ObtainSafeAccountStepStatus = StepStatus.Error;
                RaisePropertyChanged("ObtainSafeAccountStepStatus");
                BStatus = ButtonStatus.Authorize;
                RaisePropertyChanged("BStatus");
                CanEditAccountInfo = true;
                RaisePropertyChanged("CanEditAccountInfo");
                return;
            }
            #endregion

            #region Get SAFE Account Information
            // Its ResponseData supplies both the expiration date and the account passed to
            // InitializeAccount.
            var extractResponse = _client.ExtractSafeAccountFromAttributes(attributes);
            if (!extractResponse.Success)
            {
                MessageDispatcher.Show(extractResponse.GetErrorMessage(), Constant.ApplicationName,
                    MessageButton.OK, MessageImage.Exclamation);
                ObtainSafeAccountStepStatus = StepStatus.Error;
                RaisePropertyChanged("ObtainSafeAccountStepStatus");
                BStatus = ButtonStatus.Authorize;
                RaisePropertyChanged("BStatus");
                CanEditAccountInfo = true;
                RaisePropertyChanged("CanEditAccountInfo");
                return;
            }

            SafeAccountExpirationDate = extractResponse.ResponseData.AccountExpirationDate;
            RaisePropertyChanged("SafeAccountExpirationDate");
            #endregion

            #region Initialize SAFE account in system
            ObtainSafeAccountStepStatus = StepStatus.Success;
            RaisePropertyChanged("ObtainSafeAccountStepStatus");
            ObtainCertificatesStepStatus = StepStatus.Running;
            RaisePropertyChanged("ObtainCertificatesStepStatus");
            try
            {
                // The flag is set only around InitializeAccount and SaveAccount and is cleared on
                // both outcomes, so Run and CancelRunning see an initialization only during these
                // calls.
                _safeInitializing = true;
                _manager.InitializeAccount(extractResponse.ResponseData);
                _manager.SaveAccount();
                _safeInitializing = false;
            }
            catch (Exception ex)
            {
                _safeInitializing = false;
                Log.Write(ex);
                MessageDispatcher.Show("Ocorreu um erro a obter certificados da conta SAFE. " +
                                       "Por favor tente novamente!", Constant.ApplicationName, MessageButton.OK,
                    MessageImage.Exclamation);
                ObtainCertificatesStepStatus = StepStatus.Error;
                RaisePropertyChanged("ObtainCertificatesStepStatus");
                BStatus = ButtonStatus.Authorize;
                RaisePropertyChanged("BStatus");
                CanEditAccountInfo = true;
                RaisePropertyChanged("CanEditAccountInfo");
                return;
            }

            // Reaching this point marks the last two steps done and switches the button to Cancel,
            // even before the status check below.
            ObtainCertificatesStepStatus = StepStatus.Success;
            RaisePropertyChanged("ObtainCertificatesStepStatus");
            SuccessStepStatus = StepStatus.Success;
            RaisePropertyChanged("SuccessStepStatus");
            BStatus = ButtonStatus.Cancel;
            RaisePropertyChanged("BStatus");
            CanEditAccountInfo = false;
            RaisePropertyChanged("CanEditAccountInfo");

            SafeAccountStatus = _manager.ValidateAccount();
            RaisePropertyChanged("SafeAccountStatus");

            // If the saved account still does not validate, the success message is skipped and the
            // status label stays visible.
            if (SafeAccountStatus != SafeAccountStatus.Valid)
            {
                return;
            }
            #endregion

            MessageDispatcher.Show("A conta SAFE foi criada com sucesso.\nDocumentos criados para séries de " +
                                   "faturação electrónica passam a ser assinados com base nesta conta.");

            StatusLabelVisibility = false;
            RaisePropertyChanged("StatusLabelVisibility");
        }

        /// <summary>
        /// Called when the client reports an error; the failure is always shown against the first
        /// step.
        /// </summary>
        private void ClientOnErrorReceived(string error)
        {
            MessageDispatcher.Show(error, "Safe",
                MessageButton.OK, MessageImage.Exclamation);
            OauthStepStatus = StepStatus.Error;
            RaisePropertyChanged("OauthStepStatus");
            BStatus = ButtonStatus.Authorize;
            RaisePropertyChanged("BStatus");
            CanEditAccountInfo = true;
            RaisePropertyChanged("CanEditAccountInfo");
        }

        /// <summary>
        /// Does nothing unless the client is running or an account is being initialized. Otherwise
        /// it stops the local server and restores the Authorize state.
        /// </summary>
        public void CancelRunning()
        {
            if (!_client.IsRunning() && !_safeInitializing)
                return;

            _client.StopLocalServer();
            BStatus = ButtonStatus.Authorize;
            RaisePropertyChanged("BStatus");
            CanEditAccountInfo = true;
            RaisePropertyChanged("CanEditAccountInfo");
        }
        #endregion
    }
}
