/*
 * Shows a modal form for editing SIBS payment account settings. On OK it sends them to the payment
 * service, stores them locally and restarts the application. The constructor clones the passed
 * record and keeps its credential fields. BuildDataConfigSibs then lays out entries whose Changed
 * handlers write straight into the _sibs field. Building replaces _sibs with the stored
 * configuration and copies the kept credentials back into it, so those captures must happen before
 * MyBuild. On OK the data is validated, the settings and then optionally the user are updated
 * remotely, and an MB Way payment type is created or toggled to match the checkbox.
 */
using Gtk;
using System.Threading;
using RalnoRa.Business.SIBS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SIBS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class SmartConnectSibsEditUI : CommonFormUI
    {
        public SmartConnectSibsEditUI(Window parentForm, int formWidth, int formHeight,
          string formName, string formTitle, SIBSPayment sibs)
          : base(parentForm, formWidth, formHeight, formName, formTitle)
        {
            // Edits go to a clone rather than to the object passed in.
            _sibs = (SIBSPayment)sibs.Clone();

            // These captures outlive BuildDataConfigSibs replacing _sibs, which copies them back
            // into the freshly loaded configuration.
            clientId = _sibs.ClientId;
            terminalId = _sibs.TerminalId;
            tokenSibs = _sibs.SibsToken;
            entity = _sibs.Entity;
            secret = _sibs.SecretKey;

            // The base OK/Cancel form is set up first, because MyBuild adds its layout to the base
            // Content container.
            Initialize(FormType.OkCancelForm, true);
            MyBuild();

            ShowAll();
            Run();
        }

        private readonly SIBSPaymentManager _sibsmanager = new SIBSPaymentManager();
        private readonly PaymentTypeProvider _paymentTypeProvider = new PaymentTypeProvider();
        /// <summary>
        /// A single instance that is filled in and saved only when no payment type with this
        /// mechanism exists yet.
        /// </summary>
        private readonly PaymentTypeBE _paymentType = new PaymentTypeBE();
        /// <summary>
        /// paymentMechanism is the key used to look up and create the MB Way payment type;
        /// paymentDescript is used only as the description of a newly created one.
        /// </summary>
        private readonly string paymentDescript = "MB Way";
        private readonly string paymentMechanism = "MW";

        private SIBSPayment _sibs;
        private readonly string clientId;
        private readonly string terminalId;
        private readonly string tokenSibs;
        private readonly string entity;
        private readonly string secret;
        /// <summary>
        /// Set from the entered password after a successful settings update, once _sibs.Password
        /// has been cleared; a non-null value triggers the user update on OK.
        /// </summary>
        private string _password;
        /// <summary>
        /// The bare webhook user id as stored, kept before the displayed value gets its URL prefix
        /// and written back before saving.
        /// </summary>
        private string _webhook;
        /// <summary>
        /// Cancelled to close the waiting dialog shown during the remote updates.
        /// </summary>
        private CancellationTokenSource processDialog;

        public bool Processed { get; private set; }

        /// <summary>
        /// Builds the vertical stack of label/entry rows. Every Changed handler assigns to the
        /// _sibs field rather than to a captured object, so after _sibs is replaced midway, all
        /// edits land in the newly loaded configuration. Rows built before the replacement take
        /// their initial text from the clone.
        /// </summary>
        public VBox BuildDataConfigSibs()
        {
            var labelWidth = ViewUtils.scale(90);
            var entryWidth = ViewUtils.scale(250);
            var refreshWidth = ViewUtils.scale(30);
            var refreshHeight = ViewUtils.scaleHeight(40);

            Label labelAccountConfiguration = new Label {Xalign = 0, LabelProp = Language.Translate(45876)};
            SkinUtilsUI.Font.SetLabelFont(labelAccountConfiguration, true, SkinUtilsUI.Font.FontSize.H3);
            SkinUtilsUI.Font.SetLabelFontColor(labelAccountConfiguration, "#000");

            Label labelNameDisable = new Label(Language.Translate(33003)) {WidthRequest = labelWidth, Xalign = 0};
            Entry entryNameDisable = GetNewEntryText(_sibs.Name, -1, 100, editable: true);
            entryNameDisable.WidthRequest = entryWidth;
            // Greyed out, so the name cannot be edited here.
            entryNameDisable.Sensitive = false;
            HBox contentNameDisable = new HBox(false, ViewUtils.scale(5));
            contentNameDisable.PackStart(labelNameDisable, false, false, 0);
            contentNameDisable.PackStart(entryNameDisable, false, false, 0);

            Label labelVat = new Label(Language.Translate(4262) + ":") {WidthRequest = labelWidth, Xalign = 0};
            Entry entryVat = GetNewEntryText(_sibs.Nif, -1, 100, editable: true);
            entryVat.WidthRequest = entryWidth;
            // Insensitive, so the user cannot type a VAT number here; the handler still keeps
            // _sibs in step with the entry text.
            entryVat.Sensitive = false;
            entryVat.Changed += (a, b) => _sibs.Nif = entryVat.Text;
            HBox contentVat = new HBox(false, ViewUtils.scale(5));
            contentVat.PackStart(labelVat, false, false, 0);
            contentVat.PackStart(entryVat, false, false, 0);

            Label labelAccountPassword = new Label(Language.Translate(30287)) {WidthRequest = labelWidth, Xalign = 0};
            Entry entryPassword = GetNewEntryText(_sibs.Password, -1, 100, editable: true);
            entryPassword.WidthRequest = entryWidth - refreshWidth;
            // Masks the password; each click on the eye image next to it toggles the masking.
            entryPassword.Visibility = false;
            entryPassword.Changed += (a, b) => _sibs.Password = entryPassword.Text;

            EventBox refreshButton = new EventBox
            {
                WidthRequest = refreshWidth,
                VisibleWindow = false,
            };
            refreshButton.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));

            refreshButton.ButtonReleaseEvent += (object a, ButtonReleaseEventArgs b) =>
            {
                entryPassword.Visibility = !entryPassword.Visibility;
            };

            HBox contentButton = new HBox(false, ViewUtils.scale(5));
            contentButton.PackStart(entryPassword, true, true, 0);
            contentButton.PackStart(refreshButton, true, true, 0);

            HBox contentAccountPassword = new HBox(false, ViewUtils.scale(5));
            contentAccountPassword.PackStart(labelAccountPassword, false, false, 0);
            contentAccountPassword.PackStart(contentButton, false, false, 0);

            SkinUtilsUI.Font.SetLabelFont(labelAccountConfiguration, true, SkinUtilsUI.Font.FontSize.H3);
            SkinUtilsUI.Font.SetLabelFontColor(labelAccountConfiguration, "#000");

            Label labelClientId = new Label("Id Cliente:") {WidthRequest = labelWidth, Xalign = 0};
            Entry entryClient = GetNewEntryText(_sibs.ClientId, -1, 100, editable: true);
            entryClient.WidthRequest = entryWidth;
            entryClient.Changed += (a, b) => _sibs.ClientId = entryClient.Text;
            HBox contentClientId = new HBox(false, ViewUtils.scale(5));
            contentClientId.PackStart(labelClientId, false, false, 0);
            contentClientId.PackStart(entryClient, false, false, 0);

            Label labelTerminal = new Label("TerminalId:") {WidthRequest = labelWidth, Xalign = 0};
            Entry entrylbTerminal = GetNewEntryText(_sibs.TerminalId, -1, 100, editable: true);
            entrylbTerminal.WidthRequest = entryWidth;
            entrylbTerminal.Changed += (a, b) => _sibs.TerminalId = entrylbTerminal.Text;
            HBox contentTerminalId = new HBox(false, ViewUtils.scale(5));
            contentTerminalId.PackStart(labelTerminal, false, false, 0);
            contentTerminalId.PackStart(entrylbTerminal, false, false, 0);

            Label labelToken = new Label("Token:") {WidthRequest = labelWidth, Xalign = 0};
            Entry entryToken = new Entry
            {
                Text = _sibs.SibsToken,
                WidthRequest = entryWidth
            };
            entryToken.Changed += (a, b) => _sibs.SibsToken = entryToken.Text;
            HBox contentTokenId = new HBox(false, ViewUtils.scale(5));
            contentTokenId.PackStart(labelToken, false, false, 0);
            contentTokenId.PackStart(entryToken, false, false, 0);

            Label labelEntity = new Label("Entidade:") {WidthRequest = labelWidth, Xalign = 0};
            Entry entryEntity = GetNewEntryText(_sibs.Entity, -1, 100, editable: true);
            entryEntity.WidthRequest = entryWidth;
            entryEntity.Changed += (a, b) => _sibs.Entity = entryEntity.Text;
            HBox contentEntity = new HBox(false, ViewUtils.scale(5));
            contentEntity.PackStart(labelEntity, false, false, 0);
            contentEntity.PackStart(entryEntity, false, false, 0);

            // Drops the clone and loads the stored configuration into a fresh object. When loading
            // succeeds, the credentials captured in the constructor overwrite whatever was stored.
            _sibs = new SIBSPayment();

            if (new ConfigProvider().Get(_sibs))
            {
                // Keeps the bare webhook id before it is prefixed below, so UpdateConfigSibs can
                // restore it before saving.
                _webhook = _sibs.WebhookUserId;
                _sibs.ClientId = clientId;
                _sibs.SibsToken = tokenSibs;
                _sibs.TerminalId = terminalId;
                _sibs.Entity = entity;
                _sibs.SecretKey = secret;
                // The entry shows the full webhook address; for example, a stored id "42" is shown
                // as the fixed base address followed by "42".
                _sibs.WebhookUserId = "https://payments-webhook.example/api/webhook/" + _sibs.WebhookUserId;
            }

            var copyUserId = new XDctrButtonWT(ButtonType.Copy);

            var labelWebhookUserId = new Label("WebhookId:") { WidthRequest = labelWidth, Xalign = 0 };
            // Built after the replacement, so it shows the prefixed webhook id of the loaded
            // configuration.
            var entryWebhookUserId = GetNewEntryText(_sibs.WebhookUserId, -1, 100, editable: true);
            entryWebhookUserId.WidthRequest = 200;
            entryWebhookUserId.HeightRequest = 40;
            entryWebhookUserId.Sensitive = false;
            entryWebhookUserId.Changed += (a, b) => _sibs.WebhookUserId = entryWebhookUserId.Text;

            // Reuses the variable for a second click target, which copies the webhook address to
            // the clipboard.
            refreshButton = new EventBox
            {
                WidthRequest = refreshWidth,
                VisibleWindow = false,
            };
            refreshButton.Add(copyUserId);

            refreshButton.ButtonReleaseEvent += (object a, ButtonReleaseEventArgs b) =>
            {
                Function.ClipboardSetText(entryWebhookUserId.Text);
            };

            var contentWebhookId = new HBox(false, ViewUtils.scale(5));
            var labelSecret = new Label("Webhook SecretId:")
            { WidthRequest = labelWidth, Xalign = 0 };
            var entrySecret = GetNewEntryText(_sibs.SecretKey, -1, 100, editable: true);
            entrySecret.WidthRequest = entryWidth;
            entrySecret.Changed += (a, b) => _sibs.SecretKey = entrySecret.Text;
            var contentSecretId = new HBox(false, ViewUtils.scale(5));
            contentSecretId.PackStart(labelSecret, false, false, 0);
            contentSecretId.PackStart(entrySecret, false, false, 0);

            contentWebhookId.PackStart(labelWebhookUserId, false, false, 0);
            contentWebhookId.PackStart(entryWebhookUserId, false, false, 0);
            contentWebhookId.PackStart(refreshButton, true, true, 0);

            Label labelMbway = new Label("Mbway:") { WidthRequest = labelWidth, Xalign = 0 };
            CheckButton checkMbay = new CheckButton(Language.Translate(46018));
            checkMbay.Toggled += (a, b) => _sibs.IsMBWayActive = checkMbay.Active;
            HBox contentMbway = new HBox(false, ViewUtils.scale(5));
            contentMbway.PackStart(labelMbway, false, false, 0);
            contentMbway.PackStart(checkMbay, false, false, 0);

            VBox lft = new VBox(false, ViewUtils.scale(15));
            lft.PackStart(labelAccountConfiguration, false, false, (uint)ViewUtils.scale(5));
            lft.PackStart(contentNameDisable, false, false, 0);
            lft.PackStart(contentVat, false, false, 0);
            lft.PackStart(contentAccountPassword, false, false, 0);
            lft.PackStart(contentClientId, false, false, 0);
            lft.PackStart(contentTerminalId, false, false, 0);
            lft.PackStart(contentTokenId, false, false, 0);
            lft.PackStart(contentEntity, false, false, 0);
            lft.PackStart(contentWebhookId, false, false, 0);
            lft.PackStart(contentSecretId, false, false, 0);

            // The MB Way row is packed only when the loaded configuration has MB Way inactive.
            // Once MB Way is active, the row is left out and the checkbox is only set to true.
            if (_sibs == null)
            {
                checkMbay.Active = false;
            }
            else if (_sibs.IsMBWayActive)
            {
                checkMbay.Active = true;
            }
            else
            {
                lft.PackStart(contentMbway, false, false, 0);
                checkMbay.Active = false;
            }

            return lft;
        }

        /// <summary>
        /// A validation failure shows the error and leaves the form open. On success, a waiting
        /// dialog is shown while the settings are updated remotely, then the user when a password
        /// was entered. Finally the application restarts and the form is destroyed. A failed
        /// settings update only closes the waiting dialog and the form stays open.
        /// </summary>
        public override async void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            string error;
            if (ValidateDataConfigSibs(out error))
            {
                processDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(30511), true);

                if (await UpdateConfigSibs())
                {
                    processDialog.Cancel();

                    // _password is non-null only when _sibs held a password at the moment the
                    // settings update succeeded.
                    if (_password != null)
                    {
                        await UpdateUser();
                    }

                    processDialog.Cancel();
                    MessageDispatcher.Show(Language.Translate(46078) + Language.Translate(46084), Language.Translate(32275));
                    Shutdown.RestartXD();
                    Destroy();
                }
                else
                {
                    processDialog.Cancel();
                }
            }
            else
            {
                MessageDispatcher.Show(error, Language.Translate(32275), icon: MessageImage.Error);
            }
        }

        private void MyBuild()
        {
            // The config box is built first so that the status label can be appended to its end.
            VBox newDataSIBSConfig = BuildDataConfigSibs();

            BuildAccountFunctions(newDataSIBSConfig);

            HBox content = new HBox();
            // Expanding spacers on both sides centre the fixed-width config column horizontally.
            content.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
            content.PackStart(newDataSIBSConfig, false, false, 0);
            content.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));

            var m = new VBox();
            m.PackStart(content, true, true, 0);
            Content.Add(m);
        }

        /// <summary>
        /// Appends an empty bold heading label below the config rows; nothing in this class sets
        /// its text.
        /// </summary>
        private void BuildAccountFunctions(VBox content)
        {
            Label statusAccountLabel = new Label { Xalign = 0 };
            content.PackStart(statusAccountLabel, false, false, (uint)ViewUtils.scale(5));
            SkinUtilsUI.Font.SetLabelFont(statusAccountLabel, true, SkinUtilsUI.Font.FontSize.H3);
            SkinUtilsUI.Font.SetLabelFontColor(statusAccountLabel, "#000");
        }

        /// <summary>
        /// Checks run in order and each failure overwrites error, so the message shown comes from
        /// the last failing check. For example, a short password together with a missing ClientId
        /// reports only the ClientId message. Among the credential fields, only the first empty one
        /// in the order ClientId, TerminalId, Token, Entity, SecretKey is reported. Returns true
        /// only when no check set an error.
        /// </summary>
        private bool ValidateDataConfigSibs(out string error)
        {
            error = null;

            if (string.IsNullOrEmpty(_sibs.Name))
            {
                error = Language.Translate(42707);
            }

            // A null password skips the length rule; "" or "abc" (length 0 or 3) fails it.
            if (_sibs.Password != null && _sibs.Password.Length < 8)
            {
                error = Language.Translate(43039, new[] { "8" });
            }

            if (string.IsNullOrEmpty(_sibs.ClientId))
            {
                error = "ClientId " + Language.Translate(43044);
            }
            else if (string.IsNullOrEmpty(_sibs.TerminalId))
            {
                error = "TerminalId " + Language.Translate(43044);
            }
            else if (string.IsNullOrEmpty(_sibs.SibsToken))
            {
                error = "Token " + Language.Translate(43044);
            }
            else if (string.IsNullOrEmpty(_sibs.Entity))
            {
                error = "Entity " + Language.Translate(43044);
            }
            else if (string.IsNullOrEmpty(_sibs.SecretKey))
            {
                error = "SecretKey " + Language.Translate(43044);
            }

            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Sends the credentials to the payment service and, on success, strips them from _sibs and
        /// saves the rest locally. Every failure path shows a message and returns false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateConfigSibs()
        {
            Response<SIBSSettings> response;

            System.Guid parsedClientId;
            // ClientId must be GUID text; for example "abc" fails here before any remote call is
            // made.
            if (!System.Guid.TryParse(_sibs.ClientId, out parsedClientId))
            {
                MessageDispatcher.Show("Invalid ClientId", Language.Translate(32275), icon: MessageImage.Error);
                return false;
            }

            SIBSSettings _settings = new SIBSSettings
            {
                Token = _sibs.SibsToken,
                ClientId = parsedClientId,
                TerminalId = _sibs.TerminalId,
                Entity = _sibs.Entity,
                SecretKey = _sibs.SecretKey,
            };

            // The decrypted row key identifies the account for the remote call.
            response = await _sibsmanager.UpdateSettingsAsync(SimpleCrypt.Decrypt(_sibs.RowKey, SolroMex.Number), _settings);

            // A null response or a zero status code is treated as no answer from the service.
            if (response == null || response.StatusCode.Equals(0))
            {
                MessageDispatcher.Show(Language.Translate(42172), Language.Translate(32275), icon: MessageImage.Error);
                return false;
            }
            else if (response.Success)
            {
                // Restores the bare webhook id and moves the password into _password before the
                // credentials are cleared. The local save then holds none of them, while
                // UpdateUser can still send the password.
                _sibs.WebhookUserId = _webhook;
                _password = _sibs.Password;
                _sibs.Password = null;
                _sibs.MainPassword = null;
                _sibs.MainName = null;
                _sibs.Entity = null;
                _sibs.ClientId = null;
                _sibs.TerminalId = null;
                _sibs.SibsToken = null;
                _sibs.SecretKey = null;

                // Runs before the save and reads IsMBWayActive, which is not cleared from _sibs.
                CreateMethodPayment();

                new ConfigProvider().Save(_sibs);

                return true;
            }
            else
            {
                // Only the first report entry is shown.
                MessageDispatcher.Show(response.Report[0].ToString(), Language.Translate(32275), icon: MessageImage.Error);
            }

            return false;
        }

        /// <summary>
        /// Sends the name, the VAT number and the password kept in _password, using the same
        /// decrypted row key. On failure it shows the first report entry and returns false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateUser()
        {
            UserRequest userRequest = new UserRequest
            {
                UserName = _sibs.Name,
                Vat = _sibs.Nif,
                Password = _password,
            };
            var response = await _sibsmanager.UpdateUserAsync(SimpleCrypt.Decrypt(_sibs.RowKey, SolroMex.Number), userRequest);

            if (response.Success)
            {
                return true;
            }
            else
            {
                MessageDispatcher.Show(response.Report[0].ToString(), Language.Translate(32275), icon: MessageImage.Error);
            }

            return false;
        }

        private bool VerifyStatusPaymentType()
        {
            if (_paymentTypeProvider.GetByPaymentMechanism(paymentMechanism) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the checkbox to the payment type's Inactive flag, so active MB Way gives Inactive
        /// false. It saves only when the flag actually differs.
        /// </summary>
        private void UpdateMethodPayment()
        {
            var paymentExists = _paymentTypeProvider.GetByPaymentMechanism(paymentMechanism);

            if (paymentExists == null)
            {
                return;
            }

            var inactive = _sibs.IsMBWayActive ? false : true;

            if (paymentExists.Inactive != inactive)
            {
                paymentExists.Inactive = inactive;
                _paymentTypeProvider.Save(paymentExists, false);
            }
        }

        /// <summary>
        /// Updates the existing payment type when one with mechanism "MW" exists. Otherwise it
        /// creates one as active, using the suggested next id both as its id and as its sort order.
        /// </summary>
        private void CreateMethodPayment()
        {
            if (VerifyStatusPaymentType())
            {
                UpdateMethodPayment();
            }
            else
            {
                var nextId = _paymentTypeProvider.GetNextSugestedId();

                _paymentType.Id = nextId;
                _paymentType.Description = paymentDescript;
                _paymentType.RequiresExchange = false;
                _paymentType.SendToCheckingAccount = false;
                _paymentType.Inactive = false;
                _paymentType.VisibleDelivery = true;
                _paymentType.Group = 2;
                _paymentType.CurrencyId = 1;
                _paymentType.SortOrder = nextId;
                _paymentType.PaymentMechanism = paymentMechanism;

                // true is passed for this newly built record, while UpdateMethodPayment passes
                // false for an existing one.
                _paymentTypeProvider.Save(_paymentType, true);
            }
        }
    }
}
