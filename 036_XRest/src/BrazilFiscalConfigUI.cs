/*
 * Builds a modal GTK dialog for the Brazilian fiscal settings of the current terminal. It covers
 * issuer identification and address, plus tabs for NFCe, NFe, NFSe, SAT and MEI. The constructor
 * reads each config entity through ConfigProvider, builds and wires the widgets, then copies the
 * entity values into them. The Save button reverses that: it copies widget values back, validates
 * them and persists each section in a fixed order. Activation flags live in two places: the NFCe
 * entity carries its own Active flag, while the NFe, NFSe, SAT and MEI flags live in
 * IniFile.TerminalConfiguration and are saved through TerminalProvider. Toggle handlers keep NFCe,
 * SAT and MEI mutually exclusive on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Utils;
using RalnoRa;
using RalnoRa.Business.Brazil.NFe.Base;
using RalnoRa.Entities.Brazil.NFe;
using Window = Gtk.Window;
using RalnoRa.Framework;

namespace XRest
{
    /// <summary>
    /// The private fields hold both the loaded config entities and the widgets that edit them. The
    /// save methods change those entities in place, so after a save that runs to the end, the
    /// entities match what is on screen.
    /// </summary>
    public class BrazilFiscalConfigUI : Dialog
    {
        /// <summary>
        /// Scaled dialog size. MyBuild applies it to the window and to the root VBox, and paints
        /// the Fixed background to the same size.
        /// </summary>
        private int _width = ViewUtils.scale(900);
        private int _height = ViewUtils.scaleHeight(700);
        /// <summary>
        /// Writes the config entities (fiscal, NFCe, NFe, NFSe and SAT) during saves. LoadVars does
        /// its reads through a separate ConfigProvider instance of its own.
        /// </summary>
        private readonly ConfigProvider _provider = new ConfigProvider();
        /// <summary>
        /// Terminal settings are saved through this provider, built on a clone of the current
        /// database object and kept apart from _provider. Every save method that changes a flag on
        /// IniFile.TerminalConfiguration calls it afterwards.
        /// </summary>
        private readonly TerminalProvider _terminalProvider = new TerminalProvider(Db.CurrentDatabase.Clone());
        /// <summary>
        /// Issuer identification and address shared by all document types. SaveGlobalConfigs fills
        /// it from the header widgets, stores it and publishes it through GlobalVars.
        /// </summary>
        private BrazilFiscalConfigBE _fiscalConfig;
        /// <summary>
        /// NFCe settings are looked up per terminal: LoadVars sets SecondaryId to the terminal
        /// number before the read.
        /// </summary>
        private NFCeConfigBE _nfce;
        private NFeConfigBE _nfe;
        private NFSeConfigBE _nfse;
        /// <summary>
        /// LoadVars creates this with the terminal configuration id before reading and ignores
        /// whether the read found anything. So SAT has no new-record flag, and SaveSAT calls Save
        /// with the entity alone.
        /// </summary>
        private SatConfigBE _sat;

        /// <summary>
        /// Created lazily on the first AC signature request and reused on later clicks.
        /// </summary>
        private TorveVoServiceManager _torvevoServiceManager;
        /// <summary>
        /// The two status buttons pass these managers to OnCheckServiceButtonClicked. LoadVars
        /// creates both before MyBuild wires the buttons.
        /// </summary>
        private NFeManager _nfeManager;
        private NFCeManager _nfceManager;

        /// <summary>
        /// Passed to _provider.Save to say whether LoadVars found a stored fiscal config; true
        /// means no stored record was found.
        /// </summary>
        private bool _isFiscalConfigNew;

        /// <summary>
        /// Each document tab keeps its detail fields inside one of these frames. An activation
        /// toggle can then enable or disable a whole section by switching the Sensitive flag of a
        /// single frame.
        /// </summary>
        private Frame bottomNFCeFrame;
        private Frame bottomNFeFrame;
        private Frame bottomNFSeFrame;
        private Frame bottomSATFrame;
        private Frame headerFrame;

        /// <summary>
        /// Identification entries. txtCPFOrCNPJ and txtXNome are editable only when the licence has
        /// no client VAT, and SaveGlobalConfigs reads neither of them: the CPF/CNPJ stored comes
        /// from the loaded config.
        /// </summary>
        private Entry txtCPFOrCNPJ;
        private Entry txtXNome;
        private EntryXD txtIE;
        /// <summary>
        /// _cbUFCodes lists states in the enumeration order of BrazilFiscalConfigBE.UFCodes. The
        /// handlers and SaveGlobalConfigs turn a combo index back into a state by calling ElementAt
        /// on the same dictionary. _cbMunicipalCodes is refilled whenever the state changes.
        /// </summary>
        private ComboBox _cbUFCodes;
        private ComboBox _cbMunicipalCodes;
        private Entry txtXLgr;
        private EntryXD txtNro;
        private Entry txtXCpl;
        private Entry txtXBairro;
        private Entry txtXMun;
        private Entry txtCEP;
        private Entry txtFone;
        /// <summary>
        /// Index i of this combo stands for tax regime code i + 1, both when loading and when
        /// saving.
        /// </summary>
        private ComboBox _cbCRT;

        // HBox NFCe
        private CheckButton ckNFCeButtonActive;
        /// <summary>
        /// The offline, technical-responsible and contingency options, together with the
        /// environment and QR code combos, stay disabled until the NFCe activation box is ticked.
        /// </summary>
        private CheckButton ckNFCeButtonOfflineEnabled;
        private CheckButton ckNFCeButtonTechRespEnabled;
        private CheckButton ckNFCeButtonContingencyEnabled;
        private ComboBox cbNFCeAmbientType;
        private ComboBox cbNFCeQRCodeVersion;
        /// <summary>
        /// CSC and CIdToken are checked by Validate(NFCeConfigBE) only when NFCe is being
        /// activated. With NFCe off, any text is stored as typed after trimming.
        /// </summary>
        private Entry txtNFCeCSC;
        private Entry txtNFCeBackup;
        private Entry txtNFCeTimeout;
        private Entry _entryNfceResponsible;
        private EntryXD txtNFCeCIdToken;

        /// <summary>
        /// Indicator that the user cannot tick. The certificate load paths tick it and put the
        /// certificate type and expiry date in lbNFCeCertificateValidity.
        /// </summary>
        private CheckButton ckNFCeCertificate;
        private Entry txtNFCeCertificateKey;
        private Label lbNFCeCertificateValidity;
        /// <summary>
        /// True until the first successful SaveNFCe, so only the first save is flagged new to the
        /// provider.
        /// </summary>
        private bool _isNFCeNew;
        /// <summary>
        /// Enabled only while NFCe is active. A click runs the status check of _nfceManager.
        /// </summary>
        private XDctrButtonWT _nfceCheckServiceStatusButton;

        // HBox NFe
        private CheckButton ckNFeButtonActive;
        private CheckButton ckNFeButtonTechRespEnabled;
        private ComboBox cbNFeAmbientType;
        private Entry txtNFeBackup;
        private Entry txtNFeResponsible;
        private Entry txtNFeTimeout;
        private CheckButton cbNFeCertificate;
        private Entry txtNFeCertificateKey;
        private Label lbNFeCertificateValidity;
        /// <summary>
        /// Same role as _isNFCeNew, for the NFe entity.
        /// </summary>
        private bool _isNFeNew;
        private XDctrButtonWT _nfeCheckServiceStatusButton;

        // HBox NFSe
        private CheckButton ckNFSeButtonActive;
        /// <summary>
        /// Environment combo for NFSe. Index 0 is production and index 1 homologation, stored as
        /// index + 1.
        /// </summary>
        private ComboBox cbNFSeAmbientType;
        private Entry txtNFSeIM;
        private Entry txtNFSeBackup;
        private Entry txtNFSeTimeout;
        private CheckButton cbNFSeCertificate;
        private Entry txtNFSeCertificateKey;
        private Label lbNFSeCertificateValidity;
        /// <summary>
        /// Same role as _isNFCeNew, for the NFSe entity.
        /// </summary>
        private bool _isNFSeNew;

        // HBox SAT
        private CheckButton ckSATButtonActive;
        /// <summary>
        /// Folder for SAT XML files, filled by typing or through the folder chooser wired to
        /// satFolderFinder.
        /// </summary>
        private Entry txtSATXmlPath;
        private Entry txtSATCompositeKey;
        /// <summary>
        /// Enabled when no AC signature is stored yet, or when the typed serial differs from the
        /// saved one. A successful generation disables it again.
        /// </summary>
        private XDctrButtonWT btnGenerateAcSignature;
        private Entry txtSATActivationCode;
        private Entry txtSATNumSerie;
        /// <summary>
        /// The two radio buttons share one group, so one of them is active at a time. SaveSAT
        /// stores only whether the item option is the chosen one.
        /// </summary>
        private RadioButton rbSATServiceAsItem;
        private RadioButton rbSATServiceAsIncrement;
        private CheckButton chkDisableImages;
        private ComboBox cbSATEnum;
        private ComboBox cbSATVersion;
        private XDctrButtonWT testSAT;
        /// <summary>
        /// A SAT server cannot be combined with the SatClient device. CheckBoxSATServer_Toggled and
        /// CbSATEnum_Changed enforce this from either side.
        /// </summary>
        private CheckButton checkBoxSATServer;
        /// <summary>
        /// Combo index of the last SAT device choice that was accepted. CbSATEnum_Changed uses it
        /// to undo a rejected choice.
        /// </summary>
        private int previousSelectedSATEnum;
        private EntryXD txtSATServerTerminalId;
        private XDctrButtonWT satFolderFinder;
        /// <summary>
        /// Maps the text shown in cbSATEnum to its SatDllEnum value. The combo is filled from the
        /// keys. Saving, testing and the server checks look up the value by ActiveText, so with no
        /// selection those lookups throw.
        /// </summary>
        private Dictionary<string, SatDllEnum> _dllEnumDic;
        /// <summary>
        /// Can be switched on only while no SAT or NFCe sales exist. Its state is stored in the
        /// terminal configuration, not in a config entity.
        /// </summary>
        private CheckButton ckMEIActive;
        private XDctrButtonWT btnCopyAcSignature;

        /// <summary>
        /// LoadVars must fill the entities and managers before anything reads them. MyBuild must
        /// create and wire every widget before RaiseProperties sets values, so that ticking
        /// checkboxes there also fires the toggle handlers that set each tab's sensitivity.
        /// </summary>
        public BrazilFiscalConfigUI(Window parent)
        {
            // Undecorated, modal and transient for the parent, so the calling window is blocked
            // while this dialog is open.
            Decorated = false;
            WindowPosition = WindowPosition.CenterOnParent;
            Modal = true;
            TransientFor = parent;
            TypeHint = WindowTypeHint.Dialog;
            LoadVars();
            MyBuild();
            RaiseProperties();
        }

        /// <summary>
        /// Creates every widget, wires its handlers and lays out the header, a notebook with the
        /// NFCe, NFe, NFSe, SAT and MEI tabs, and the footer buttons. It copies no entity values;
        /// RaiseProperties does that afterwards.
        /// </summary>
        private void MyBuild()
        {
            SetSizeRequest(_width, _height);

            var vBox = new VBox();
            vBox.BorderWidth = 10;
            vBox.SetSizeRequest(_width, _height);

            var fixWin = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixWin, _width, _height);

            // Cabeçalho
            var ui_title = new Label("Configurações Fiscais - Brasil");
            SkinUtilsUI.Font.SetLabelFont(ui_title, true, SkinUtilsUI.Font.FontSize.H1);

            // HBox Identificação
            headerFrame = new Frame("Identificação");
            SkinUtilsUI.Font.SetLabelFont((headerFrame.Children[0] as Label), true, SkinUtilsUI.Font.FontSize.H2);

            var detailsVBox = new VBox();
            // Razão social
            var ui_lbXNome = new Label("Razão Social");
            ui_lbXNome.Xalign = 0;
            ui_lbXNome.WidthRequest = ViewUtils.scale(80);
            // Editable only when the licence carries no client VAT. RaiseGlobalConfigsProperties
            // fills the text from licence data in both cases.
            txtXNome = new Entry {Sensitive = string.IsNullOrEmpty(SolroMex.ClientVat)};
            txtXNome.WidthRequest = ViewUtils.scale(400);
            var hBoxNome = new HBox();
            hBoxNome.PackStart(ui_lbXNome, false, true, 5);
            hBoxNome.PackStart(txtXNome, false, false, 5);
            detailsVBox.PackStart(hBoxNome, false, true, 5);

            // CPF/CNPJ e IE
            var ui_lbCPF_CNPJ = new Label("CPF/CNPJ");
            ui_lbCPF_CNPJ.Xalign = 0;
            ui_lbCPF_CNPJ.WidthRequest = ViewUtils.scale(80);
            txtCPFOrCNPJ = new Entry {Sensitive = string.IsNullOrEmpty(SolroMex.ClientVat)};
            txtCPFOrCNPJ.WidthRequest = ViewUtils.scale(150);

            var ui_lbIE = new Label("Insc. Estadual");
            ui_lbIE.Xalign = 0;
            ui_lbIE.WidthRequest = ViewUtils.scale(80);
            // SaveGlobalConfigs strips dots and hyphens from this text before storing it, so
            // 123.456-78 is saved as 12345678, which meets the 8-character minimum in Validate.
            txtIE = new EntryXD
            {
                Format = EntryXD.FormatType.Integer,
                HasFrame = true
            };
            txtIE.WidthRequest = ViewUtils.scale(150);
            var hBoxCnpjIe = new HBox();
            hBoxCnpjIe.PackStart(ui_lbCPF_CNPJ, false, false, 5);
            hBoxCnpjIe.PackStart(txtCPFOrCNPJ, false, false, 5);
            hBoxCnpjIe.PackStart(ui_lbIE, false, false, 5);
            hBoxCnpjIe.PackStart(txtIE, false, false, 5);
            detailsVBox.PackStart(hBoxCnpjIe, false, true, 5);

            // Logradouro, Número
            var ui_lbXLgr = new Label("Logradouro");
            ui_lbXLgr.Xalign = 0;
            ui_lbXLgr.WidthRequest = ViewUtils.scale(80);
            txtXLgr = new Entry();
            txtXLgr.WidthRequest = ViewUtils.scale(400);
            var ui_lbNro = new Label("Número");
            ui_lbNro.Xalign = 0;
            ui_lbNro.WidthRequest = ViewUtils.scale(80);
            txtNro = new EntryXD {HasFrame = true};
            txtNro.WidthRequest = ViewUtils.scale(80);
            var hBoxLgrNro = new HBox();
            hBoxLgrNro.PackStart(ui_lbXLgr, false, false, 5);
            hBoxLgrNro.PackStart(txtXLgr, false, false, 5);
            hBoxLgrNro.PackStart(ui_lbNro, false, false, 5);
            hBoxLgrNro.PackStart(txtNro, false, false, 5);
            detailsVBox.PackStart(hBoxLgrNro, false, true, 5);

            // Estado (UF), municipal
            var ui_lbUfCode = new Label("Estado (UF)");
            ui_lbUfCode.Xalign = 0;
            ui_lbUfCode.WidthRequest = ViewUtils.scale(80);
            // Each item is the two parts of a UFCodes key joined by a space. The item order is the
            // dictionary order that HandlerCbUFCodesChanged, CbMunicipalCodes_Changed and
            // SaveGlobalConfigs depend on when they call ElementAt with the combo index.
            _cbUFCodes = new ComboBox(BrazilFiscalConfigBE.UFCodes.Keys.Select(x => x.Item1 + " " + x.Item2).ToArray());
            _cbUFCodes.WidthRequest = ViewUtils.scale(150);
            // A state change rebuilds the municipality list. The handler is wired here, before
            // RaiseGlobalConfigsProperties selects the saved state, so that selection fills the
            // list.
            _cbUFCodes.Changed += HandlerCbUFCodesChanged;

            var ui_lbMunCode = new Label("C. Município");
            ui_lbMunCode.Xalign = 0;
            ui_lbMunCode.WidthRequest = ViewUtils.scale(80);
            // Created with no model. RaiseCbUfCodes gives it a two-column store each time a state
            // with a municipality list is chosen.
            _cbMunicipalCodes = new ComboBox();
            _cbMunicipalCodes.WidthRequest = ViewUtils.scale(150);
            // Selecting a municipality copies its name into txtXMun.
            _cbMunicipalCodes.Changed += CbMunicipalCodes_Changed;

            var ui_lbXMun = new Label("Município");
            ui_lbXMun.Xalign = 0;
            ui_lbXMun.WidthRequest = ViewUtils.scale(80);
            txtXMun = new Entry();

            var hBoxMun = new HBox();
            hBoxMun.PackStart(ui_lbUfCode, false, false, 5);
            hBoxMun.PackStart(_cbUFCodes, false, false, 5);
            hBoxMun.PackStart(ui_lbMunCode, false, false, 5);
            hBoxMun.PackStart(_cbMunicipalCodes, false, false, 5);
            hBoxMun.PackStart(ui_lbXMun, false, false, 5);
            hBoxMun.PackStart(txtXMun, false, false, 5);

            detailsVBox.PackStart(hBoxMun, false, true, 5);

            // Complemento, bairro, cep
            var ui_lbXCpl = new Label("Complemento");
            ui_lbXCpl.Xalign = 0;
            ui_lbXCpl.WidthRequest = ViewUtils.scale(80);
            txtXCpl = new Entry();
            txtXCpl.WidthRequest = ViewUtils.scale(150);
            var ui_lbXBairro = new Label("Bairro");
            ui_lbXBairro.Xalign = 0;
            ui_lbXBairro.WidthRequest = ViewUtils.scale(80);
            txtXBairro = new Entry();
            txtXBairro.WidthRequest = ViewUtils.scale(150);
            var ui_lbCEP = new Label("CEP");
            ui_lbCEP.Xalign = 0;
            ui_lbCEP.WidthRequest = ViewUtils.scale(80);
            txtCEP = new Entry();
            var hBoxAddress2 = new HBox();
            hBoxAddress2.PackStart(ui_lbXCpl, false, false, 5);
            hBoxAddress2.PackStart(txtXCpl, false, false, 5);
            hBoxAddress2.PackStart(ui_lbXBairro, false, false, 5);
            hBoxAddress2.PackStart(txtXBairro, false, false, 5);
            hBoxAddress2.PackStart(ui_lbCEP, false, false, 5);
            hBoxAddress2.PackStart(txtCEP, false, false, 5);
            detailsVBox.PackStart(hBoxAddress2, false, true, 5);

            // Telefone
            var ui_lbFone = new Label("Telefone");
            ui_lbFone.Xalign = 0;
            ui_lbFone.WidthRequest = ViewUtils.scale(80);
            txtFone = new Entry();
            txtFone.WidthRequest = ViewUtils.scale(150);
            var hBoxFone = new HBox();
            hBoxFone.PackStart(ui_lbFone, false, false, 5);
            hBoxFone.PackStart(txtFone, false, false, 5);
            detailsVBox.PackStart(hBoxFone, false, true, 5);

            // CodigoRegimeTributario
            var ui_lbCRT = new Label("Código do Regime Tributário (CRT)");
            ui_lbCRT.Xalign = 0;
            // The item order matches regime codes 1 to 4, so index 3, the MEI entry, is saved as
            // code 4 by SaveGlobalConfigs.
            _cbCRT = new ComboBox(new[]
            {
                "Simples Nacional",
                "Simples Nacional (Excesso de sublimite)",
                "Regime Normal (Lucro presumido/Lucro Real)",
                "Simples Nacional – MEI"
            }) {Active = 0};
            var hBoxCRT = new HBox();
            hBoxCRT.PackStart(ui_lbCRT, false, false, 5);
            hBoxCRT.PackStart(_cbCRT, false, false, 5);
            detailsVBox.PackStart(hBoxCRT, false, false, 5);

            headerFrame.Add(detailsVBox);

            // TABS
            var bottomNotebook = new NotebookXD();

            // Helper methods build the NFCe and NFe tabs. The NFSe, SAT and MEI tabs are built
            // inline below, with hbox and vbox reused across sections.
            SetupNFCeTab(bottomNotebook);
            SetupNFeTab(bottomNotebook);

            #region Setup NFSe

            var vBoxNfse = new VBox();
            var hbox = new HBox();
            var vbox = new VBox();

            // The NFSe toggle enables the details frame and the environment combo together,
            // through CkButtonNFSeActive_Toggled.
            ckNFSeButtonActive = new CheckButton("Ativar serviço");
            ckNFSeButtonActive.Toggled += CkButtonNFSeActive_Toggled;
            // Index 0 is production and index 1 homologation. The combo starts on homologation and
            // stays disabled until NFSe is activated.
            cbNFSeAmbientType = new ComboBox(new[] {"Produção", "Homologação"});
            cbNFSeAmbientType.Sensitive = false;
            cbNFSeAmbientType.Active = 1;

            var activationHbox7 = new HBox();
            activationHbox7.HeightRequest = 25;
            activationHbox7.PackStart(ckNFSeButtonActive, false, true, 5);
            activationHbox7.PackEnd(cbNFSeAmbientType, false, true, 5);


            bottomNFSeFrame = new Frame("Informações Complementares");
            // Disabled until the NFSe toggle is ticked.
            bottomNFSeFrame.Sensitive = false;

            // Inscrição Municipal
            var ui_lbIM = new Label("Ins. Municipal");
            ui_lbIM.Xalign = 0;
            ui_lbIM.WidthRequest = ViewUtils.scale(80);
            txtNFSeIM = new Entry();
            txtNFSeIM.WidthRequest = ViewUtils.scale(120);

            hbox.PackStart(ui_lbIM, false, false, 5);
            hbox.PackStart(txtNFSeIM, false, false, 5);
            vbox.PackStart(hbox, false, true, 5);

            // CERTIFICADO
            hbox = new HBox();
            // certificado
            var ui_nfsechavecert = new Label("Chave");
            ui_nfsechavecert.Xalign = 0;
            ui_nfsechavecert.WidthRequest = ViewUtils.scale(80);
            txtNFSeCertificateKey = new Entry();
            // The certificate password is masked with the bullet character.
            txtNFSeCertificateKey.Visibility = false;
            txtNFSeCertificateKey.InvisibleChar = '●';
            txtNFSeCertificateKey.WidthRequest = ViewUtils.scale(250);


            var ui_lbcertifnsecheck = new Label("Certificado");
            ui_lbcertifnsecheck.Xalign = 0;
            ui_lbcertifnsecheck.WidthRequest = ViewUtils.scale(80);
            cbNFSeCertificate = new CheckButton();
            // Indicator only. The NFSe certificate import handlers tick it; the user cannot.
            cbNFSeCertificate.Sensitive = false;
            var ui_btnCertifNFSeFinder = new XDctrButtonWT();
            ui_btnCertifNFSeFinder.Text = "Importar Certificado A1...";
            ui_btnCertifNFSeFinder.Clicked += CertificationNFSeFinder_Clicked;
            var ui_btnCertifNFSeFinderA3 = new XDctrButtonWT();
            ui_btnCertifNFSeFinderA3.Text = "A3...";
            ui_btnCertifNFSeFinderA3.Clicked += CertificationNFSeFinderA3_Clicked;
            lbNFSeCertificateValidity = new Label("Sem certificado");
            lbNFSeCertificateValidity.Xalign = 0;
            lbNFSeCertificateValidity.WidthRequest = ViewUtils.scale(200);

            hbox.PackStart(ui_nfsechavecert, false, false, 5);
            hbox.PackStart(txtNFSeCertificateKey, false, false, 5);
            hbox.PackStart(ui_btnCertifNFSeFinder, false, false, 5);
            hbox.PackStart(ui_btnCertifNFSeFinderA3, false, false, 5);
            hbox.PackStart(cbNFSeCertificate, false, false, 5);
            hbox.PackStart(lbNFSeCertificateValidity, false, false, 5);
            vbox.PackStart(hbox, false, true, 5);

            hbox = new HBox();
            var ui_lbBackupnfse = new Label("Local Backup");
            ui_lbBackupnfse.Xalign = 0;
            ui_lbBackupnfse.WidthRequest = ViewUtils.scale(80);
            txtNFSeBackup = new Entry();
            txtNFSeBackup.WidthRequest = ViewUtils.scale(250);
            var ui_btnBackupFolderNFSeFinder = new XDctrButtonWT();
            ui_btnBackupFolderNFSeFinder.Text = "Selecionar...";
            ui_btnBackupFolderNFSeFinder.Clicked += BackupFolderNFSeFinder_Clicked;

            var ui_lbTimeoutnfse = new Label("Timeout (em segundos)");
            ui_lbTimeoutnfse.Xalign = 0;
            ui_lbTimeoutnfse.WidthRequest = ViewUtils.scale(145);
            txtNFSeTimeout = new Entry();
            txtNFSeTimeout.WidthRequest = ViewUtils.scale(80);

            hbox.PackStart(ui_lbBackupnfse, false, false, 5);
            hbox.PackStart(txtNFSeBackup, false, false, 5);
            hbox.PackStart(ui_btnBackupFolderNFSeFinder, false, false, 5);
            hbox.PackStart(ui_lbTimeoutnfse, false, false, 5);
            hbox.PackStart(txtNFSeTimeout, false, false, 5);
            vbox.PackStart(hbox, false, true, 5);

            // An empty row left at the bottom of the NFSe frame as spacing.
            hbox = new HBox();
            vbox.PackStart(hbox, false, true, 5);

            bottomNFSeFrame.Add(vbox);
            vBoxNfse.PackStart(activationHbox7, false, true, 5);
            vBoxNfse.PackStart(bottomNFSeFrame, true, true, 5);
            bottomNotebook.AddNewTab("NFSe", null, vBoxNfse);

            #endregion

            #region Setup SAT

            // SAT tab: an activation row with device, version, test and server controls above a
            // details frame.
            var vBoxSat = new VBox();
            hbox = new HBox();
            vbox = new VBox();

            // Ticking SAT enables its frame and controls, and disables the NFCe toggle.
            ckSATButtonActive = new CheckButton("Ativar serviço");
            ckSATButtonActive.Toggled += CkButtonSATActive_Toggled;

            var activationHbox = new HBox();
            activationHbox.HeightRequest = 25;
            activationHbox.PackStart(ckSATButtonActive, false, true, 5);

            var lblSATVersion = new Label("Versão do XML:");
            // Version names come in SatBrVersion order. The selected index is stored as-is in
            // _sat.Version and restored the same way by RaiseSATProperties.
            cbSATVersion = new ComboBox(Enum.GetNames(typeof(SatBrVersion)));
            cbSATVersion.Sensitive = false;
            activationHbox.PackEnd(cbSATVersion, false, true, 0);
            activationHbox.PackEnd(cbSATVersion, false, true, 0);
            activationHbox.PackEnd(lblSATVersion, false, true, 5);

            var lblSATEnum = new Label("Aparelho SAT:");
            // Builds the device list from SatDllEnum. A name is replaced by its display name when
            // its field carries EnumDisplayNameAttribute. When two members share a display text,
            // only the first one enumerated is kept, so the combo shows that text once and it maps
            // to the first member.
            _dllEnumDic = new Dictionary<string, SatDllEnum>();
            foreach (var enumName in Enum.GetNames(typeof(SatDllEnum)))
            {
                var enumDisplayValue = enumName;
                Enum.TryParse(enumName, out SatDllEnum enumValue);
                if (typeof(SatDllEnum).GetField(enumName).IsDefined(typeof(EnumDisplayNameAttribute), false))
                {
                    enumDisplayValue = enumValue.GetEnumDisplayName();
                }

                if (!_dllEnumDic.ContainsKey(enumDisplayValue)) _dllEnumDic.Add(enumDisplayValue, enumValue);
            }

            // Items are the dictionary keys. RaiseSATProperties finds the saved device by its
            // position in Values, which Dictionary enumerates in the same order as Keys.
            cbSATEnum = new ComboBox(_dllEnumDic.Keys.ToArray());
            cbSATEnum.Sensitive = false;
            cbSATEnum.Changed += CbSATEnum_Changed;
            activationHbox.PackEnd(cbSATEnum, false, true, 0);
            activationHbox.PackEnd(lblSATEnum, false, true, 5);

            testSAT = new XDctrButtonWT();
            testSAT.Text = "Testar comunicação";
            // The test button, like the device combo, the version combo and the server box, stays
            // disabled until SAT is activated.
            testSAT.Sensitive = false;
            testSAT.Clicked += TesteSAT_Clicked;
            activationHbox.PackEnd(testSAT, false, true, 5);

            // Ticking this box is undone while SatClient is the chosen device (see
            // CheckBoxSATServer_Toggled).
            checkBoxSATServer = new CheckButton("Servidor");
            checkBoxSATServer.Sensitive = false;
            checkBoxSATServer.Toggled += CheckBoxSATServer_Toggled;
            activationHbox.PackEnd(checkBoxSATServer, false, true, 5);

            // Disabled until SAT is activated. The rows for XML path, activation code, serial
            // number, AC signature and network SAT are packed into it below.
            bottomSATFrame = new Frame("Informações Complementares");
            bottomSATFrame.Sensitive = false;

            var ui_boxSATXmlPath = new Label("Diretório para os XML:");
            ui_boxSATXmlPath.WidthRequest = ViewUtils.scale(165);
            ui_boxSATXmlPath.Xalign = 0;
            txtSATXmlPath = new Entry();
            txtSATXmlPath.WidthRequest = ViewUtils.scale(250);
            satFolderFinder = new XDctrButtonWT();
            satFolderFinder.Text = "Selecionar...";
            satFolderFinder.Clicked += SATXMLPathFinder_Clicked;

            hbox.PackStart(ui_boxSATXmlPath, false, false, 5);
            hbox.PackStart(txtSATXmlPath, false, false, 5);
            hbox.PackStart(satFolderFinder, false, false, 5);
            vbox.PackStart(hbox, false, true, 5);

            hbox = new HBox();
            var ui_boxSATActivCode = new Label("Código de ativação:");
            ui_boxSATActivCode.WidthRequest = ViewUtils.scale(165);
            ui_boxSATActivCode.Xalign = 0;
            txtSATActivationCode = new Entry();
            txtSATActivationCode.WidthRequest = ViewUtils.scale(250);
            hbox.PackStart(ui_boxSATActivCode, false, false, 5);
            hbox.PackStart(txtSATActivationCode, false, false, 5);

            var lblTax = new Label("Taxa de serviço:");
            // The second radio button joins the group of the first. The item option starts active,
            // and RaiseSATProperties then sets both buttons from the stored value.
            rbSATServiceAsItem = new RadioButton(null, "Lançar como Item");
            rbSATServiceAsIncrement = new RadioButton(rbSATServiceAsItem, "Lançar como Acréscimo");
            hbox.PackStart(lblTax, false, false, 3);
            hbox.PackStart(rbSATServiceAsItem, false, false, 3);
            hbox.PackStart(rbSATServiceAsIncrement, false, false, 3);
            rbSATServiceAsItem.Active = true;
            rbSATServiceAsIncrement.Active = false;
            vbox.PackStart(hbox, false, false, 5);

            bottomSATFrame.Add(vbox);

            #endregion

            #region SaT Device Information

            hbox = new HBox();
            var ui_boxSATNumSerie = new Label("Número de série do hardware:");
            ui_boxSATNumSerie.WidthRequest = ViewUtils.scale(165);
            ui_boxSATNumSerie.Xalign = 0;
            txtSATNumSerie = new Entry();
            txtSATNumSerie.WidthRequest = ViewUtils.scale(250);
            // Editing the serial re-enables the AC signature button whenever the text differs from
            // the saved serial.
            txtSATNumSerie.Changed += TxtSATNumSerie_Changed;
            hbox.PackStart(ui_boxSATNumSerie, false, false, 5);
            hbox.PackStart(txtSATNumSerie, false, false, 5);
            var lblDisableImages = new Label("Desabilitar Imagens:");
            chkDisableImages = new CheckButton("QrCode e Cod. de Barras");
            hbox.PackStart(lblDisableImages, false, false, 3);
            hbox.PackStart(chkDisableImages, false, false, 3);
            vbox.PackStart(hbox, false, false, 5);

            bottomSATFrame.Add(vbox);
            #endregion

            #region SaT Acceptance Information

            hbox = new HBox();
            var ui_boxSATCompositePublicKey = new Label("Assinatura AC (gerada pela Quorvia):");
            ui_boxSATCompositePublicKey.WidthRequest = ViewUtils.scale(165);
            ui_boxSATCompositePublicKey.Xalign = 0;
            txtSATCompositeKey = new Entry();
            txtSATCompositeKey.WidthRequest = ViewUtils.scale(250);
            // Read-only unless signature generation fails. In that case
            // BtnGenerateAcSignature_Clicked makes it editable so a signature can be entered by
            // hand.
            txtSATCompositeKey.Sensitive = false;
            // Copies the signature text to the clipboard through BtnCopyAcSignature_Clicked.
            btnCopyAcSignature = new XDctrButtonWT(ButtonType.JustClipBoardCopy);
            btnCopyAcSignature.HeightRequest = ViewUtils.scaleHeight(30);
            btnCopyAcSignature.Clicked += BtnCopyAcSignature_Clicked;
            btnGenerateAcSignature = new XDctrButtonWT();
            btnGenerateAcSignature.Text = "Gerar assinatura AC";
            btnGenerateAcSignature.WidthRequest = ViewUtils.scale(180);
            btnGenerateAcSignature.HeightRequest = ViewUtils.scaleHeight(30);
            btnGenerateAcSignature.Clicked += BtnGenerateAcSignature_Clicked;
            hbox.PackStart(ui_boxSATCompositePublicKey, false, false, 5);
            hbox.PackStart(txtSATCompositeKey, false, false, 5);
            hbox.PackStart(btnCopyAcSignature,false, false, 5);
            hbox.PackStart(btnGenerateAcSignature, false, false, 5);
            vbox.PackStart(hbox, false, false, 5);

            bottomSATFrame.Add(vbox);
            #endregion

            #region SaT Server Information

            // Network SAT row: the terminal id of the SAT server. CbSATEnum_Changed enables this
            // field only when SatClient is chosen.
            hbox = new HBox();
            var framNet = new Frame("Sat de rede");
            framNet.HeightRequest = 60;
            var ui_boxSATServerTerminalId = new Label("Terminal Id servidor:");
            ui_boxSATServerTerminalId.WidthRequest = ViewUtils.scale(165);
            ui_boxSATServerTerminalId.Xalign = 0;
            txtSATServerTerminalId = new EntryXD();
            // SaveSAT parses this text with Convert.ToInt32, so an empty field makes the save
            // throw, and BtSave_Clicked reports the error.
            txtSATServerTerminalId.Format = EntryXD.FormatType.Integer;
            txtSATServerTerminalId.HasFrame = true;
            txtSATServerTerminalId.WidthRequest = ViewUtils.scale(250);

            hbox.PackStart(ui_boxSATServerTerminalId, false, false, 5);
            hbox.PackStart(txtSATServerTerminalId, false, false, 5);
            framNet.Add(hbox);
            vbox.PackStart(framNet, false, false, 5);

            bottomSATFrame.Add(vbox);

            #endregion

            // Complete the Sat Device Information
            vBoxSat.PackStart(activationHbox, false, true, 5);
            vBoxSat.PackStart(bottomSATFrame, true, true, 5);

            bottomNotebook.AddNewTab("SAT", null, vBoxSat);

            #region MEI

            // MEI tab: an explanatory text with an embedded link button, the activation box, and a
            // coloured note saying whether activation is allowed.
            var vboxMEI = new VBox();
            hbox = new HBox();
            vbox = new VBox();

            // True when any SAT or NFCe sale exists. It decides both whether MEI can be toggled
            // and which note is shown below.
            var idTransaction = new SalesSatProvider().HasAnything() || new SalesNFCeProvider().HasAnything();

            ckMEIActive = new CheckButton("Ativar");
            ckMEIActive.Toggled += CkMEIActive_Toggled;
            // With fiscal documents present, the MEI checkbox is disabled, but RaiseProperties
            // still shows its stored state.
            ckMEIActive.Sensitive = !idTransaction;
            ckMEIActive.WidthRequest = 120;

            TextView txtView = new TextView();
            txtView.Buffer.Text =
                "MEI - Microempreendedor Individual\n\n" +
                "a) ficará dispensado da emissão:\n" +
                "1.nas operações com venda de mercadorias ou prestações de serviços para consumidor final pessoa física;\n" +
                "(...)\n\n";

            var buf = txtView.Buffer;

            // Places an anchor at the cursor offset of the buffer just filled and embeds a button
            // there, so the button sits inside the text view.
            var iter = buf.GetIterAtOffset(buf.CursorPosition);
            var childAnchor = buf.CreateChildAnchor(ref iter);

            // The button opens a web page through OnButtonClickedEvent.
            var button = new Button();
            button.Clicked += OnButtonClickedEvent;
            button.Label = "Consultar Online";

            txtView.AddChildAtAnchor(button, childAnchor);
            button.ShowAll();
            txtView.LeftMargin = 9;


            vbox.PackStart(txtView, false, false, 5);
            hbox.PackStart(ckMEIActive, true, false, 5);
            vbox.PackStart(hbox, false, false, 5);

            // Red text when documents exist, dark green when activation is still allowed.
            Label hasTransactionLabel = new Label();

            if (idTransaction)
            {
                hasTransactionLabel.Text = "Por já ter documentos fiscais nesta base de dados, não pode ativar esta opção.";
                hasTransactionLabel.ModifyFg(StateType.Normal, new Color(255, 0, 0));
            }
            else
            {
                hasTransactionLabel.Text = "Pode ativar esta opção, uma vez que não tem documentos fiscais " +
                                            "nesta base de dados.";
                hasTransactionLabel.ModifyFg(StateType.Normal, new Color(0, 100, 0));
            }

            vbox.PackStart(hasTransactionLabel, false, true, 5);

            vboxMEI.PackStart(vbox, false, true, 5);
            #endregion
            bottomNotebook.AddNewTab("MEI", null, vboxMEI);

            // Rodapé
            SkinUtilsUI.Font.SetLabelsFont(new Label[]
                {
                    ui_lbXNome, ui_lbUfCode, ui_lbMunCode, ui_lbXLgr, ui_lbNro,
                    ui_lbXCpl, ui_lbXBairro, ui_lbXMun, ui_lbCEP, ui_lbFone,
                    ui_lbIE, ui_lbCPF_CNPJ, ui_lbCRT
                }, false,
                SkinUtilsUI.Font.FontSize.Paragraph1);

            // Footer: Save runs the whole save chain and then reloads the widgets. Exit destroys
            // the dialog without saving.
            var footerHBox = new HBox();

            var btSave = new XDctrButtonWT(ButtonType.Save);
            btSave.Clicked += BtSave_Clicked;
            var btExit = new XDctrButtonWT(ButtonType.Exit);
            btExit.Clicked += BtExit_Clicked;

            footerHBox.PackEnd(btSave, false, false, 0);
            footerHBox.PackEnd(btExit, false, false, 5);

            // Title and identification frame at the top, the notebook filling the middle, and the
            // footer packed from the bottom.
            vBox.PackStart(ui_title, false, true, 5);
            vBox.PackStart(headerFrame, true, true, 5);
            vBox.PackStart(bottomNotebook, true, true, 5);
            vBox.PackEnd(footerHBox, false, true, 5);

            // The content VBox is placed at the origin of a Fixed that carries the painted
            // background, and the Fixed goes into the dialog's own VBox.
            fixWin.Put(vBox, 0, 0);
            VBox.Add(fixWin);
            ShowAll();
        }

        /// <summary>
        /// Copies only a non-blank signature, so an empty field leaves the clipboard as it was.
        /// </summary>
        private void BtnCopyAcSignature_Clicked(XDctrButtonWT button)
        {
            var acSignature = txtSATCompositeKey.Text;

            if (!string.IsNullOrWhiteSpace(acSignature))
            {
                Function.ClipboardSetText(acSignature);
            }
        }


        /// <summary>
        /// Requests an AC signature for the licence number, the saved CPF/CNPJ and the SAT serial
        /// number. It retries while the service returns nothing and the user does not answer No.
        /// </summary>
        private void BtnGenerateAcSignature_Clicked(XDctrButtonWT button)
        {
            if (_torvevoServiceManager == null)
            {
                _torvevoServiceManager = TorveVoServiceManager.CreateNew();
            }

            SatAcSignature tempSignature;
            var numSerie = txtSATNumSerie.Text.Trim();

            // Keeps only the digits, so a serial typed as 900-123-456 becomes 900123456 and passes
            // the nine-digit check below.
            numSerie = new System.Text.RegularExpressions.Regex("[^0-9]").Replace(numSerie, "");

            // Exactly nine digits are required. An empty result gets a "missing" message, any
            // other length an "invalid" one, and no request is made.
            if (numSerie.Length != 9)
            {
                var msg = (numSerie.Length == 0 ? 
                    "Indique o número de série do SAT" : "Número de série do SAT inválido.") +
                    "\nDeve ser informado o número de série com nove caracteres, apenas números.";
                MessageDG.ShowExclamation(this, Constant.ApplicationName, msg);
                return;
            }

            // The body runs at least once and repeats only when the result is null and the user
            // answers anything other than No.
            do
            {
                // Uses the CPF/CNPJ from the loaded fiscal config, not the text shown in the
                // identification entry.
                tempSignature = _torvevoServiceManager.CreateAcSignature(SolroMex.Number, _fiscalConfig.CPFOrCNPJ, numSerie);
            }
            while (tempSignature == null && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName,
                       "Não foi possivel obter a assinatura AC. Deseja tentar novamente?") != MessageDG.MessageResponse.No);

            // When no signature is obtained, the composite key field is unlocked so one can be
            // pasted in by hand, and the generate button stays enabled.
            if (tempSignature == null || string.IsNullOrEmpty(tempSignature.Signature))
            {
                txtSATCompositeKey.Sensitive = true;
                return;
            }

            txtSATCompositeKey.Text = tempSignature.Signature;
            // Disabled after success. Typing a different serial re-enables it through
            // TxtSATNumSerie_Changed.
            btnGenerateAcSignature.Sensitive = false;
        }

        /// <summary>
        /// Compares the text with the last saved serial, so restoring the saved text disables the
        /// button again. RaiseSATProperties sets the serial text before it sets this button from
        /// the stored signature, so on load its later line wins.
        /// </summary>
        private void TxtSATNumSerie_Changed(object sender, EventArgs e)
        {
            btnGenerateAcSignature.Sensitive = _sat.NumSerie != txtSATNumSerie.Text;
        }

        /// <summary>
        /// Reads each config entity from storage. A true result from Get counts as an existing
        /// record and a false one as new, and that result is kept so the first save of each entity
        /// is flagged accordingly.
        /// </summary>
        private void LoadVars()
        {
            ConfigProvider config = new ConfigProvider();

            //Dados pessoais
            _fiscalConfig = new BrazilFiscalConfigBE();
            if (config.Get(_fiscalConfig))
                _isFiscalConfigNew = false;
            else
            {
                // When nothing was found, a fresh default entity replaces the one passed to Get.
                _fiscalConfig = new BrazilFiscalConfigBE {};
                _isFiscalConfigNew = true;
            }

            // Tags the NFCe entity with this terminal's number before the read, so the lookup is
            // per terminal. _isNFCeNew is the negated result of the read.
            _nfce = new NFCeConfigBE {SecondaryId = IniFile.Terminal.ToString()};
            _isNFCeNew = !config.Get(_nfce);

            _nfe = new NFeConfigBE();
            if (config.Get(_nfe))
                _isNFeNew = false;
            else
            {
                _nfe = new NFeConfigBE {};
                _isNFeNew = true;
            }

            _nfse = new NFSeConfigBE();
            if (config.Get(_nfse))
                _isNFSeNew = false;
            else
            {
                _nfse = new NFSeConfigBE {};
                _isNFSeNew = true;
            }

            // The SAT entity is tagged with the terminal configuration id before the read. The
            // read's result is not used.
            _sat = new SatConfigBE {TerminalId = IniFile.TerminalConfiguration.Id};
            config.Get(_sat);

            // NFeManager
            _nfeManager = new NFeManager();
            _nfceManager = new NFCeManager();
        }

        /// <summary>
        /// Copies every entity into the widgets. The constructor calls it, and so does a save click
        /// that runs to the end, so after a save the screen shows the stored values, including the
        /// IE and phone as stripped on save.
        /// </summary>
        private void RaiseProperties()
        {
            // Identificacao
            RaiseGlobalConfigsProperties();

            // NFCe
            RaiseNFCeProperties();

            // NFe
            RaiseNFeProperties();

            // NFSe
            RaiseNFSeProperties();

            // SAT
            RaiseSATProperties();

            // Runs last. If MEI is on, CkMEIActive_Toggled fires and unticks and disables NFCe and
            // SAT, overriding the states set just above.
            ckMEIActive.Active = IniFile.TerminalConfiguration.TerminalMisc.MEIActive;
        }

        /// <summary>
        /// Selects the saved state and municipality, then fills the text entries. It falls back to
        /// licence data for the street and postal code when the saved values are missing.
        /// </summary>
        private void RaiseGlobalConfigsProperties()
        {
            int cbActiveIndex = 0;
            // Searches in dictionary order for the index of the saved state code. Selecting it
            // fires HandlerCbUFCodesChanged, which fills the municipality list that the next block
            // indexes into.
            foreach (var ufCode in BrazilFiscalConfigBE.UFCodes)
            {
                if (ufCode.Key.Item1 == _fiscalConfig.UFCode)
                {
                    _cbUFCodes.Active = cbActiveIndex;
                    break;
                }

                cbActiveIndex++;
            }

            // When no state code matched, index 19 of the list is selected.
            if (_cbUFCodes.Active <= -1) _cbUFCodes.Active = 19;

            // A saved municipality is found by code in the list for the saved state. A code of 0
            // or less, or a code absent from the list (FindIndex gives -1), leaves the combo with
            // no selection.
            if (_fiscalConfig.MunicipalCode > 0)
            {
                _cbMunicipalCodes.Active =
                    BrazilFiscalConfigBE.MunicipalCodes((BrazilFiscalConfigBE.FederalUnionCode) _fiscalConfig.UFCode)
                        .FindIndex(x => x.Item1 == _fiscalConfig.MunicipalCode);
            }
            else
            {
                _cbMunicipalCodes.Active = -1;
            }

            // Name and CPF/CNPJ come from the licence, not from the saved config.
            txtCPFOrCNPJ.Text = SolroMex.ClientVat.Trim();
            txtXNome.Text = SolroMex.ClientFiscalName;
            // The street falls back to the licence address only when it is null. The postal code
            // below falls back when null or empty.
            txtXLgr.Text = _fiscalConfig.XLgr ?? SolroMex.ClientAddress;
            txtNro.Text = _fiscalConfig.Nro;
            txtXCpl.Text = _fiscalConfig.XCpl ?? string.Empty;
            txtXBairro.Text = _fiscalConfig.XBairro ?? string.Empty;
            // Overwrites any name the municipality combo's handler filled in moments earlier, so
            // the stored name (or an empty text) is what appears.
            txtXMun.Text = _fiscalConfig.XMun ?? string.Empty;
            txtCEP.Text = string.IsNullOrEmpty(_fiscalConfig.CEP) ? SolroMex.ClientPostalCode : _fiscalConfig.CEP;
            txtFone.Text = _fiscalConfig.Fone ?? string.Empty;
            txtIE.Text = _fiscalConfig.IE;
            // Regime code n selects index n - 1, so code 3 selects "Regime Normal (Lucro
            // presumido/Lucro Real)".
            _cbCRT.Active = (int) _fiscalConfig.CodigoRegimeTributario - 1;
        }

        /// <summary>
        /// Copies the NFCe entity into its tab. Ticking the activation box here fires
        /// CkButtonNFCeActive_Toggled, which enables the tab's controls and disables the SAT
        /// toggle.
        /// </summary>
        private void RaiseNFCeProperties()
        {
            {
                ckNFCeButtonActive.Active = _nfce.Active;
                // The status button follows the stored Active flag, not the checkbox.
                _nfceCheckServiceStatusButton.Sensitive = _nfce.Active;
                ckNFCeButtonOfflineEnabled.Active = _nfce.OfflineEnabled;
                ckNFCeButtonTechRespEnabled.Active = _nfce.TechRespEnabled;
                ckNFCeButtonContingencyEnabled.Active = _nfce.ContingencyEnabled;
                // Environment value n selects index n - 1: 1 is production and 2 is homologation.
                cbNFCeAmbientType.Active = (int) _nfce.AmbientType - 1;
                // Only version 3.00 changes the QR code combo. Any other stored version leaves the
                // current selection unchanged.
                if (_nfce.QRCodeVersion == NFCeQRCodeVersion.Version3_00) cbNFCeQRCodeVersion.Active = 1;

                txtNFCeCSC.Text = _nfce.CSC ?? string.Empty;
                txtNFCeCIdToken.Text = _nfce.CIdToken;
                txtNFCeCertificateKey.Text = _nfce.CertificateKey;
                _entryNfceResponsible.Text = _nfce.Responsible;
                txtNFCeBackup.Text = _nfce.BackupLocation;
                txtNFCeTimeout.Text = _nfce.Timeout.ToString();

                //Raise certificate properties if exists
                try
                {
                    // Reading Certificate may throw. Any exception is shown in an error box, and
                    // the remaining sections still load because the catch swallows it.
                    var certificate = _nfce.Certificate;
                    if (certificate != null)
                    {
                        ckNFCeCertificate.Active = true;
                        // The label shows the type, then the day, month and year of NotAfter
                        // without zero padding.
                        lbNFCeCertificateValidity.Text = _nfce.CertificateType + " - Válido até " +
                                                         certificate.NotAfter.Day + "/" +
                                                         certificate.NotAfter.Month + "/" +
                                                         certificate.NotAfter.Year + ".";
                        // Expiry colouring works by month. NotAfter in an earlier year, or in the
                        // current year at or before the current month, gives red; anything later
                        // gives green. With the current month being 5, a certificate ending on any
                        // day of month 5 is already red, and one ending in month 6 is green.
                        if (certificate.NotAfter.Year < DateTime.Now.Year ||
                            (certificate.NotAfter.Year == DateTime.Now.Year &&
                             certificate.NotAfter.Month <= DateTime.Now.Month))
                        {
                            lbNFCeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                        }
                        else
                        {
                            lbNFCeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageDG.ShowError(this, "Certificado", ex.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern as NFCe, except that the activation box and the status button follow the
        /// terminal configuration's NFe flag, not a flag on the NFe entity.
        /// </summary>
        private void RaiseNFeProperties()
        {
            ckNFeButtonActive.Active = IniFile.TerminalConfiguration.TerminalMisc.NFeActive;
            _nfeCheckServiceStatusButton.Sensitive = IniFile.TerminalConfiguration.TerminalMisc.NFeActive;
            
            ckNFeButtonTechRespEnabled.Active = _nfe.TechRespEnabled;
            txtNFeCertificateKey.Text = _nfe.CertificateKey;
            txtNFeResponsible.Text = _nfe.Responsible;
            txtNFeBackup.Text = _nfe.BackupLocation;
            txtNFeTimeout.Text = _nfe.Timeout.ToString();
            // AmbientType is an int here, so it maps to the index directly: 1 selects production
            // and 2 homologation.
            cbNFeAmbientType.Active = _nfe.AmbientType - 1;

            //Raise certificate properties if exists
            try
            {
                // Same certificate display and month-based colouring as for NFCe. Exceptions are
                // shown and do not stop the other sections.
                var certificate = _nfe.Certificate;
                if (certificate != null)
                {
                    cbNFeCertificate.Active = true;
                    lbNFeCertificateValidity.Text = _nfe.CertificateType + " - Válido até " +
                                                    certificate.NotAfter.Day + "/" + certificate.NotAfter.Month + "/" +
                                                    certificate.NotAfter.Year + ".";

                    if (certificate.NotAfter.Year < DateTime.Now.Year ||
                        (certificate.NotAfter.Year == DateTime.Now.Year &&
                         certificate.NotAfter.Month <= DateTime.Now.Month))
                    {
                        lbNFeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                    }
                    else
                    {
                        lbNFeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, "Certificado", ex.Message);
            }
        }

        /// <summary>
        /// The NFSe toggle is made insensitive unless the saved state code is SP. The stored
        /// activation flag is still shown.
        /// </summary>
        private void RaiseNFSeProperties()
        {
            ckNFSeButtonActive.Active = IniFile.TerminalConfiguration.TerminalMisc.NFSeActive;
            if (_fiscalConfig.UFCode != (int) BrazilFiscalConfigBE.FederalUnionCode.SP)
                ckNFSeButtonActive.Sensitive = false;

            txtNFSeCertificateKey.Text = _nfse.CertificateKey;
            txtNFSeBackup.Text = _nfse.BackupLocation;
            txtNFSeTimeout.Text = _nfse.Timeout.ToString();
            cbNFSeAmbientType.Active = _nfse.AmbientType - 1;
            // IM is numeric in the entity and is shown as text, for example "0" when unset.
            // SaveNFSe parses it back with int.TryParse.
            txtNFSeIM.Text = _nfse.IM.ToString();
            //Raise certificate properties if exists
            try
            {
                // Same certificate display and month-based colouring as for NFCe.
                var certificate = _nfse.Certificate;
                if (certificate != null)
                {
                    cbNFSeCertificate.Active = true;
                    lbNFSeCertificateValidity.Text = _nfse.CertificateType + " - Válido até " +
                                                    certificate.NotAfter.Day + "/" + certificate.NotAfter.Month + "/" +
                                                    certificate.NotAfter.Year + ".";

                    if (certificate.NotAfter.Year < DateTime.Now.Year ||
                        (certificate.NotAfter.Year == DateTime.Now.Year &&
                         certificate.NotAfter.Month <= DateTime.Now.Month))
                    {
                        lbNFSeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                    }
                    else
                    {
                        lbNFSeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, "Certificado", ex.Message);
            }
        }

        /// <summary>
        /// Setting ckSATButtonActive fires CkButtonSATActive_Toggled, and setting the device combo
        /// fires CbSATEnum_Changed, so the SAT tab's sensitivity follows from the loaded values.
        /// </summary>
        private void RaiseSATProperties()
        {
            ckSATButtonActive.Active = IniFile.TerminalConfiguration.SatFiscalBr;
            txtSATXmlPath.Text = _sat.XmlPath;
            txtSATCompositeKey.Text = _sat.CompositeKey;
            txtSATActivationCode.Text = _sat.ActivationCode;
            txtSATNumSerie.Text = _sat.NumSerie;
            rbSATServiceAsItem.Active = _sat.UseItemForService;
            rbSATServiceAsIncrement.Active = !_sat.UseItemForService;
            chkDisableImages.Active = _sat.DisableImages;
            // Turns the saved device number into its combo position through the dictionary's
            // values. A value not present in the dictionary gives -1, which leaves no selection.
            cbSATEnum.Active = _dllEnumDic.Values.ToList().IndexOf((SatDllEnum) _sat.DllEnumValue);
            cbSATVersion.Active = _sat.Version;
            // Signature generation is offered only while no signature is stored. This runs after
            // the serial text is set, so it overrides what TxtSATNumSerie_Changed decided.
            btnGenerateAcSignature.Sensitive = string.IsNullOrWhiteSpace(_sat.CompositeKey);
            checkBoxSATServer.Active = _sat.IsServer;
            // A terminal id of 0 is shown as "0", which parses back unchanged on save.
            txtSATServerTerminalId.Text = _sat.ServerTerminalId.ToString();
        }

        /// <summary>
        /// Looks up the state's municipality list by combo position. A state with no list leaves
        /// the municipality combo untouched. Otherwise the list is rebuilt and its first entry
        /// selected, which fills txtXMun.
        /// </summary>
        private void HandlerCbUFCodesChanged(object sender, EventArgs e)
        {
            var mun = BrazilFiscalConfigBE.UFCodes.ElementAt(_cbUFCodes.Active).Value;
            if (mun == null) return;
            RaiseCbUfCodes(mun);
            _cbMunicipalCodes.Active = 0;
        }

        /// <summary>
        /// Clear removes the previous cell renderers. Two fresh text renderers are then packed and
        /// bound to columns 0 and 1 of a new store, so a tuple (code, name) shows the code followed
        /// by the name.
        /// </summary>
        private void RaiseCbUfCodes(List<Tuple<int, string>> mun)
        {
            _cbMunicipalCodes.Clear();

            var idCell = new CellRendererText();
            var munCell = new CellRendererText();
            _cbMunicipalCodes.PackStart(idCell, false);
            _cbMunicipalCodes.PackStart(munCell, false);

            _cbMunicipalCodes.AddAttribute(idCell, "text", 0);
            _cbMunicipalCodes.AddAttribute(munCell, "text", 1);

            var store = new ListStore(typeof(int), typeof(string));
            _cbMunicipalCodes.Model = store;

            // The null check lets the method accept null and leave an empty list.
            if (mun != null) foreach (var munInfo in mun) store.AppendValues(munInfo.Item1, munInfo.Item2);
            _cbMunicipalCodes.ShowAll();
        }

        /// <summary>
        /// Copies the selected municipality's name into txtXMun, using the list of the currently
        /// selected state. A selection of -1 is ignored, and a null name becomes empty.
        /// </summary>
        protected void CbMunicipalCodes_Changed(object sender, EventArgs e)
        {
            var lstMunKeyvpair = BrazilFiscalConfigBE.UFCodes.ElementAt(_cbUFCodes.Active);
            var listMun = lstMunKeyvpair.Value;

            if (listMun == null) return;

            if (listMun.Count >= _cbMunicipalCodes.Active && _cbMunicipalCodes.Active > -1)
                txtXMun.Text = listMun.ElementAt(_cbMunicipalCodes.Active).Item2 ?? string.Empty;
        }

        /// <summary>
        /// Saves in the order identification, NFCe, NFe, NFSe, SAT, MEI, and stops at the first
        /// response with Success false after showing its message. Validation failures arrive as
        /// exceptions from the Validate methods and end in the catch, which shows the message.
        /// Sections saved before a failure stay saved, and only a run that reaches the end reloads
        /// the widgets.
        /// </summary>
        protected void BtSave_Clicked(XDctrButtonWT button)
        {
            try
            {
                // Identificacao
                var response = SaveGlobalConfigs();
                if (response is not null && response.Success == false)
                {
                    response.ShowErrorMessage(true);
                    return;
                }


                response = SaveNFCe();
                if (response is not null && response.Success == false)
                {
                    response.ShowErrorMessage(true);
                    return;
                }

                response = SaveNFe();
                if (response is not null && response.Success == false)
                {
                    response.ShowErrorMessage(true);
                    return;
                }

                response = SaveNFSe();
                if (response is not null && response.Success == false)
                {
                    response.ShowErrorMessage(true);
                    return;
                }
                // SaveSAT and SaveMEI return nothing, so problems in them surface only as
                // exceptions caught below.
                SaveSAT();
                SaveMEI();
                RaiseProperties();
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, "Erro", ex.Message);
            }
        }

        /// <summary>
        /// Rejects SAT and NFCe ticked together, then copies the identification widgets into
        /// _fiscalConfig. It validates only when NFCe or NFe is ticked, stores the config, and
        /// publishes it to GlobalVars and DataOperationsManager.
        /// </summary>
        private FunctionResponse SaveGlobalConfigs()
        {
            var response = new FunctionResponse {Success = true};
            // This check runs before anything is copied, so with both ticked, no section is saved.
            if (ckNFCeButtonActive.Active && ckSATButtonActive.Active)
            {
                response.AppendError(
                    "Não pode utilizar SAT e NFCe em simultâneo. Por favor opte por um.");
                return response;
            }

            _fiscalConfig.IE = txtIE.Text.Replace(".", "").Replace("-", "").Trim();
            _fiscalConfig.XLgr = txtXLgr.Text.Trim();
            _fiscalConfig.Nro = txtNro.Text.Trim();
            // The state code is the first part of the UFCodes key at the combo position, or 0 with
            // no selection, which Validate rejects when NFCe or NFe is ticked.
            _fiscalConfig.UFCode =
                _cbUFCodes.Active >= 0
                    ? BrazilFiscalConfigBE.UFCodes.ElementAt(_cbUFCodes.Active).Key.Item1
                    : 0;

            // The municipality is taken from the selected state's list at the combo position. With
            // no municipality selected, the code is 0.
            _fiscalConfig.MunicipalCode =
                _cbMunicipalCodes.Active >= 0
                    ? BrazilFiscalConfigBE.UFCodes.ElementAt(_cbUFCodes.Active).Value
                        .ElementAtOrDefault(_cbMunicipalCodes.Active).Item1
                    : 0;

            _fiscalConfig.XMun = txtXMun.Text.Trim();
            _fiscalConfig.XCpl = txtXCpl.Text.Trim();
            _fiscalConfig.CEP = txtCEP.Text.Trim();
            _fiscalConfig.XBairro = txtXBairro.Text.Trim();
            // Removes spaces, plus signs, hyphens and parentheses, so "(11) 2345-6789" is saved as
            // "1123456789".
            _fiscalConfig.Fone =
                txtFone.Text.Replace(" ", "").Replace("+", "").Replace("-", "").Replace("(", "").Replace(")", "")
                    .Trim();
            // Combo index 0 to 3 becomes regime code 1 to 4.
            _fiscalConfig.CodigoRegimeTributario = (RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TNFeInfNFeEmitCRT) (_cbCRT.Active + 1);
            // Validate returns true or throws. A missing field therefore ends in BtSave_Clicked's
            // catch before anything is stored.
            if ((ckNFCeButtonActive.Active || ckNFeButtonActive.Active) && !Validate(_fiscalConfig))
                return response;

            // When the store fails, the method returns before updating GlobalVars, so the rest of
            // the program keeps the previous config.
            if (!_provider.Save(_fiscalConfig, _isFiscalConfigNew))
                return response;

            // After a store, the rest of the program sees the new config through GlobalVars, and
            // DataOperationsManager is told of the update.
            GlobalVars.GlobalBrazilFiscalConfig = _fiscalConfig;
            DataOperationsManager.OnUpdate(_fiscalConfig);

            return response;
        }

        /// <summary>
        /// Requires a whole-number timeout, then copies the NFCe widgets into _nfce and validates
        /// only when activation is ticked. It stores the entity with its Active flag, then resets
        /// the certificate cache, publishes the entity and saves the terminal configuration.
        /// </summary>
        private FunctionResponse SaveNFCe()
        {
            var response = new FunctionResponse {Success = true};
            // A timeout such as "30s", or an empty field, stops here before _nfce is changed, and
            // the save chain ends with this message.
            if (!int.TryParse(txtNFCeTimeout.Text, out var timeout))
            {
                response.AppendError("Não inseriu um timeout válido.");
                return response;
            }

            _nfce.Timeout = timeout;
            _nfce.CIdToken = txtNFCeCIdToken.Text.Trim();
            _nfce.CSC = txtNFCeCSC.Text.Trim();
            _nfce.CertificateKey = txtNFCeCertificateKey.Text.Trim();
            _nfce.Responsible = _entryNfceResponsible.Text.Trim();
            _nfce.BackupLocation = txtNFCeBackup.Text.Trim();
            _nfce.TechRespEnabled = ckNFCeButtonTechRespEnabled.Active;
            _nfce.ContingencyEnabled = ckNFCeButtonContingencyEnabled.Active;
            // Index 0 becomes 1 (production) and index 1 becomes 2 (homologation), passing through
            // the NfceEnvironment enum.
            _nfce.AmbientType = (int) (RalnoRa.Entities.Brazil.NFCe.NfceEnvironment) (cbNFCeAmbientType.Active + 1);
            _nfce.QRCodeVersion = cbNFCeQRCodeVersion.Active == 1
                ? NFCeQRCodeVersion.Version3_00
                : NFCeQRCodeVersion.Version2_00;
            _nfce.OfflineEnabled = ckNFCeButtonOfflineEnabled.Active;

            if (ckNFCeButtonActive.Active && !Validate(_nfce))
                return response;

            // Active is written only after validation, so a failed check leaves the entity's
            // previous Active flag in place.
            _nfce.Active = ckNFCeButtonActive.Active;
            if (!_provider.Save(_nfce, _isNFCeNew))
                return response;

            // Later saves from this dialog are flagged as updates.
            _isNFCeNew = false;

            // Runs only after a successful store, just before the entity is published through
            // GlobalVars.
            NFCeConfigBE.ResetCertificateCache();

            GlobalVars.GlobalNfceConfig = _nfce;
            _terminalProvider.Save(IniFile.TerminalConfiguration, false);

            //Show info if took place
            if (_nfce.Active) MessageDG.ShowInfo(this, "Info", "NFCe - Gravado com sucesso");
            return response;
        }

        /// <summary>
        /// Mirrors SaveNFCe, except that the activation flag is kept in the terminal configuration,
        /// not on the entity.
        /// </summary>
        private FunctionResponse SaveNFe()
        {
            var response = new FunctionResponse {Success = true};
            if (!int.TryParse(txtNFeTimeout.Text, out var timeout))
            {
                response.AppendError("Não inseriu um timeout válido.");
                return response;
            }

            _nfe.Timeout = timeout;
            _nfe.CertificateKey = txtNFeCertificateKey.Text.Trim();
            _nfe.BackupLocation = txtNFeBackup.Text.Trim();
            _nfe.Responsible = txtNFeResponsible.Text.Trim();
            // Index 0 becomes 1 (production) and index 1 becomes 2 (homologation).
            _nfe.AmbientType = cbNFeAmbientType.Active + 1;
            _nfe.TechRespEnabled = ckNFeButtonTechRespEnabled.Active;

            if (ckNFeButtonActive.Active && !Validate(_nfe))
                return response;

            if (!_provider.Save(_nfe, _isNFeNew))
                return response;

            _isNFeNew = false;

            NFeConfigBE.ResetCertificateCache();

            GlobalVars.GlobalNfeConfig = _nfe;

            // The flag is written only after the entity store succeeded, so a failed store leaves
            // the previous NFe activation in place.
            IniFile.TerminalConfiguration.TerminalMisc.NFeActive = ckNFeButtonActive.Active;
            _terminalProvider.Save(IniFile.TerminalConfiguration, false);

            //Show info if took place
            if (IniFile.TerminalConfiguration.TerminalMisc.NFeActive)
                MessageDG.ShowInfo(this, "Info", "NFe - Gravado com sucesso");
            return response;
        }

        /// <summary>
        /// Parses the municipal registration, then the timeout, so a bad IM is reported first. It
        /// then follows the same store, cache-reset, publish and terminal-flag steps as SaveNFe.
        /// </summary>
        private FunctionResponse SaveNFSe()
        {
            var response = new FunctionResponse {Success = true};
            // Both parses run even when NFSe is inactive, so a non-numeric IM stops the save chain
            // before SAT and MEI.
            if (!int.TryParse(txtNFSeIM.Text, out var im))
            {
                response.AppendError("Não inseriu uma Ins. Municipal válida.");
                return response;
            }

            if (!int.TryParse(txtNFSeTimeout.Text, out var timeout))
            {
                response.AppendError("Não inseriu um timeout válido.");
                return response;
            }

            _nfse.IM = im;
            _nfse.Timeout = timeout;
            _nfse.CertificateKey = txtNFSeCertificateKey.Text.Trim();
            _nfse.BackupLocation = txtNFSeBackup.Text.Trim();
            _nfse.AmbientType = cbNFSeAmbientType.Active + 1;

            if (ckNFSeButtonActive.Active && !Validate(_nfse))
                return response;

            if (!_provider.Save(_nfse, _isNFSeNew))
                return response;

            _isNFSeNew = false;

            NFSeConfigBE.ResetCertificateCache();

            GlobalVars.GlobalNfseConfig = _nfse;

            // As with NFe, the activation flag lives in the terminal configuration and is written
            // after the entity store.
            IniFile.TerminalConfiguration.TerminalMisc.NFSeActive = ckNFSeButtonActive.Active;
            _terminalProvider.Save(IniFile.TerminalConfiguration, false);

            //Show info if took place
            if (IniFile.TerminalConfiguration.TerminalMisc.NFSeActive)
                MessageDG.ShowInfo(this, "Info", "NFSe - Gravado com sucesso");
            return response;
        }

        /// <summary>
        /// Copies the SAT tab into _sat, validates only when SAT is active and the entity is not a
        /// client, then stores the terminal flag followed by the entity.
        /// </summary>
        private void SaveSAT()
        {
            _sat.XmlPath = txtSATXmlPath.Text;
            _sat.CompositeKey = txtSATCompositeKey.Text;
            _sat.ActivationCode = txtSATActivationCode.Text;
            _sat.NumSerie = txtSATNumSerie.Text;
            _sat.UseItemForService = rbSATServiceAsItem.Active;
            _sat.DisableImages = chkDisableImages.Active;
            // Throws when nothing is selected in the device combo, because the lookup key is
            // ActiveText.
            _sat.DllEnumValue = (int) _dllEnumDic[cbSATEnum.ActiveText];
            _sat.Version = cbSATVersion.Active;
            // The company CNPJ comes from SatDllCallFactory, not from the identification fields.
            _sat.CompanyCnpj = SatDllCallFactory.CompanyCNPJ;

            _sat.IsServer = checkBoxSATServer.Active;
            // Convert.ToInt32 throws on empty or non-numeric text, and BtSave_Clicked shows that
            // error.
            _sat.ServerTerminalId = Convert.ToInt32(txtSATServerTerminalId.Text);

            // Validate returns true or throws, so a failed check leaves both the terminal flag and
            // the entity unsaved.
            if (ckSATButtonActive.Active && !_sat.IsClient && !Validate(_fiscalConfig, _sat)) return;

            // The flag is written before the entity. Both are written even when SAT is inactive,
            // so an inactive SAT config is still stored.
            IniFile.TerminalConfiguration.SatFiscalBr = ckSATButtonActive.Active;
            _terminalProvider.Save(IniFile.TerminalConfiguration, false);
            _provider.Save(_sat);
            if (IniFile.TerminalConfiguration.SatFiscalBr)
                MessageDG.ShowInfo(this, "Info", "SAT - Gravado com sucesso");
        }

        private void SaveMEI()
        {
            // Stored on every save, whether or not the checkbox was sensitive.
            IniFile.TerminalConfiguration.TerminalMisc.MEIActive = ckMEIActive.Active;

            _terminalProvider.Save(IniFile.TerminalConfiguration, false);

            //Show info if took place
            if (IniFile.TerminalConfiguration.TerminalMisc.MEIActive)
                MessageDG.ShowInfo(this, "Info", "MEI - Gravado com sucesso");
        }

        /// <summary>
        /// Closes without saving. Any edits not yet saved are dropped.
        /// </summary>
        protected void BtExit_Clicked(XDctrButtonWT button)
        {
            Destroy();
        }

        /// <summary>
        /// Imports an A1 certificate file. The password must be typed first, because it is copied
        /// into the entity before the file is read.
        /// </summary>
        protected void CertificationNFCeFinder_Clicked(XDctrButtonWT button)
        {
            _nfce.CertificateKey = txtNFCeCertificateKey.Text;
            if (string.IsNullOrEmpty(_nfce.CertificateKey))
            {
                MessageDG.ShowExclamation(this, "Info",
                    "Indique a chave do certificado antes da importação do certificado");
                return;
            }

            var fc = new FileChooserDialog("Certificado", this, FileChooserAction.Open, "Cancelar",
                ResponseType.Cancel, "Selecionar", ResponseType.Accept);
            // Only files matching *.pfx are offered.
            var filter = new FileFilter() {Name = "pfx"};
            filter.AddPattern("*.pfx");

            fc.AddFilter(filter);
            if (fc.Run() == (int) ResponseType.Accept)
            {
                try
                {
                    var res = File.ReadAllBytes(fc.Filename);
                    // The file bytes are kept in the entity as Base64 and the stored serial number
                    // is cleared, so the entity now refers to the file. They are persisted only
                    // when the user saves.
                    _nfce.CertificateBase64 = Convert.ToBase64String(res);
                    _nfce.CertificateSerialNumber = null;

                    // Reading Certificate back drives the indicator and expiry label. Any
                    // exception is logged and reported as a wrong-password message.
                    var certificate = _nfce.Certificate;
                    if (certificate != null)
                    {
                        ckNFCeCertificate.Active = true;
                        lbNFCeCertificateValidity.Text = _nfce.CertificateType + " - Válido até " +
                                                         certificate.NotAfter.Day + "/" + certificate.NotAfter.Month +
                                                         "/" + certificate.NotAfter.Year + ".";

                        if (certificate.NotAfter.Year < DateTime.Now.Year ||
                            (certificate.NotAfter.Year == DateTime.Now.Year &&
                             certificate.NotAfter.Month <= DateTime.Now.Month))
                        {
                            lbNFCeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                        }
                        else
                        {
                            lbNFCeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    MessageDG.ShowError(this, "Erro", "Verifique se a chave está correta");
                }

                // The chooser is destroyed on both branches, after the import attempt or on
                // cancel.
                fc.Destroy();
            }
            else
            {
                fc.Destroy();
            }
        }

        /// <summary>
        /// Takes the certificate returned by X509CertificatesUtil.GetFromStore and records its
        /// serial number. It clears the password and the Base64 file, so the entity refers to the
        /// store certificate.
        /// </summary>
        protected void CertificationNFCeFinderA3_Clicked(XDctrButtonWT button)
        {
            _nfce.CertificateKey = null;

            try
            {
                var certificate = RalnoRa.Utils.X509CertificatesUtil.GetFromStore();
                _nfce.CertificateSerialNumber = certificate.SerialNumber;
                _nfce.CertificateBase64 = null;
                if (certificate != null)
                {
                    ckNFCeCertificate.Active = true;
                    lbNFCeCertificateValidity.Text = _nfce.CertificateType + " - Válido até " +
                                                     certificate.NotAfter.Day + "/" + certificate.NotAfter.Month +
                                                     "/" + certificate.NotAfter.Year + ".";

                    if (certificate.NotAfter.Year < DateTime.Now.Year ||
                        (certificate.NotAfter.Year == DateTime.Now.Year &&
                         certificate.NotAfter.Month <= DateTime.Now.Month))
                    {
                        lbNFCeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                    }
                    else
                    {
                        lbNFCeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowError(this, "Erro", "Não foi possível importar o certificado. Verifique se a chave está correta");
            }
        }

        /// <summary>
        /// Lets the user pick a backup folder. Only the chosen path is written to the entry;
        /// nothing is stored until Save.
        /// </summary>
        protected void BackupFolderNFCeFinder_Clicked(XDctrButtonWT button)
        {
            var fc = new FileChooserDialog("Pasta para Backups", this, FileChooserAction.SelectFolder, "Cancelar",
                ResponseType.Cancel, "Selecionar", ResponseType.Accept);
            if (fc.Run() == (int) ResponseType.Accept)
            {
                try
                {
                    txtNFCeBackup.Text = fc.Filename;
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    MessageDG.ShowError(this, "Erro", "Não é possível usar a pasta que selecionou.");
                }
            }

            fc.Destroy();
        }

        /// <summary>
        /// Enables or disables the NFCe controls with the checkbox. Ticking NFCe disables the SAT
        /// toggle; unticking re-enables SAT only while MEI is off.
        /// </summary>
        protected void CkButtonNFCeActive_Toggled(object sender, EventArgs e)
        {
            // The status button depends on the stored flag. It is enabled here only when NFCe was
            // active at the last load or save, and the else branch disables it whenever the box is
            // unticked.
            if(_nfce.Active)
                _nfceCheckServiceStatusButton.Sensitive = true;
            
            if (ckNFCeButtonActive.Active)
            {
                bottomNFCeFrame.Sensitive = true;
                ckNFCeButtonTechRespEnabled.Sensitive = true;
                ckNFCeButtonContingencyEnabled.Sensitive = true;
                cbNFCeAmbientType.Sensitive = true;
                cbNFCeQRCodeVersion.Sensitive = true;
                ckSATButtonActive.Sensitive = false;
                ckNFCeButtonOfflineEnabled.Sensitive = true;
            }
            else
            {
                bottomNFCeFrame.Sensitive = false;
                ckNFCeButtonTechRespEnabled.Sensitive = false;
                ckNFCeButtonContingencyEnabled.Sensitive = false;
                cbNFCeAmbientType.Sensitive = false;
                cbNFCeQRCodeVersion.Sensitive = false;
                if (!ckMEIActive.Active)
                    ckSATButtonActive.Sensitive = true;
                ckNFCeButtonOfflineEnabled.Sensitive = false;
                _nfceCheckServiceStatusButton.Sensitive = false;
            }
        }

        /// <summary>
        /// SetupNFCeBottomFrame assigns bottomNFCeFrame, so it has to run before that frame is
        /// packed below the activation row.
        /// </summary>
        private void SetupNFCeTab(NotebookXD bottomNotebook)
        {
            var nfceVBox = new VBox();
            var activationHbox = new HBox();

            SetupNFCeActivationHBox(activationHbox);
            SetupNFCeBottomFrame();

            nfceVBox.PackStart(activationHbox, false, true, (uint)ViewUtils.scaleHeight(5));
            nfceVBox.PackStart(bottomNFCeFrame, true, true, (uint)ViewUtils.scaleHeight(5));

            bottomNotebook.AddNewTab("NFCe", null, nfceVBox);
        }

        /// <summary>
        /// Builds the NFCe activation row. Every control except the activation box starts disabled.
        /// </summary>
        private void SetupNFCeActivationHBox(HBox activationHbox)
        {
            ckNFCeButtonActive = new CheckButton("Ativar")
            {
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(30)
            };
            ckNFCeButtonActive.Toggled += CkButtonNFCeActive_Toggled;

            ckNFCeButtonOfflineEnabled = new CheckButton("Emissão em contingência (offline)")
            {
                Sensitive = false,
                WidthRequest = ViewUtils.scale(205),
                HeightRequest = ViewUtils.scaleHeight(30)
            };

            ckNFCeButtonTechRespEnabled = new CheckButton("Indicar responsável técnico")
            {
                Sensitive = false,
                WidthRequest = ViewUtils.scale(170),
                HeightRequest = ViewUtils.scaleHeight(30)
            };

            ckNFCeButtonContingencyEnabled = new CheckButton("Ativar contingência") {Sensitive = false};
            
            _nfceCheckServiceStatusButton = new XDctrButtonWT
            {
                Text = "Verificar serviço",
                Sensitive = false,
                WidthRequest = ViewUtils.scale(120),
                HeightRequest = ViewUtils.scaleHeight(30)
            };
            // The lambda reads _nfceManager at click time and uses the manager created in
            // LoadVars.
            _nfceCheckServiceStatusButton.Clicked += sender => OnCheckServiceButtonClicked(_nfceManager);
            
            // Index 0 is production and index 1 homologation. The combo starts on homologation.
            cbNFCeAmbientType = new ComboBox(new[] {"Produção", "Homologação"})
            {
                Sensitive = false, Active = 1, WidthRequest = ViewUtils.scale(120),
                HeightRequest = ViewUtils.scaleHeight(30)
            };

            // QR code versions are listed by display name in enum order. SaveNFCe maps index 1 to
            // version 3.00 and any other index to 2.00.
            cbNFCeQRCodeVersion =
                new ComboBox(EnumExtensions.GetEnumDisplayNames(typeof(NFCeQRCodeVersion)).ToArray())
                {
                    Sensitive = false,
                    Active = 0,
                    WidthRequest = ViewUtils.scale(120),
                    HeightRequest = ViewUtils.scaleHeight(30)
                };

            activationHbox.HeightRequest = ViewUtils.scaleHeight(30);
            activationHbox.PackStart(ckNFCeButtonActive, false, true, (uint)ViewUtils.scaleHeight(5));
            // PackEnd places items from the right edge, so after the activation box the row reads
            // left to right: technical responsible, offline, status button, environment, QR
            // version.
            activationHbox.PackEnd(cbNFCeQRCodeVersion, false, true, (uint)ViewUtils.scaleHeight(5));
            activationHbox.PackEnd(cbNFCeAmbientType, false, true, (uint)ViewUtils.scaleHeight(5));
            activationHbox.PackEnd(_nfceCheckServiceStatusButton, false, true, (uint)ViewUtils.scaleHeight(5));
            activationHbox.PackEnd(ckNFCeButtonOfflineEnabled, false, true, (uint)ViewUtils.scaleHeight(5));
            activationHbox.PackEnd(ckNFCeButtonTechRespEnabled, false, true, (uint)ViewUtils.scaleHeight(5));
        }

        /// <summary>
        /// Builds the NFCe details frame: CSC and cIdToken, certificate, accountant, and backup
        /// folder with timeout. The frame starts disabled.
        /// </summary>
        private void SetupNFCeBottomFrame()
        {
            bottomNFCeFrame =
                new Frame("Informações Complementares") {Sensitive = false};

            var hBoxCSC = new HBox();

            var ui_nfcecsc = new Label("CSC") {Xalign = 0, WidthRequest = ViewUtils.scale(120)};

            txtNFCeCSC = new Entry {WidthRequest = ViewUtils.scale(250)};

            var ui_nfcecidtoken = new Label("CIdToken") {Xalign = 0, WidthRequest = ViewUtils.scale(80)};

            // cIdToken takes up to six characters. Validate(NFCeConfigBE) also rejects any value
            // for which StringToIntIgnoreErrors, given 0 as fallback, returns 0.
            txtNFCeCIdToken = new EntryXD {Format = EntryXD.FormatType.Integer, MaxLength = 6, HasFrame = true};
            txtNFCeCIdToken.WidthRequest = ViewUtils.scale(150);

            hBoxCSC.PackStart(ui_nfcecsc, false, false, (uint)ViewUtils.scaleHeight(5));
            hBoxCSC.PackStart(txtNFCeCSC, false, false, (uint)ViewUtils.scaleHeight(5));
            hBoxCSC.PackStart(ui_nfcecidtoken, false, false, (uint)ViewUtils.scaleHeight(5));
            hBoxCSC.PackStart(txtNFCeCIdToken, false, false, (uint)ViewUtils.scaleHeight(5));

            var bottomNfceVBox = new VBox();
            bottomNfceVBox.PackStart(hBoxCSC, false, true, (uint)ViewUtils.scaleHeight(5));

            var nfceCertificateBox = new HBox();
            var ui_nfcecertKey = new Label("Chave") {Xalign = 0, WidthRequest = ViewUtils.scale(120)};
            // The certificate password is masked with the bullet character.
            txtNFCeCertificateKey = new Entry
            {
                Visibility = false, 
                InvisibleChar = '●', 
                WidthRequest = ViewUtils.scale(250)
            };
            
            var ui_lbCertifNfceCheck = new Label("Certificado") {Xalign = 0, WidthRequest = ViewUtils.scale(80)};
            
            // Indicator only. The NFCe import handlers tick it.
            ckNFCeCertificate = new CheckButton {Sensitive = false};
            var ui_btnCertifNfceFinder = new XDctrButtonWT {Text = "Importar Certificado A1..."};
            ui_btnCertifNfceFinder.Clicked += CertificationNFCeFinder_Clicked;
            var ui_btnCertifNfceFinderA3 = new XDctrButtonWT {Text = "A3..."};
            ui_btnCertifNfceFinderA3.Clicked += CertificationNFCeFinderA3_Clicked;
            lbNFCeCertificateValidity = new Label("Sem certificado") {Xalign = 0, WidthRequest = ViewUtils.scale(200)};

            nfceCertificateBox.PackStart(ui_nfcecertKey, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceCertificateBox.PackStart(txtNFCeCertificateKey, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceCertificateBox.PackStart(ui_btnCertifNfceFinder, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceCertificateBox.PackStart(ui_btnCertifNfceFinderA3, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceCertificateBox.PackStart(ckNFCeCertificate, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceCertificateBox.PackStart(lbNFCeCertificateValidity, false, false, (uint)ViewUtils.scaleHeight(5));
            bottomNfceVBox.PackStart(nfceCertificateBox, false, true, (uint)ViewUtils.scaleHeight(5));

            var responsibleBox = new HBox();
            var ui_nfceResponsibleLb =
                new Label("Contador (CNPJ/CPF)") {Xalign = 0, WidthRequest = ViewUtils.scale(120)};

            _entryNfceResponsible = new Entry
            {
                WidthRequest = ViewUtils.scale(250),
                HasFrame = true,
                TooltipMarkup = "Autoriza o contador a acessar e baixar o XML da nota diretamente na SEFAZ."
            };

            responsibleBox.PackStart(ui_nfceResponsibleLb, false, false, (uint)ViewUtils.scaleHeight(5));
            responsibleBox.PackStart(_entryNfceResponsible, false, false, (uint)ViewUtils.scaleHeight(5));
            bottomNfceVBox.PackStart(responsibleBox, false, true, (uint)ViewUtils.scaleHeight(5));


            var nfceBackUpBox = new HBox();
            var ui_nfcebackup = new Label("Local Backup") {Xalign = 0, WidthRequest = ViewUtils.scale(120)};

            txtNFCeBackup = new Entry {WidthRequest = ViewUtils.scale(250)};

            var ui_btnBackupFolderNfceFinder =
                new XDctrButtonWT {Text = "Selecionar..."};
            ui_btnBackupFolderNfceFinder.Clicked += BackupFolderNFCeFinder_Clicked;

            var ui_lbTimeoutNfce =
                new Label("Timeout (em segundos)") {Xalign = 0, WidthRequest = ViewUtils.scale(145)};

            txtNFCeTimeout = new Entry {WidthRequest = ViewUtils.scale(80)};

            nfceBackUpBox.PackStart(ui_nfcebackup, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceBackUpBox.PackStart(txtNFCeBackup, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceBackUpBox.PackStart(ui_btnBackupFolderNfceFinder, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceBackUpBox.PackStart(ui_lbTimeoutNfce, false, false, (uint)ViewUtils.scaleHeight(5));
            nfceBackUpBox.PackStart(txtNFCeTimeout, false, false, (uint)ViewUtils.scaleHeight(5));
            bottomNfceVBox.PackStart(nfceBackUpBox, false, true, (uint)ViewUtils.scaleHeight(5));

            // Wraps the details in a vertically scrolling window, so the frame stays usable when
            // the dialog is small.
            var scrollBottomFrame = SetBottomFrameScroll(bottomNfceVBox);
            
            bottomNFCeFrame.Add(scrollBottomFrame);
        }

        /// <summary>
        /// Same A1 import flow as for NFCe, working on the NFe entity and its indicator.
        /// </summary>
        protected void CertificationNFeFinder_Clicked(XDctrButtonWT button)
        {
            _nfe.CertificateKey = txtNFeCertificateKey.Text;
            if (string.IsNullOrEmpty(_nfe.CertificateKey))
            {
                MessageDG.ShowExclamation(this, "Info",
                    "Indique a chave do certificado antes da importação do certificado");
                return;
            }

            var fc = new FileChooserDialog("Certificado", this, FileChooserAction.Open, "Cancelar",
                ResponseType.Cancel, "Selecionar", ResponseType.Accept);
            var filter = new FileFilter {Name = "pfx"};
            filter.AddPattern("*.pfx");

            fc.AddFilter(filter);
            if (fc.Run() == (int) ResponseType.Accept)
            {
                try
                {
                    var res = File.ReadAllBytes(fc.Filename);
                    // The file bytes are stored in the entity as Base64, and are persisted only
                    // when the user saves.
                    _nfe.CertificateBase64 = Convert.ToBase64String(res);

                    var certificate = _nfe.Certificate;
                    if (certificate != null)
                    {
                        cbNFeCertificate.Active = true;
                        lbNFeCertificateValidity.Text = _nfe.CertificateType + " - Válido até " +
                                                        certificate.NotAfter.Day + "/" + certificate.NotAfter.Month +
                                                        "/" + certificate.NotAfter.Year + ".";

                        if (certificate.NotAfter.Year < DateTime.Now.Year ||
                            (certificate.NotAfter.Year == DateTime.Now.Year &&
                             certificate.NotAfter.Month <= DateTime.Now.Month))
                        {
                            lbNFeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                        }
                        else
                        {
                            lbNFeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    MessageDG.ShowError(this, "Erro", "Verifique se a chave está correta");
                }

                fc.Destroy();
            }
            else
            {
                fc.Destroy();
            }
        }

        /// <summary>
        /// Same A3 flow as for NFCe, storing the serial number on the NFe entity and clearing its
        /// password and Base64 file.
        /// </summary>
        protected void CertificationNFeFinderA3_Clicked(XDctrButtonWT button)
        {
            _nfe.CertificateKey = null;

            try
            {
                var certificate =  RalnoRa.Utils.X509CertificatesUtil.GetFromStore();
                _nfe.CertificateSerialNumber = certificate.SerialNumber;
                _nfe.CertificateBase64 = null;
                if (certificate != null)
                {
                    cbNFeCertificate.Active = true;
                    lbNFeCertificateValidity.Text = _nfe.CertificateType + " - Válido até " +
                                                    certificate.NotAfter.Day + "/" + certificate.NotAfter.Month +
                                                    "/" + certificate.NotAfter.Year + ".";

                    if (certificate.NotAfter.Year < DateTime.Now.Year ||
                        (certificate.NotAfter.Year == DateTime.Now.Year &&
                         certificate.NotAfter.Month <= DateTime.Now.Month))
                    {
                        lbNFeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                    }
                    else
                    {
                        lbNFeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowError(this, "Erro", "Não foi possível importar o certificado. Verifique se a chave está correta");
            }
        }

        /// <summary>
        /// Lets the user pick an NFe backup folder and writes only the path into the entry.
        /// </summary>
        protected void BackupFolderNFeFinder_Clicked(XDctrButtonWT button)
        {
            var fc = new FileChooserDialog("Pasta para Backups", this, FileChooserAction.SelectFolder, "Cancelar",
                ResponseType.Cancel, "Selecionar", ResponseType.Accept);
            if (fc.Run() == (int) ResponseType.Accept)
            {
                try
                {
                    txtNFeBackup.Text = fc.Filename;
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    MessageDG.ShowError(this, "Erro", "Não é possível usar a pasta que selecionou.");
                }
            }

            fc.Destroy();
        }

        /// <summary>
        /// Enables or disables the NFe frame, environment combo and technical-responsible option
        /// with the checkbox. NFe is not exclusive with SAT or NFCe here.
        /// </summary>
        protected void CkButtonNFeActive_Toggled(object sender, EventArgs e)
        {
            // The status button is enabled here only when the stored terminal flag says NFe is
            // active. Unticking the box always disables it.
            if(IniFile.TerminalConfiguration.TerminalMisc.NFeActive)
                _nfeCheckServiceStatusButton.Sensitive = true;
            
            if (ckNFeButtonActive.Active)
            {
                bottomNFeFrame.Sensitive = true;
                cbNFeAmbientType.Sensitive = true;
                ckNFeButtonTechRespEnabled.Sensitive = true;
            }
            else
            {
                bottomNFeFrame.Sensitive = false;
                cbNFeAmbientType.Sensitive = false;
                ckNFeButtonTechRespEnabled.Sensitive = false;
                _nfeCheckServiceStatusButton.Sensitive = false;
            }
        }
        
        /// <summary>
        /// Runs the status check of the manager passed by the button. A failed response shows its
        /// error as a warning, success shows a confirmation, and any exception becomes an error box
        /// with its message.
        /// </summary>
        private void OnCheckServiceButtonClicked(INFeBaseServicesManager baseServicesManager)
        {
            try
            {
                var response = baseServicesManager.CheckServiceStatus();
                if (!response.Success)
                {
                    MessageDispatcher.Show(response.GetErrorMessage(), "Status do Serviço", MessageButton.OK,
                        MessageImage.Warning);
                    return;
                }

                MessageDispatcher.Show("Serviço em operação!", "Status do serviço");
            }
            catch (Exception e)
            {
                MessageDispatcher.Show($"Falha ao consultar status do serviço\n{e.Message}.",
                    "Status do Serviço", MessageButton.OK, MessageImage.Error);
            }
        }
        
        /// <summary>
        /// SetupNFeBottomFrame assigns bottomNFeFrame, so it has to run before that frame is packed
        /// below the activation row.
        /// </summary>
        private void SetupNFeTab(NotebookXD bottomNotebook)
        {
            var nfeVBox = new VBox();
            var activationHbox = new HBox();

            SetupNFeActivationHBox(activationHbox);
            SetupNFeBottomFrame();

            nfeVBox.PackStart(activationHbox, false, true, (uint)ViewUtils.scaleHeight(5));
            nfeVBox.PackStart(bottomNFeFrame, true, true, (uint)ViewUtils.scaleHeight(5));

            bottomNotebook.AddNewTab("NFe", null, nfeVBox);
        }

        /// <summary>
        /// Builds the NFe activation row. Every control except the activation box starts disabled.
        /// </summary>
        private void SetupNFeActivationHBox(HBox activationHbox)
        {
            ckNFeButtonActive = new CheckButton("Ativar")
            {
                WidthRequest = ViewUtils.scale(100), 
                HeightRequest = ViewUtils.scaleHeight(30)
            };
            ckNFeButtonActive.Toggled += CkButtonNFeActive_Toggled;

            _nfeCheckServiceStatusButton = new XDctrButtonWT
            {
                Text = "Verificar serviço",
                Sensitive = false,
                WidthRequest = ViewUtils.scale(120),
                HeightRequest = ViewUtils.scaleHeight(30)
            };
            // The lambda reads _nfeManager at click time.
            _nfeCheckServiceStatusButton.Clicked += sender => OnCheckServiceButtonClicked(_nfeManager);

            // Index 0 is production and index 1 homologation. The combo starts on homologation.
            cbNFeAmbientType = new ComboBox(new[] {"Produção", "Homologação"})
            {
                Sensitive = false, Active = 1,
                WidthRequest = ViewUtils.scale(120), HeightRequest = ViewUtils.scaleHeight(30)
            };

            ckNFeButtonTechRespEnabled = new CheckButton("Indicar responsável técnico")
            {
                Sensitive = false,
                WidthRequest = ViewUtils.scale(170),
                HeightRequest = ViewUtils.scaleHeight(30)
            };

            activationHbox.HeightRequest = ViewUtils.scaleHeight(30);
            activationHbox.PackStart(ckNFeButtonActive, false, true, (uint)ViewUtils.scaleHeight(5));
            // Packed from the right, so the row reads: activation, technical responsible, status
            // button, environment.
            activationHbox.PackEnd(cbNFeAmbientType, false, true, (uint)ViewUtils.scaleHeight(5));
            activationHbox.PackEnd(_nfeCheckServiceStatusButton, false, true, (uint)ViewUtils.scaleHeight(5));
            activationHbox.PackEnd(ckNFeButtonTechRespEnabled, false, true, (uint)ViewUtils.scaleHeight(5));
        }

        /// <summary>
        /// Builds the NFe details frame: certificate, accountant, and backup folder with timeout,
        /// inside a vertical scroller.
        /// </summary>
        private void SetupNFeBottomFrame()
        {
            var hbox = new HBox();
            var vbox = new VBox();

            bottomNFeFrame =
                new Frame("Informações Complementares") {Sensitive = false};

            //Certificado
            var ui_certifExeKey = new Label("Chave") {Xalign = 0, WidthRequest = ViewUtils.scale(120)};
            // The certificate password is masked with the bullet character.
            txtNFeCertificateKey = new Entry {Visibility = false, InvisibleChar = '●', WidthRequest = ViewUtils.scale(250)};
            
            var ui_lbCertifCheck = new Label("Certificado") {Xalign = 0, WidthRequest = ViewUtils.scale(80)};
            
            cbNFeCertificate = new CheckButton {Sensitive = false};
            var ui_btnCertifFinder = new XDctrButtonWT {Text = "Importar Certificado A1..."};
            ui_btnCertifFinder.Clicked += CertificationNFeFinder_Clicked;
            var ui_btnCertifNFeA3Finder = new XDctrButtonWT {Text = "A3..."};
            ui_btnCertifNFeA3Finder.Clicked += CertificationNFeFinderA3_Clicked;
            lbNFeCertificateValidity = new Label("Sem certificado") {Xalign = 0, WidthRequest = ViewUtils.scale(200)};

            hbox.PackStart(ui_certifExeKey, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(txtNFeCertificateKey, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(ui_btnCertifFinder, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(ui_btnCertifNFeA3Finder, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(cbNFeCertificate, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(lbNFeCertificateValidity, false, false, (uint)ViewUtils.scaleHeight(5));
            vbox.PackStart(hbox, false, true, (uint)ViewUtils.scaleHeight(5));

            hbox = new HBox();

            var ui_nfeResponsibleLb =
                new Label("Contador (CNPJ/CPF)") {Xalign = 0, WidthRequest = ViewUtils.scale(120)};

            txtNFeResponsible = new Entry
            {
                WidthRequest = ViewUtils.scale(250),
                HasFrame = true,
                TooltipMarkup =
                    "Autoriza o contador a acessar e baixar o XML da nota diretamente na SEFAZ."
            };

            hbox.PackStart(ui_nfeResponsibleLb, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(txtNFeResponsible, false, false, (uint)ViewUtils.scaleHeight(5));
            vbox.PackStart(hbox, false, true, (uint)ViewUtils.scaleHeight(5));

            hbox = new HBox();

            var ui_lbBackup = new Label("Local Backup") {Xalign = 0, WidthRequest = ViewUtils.scale(120)};
            txtNFeBackup = new Entry {WidthRequest = ViewUtils.scale(250)};
            var ui_btnBackupFolderFinder =
                new XDctrButtonWT {Text = "Selecionar..."};
            ui_btnBackupFolderFinder.Clicked += BackupFolderNFeFinder_Clicked;

            var ui_lbTimeout =
                new Label("Timeout (em segundos)") {Xalign = 0, WidthRequest = ViewUtils.scale(145)};
            txtNFeTimeout = new Entry {WidthRequest = ViewUtils.scale(80)};

            hbox.PackStart(ui_lbBackup, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(txtNFeBackup, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(ui_btnBackupFolderFinder, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(ui_lbTimeout, false, false, (uint)ViewUtils.scaleHeight(5));
            hbox.PackStart(txtNFeTimeout, false, false, (uint)ViewUtils.scaleHeight(5));
            vbox.PackStart(hbox, false, true, (uint)ViewUtils.scaleHeight(5));
            
            var scrollBottomFrame = SetBottomFrameScroll(vbox);
            
            bottomNFeFrame.Add(scrollBottomFrame);
        }

        /// <summary>
        /// Same A1 import flow as for NFCe, working on the NFSe entity and its indicator.
        /// </summary>
        protected void CertificationNFSeFinder_Clicked(XDctrButtonWT button)
        {
            _nfse.CertificateKey = txtNFSeCertificateKey.Text;
            if (string.IsNullOrEmpty(_nfse.CertificateKey))
            {
                MessageDG.ShowExclamation(this, "Info",
                    "Indique a chave do certificado antes da importação do certificado");
                return;
            }

            var fc = new FileChooserDialog("Certificado", this, FileChooserAction.Open, "Cancelar",
                ResponseType.Cancel, "Selecionar", ResponseType.Accept);
            var filter = new FileFilter() {Name = "pfx"};
            filter.AddPattern("*.pfx");

            fc.AddFilter(filter);
            if (fc.Run() == (int) ResponseType.Accept)
            {
                try
                {
                    var res = File.ReadAllBytes(fc.Filename);
                    // The file bytes are stored in the entity as Base64, and are persisted only
                    // when the user saves.
                    _nfse.CertificateBase64 = Convert.ToBase64String(res);

                    var certificate = _nfse.Certificate;
                    if (certificate != null)
                    {
                        cbNFSeCertificate.Active = true;
                        lbNFSeCertificateValidity.Text = _nfse.CertificateType + " - Válido até " +
                                                         certificate.NotAfter.Day + "/" + certificate.NotAfter.Month +
                                                         "/" + certificate.NotAfter.Year + ".";

                        if (certificate.NotAfter.Year < DateTime.Now.Year ||
                            (certificate.NotAfter.Year == DateTime.Now.Year &&
                             certificate.NotAfter.Month <= DateTime.Now.Month))
                        {
                            lbNFSeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                        }
                        else
                        {
                            lbNFSeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    MessageDG.ShowError(this, "Erro", "Verifique se a chave está correta");
                }

                fc.Destroy();
            }
            else
            {
                fc.Destroy();
            }
        }

        /// <summary>
        /// Same A3 flow as for NFCe, storing the serial number on the NFSe entity and clearing its
        /// password and Base64 file.
        /// </summary>
        protected void CertificationNFSeFinderA3_Clicked(XDctrButtonWT button)
        {
            _nfse.CertificateKey = null;

            try
            {
                var certificate = RalnoRa.Utils.X509CertificatesUtil.GetFromStore();
                _nfse.CertificateSerialNumber = certificate.SerialNumber;
                _nfse.CertificateBase64 = null;
                if (certificate != null)
                {
                    cbNFSeCertificate.Active = true;
                    lbNFSeCertificateValidity.Text = _nfse.CertificateType + " - Válido até " +
                                                     certificate.NotAfter.Day + "/" + certificate.NotAfter.Month +
                                                     "/" + certificate.NotAfter.Year + ".";

                    if (certificate.NotAfter.Year < DateTime.Now.Year ||
                        (certificate.NotAfter.Year == DateTime.Now.Year &&
                         certificate.NotAfter.Month <= DateTime.Now.Month))
                    {
                        lbNFSeCertificateValidity.ModifyFg(StateType.Normal, new Color(255, 0, 0));
                    }
                    else
                    {
                        lbNFSeCertificateValidity.ModifyFg(StateType.Normal, new Color(0, 100, 0));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowError(this, "Erro", "Não foi possível importar o certificado. Verifique se a chave está correta");
            }
        }

        /// <summary>
        /// Lets the user pick an NFSe backup folder and writes only the path into the entry.
        /// </summary>
        protected void BackupFolderNFSeFinder_Clicked(XDctrButtonWT button)
        {
            var fc = new FileChooserDialog("Pasta para Backups", this, FileChooserAction.SelectFolder, "Cancelar",
                ResponseType.Cancel, "Selecionar", ResponseType.Accept);
            if (fc.Run() == (int) ResponseType.Accept)
            {
                try
                {
                    txtNFSeBackup.Text = fc.Filename;
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    MessageDG.ShowError(this, "Erro", "Não é possível usar a pasta que selecionou.");
                }
            }

            fc.Destroy();
        }

        /// <summary>
        /// Enables or disables the NFSe frame and environment combo. NFSe is not exclusive with the
        /// other document types here.
        /// </summary>
        protected void CkButtonNFSeActive_Toggled(object sender, EventArgs e)
        {
            if (ckNFSeButtonActive.Active)
            {
                bottomNFSeFrame.Sensitive = true;
                cbNFSeAmbientType.Sensitive = true;
            }
            else
            {
                bottomNFSeFrame.Sensitive = false;
                cbNFSeAmbientType.Sensitive = false;
            }
        }

        /// <summary>
        /// Lets the user pick the SAT XML folder and writes only the path into the entry.
        /// </summary>
        protected void SATXMLPathFinder_Clicked(XDctrButtonWT button)
        {
            var fc = new FileChooserDialog("Diretório para os XML", this, FileChooserAction.SelectFolder, "Cancelar",
                ResponseType.Cancel, "Selecionar", ResponseType.Accept);
            if (fc.Run() == (int) ResponseType.Accept)
            {
                try
                {
                    txtSATXmlPath.Text = fc.Filename;
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    MessageDG.ShowError(this, "Erro", "Não é possível usar a pasta que selecionou.");
                }
            }

            fc.Destroy();
        }

        /// <summary>
        /// Queries the selected SAT device for its status and shows the reply. If that fails, it
        /// retries through VirtualSAT and shows that reply instead.
        /// </summary>
        protected void TesteSAT_Clicked(XDctrButtonWT button)
        {
            var excMsg = string.Empty;
            try
            {
                var hasErro = false;


                // Throws for a device with no implementation. That exception goes straight to the
                // outer catch, which shows excMsg as it stands.
                var sat = SatDllCallFactory.GetInstance(_dllEnumDic[cbSATEnum.ActiveText]);
                var ret = string.Empty;

                if (sat == null) throw new Exception("Error Getting SatDllCall Class. Not implemented.");

                try
                {
                    // A session number is generated and passed to the status query. A non-empty
                    // reply is shown in an info box.
                    var numSessao = sat.GeraNumeroSessaoInt();
                    ret = sat.ConsultarSatStr(numSessao);
                }
                catch (Exception ex)
                {
                    Log.Write("[SAT]: " + ex);
                    excMsg = excMsg + ex.Message + "; ";
                    hasErro = true;
                }
                finally
                {
                    if (!hasErro)
                    {
                        if (ret != null && ret != string.Empty) MessageDG.ShowInfo(this, "Teste", ret);
                    }
                }

                // After a failure with the chosen device, the query is retried through VirtualSAT.
                // A reply containing "Erro" counts as a failure and is thrown with the reply as
                // its message.
                if (hasErro)
                {
                    try
                    {
                        var newSat = SatDllCallFactory.GetInstance(SatDllEnum.VirtualSAT);
                        var numSessao = newSat.GeraNumeroSessaoInt();
                        ret = newSat.ConsultarSatStr(numSessao);
                        if (!ret.Contains("Erro")) hasErro = false;
                        else
                            throw new Exception(ret);
                    }
                    catch (Exception ex)
                    {
                        Log.Write("[SAT]: " + ex);
                        // Rethrown to the outer catch, whose box shows excMsg, which holds the
                        // message from the first attempt.
                        throw ex;
                    }
                    finally
                    {
                        if (!hasErro)
                        {
                            if (ret != null && ret != string.Empty)
                                MessageDG.ShowInfo(this, "Teste", ret);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, "Erro", excMsg);
                Log.Write("[SAT]: " + ex);
            }
        }

        /// <summary>
        /// Enables or disables the SAT frame and its activation-row controls. Ticking SAT disables
        /// the NFCe toggle; unticking re-enables NFCe only while MEI is off.
        /// </summary>
        protected void CkButtonSATActive_Toggled(object sender, EventArgs e)
        {
            if (ckSATButtonActive.Active)
            {
                bottomSATFrame.Sensitive = true;
                cbSATEnum.Sensitive = true;
                cbSATVersion.Sensitive = true;
                checkBoxSATServer.Sensitive = true;
                testSAT.Sensitive = true;
                ckNFCeButtonActive.Sensitive = false;
            }
            else
            {
                bottomSATFrame.Sensitive = false;
                cbSATEnum.Sensitive = false;
                cbSATVersion.Sensitive = false;
                checkBoxSATServer.Sensitive = false;
                testSAT.Sensitive = false;
                if (!ckMEIActive.Active)
                    ckNFCeButtonActive.Sensitive = true;
            }
        }

        /// <summary>
        /// Unticks the server box straight away when it is ticked while SatClient is the selected
        /// device.
        /// </summary>
        private void CheckBoxSATServer_Toggled(object sender, EventArgs e)
        {
            // If is server we cannot use a network sat since it is not supported lib.
            if (checkBoxSATServer.Active && _dllEnumDic[cbSATEnum.ActiveText] == SatDllEnum.SatClient)
            {
                checkBoxSATServer.Active = false;
                MessageDG.ShowError(this, "Erro configuração",
                    "Servidor não pode utilizar SAT de rede (SatClient). Selecione um dispositivo SAT válido.");
            }
        }

        /// <summary>
        /// Rejects SatClient while the server box is ticked by restoring the previous device. It
        /// otherwise switches between the fields for a local device and the network-SAT terminal
        /// id.
        /// </summary>
        private void CbSATEnum_Changed(object sender, EventArgs e)
        {
            if (_dllEnumDic[cbSATEnum.ActiveText] == SatDllEnum.SatClient)
            {
                // If is server we cannot use a network sat since it is not supported lib.
                if (checkBoxSATServer.Active)
                {
                    // Setting Active fires this handler again for the previous device. When that
                    // device is not SatClient, the nested call takes the else branch before this
                    // one resumes.
                    cbSATEnum.Active = previousSelectedSATEnum;
                    MessageDG.ShowError(this, "Erro configuração",
                        "Servidor não pode utilizar SAT de rede (SatClient). Selecione um dispositivo SAT válido.");
                }
                else if((int)_dllEnumDic[cbSATEnum.ActiveText] != _sat.DllEnumValue)
                {
                    // Switching to SatClient from a different saved device disables the
                    // local-device fields and enables the server terminal id. Reselecting the
                    // saved SatClient leaves sensitivity as it is.
                    SetSensitiveHBoxSat(false);

                    txtSATServerTerminalId.Sensitive = true;
                    txtSATXmlPath.Sensitive = true;
                    satFolderFinder.Sensitive = true;
                }
            }
            else
            {
                // A local device: its fields are enabled and the server terminal id is disabled.
                SetSensitiveHBoxSat(true);

                txtSATServerTerminalId.Sensitive = false;
                satFolderFinder.Sensitive = true;
                txtSATXmlPath.Sensitive = true;
            }

            // Recorded last, so after a revert it holds the restored position.
            previousSelectedSATEnum = cbSATEnum.Active;
        }

        /// <summary>
        /// Switches the fields used only with a local SAT device: both signature buttons, serial,
        /// image option, service mode and activation code.
        /// </summary>
        private void SetSensitiveHBoxSat(bool value)
        {
            btnGenerateAcSignature.Sensitive = value;
            btnCopyAcSignature.Sensitive = value;
            txtSATNumSerie.Sensitive = value;
            chkDisableImages.Sensitive = value;
            rbSATServiceAsItem.Sensitive = value;
            txtSATActivationCode.Sensitive = value;
            txtSATActivationCode.Sensitive = value;
        }

        /// <summary>
        /// MEI excludes both NFCe and SAT. Turning it off re-enables each of them only when the
        /// other is not ticked.
        /// </summary>
        protected void CkMEIActive_Toggled(object sender, EventArgs e)
        {
            if (ckMEIActive.Active)
            {
                ckNFCeButtonActive.Sensitive = false;
                ckSATButtonActive.Sensitive = false;
                // Sensitivity is cleared before unticking. The toggle handlers that fire on
                // unticking test ckMEIActive, which is already on, so both boxes stay disabled.
                ckNFCeButtonActive.Active = false;
                ckSATButtonActive.Active = false;
            }
            else
            {
                // Re-enables each toggle only when the other is unticked, keeping NFCe and SAT
                // exclusive.
                if (!ckSATButtonActive.Active)
                    ckNFCeButtonActive.Sensitive = true;

                if (!ckNFCeButtonActive.Active)
                    ckSATButtonActive.Sensitive = true;
            }
        }

        #region Validate

        /// <summary>
        /// Returns true or throws an exception naming the first missing or invalid field. The order
        /// is: state, municipality code, municipality name, IE, CPF/CNPJ, street, number, district,
        /// postal code.
        /// </summary>
        public static bool Validate(BrazilFiscalConfigBE config)
        {
            if (config.UFCode <= 0) throw new Exception("Indique o UF");
            if (config.MunicipalCode <= 0) throw new Exception("Indique o código do Município");
            if (string.IsNullOrEmpty(config.XMun)) throw new Exception("Indique o Município");
            // An empty IE gets its own message first. Otherwise the IE must be at least 8
            // characters after SaveGlobalConfigs stripped dots and hyphens.
            if (config.IE.Length == 0) throw new Exception("Indique a Inscrição Estadual");
            if (config.IE.Length < 8) throw new Exception("A Inscrição Estadual que inseriu não é válida");
            if (string.IsNullOrEmpty(config.CPFOrCNPJ))
                throw new Exception("A licença atual não tem um CPF ou CNPJ válido associado.");
            if (string.IsNullOrEmpty(config.XLgr)) throw new Exception("Indique o Logradouro");
            if (string.IsNullOrEmpty(config.Nro)) throw new Exception("Indique o Número");
            if (string.IsNullOrEmpty(config.XBairro)) throw new Exception("Indique o Bairro");
            if (string.IsNullOrEmpty(config.CEP)) throw new Exception("Indique o CEP");

            return true;
        }

        /// <summary>
        /// Requires a CSC of at least 16 characters, a cIdToken that does not convert to 0, and a
        /// non-null Certificate, and throws on the first one missing.
        /// </summary>
        public static bool Validate(NFCeConfigBE config)
        {
            if (string.IsNullOrEmpty(config.CSC)) throw new Exception("Indique o CSC");
            // A 15-character CSC is rejected here; 16 or more passes.
            if (config.CSC.Length < 16) throw new Exception("O CSC que inseriu não é válido");
            if (string.IsNullOrEmpty(config.CIdToken)) throw new Exception("Indique o cIdToken");
            if (StringUtils.StringToIntIgnoreErrors(config.CIdToken, 0) == 0)
                throw new Exception("O cIdToken que inseriu não é válido.");
            if (config.Certificate == null) throw new Exception("Indique o certificado");

            return true;
        }

        /// <summary>
        /// NFe needs only a certificate that loads; the remaining fields are not checked here.
        /// </summary>
        public static bool Validate(NFeConfigBE config)
        {
            if (config.Certificate == null) throw new Exception("Indique o certificado");

            return true;
        }

        /// <summary>
        /// NFSe needs only a certificate that loads; IM and timeout were already parsed in
        /// SaveNFSe.
        /// </summary>
        public static bool Validate(NFSeConfigBE config)
        {
            if (config.Certificate == null) throw new Exception("Indique o certificado");

            return true;
        }

        /// <summary>
        /// Repeats the IE rules and adds the activation code and AC signature. These two throw
        /// ArgumentException, which BtSave_Clicked catches like any other exception.
        /// </summary>
        public static bool Validate(BrazilFiscalConfigBE config, SatConfigBE satConfig)
        {
            if (config.IE.Length == 0) throw new Exception("Indique a Inscrição Estadual");
            if (config.IE.Length < 8) throw new Exception("A Inscrição Estadual que inseriu não é válida");

            if (string.IsNullOrEmpty(satConfig.ActivationCode))
                throw new ArgumentException("Indique o código de ativação do equipamento SAT");

            if (string.IsNullOrEmpty(satConfig.CompositeKey))
                throw new ArgumentException("Indique ou gere a assinatura AC");

            return true;
        }


        #endregion

        /// <summary>
        /// Opens the web page for the embedded MEI button through Process.Start.
        /// </summary>
        private void OnButtonClickedEvent(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.planalto.gov.br/ccivil_03/leis/lcp/lcp123.htm");
        }

        /// <summary>
        /// Wraps a VBox in a window of scaled height 100 that scrolls vertically only.
        /// AddWithViewport inserts a Viewport, which gets no shadow and the skin button border
        /// colour as its background.
        /// </summary>
        private static ScrolledWindow SetBottomFrameScroll(VBox bottomVBox)
        {
            var scrollFrame = new ScrolledWindow() {HeightRequest = ViewUtils.scaleHeight(100)};
            scrollFrame.SetPolicy(PolicyType.Never, PolicyType.Automatic);
            scrollFrame.AddWithViewport(bottomVBox);
            if (scrollFrame.Child is Viewport viewport)
            {
                viewport.ShadowType = ShadowType.None;
                viewport.Visible = false;
                viewport.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut);
            }

            return scrollFrame;
        }
    }
}
