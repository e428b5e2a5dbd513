/*
 * Builds a modal, undecorated Pix settings dialog in GTK and keeps it in sync with one PixConfig
 * object loaded through a ConfigProvider. The constructor builds the widgets first and then fills
 * them from the stored configuration. The certificate import handler reads a .pfx file and opens
 * it with the typed key before copying it into the object. The save handler copies the widget
 * values back, including the URLs of the chosen bank entry. It then validates the object, saves it
 * as an insert or an update, and publishes it to GlobalVars.
 */
using Gtk;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil.Pix;
using RalnoRa.Utils;

using Color = Gdk.Color;

namespace XRest
{
    public partial class PixConfigUI : Dialog
    {
        private readonly Window _parentWindow;
        private int _width = RalnoRa.Utils.ViewUtils.scale(860);
        private int _height = RalnoRa.Utils.ViewUtils.scaleHeight(400);
        private Frame headerFrame;

        private CheckButton ckPixActive;
        private ComboBox cbPixKeyType;
        private Entry txtPixKey;

        private Entry txtName;
        private ComboBox cbBank;

        private Entry txtClientId;
        private Entry txtSecretId;

        private Entry txtCertificateKey;
        private CheckButton ckPixCertificate;
        private Label lbPixCertificateValidity;

        private PixConfig _pixConfig;
        private bool _isPixConfigNew;

        private readonly ConfigProvider _configProvider;

        public PixConfigUI(Window parent) 
        {
            this.Decorated = false;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            // The parent is kept in _parentWindow as well as set as TransientFor. The dialog
            // itself is centered on the parent and blocks input to it while open.
            _parentWindow = parent;
            _configProvider = new ConfigProvider();
            // MyBuild must run before LoadConfig, because LoadConfig writes into the entries and
            // combos that MyBuild creates. In the other order those fields would still be null.
            MyBuild();
            LoadConfig();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list is ready when MyBuild
        /// fills cbBank. The position of an entry in this list is its index in cbBank. For example,
        /// Active 0 selects the entry with code 341, and -1 means no bank is selected.
        /// </summary>
        private readonly System.Collections.Generic.List<PixBankConfig> _listPixBankConfig =
         new System.Collections.Generic.List<PixBankConfig>()
         {
            new PixBankConfig(341, "Itaú Unibanco SA",
                                "https://secure.api.itau/pix_recebimentos/v2",
                                "https://sts.itau.com.br/api/oauth/token")
         };

        /// <summary>
        /// The layout is one vertical box placed on a Fixed container that carries the skin
        /// background. It holds the title, a framed block of label/field rows, and a button row
        /// packed at the bottom.
        /// </summary>
        private void MyBuild() {
            this.SetSizeRequest(_width, _height);
            VBox vBox = new VBox();
            vBox.BorderWidth = 10;
            vBox.SetSizeRequest(_width - 5, _height);
            Fixed aFixo = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(aFixo, _width, _height);

            var labelTitle = new Label("Configurações Pix");

            SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H1);

            headerFrame = new Frame("Dados Pix");
            // The frame's first child is the label widget created from the "Dados Pix" caption.
            // The as-cast gives that label to the font helper.
            SkinUtilsUI.Font.SetLabelFont(headerFrame.Children[0] as Label, true, SkinUtilsUI.Font.FontSize.H2);
            VBox headerVBox = new VBox();

            Label labelPixActive = new Label("Ativo");
            labelPixActive.Xalign = 0;
            labelPixActive.WidthRequest = ViewUtils.scale(110);
            ckPixActive = new CheckButton();

            HBox hBoxPixCertificate = new HBox();
            hBoxPixCertificate.PackStart(labelPixActive, false, false, 5);
            hBoxPixCertificate.PackStart(ckPixActive, false, false, 5);
            headerVBox.PackStart(hBoxPixCertificate, false, true, 5);

            Label labelPixType = new Label("Tipo de chave pix");
            labelPixType.Xalign = 0;
            labelPixType.WidthRequest = ViewUtils.scale(110);
            // The combo lists the key type names in the order returned by PixKeyTypeHelper.
            // LoadConfig and BtSave_Clicked convert between this index and PixKeyType by a plain
            // int cast, so that order must match the enum's numeric values.
            cbPixKeyType = new ComboBox(PixKeyTypeHelper.GetPixTypeNames());
            cbPixKeyType.WidthRequest = ViewUtils.scale(200);

            Label labelPixKey = new Label("Chave Pix");
            labelPixKey.Xalign = 0;
            labelPixKey.WidthRequest = ViewUtils.scale(60);
            txtPixKey = new Entry();
            txtPixKey.HasFrame = true;
            txtPixKey.WidthRequest = ViewUtils.scale(250);

            HBox hBoxPixTypeKey = new HBox();
            hBoxPixTypeKey.PackStart(labelPixType, false, false, 5);
            hBoxPixTypeKey.PackStart(cbPixKeyType, false, false, 5);
            hBoxPixTypeKey.PackStart(labelPixKey, false, false, 5);
            hBoxPixTypeKey.PackStart(txtPixKey, false, false, 5);

            headerVBox.PackStart(hBoxPixTypeKey, false, true, 5);

            Label labelMerchantName = new Label("Merchant Name");
            labelMerchantName.Xalign = 0;
            labelMerchantName.WidthRequest = ViewUtils.scale(110);
            txtName = new Entry();
            txtName.WidthRequest = ViewUtils.scale(530);
            HBox hBoxPixName = new HBox();
            hBoxPixName.PackStart(labelMerchantName, false, true, 5);
            hBoxPixName.PackStart(txtName, false, false, 5);
            headerVBox.PackStart(hBoxPixName, false, true, 5);

            Label labelPixBankCode = new Label("Banco");
            labelPixBankCode.Xalign = 0;
            labelPixBankCode.WidthRequest = ViewUtils.scale(110);
            cbBank = new ComboBox(_listPixBankConfig.Select(x => x.Code + " - " + x.Name).ToArray());
            cbBank.WidthRequest = ViewUtils.scale(200);
            HBox hBoxPixBankCode = new HBox();
            hBoxPixBankCode.PackStart(labelPixBankCode, false, false, 5);
            hBoxPixBankCode.PackStart(cbBank, false, false, 5);
            headerVBox.PackStart(hBoxPixBankCode, false, true, 5);

            Label labelPixClientId = new Label("Client Id");
            labelPixClientId.Xalign = 0;
            labelPixClientId.WidthRequest = ViewUtils.scale(110);
            txtClientId = new Entry();
            txtClientId.WidthRequest = ViewUtils.scale(200);

            Label labelPixSecretId = new Label("Secret Id");
            labelPixSecretId.Xalign = 0;
            labelPixSecretId.WidthRequest = ViewUtils.scale(60);
            txtSecretId = new Entry();
            // Hiding the text makes the entry show the bullet character for each typed character.
            // The same is done for the certificate key entry.
            txtSecretId.Visibility = false;
            txtSecretId.InvisibleChar = '\u25CF';
            txtSecretId.WidthRequest = ViewUtils.scale(250);

            HBox hBoxPixSecretRow = new HBox();
            hBoxPixSecretRow.PackStart(labelPixClientId, false, false, 5);
            hBoxPixSecretRow.PackStart(txtClientId, false, false, 5);
            hBoxPixSecretRow.PackStart(labelPixSecretId, false, false, 5);
            hBoxPixSecretRow.PackStart(txtSecretId, false, false, 5);
            headerVBox.PackStart(hBoxPixSecretRow, false, true, 5);

            Label labelPixCertificateKey = new Label("Chave");
            labelPixCertificateKey.Xalign = 0;
            labelPixCertificateKey.WidthRequest = ViewUtils.scale(110);
            txtCertificateKey = new Entry();
            txtCertificateKey.Visibility = false;
            txtCertificateKey.InvisibleChar = '\u25CF';
            txtCertificateKey.WidthRequest = ViewUtils.scale(200);

            XDctrButtonWT btnCertificationPixFinder = new XDctrButtonWT();
            btnCertificationPixFinder.Text = "Importar Certificado Pix...";
            btnCertificationPixFinder.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtnCertificationPixFinder_Clicked);

            ckPixCertificate = new CheckButton();
            // The check box is not user-editable. It only reflects whether a certificate was
            // loaded, as set by LoadCertificateInfo.
            ckPixCertificate.Sensitive = false;
            lbPixCertificateValidity = new Label("Sem certificado");
            lbPixCertificateValidity.Xalign = 0;
            lbPixCertificateValidity.WidthRequest = ViewUtils.scale(300);

            HBox hBoxPixCertificateRow = new HBox();
            hBoxPixCertificateRow.PackStart(labelPixCertificateKey, false, false, 5);
            hBoxPixCertificateRow.PackStart(txtCertificateKey, false, false, 5);
            hBoxPixCertificateRow.PackStart(btnCertificationPixFinder, false, false, 5);
            hBoxPixCertificateRow.PackStart(ckPixCertificate, false, false, 5);
            hBoxPixCertificateRow.PackStart(lbPixCertificateValidity, false, false, 5);
            headerVBox.PackStart(hBoxPixCertificateRow, false, true, 5);

            headerFrame.Add(headerVBox);
            SkinUtilsUI.Font.SetLabelsFont(new Label[] {
                    labelMerchantName,
                    labelPixActive,
                    labelPixBankCode,

                    labelPixKey,
                    labelPixType, lbPixCertificateValidity,

                    labelPixClientId,
                    labelPixSecretId,

                    labelPixCertificateKey
                }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            HBox hBoxButtons = new HBox();
            XDctrButtonWT btSave = new XDctrButtonWT(ButtonType.Save);
            btSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtSave_Clicked);
            XDctrButtonWT btExit = new XDctrButtonWT(ButtonType.Leave);
            btExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtExit_Clicked);
            // PackEnd places the first packed widget at the far end. Save therefore sits at the
            // right edge and Exit to its left, separated by 5 pixels of padding.
            hBoxButtons.PackEnd(btSave, false, false, 0);
            hBoxButtons.PackEnd(btExit, false, false, 5);

            vBox.PackStart(labelTitle, false, true, 5);
            vBox.PackStart(headerFrame, true, true, 5);
            vBox.PackEnd(hBoxButtons, false, true, 5);

            aFixo.Put(vBox, 0, 0);
            // ShowAll is called once the whole tree is attached, so every widget built above
            // becomes visible together.
            this.VBox.Add(aFixo);
            this.ShowAll();
        }

        protected void BtnCertificationPixFinder_Clicked(XRest.XDctrButtonWT button)
        {

            // The key is required before the file dialog opens, because the pfx can only be opened
            // with its password.
            if (string.IsNullOrEmpty(txtCertificateKey.Text))
            {
                MessageDG.ShowExclamation(this, "Info", "Indique a senha do certificado antes da importação");
                return;
            }
            FileChooserDialog aFileChooser = new FileChooserDialog("Certificado", this,
                       FileChooserAction.Open,
                       ("Cancelar"), ResponseType.Cancel,
                       ("Selecionar"), ResponseType.Accept);

            FileFilter ff = new FileFilter();
            // The filter only limits which files the chooser lists. The content is checked when
            // the bytes are opened as a certificate below.
            ff.Name = "pfx";
            ff.AddPattern("*.pfx");
            aFileChooser.AddFilter(ff);

            try
            {
                if (aFileChooser.Run() == (int)ResponseType.Accept)
                {
                    // The whole file is read into memory. These same bytes are later
                    // Base64-encoded into the configuration, not a path to the file.
                    var certificateBytes = File.ReadAllBytes(aFileChooser.Filename);
                    // The pfx is opened with the typed key before anything is assigned, so an
                    // unopenable file leaves the current certificate untouched.
                    var probeCertificate = new X509Certificate2(certificateBytes, txtCertificateKey.Text);
                    probeCertificate.Reset();
                    // The certificate cache is cleared before the new bytes are assigned, so the
                    // Certificate property below builds from the new data.
                    RalnoRa.Entities.Brazil.Pix.PixConfig.ResetCertificateCache();
                    _pixConfig.CertificateKey = txtCertificateKey.Text; //store certificate key 
                    _pixConfig.CertificateBase64 = Convert.ToBase64String(certificateBytes);
                    // The serial number is cleared together with the new bytes, so no serial from
                    // the previous certificate stays paired with them.
                    _pixConfig.CertificateSerialNumber = null;
                    // Reading Certificate opens the pfx with the stored key; a wrong password
                    // surfaces as a CryptographicException and is reported as a key problem. The
                    // file was opened above before assignment, so a wrong password does not
                    // reach _pixConfig.
                    LoadCertificateInfo(_pixConfig.Certificate);
                }
            }
            catch (System.Security.Cryptography.CryptographicException ex1)
            {
                RalnoRa.Utils.Log.Write(ex1);
                MessageDG.ShowError(this, "Erro", "Verifique se a chave está correta.");
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                MessageDG.ShowError(this, "Erro", ex.Message);
            }
            finally
            {
                // The chooser is destroyed in every outcome: accept, cancel, or an exception from
                // reading or opening the file.
                aFileChooser.Destroy();
            }
        }

        /// <summary>
        /// The stored configuration (a new one while none is stored) shown in the widgets.
        /// </summary>
        private void LoadConfig()
        {
            _pixConfig = new PixConfig();
            // Get fills the passed object in place. A false result marks the configuration as new,
            // and that flag is later passed to Save to choose between inserting and updating.
            _isPixConfigNew = !_configProvider.Get(_pixConfig);
            ckPixActive.Active = _pixConfig.Active;
            txtName.Text = _pixConfig.MerchantName ?? "";
            // FindIndex returns -1 when the stored BankCode matches no list entry, which leaves
            // the bank combo with no selection.
            cbBank.Active = _listPixBankConfig.FindIndex(IsConfiguredBank);
            txtClientId.Text = _pixConfig.ClientId ?? "";
            txtSecretId.Text = _pixConfig.ClientSecret ?? "";
            // With no stored key, -1 clears the type selection. Otherwise the enum value becomes
            // the combo index.
            cbPixKeyType.Active = _pixConfig.PixKey == null ? -1 : (int)_pixConfig.PixKey.Type;
            txtPixKey.Text = _pixConfig.PixKey?.Key ?? "";
            txtCertificateKey.Text = _pixConfig.CertificateKey ?? "";
            // When no certificate can be built, LoadCertificateInfo changes nothing. The label
            // then keeps its initial "Sem certificado" text and the check box stays unchecked.
            LoadCertificateInfo(_pixConfig.Certificate);
        }

        /// <summary>
        /// Marks the certificate as present and shows its expiry date. The date turns red when the
        /// expiry falls in the current month or earlier, and green otherwise.
        /// </summary>
        private void LoadCertificateInfo(X509Certificate2 cert)
        {
            if (cert != null)
            {
                ckPixCertificate.Active = true;
                lbPixCertificateValidity.Text = $"Certificado Pix - Válido até {cert.NotAfter:d}";

                // Only year and month are compared, not the day. For example, on 10 June a
                // certificate ending 30 June is shown in red, while one ending 1 July is shown in
                // green.
                if (cert.NotAfter.Year < DateTime.Now.Year ||
                    (cert.NotAfter.Year == DateTime.Now.Year && cert.NotAfter.Month <= DateTime.Now.Month))
                {
                    lbPixCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                }
                else
                {
                    lbPixCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                }
            }
        }

        protected void BtSave_Clicked(XRest.XDctrButtonWT button)
        {
            try
            {
                // ElementAtOrDefault turns an out-of-range index, such as -1 for no selection,
                // into null instead of throwing. That null is caught by the check below.
                var bankConfig = _listPixBankConfig.ElementAtOrDefault(cbBank.Active);

                if (bankConfig == null)
                {
                    MessageDG.ShowExclamation(this, "Alerta",
                        "Configuração do banco (Instituição Financeira) não encontrada/inválida.");
                    return;
                }

                // Every field is copied into _pixConfig before validation. If validation fails,
                // the in-memory object still holds the edited values while the stored copy stays
                // unchanged.
                _pixConfig.Active = ckPixActive.Active;
                _pixConfig.MerchantName = txtName.Text;
                _pixConfig.BankCode = bankConfig.Code;
                _pixConfig.BaseUrl = bankConfig.BaseUrl;
                _pixConfig.AuthUrl = bankConfig.AuthUrl;
                _pixConfig.ClientId = txtClientId.Text;
                _pixConfig.ClientSecret = txtSecretId.Text;
                // The selected combo index is cast back to PixKeyType, which is the reverse of the
                // cast in LoadConfig.
                _pixConfig.PixKey = new PixKey((PixKeyType)cbPixKeyType.Active, txtPixKey.Text);
                _pixConfig.CertificateKey = txtCertificateKey.Text;

                string validateMessage;
                if (!_pixConfig.Validate(out validateMessage))
                {
                    MessageDG.ShowExclamation(this, "Erro",
                        validateMessage);

                    return;
                }

                // Nothing is shown when Save returns false. The success steps run only when it
                // returns true.
                if (_configProvider.Save(_pixConfig, _isPixConfigNew))
                {
                    // After the first successful save, the object exists in storage, so later
                    // saves from this dialog are sent as updates.
                    _isPixConfigNew = false;
                    // The cache is reset before the object is published globally, so later users
                    // of GlobalPixConfig build the certificate from the saved data.
                    RalnoRa.Entities.Brazil.Pix.PixConfig.ResetCertificateCache();
                    GlobalVars.GlobalPixConfig = _pixConfig;
                    MessageDG.ShowSuccess(this, "Sucesso", "Configurações salvas com sucesso");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, "Erro", ex.Message);
            }
        }

        protected void BtExit_Clicked(XRest.XDctrButtonWT button)
        {
            // Closing the dialog discards any unsaved edits. Only BtSave_Clicked writes to the
            // provider or to GlobalVars.
            Destroy();
        }

        /// <summary>
        /// This predicate reads _pixConfig, so it is only meaningful after LoadConfig has loaded
        /// that object.
        /// </summary>
        private bool IsConfiguredBank(PixBankConfig x)
        {
            return x.Code == _pixConfig.BankCode;
        }

    }
}
