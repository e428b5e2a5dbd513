/*
 * Builds and runs a GTK settings dialog for an Open Delivery ordering platform. The constructor
 * looks up the platform's manager among the registered UI extenders, lays out the widgets and then
 * loads the stored config into them. The loaded _config object is the shared state: LoadConfig
 * fills the controls from it, the payment and sound sub-dialogs write into it directly, and
 * SaveConfig copies the controls back before persisting it and restarting the manager or the
 * application. The connection test and the item selection for upload run off the GTK thread and
 * hand their results back through Application.Invoke, with buttons disabled or a waiting overlay
 * shown in the meantime. The extra API credential entries are built for platforms other than Keeta
 * and are read and written when the config is a NinetyNineFoodConfig.
 */
using System;
using System.Collections.Generic;
using RalnoRa;
using RalnoRa.Framework;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.Keeta;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Entities.Brazil.NinetyNineFood;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Utils;
using Gtk;
using static RalnoRa.Utils.Localization;
using System.IO;
using XRest.UI_Forms;
using RalnoRa.Utils.BackgroundProcess;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;

namespace XRest.UI.Forms.Brazil.Keeta
{
    /// <summary>
    /// Gets its OK/Cancel buttons, Content and ContentButtons boxes and MainFixed from
    /// CommonFormUI, and saves through its FormButtonOK_Clicked override.
    /// </summary>
    public class KeetaConfigUI : CommonFormUI
    {
        /// <summary>
        /// Set in LoadConfig by the factory and then filled from storage. Every later edit,
        /// including those made by the sound and payment sub-dialogs, goes into this same instance,
        /// so nothing reaches storage until SaveConfig runs.
        /// </summary>
        private OpenDeliveryConfig _config;

        private readonly OpenDeliveryManager _manager;

        private readonly OpenDeliveryPlatform _platform;

        /// <summary>
        /// Built only when the platform is not Keeta, so these stay null on the Keeta form.
        /// </summary>
        private EntryXD _txtApiUrl, _txtApiTokenUrl, _txtApiClientId, _txtApiClientSecret;

        private CheckButton _cbActivate;

        private EntryXD _txtMerchantId;

        /// <summary>
        /// Holds at most one child: the spinner, the OK image or the cross image. An empty holder
        /// is what lets OnTestConnectionClicked start a test, and editing the merchant ID empties
        /// it.
        /// </summary>
        private Bin _merchantTestResult = new BinContainer()
        {
            WidthRequest = ViewUtils.scaleHeight(25),
            HeightRequest = ViewUtils.scaleHeight(25)
        };

        private ComboBoxXD _cbPriceLine;

        private CheckButton _cbBeepOnNewOrder;

        private CheckButton _cbAutoAccept;

        private CheckButton _cbPrintScontaInAutoAccept;

        private XDctrGridView<OpenDeliveryPaymentMatch> _paymentsMatchGrid;

        private XDctrButtonWT _btnTestConnection;

        private XDctrButtonWT _customizeSound;

        /// <summary>
        /// Animated spinner placed in _merchantTestResult while a connection test runs.
        /// </summary>
        private EventBox _imgSpinner = new EventBox()
        {
            Child = new Image(new Gdk.PixbufAnimation(RalnoRa.Utils.Constant.PathImageCommonControls + "spinnerMini.gif"))
            {
                WidthRequest = ViewUtils.scaleHeight(25),
                HeightRequest = ViewUtils.scaleHeight(25)
            },
            Sensitive = false
        };

        /// <summary>
        /// These images are reused across tests. Each one is removed from the holder before another
        /// is added, because a GTK widget can have only one parent at a time.
        /// </summary>
        private Image _imgOk = new Image(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageControls+"button_ok.png", ViewUtils.scaleHeight(25), ViewUtils.scaleHeight(25), true));

        private Image _imgNotOk = new Image(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "cross.png", ViewUtils.scaleHeight(25), ViewUtils.scaleHeight(25), true));

        private WaitingWT _waiting;

        /// <summary>
        /// True when ConfigProvider.Get found nothing stored. SaveConfig then gives the config a
        /// fresh UpdateObjectsId.
        /// </summary>
        private bool _isNew;
        public KeetaConfigUI(Gtk.Window parentForm) : this(parentForm, OpenDeliveryPlatform.Keeta, "KeetaConfigUI", "Keeta")
        {
        }

        /// <summary>
        /// The same form for another Open Delivery platform (OpenDeliveryConfigUI): that
        /// platform's config and manager, and its extender, registered under the form's title.
        /// </summary>
        protected KeetaConfigUI(Gtk.Window parentForm, OpenDeliveryPlatform platform, string formName, string formTitle) : base(parentForm, 800, 700, formName, formTitle)
        {
            _platform = platform;
            // Null when no extender of that name is registered. Saving then falls back to
            // Restart(), and product upload is refused.
            _manager = DeliveryExtenderManager.UIExtenders.ContainsKey(formTitle) ? (OpenDeliveryManager)DeliveryExtenderManager.UIExtenders[formTitle].Extender : null;

            // Build must run before LoadConfig because LoadConfig writes into the controls that
            // Build creates.
            Initialize(CommonFormUI.FormType.OkCancelForm, true);
            this.Build();
            this.LoadConfig();
            _waiting = new WaitingWT(MainFixed);
            this.ShowAll();

        }

        private void Build()
        {
            // The OK button is relabelled because it saves the config rather than just closing the
            // form.
            this.FormButtonOK.Text = "Gravar";

            // ACTIVAR

            var fcActivate = new HBox();
            _cbActivate = GetNewCheckBox("Ativar", -1, true, false);
            fcActivate.PackStart(_cbActivate, false, false, 1);
            this.Content.PackStart(fcActivate, false, false, 1);


            // CREDENCIAIS
            var frmCredentials = this.CreateFrame("Credenciais");
            var fcCredentials = new VBox() { BorderWidth = 5 };

            var fcMerchantId = new HBox();
            var lbMerchantId = GetNewLabel("Merchant ID:", ViewUtils.scale(100), 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtMerchantId = GetNewEntryText("", 170, 100, true);
            // Any edit to the merchant ID clears the previous test result. This hides a result
            // that no longer matches the entry and allows a new test to start.
            _txtMerchantId.Changed += (a, b) =>
             {
                 if (_merchantTestResult.Child != null)
                     _merchantTestResult.Remove(_merchantTestResult.Child);

             };
            fcMerchantId.PackStart(lbMerchantId, false, false, 5);
            fcMerchantId.PackStart(_txtMerchantId, false, false, 5);

            var btnAssociateMerchantId = this.CreateButton(ButtonType.Realize_OK, "Associar MerchantId", Constant.PathImageTables + "arrow_up.png", 180, 25, 22);
            btnAssociateMerchantId.Clicked += OnAssociateMerchantIdClicked;
            fcMerchantId.PackStart(btnAssociateMerchantId, true, true, 5);

            _btnTestConnection = this.CreateButton(ButtonType.AutomaticRoutineExecution, "Testar Conexão", Constant.PathStyleImageIcon + "transfers.png", 180, 25, 22);
            _btnTestConnection.Clicked += OnTestConnectionClicked;
            fcMerchantId.PackStart(_btnTestConnection, false, false, 5);
            fcMerchantId.PackStart(_merchantTestResult, false, false, 5);

            fcCredentials.PackStart(fcMerchantId, false, false, 5);

            // The other platforms are reached at the store's own addresses and credentials
            // (NinetyNineFoodConfig's Api settings).
            if (_platform != OpenDeliveryPlatform.Keeta)
            {
                _txtApiUrl = AddCredentialEntry(fcCredentials, "URL da API:");
                _txtApiTokenUrl = AddCredentialEntry(fcCredentials, "URL do token:");
                _txtApiClientId = AddCredentialEntry(fcCredentials, "Client ID:");
                _txtApiClientSecret = AddCredentialEntry(fcCredentials, "Client Secret:");
            }

            frmCredentials.Add(fcCredentials);

            this.Content.PackStart(frmCredentials, false, false, 1);

            // OPCOES
            var frmOptions = this.CreateFrame("Opções: ");
            var fcOptions = new VBox() { BorderWidth = 5 };

            var fcPriceLine = new HBox();
            var lbPriceLine = new Gtk.Label(Language.Translate(30467)) { Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(lbPriceLine);
            fcPriceLine.PackStart(lbPriceLine, false, false, 0);
            _cbPriceLine = new ComboBoxXD(new[] { "1", "2", "3", "4", "5" });
            _cbPriceLine.Active = 0;
            fcPriceLine.PackStart(_cbPriceLine, false, false, 10);
            fcOptions.PackStart(fcPriceLine, false, false, 5);

            var fcSoundOnNewOrder = new HBox();
            _customizeSound = new XDctrButtonWT(ButtonType.PrintButton, "Personalizar som")
            {
                HeightRequest = ViewUtils.scaleHeight(25),
                Image = new Gdk.Pixbuf(Constant.PathImageControls + "edit.png", 22, 22, true)
            };

            _cbBeepOnNewOrder = GetNewCheckBox("Aviso sonoro ao receber novos pedidos.", 280, true, false);
            // The custom sound can be edited only while the beep is enabled. The handler also runs
            // when LoadConfig changes Active to a different value.
            _cbBeepOnNewOrder.Toggled += (a, b) => _customizeSound.Sensitive = _cbBeepOnNewOrder.Active; ;
            fcSoundOnNewOrder.PackStart(_cbBeepOnNewOrder, false, false, 5);

            _customizeSound.Clicked += OnCustomizeSoundClicked;
            fcSoundOnNewOrder.PackStart(_customizeSound, false, false, 5);
            fcOptions.PackStart(fcSoundOnNewOrder, false, false, 5);

            var fcAutoAccept = new HBox();
            _cbAutoAccept = GetNewCheckBox("Aceitar pedidos automaticamente", 280, true, false);

            _cbPrintScontaInAutoAccept = GetNewCheckBox("Imprimir Pré-Conta quando aceitar um pedido automaticamente", -1, true, false);
            // Starts disabled; the auto-accept toggle below enables it.
            _cbPrintScontaInAutoAccept.Sensitive = false;

            // Toggling auto-accept always unticks pre-bill printing. LoadConfig therefore sets
            // _cbAutoAccept before _cbPrintScontaInAutoAccept, otherwise the loaded printing value
            // would be cleared.
            _cbAutoAccept.Toggled += (a, b) =>
            {
                _cbPrintScontaInAutoAccept.Sensitive = _cbAutoAccept.Active;
                _cbPrintScontaInAutoAccept.Active = false;
            };

            fcAutoAccept.PackStart(_cbAutoAccept, false, false, 5);
            fcAutoAccept.PackStart(_cbPrintScontaInAutoAccept, true, true, 5);
            fcOptions.PackStart(fcAutoAccept, true, true, 5);

            frmOptions.Add(fcOptions);
            this.Content.PackStart(frmOptions, false, false, 1);
            var btnUploadItems = new XDctrButtonWT(ButtonType.Realize_OK)
            {
                Text = "Atualizar Produtos",
                Image = new Gdk.Pixbuf(Constant.PathImageTables + "arrow_up.png", 32, 32, true)
            };

            btnUploadItems.Clicked += OnUploadItemsClicked;
            // An empty spacer widget pads the button row before the upload button.
            this.ContentButtons.PackStart(new XRest.Dummie(), false, false, 5);
            this.ContentButtons.PackStart(btnUploadItems, false, false, 0);

            //_mapeamento de pagamento _________________________________________________________________
            var lbPaymentsMatch = this.GetNewLabel("Mapeamento de pagamentos:", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            lbPaymentsMatch.WidthRequest = ViewUtils.scale(230);
            var btnAddPayment = this.CreateButton(ButtonType.Print, "Adicionar Pagamento", Constant.PathImageControls + "white_add.png", 195, 25, 22);
            var btnRemovePayment = this.CreateButton(ButtonType.Print, "Remover Pagamento", Constant.PathImageControls + "white_remove.png", 195, 25, 22);
            btnAddPayment.Clicked += OnAddPaymentClicked;
            btnRemovePayment.Clicked += OnRemovePaymentClicked;

            var fc3 = new HBox();
            fc3.PackStart(lbPaymentsMatch, false, false, 0);
            fc3.PackStart(btnAddPayment, false, false, 5);
            fc3.PackStart(btnRemovePayment, false, false, 0);
            this.Content.PackStart(fc3, false, false, 1);

            // Columns bind by property name to OpenDeliveryPaymentMatch, and only PaymentId is
            // editable. Its choices map every global payment type Id to "Id-Description", so id 3
            // described "Card" shows as "3-Card". ToDictionary throws if two payment types share
            // an Id.
            var columnsPayment = new List<XDctrGridViewColumn.Settings>
            {
                new XDctrGridViewColumn.Settings("PaymentType", typeof(string), true, false)
                {
                    Caption = "Onde",
                    Formatter = this.PaymentTypeDisplayFormat
                },
                new XDctrGridViewColumn.Settings("PaymentMethod", typeof(string), true, false)
                {
                    Caption = "Forma",
                    Formatter = this.PaymentMethodDisplayFormat
                },
                new XDctrGridViewColumn.Settings("PaymentBrand", typeof(string), true, false)
                {
                    Caption = "Bandeira",
                    Formatter = this.PaymentBrandDisplayFormat
                },
                new XDctrGridViewColumn.Settings("PaymentId", typeof(int), true, false)
                {
                    Caption = "Pagamento",
                    Values = GlobalVars.GlobalListPaymentType.ToDictionary(x =>(object)x.Id,y=>y.Id +"-"+ y.Description),
                    CanEdit = true
                }
            };

            _paymentsMatchGrid = new XDctrGridView<OpenDeliveryPaymentMatch>(columns: columnsPayment);
            this.Content.PackStart(_paymentsMatchGrid, true, true, 1);
        }

        /// <summary>
        /// Appends a captioned entry row to the given box and returns the entry so the caller can
        /// keep it in a field.
        /// </summary>
        private EntryXD AddCredentialEntry(Box box, string caption)
        {
            var row = new HBox();
            var entry = GetNewEntryText("", 400, 300, true);
            row.PackStart(GetNewLabel(caption, ViewUtils.scale(100), 0, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 5);
            row.PackStart(entry, false, false, 5);
            box.PackStart(row, false, false, 5);
            return entry;
        }

        /// <summary>
        /// Applies the paragraph font to the frame's first child when the frame reports any. The
        /// as-cast yields null if that child is not a Label.
        /// </summary>
        private Frame CreateFrame(string title)
        {
            var f = new Frame(title);
            if (f.Children.Length>0)
                SkinUtilsUI.Font.SetLabelFont(f.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            return f;
        }

        /// <summary>
        /// Scales the requested width and height for the display. The icon is loaded at imageSize
        /// by imageSize, keeping its aspect ratio.
        /// </summary>
        private XDctrButtonWT CreateButton(ButtonType type, string text, string imagePath, int width, int height, int imageSize)
        {
            return new XDctrButtonWT(type, text)
            {
                WidthRequest = ViewUtils.scale(width),
                HeightRequest = ViewUtils.scaleHeight(height),
                Image = new Gdk.Pixbuf(imagePath, imageSize, imageSize, true)
            };
        }

        /// <summary>
        /// Custom sounds need mplayer. When it is not found, a platform-specific warning is shown
        /// and no selector opens. On Windows the message points to a tools folder two levels above
        /// the current working directory.
        /// </summary>
        private void OnCustomizeSoundClicked(XDctrButtonWT button)
        {
            if (!AlertSystem.IsMplayerAvailable())
            {
                string message = "O leitor de multimédia 'mplayer' não foi detectado no seu sistema. É necessário instalar o mplayer para configurar audio personalizado. Pode instalar o mesmo a partir da consola/terminal executando o comando 'sudo apt-get install mplayer'.";

                if (Platform.IsWindows)
                {
                    message = "O leitor de multimédia 'mplayer' não foi detectado no seu sistema. O mesmo é normalmente distribuido com a instalação do software XD em " + string.Format("{0}{1}tools{2}mplayer.", System.IO.Path.GetFullPath(System.IO.Path.Combine("..", "..")), System.IO.Path.DirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar) + " Deve assegurar que o mplayer está presente na pasta em questão antes de configurar audio personalizado.";
                }

                MessageDispatcher.Show(message, Constant.ApplicationName, MessageButton.Ok, MessageImage.Warning);

                return;
            }

            // The selector key is the upper-cased title plus _SOUND, so the title Keeta gives
            // KEETA_SOUND. Updated writes the chosen MediaInfo into _config, and it is persisted
            // only when SaveConfig runs.
            var sound = new CustomSoundSelectorUI(this, Title.ToUpper() + "_SOUND");
            sound.Updated += (a, b) =>
            {
                if(_config != null)_config.CustomSoundInfo = sound.MediaInfo;
            };
            sound.MediaInfo = _config?.CustomSoundInfo;
        }

        /// <summary>
        /// Creates the platform's config, lets ConfigProvider fill it from storage and copies it
        /// into the controls. Any exception is logged and shown, and the remaining controls keep
        /// their build-time defaults.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                _config = OpenDeliveryPlatformFactory.CreateConfig(_platform);
                // Get returning false means nothing is stored yet, so the factory's defaults stay
                // in place.
                _isNew = !new ConfigProvider().Get(_config);

                _cbActivate.Active = _config.Active;
                _txtMerchantId.Text = _config.MerchantId;
                if (_config is NinetyNineFoodConfig apiConfig)
                {
                    // Null API settings show as empty entries.
                    _txtApiUrl.Text = apiConfig.ApiUrl ?? "";
                    _txtApiTokenUrl.Text = apiConfig.ApiTokenUrl ?? "";
                    _txtApiClientId.Text = apiConfig.ApiClientId ?? "";
                    _txtApiClientSecret.Text = apiConfig.ApiClientSecret ?? "";
                }
                _cbPriceLine.Active = _config.PriceLine - 1;
                _cbBeepOnNewOrder.Active = _config.BeepOnNewOrder;
                _cbAutoAccept.Active = _config.AutoAccept;
                _cbPrintScontaInAutoAccept.Active = _config.PrintScontaInAutoAccept;
                // A null payment list is shown as an empty grid.
                _paymentsMatchGrid.SetSource(_config.PaymentsMatch ?? new List<OpenDeliveryPaymentMatch>());
            }
            catch (Exception ex)
            {
                Log.Write("KeetaConfigUI.LoadConfig exception: " + ex.Message);
                MessageDispatcher.Show("Erro ao carregar configuração: " + ex.Message, "Erro", MessageButton.Ok, MessageImage.Error);
            }
        }

        /// <summary>
        /// Copies the controls into _config, persists it and then restarts the integration. The
        /// form closes only after a successful save; a failed save or an exception leaves it open.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                _config.Active = _cbActivate.Active;
                // The merchant ID is trimmed on save. The test and associate buttons send the
                // untrimmed entry text.
                _config.MerchantId = _txtMerchantId.Text.Trim();
                if (_config is NinetyNineFoodConfig apiConfig)
                {
                    apiConfig.ApiUrl = _txtApiUrl.Text.Trim();
                    apiConfig.ApiTokenUrl = _txtApiTokenUrl.Text.Trim();
                    apiConfig.ApiClientId = _txtApiClientId.Text.Trim();
                    apiConfig.ApiClientSecret = _txtApiClientSecret.Text.Trim();
                }
                // ActiveText is the selected digit, so index 2 saves PriceLine 3.
                _config.PriceLine = Convert.ToInt32(_cbPriceLine.ActiveText);
                _config.BeepOnNewOrder = _cbBeepOnNewOrder.Active;
                _config.AutoAccept = _cbAutoAccept.Active;
                _config.PrintScontaInAutoAccept = _cbPrintScontaInAutoAccept.Active;
                if (_isNew) _config.UpdateObjectsId = Guid.NewGuid();
                // The grid's visible rows replace the stored list, so rows removed in the grid are
                // dropped here.
                _config.PaymentsMatch = _paymentsMatchGrid.VisibleRows.ToList();

                if (!new ConfigProvider().Save(_config))
                {
                    MessageDispatcher.Show("Erro ao gravar configuração.", Title, MessageButton.Ok, MessageImage.Error);
                    return;
                }

                // When a manager exists it is restarted in place. Otherwise the user is asked to
                // restart the application.
                if (_manager != null)
                    _manager.RestartManager();
                else
                    Restart();

                this.Destroy();
            }
            catch (Exception ex)
            {
                Log.Write("KeetaConfigUI.SaveConfig exception: " + ex.Message);
                MessageDispatcher.Show("Erro ao salvar configuração: " + ex.Message, Title, MessageButton.Ok, MessageImage.Error);
            }
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // A merchant ID is required only when the integration is active, so an inactive config
            // can be saved without one.
            if (_cbActivate.Active && !EnsureMerchantIdFilled())
            {
                return;
            }

            this.SaveConfig();
        }

        /// <summary>
        /// Tests the merchant ID currently typed, not the saved one, against the platform using the
        /// loaded config.
        /// </summary>
        private void OnTestConnectionClicked(XDctrButtonWT button)
        {
            if (!EnsureMerchantIdFilled())
            {
                return;
            }

            // A test starts only when no result is shown. After a result appears, further clicks
            // do nothing until the merchant ID is edited.
            if (_merchantTestResult.Child == null)
            {
                // Test, OK and exit are disabled during the test so the form cannot be saved or
                // closed while the background task is running.
                _btnTestConnection.Sensitive = false;
                FormButtonOK.Sensitive = false;
                FormButtonExit.Sensitive = false;
                if (_merchantTestResult.Child != null)
                    _merchantTestResult.Remove(_merchantTestResult.Child);

                _merchantTestResult.Add(_imgSpinner);

                _merchantTestResult.ShowAll();

                // TestConnection runs on a task, and the widget changes are posted through
                // Application.Invoke so that they happen on the GTK main loop thread.
                new Task(() =>
                {
                    bool result = KeetaManager.TestConnection(_txtMerchantId.Text, _config);
                    Application.Invoke((a, b) =>
                    {

                        if (_merchantTestResult.Child != null)
                            _merchantTestResult.Remove(_merchantTestResult.Child);

                        if (result)
                            _merchantTestResult.Add(_imgOk);
                        else
                            _merchantTestResult.Add(_imgNotOk);

                        _merchantTestResult.ShowAll();

                        // The buttons are re-enabled on either outcome.
                        _btnTestConnection.Sensitive = true;
                        FormButtonOK.Sensitive = true;
                        FormButtonExit.Sensitive = true;
                    });
                }).Start();

            }
        }

        /// <summary>
        /// Runs on the UI thread, so the form waits for the platform's answer.
        /// </summary>
        private void OnAssociateMerchantIdClicked(XDctrButtonWT button)
        {
            if (!EnsureMerchantIdFilled())
            {
                return;
            }

            // The user is asked before re-associating only when the entry equals the stored
            // MerchantId and the config is already marked as associated. A changed ID is
            // associated without asking.
            if (_config.MerchantId == _txtMerchantId.Text && _config.IsMerchantIdAlreadyAssociated)
            {
                if (MessageDG.ShowQuestionYesNo(this, Title, "O MerchantId já se encontra associado.\nDeseja associar novamente?") == MessageDG.MessageResponse.No)
                {
                    return;
                }
            }

            if (!KeetaManager.AssociatedMerchantIdOnPlatform(_txtMerchantId.Text, _config))
            {
                MessageDG.ShowExclamation(this, Title, "Não foi possível associar o merchantId");
                return;
            }

            // The flag is set on _config in memory only. It reaches storage through SaveConfig.
            _config.IsMerchantIdAlreadyAssociated = true;
            MessageDG.ShowSuccess(this, Title, "MerchantId foi associada com sucesso.");
        }

        /// <summary>
        /// Checks the prerequisites first. Items are then selected on a separate thread behind the
        /// waiting overlay, and any exception during selection becomes the error flag handled on
        /// the GTK thread.
        /// </summary>
        private void OnUploadItemsClicked(XDctrButtonWT button)
        {
            if (!CanUploadItems())
            {
                return;
            }

            _waiting.Start();

            new Thread(() =>
            {
                var error = false;
                List<ItemBE> items = null;
                try
                {
                    items = GetItemsToUpload();
                }
                catch
                {
                    error = true;
                }

                Application.Invoke((a, b) =>
                {
                    _waiting.Stop();
                    HandleUploadResult(error, items);
                });
            }).Start();
        }

        /// <summary>
        /// Refuses when there is no authenticated manager, when this platform's upload process is
        /// already registered with BackgroundProcessManager, or when the user declines the warning
        /// that online menu entries missing from the software will be deleted.
        /// </summary>
        private bool CanUploadItems()
        {
            if (_manager == null || !_manager.IsAuthenticated)
            {
                MessageDispatcher.Show("Não é possível atualizar produtos. Verifique a conexão com a " + Title + ".", Title, MessageButton.Ok, MessageImage.Warning);
                return false;
            }

            // Keeta and the other Open Delivery platforms use different upload process ids, so
            // only the matching one is checked.
            if (BackgroundProcessManager.Exists(_platform == OpenDeliveryPlatform.Keeta ? KeetaMenuService.UploadProcessId : OpenDeliveryMenuService.UploadProcessId))
            {
                MessageDispatcher.Show("O processo de cadastrar produtos já está em execução.", Title, MessageButton.Ok, MessageImage.Warning);
                return false;
            }

            if (MessageDG.ShowQuestionYesNo(this,Title,
                    "Ao executar esta função, todas as famílias, artigos e detalhes associados que estejam presentes no cardápio online e não façam parte do software XD serão eliminados.\nDeseja continuar?") != MessageDG.MessageResponse.Yes)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty list when either global list is missing. Items whose GroupId matches no
        /// family are dropped by the join.
        /// </summary>
        private List<ItemBE> GetItemsToUpload()
        {
            if (GlobalVars.GlobalListItemBE == null || GlobalVars.GlobalListItemGroups == null)
                return new List<ItemBE>();

            // An item is kept only if all of these hold: it is not discontinued, its KeyId neither
            // starts with "_" nor equals "9018", and it has no attributes. It must also be online,
            // either explicitly with AvailableOnline 1 or by inheriting with AvailableOnline 0
            // from an online family. So an item with AvailableOnline 0 in an offline family is
            // skipped, and any other AvailableOnline value excludes the item.
            return (from item in GlobalVars.GlobalListItemBE
                join family in GlobalVars.GlobalListItemGroups on item.GroupId equals family.Id
                select new { item, family })
                .Where(a => !a.item.Discontinued && !a.item.KeyId.StartsWith("_") && !a.item.AttributeInfo.HasAttributes &&
                            !a.item.KeyId.Equals("9018") &&
                            (a.item.AvailableOnline == 1 ||
                             (a.item.AvailableOnline == 0 && a.family.AvailableOnline)))
                .OrderBy(a => a.item.Description)
                .Select(a => a.item)
                .ToList();

        }

        /// <summary>
        /// Runs on the GTK thread after selection. An error or an empty selection is reported and
        /// stops the upload.
        /// </summary>
        private void HandleUploadResult(bool error, List<ItemBE> items)
        {
            if (error)
            {
                MessageDispatcher.Show("Ocorreu um erro ao selecionar os produtos para cadastrar.", Title, MessageButton.Ok, MessageImage.Error);
                return;
            }

            if (items.Count == 0)
            {
                MessageDispatcher.Show("Nenhum produto ativo encontrado para enviar.", Title, MessageButton.Ok, MessageImage.Warning);
                return;
            }

            // The upload uses the manager the factory returns for this platform rather than
            // _manager.
            OpenDeliveryPlatformFactory.CreateManager(_platform).UploadMenu(items);
        }

        /// <summary>
        /// Opens the new-payment dialog with the current matches, the config type name and the
        /// title. A non-null PaymentMatch afterwards means the user added an entry.
        /// </summary>
        private void OnAddPaymentClicked(XDctrButtonWT button)
        {
            var paymentMatchUi = new XRest.UI_Forms.Brazil.OpenDelivery.OpenDeliveryConfigNewPaymentUI(this, _config.PaymentsMatch, _config.GetType().Name, Title);

            if (paymentMatchUi.PaymentMatch != null)
            {
                _config.PaymentsMatch.Add(paymentMatchUi.PaymentMatch);
                // The list is re-sorted by method and then brand, and the grid is rebound to the
                // new list.
                _config.PaymentsMatch = _config.PaymentsMatch.OrderBy(x => x.PaymentMethod).ThenBy(x=> x.PaymentBrand).ToList();
                _paymentsMatchGrid.SetSource(_config.PaymentsMatch);
            }
        }

        /// <summary>
        /// Removes the row from the grid only. SaveConfig reads the grid's visible rows, so the
        /// removal takes effect on save.
        /// </summary>
        private void OnRemovePaymentClicked(XDctrButtonWT button)
        {
            _paymentsMatchGrid.RemoveSelectedRow();
        }

        /// <summary>
        /// The wording says "iniciar" when the integration is active and "terminar" when it is
        /// inactive. The application restarts only if the user answers Yes.
        /// </summary>
        private void Restart()
        {
            string action = "iniciar";
            if (!_cbActivate.Active)
            {
                action = "terminar";
            }

            if (MessageDG.ShowQuestionYesNo(this, Title, "Para " + action + " o serviço " + Title + " é necessário reiniciar a aplicação.\nReiniciar agora?") == MessageDG.MessageResponse.Yes)
            {
                Shutdown.RestartXD();
            }
        }

        /// <summary>
        /// An empty code is a wildcard shown as &lt;Qualquer&gt;. A known code is mapped through
        /// OpenDeliveryPaymentMatchTranslation, and an unknown code is shown as stored.
        /// </summary>
        private string PaymentTypeDisplayFormat(System.Data.DataRow line, XDctrGridViewColumn.Settings column)
        {
            string value = line["PaymentType"]?.ToString();
            if (string.IsNullOrEmpty(value))
            {
                return "<Qualquer>";
            }
            else
            {
                var type = OpenDeliveryPaymentMatchTranslation.GetTypes();
                if (type.ContainsKey(value))
                {
                    return type[value];
                }

                return value;
            }
        }
        /// <summary>
        /// Follows the same rule as PaymentTypeDisplayFormat, using the methods table.
        /// </summary>
        private string PaymentMethodDisplayFormat(System.Data.DataRow line, XDctrGridViewColumn.Settings column)
        {
            string value = line["PaymentMethod"]?.ToString();
            if (string.IsNullOrEmpty(value))
            {
                return "<Qualquer>";
            }
            else
            {
                var methodes = OpenDeliveryPaymentMatchTranslation.GetMethods();
                if (methodes.ContainsKey(value))
                {
                    return methodes[value];
                }

                return value;
            }
        }
        /// <summary>
        /// Brands have no translation table, so only the empty case is replaced.
        /// </summary>
        private string PaymentBrandDisplayFormat(System.Data.DataRow line, XDctrGridViewColumn.Settings column)
        {
            string value = line["PaymentBrand"]?.ToString();
            if (string.IsNullOrEmpty(value))
            {
                return "<Qualquer>";
            }
            return value;
        }

        /// <summary>
        /// Whitespace-only IDs count as missing. The warning is shown here, so callers only need to
        /// return.
        /// </summary>
        private bool EnsureMerchantIdFilled()
        {
            if (!string.IsNullOrWhiteSpace(_txtMerchantId.Text))
                return true;

            MessageDG.ShowExclamation(this, Title, "Necessário definir o MerchantId.\nPara obter o merchantId entre em contacto com o suporte.");
            return false;
        }
    }
}
