/*
 * Edits the Guita account settings: token, client id and secret key. The constructor builds the
 * modal dialog, then reads the stored config and shows its decrypted values. Save passes the typed
 * values through validation, an internet check and a test call with the token before encrypting
 * and storing them. On the first successful save it also creates a GUITA payment type, and any
 * successful save restarts the application. Exit closes the dialog without storing anything.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Entities.Guita;
using RalnoRa.Business.Guita;
using RalnoRa.Entities;
using Framework = RalnoRa.Framework;

namespace XRest.UI_Dialog
{
    public class GuitaConfigUI : Dialog
    {
        private Gtk.Window _parentWindow;
        private Frame headerFrame;
        private Entry txtToken;
        private Entry txtClientId;
        private Entry txtSecretKey;

        /// <summary>
        /// Replaced on load and again on save. After EncryptConfigValues it holds the encrypted
        /// values, not the typed ones.
        /// </summary>
        private GuitaPaymentConfig _guitaPaymentConfig;
        /// <summary>
        /// True when the provider found no stored config. It decides between insert and update in
        /// Save and whether the payment type is created.
        /// </summary>
        private bool _isGuitaConfigNew;

        private readonly ConfigProvider _configProvider;


        private int _width = ViewUtils.scale(750);
        private int _height = ViewUtils.scaleHeight(300);

        /// <summary>
        /// MyBuild must run before LoadConfig, because LoadConfig writes into the entry widgets
        /// that MyBuild creates.
        /// </summary>
        public GuitaConfigUI(Window parent)
        {
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            _parentWindow = parent;

            _configProvider = new ConfigProvider();

            MyBuild();

            LoadConfig();
        }

        /// <summary>
        /// Lays out a title, a frame with a token row and a client id and secret key row, and a
        /// button row packed at the bottom. All of it sits in a Fixed container with the skin
        /// background.
        /// </summary>
        private void MyBuild()
        {
            SetSizeRequest(_width, _height);
            VBox vbxContent = new VBox();
            vbxContent.BorderWidth = 10;
            vbxContent.SetSizeRequest(_width-5, _height);

            Fixed fixedContainer = new Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, _width, _height);

            Label label = new Label($"Configurações Guita");
            SkinUtilsUI.Font.SetLabelFont(label, true, SkinUtilsUI.Font.FontSize.H1);

            headerFrame = new Frame("Dados Da Conta Guita");
            // The frame's first child is its title label, which gets the H2 font here.
            SkinUtilsUI.Font.SetLabelFont(headerFrame.Children[0] as Label, true, SkinUtilsUI.Font.FontSize.H2);
            VBox vbxHeader = new VBox();

            var lblToken = new Label("Token");
            lblToken.Xalign = 0;
            lblToken.WidthRequest = ViewUtils.scale(110);
            txtToken = new Entry();
            txtToken.WidthRequest = ViewUtils.scale(530);

            HBox hbxToken = new HBox();
            hbxToken.PackStart(lblToken, false, true, 5);
            hbxToken.PackStart(txtToken, false, false, 5);

            vbxHeader.PackStart(hbxToken, false, true, 5);
           

            var lblClientId = new Label("Client Id");
            lblClientId.Xalign = 0;
            lblClientId.WidthRequest = ViewUtils.scale(110);
            txtClientId = new Entry();
            txtClientId.WidthRequest = ViewUtils.scale(200);

            var lblSecretKey = new Label("Secret Key ");
            lblSecretKey.Xalign = 0;
            lblSecretKey.WidthRequest = ViewUtils.scale(80);
            txtSecretKey = new Entry();
            txtSecretKey.WidthRequest = ViewUtils.scale(230);
            

            HBox hbxKeyDetailsRow = new HBox();
            hbxKeyDetailsRow.PackStart(lblClientId, false, false, 5);
            hbxKeyDetailsRow.PackStart(txtClientId, false, false, 5);
            hbxKeyDetailsRow.PackStart(lblSecretKey, false, false, 5);
            hbxKeyDetailsRow.PackStart(txtSecretKey, false, false, 5);

            vbxHeader.PackStart(hbxKeyDetailsRow, false, true, 5);

            headerFrame.Add(vbxHeader);

            SkinUtilsUI.Font.SetLabelsFont(new[] { lblToken, lblClientId, lblSecretKey},
                                           false, SkinUtilsUI.Font.FontSize.Paragraph1);

            HBox hboxButtons = new HBox();
            
            XDctrButtonWT btnSave = new XDctrButtonWT(ButtonType.Save);
            btnSave.Clicked += BtSave_Clicked;

            XDctrButtonWT btnExit = new XDctrButtonWT(ButtonType.Exit);
            btnExit.Clicked += this.BtExit_Clicked;

            // PackEnd places the first packed widget at the far end, so Save sits rightmost and
            // Exit sits to its left.
            hboxButtons.PackEnd(btnSave, false, false, 0);
            hboxButtons.PackEnd(btnExit, false, false, 5);

            vbxContent.PackStart(label, false, true, 5);
            vbxContent.PackStart(headerFrame, true, true, 5);
            vbxContent.PackEnd(hboxButtons, false, true, 5);
            fixedContainer.Put(vbxContent, 0,0);
            this.VBox.Add(fixedContainer);
            this.ShowAll();
        }

        /// <summary>
        /// A failure is logged and shown but the dialog stays open, with the entries as they were.
        /// _isGuitaConfigNew then keeps its default value of false.
        /// </summary>
        private void LoadConfig()
        {
            try
            { 
                _guitaPaymentConfig = new GuitaPaymentConfig();
                // Get fills the passed object from storage and returns false when nothing is
                // stored, which marks the config as new.
                _isGuitaConfigNew = !_configProvider.Get(_guitaPaymentConfig);
                LoadConfigValues(_guitaPaymentConfig);                
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, $"Verificar as configurações", ex.Message);
            }
        }


        /// <summary>
        /// Runs the checks in order and stops at the first one that fails. Validation failures, a
        /// missing internet connection and API errors are shown to the user, while exceptions are
        /// only logged, and every failure returns false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveConfiguration(AccessAccount accessAccount)
        {
            try
            {
                _guitaPaymentConfig = new GuitaPaymentConfig 
                {
                    Token = accessAccount.Token,
                    ClientId = accessAccount.ClientId,
                    SecretKey = accessAccount.SecretKey
                };           
                
                if (!_guitaPaymentConfig.Validate(out string message))
                {
                    MessageDG.ShowExclamation(this, "Erro", message);
                    return false;
                }

                if (!NetworkUtils.CheckForInternetConnection(true))
                {
                    await System.Threading.Tasks.Task.Delay(500);
                    Framework.MessageDispatcher.Show("Certifique-se de estar conectado à internet.", Language.Translate(63),
                                                     Framework.MessageButton.OK, Framework.MessageImage.Warning);
                    return false;
                }
                
                // The token is tested while still plain text, so this test must come before the
                // encryption below.
                if (!await CheckApiConnectionValidity(_guitaPaymentConfig.Token))
                    return false;

                // Encrypts the fields in place, so the provider stores only encrypted values.
                EncryptConfigValues(_guitaPaymentConfig, true);

                // A failed save returns false. The payment type is created only on the first
                // successful save, and its own result is not checked.
                if (_configProvider.Save(_guitaPaymentConfig, _isGuitaConfigNew))
                {
                    if (_isGuitaConfigNew)
                    {
                        CreateMethodPayment();
                    }

                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the entries as typed. On failure it adds no message of its own, since
        /// SaveConfiguration has already reported any check it rejected.
        /// </summary>
        protected async void BtSave_Clicked(XDctrButtonWT button)
        {
            AccessAccount accessAccount = new AccessAccount
            {
                Token = txtToken.Text,
                ClientId = txtClientId.Text,
                SecretKey = txtSecretKey.Text
            };
            var saveStatus = await SaveConfiguration(accessAccount);
            
            var title = "GUITA";
            if (saveStatus)
            {
                Framework.MessageDispatcher.Show($"Dados de configuração cadastrado com sucesso. Para o serviço {title}" +
                                                 " é necessário reiniciar a aplicação.\nO sistema ira reiniciar", title, 
                                                 Framework.MessageButton.OK, Framework.MessageImage.Information);
                // The flags and fields need no reset after a save, because the application
                // restarts here.
                Shutdown.RestartXD();
            }
        }

        /// <summary>
        /// Closes the dialog without saving anything.
        /// </summary>
        protected void BtExit_Clicked(XDctrButtonWT button)
        {
            Destroy();
        }

        /// <summary>
        /// The suggested next id serves as both Id and SortOrder, so a suggested id of 7 gives a
        /// payment type with Id 7 and SortOrder 7. It is saved as a new record.
        /// </summary>
        private bool CreateMethodPayment()
        {
            var xPaymentTypeProvider = new PaymentTypeProvider();
            var paymentTypeBE = new PaymentTypeBE();
            var currentId = xPaymentTypeProvider.GetNextSugestedId();

            var description = "GUITA";
            var paymentMechanism = "GA";

            paymentTypeBE.Id = currentId;
            paymentTypeBE.Description = description;
            paymentTypeBE.RequiresExchange = false;
            paymentTypeBE.SendToCheckingAccount = false;
            paymentTypeBE.Inactive = false;
            paymentTypeBE.VisibleDelivery = true;
            paymentTypeBE.Group = 2;
            paymentTypeBE.CurrencyId = 1;
            paymentTypeBE.SortOrder = currentId;
            paymentTypeBE.PaymentMechanism = paymentMechanism;

            return xPaymentTypeProvider.Save(paymentTypeBE, true);
        }

        /// <summary>
        /// Uses SolroMex.Number as the key in both directions, so Decrypt reverses what Encrypt
        /// stored.
        /// </summary>
        private string EncryptOrDecrypt(string input, bool encrypt)
        {
            return encrypt ? 
                SimpleCrypt.Encrypt(input, SolroMex.Number) : 
                SimpleCrypt.Decrypt(input, SolroMex.Number);
        }

        /// <summary>
        /// The later decrypting assignments replace the raw values, so the entries end up showing
        /// decrypted text.
        /// </summary>
        private void LoadConfigValues(GuitaPaymentConfig config)
        {
            txtToken.Text = config.Token;
            txtClientId.Text = config.ClientId;
            txtSecretKey.Text = config.SecretKey;

            txtToken.Text = EncryptOrDecrypt(config.Token, false);
            txtClientId.Text = EncryptOrDecrypt(config.ClientId, false);
            txtSecretKey.Text = EncryptOrDecrypt(config.SecretKey, false);
        }

        /// <summary>
        /// Changes the passed config in place; encrypt false would decrypt it instead.
        /// </summary>
        private void EncryptConfigValues(GuitaPaymentConfig config, bool encrypt)
        {
            config.Token = EncryptOrDecrypt(config.Token, encrypt);
            config.ClientId = EncryptOrDecrypt(config.ClientId, encrypt);
            config.SecretKey = EncryptOrDecrypt(config.SecretKey, encrypt);
        }

        /// <summary>
        /// Any non-null ErrorMessage from the test call is shown as a warning and returns false. A
        /// null ErrorMessage counts as a valid connection.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CheckApiConnectionValidity(string token)
        {
            var apiManager = new ApiManager();
            LocationResponse locationResponse = await apiManager.TestGuitaConnection(token);
            
            if (locationResponse.ErrorMessage != null)
            {
                Framework.MessageDispatcher.Show($"{locationResponse.ErrorMessage}", Language.Translate(63),
                                                 Framework.MessageButton.OK, Framework.MessageImage.Warning);
                return false;
            }
            
            return true;
        }
    }
}
