/*
 * Builds and runs a GTK settings form for the PediZap integration of one terminal. The constructor
 * lays out the widgets in Build, then LoadConfig copies the stored PediZapConfig into them. The OK
 * button goes through ValidateCredentials, which may test the connection on a background task and
 * marshal the outcome back with Application.Invoke. SaveConfig then writes the widget values into
 * the same _config and persists it. _connectionTestResult is shared state: any edit to protocol,
 * domain or key empties it, and an empty holder forces a fresh test. Payment matches are edited in
 * a grid bound to _config.PaymentsMatch, and a separate button filters the global item list on a
 * thread and hands it to the PediZap manager for upload.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using System.Collections.Generic;

using Gtk;
using Gdk;
using RalnoRa;
using RalnoRa.Utils;
using RalnoRa.GC.Widgets;
using XRest.UI_Forms;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.PediZap;
using static RalnoRa.Entities.Brazil.PediZap.PediZapPaymentMatchTranslation;

using MessageDispatcher = RalnoRa.Framework.MessageDispatcher;
using MessageButton = RalnoRa.Framework.MessageButton;
using MessageImage = RalnoRa.Framework.MessageImage;
using Window = Gtk.Window;
using Image = Gtk.Image;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace XRest
{
    /// <summary>
    /// Form that edits one PediZapConfig per opening, keyed by the terminal number passed in. Only
    /// SaveConfig calls ConfigProvider.Save, so leaving through Cancel changes nothing in storage,
    /// even after in-memory edits to payments or sound.
    /// </summary>
    internal class PediZapConfigUI : CommonFormUI
    {
        /// <summary>
        /// Terminal being configured; it is stored as the config's SecondaryId in text form, so
        /// terminal 4 becomes "4".
        /// </summary>
        readonly int _terminal;
        /// <summary>
        /// Busy overlay attached to MainFixed, started before the product upload thread and stopped
        /// inside it.
        /// </summary>
        readonly WaitingWT _waiting;

        /// <summary>
        /// Working copy read by LoadConfig; AddPayment and the sound selector change it directly,
        /// and SaveConfig overwrites the rest from the widgets before persisting.
        /// </summary>
        PediZapConfig _config;
        Label _lbStatus;
        CheckButton _cxActivate;
        CheckButton _cxAutoAccept;
        CheckButton _cxPrintScontaInAutoAccept;
        CheckButton _cxRequireConfirmationForQrCodeOrders;
        ComboBoxXD _cbProtocol;
        EntryXD _txtDomain;
        EntryXD _txtAuthorization;
        CheckButton _cbBeepOnNewOrder;
        ComboBoxXD _cbPriceLine;
        /// <summary>
        /// Grid whose source is _config.PaymentsMatch; AddPayment rebinds it after each insertion.
        /// </summary>
        XDctrGridView<PediZapPaymentMatch> _paymentsMatchGrid;

        /// <summary>
        /// Running PediZap manager taken from the registered UI extenders, or null when no
        /// "PediZap" extender is registered; the null case makes SaveConfig ask for an application
        /// restart instead of restarting the manager.
        /// </summary>
        readonly PediZapManager _manager = DeliveryExtenderManager.UIExtenders.ContainsKey("PediZap") ? (PediZapManager)DeliveryExtenderManager.UIExtenders["PediZap"].Extender : null;

        /// <summary>
        /// Code-to-caption tables from PediZapPaymentMatchTranslation, used only by the grid
        /// formatters below to turn stored codes into readable text.
        /// </summary>
        readonly IReadOnlyDictionary<string, string> _paymentTypes = Types;
        readonly IReadOnlyDictionary<string, string> _paymentMethods = Methods;

        /// <summary>
        /// Connection test button; clicking it runs ValidateCredentials(false), which tests without
        /// saving.
        /// </summary>
        readonly XDctrButtonWT _connectionTest = new XDctrButtonWT(ButtonType.Accept, "Testar")
        {
            WidthRequest = ViewUtils.scale(180),
            HeightRequest = ViewUtils.scaleHeight(25),
            Image = new Pixbuf(Constant.PathStyleImageIcon + "transfers.png", 22, 22)
        };
        /// <summary>
        /// Holds at most one child: the spinner while a test runs, then the ok or cross image. An
        /// empty holder means no test has been done since the credentials last changed.
        /// </summary>
        readonly Bin _connectionTestResult = new BinContainer(){ WidthRequest = ViewUtils.scaleHeight(25), HeightRequest = ViewUtils.scaleHeight(25) };
        /// <summary>
        /// The same image instances are removed and re-added on every test, so they are never
        /// recreated.
        /// </summary>
        readonly Image _imgOk = new Image(new Pixbuf(Constant.PathImageControls + "button_ok.png", ViewUtils.scaleHeight(25), ViewUtils.scaleHeight(25)));
        readonly Image _imgNotOk = new Image(new Pixbuf(Constant.PathImageControls + "cross.png", ViewUtils.scaleHeight(25), ViewUtils.scaleHeight(25)));
        readonly EventBox _imgSpinner = new EventBox() { Child = new Image(new PixbufAnimation(Constant.PathImageCommonControls + "spinnerMini.gif")) { WidthRequest = ViewUtils.scaleHeight(25), HeightRequest = ViewUtils.scaleHeight(25) }, Sensitive = false };

        /// <summary>
        /// Starts disabled and is enabled only when the manager reports IsAuthenticated, in
        /// LoadConfig and after a save.
        /// </summary>
        readonly XDctrButtonWT _btUploadItems = new XDctrButtonWT(ButtonType.Up)
        {
            Text = "Atualizar Produtos",
            Sensitive = false,
            Image = new Pixbuf(Constant.PathImageTables + "arrow_up.png", 32, 32)
        };

        /// <summary>
        /// Build must run before LoadConfig because LoadConfig writes into the widgets it creates.
        /// _terminal must be set before LoadConfig because it selects which stored config is read.
        /// </summary>
        public PediZapConfigUI(Window parentForm, int terminal) : base(parentForm, 800, 700, "PediZapConfigUI", "PediZap")
        {
            Initialize(FormType.OkCancelForm, true);

            Build();

            _terminal = terminal;
            _waiting = new WaitingWT(MainFixed);

            LoadConfig();

            ShowAll();
        }

        #region Buttons Events

        /// <summary>
        /// An active integration is saved only after a credential check (which may run a live
        /// test); turning it off saves at once without contacting the server.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            if (_cxActivate.Active)
            {
                ValidateCredentials(true);
            }
            else
            {
                SaveConfig();
            }
        }

        #endregion

        #region Functions

        void Build()
        {
            int lbWidth = ViewUtils.scale(130);

            _cxActivate = GetNewCheckBox("Ativar", -1, true);

            _lbStatus = GetNewLabel("Estado: Desativo", ViewUtils.scale(100), 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);

            HBox row0 = new HBox();
            row0.PackStart(_cxActivate, false, false, 1);
            row0.PackEnd(_lbStatus, false, false, 0);
            Content.PackStart(row0, false, false, 1);

            Label lbProtocol = GetNewLabel("Protocolo:", lbWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cbProtocol = GetNewComboXD(ViewUtils.scale(70), new string[] { "http", "https" });
            _cbProtocol.Active = 0;
            // Any change to protocol, domain or key clears the last test result, so an earlier
            // success cannot authorize saving different credentials.
            _cbProtocol.Changed += CleanConnectionTestResult;

            HBox rowProtocol = new HBox();
            rowProtocol.PackStart(lbProtocol, false, false, 5);
            rowProtocol.PackStart(_cbProtocol, false, false, 5);

            Label lbDomain = GetNewLabel("Domínio:", lbWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtDomain = GetNewEntryText("", 320, maxLength: 100, true);
            _txtDomain.Changed += CleanConnectionTestResult;

            HBox rowDomain = new HBox();
            rowDomain.PackStart(lbDomain, false, false, 5);
            rowDomain.PackStart(_txtDomain, false, false, 5);

            Label lbAuthorization = GetNewLabel("Chave de autorização:", lbWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtAuthorization = GetNewEntryText("", 320, maxLength: 100, true);
            _txtAuthorization.Changed += CleanConnectionTestResult;

            HBox rowAuthorization = new HBox();
            rowAuthorization.PackStart(lbAuthorization, false, false, 5);
            rowAuthorization.PackStart(_txtAuthorization, false, false, 5);

            // The test button passes false, so a successful test only shows the ok image and never
            // saves.
            _connectionTest.Clicked += (button) => ValidateCredentials(false);

            HBox rowButton = new HBox();
            rowButton.PackStart(new Dummie() { WidthRequest = lbWidth }, false, false, 5);
            rowButton.PackStart(_connectionTest, false, false, 5);
            rowButton.PackStart(_connectionTestResult, false, false, 10);
            rowButton.PackEnd(new Dummie(), true, true, 0);

            VBox vbCredentials = new VBox { BorderWidth = 5 };
            vbCredentials.PackStart(rowProtocol, false, false, 5);
            vbCredentials.PackStart(rowDomain, false, false, 5);
            vbCredentials.PackStart(rowAuthorization, false, false, 5);
            vbCredentials.PackStart(rowButton, false, false, 5);

            Frame frameCredentials = GetNewFrame(" Credenciais ", SkinUtilsUI.Font.FontSize.Paragraph1);
            frameCredentials.Add(vbCredentials);
            Content.PackStart(frameCredentials, false, false, 1);

            Label lbPriceList = GetNewLabel(Language.Translate(30467), lbWidth, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cbPriceLine = GetNewComboXD(-1, new string[] { "1", "2", "3", "4", "5" });
            _cbPriceLine.Active = 0;

            HBox row1 = new HBox();
            row1.PackStart(lbPriceList, false, false, 5);
            row1.PackStart(_cbPriceLine, false, false, 5);

            _cbBeepOnNewOrder = GetNewCheckBox("Aviso sonoro ao receber novos pedidos.", 280, true);
            XDctrButtonWT customizeSound = new XDctrButtonWT(ButtonType.Edit, "Personalizar som")
            {
                WidthRequest = ViewUtils.scale(180),
                HeightRequest = ViewUtils.scaleHeight(25),
                Image = new Pixbuf(Constant.PathImageControls + "edit.png", 22, 22),
                Sensitive = false
            };
            customizeSound.Clicked += CustomizeSoundClicked;
            // The sound customization button is usable only while the beep option is checked.
            _cbBeepOnNewOrder.Toggled += (a, b) => customizeSound.Sensitive = _cbBeepOnNewOrder.Active;

            HBox rowSound = new HBox();
            rowSound.PackStart(_cbBeepOnNewOrder, false, false, 5);
            rowSound.PackStart(customizeSound, false, false, 5);

            HBox rowAut = new HBox();
            _cxAutoAccept = GetNewCheckBox("Aceitar pedidos automaticamente", 280, true);
            _cxPrintScontaInAutoAccept = GetNewCheckBox("Imprimir Pré-Conta quando aceitar um pedido automaticamente", -1, true);
            _cxPrintScontaInAutoAccept.Sensitive = false;
            // Each toggle of auto-accept also clears the pre-bill printing option. That option can
            // therefore only be on after auto-accept has been switched on and it has been checked
            // again.
            _cxAutoAccept.Toggled += (a, b) =>
            {
                _cxPrintScontaInAutoAccept.Sensitive = _cxAutoAccept.Active;
                _cxPrintScontaInAutoAccept.Active = false;
            };
            rowAut.PackStart(_cxAutoAccept, false, false, 5);
            rowAut.PackStart(_cxPrintScontaInAutoAccept, true, true, 5);

            HBox rowRQrc = new HBox();
            _cxRequireConfirmationForQrCodeOrders = GetNewCheckBox("Pedir confirmação para pedidos QrCode", 280, true);
            rowRQrc.PackStart(_cxRequireConfirmationForQrCodeOrders, true, true, 5);

            VBox vbOthers = new VBox { BorderWidth = 5 };
            vbOthers.PackStart(row1, false, false, 5);
            vbOthers.PackStart(rowSound, false, false, 5);
            vbOthers.PackStart(rowAut, false, false, 5);
            vbOthers.PackStart(rowRQrc, false, false, 5);

            Frame frameOthers = GetNewFrame(" Opções ", SkinUtilsUI.Font.FontSize.Paragraph1);
            frameOthers.Add(vbOthers);
            Content.PackStart(frameOthers, false, false, 1);

            Label lbPayments = GetNewLabel("\"Match\" de pagamentos permitidos:", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lbPayments.WidthRequest = ViewUtils.scale(230);
            XDctrButtonWT btNewPayment = new XDctrButtonWT(ButtonType.Add, "Adicionar pagamento")
            {
                WidthRequest = ViewUtils.scale(195),
                HeightRequest = ViewUtils.scaleHeight(25),
                Image = new Pixbuf(Constant.PathImageControls + "white_add.png", 22, 22)
            };
            btNewPayment.Clicked += AddPayment;
            XDctrButtonWT btRemovePayment = new XDctrButtonWT(ButtonType.Remove, "Remover selecionado")
            {
                WidthRequest = ViewUtils.scale(195),
                HeightRequest = ViewUtils.scaleHeight(25),
                Image = new Pixbuf(Constant.PathImageControls + "white_remove.png", 22, 22)
            };
            btRemovePayment.Clicked += RemovePayment;

            HBox rowPayments = new HBox();
            rowPayments.PackStart(lbPayments, false, false, 0);
            rowPayments.PackStart(btNewPayment, false, false, 5);
            rowPayments.PackStart(btRemovePayment, false, false, 0);

            Content.PackStart(rowPayments, false, false, 1);

            // The first three columns only display codes through the formatters. PaymentId is the
            // editable one, with choices built from the global payment list as "Id-Description",
            // so id 3 described as "Card" shows "3-Card".
            List<XDctrGridViewColumn.Settings> columns = new List<XDctrGridViewColumn.Settings>()
            {
                new XDctrGridViewColumn.Settings(nameof(PediZapPaymentMatch.PaymentType),typeof(string),true,false){ Caption = "Onde", Formatter = PaymentTypeDisplayFormat },
                new XDctrGridViewColumn.Settings(nameof(PediZapPaymentMatch.PaymentMethod),typeof(string),true,false){ Caption = "Forma", Formatter = PaymentMethodDisplayFormat },
                new XDctrGridViewColumn.Settings(nameof(PediZapPaymentMatch.PaymentBrand),typeof(string),true,false){ Caption = "Bandeira", Formatter = PaymentBrandDisplayFormat },
                new XDctrGridViewColumn.Settings(nameof(PediZapPaymentMatch.PaymentId),typeof(int),true,false){ Caption = "Pagamento", Values= GlobalVars.GlobalListPaymentType.ToDictionary(x => x.Id as object, y => y.Id.ToString() + "-" + y.Description), CanEdit=true }
            };
            _paymentsMatchGrid = new XDctrGridView<PediZapPaymentMatch>(null, null, columns, false, false);
            Content.PackStart(_paymentsMatchGrid, true, true, 1);

            // The upload button goes in the form's bottom button row, after a spacer.
            _btUploadItems.Clicked += BtUploadItems_Clicked;
            ContentButtons.PackStart(new Dummie(), false, false, 5);
            ContentButtons.PackStart(_btUploadItems, false, false, 5);

            FormButtonOK.Text = "Gravar";
        }

        /// <summary>
        /// Fills the widgets from storage. If reading throws, the error is logged and the freshly
        /// constructed config's values are shown instead.
        /// </summary>
        void LoadConfig()
        {
            // Read for the terminal being edited, the one SaveConfig writes under.
            _config = new PediZapConfig { SecondaryId = _terminal.ToString() };
            try
            {
                // Reads through the network sync context when one exists, otherwise through the
                // current database.
                new ConfigProvider(DbContexts.NetworkSync ?? Db.CurrentDatabase).Get(_config);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            // The status label shows the stored Active flag, not the checkbox, so in test mode it
            // can read inactive while the checkbox is forced on.
            _lbStatus.Text = _config.Active ? "Estado: Ativo" : "Estado: Desativo";
            // Only the exact text "https" selects index 1; anything else, including null, selects
            // http.
            _cbProtocol.Active = _config.Protocol == "https" ? 1 : 0;
            // In PediZap test mode the form shows placeholder credentials. SaveConfig skips the
            // credential fields in that mode, so these placeholders are never written back.
            if (GlobalVars.SpecialSettings.PediZapTest)
            {
                _cxActivate.Active = true;
                _txtDomain.Text = "www.test.mode";
                _txtAuthorization.Text = "********************";
            }
            else
            {
                _cxActivate.Active = _config.Active;
                _txtDomain.Text = _config.Domain;
                _txtAuthorization.Text = _config.Authorization;
            }
            _cbBeepOnNewOrder.Active = _config.BeepOnNewOrder;
            // Auto-accept is set before the printing option because its Toggled handler clears
            // printing; the reverse order could wipe the loaded value.
            _cxAutoAccept.Active = _config.AutoAccept;
            _cxPrintScontaInAutoAccept.Active = _config.PrintScontaInAutoAccept;
            _cxRequireConfirmationForQrCodeOrders.Active = _config.RequireConfirmationForQrCodeOrders;
            _cbPriceLine.Active = _config.PriceLine - 1;
            _paymentsMatchGrid.SetSource(_config.PaymentsMatch);

            // Without a registered manager the upload button stays disabled.
            if (_manager != null)
            {
                _btUploadItems.Sensitive = _manager.IsAuthenticated;
            }
        }

        /// <summary>
        /// Gate for product upload: the fields must be filled and, outside test mode, must equal
        /// the credentials already held in _config. This means the upload uses the saved
        /// credentials rather than unsaved edits.
        /// </summary>
        bool ValidateConfig()
        {
            if (!ValidateCredentialsFields())
            {
                return false;
            }

            if (!GlobalVars.SpecialSettings.PediZapTest)
            {
                if (_config.Protocol != _cbProtocol.ActiveText || _config.Domain != _txtDomain.Text || _config.Authorization != _txtAuthorization.Text)
                {
                    MessageDG.ShowExclamation(this, "PediZap", "Necessário gravar as credenciais antes de atualizar produtos.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With no previous result, it runs a live test and saves afterwards if asked. With a
        /// result still shown, which means nothing changed since that test, it reuses it: only the
        /// ok image allows saving.
        /// </summary>
        void ValidateCredentials(bool save)
        {
            if (!ValidateCredentialsFields())
            {
                return;
            }
            // Inputs and form buttons are disabled for the whole test so the fields cannot change
            // under it and the form cannot be closed while the task is pending.
            if ((_connectionTestResult.Child == null))
            {
                _cbProtocol.Sensitive = false;
                _txtDomain.Sensitive = false;
                _txtAuthorization.Sensitive = false;
                _connectionTest.Sensitive = false;
                FormButtonOK.Sensitive = false;
                FormButtonExit.Sensitive = false;

                if (_connectionTestResult.Child != null)
                {
                    _connectionTestResult.Remove(_connectionTestResult.Child);
                }
                _connectionTestResult.Add(_imgSpinner);
                _connectionTestResult.ShowAll();

                // TestConnection runs off the GTK thread so the form keeps painting the spinner
                // while the server is contacted.
                Task task = new Task(() =>
                {
                    bool result = PediZapManager.TestConnection(_cbProtocol.ActiveText, _txtDomain.Text, _txtAuthorization.Text);
                    // Widget updates are sent back to the GTK main loop through
                    // Application.Invoke, which restores the controls and shows the outcome.
                    Application.Invoke((a, b) =>
                    {
                        if (_connectionTestResult.Child != null)
                        {
                            _connectionTestResult.Remove(_connectionTestResult.Child);
                        }
                        if (result)
                        {
                            _connectionTestResult.Add(_imgOk);
                        }
                        else
                        {
                            _connectionTestResult.Add(_imgNotOk);
                        }
                        _connectionTestResult.ShowAll();

                        _cbProtocol.Sensitive = true;
                        _txtDomain.Sensitive = true;
                        _txtAuthorization.Sensitive = true;
                        _connectionTest.Sensitive = true;
                        FormButtonOK.Sensitive = true;
                        FormButtonExit.Sensitive = true;

                        // When called from OK, a passing test saves at once and a failing one
                        // shows the authentication error; the test button's call stops after
                        // showing the image.
                        if (save)
                        {
                            if (result)
                            {
                                SaveConfig();
                            }
                            else
                            {
                                MessageDG.ShowExclamation(this, "PediZap", "Falha de autenticação com o pedizap.\nVerifique as credenciais.");
                            }
                        }
                    });
                });
                task.Start();
                return;
            }
            // Reached only when a result image is present, so the spinner case cannot get here
            // while the controls are disabled.
            if (save)
            {
                if (_connectionTestResult.Child == _imgOk)
                {
                    SaveConfig();
                }
                else
                {
                    MessageDG.ShowExclamation(this, "PediZap", "Falha de autenticação com o pedizap.\nVerifique as credenciais.");
                }
            }
        }

        /// <summary>
        /// Both checks treat whitespace-only text as missing, and the domain message is shown
        /// before the key message.
        /// </summary>
        bool ValidateCredentialsFields()
        {
            if (String.IsNullOrWhiteSpace(_txtDomain.Text))
            {
                MessageDG.ShowExclamation(this, "PediZap", "Necessário definir o \"Dominio\".");
                return false;
            }
            if (String.IsNullOrWhiteSpace(_txtAuthorization.Text))
            {
                MessageDG.ShowExclamation(this, "PediZap", "Necessário definir a \"Chave de autorização\".");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the widgets into _config, persists it, restarts the integration and closes the
        /// form. Cancelling the confirmation, a failed save or an exception all leave the form
        /// open.
        /// </summary>
        void SaveConfig()
        {
            try
            {
                // Asks for confirmation only when auto-accept is being newly switched on compared
                // with the loaded config; answering No aborts the whole save, not just that
                // option.
                if (_cxAutoAccept.Active && _cxAutoAccept.Active != _config.AutoAccept && MessageDG.ShowQuestionYesNo(this, Language.Translate(63),
                    Language.Translate(45857) + "\n\n" +
                    Language.Translate(45858) + "\n" +
                    "    " + Language.Translate(45860) + "\n" +
                    "    " + Language.Translate(45861)) == MessageDG.MessageResponse.No)
                {
                    return;
                }

                // SecondaryId is set again so the record is saved under this form's terminal,
                // whatever the provider loaded.
                _config.SecondaryId = _terminal.ToString();
                _config.Active = _cxActivate.Active;

                if (!GlobalVars.SpecialSettings.PediZapTest)
                {
                    _config.Protocol = _cbProtocol.ActiveText;
                    _config.Domain = _txtDomain.Text;
                    _config.Authorization = _txtAuthorization.Text;
                }

                _config.BeepOnNewOrder = _cbBeepOnNewOrder.Active;
                _config.AutoAccept = _cxAutoAccept.Active;
                _config.PrintScontaInAutoAccept = _cxPrintScontaInAutoAccept.Active;
                _config.RequireConfirmationForQrCodeOrders = _cxRequireConfirmationForQrCodeOrders.Active;

                // The global config is pointed at this edited object before the price line is set
                // and before the save result is known.
                GlobalVars.GlobalPediZapConfig = _config;
               
                // The combo holds only "1" to "5", so the conversion yields 1 to 5.
                _config.PriceLine = Convert.ToInt32(_cbPriceLine.ActiveText);

                ConfigProvider cp = new ConfigProvider();

                // A false return shows an error and keeps the form open, so the user can retry
                // without losing the edits.
                if (!cp.Save(_config))
                {
                    MessageDG.ShowError(this, "PediZap", "Erro ao gravar configuração.");
                    return;
                }

                // A registered manager is restarted in place and the upload button follows its new
                // authentication state; without one, the user is offered an application restart.
                if (_manager != null)
                {
                    _manager.RestartManager();
                    _btUploadItems.Sensitive = _manager.IsAuthenticated;
                }
                else
                {
                    Restart();
                }
                Destroy();
            }
            catch (Exception e)
            {
                // Any exception is logged and its message shown; the form stays open.
                Log.Write(e);
                MessageDG.ShowError(this, "PediZap", e.Message);
            }
        }

        /// <summary>
        /// The wording follows the checkbox: active says "iniciar", inactive says "terminar". Only
        /// a Yes answer restarts the application.
        /// </summary>
        void Restart()
        {
            string state = "iniciar";
            if (!_cxActivate.Active)
            {
                state = "terminar";
            }
            MessageDG.MessageResponse responseRestart = MessageDG.ShowQuestionYesNo(this, "PediZap", "Para " + state + " o serviço PediZap é necessário reniciar a aplicação.\nPretende reiniciar?");
            if (responseRestart == MessageDG.MessageResponse.Yes)
            {
                Shutdown.RestartXD();
            }
        }

        /// <summary>
        /// Collects the items eligible for PediZap on a worker thread and passes them to the
        /// manager's UploadMenu after the user confirms the destructive sync.
        /// </summary>
        void BtUploadItems_Clicked(XDctrButtonWT button)
        {
            // Only one upload process may exist; a second click while one runs only shows a
            // warning.
            if (BackgroundProcessManager.Exists(PediZapMenu.UploadProcessId))
            {
                MessageDispatcher.Show("O processo de cadastrar produtos já está a decorrer.", "Cadastrar Produtos", MessageButton.OK, MessageImage.Warning);
                return;
            }

            // Needs filled credentials that match the saved ones before the confirmation is even
            // shown.
            if (ValidateConfig())
            {
                string caption = "PediZap";
                string text = "Ao executar esta função todas as familias, artigos e detalhes associados que estejam presentes no seu cardápio PediZap e não façam parte do software XD serão eliminados.\nDeseja continuar?";

                if (MessageDG.ShowQuestionYesNo(this, caption, text) == MessageDG.MessageResponse.Yes)
                {
                    _waiting.Start();
                    new Thread(() =>
                    {
                        bool error = false;
                        List<ItemBE> items = null;
                        try
                        {
                            // If either global list is null, items stays null and the empty-list
                            // warning is shown below.
                            if (GlobalVars.GlobalListItemBE != null && GlobalVars.GlobalListItemGroups != null)
                            {

                                // The inner join drops items whose group is missing. An item
                                // qualifies when AvailableOnline is 1, or when it is 0 and its
                                // family is available online; any other value excludes it. The
                                // results are ordered by description.
                                items = (from item in GlobalVars.GlobalListItemBE
                                         join family in GlobalVars.GlobalListItemGroups on item.GroupId equals family.Id
                                         where
                                         !item.Discontinued &&
                                         !item.KeyId.StartsWith("_") &&    // Não adicionar itens KeyId começados por "_"
                                         !item.AttributeInfo.HasAttributes &&  // Não adicionar itens que tenham atributos ou variantes
                                         !item.KeyId.Equals("9018") &&         // Não adicionar o famoso "Item Mercado".
                                         (item.AvailableOnline == 1 || (item.AvailableOnline == 0 && family.AvailableOnline))
                                         orderby item.Description
                                         select item).ToList();

                            }
                        }
                        catch
                        {
                            error = true;
                        }

                        // The overlay is stopped before the checks below, so it also ends on the
                        // error and empty paths.
                        _waiting.Stop();

                        if (error)
                        {
                            MessageDispatcher.Show("Ocorreu um erro a selecionar os produtos para cadastrar.", "Cadastrar Produtos", MessageButton.OK, MessageImage.Error);
                            return;
                        }
                        // Null (globals missing) and an empty result both lead to the same
                        // warning, and no upload is attempted.
                        if (items == null || items.Count == 0)
                        {
                            MessageDispatcher.Show("Não existem  produtos para cadastrar.", "Cadastrar Produtos", MessageButton.OK, MessageImage.Warning);
                            return;
                        }

                        _manager.UploadMenu(items);

                    }).Start();
                }
            }
        }

        /// <summary>
        /// Opens the custom sound selector only when mplayer is available; otherwise a
        /// platform-specific hint explains how to get it.
        /// </summary>
        void CustomizeSoundClicked(XDctrButtonWT button)
        {
            if (!AlertSystem.IsMplayerAvailable())
            {
                string text = "O leitor de multimédia 'mplayer' não foi detectado no seu sistema. É necessário instalar o mplayer para configurar audio personalizado. Pode instalar o mesmo a partir da consola/terminal executando o comando 'sudo apt-get install mplayer'.";
                if (Platform.IsWindows)
                {
                    // On Windows the path is resolved two levels above the current working
                    // directory, so from C:\XD\bin\app the hint points to C:\XD\tools\mplayer.
                    text = "O leitor de multimédia 'mplayer' não foi detectado no seu sistema. O mesmo é normalmente distribuido com a instalação do software XD em " + string.Format("{0}{1}tools{2}mplayer.", System.IO.Path.GetFullPath(System.IO.Path.Combine("..", "..")), System.IO.Path.DirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar) + " Deve assegurar que o mplayer está presente na pasta em questão antes de configurar audio personalizado.";
                }

                MessageDispatcher.Show(text, Constant.ApplicationName, MessageButton.OK, MessageImage.Warning);

                return;
            }

            // The selector's Updated event writes the chosen media into _config in memory only; it
            // is persisted with the next SaveConfig.
            CustomSoundSelectorUI sound = new CustomSoundSelectorUI(this, "PEDIZAP_SOUND");
            sound.Updated += (sender, e) =>
            {
                if (_config != null)
                {
                    _config.CustomSoundInfo = sound.MediaInfo;
                }
            };
            // The current sound is passed in after the Updated handler has been attached.
            sound.MediaInfo = _config?.CustomSoundInfo;
        }

        /// <summary>
        /// The dialog receives the current list. A non-null PaymentMatch after it returns means one
        /// was created; it is appended, the list is re-sorted and the grid rebound.
        /// </summary>
        void AddPayment(XDctrButtonWT button)
        {
            PediZapConfigNewPaymentUI newPayment = new PediZapConfigNewPaymentUI(this, _config.PaymentsMatch);
            if (newPayment.PaymentMatch != null)
            {
                _config.PaymentsMatch.Add(newPayment.PaymentMatch);
                // Sorting by type, then method, then brand keeps related matches together; the
                // sorted copy replaces the list in _config.
                _config.PaymentsMatch = _config.PaymentsMatch
                    .OrderBy(x => x.PaymentType)
                    .ThenBy(x => x.PaymentMethod)
                    .ThenBy(x => x.PaymentBrand)
                    .ToList();
                _paymentsMatchGrid.SetSource(_config.PaymentsMatch);
            }
        }

        /// <summary>
        /// Removal is left to the grid, which acts on its selected row.
        /// </summary>
        void RemovePayment(XDctrButtonWT button)
        {
            _paymentsMatchGrid.RemoveSelectedRow();
        }

        /// <summary>
        /// Emptying the result holder is what forces ValidateCredentials to run a new test on the
        /// next OK or test click.
        /// </summary>
        void CleanConnectionTestResult(object sender, EventArgs e)
        {
            if ((_connectionTestResult.Child != null))
            {
                _connectionTestResult.Remove(_connectionTestResult.Child);
            }
        }

        /// <summary>
        /// Shows the caption for a known payment type code and the raw code for an unknown one.
        /// </summary>
        string PaymentTypeDisplayFormat(DataRow line, XDctrGridViewColumn.Settings column)
        {
            if (line[nameof(PediZapPaymentMatch.PaymentType)] == null)
            {
                return null;
            }

            string type = line[nameof(PediZapPaymentMatch.PaymentType)].ToString();

            if (!_paymentTypes.ContainsKey(type))
            {
                return type;
            }
            return _paymentTypes[type];
        }

        /// <summary>
        /// An empty method is shown as "&lt;Qualquer&gt;", meaning any method. Known codes get
        /// their caption and unknown codes are shown as stored.
        /// </summary>
        string PaymentMethodDisplayFormat(DataRow line, XDctrGridViewColumn.Settings column)
        {
            if (line[nameof(PediZapPaymentMatch.PaymentMethod)] == null)
            {
                return null;
            }

            string type = line[nameof(PediZapPaymentMatch.PaymentMethod)].ToString();

            if (string.Empty.Equals(type))
            {
                return "<Qualquer>";
            }

            if (!_paymentMethods.ContainsKey(type))
            {
                return type;
            }
            return _paymentMethods[type];
        }

        /// <summary>
        /// Brands have no lookup table: an empty brand shows "&lt;Qualquer&gt;", and any other
        /// value is shown as stored.
        /// </summary>
        string PaymentBrandDisplayFormat(DataRow line, XDctrGridViewColumn.Settings column)
        {
            if (line[nameof(PediZapPaymentMatch.PaymentBrand)] == null)
            {
                return null;
            }

            // string.Empty.Equals takes the cell as an object, so it is true only for an empty
            // string and not for other cell values.
            if (string.Empty.Equals(line[nameof(PediZapPaymentMatch.PaymentBrand)]))
            {
                return "<Qualquer>";
            }

            return line[nameof(PediZapPaymentMatch.PaymentBrand)].ToString();
        }

        #endregion
    }
}
