/*
 * Builds and runs the dialog that edits one terminal's AnotaAi integration settings: activation,
 * access key, new-order sound, auto-accept options and the list of payment matches. The
 * constructor builds the widgets, creates an AnotaAiConfig keyed by the terminal id, fills it
 * through ConfigProvider.Get and copies its values into the controls. OK runs SaveConfig, which
 * copies the control values back into that same config object and saves it. When activation is
 * ticked, OK first validates the access key in the background. The result image beside the key
 * acts as a cached test outcome until the key is edited again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gdk;
using Gtk;
using RalnoRa.Business.Brazil.AnotaAi;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms.Brazil.AnotaAi
{
    public class AnotaAiConfigUI : CommonFormUI
    {
        /// <summary>
        /// Stored as a string in SecondaryId, both when loading and again just before saving.
        /// </summary>
        private readonly int _terminalId;
        /// <summary>
        /// Read only in SaveConfig; when it is null, a successful save falls back to asking the
        /// user to restart the application.
        /// </summary>
        private readonly AnotaAiManager _anotaAiManager;
        private AnotaAiConfig _anotaAiConfig;

        /// <summary>
        /// Lookup from stored payment-type codes to display text, used by PaymentTypeDisplayFormat.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _paymentTypes;
        /// <summary>
        /// Lookup from stored payment-method codes to display text, used by
        /// PaymentMethodDisplayFormat.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _paymentMethods;


        #region Widgets

        private Gtk.CheckButton _cxActivate;
        private Gtk.CheckButton _cxAutoAccept;
        private Gtk.CheckButton _cxPrintScontaInAutoAccept;
        private XDctrButtonWT _connectionTest;
        private EntryXD _txtAccessKey;
        /// <summary>
        /// Holds at most one child at a time (spinner, success or failure image); an empty
        /// container means the current key has not been tested since it was last edited.
        /// </summary>
        private readonly Bin _connectionTestResult;
        private readonly Gtk.Image _imgOk;
        private readonly Gtk.Image _imgNotOk;
        /// <summary>
        /// Wrapped in an insensitive EventBox so the animated spinner is shown but does not react
        /// to input.
        /// </summary>
        private readonly Gtk.EventBox _imgSpinner;
        private Gtk.CheckButton _cbBeepOnNewOrder;
        private XDctrGridView<AnotaAiPaymentMatch> _paymentsMatchGrid;
        #endregion
        #region Constructor
        public AnotaAiConfigUI(Gtk.Window parentForm, int terminalId)
             : base(parentForm, 800, 700, "AnotaAiConfigUI", "AnotaAi")
        {
            // Run before any widgets are created, since the code below packs into Content and
            // relabels FormButtonOK.
            Initialize(FormType.OkCancelForm, true);

            this._paymentTypes = AnotaAiPaymentMatchTranslation.GetTypes();
            this._paymentMethods = AnotaAiPaymentMatchTranslation.GetMethods();

            // The result container and its three images are created before Build because Build
            // packs the container into the credentials row.
            this._connectionTestResult = new BinContainer { WidthRequest = (int)ViewUtils.scaleHeight(25), HeightRequest = (int)ViewUtils.scaleHeight(25) };
            this._imgOk = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "success.png", (int)ViewUtils.scaleHeight(25), (int)ViewUtils.scaleHeight(25), true));
            this._imgNotOk = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "fail.png", (int)ViewUtils.scaleHeight(25), (int)ViewUtils.scaleHeight(25), true));
            this._imgSpinner = new Gtk.EventBox
            {
                Child = new Gtk.Image(new PixbufAnimation(Constant.PathImageCommonControls + "spinnerMini.gif"))
                {
                    WidthRequest = (int)ViewUtils.scaleHeight(25),
                    HeightRequest = (int)ViewUtils.scaleHeight(25),
                },
                Sensitive = false,
            };


            // Build must come before LoadConfig, which writes stored values into the widgets it
            // creates.
            Build();

            this._terminalId = terminalId;
            // SecondaryId is set before LoadConfig hands this object to ConfigProvider.Get.
            _anotaAiConfig = new AnotaAiConfig
            {
                SecondaryId = this._terminalId.ToString()
            };

            LoadConfig();

            ShowAll();
        }
        #endregion

        private void Build()
        {
            this._cxActivate = this.GetNewCheckBox("Ativar", -1, true);

            HBox hbox1 = new HBox();
            hbox1.PackStart(this._cxActivate, false, false, 1);
            Content.PackStart(hbox1, false, false, 1);

            #region Credenciais
            Label lblPackage = this.GetNewLabel("Chave de Autorização:", 100, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            this._txtAccessKey = this.GetNewEntryText("", 400, 200);
            this._txtAccessKey.FontSize = 10;
            // Editing the key discards the previous test result, so the next test or save
            // re-validates the new key instead of trusting an old success image.
            this._txtAccessKey.Changed += (a, b) =>
            {
                if (this._connectionTestResult.Child != null)
                {
                    _connectionTestResult.Remove(_connectionTestResult.Child);
                }
            };

            this._connectionTest = new XDctrButtonWT(ButtonType.Test, "Testar")
            {
                WidthRequest = (int)ViewUtils.scale(150),
                HeightRequest = (int)ViewUtils.scaleHeight(25),
                Image = new Gdk.Pixbuf(Constant.PathStyleImageIcon + "transfers.png", 22, 22, true)
            };
            this._connectionTest.Clicked += (button) => ValidateCredentials(false);

            var hboxCred = new HBox(false, 0) { BorderWidth = 5 };
            hboxCred.PackStart(new Dummie(), false, false, 0);
            hboxCred.PackStart(lblPackage, false, false, 5);
            hboxCred.PackStart(this._txtAccessKey, false, false, 2);
            hboxCred.PackStart(this._connectionTestResult, false, false, 5);
            hboxCred.PackStart(this._connectionTest, false, false, 5);
            hboxCred.PackEnd(new Dummie(), true, true, 0);

            Frame frmCredentials = GetNewFrame(" Credenciais ");
            frmCredentials.Add(hboxCred);
            Content.PackStart(frmCredentials, false, false, 1);
            #endregion

            #region Options
            this._cbBeepOnNewOrder = this.GetNewCheckBox("Aviso sonoro ao receber novos pedidos.", 280);
            var customizeSound = new XDctrButtonWT(ButtonType.Edit, "Personalizar som")
            {
                WidthRequest = (int)ViewUtils.scale(180),
                HeightRequest = (int)ViewUtils.scaleHeight(25),
                Image = new Pixbuf(Constant.PathImageControls + "edit.png", 22, 22, true),
                Sensitive = false,
            };
            customizeSound.Clicked += this.CustomizeSoundClicked;
            // The sound button starts disabled and only follows the checkbox; LoadConfig setting a
            // stored true value enables it.
            this._cbBeepOnNewOrder.Toggled += (a, b) => customizeSound.Sensitive = this._cbBeepOnNewOrder.Active;
            var bhox = new HBox();
            bhox.PackStart(this._cbBeepOnNewOrder, false, false, 5);
            bhox.PackStart(customizeSound, false, false, 5);

            HBox acceptOrderBox = new HBox();

            this._cxAutoAccept = this.GetNewCheckBox("Aceitar pedidos automaticamente", 280);
            this._cxPrintScontaInAutoAccept = this.GetNewCheckBox("Imprimir Pré-Conta quando aceitar um pedido automaticamente", -1);
            this._cxPrintScontaInAutoAccept.Sensitive = false;
            // Each toggle also clears the pre-bill print option, so it can only be ticked while
            // auto-accept is on. This is why LoadConfig must restore auto-accept before the print
            // option; otherwise the stored print value would be wiped.
            this._cxAutoAccept.Toggled += (a, b) =>
            {
                this._cxPrintScontaInAutoAccept.Sensitive = this._cxAutoAccept.Active;
                this._cxPrintScontaInAutoAccept.Active = false;
            };
            acceptOrderBox.PackStart(_cxAutoAccept, false, false, 5);
            acceptOrderBox.PackStart(_cxPrintScontaInAutoAccept, true, true, 5);

            VBox vbOptions = new VBox { BorderWidth = 5 };
            vbOptions.PackStart(bhox, false, false, 5);
            vbOptions.PackStart(acceptOrderBox, false, false, 5);

            Frame frmOptions = GetNewFrame(" Opções ");
            frmOptions.Add(vbOptions);
            Content.PackStart(frmOptions, false, false, 1);
            #endregion


            #region Payments
            Label lblPaymentsMatches = this.GetNewLabel("\"Match\" de pagamentos permitidos:");
            lblPaymentsMatches.WidthRequest = (int)ViewUtils.scale(230);
            XDctrButtonWT add = new XDctrButtonWT(ButtonType.Add, "Adicionar pagamento")
            {
                WidthRequest = (int)ViewUtils.scale(195),
                HeightRequest = (int)ViewUtils.scaleHeight(25),
                Image = new Gdk.Pixbuf(Constant.PathImageControls + "white_add.png", 22, 22, true)
            };
            add.Clicked += AddPayment;
            XDctrButtonWT delete = new XDctrButtonWT(ButtonType.Delete, "Remover selecionado")
            {
                WidthRequest = (int)ViewUtils.scale(195),
                HeightRequest = (int)ViewUtils.scaleHeight(25),
                Image = new Gdk.Pixbuf(Constant.PathImageControls + "white_remove.png", 22, 22, true)
            };
            delete.Clicked += RemovePayment;
            var hboxActions = new HBox();
            hboxActions.PackStart(lblPaymentsMatches, false, false, 0);
            hboxActions.PackStart(add, false, false, 5);
            hboxActions.PackStart(delete, false, false, 0);
            Content.PackStart(hboxActions, false, false, 1);

            // The first three columns display stored codes through the formatter methods; only the
            // payment column is editable.
            List<XDctrGridViewColumn.Settings> grvRoomCols = new List<XDctrGridViewColumn.Settings>
            {
                new XDctrGridViewColumn.Settings("PaymentType",  typeof(string),    true, false) { Caption = "Onde", Formatter = this.PaymentTypeDisplayFormat },
                new XDctrGridViewColumn.Settings("PaymentMethod", typeof(string),    true, false) { Caption = "Forma", Formatter = this.PaymentMethodDisplayFormat },
                new XDctrGridViewColumn.Settings("PaymentBrand", typeof(string),    true, false) { Caption = "Bandeira", Formatter = this.PaymentBrandDisplayFormat },
                new XDctrGridViewColumn.Settings("PaymentId",      typeof(int),     true, false)
                {
                    Caption = "Pagamento",
                    Values = GlobalVars.GlobalListPaymentType.ToDictionary(x => (object)(x.Id),
                            y => string.Format("{0}-{1}", y.Id, y.Description)),
                    CanEdit = true
                },
            };

            _paymentsMatchGrid = new XDctrGridView<AnotaAiPaymentMatch>(null, null, grvRoomCols, false, false);
            Content.PackStart(this._paymentsMatchGrid, true, true, 1);
            #endregion

            this.ContentButtons.PackStart(new Dummie(), false, false, 5);

            this.FormButtonOK.Text = "Gravar";
        }

        /// <summary>
        /// When activation is ticked, saving goes through credential validation first. An empty
        /// access key makes ValidateCredentials return at once, so nothing is saved and the dialog
        /// stays open. When activation is off, the config is saved without any test.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            if (this._cxActivate.Active)
            {
                this.ValidateCredentials(true);
            }
            else
            {
                this.SaveConfig();
            }

        }

        #region Events
        /// <summary>
        /// Custom sound needs mplayer; if it is missing, only an install hint is shown. On Windows,
        /// the hint names a tools/mplayer folder two levels above the current working directory.
        /// For example, from C:\X\a\b it names C:\X\tools\mplayer.
        /// </summary>
        private void CustomizeSoundClicked(XDctrButtonWT button)
        {
            string msg = "O leitor de multimédia '{0}' não foi detectado no seu sistema.";
            if (!AlertSystem.IsMplayerAvailable())
            {
                string application = "mplayer";
                string message = string.Format(msg, application) + " É necessário instalar o mplayer para configurar audio personalizado." +
                                 "Pode instalar o mesmo a partir da consola/terminal executando o comando 'sudo apt-get install mplayer'.";
                if (Platform.IsWindows)
                {
                    message = string.Format(msg, application) + " O mesmo é normalmente distribuido com a instalação do software XD em " +
                              string.Format("{0}{1}tools{2}mplayer.", System.IO.Path.GetFullPath(System.IO.Path.Combine("..", "..")), System.IO.Path.DirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar) +
                              " Deve assegurar que o mplayer está presente na pasta em questão antes de configurar audio personalizado.";
                }
                MessageDispatcher.Show(message, Constant.ApplicationName,
                                       MessageButton.OK, MessageImage.Warning);
            }
            else
            {
                // The chosen media info is written into the in-memory config only; it reaches
                // storage when the user later saves with Gravar.
                CustomSoundSelectorUI sound = new CustomSoundSelectorUI(this, "ANOTAAI_SOUND");
                sound.Updated += (a, b) =>
                {
                    if (this._anotaAiConfig != null)
                        this._anotaAiConfig.CustomSoundInfo = sound.MediaInfo;
                };
                sound.MediaInfo = this._anotaAiConfig?.CustomSoundInfo;
            }
        }

        /// <summary>
        /// Works in two modes. With no cached result, it locks the inputs, shows the spinner and
        /// tests the key on a worker thread. It then posts the outcome back to the GTK main thread
        /// with Application.Invoke, because widgets may only be changed there. With a cached result
        /// and save set, it reuses that result and skips the network test.
        /// </summary>
        private void ValidateCredentials(bool save)
        {
            // An empty key produces no test, no message and, when called from OK, no save.
            if (string.IsNullOrEmpty(this._txtAccessKey.Text))
            {
                return;
            }

            string authenticationErrorMessage = "Falha de autenticação com a AnotaAi.\nVerifique a chave de acesso.";

            // A spinner also counts as a child, but while it is shown the test button and OK are
            // insensitive, so this method is not re-entered mid-test.
            if (this._connectionTestResult.Child == null) //Validate credentials
            {
                this._txtAccessKey.Sensitive = false;
                this._connectionTest.Sensitive = false;
                // Exit is disabled as well, so the dialog cannot be closed while the background
                // test will still touch its widgets.
                this.FormButtonOK.Sensitive = false;
                this.FormButtonExit.Sensitive = false;
                if (this._connectionTestResult.Child != null)
                    this._connectionTestResult.Remove(_connectionTestResult.Child);
                this._connectionTestResult.Add(_imgSpinner);
                this._connectionTestResult.ShowAll();
                Task.Run(() =>
                {
                    bool result = AnotaAiManager.TestConnection(this._txtAccessKey.Text);

                    Gtk.Application.Invoke((a, b) =>
                    {
                        if (this._connectionTestResult.Child != null)
                            this._connectionTestResult.Remove(_connectionTestResult.Child);
                        if (result)
                        {
                            this._connectionTestResult.Add(_imgOk);
                        }
                        else
                        {
                            this._connectionTestResult.Add(_imgNotOk);
                        }
                        this._connectionTestResult.ShowAll();
                        this._txtAccessKey.Sensitive = true;
                        this._connectionTest.Sensitive = true;
                        this.FormButtonOK.Sensitive = true;
                        this.FormButtonExit.Sensitive = true;
                        // The save decision is made inside the main-thread callback, so SaveConfig
                        // only runs after the test has finished and the inputs are unlocked again.
                        if (save)
                        {
                            if (result)
                            {
                                this.SaveConfig();
                            }
                            else
                            {
                                MessageDG.ShowExclamation(this, "AnotaAi", authenticationErrorMessage);
                            }
                        }
                    });
                });
            }
            else
            {
                if (save)
                {
                    // Compares by reference to the shared success image; a failure image leads to
                    // the authentication error instead of a save.
                    if (this._connectionTestResult.Child == _imgOk)
                    {
                        this.SaveConfig();
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, "AnotaAi", authenticationErrorMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Copies the checkbox and key values into the loaded config object and saves the whole
        /// object. The object also carries the payment matches and custom sound set elsewhere in
        /// the dialog. On success it restarts the manager or offers an application restart, then
        /// closes the dialog. Any exception is shown as an error and the dialog stays open.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                // The confirmation appears only when auto-accept is being switched on. For
                // example, stored AutoAccept false with the box ticked asks the question, and No
                // returns before anything is changed or saved. A config already saved with
                // auto-accept on is saved again without asking.
                if (this._cxAutoAccept.Active && (this._cxAutoAccept.Active != _anotaAiConfig.AutoAccept) &&
                        MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(45857) + "\n\n" +
                                                        Language.Translate(45858) + "\n    " +
                                                        Language.Translate(45860) + "\n    " +
                                                        Language.Translate(45861)) == MessageDG.MessageResponse.No)
                {
                    return;
                }

                // The secondary id is rewritten from the terminal id passed in, the same value
                // used to load the config at construction.
                this._anotaAiConfig.SecondaryId = this._terminalId.ToString();
                this._anotaAiConfig.Active = this._cxActivate.Active;
                this._anotaAiConfig.BeepOnNewOrder = _cbBeepOnNewOrder.Active;
                this._anotaAiConfig.AutoAccept = this._cxAutoAccept.Active;
                this._anotaAiConfig.PrintScontaInAutoAccept = this._cxPrintScontaInAutoAccept.Active;
                this._anotaAiConfig.Token = this._txtAccessKey.Text;

                ConfigProvider _config = new ConfigProvider();
                // A false return only shows an error; the dialog stays open so the user can retry.
                if (_config.Save(this._anotaAiConfig) == false)
                {
                    MessageDG.ShowError(this, "AnotaAi", "Erro ao gravar configuração.");
                }
                else
                {
                    if (this._anotaAiManager != null)
                    {
                        this._anotaAiManager.RestartManager();
                    }
                    else
                    {
                        this.Restart();
                    }
                    // Runs after either restart branch, even if the user declined the application
                    // restart.
                    Destroy();
                }
            }
            catch (Exception x)
            {
                MessageDG.ShowError(this, "AnotaAi", x.Message);
            }
        }

        /// <summary>
        /// The prompt wording follows the activation box: "iniciar" when activating and "terminar"
        /// when deactivating. The application restarts only on Yes.
        /// </summary>
        private void Restart()
        {
            string serviceAction = "iniciar";
            if (!this._cxActivate.Active)
            {
                serviceAction = "terminar";
            }

            if (MessageDG.ShowQuestionYesNo(this, "AnotaAi", "Para " + serviceAction + " o serviço AnotaAi é necessário reniciar a aplicação.\nReiniciar agora?")
                == MessageDG.MessageResponse.Yes)
            {
                Shutdown.RestartXD();
            }
        }

        private void AddPayment(XDctrButtonWT button)
        {
            // The dialog gets the current match list; PaymentMatch stays null when nothing is
            // chosen, and then no change is made.
            var anotaAiNewPaymentUi = new AnotaAiNewPaymentUI(this, this._anotaAiConfig.PaymentsMatch);

            if (anotaAiNewPaymentUi.PaymentMatch != null)
            {
                this._anotaAiConfig.PaymentsMatch.Add(anotaAiNewPaymentUi.PaymentMatch);
                // Keeps the list ordered by type, then method, then brand. This replaces the list
                // object, so the grid is given the new list right after.
                this._anotaAiConfig.PaymentsMatch = _anotaAiConfig.PaymentsMatch.OrderBy(x => x.PaymentType).ThenBy(x => x.PaymentMethod)
                                                                  .ThenBy(x => x.PaymentBrand)
                                                                  .ToList();
                this._paymentsMatchGrid.SetSource(this._anotaAiConfig.PaymentsMatch);
            }
        }

        private void RemovePayment(XDctrButtonWT button)
        {
            // Only the grid is touched here; the config's PaymentsMatch list is not changed
            // directly in this method.
            this._paymentsMatchGrid.RemoveSelectedRow();
        }
        #endregion
        #region Auxiliary Methods

        /// <summary>
        /// Called once from the constructor, after Build.
        /// </summary>
        private void LoadConfig()
        {
            ConfigProvider _config = new ConfigProvider();

            _config.Get(this._anotaAiConfig);

            // Setting these checkboxes fires their Toggled handlers, which enable dependent
            // controls. Auto-accept must be set before the print option because its handler clears
            // that option.
            this._cxActivate.Active = this._anotaAiConfig.Active;
            this._txtAccessKey.Text = this._anotaAiConfig.Token;
            this._cbBeepOnNewOrder.Active = this._anotaAiConfig.BeepOnNewOrder;
            this._cxAutoAccept.Active = this._anotaAiConfig.AutoAccept;
            this._cxPrintScontaInAutoAccept.Active = this._anotaAiConfig.PrintScontaInAutoAccept;

            _paymentsMatchGrid.SetSource(_anotaAiConfig.PaymentsMatch);
        }

        /// <summary>
        /// Returns the mapped label for a known type code and the raw value otherwise. For example,
        /// a code missing from _paymentTypes is shown unchanged.
        /// </summary>
        private string PaymentTypeDisplayFormat(System.Data.DataRow line, XDctrGridViewColumn.Settings column)
        {
            if (line["PaymentType"] == null)
            {
                return null;
            }

            var val = line["PaymentType"].ToString();

            return _paymentTypes.ContainsKey(val) ? _paymentTypes[val] : val;
        }

        /// <summary>
        /// An empty method code is shown as "&lt;Qualquer&gt;" (any); otherwise the mapped label,
        /// or the raw code when unmapped.
        /// </summary>
        private string PaymentMethodDisplayFormat(System.Data.DataRow line, XDctrGridViewColumn.Settings column)
        {
            if (line["PaymentMethod"] == null)
            {
                return null;
            }

            var val = line["PaymentMethod"].ToString();

            if (string.Empty.Equals(val))
            {
                return "<Qualquer>";
            }
            return _paymentMethods.ContainsKey(val) ? _paymentMethods[val] : val;
        }

        /// <summary>
        /// Brands are shown as stored, with no lookup table; only the empty string is shown as
        /// "&lt;Qualquer&gt;".
        /// </summary>
        private string PaymentBrandDisplayFormat(System.Data.DataRow line, XDctrGridViewColumn.Settings column)
        {
            if (line["PaymentBrand"] == null)
            {
                return null;
            }

            var val = line["PaymentBrand"].ToString();

            return string.Empty.Equals(line["PaymentBrand"]) ? "<Qualquer>" : val;
        }
        #endregion
    }
}
