/*
 * Modal GTK dialog that gathers what a Brazilian fiscal document needs before it is issued from
 * the current board's sale. It collects the destination document type and series, customer,
 * employee, transport data, general and per-line CFOP codes, credit or debit note options, and the
 * earlier documents whose lines are referenced. The constructor must run LoadVars before MyBuild,
 * because the build reads the type and series arrays and the customer and user chosen there.
 * Mode-specific setup follows, then ShowAll, and LoadEvents comes last, so the combo Active values
 * set during setup do not fire the change handlers. Save copies the related lines into global
 * reference state, the sale screen's document controller and DFeIssueData. Issue runs that same
 * save, then builds, pays, validates, persists, issues, prints and resets a sales document on a
 * cloned database context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Business.Brazil.NFe.Enum;
using RalnoRa.Data.Providers;
using CFOPBase = RalnoRa.Entities.Brazil.CFOP;
using ViewUtils = RalnoRa.Utils.ViewUtils;

namespace XRest.DFeIssueHub
{
    /// <summary>
    /// Dialog whose widgets, lists and mode flag are all instance state shared by the event
    /// handlers below; most handlers read and rewrite the same fields (current type, series,
    /// customer, user, the three grids), so the order in which the user triggers them changes what
    /// Save and Issue see.
    /// </summary>
    public class DFeIssueHubUI : Gtk.Dialog
    {
        /// <summary>
        /// Document type KeyId that selects ContractNFe mode. GetSupportedDestinationDocuments
        /// admits a type with this KeyId even when it is inactive or not of DocumentType 0, and
        /// CanIssue demands a registered customer for it just as for "NFE".
        /// </summary>
        private const string ContractNFeKeyId = "NFV";
        /// <summary>
        /// Headers returned by the last related-document search; replaced on every search and set
        /// back to null by ClearRelatedDocuments.
        /// </summary>
        private List<RalnoRa.Entities.DocumentHeaderBE> tmpDocList;
        /// <summary>
        /// Series list whose positions match arraySeries and therefore the cmbSerie combo;
        /// OnComboBoxDocumentSerieChange and LoadSelectedSerie index into it with combo positions.
        /// </summary>
        private List<RalnoRa.Entities.XConfigDocumentsSeriesBE> _listDocSeries;
        /// <summary>
        /// Active, non-Z series (restricted to the offline list when the terminal is offline); its
        /// array feeds the cmbSerieIni filter combo and SetDocumentCriteria indexes it with that
        /// combo's position.
        /// </summary>
        private List<RalnoRa.Entities.XConfigDocumentsSeriesBE> _listDocSeriesFull;
        /// <summary>
        /// Destination document types offered in _cmbDocumentType, in the same order as
        /// arrayDocTypes, so a combo position is a direct index here.
        /// </summary>
        private List<RalnoRa.Entities.XConfigDocumentsTypesBE> _listDocTypes;
        /// <summary>
        /// Reference document types (DocumentType 0 or 1, active, not "CM") shown in _cmbDocIni in
        /// the same order as arrayReferenceDocTypes; also used to look up descriptions and stock
        /// settings of origin documents.
        /// </summary>
        private List<RalnoRa.Entities.XConfigDocumentsTypesBE> _listReferenceDocTypes;
        /// <summary>
        /// Left notebook holding the related-documents search tab; the right notebook holds the
        /// observation tab at index 0 and the line grids at index 1.
        /// </summary>
        private NotebookXD nbExtraInfo;
        private NotebookXD nbReferences;
        /// <summary>
        /// Row between the unrelated and related line grids; RefreshHBoxMoveButtons empties and
        /// repacks it, and the spacer's padding shifts the buttons right (full padding) or less
        /// (half padding when the CFOP combo is shown).
        /// </summary>
        private HBox hBoxMoveButtons;
        private HBox hBoxFillMoveButtons;
        private XDctrButtonWT btnMoveQnt;
        private XDctrButtonWT btnMoveOne;
        private XDctrButtonWT btnMoveLine;
        private XDctrButtonWT btnMoveAll;
        private XDctrButtonWT btnCFOPFromItem;
        /// <summary>
        /// Direction markers packed into the move row: arrowDown when the unrelated grid is the
        /// source, arrowUp when the related grid is.
        /// </summary>
        private Image arrowDown;
        private Image arrowUp;
        private DataGridList<RalnoRa.Entities.DocumentHeaderBE> _gridRelatedDocs;
        /// <summary>
        /// Lines of referenced documents still available to copy; the Save step ignores this grid
        /// and only copies rows from _gridRelatedLines.
        /// </summary>
        private DataGridList<CustomRelatedLine> _gridUnRelatedLines;
        /// <summary>
        /// Lines chosen for the new document; each row becomes a new document body plus a reference
        /// in SaveDocumentRelations.
        /// </summary>
        private DataGridList<CustomRelatedLine> _gridRelatedLines;
        private string[] arrayReferenceDocTypes;
        private string[] arrayDocTypes;
        private string[] arraySeries;
        private string[] arraySeriesFull;
        /// <summary>
        /// Index into _listDocSeries chosen by LoadSelectedSerie, kept so the combo can be
        /// positioned after it is built or rebuilt.
        /// </summary>
        private int tempSelectedSerie;
        /// <summary>
        /// Index into _listDocTypes chosen in LoadVars; MyBuild uses it as the initial combo
        /// position.
        /// </summary>
        private int tempSelectedDocType;
        /// <summary>
        /// Copy of the global board number taken in LoadVars; Save returns early without storing
        /// references when it is 0, and new bodies and the issued document are tied to this board.
        /// </summary>
        private int _boardNumber;
        private RalnoRa.Entities.UserBE currentUser;
        private RalnoRa.Entities.Entity currentCustomer;
        /// <summary>
        /// Header being added by the search or by-number paths; reused across iterations and
        /// overwritten on each lookup.
        /// </summary>
        private RalnoRa.Entities.DocumentHeaderBE tmpRelatedDoc;
        private VBox mainVbox;
        private HBox hboxBasicData;
        private HBox UpHBox;
        private HBox DownHBox;
        private HBox buttonHBox;
        /// <summary>
        /// Destination type currently selected; drives the mode, the reference search filter, stock
        /// settings of new bodies and the type passed to the sales document.
        /// </summary>
        private RalnoRa.Entities.XConfigDocumentsTypesBE _currentDocumentType;
        private RalnoRa.Entities.XConfigDocumentsSeriesBE currentDocumentSerie;
        private RalnoRa.Business.DocumentHeaderBO docHeaderControler;
        private RalnoRa.Entities.SaleZoneAreaObjectBE saleZoneAreaObject;
        /// <summary>
        /// One-shot flag set before a programmatic employee load so the Changed handler of the
        /// employee number entry skips ClearUser once and then resets the flag.
        /// </summary>
        private bool _loaded;
        private XDctrDateCalendarWT calDocDate;
        private XDctrDateCalendarWT calLoadDate;
        private XDctrDateCalendarWT calUnloadDate;
        /// <summary>
        /// Relation type stamped on every reference built in SaveDocumentRelations: credit ("NC")
        /// and debit ("ND") destinations yield ReversalKeyOrImpactKey, any other type or no type
        /// yields Unspecified.
        /// </summary>
        private RalnoRa.Entities.DocumentRelationType DocumentRelationType
        {
            get
            {
                RalnoRa.Entities.DocumentRelationType result = RalnoRa.Entities.DocumentRelationType.Unspecified;
                if (_currentDocumentType != null)
                {
                    if (_currentDocumentType.InvoiceType.Equals("NC") || _currentDocumentType.InvoiceType.Equals("ND"))
                        result = RalnoRa.Entities.DocumentRelationType.ReversalKeyOrImpactKey;
                }

                return result;
            }
        }

        private XDctrButtonWT btAddCustomer;
        private XDctrButtonWT btCustomerSearch;
        private XDctrButtonWT btEmployeeSearch;
        private XDctrButtonWT btKeyboard;
        private XDctrButtonWT btSaveRelatedDoc;
        private XDctrButtonWT btDeleteRelatedDoc;
        private XDctrButtonWT btSearchRelatedDoc;
        private XDctrButtonWT btLoadAddress;
        private XDctrButtonWT btUnlodadAddress;
        private ComboBox cmbSerie;
        private ComboBox _cmbDocumentType;
        private ComboBox cmbLoadHour;
        private ComboBox cmbUnloadHour;
        private ComboBox _cmbDocIni;
        private ComboBox cmbSerieIni;
        private TextView txvObservation;
        private EntryXD txtCustomerNumber;
        private EntryXD txtCustomerName;
        private EntryXD txtCustomerAddress;
        private EntryXD txtCustomerPostalCode;
        private EntryXD txtCustomerState;
        private EntryXD txtCustomerVAT;
        private EntryXD txtEmployeeNumber;
        private EntryXD txtEmployeeName;
        private EntryXD txtMatricula;
        private EntryXD txtLoadPlace;
        private EntryXD txtLoadPlaceCity;
        private EntryXD txtLoadPlacePostalcode;
        private ComboBox cbxLoadcountry;
        private EntryXD txtUnloadPlace;
        private EntryXD txtUnLoadPlaceCity;
        private EntryXD txtUnLoadPlacePostalcode;
        private ComboBox cbxUnLoadcountry;
        /// <summary>
        /// Country code to display name map; both country combos list the names in this map's
        /// enumeration order, and SaveDocumentRelations maps the chosen name back to its code by
        /// value.
        /// </summary>
        private Dictionary<string, string> countryDic;
        private EntryXD txtNumberIni;
        private EntryXD _entryGeneralCfop;
        private EntryXD _entryGeneralCfopDescription;
        private ComboBox _comboBoxCFOPFromItem;
        private ComboBox _comboBoxNCTypes;
        private ComboBox _comboBoxNDTypes;
        private EntryXD _entryClassificationCode;
        private EntryXD _entryClassificationCodeDescription;
        private EntryXD _entryManualAccessKeys;
        private HBox _hbManualAccessKeys;
        private VBox _dataVBox;
        private HBox _hbGeneralCfop;
        /// <summary>
        /// Row for the credit or debit note type combo; recreated each time credit or debit mode is
        /// set up and removed from _dataVBox when the document type changes.
        /// </summary>
        private HBox _hbNCOrNDTypes;
        /// <summary>
        /// Row with the tax classification code entry; built only in credit and debit modes, so
        /// other code checks _entryClassificationCode for null before use.
        /// </summary>
        private HBox _hbIbsCbsClassificationCode;
        private EntryXD _entryCustomerKeyIdFilter;
        private EntryXD _entryCustomerNameFilter;
        private XDctrDateCalendarWT _calendarInitialDate;
        private XDctrDateCalendarWT _calendarFinalDate;
        /// <summary>
        /// Row with the tax assessment period picker; only packed when the chosen classification's
        /// CST indicator asks for a competence adjustment, and removed on every classification code
        /// change.
        /// </summary>
        private HBox _hbTaxAssessmentPeriod;
        private HollyLibrary.HDateEdit _taxAssessmentPeriodDateEdit;
        private Label _labelStatusEmission;
        private XDctrButtonWT _btSave;
        private XDctrButtonWT _btExit;
        private XDctrButtonWT _btIssue;
        /// <summary>
        /// Base left padding of the move-button row; halved while the CFOP combo replaces the CFOP
        /// button so the wider row still fits.
        /// </summary>
        private int _hBoxFillMoveButtonsSize = ViewUtils.scale(100);
        /// <summary>
        /// Initial value is every CFOP; SetUpGeneralCfopsList replaces it with a mode-filtered list
        /// before the combo and the search dialog use it.
        /// </summary>
        private List<CFOPBase> _generalCfops = RalnoRa.Business.Brazil.FiscalTables.CfopManager.CfopDictionary.Values.ToList();

        /// <summary>
        /// Debit note types in enum order; combo position p maps to element p - 1 because position
        /// 0 holds the placeholder text.
        /// </summary>
        private readonly List<DebitNoteType> _debitNoteTypes =
            new List<DebitNoteType>(RalnoRa.Utils.EnumExtensions.GetEnumValuesList<DebitNoteType>(typeof(DebitNoteType)));

        /// <summary>
        /// Credit note types with the same position offset as the debit list: combo position 1 is
        /// the first element.
        /// </summary>
        private readonly List<CreditNoteType> _creditNoteTypes =
            new List<CreditNoteType>(RalnoRa.Utils.EnumExtensions.GetEnumValuesList<CreditNoteType>(typeof(CreditNoteType)));

        /// <summary>
        /// Column specs for the related-documents grid; each string is a caption (padded with
        /// spaces), the property of DocumentHeaderBE to show, and its alignment.
        /// </summary>
        private readonly string[] _headersRelatedColumns =
        {
            $"{RalnoRa.Utils.Localization.Language.Translate(5041)}   ,DocumentTypeDescriptionHolder,left",
            $"{RalnoRa.Utils.Localization.Language.Translate(10449)}   ,SerieId,right",
            $"{RalnoRa.Utils.Localization.Language.Translate(102)}   ,Number,right",
            $"{RalnoRa.Utils.Localization.Language.Translate(13016)}   ,CreationDateDate,left",
            "Total   ,PaidAmount,right",
        };

        /// <summary>
        /// Column specs shared by both line grids; the second field names a CustomRelatedLine
        /// property, and where present the fourth and fifth give a width and a .NET numeric format
        /// (N3 for quantity, N2 for money).
        /// </summary>
        private readonly List<string> _relatedLinesColumns = new List<string>(7)
        {
            "Doc. Origem   ,DocumentIdentifier,left",
            $"{RalnoRa.Utils.Localization.Language.Translate(14181)}   ,ItemKeyId,left",
            $"{RalnoRa.Utils.Localization.Language.Translate(20057)}   ,ItemDescription,left",
            $"{RalnoRa.Utils.Localization.Language.Translate(10302)}   ,Quantity,right,0,N3",
            "Cfop   ,Cfop,right,60",
            $"{RalnoRa.Utils.Localization.Language.Translate(10760)}   ,RetailPrice,right,0,N2",
            $"{RalnoRa.Utils.Localization.Language.Translate(10752)}   ,TotalAmount,right,0,N2",
        };

        /// <summary>
        /// Window size scaled from a 1024x768 design; MyBuild applies it to the dialog, the
        /// background and the main box.
        /// </summary>
        private int _WinWidth = ViewUtils.scale((int)(1024));
        private int _WinHeight = ViewUtils.scaleHeight((int)(768));
        private readonly RalnoRa.Entities.XConfigBE _xconfig;
        /// <summary>
        /// Pairs of new body and its reference written by SaveDocumentRelations; CanIssue refuses
        /// an empty or null list and OnButtonIssueClicked turns each pair into a detail of the
        /// issued document.
        /// </summary>
        private List<(RalnoRa.Entities.DocumentBodyBE, RalnoRa.Entities.DocumentReferenceBE)> _savedDetails;
        /// <summary>
        /// Working mode; set by the constructor argument and then re-derived from the document type
        /// by SetDFeIssueHubModeByInvoiceType, except that GoodsReturn and ContractNFe are never
        /// replaced.
        /// </summary>
        private DFeIssueHubUIMode _dFeIssueHubMode;
        /// <summary>
        /// Last supported entry or text view that gained focus; OpenKeyboard attaches the on-screen
        /// keyboard to it.
        /// </summary>
        private Widget currentFocusedObject;
        private KeyboardWT keyboard;

        /// <summary>
        /// Construction order matters: data first, widgets second, mode-specific rows third, events
        /// last. The mode argument defaults to Standard but may be replaced by the type chosen in
        /// LoadVars.
        /// </summary>
        public DFeIssueHubUI(Gtk.Window parentWin, DFeIssueHubUIMode dFeIssueHubMode = DFeIssueHubUIMode.Standard)
        {
            // Without a selected board the dialog is destroyed and the constructor returns at
            // once, so no widget or list field is initialised and _xconfig stays null.
            if (RalnoRa.Utils.GlobalVars.GlobalBoardNumber == 0)
            {
                MessageDG.ShowError("Erro", "Selecione uma mesa antes de chamar essa função");
                Destroy();
                return;
            }

            _dFeIssueHubMode = dFeIssueHubMode;
            Title = "Central de Emissão de DFe";
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parentWin;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            // LoadVars must run first: MyBuild reads arrayDocTypes, arraySeries, the chosen
            // indices, currentUser and currentCustomer.
            LoadVars();
            MyBuild();
            // Needs _dataVBox and hBoxMoveButtons from MyBuild, and runs before the mode setups so
            // the general CFOP row sits above the credit or debit rows in _dataVBox.
            SetUpGeneralCfopWidgets();
            SetUpWindowForStandardMode();
            SetUpWindowForReturnMode();
            SetUpWindowForCreditAndDebitNoteMode();
            SetUpWindowForContractNFeMode();
            ShowAll();
            // Handlers for the type and series combos are attached only here, so the Active
            // changes made by LockDocumentTypeCombo and MyBuild do not run
            // OnComboBoxDocumentTypeChange or OnComboBoxDocumentSerieChange.
            LoadEvents();

            // The configuration is read after the widgets exist, and its session date replaces the
            // DateTime.Now placed in the calendars by MyBuild.
            RalnoRa.Data.XConfigMemoryHelper configMemHelper = new RalnoRa.Data.XConfigMemoryHelper();
            _xconfig = configMemHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

            if (_xconfig != null)
                RalnoRa.Utils.GlobalVars.GlobalXConfigBE = _xconfig;

            // Falls back to the current time when no configuration is found; the filter range then
            // spans 15 days, e.g. a session day D gives D-15 through D.
            var sessionDate = _xconfig?.SessionDate ?? DateTime.Now;
            calDocDate.Value = sessionDate;
            calLoadDate.Value = sessionDate;
            calUnloadDate.Value = sessionDate;
            _calendarInitialDate.Value = sessionDate.AddDays(-15);
            _calendarFinalDate.Value = sessionDate;
        }

        /// <summary>
        /// Only Standard mode does this; it drops any credit or debit combos and re-enables the
        /// reference type combo at position 0.
        /// </summary>
        private void SetUpWindowForStandardMode()
        {
            if (_dFeIssueHubMode != DFeIssueHubUIMode.Standard)
                return;

            ResetFieldsToStandard();
        }

        /// <summary>
        /// Goods returns are pinned to the first destination type with invoice type "NC" and the
        /// type combo is disabled, so the user cannot switch away.
        /// </summary>
        private void SetUpWindowForReturnMode()
        {
            if (_dFeIssueHubMode != DFeIssueHubUIMode.GoodsReturn)
                return;

            LockDocumentTypeCombo(doc => doc.InvoiceType == "NC");
        }

        /// <summary>
        /// Runs for CreditNote and DebitNote only, either at construction or again after a document
        /// type change; each call builds a fresh type row and classification row.
        /// </summary>
        private void SetUpWindowForCreditAndDebitNoteMode()
        {
            if (_dFeIssueHubMode != DFeIssueHubUIMode.CreditNote
                && _dFeIssueHubMode != DFeIssueHubUIMode.DebitNote)
                return;

            _hbNCOrNDTypes = new HBox(false, 6);
            // Appended at the end of _dataVBox, so on a type change it goes below whatever rows
            // are already there.
            _dataVBox.PackStart(_hbNCOrNDTypes, false, false, 0);

            BuildClassificationCodeWidgets();

            // Credit note mode also pre-selects the reference type whose KeyId is "nfe" ignoring
            // case; when none exists FindIndex gives -1 and the combo shows nothing.
            if (_dFeIssueHubMode == DFeIssueHubUIMode.CreditNote)
            {
                BuildCreditNoteWidgets();
                _cmbDocIni.Active = _listReferenceDocTypes.FindIndex(d =>
                    d.KeyId.Equals("nfe", StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                BuildDebitNoteWidgets();
            }
        }

        /// <summary>
        /// Contract mode starts from the standard reset, presets a fixed general CFOP and pins the
        /// destination type to the contract KeyId.
        /// </summary>
        private void SetUpWindowForContractNFeMode()
        {
            if (_dFeIssueHubMode != DFeIssueHubUIMode.ContractNFe)
                return;

            ResetFieldsToStandard();
            // Setting Text fires OnEntryGeneralCfop_Changed, already attached, which fills the
            // description and stamps this code on every line in both grids.
            _entryGeneralCfop.Text = "5929";

            // Disables the type combo; if no destination type has the contract KeyId the combo is
            // left empty and locked as the method describes.
            LockDocumentTypeCombo(doc => doc.KeyId == ContractNFeKeyId);
        }

        /// <summary>
        /// Builds the general CFOP row (code entry, read-only description, search) and the
        /// CFOP-from-item button in the move row; the per-line combo is created but not packed
        /// here.
        /// </summary>
        private void SetUpGeneralCfopWidgets()
        {
            // Filters the CFOP list first, because CreateCFOPFromItemComboBox below reads
            // _generalCfops to fill the combo.
            SetUpGeneralCfopsList();

            _hbGeneralCfop = new HBox(false, 6);
            _dataVBox.PackStart(_hbGeneralCfop, false, false, 0);

            var cfopLabel = new Label("Cfop Geral");
            SkinUtilsUI.Font.SetLabelFont(cfopLabel);
            cfopLabel.WidthRequest = ViewUtils.scale((int)(100));
            cfopLabel.HeightRequest = ViewUtils.scaleHeight((int)(25));
            cfopLabel.Xalign = 0;

            _hbGeneralCfop.PackStart(cfopLabel, false, false, 0);

            _entryGeneralCfop = new EntryXD
            {
                HeightRequest = ViewUtils.scaleHeight((int)(35)),
                WidthRequest = ViewUtils.scale((int)(50)),
                Format = EntryXD.FormatType.Integer,
                FontSize = ViewUtils.scaleHeight((int)(13))
            };

            _entryGeneralCfopDescription = new EntryXD
            {
                Sensitive = false,
                FontSize = ViewUtils.scaleHeight((int)(13)),
                HeightRequest = ViewUtils.scaleHeight((int)(35)),
                Format = EntryXD.FormatType.Text
            };

            var btnSearch = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search)
            {
                HeightRequest = ViewUtils.scaleHeight((int)(35))
            };
            btnSearch.Clicked += ButtonSearchCfop_Clicked;

            // Every edit of the code updates the description and the CFOP of all grid lines;
            // focusing the entry enables the on-screen keyboard button.
            _entryGeneralCfop.Changed += OnEntryGeneralCfop_Changed;
            _entryGeneralCfop.FocusInEvent += ActivateKeyboard;

            _hbGeneralCfop.PackStart(_entryGeneralCfop, false, false, 0);
            _hbGeneralCfop.PackStart(_entryGeneralCfopDescription, true, true, 0);
            _hbGeneralCfop.PackStart(btnSearch, false, false, 0);

            // The combo is kept off-screen until OnBtnCFOPFromItem_Clicked swaps it into the move
            // row in place of the button.
            CreateCFOPFromItemComboBox();

            btnCFOPFromItem = new XDctrButtonWT { Text = "Cfop" };
            btnCFOPFromItem.Clicked += OnBtnCFOPFromItem_Clicked;
            // Disabled until a line grid gains focus, when SetSensitiveReferencedItemsButtons
            // enables it with the move buttons.
            btnCFOPFromItem.Sensitive = false;

            hBoxMoveButtons.PackStart(btnCFOPFromItem, true, true, 5);
        }

        /// <summary>
        /// Position 0 is a prompt and position 1 means "no CFOP"; OnComboBoxCFOPFromItem_Changed
        /// reads the number before " - ", so the prompt never parses, position 1 sets Cfop 0, and a
        /// CFOP entry works when its FullDescription begins with its code and that separator.
        /// </summary>
        private void CreateCFOPFromItemComboBox()
        {
            var options = new List<string>
            {
                "Selecione um Cfop...",
                "0 - Nenhum"
            };

            options.AddRange(_generalCfops.Select(g => g.FullDescription));
            _comboBoxCFOPFromItem = new ComboBox(options.ToArray());
            _comboBoxCFOPFromItem.WidthRequest = ViewUtils.scale((int)(160));
            _comboBoxCFOPFromItem.Active = 0;
        }

        /// <summary>
        /// Picks which CFOPs the search dialog and per-line combo offer: devolution codes for goods
        /// returns, outbound codes for credit notes, all codes otherwise (including debit notes and
        /// contract mode).
        /// </summary>
        private void SetUpGeneralCfopsList()
        {
            List<CFOPBase> cfops;

            switch (_dFeIssueHubMode)
            {
                case DFeIssueHubUIMode.GoodsReturn:
                {
                    cfops = RalnoRa.Business.Brazil.FiscalTables.CfopManager.CfopDictionary.Values
                        .Where(cfop => cfop.IsDevolution).ToList();
                    break;
                }
                case DFeIssueHubUIMode.CreditNote:
                {
                    cfops = RalnoRa.Business.Brazil.FiscalTables.CfopManager.CfopDictionary.Values
                        .Where(cfop => cfop.Direction == CFOPBase.DirectionType.Outbound).ToList();
                    break;
                }
                default:
                {
                    cfops = RalnoRa.Business.Brazil.FiscalTables.CfopManager.CfopDictionary.Values.ToList();
                    break;
                }
            }

            // Replaces the list wholesale; the per-line combo is not refreshed here, so callers
            // that change mode rebuild it through CreateCFOPFromItemComboBox.
            _generalCfops = cfops;
        }

        /// <summary>
        /// Debit notes first reset the reference type combo to position 0 and re-enable it, then
        /// pre-select the "nfe" reference type the same way credit notes do.
        /// </summary>
        private void BuildDebitNoteWidgets()
        {
            ResetCmbDocIni();

            _cmbDocIni.Active = _listReferenceDocTypes.FindIndex(d =>
                d.KeyId.Equals("nfe", StringComparison.InvariantCultureIgnoreCase));

            var typeLabel = new Label("Tipo - Nota de Débito");
            SkinUtilsUI.Font.SetLabelFont(typeLabel);
            typeLabel.WidthRequest = ViewUtils.scale((int)(100));
            typeLabel.HeightRequest = ViewUtils.scaleHeight((int)(25));
            typeLabel.Xalign = 0;

            _hbNCOrNDTypes.PackStart(typeLabel, false, false, 0);

            // Position 0 is the placeholder that HasInvalidFields rejects; real types start at
            // position 1.
            var typeOptions = new List<string> { "Selecione o tipo..." };
            typeOptions.AddRange(_debitNoteTypes.Select(d => RalnoRa.Utils.EnumExtensions.GetEnumDisplayName(d)));
            _comboBoxNDTypes = new ComboBox(typeOptions.ToArray())
            {
                WidthRequest = ViewUtils.scale((int)(150)), HeightRequest = ViewUtils.scaleHeight(30), Active = 0
            };
            // Only the debit combo has a change handler; it may prefill the classification code,
            // which in turn may show the tax period row.
            _comboBoxNDTypes.Changed += OnComboBoxNDTypesChange;
            ModifyComboBoxFont(_comboBoxNDTypes);

            _hbNCOrNDTypes.PackStart(_comboBoxNDTypes, true, true, 0);
        }

        /// <summary>
        /// Same layout as the debit row but without a change handler; the chosen credit type is
        /// only read when Save stores DFeIssueData.
        /// </summary>
        private void BuildCreditNoteWidgets()
        {
            var typeLabel = new Label("Tipo - Nota de Crédito");
            SkinUtilsUI.Font.SetLabelFont(typeLabel);
            typeLabel.WidthRequest = ViewUtils.scale((int)(100));
            typeLabel.HeightRequest = ViewUtils.scaleHeight((int)(25));
            typeLabel.Xalign = 0;

            _hbNCOrNDTypes.PackStart(typeLabel, false, false, 0);

            var typeOptions = new List<string> { "Selecione o tipo..." };
            typeOptions.AddRange(_creditNoteTypes.Select(d => RalnoRa.Utils.EnumExtensions.GetEnumDisplayName(d)));
            _comboBoxNCTypes = new ComboBox(typeOptions.ToArray())
            {
                WidthRequest = ViewUtils.scale((int)(150)), HeightRequest = ViewUtils.scaleHeight(30), Active = 0
            };
            ModifyComboBoxFont(_comboBoxNCTypes);

            _hbNCOrNDTypes.PackStart(_comboBoxNCTypes, true, true, 0);
        }

        /// <summary>
        /// Creates the classification code row and appends it to _dataVBox; the code is parsed as
        /// an integer on each change to look up its description and decide whether the tax period
        /// row appears.
        /// </summary>
        private void BuildClassificationCodeWidgets()
        {
            var typeLabel = new Label("Classif. Tributária");
            SkinUtilsUI.Font.SetLabelFont(typeLabel);
            typeLabel.WidthRequest = ViewUtils.scale((int)(100));
            typeLabel.HeightRequest = ViewUtils.scaleHeight((int)(25));
            typeLabel.Xalign = 0;

            _entryClassificationCode = new EntryXD
            {
                HeightRequest = ViewUtils.scaleHeight((int)(35)),
                WidthRequest = ViewUtils.scale((int)(50)),
                Format = EntryXD.FormatType.Integer,
                FontSize = ViewUtils.scaleHeight((int)(13))
            };

            _entryClassificationCodeDescription = new EntryXD
            {
                Sensitive = false,
                FontSize = ViewUtils.scaleHeight((int)(13)),
                HeightRequest = ViewUtils.scaleHeight((int)(35)),
                Format = EntryXD.FormatType.Text
            };

            var btnSearch = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search)
            {
                HeightRequest = ViewUtils.scaleHeight((int)(35))
            };
            btnSearch.Clicked += ButtonSearchClassificationCode_Clicked;

            // Each change removes and possibly rebuilds the tax assessment period row, so the row
            // always reflects the current code.
            _entryClassificationCode.Changed += OnEntryClassificationCode_Changed;
            _entryClassificationCode.FocusInEvent += ActivateKeyboard;

            _hbIbsCbsClassificationCode = new HBox(false, 6);
            _hbIbsCbsClassificationCode.PackStart(typeLabel, false, false, 0);
            _hbIbsCbsClassificationCode.PackStart(_entryClassificationCode, false, false, 0);
            _hbIbsCbsClassificationCode.PackStart(_entryClassificationCodeDescription, true, true, 0);
            _hbIbsCbsClassificationCode.PackStart(btnSearch, false, false, 0);

            _dataVBox.PackStart(_hbIbsCbsClassificationCode, false, false, 0);
        }

        /// <summary>
        /// Builds the fixed layout: basic data row, employee and customer blocks, transport
        /// widgets, the related-document search tab, the observation and line-grid tabs, and the
        /// bottom button row. Values come from fields set by LoadVars.
        /// </summary>
        private void MyBuild()
        {
            SetSizeRequest(_WinWidth, _WinHeight);
            // A Fixed container gives the skinned background; the main box is placed at its origin
            // and sized to the whole window.
            var vBox = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(vBox, _WinWidth, _WinHeight);
            Add(vBox);

            mainVbox = new VBox(false, 6);
            mainVbox.BorderWidth = (uint)ViewUtils.scaleHeight((int)15);
            mainVbox.WidthRequest = _WinWidth;
            mainVbox.HeightRequest = _WinHeight;
            vBox.Put(mainVbox, 0, 0);

            hboxBasicData = new HBox(false, 6);
            mainVbox.PackStart(hboxBasicData, false, false, 0);

            // Combos are filled from the arrays built in LoadVars and positioned at the indices
            // chosen there; their change handlers come later in LoadEvents.
            _cmbDocumentType = new ComboBox(arrayDocTypes);
            _cmbDocumentType.Active = tempSelectedDocType;
            _cmbDocumentType.WidthRequest = ViewUtils.scale((int)75);
            hboxBasicData.PackStart(_cmbDocumentType, true, true, 0);

            cmbSerie = new ComboBox(arraySeries);
            cmbSerie.Active = tempSelectedSerie;
            cmbSerie.WidthRequest = ViewUtils.scale((int)60);
            hboxBasicData.PackStart(cmbSerie, true, true, 0);

            calDocDate = new XDctrDateCalendarWT();
            calDocDate.Value = DateTime.Now;
            calDocDate.WidthRequest = ViewUtils.scale((int)75);
            hboxBasicData.PackStart(calDocDate, true, true, 0);

            var lblCustomerNumber = new Label("Entidade Nº");
            SkinUtilsUI.Font.SetLabelFont(lblCustomerNumber);
            hboxBasicData.PackStart(lblCustomerNumber, false, false, 0);

            txtCustomerNumber = new EntryXD();
            // Every change copies the customer key into the reference filter entry, which then
            // shows that customer's name.
            txtCustomerNumber.Changed += OnTxtCustomerNumber_Changed;
            // The Name is what OpenKeyboard's Enter callback checks to decide that a customer
            // lookup is needed.
            txtCustomerNumber.Name = "CustomerNumber";
            txtCustomerNumber.FontSize = ViewUtils.scaleHeight((int)(13));
            txtCustomerNumber.Text = currentCustomer != null ? currentCustomer.KeyId : "";
            txtCustomerNumber.WidthRequest = ViewUtils.scale((int)80);
            txtCustomerNumber.HeightRequest = ViewUtils.scaleHeight((int)(35));
            hboxBasicData.PackStart(txtCustomerNumber, true, true, 0);
            txtCustomerNumber.FocusInEvent += ActivateKeyboard;

            btCustomerSearch = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search);
            hboxBasicData.PackStart(btCustomerSearch, false, false, 0);

            btAddCustomer = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Add);
            hboxBasicData.PackStart(btAddCustomer, false, false, 0);

            mainVbox.PackStart(new HSeparator(), false, false, 0);

            UpHBox = new HBox(false, 6);
            mainVbox.PackStart(UpHBox, false, false, 0);

            _dataVBox = new VBox(false, 6);
            UpHBox.PackStart(_dataVBox, true, true, 7);

            var hBoxEmployee = new HBox(false, 6);
            _dataVBox.PackStart(hBoxEmployee, false, false, 0);

            var lblEmployeeNumber = new Label(RalnoRa.Utils.Localization.Language.Translate(14080));
            SkinUtilsUI.Font.SetLabelFont(lblEmployeeNumber);
            lblEmployeeNumber.WidthRequest = ViewUtils.scale((int)100);
            lblEmployeeNumber.Xalign = 0;
            hBoxEmployee.PackStart(lblEmployeeNumber, false, false, 0);

            txtEmployeeNumber = new EntryXD();
            txtEmployeeNumber.Name = "EmployeeNumber";
            txtEmployeeNumber.Format = EntryXD.FormatType.Integer;
            txtEmployeeNumber.FontSize = ViewUtils.scaleHeight((int)(13));
            txtEmployeeNumber.HeightRequest = ViewUtils.scaleHeight((int)(35));
            txtEmployeeNumber.WidthRequest = ViewUtils.scale((int)50);
            // A user Id of 0 is the blank UserBE that LoadVars falls back to, shown as an empty
            // number and name.
            txtEmployeeNumber.Text = currentUser.Id == 0 ? "" : $"{currentUser.Id}";
            hBoxEmployee.PackStart(txtEmployeeNumber, false, false, 0);
            txtEmployeeNumber.FocusInEvent += ActivateKeyboard;

            txtEmployeeName = new EntryXD();
            txtEmployeeName.FontSize = ViewUtils.scaleHeight((int)(13));
            txtEmployeeName.HeightRequest = ViewUtils.scaleHeight((int)(35));
            txtEmployeeName.Text = currentUser.Id != 0 ? currentUser.Name : "";
            hBoxEmployee.PackStart(txtEmployeeName, true, true, 0);

            btEmployeeSearch = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search);
            btEmployeeSearch.HeightRequest = ViewUtils.scaleHeight((int)(35));
            hBoxEmployee.PackStart(btEmployeeSearch, false, false, 0);

            // Free text of access keys separated by ';'; StoreManualAccessKeyInDFeIssueData
            // splits, trims and adds each part to DFeIssueData.
            _entryManualAccessKeys = new EntryXD()
            {
                Format = EntryXD.FormatType.Text,
                WidthRequest = ViewUtils.scale((int)(55)),
                HeightRequest = ViewUtils.scaleHeight((int)(35)),
                FontSize = ViewUtils.scaleHeight((int)(13))
            };

            var accessKeysLabel = new Label("Chave acesso ref.")
            {
                WidthRequest = ViewUtils.scale((int)(100)),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(accessKeysLabel);

            _hbManualAccessKeys = new HBox(false, 6);
            _dataVBox.PackStart(_hbManualAccessKeys, false, false, 0);
            _hbManualAccessKeys.PackStart(accessKeysLabel, false, false, 0);
            _hbManualAccessKeys.PackStart(_entryManualAccessKeys, true, true, 0);

            _dataVBox.PackStart(_hbManualAccessKeys, false, false, 0);

            UpHBox.PackStart(new VSeparator(), false, false, 0);

            var vBoxCustomer = new VBox(false, 6);
            UpHBox.PackStart(vBoxCustomer, true, true, 0);

            var hBoxCustomerName = new HBox(false, 6);
            vBoxCustomer.PackStart(hBoxCustomerName, false, false, 0);

            var lblCustomerName = new Label(RalnoRa.Utils.Localization.Language.Translate(103));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerName);
            lblCustomerName.Xalign = 0;
            lblCustomerName.WidthRequest = ViewUtils.scale((int)(80));
            hBoxCustomerName.PackStart(lblCustomerName, false, false, 0);

            txtCustomerName = new EntryXD();
            txtCustomerName.FontSize = ViewUtils.scaleHeight((int)(13));
            txtCustomerName.HeightRequest = ViewUtils.scaleHeight((int)(35));
            txtCustomerName.Text = currentCustomer != null ? currentCustomer.Name : "";
            hBoxCustomerName.PackStart(txtCustomerName, true, true, 0);
            txtCustomerName.FocusInEvent += ActivateKeyboard;

            var hBoxCustomerAddress = new HBox(false, 6);
            vBoxCustomer.PackStart(hBoxCustomerAddress, false, false, 0);

            var lblCustomerAddress = new Label(RalnoRa.Utils.Localization.Language.Translate(2504));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerAddress);
            lblCustomerAddress.Xalign = 0;
            lblCustomerAddress.WidthRequest = ViewUtils.scale((int)(80));
            hBoxCustomerAddress.PackStart(lblCustomerAddress, false, false, 0);

            txtCustomerAddress = new EntryXD();
            txtCustomerAddress.FontSize = ViewUtils.scaleHeight((int)(13));
            txtCustomerAddress.HeightRequest = ViewUtils.scaleHeight((int)(35));
            txtCustomerAddress.Text = currentCustomer != null ? currentCustomer.Address : "";
            hBoxCustomerAddress.PackStart(txtCustomerAddress, true, true, 0);
            txtCustomerAddress.FocusInEvent += ActivateKeyboard;

            var hBoxCustomerPost = new HBox(false, 6);
            vBoxCustomer.PackStart(hBoxCustomerPost, false, false, 0);

            var lblCustomerPost = new Label(RalnoRa.Utils.Localization.Language.Translate(4259));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerPost);
            lblCustomerPost.Xalign = 0;
            lblCustomerPost.WidthRequest = ViewUtils.scale((int)(80));
            hBoxCustomerPost.PackStart(lblCustomerPost, false, false, 0);

            txtCustomerPostalCode = new EntryXD();
            txtCustomerPostalCode.FontSize = ViewUtils.scaleHeight((int)(13));
            txtCustomerPostalCode.HeightRequest = ViewUtils.scaleHeight((int)(35));
            txtCustomerPostalCode.WidthRequest = ViewUtils.scale((int)100);
            txtCustomerPostalCode.Text = currentCustomer != null ? currentCustomer.PostalCode : "";
            hBoxCustomerPost.PackStart(txtCustomerPostalCode, false, false, 0);
            txtCustomerPostalCode.FocusInEvent += ActivateKeyboard;

            txtCustomerState = new EntryXD();
            txtCustomerState.FontSize = ViewUtils.scaleHeight((int)(13));
            txtCustomerState.HeightRequest = ViewUtils.scaleHeight((int)(35));
            txtCustomerState.Text = currentCustomer != null ? currentCustomer.State : "";
            hBoxCustomerPost.PackStart(txtCustomerState, true, true, 0);
            txtCustomerState.FocusInEvent += ActivateKeyboard;

            var hBoxVat = new HBox(false, 6);
            vBoxCustomer.PackStart(hBoxVat, false, false, 0);

            var lblCustomerVAT = new Label(RalnoRa.Utils.Localization.Language.Translate(2513));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerVAT);
            lblCustomerVAT.Xalign = 0;
            lblCustomerVAT.WidthRequest = ViewUtils.scale((int)(80));
            hBoxVat.PackStart(lblCustomerVAT, false, false, 0);

            txtCustomerVAT = new EntryXD();
            txtCustomerVAT.FontSize = ViewUtils.scaleHeight((int)(13));
            txtCustomerVAT.HeightRequest = ViewUtils.scaleHeight((int)(35));
            txtCustomerVAT.Text = currentCustomer != null ? currentCustomer.Vat : "";
            hBoxVat.PackStart(txtCustomerVAT, true, true, 0);
            txtCustomerVAT.FocusInEvent += ActivateKeyboard;
            txtCustomerVAT.KeyReleaseEvent += TxtCustomerVAT_KeyReleaseEvent;

            mainVbox.PackStart(new HSeparator(), false, false, 0);

            DownHBox = new HBox(false, 6);
            mainVbox.PackStart(DownHBox, true, true, 0);

            nbExtraInfo = new NotebookXD();
            // When the left notebook switches to page index 2, the right notebook is moved to its
            // items tab (index 1).
            nbExtraInfo.SwitchPage += (o, page) =>
            {
                if (page == 2)
                    nbReferences.CurrentTab = 1;
            };

            nbExtraInfo.WidthRequest = 320;
            nbExtraInfo.BackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
            DownHBox.PackStart(nbExtraInfo, true, true, 0);

            var hBoxTransport = new VBox(false, 6);
            hBoxTransport.BorderWidth = 6;

            var hBoxVehicle = new HBox(false, 6);
            hBoxTransport.PackStart(hBoxVehicle, false, false, 0);

            var lblVehicle = new Label(RalnoRa.Utils.Localization.Language.Translate(20033));
            SkinUtilsUI.Font.SetLabelFont(lblVehicle);
            lblVehicle.Xalign = 0;
            lblVehicle.WidthRequest = ViewUtils.scale((int)100);
            hBoxVehicle.PackStart(lblVehicle, false, false, 0);

            txtMatricula = new EntryXD();
            txtMatricula.HeightRequest = ViewUtils.scaleHeight(30);
            txtMatricula.FontSize = ViewUtils.scaleHeight((int)15);
            // Vehicle text prefers the global carrier description, then the customer's, then
            // empty.
            txtMatricula.Text = string.IsNullOrEmpty(RalnoRa.Utils.GlobalVars.CarrierDescription)
                ? string.IsNullOrEmpty(currentCustomer.CarrierDescription)
                    ? ""
                    : currentCustomer.CarrierDescription
                : RalnoRa.Utils.GlobalVars.CarrierDescription;
            hBoxVehicle.PackStart(txtMatricula, true, true, 0);
            txtMatricula.FocusInEvent += ActivateKeyboard;

            var hBoxLoadPlace = new HBox(false, 6);

            var lblLoadPlace = new Label(RalnoRa.Utils.Localization.Language.Translate(4302));
            SkinUtilsUI.Font.SetLabelFont(lblLoadPlace);
            lblLoadPlace.Xalign = 0;
            lblLoadPlace.WidthRequest = ViewUtils.scale((int)100);
            hBoxLoadPlace.PackStart(lblLoadPlace, false, false, 0);

            txtLoadPlace = new EntryXD();
            txtLoadPlace.HeightRequest = ViewUtils.scaleHeight(30);
            txtLoadPlace.FontSize = ViewUtils.scaleHeight((int)15);
            // Load place fields start from the static client address, city and postal code values,
            // and LoadCustomer resets them to the same values.
            txtLoadPlace.Text = RalnoRa.Utils.SolroMex.ClientAddress;

            hBoxLoadPlace.PackStart(txtLoadPlace, true, true, 0);

            hBoxTransport.PackStart(hBoxLoadPlace, false, false, 0);
            txtLoadPlace.FocusInEvent += ActivateKeyboard;

            hBoxLoadPlace = new HBox(false, 6);

            var lblLoadPlaceCity = new Label(RalnoRa.Utils.Localization.Language.Translate(4305));
            SkinUtilsUI.Font.SetLabelFont(lblLoadPlaceCity);
            lblLoadPlaceCity.Xalign = 0;
            lblLoadPlaceCity.WidthRequest = ViewUtils.scale((int)100);
            hBoxLoadPlace.PackStart(lblLoadPlaceCity, false, false, 0);

            txtLoadPlaceCity = new EntryXD();
            txtLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight(30);
            txtLoadPlaceCity.FontSize = ViewUtils.scaleHeight((int)15);
            txtLoadPlaceCity.Text = RalnoRa.Utils.SolroMex.ClientCity;
            hBoxLoadPlace.PackStart(txtLoadPlaceCity, true, true, 0);

            btLoadAddress = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search);
            btLoadAddress.SetSizeRequest(ViewUtils.scale(45), ViewUtils.scaleHeight(30));
            btLoadAddress.Clicked += OnButtonLoadClick;
            hBoxLoadPlace.PackStart(btLoadAddress, false, false, 0);

            hBoxTransport.PackStart(hBoxLoadPlace, false, false, 0);
            txtLoadPlaceCity.FocusInEvent += ActivateKeyboard;

            hBoxLoadPlace = new HBox(false, 6);

            var lblLoadPlacePostalcode = new Label(RalnoRa.Utils.Localization.Language.Translate(4303));
            SkinUtilsUI.Font.SetLabelFont(lblLoadPlacePostalcode);
            lblLoadPlacePostalcode.Xalign = 0;
            lblLoadPlacePostalcode.WidthRequest = ViewUtils.scale((int)100);
            hBoxLoadPlace.PackStart(lblLoadPlacePostalcode, false, false, 0);

            txtLoadPlacePostalcode = new EntryXD();
            txtLoadPlacePostalcode.HeightRequest = ViewUtils.scaleHeight(30);
            txtLoadPlacePostalcode.FontSize = ViewUtils.scaleHeight((int)15);
            txtLoadPlacePostalcode.Text = RalnoRa.Utils.SolroMex.ClientPostalCode;
            hBoxLoadPlace.PackStart(txtLoadPlacePostalcode, true, true, 0);
            txtLoadPlacePostalcode.FocusInEvent += ActivateKeyboard;

            // Builds the array of country names in the dictionary's enumeration order;
            // LoadCustomer later finds a position by enumerating GetISO31661Alpha2 again, so combo
            // positions depend on that order staying the same.
            countryDic = RalnoRa.Utils.Localization.GetISO31661Alpha2();
            var Countries = new string[countryDic.Count];
            int iCountry = 0;
            foreach (var cname in countryDic)
            {
                Countries[iCountry] = cname.Value;
                iCountry++;
            }

            cbxLoadcountry = new ComboBox(Countries);
            cbxLoadcountry.Active = RalnoRa.Utils.Localization.GetCountryPosition();
            hBoxLoadPlace.PackStart(cbxLoadcountry, true, true, 0);

            hBoxTransport.PackStart(hBoxLoadPlace, false, false, 0);

            var hBoxLoadDate = new HBox(false, 6);
            hBoxTransport.PackStart(hBoxLoadDate, false, false, 0);

            var lblLoadDate = new Label(RalnoRa.Utils.Localization.Language.Translate(14347));
            SkinUtilsUI.Font.SetLabelFont(lblLoadDate);
            lblLoadDate.Xalign = 0;
            lblLoadDate.WidthRequest = ViewUtils.scale((int)100);
            hBoxLoadDate.PackStart(lblLoadDate, false, false, 0);

            calLoadDate = new XDctrDateCalendarWT();
            calLoadDate.Value = DateTime.Now;
            hBoxLoadDate.PackStart(calLoadDate, true, true, 0);

            cmbLoadHour = new ComboBox(ReportInfoBO.HourRange);
            hBoxLoadDate.PackStart(cmbLoadHour, true, true, 0);

            // Selects the first time slot that is not earlier than now. Each slot text is parsed
            // as a time of today, e.g. at 14:10 with slots 14:00 and 14:30 the 14:30 slot is
            // chosen. A failed parse leaves DateTime.MinValue in dt, which never qualifies; with
            // no qualifying slot the combo keeps no active entry and Save uses the current hour
            // and minute.
            for (int i = 0; i < ReportInfoBO.HourRange.Length; i++)
            {
                var dt = DateTime.Now;
                DateTime.TryParse(ReportInfoBO.HourRange[i], out dt);
                if (dt >= DateTime.Now)
                {
                    cmbLoadHour.Active = i;
                    break;
                }
            }

            var hBoxUnload = new VBox(false, 6);
            hBoxUnload.BorderWidth = 6;

            var hBoxUnLoadPlace = new HBox(false, 6);
            hBoxUnload.PackStart(hBoxUnLoadPlace, false, false, 0);

            var lblUnLoadPlace = new Label(RalnoRa.Utils.Localization.Language.Translate(4302));
            SkinUtilsUI.Font.SetLabelFont(lblUnLoadPlace);
            lblUnLoadPlace.Xalign = 0;
            lblUnLoadPlace.WidthRequest = ViewUtils.scale((int)100);
            hBoxUnLoadPlace.PackStart(lblUnLoadPlace, false, false, 0);

            txtUnloadPlace = new EntryXD();
            txtUnloadPlace.HeightRequest = ViewUtils.scaleHeight(30);
            txtUnloadPlace.FontSize = ViewUtils.scaleHeight((int)15);
            // Unload place fields come from the current customer's own address, city and postal
            // code, empty where the customer has none.
            txtUnloadPlace.Text = string.IsNullOrEmpty(currentCustomer.Address) ? "" : currentCustomer.Address;
            hBoxUnLoadPlace.PackStart(txtUnloadPlace, true, true, 0);
            txtUnloadPlace.FocusInEvent += ActivateKeyboard;

            hBoxUnLoadPlace = new HBox(false, 6);

            var lblUnLoadPlaceCity = new Label(RalnoRa.Utils.Localization.Language.Translate(4305));
            SkinUtilsUI.Font.SetLabelFont(lblUnLoadPlaceCity);
            lblUnLoadPlaceCity.Xalign = 0;
            lblUnLoadPlaceCity.WidthRequest = ViewUtils.scale((int)100);
            hBoxUnLoadPlace.PackStart(lblUnLoadPlaceCity, false, false, 0);

            txtUnLoadPlaceCity = new EntryXD();
            txtUnLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight(30);
            txtUnLoadPlaceCity.FontSize = ViewUtils.scaleHeight((int)15);
            txtUnLoadPlaceCity.Text = string.IsNullOrEmpty(currentCustomer.City) ? "" : currentCustomer.City;
            hBoxUnLoadPlace.PackStart(txtUnLoadPlaceCity, true, true, 0);

            btUnlodadAddress = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search);
            btUnlodadAddress.SetSizeRequest(ViewUtils.scale(45), ViewUtils.scaleHeight(30));
            btUnlodadAddress.Clicked += OnButtonUnLoadClick;
            hBoxUnLoadPlace.PackStart(btUnlodadAddress, false, false, 0);

            hBoxUnload.PackStart(hBoxUnLoadPlace, false, false, 0);
            txtUnLoadPlaceCity.FocusInEvent += ActivateKeyboard;

            hBoxUnLoadPlace = new HBox(false, 6);

            var lblUnLoadPlacePostalcode = new Label(RalnoRa.Utils.Localization.Language.Translate(4303));
            SkinUtilsUI.Font.SetLabelFont(lblUnLoadPlacePostalcode);
            lblUnLoadPlacePostalcode.Xalign = 0;
            lblUnLoadPlacePostalcode.WidthRequest = ViewUtils.scale((int)100);
            hBoxUnLoadPlace.PackStart(lblUnLoadPlacePostalcode, false, false, 0);

            txtUnLoadPlacePostalcode = new EntryXD();
            txtUnLoadPlacePostalcode.HeightRequest = ViewUtils.scaleHeight(30);
            txtUnLoadPlacePostalcode.FontSize = ViewUtils.scaleHeight((int)15);
            txtUnLoadPlacePostalcode.Text = string.IsNullOrEmpty(currentCustomer.PostalCode)
                ? ""
                : currentCustomer.PostalCode;
            hBoxUnLoadPlace.PackStart(txtUnLoadPlacePostalcode, true, true, 0);
            txtUnLoadPlacePostalcode.FocusInEvent += ActivateKeyboard;

            // Countries
            iCountry = 0;
            foreach (var cname in countryDic)
            {
                Countries[iCountry] = cname.Value;
                iCountry++;
            }

            cbxUnLoadcountry = new ComboBox(Countries);
            // Unload country is the customer's country when set, otherwise the same default
            // position as the load country.
            if (!string.IsNullOrEmpty(currentCustomer.Country))
            {
                cbxUnLoadcountry.Active = RalnoRa.Utils.Localization.GetCountryIndex(currentCustomer.Country);
            }
            else
            {
                cbxUnLoadcountry.Active = RalnoRa.Utils.Localization.GetCountryPosition();
            }

            hBoxUnLoadPlace.PackStart(cbxUnLoadcountry, true, true, 0);

            hBoxUnload.PackStart(hBoxUnLoadPlace, false, false, 0);

            var hBoxUnLoadDate = new HBox(false, 6);
            hBoxUnload.PackStart(hBoxUnLoadDate, false, false, 0);

            var lblUnLoadDate = new Label(RalnoRa.Utils.Localization.Language.Translate(14349));
            SkinUtilsUI.Font.SetLabelFont(lblUnLoadDate);
            lblUnLoadDate.Xalign = 0;
            lblUnLoadDate.WidthRequest = ViewUtils.scale((int)100);
            hBoxUnLoadDate.PackStart(lblUnLoadDate, false, false, 0);

            calUnloadDate = new XDctrDateCalendarWT();
            calUnloadDate.Value = DateTime.Now;
            hBoxUnLoadDate.PackStart(calUnloadDate, true, true, 0);

            cmbUnloadHour = new ComboBox(ReportInfoBO.HourRange);
            hBoxUnLoadDate.PackStart(cmbUnloadHour, true, true, 0);
            // Unlike the load hour, the unload hour starts at a fixed position in HourRange
            // regardless of the current time.
            cmbUnloadHour.Active = 47;

            hBoxUnload.PackStart(new Fixed(), true, true, 0);

            var extraInfoboxMain = new VBox(false, 6);
            extraInfoboxMain.BorderWidth = 6;
            // First tab of the left notebook: grid of referenced documents plus the filter rows
            // and buttons used to add or remove them.
            nbExtraInfo.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(20409), null, extraInfoboxMain);

            _gridRelatedDocs = new DataGridList<RalnoRa.Entities.DocumentHeaderBE>(
                new List<RalnoRa.Entities.DocumentHeaderBE>(), _headersRelatedColumns);

            _gridRelatedDocs.AlternatingRows = true;

            extraInfoboxMain.PackStart(_gridRelatedDocs, true, true, 0);

            var hBoxFilter = new HBox(false, 1);
            hBoxFilter.HeightRequest = ViewUtils.scaleHeight((int)28);
            extraInfoboxMain.PackStart(hBoxFilter, false, false, 0);

            // Reference type filter; its position also decides in SetDocumentCriteria whether
            // results are limited to the filter customer.
            _cmbDocIni = new ComboBox(arrayReferenceDocTypes);
            _cmbDocIni.WidthRequest = ViewUtils.scale((int)120);
            hBoxFilter.PackStart(_cmbDocIni, true, true, 0);

            // Default reference type: when the destination is neither a shipment nor a credit note
            // and some active global type exists among destination types, the first active global
            // reference type is chosen; otherwise the terminal's configured default type.
            RalnoRa.Entities.XConfigDocumentsTypesBE defaultDoc = null;
            if (!_currentDocumentType.IsShipmentDocument() &&
                _currentDocumentType.InvoiceType != "NC" &&
                _listDocTypes.Any(x => x.GlobalDocument && !x.Inactive))
            {
                defaultDoc = _listReferenceDocTypes.FirstOrDefault(x => x.GlobalDocument && !x.Inactive);
            }
            else
            {
                defaultDoc = _listReferenceDocTypes.FirstOrDefault(x =>
                    x.Id == RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultDocumentTypeId);
            }

            // Stays at position 0 when no default was found.
            var tmpListRefDoc = 0;
            if (defaultDoc != null)
                tmpListRefDoc = _listReferenceDocTypes.IndexOf(defaultDoc);

            _cmbDocIni.Active = tmpListRefDoc;

            cmbSerieIni = new ComboBox(arraySeriesFull);
            cmbSerieIni.WidthRequest = ViewUtils.scale((int)120);

            // Default filter series comes from the terminal configuration; position 0 when it is
            // not found.
            RalnoRa.Entities.XConfigDocumentsSeriesBE defaultSerie =
                _listDocSeries.FirstOrDefault(x =>
                    x.Id == RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultSerieId);

            var tmpLisSeries = 0;
            if (defaultSerie != null)
                tmpLisSeries = _listDocSeries.LastIndexOf(defaultSerie);

            cmbSerieIni.Active = tmpLisSeries;

            hBoxFilter.PackStart(cmbSerieIni, true, true, 0);

            var lblNumberIni = new Label("Num. Doc.");
            SkinUtilsUI.Font.SetLabelFont(lblNumberIni);
            hBoxFilter.PackStart(lblNumberIni, false, false, 5);

            txtNumberIni = new EntryXD();
            txtNumberIni.Format = EntryXD.FormatType.Integer;
            txtNumberIni.WidthRequest = ViewUtils.scale((int)30);
            txtNumberIni.FocusInEvent += ActivateKeyboard;
            hBoxFilter.PackStart(txtNumberIni, true, true, 0);

            var hBoxFilterCustomer = new HBox(false, 1);
            hBoxFilterCustomer.HeightRequest = ViewUtils.scaleHeight((int)26);
            extraInfoboxMain.PackStart(hBoxFilterCustomer, false, false, 0);

            var lblEntidade = new Label("Entidade");
            SkinUtilsUI.Font.SetLabelFont(lblEntidade);

            // Key of the customer whose documents the search is limited to; its Changed handler
            // shows the matching name in the read-only entry beside it.
            _entryCustomerKeyIdFilter = new EntryXD
            {
                WidthRequest = ViewUtils.scale((int)35)
            };
            _entryCustomerKeyIdFilter.FocusInEvent += ActivateKeyboard;
            _entryCustomerKeyIdFilter.Changed += OnEntryCustomerKeyIdFilter_Changed;

            _entryCustomerNameFilter = new EntryXD
            {
                Format = EntryXD.FormatType.Text,
                Sensitive = false,
                WidthRequest = ViewUtils.scale((int)100)
            };

            // Set after the Changed handler is attached, so the name entry is filled from the
            // lookup of key "0" immediately.
            _entryCustomerKeyIdFilter.Text = "0";

            var btnSearchCustomer = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search);
            btnSearchCustomer.Clicked += OnBtnCustomerSearchFilter_Clicked;

            hBoxFilterCustomer.PackStart(lblEntidade, false, false, 0);
            hBoxFilterCustomer.PackStart(_entryCustomerKeyIdFilter, true, true, 2);
            hBoxFilterCustomer.PackStart(_entryCustomerNameFilter, true, true, 0);
            hBoxFilterCustomer.PackStart(btnSearchCustomer, false, false, 1);

            var lblFilterInitialDate = new Label("Data ini.");
            SkinUtilsUI.Font.SetLabelFont(lblFilterInitialDate);

            // Date range of the reference search; the constructor later sets it to the session
            // date minus 15 days through the session date.
            _calendarInitialDate = new XDctrDateCalendarWT()
            {
                FontSize = ViewUtils.scaleHeight(11)
            };

            hBoxFilterCustomer.PackStart(lblFilterInitialDate, true, true, 2);
            hBoxFilterCustomer.PackStart(_calendarInitialDate, true, true, 0);

            var lblFilterFinalDate = new Label("Data Fin.");
            SkinUtilsUI.Font.SetLabelFont(lblFilterFinalDate);

            _calendarFinalDate = new XDctrDateCalendarWT()
            {
                FontSize = ViewUtils.scaleHeight(11)
            };

            hBoxFilterCustomer.PackStart(lblFilterFinalDate, true, true, 2);
            hBoxFilterCustomer.PackStart(_calendarFinalDate, true, true, 0);

            var hBoxRelatedDocOptionButtons = new HBox(true, 6);
            hBoxRelatedDocOptionButtons.HeightRequest = ViewUtils.scaleHeight((int)30);
            extraInfoboxMain.PackStart(hBoxRelatedDocOptionButtons, false, false, 0);

            // Add looks up one document by type, series and number; Delete removes the selected
            // document and its lines; Search opens a multi-select list of unconverted documents.
            btSaveRelatedDoc = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Add);
            hBoxRelatedDocOptionButtons.PackStart(btSaveRelatedDoc, true, true, 0);

            btDeleteRelatedDoc = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Delete);
            hBoxRelatedDocOptionButtons.PackStart(btDeleteRelatedDoc, true, true, 0);

            btSearchRelatedDoc = new XDctrButtonWT(RalnoRa.Utils.ButtonType.OnlySearch);
            hBoxRelatedDocOptionButtons.PackStart(btSearchRelatedDoc, true, true, 0);

            DownHBox.PackStart(new VSeparator(), false, false, 0);

            nbReferences = new NotebookXD();
            nbReferences.WidthRequest = 300;

            var extraInfoboxObservation = new VBox();
            nbReferences.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(20051), null, extraInfoboxObservation);

            txvObservation = new TextView();
            txvObservation.WidthRequest = ViewUtils.scale((int)480);
            // The observation is prefilled from the board's stored invoice observation; Save
            // writes the edited text back to the board.
            if (saleZoneAreaObject != null && !string.IsNullOrEmpty(saleZoneAreaObject.InvoiceObs))
            {
                txvObservation.Buffer.Text = saleZoneAreaObject.InvoiceObs;
            }

            extraInfoboxObservation.PackStart(txvObservation, true, true, 0);
            txvObservation.FocusInEvent += ActivateKeyboard;

            mainVbox.PackStart(new HSeparator(), false, false, 0);

            // Grids must exist before the items tab is filled; building them may already load
            // lines from a previous save held in globals.
            BuildUnrelatedAndRelatedGrids();

            btnMoveQnt = new XDctrButtonWT();
            btnMoveQnt.Text = RalnoRa.Utils.Localization.Language.Translate(20005);
            btnMoveQnt.Clicked += OnBtnMoveQnt_Clicked;
            btnMoveQnt.Sensitive = false;

            btnMoveOne = new XDctrButtonWT();
            btnMoveOne.Text = "1";
            btnMoveOne.Clicked += OnBtnMoveOne_Clicked;
            btnMoveOne.Sensitive = false;

            btnMoveLine = new XDctrButtonWT();
            btnMoveLine.Text = RalnoRa.Utils.Localization.Language.Translate(31907);
            btnMoveLine.Clicked += OnBtnMoveLine_Clicked;
            btnMoveLine.Sensitive = false;

            btnMoveAll = new XDctrButtonWT();
            btnMoveAll.Text = RalnoRa.Utils.Localization.Language.Translate(14412);
            btnMoveAll.Clicked += OnBtnMoveAll_Clicked;
            btnMoveAll.Sensitive = false;

            arrowDown = ResourceManagerUtil.GetImage("16x16.blue_arrow_down.png");
            arrowUp = ResourceManagerUtil.GetImage("16x16.blue_arrow_up.png");

            var extraInfoboxItems = new VBox();
            nbReferences.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(14181), null, extraInfoboxItems);
            // Opens the right notebook on the line grids so the unrelated and related lines are
            // visible first.
            nbReferences.CurrentTab = 1;

            extraInfoboxItems.PackStart(_gridUnRelatedLines, true, true, 0);

            // Initial move row without arrow or CFOP widget; SetUpGeneralCfopWidgets appends the
            // CFOP button, and the first focus of a grid repacks everything through
            // RefreshHBoxMoveButtons.
            hBoxMoveButtons = new HBox();
            hBoxFillMoveButtons = new HBox();
            hBoxMoveButtons.PackStart(hBoxFillMoveButtons, true, false, (uint)_hBoxFillMoveButtonsSize);
            hBoxMoveButtons.PackStart(btnMoveQnt, true, true, 5);
            hBoxMoveButtons.PackStart(btnMoveOne, true, true, 5);
            hBoxMoveButtons.PackStart(btnMoveLine, true, true, 5);
            hBoxMoveButtons.PackStart(btnMoveAll, true, true, 5);

            extraInfoboxItems.PackStart(hBoxMoveButtons, false, false, 5);
            extraInfoboxItems.PackStart(_gridRelatedLines, true, true, 0);

            DownHBox.PackStart(nbReferences, true, true, 0);

            // Credit and debit destinations open the left notebook at page index 2 and the right
            // one at the items tab.
            if (_currentDocumentType != null)
            {
                if (_currentDocumentType.InvoiceType == "NC" ||
                    _currentDocumentType.InvoiceType == "ND")
                {
                    nbExtraInfo.CurrentTab = 2;
                    nbReferences.CurrentTab = 1;
                }
            }

            buttonHBox = new HBox(false, 6);
            mainVbox.PackStart(buttonHBox, false, false, 0);

            btKeyboard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            btKeyboard.Sensitive = false;
            buttonHBox.PackStart(btKeyboard, false, false, 0);
            btKeyboard.Clicked += OpenKeyboard;

            // Shows progress messages from the fiscal manager during issuing; cleared after a
            // successful issue and in the error path.
            _labelStatusEmission = new Label();
            SkinUtilsUI.Font.SetLabelFont(_labelStatusEmission, false, SkinUtilsUI.Font.FontSize.H1);
            buttonHBox.PackStart(_labelStatusEmission, false, false, 10);

            _btSave = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
            buttonHBox.PackEnd(_btSave, false, false, 0);

            // Uses the default button type with a custom caption; its handler is attached in
            // LoadEvents.
            _btIssue = new XDctrButtonWT(default(RalnoRa.Utils.ButtonType)) { Text = "Emitir Nota" };
            buttonHBox.PackEnd(_btIssue, false, false, 0);

            _btExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Exit);
            buttonHBox.PackEnd(_btExit, false, false, 0);

            VBox.Add(vBox);
        }

        /// <summary>
        /// Creates both line grids with the same columns and empty lists and wires focus to the
        /// move row. When both global relation stores exist (a previous save on this board) the
        /// referenced documents and their lines are reloaded.
        /// </summary>
        private void BuildUnrelatedAndRelatedGrids()
        {
            _gridUnRelatedLines = new DataGridList<CustomRelatedLine>(
                new List<CustomRelatedLine>(), _relatedLinesColumns.ToArray());

            _gridRelatedLines = new DataGridList<CustomRelatedLine>(
                new List<CustomRelatedLine>(), _relatedLinesColumns.ToArray());

            _gridUnRelatedLines.FocusIn += OnUnRelatedLines_FocusIn;
            _gridRelatedLines.FocusIn += OnRelatedLines_FocusIn;

            if (RalnoRa.Utils.GlobalVars.GlobalListDocRelations != null &&
                RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences != null &&
                RalnoRa.Utils.GlobalVars.GlobalListDocRelations != null)
            {
                ReloadReferences();
            }
        }

        /// <summary>
        /// Fills the data that MyBuild needs: current user and customer, board object, destination
        /// and reference type lists with their display arrays, the chosen type, the series lists
        /// and the chosen series, and finally the mode implied by the type.
        /// </summary>
        private void LoadVars()
        {
            // Employee matching the global employee number, or a blank UserBE with Id 0 when none
            // matches.
            currentUser = RalnoRa.Utils.GlobalVars.GlobalListEmployee.SingleOrDefault(e =>
                              e.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber) ??
                          new RalnoRa.Entities.UserBE();

            if (RalnoRa.Utils.GlobalVars.GlobalCustomer != null)
            {
                currentCustomer = RalnoRa.Utils.GlobalVars.GlobalCustomer;
            }
            else
            {
                // Without a global customer the entity with key "0" is loaded and a clone is
                // stored as the global customer.
                currentCustomer = new RalnoRa.Entities.Entity();
                currentCustomer = new RalnoRa.Data.EntityProvider().Get("0");
                RalnoRa.Utils.GlobalVars.GlobalCustomer = currentCustomer.Clone();
            }

            _boardNumber = RalnoRa.Utils.GlobalVars.GlobalBoardNumber;

            saleZoneAreaObject =
                RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(_boardNumber);

            _listDocTypes = GetSupportedDestinationDocuments();

            // Reference types: DocumentType 0 or 1, active and not "CM"; each is shown as "KeyId -
            // Description".
            _listReferenceDocTypes = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Where(x =>
                (x.DocumentType == 0 || x.DocumentType == 1) && !x.Inactive &&
                !x.InvoiceType.Equals("CM")).ToList();

            arrayReferenceDocTypes = _listReferenceDocTypes
                .Select(t => (t.KeyId + " - " + t.Description).ToString()).ToArray();

            arrayDocTypes = _listDocTypes.Select(t => (t.KeyId + " - " + t.Description).ToString()).ToArray();

            // A positive id from the selector picks that type; otherwise the type with KeyId
            // "NFE"; when neither is in the list, position 0 is used.
            int selectedDocTypeId =
                RalnoRa.Business.DocumentTypeSelector.Select(currentUser, saleZoneAreaObject);

            if (selectedDocTypeId > 0)
            {
                tempSelectedDocType = _listDocTypes.FindIndex(o => o.Id == selectedDocTypeId);
            }
            else
            {
                tempSelectedDocType = _listDocTypes.FindIndex(o => o.KeyId == "NFE");
            }

            if (tempSelectedDocType < 0)
            {
                _currentDocumentType = _listDocTypes[0];
                tempSelectedDocType = 0;
            }
            else
            {
                _currentDocumentType = (_listDocTypes[tempSelectedDocType]);
            }

            // Series are active and not of billing source Z; offline terminals only keep series in
            // the offline list.
            _listDocSeriesFull = new RalnoRa.Data.DocumentSeriesProvider().GetAll().Where(s =>
                    !s.Inactive
                    && (RalnoRa.Utils.GlobalVars.IsOffline ? RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id) : true)
                    && s.SourceBilling != (int)RalnoRa.Utils.SourceBilling.Z)
                .ToList();

            _listDocSeries = _listDocSeriesFull.Where(s =>
                (RalnoRa.Utils.GlobalVars.IsOffline
                    ? RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id)
                    : true)).ToList();

            arraySeriesFull = _listDocSeriesFull.Select(s => s.Id.ToString() + " - " + s.Description).ToArray();
            arraySeries = _listDocSeries.Select(s => s.Id.ToString() + " - " + s.Description).ToArray();

            // Needs _currentDocumentType and currentUser, both set above, to ask the series
            // selector.
            LoadSelectedSerie();

            // The constructor's mode is the fallback, so a caller-chosen mode is kept when the
            // type is not "NC", "ND" or the contract type.
            SetDFeIssueHubModeByInvoiceType(_dFeIssueHubMode);
        }

        /// <summary>
        /// Attached last so the programmatic setup above never triggers these handlers.
        /// </summary>
        private void LoadEvents()
        {
            _btExit.Clicked += OnButtonExistClicked;
            _btSave.Clicked += OnButtonSaveClicked;
            _btIssue.Clicked += OnButtonIssueClicked;
            btEmployeeSearch.Clicked += OnButtonEmployeeSearch;
            btAddCustomer.Clicked += OnButtonAddCustomerClicked;
            btCustomerSearch.Clicked += OnButtonCustomerSearchClicked;

            btSaveRelatedDoc.Clicked += OnButtonSaveRelatedDocClicked;
            btDeleteRelatedDoc.Clicked += OnButtonDeleteRelatedDocClicked;
            btSearchRelatedDoc.Clicked += OnButtonSearchRelatedDocClicked;

            txtCustomerNumber.KeyReleaseEvent += OnEntryCustomerNumberKeyRelease;
            txtCustomerNumber.FocusOutEvent += OnEntryCustomerNumberFocusOut;

            txtEmployeeNumber.KeyReleaseEvent += OnEntryEmployeeNumberKeyRelease;
            txtEmployeeNumber.Changed += OnEntryEmployeeNumberChange;

            _comboBoxCFOPFromItem.Changed += OnComboBoxCFOPFromItem_Changed;
            _cmbDocumentType.Changed += OnComboBoxDocumentTypeChange;
            cmbSerie.Changed += OnComboBoxDocumentSerieChange;
        }

        /// <summary>
        /// With loadId false the number entry is left as typed; with true it is rewritten, which
        /// fires OnEntryEmployeeNumberChange, so callers set _loaded first to stop that handler
        /// clearing the user just loaded.
        /// </summary>
        private void LoadUser(RalnoRa.Entities.UserBE user, bool loadId)
        {
            txtEmployeeName.Text = string.IsNullOrEmpty(user.Name) ? "" : user.Name;

            if (loadId)
            {
                txtEmployeeNumber.Text = user.Id.ToString();
            }
        }

        /// <summary>
        /// A null customer is treated as a blank entity, so every field is emptied. Load place
        /// fields go back to the static client values; transport and unload fields follow the
        /// customer.
        /// </summary>
        private void LoadCustomer(RalnoRa.Entities.Entity customer)
        {
            customer = customer ?? new RalnoRa.Entities.Entity();

            txtCustomerNumber.Text = string.IsNullOrEmpty(customer.KeyId) ? string.Empty : customer.KeyId;
            txtCustomerAddress.Text = string.IsNullOrEmpty(customer.Address) ? string.Empty : customer.Address;
            txtCustomerState.Text = string.IsNullOrEmpty(customer.State) ? string.Empty : customer.State;
            txtCustomerName.Text = string.IsNullOrEmpty(customer.Name) ? string.Empty : customer.Name;
            txtCustomerPostalCode.Text =
                string.IsNullOrEmpty(customer.PostalCode) ? string.Empty : customer.PostalCode;
            txtCustomerVAT.Text = string.IsNullOrEmpty(customer.Vat) ? string.Empty : customer.Vat;

            txtLoadPlace.Text = RalnoRa.Utils.SolroMex.ClientAddress;
            txtLoadPlaceCity.Text = RalnoRa.Utils.SolroMex.ClientCity;
            txtLoadPlacePostalcode.Text = RalnoRa.Utils.SolroMex.ClientPostalCode;
            txtMatricula.Text = string.IsNullOrEmpty(customer.CarrierDescription)
                ? string.Empty
                : customer.CarrierDescription;
            txtUnloadPlace.Text = string.IsNullOrEmpty(customer.Address) ? string.Empty : customer.Address;
            txtUnLoadPlaceCity.Text = string.IsNullOrEmpty(customer.City) ? string.Empty : customer.City;
            txtUnLoadPlacePostalcode.Text =
                string.IsNullOrEmpty(customer.PostalCode) ? string.Empty : customer.PostalCode;
            var i = 0;

            // Walks the code map until the customer's country code matches, setting both combos to
            // that position; with no match the load combo ends at a fixed fallback position and
            // the unload combo is left unchanged.
            foreach (var cname in RalnoRa.Utils.Localization.GetISO31661Alpha2())
            {
                if (cname.Key == customer.Country)
                {
                    cbxLoadcountry.Active = i;
                    cbxUnLoadcountry.Active = i;
                    break;
                }
                else
                {
                    cbxLoadcountry.Active = 152;
                }

                i++;
            }

            // A customer with an assigned salesman also becomes the current employee; _loaded is
            // set so the resulting number change does not clear that user.
            if (customer.SalesMan > 0)
            {
                var employee =
                    RalnoRa.Utils.GlobalVars.GlobalListEmployee.SingleOrDefault(e => e.Id == customer.SalesMan);
                if (employee != null)
                {
                    currentUser = employee.Clone();
                    _loaded = true;
                    LoadUser(currentUser, true);
                }
            }
        }

        /// <summary>
        /// A null user makes HasInvalidFields refuse to save until another employee is chosen.
        /// </summary>
        private void ClearUser()
        {
            currentUser = null;
            txtEmployeeName.Text = "";
            txtEmployeeNumber.Text = "";
        }

        /// <summary>
        /// Empties all three grids; the global relation stores are cleared separately by the
        /// caller.
        /// </summary>
        private void ClearRelatedDocuments()
        {
            _gridRelatedDocs.ModifyList(new List<RalnoRa.Entities.DocumentHeaderBE>());
            _gridUnRelatedLines.ModifyList(new List<CustomRelatedLine>());
            _gridRelatedLines.ModifyList(new List<CustomRelatedLine>());
            tmpDocList = null;
        }

        protected void OnButtonCustomerSearchClicked(XDctrButtonWT button)
        {
            var custmerSelected = SelectCustomerFromQuickSearch();
            if (custmerSelected != null)
            {
                currentCustomer = custmerSelected;
                LoadCustomer(currentCustomer);
            }
        }

        /// <summary>
        /// On Enter, a VAT number valid for the terminal country selects the registered entity with
        /// that VAT, or a new entity with key "0" carrying only the VAT; an invalid VAT is ignored.
        /// </summary>
        protected void TxtCustomerVAT_KeyReleaseEvent(object sender, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
            {
                var text = (sender as Entry).Text;

                if (RalnoRa.Utils.FunctionValidation.ValidateVat(text,
                    RalnoRa.Utils.Localization.GetCountryCode(RalnoRa.Utils.SolroMex.ClientCountryCode)))
                {
                    var customer = RalnoRa.Utils.GlobalVars.GlobalListEntity.FirstOrDefault(x =>
                        x.Vat == (sender as Entry).Text); //check if the customer exists in the system

                    //if the customer does not exist in the system, set NIF and KeyId default
                    if (customer != null)
                        this.currentCustomer = customer;
                    else
                        currentCustomer = new RalnoRa.Entities.Entity
                        {
                            KeyId = "0",
                            Vat = text,
                        };

                    // The number-0 entity is not added to the global list; CanIssue later refuses
                    // it for NFE and contract documents.
                    LoadCustomer(currentCustomer);
                }
            }
        }

        /// <summary>
        /// Offers active employees except resellers; picking one sets _loaded so the number rewrite
        /// keeps the user.
        /// </summary>
        protected void OnButtonEmployeeSearch(XDctrButtonWT button)
        {
            var employees = RalnoRa.Utils.GlobalVars.GlobalListEmployee
                .Where(x => !x.Inactive && x.Profile != RalnoRa.Utils.UserProfile.Reseller).ToList();

            var emp = new QuickListSearchUI<RalnoRa.Entities.UserBE>(this, employees,
                QuickSearchTypes.Users, 800, 600);

            var item = emp.GetSelectedItem();

            if (item != null)
            {
                _loaded = true;
                currentUser = item;
                LoadUser(currentUser, true);
            }
        }

        protected void OnButtonExistClicked(XDctrButtonWT button)
        {
            Respond(ResponseType.Cancel);
            Destroy();
        }

        /// <summary>
        /// Closes with Accept only after a successful save. A failure without errors (the user
        /// declined an incomplete transport question) leaves the dialog open silently.
        /// </summary>
        protected void OnButtonSaveClicked(XDctrButtonWT button)
        {
            var result = SaveDocumentRelations();

            if (!result.Success)
            {
                if (result.ErrorList.Count > 0)
                    result.ShowErrorMessage(true);

                return;
            }

            Respond(ResponseType.Accept);
            Destroy();
        }

        /// <summary>
        /// Validates the form, pushes header choices into globals and the board object, builds
        /// transport descriptions and the employee context, then replaces the sale screen's
        /// referenced bodies with clones of the related lines and records each reference and CFOP.
        /// Any exception is logged and returned as an error response.
        /// </summary>
        private RalnoRa.Entities.FunctionResponse SaveDocumentRelations()
        {
            try
            {
                var tmpCliente = currentCustomer;
                var itemsSelection = ItemsSelectionWT.GetInstance();

                // Validation runs first so nothing global is touched when a field is missing.
                var validationResult = HasInvalidFields();
                if (validationResult is { Success: false })
                    return validationResult;

                // Without a current customer a key "0" entity is built from the typed name and
                // VAT.
                if (tmpCliente == null)
                {
                    tmpCliente = new RalnoRa.Entities.Entity
                    {
                        KeyId = "0",
                        Name = txtCustomerName.Text,
                        Vat = txtCustomerVAT.Text
                    };
                }

                RalnoRa.Utils.GlobalVars.GlobalSelectedDocumentTypeId = _currentDocumentType.Id;
                RalnoRa.Utils.GlobalVars.GlobalSelectedSerieId = currentDocumentSerie.Id;
                tmpCliente.Name = txtCustomerName.Text;
                tmpCliente.Address = txtCustomerAddress.Text;
                tmpCliente.State = txtCustomerState.Text;
                tmpCliente.PostalCode = txtCustomerPostalCode.Text.Trim();
                MainWindow.SetCustomer(tmpCliente);

                RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate = calDocDate.Value;
                RalnoRa.Utils.GlobalVars.CarrierDescription = txtMatricula.Text;

                var provSzao = new RalnoRa.Data.SaleZoneAreaObjectProvider();

                // Updates the existing board object, or creates one for a non-zero board with
                // status Free and total 0; both store the customer key and observation.
                if (saleZoneAreaObject != null)
                {
                    saleZoneAreaObject.CustomerKeyId = tmpCliente.KeyId;
                    saleZoneAreaObject.InvoiceObs = txvObservation.Buffer.Text;

                    RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.SaleZoneAreaObjectBE, int>(
                        provSzao, saleZoneAreaObject, false);
                }
                else if (_boardNumber != 0)
                {
                    saleZoneAreaObject = new RalnoRa.Entities.SaleZoneAreaObjectBE
                    {
                        CustomerKeyId = tmpCliente.KeyId,
                        Id = _boardNumber,
                        SaleZoneAreaId = 1,
                        Description = _boardNumber.ToString(),
                        Status = Convert.ToInt32(RalnoRa.Utils.BoardStatus.Free),
                        Total = 0,
                        Terminal = RalnoRa.Utils.IniFile.Terminal,
                        InvoiceObs = txvObservation.Buffer.Text
                    };
                    RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.SaleZoneAreaObjectBE, int>(
                        provSzao, saleZoneAreaObject, true);
                }

                #region Load/Unload Data

                // Hour and minute come from the slot text split on ':', e.g. "08:30" gives 8 and
                // 30; the seconds always come from the current time.
                var hour = (!string.IsNullOrEmpty(cmbLoadHour.ActiveText))
                    ? Convert.ToInt32(cmbLoadHour.ActiveText.Split(':')[0])
                    : DateTime.Now.Hour;
                var minutes = (!string.IsNullOrEmpty(cmbLoadHour.ActiveText))
                    ? Convert.ToInt32(cmbLoadHour.ActiveText.Split(':')[1])
                    : DateTime.Now.Minute;
                RalnoRa.Utils.GlobalVars.LoadPlaceDate = new DateTime(calLoadDate.Value.Year, calLoadDate.Value.Month,
                    calLoadDate.Value.Day, hour, minutes, DateTime.Now.Second);

                hour = (!string.IsNullOrEmpty(cmbUnloadHour.ActiveText))
                    ? Convert.ToInt32(cmbUnloadHour.ActiveText.Split(':')[0])
                    : DateTime.Now.Hour;
                minutes = (!string.IsNullOrEmpty(cmbUnloadHour.ActiveText))
                    ? Convert.ToInt32(cmbUnloadHour.ActiveText.Split(':')[1])
                    : DateTime.Now.Minute;
                RalnoRa.Utils.GlobalVars.UnloadPlaceDate = new DateTime(calUnloadDate.Value.Year,
                    calUnloadDate.Value.Month, calUnloadDate.Value.Day, hour, minutes, DateTime.Now.Second);

                // Only these transport invoice types ask for confirmation about incomplete load or
                // unload data; answering No returns a failure with no error text, after the global
                // customer, date and board data above have already been stored.
                if (_currentDocumentType.InvoiceType == "GT" ||
                    _currentDocumentType.InvoiceType == "GR" ||
                    _currentDocumentType.InvoiceType == "GA" ||
                    _currentDocumentType.InvoiceType == "GC" ||
                    _currentDocumentType.InvoiceType == "GD")
                {
                    if (string.IsNullOrEmpty(txtLoadPlaceCity.Text) ||
                        string.IsNullOrEmpty(txtLoadPlacePostalcode.Text) ||
                        string.IsNullOrEmpty(cbxLoadcountry.ActiveText) ||
                        string.IsNullOrEmpty(cmbLoadHour.ActiveText))
                    {
                        if (MessageDG.ShowQuestionYesNo(this, "",
                                "Dados de Local de carga incompletos. Deseja continuar?") ==
                            MessageDG.MessageResponse.No)
                            return new RalnoRa.Entities.FunctionResponse(false);
                    }

                    if (string.IsNullOrEmpty(txtUnLoadPlaceCity.Text) ||
                        string.IsNullOrEmpty(txtUnLoadPlacePostalcode.Text) ||
                        string.IsNullOrEmpty(cbxUnLoadcountry.ActiveText) ||
                        string.IsNullOrEmpty(cmbUnloadHour.ActiveText))
                    {
                        if (MessageDG.ShowQuestionYesNo(this, "",
                                "Dados de Local de descarga incompletos. Deseja continuar?") ==
                            MessageDG.MessageResponse.No)
                            return new RalnoRa.Entities.FunctionResponse(false);
                    }
                }

                // Maps the chosen country name back to its code. The description is
                // "place;city;postal;CODE;" when a code is found, or ends in ";PT" without a
                // trailing ';' when none is.
                var keyCountryFrom = countryDic
                    .FirstOrDefault(p => p.Value == cbxLoadcountry.ActiveText).Key;
                RalnoRa.Utils.GlobalVars.LoadPlaceDescription = txtLoadPlace.Text + ";" + txtLoadPlaceCity.Text +
                                                                 ";" + txtLoadPlacePostalcode.Text.Trim()
                                                                 + ";" +
                                                                 (string.IsNullOrEmpty(keyCountryFrom) ? "PT" : keyCountryFrom + ";");

                var keyCountryTo = countryDic
                    .FirstOrDefault(p => p.Value == cbxUnLoadcountry.ActiveText).Key;
                RalnoRa.Utils.GlobalVars.UnloadPlaceDescription = txtUnloadPlace.Text + ";" + txtUnLoadPlaceCity.Text +
                                                                   ";" + txtUnLoadPlacePostalcode.Text.Trim()
                                                                   + ";" + (string.IsNullOrEmpty(keyCountryTo) ? "PT" : keyCountryTo + ";");

                #endregion

                // A different employee without password is set directly; a different employee with
                // password goes through the login window; the same employee is set again.
                if (RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber != currentUser.Id &&
                    string.IsNullOrEmpty(currentUser.Password))
                {
                    itemsSelection.mainWindow.SetEmployeeNumber(currentUser.Id, false);
                }
                else if (RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber != currentUser.Id)
                {
                    new UserLoginWT(itemsSelection.mainWindow, itemsSelection.mainWindow, currentUser.Id, false,
                        RalnoRa.Utils.EmployeMovementType.Enter);
                }
                else if (RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber == currentUser.Id)
                {
                    itemsSelection.mainWindow.SetEmployeeNumber(currentUser.Id, false);
                }

                itemsSelection.SetDisplayTypeSerie(RalnoRa.Utils.GlobalVars.GlobalBoardNumber, currentUser);

                // A sale with no board stops here and stores no relations.
                if (_boardNumber == 0)
                    return new RalnoRa.Entities.FunctionResponse(true);

                if (_gridRelatedDocs.DocumentList.Count > 0)
                {
                    RalnoRa.Utils.GlobalVars.GlobalListDocRelations = _gridRelatedDocs.DocumentList;
                }
                else
                {
                    RalnoRa.Utils.GlobalVars.GlobalListDocRelations = null;
                }

                // References from a previous save are keyed by the bodies that save added, so
                // those bodies are removed from the sale screen first; otherwise saving twice
                // would add the lines twice.
                if (RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences != null)
                {
                    var currentBodys = itemsSelection.documentController.GetList();
                    if (currentBodys.Count > 0 && RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences.Count > 0)
                    {
                        foreach (var bodyReference in RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences)
                        {
                            var body = currentBodys.FirstOrDefault(x => x.Guid == bodyReference.Key);
                            if (body != null)
                            {
                                itemsSelection.documentController.RemoveFromDocumentBody(currentUser, body,
                                    body.Quantity);
                                itemsSelection.dataGridListView
                                    .ModifyList(itemsSelection.documentController.GetList());
                            }
                        }
                    }
                }

                // All issue data is cleared before being rebuilt below; when no lines are related
                // the method returns with it still empty.
                RalnoRa.Business.Brazil.DFeIssueData.Clear();

                if (_gridRelatedLines.DocumentList.Count == 0)
                {
                    RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences = null;
                    return new RalnoRa.Entities.FunctionResponse(true);
                }

                if (RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences == null)
                {
                    RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences =
                        new Dictionary<Guid, RalnoRa.Entities.DocumentReferenceBE>();
                }

                // The dictionary is rebuilt from scratch from the related grid.
                RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences.Clear();

                RalnoRa.Entities.XConfigDocumentsTypesBE currentDoc = null;
                _savedDetails = new List<(RalnoRa.Entities.DocumentBodyBE, RalnoRa.Entities.DocumentReferenceBE)>();

                // Each related line becomes a clone bound to this terminal, board and user, with
                // stock settings of the destination type.
                foreach (CustomRelatedLine detail in _gridRelatedLines.DocumentList)
                {
                    // caching the result for performance
                    if (currentDoc == null || currentDoc.Id != detail.DocumentBodyBE.DocumentTypeId)
                    {
                        currentDoc = _listReferenceDocTypes.FirstOrDefault(x =>
                            x.Id == detail.DocumentBodyBE.DocumentTypeId);
                    }

                    RalnoRa.Entities.DocumentBodyBE newDocumentBody = detail.DocumentBodyBE.Clone(true);
                    newDocumentBody.Terminal = RalnoRa.Utils.IniFile.Terminal;
                    newDocumentBody.SaleZoneAreaObjectId = _boardNumber;
                    newDocumentBody.CreationUserId = currentUser.Id;

                    RalnoRa.Entities.ItemBE item = new RalnoRa.Entities.ItemBE();
                    // StockFlow is copied only for stock-controlled items; when the key is
                    // missing, TryGetValue sets item to null and that null is passed to
                    // AddDocumentBody.
                    if (RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.TryGetValue(newDocumentBody.ItemKeyId,
                        out item))
                    {
                        if (item.StockControl)
                        {
                            newDocumentBody.StockFlow = _currentDocumentType.StockFlow;
                        }
                    }

                    newDocumentBody.StockBehavior = _currentDocumentType.StockBehaviour;

                    // The tax point date is reset to the session time when the origin type moves
                    // no stock, or differs from the destination in stock flow or behaviour.
                    if (currentDoc.StockFlow == (int)RalnoRa.Entities.StockFlow.none || currentDoc.StockFlow != _currentDocumentType.StockFlow ||
                        currentDoc.StockBehaviour != _currentDocumentType.StockBehaviour)
                    {
                        newDocumentBody.TaxPointDate = Function.GetSessionDateTime(_xconfig);
                    }

                    // Destination identifier at this point comes from the clone's own type, series
                    // and number; OnButtonIssueClicked replaces it with the issued document's
                    // identifier.
                    RalnoRa.Entities.DocumentReferenceBE newDocumentReference = new RalnoRa.Entities.DocumentReferenceBE
                    {
                        OriginDocumentGuid = detail.DocumentBodyBE.DocumentGuid,
                        OriginBodyGuid = detail.DocumentBodyBE.Guid,
                        Quantity = detail.DocumentBodyBE.Quantity,
                        OriginDocIdentifier = new RalnoRa.Entities.DocumentIdentifier(detail.DocumentIdentifier),
                        DestinationDocIdentifier = new RalnoRa.Entities.DocumentIdentifier(
                            newDocumentBody.DocumentTypeId, newDocumentBody.SerieId, newDocumentBody.Number),
                        DestinationBodyGuid = newDocumentBody.Guid,
                        RelationType = DocumentRelationType
                    };

                    // Per-line CFOP overrides are keyed by the new body's Guid; a zero CFOP stores
                    // nothing.
                    StoreCfopInDFeIssueData(newDocumentBody, detail.Cfop);

                    RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences.Add(newDocumentBody.Guid,
                        newDocumentReference);

                    itemsSelection.mainWindow.SetStartRequest(true);
                    itemsSelection.documentController.AddDocumentBody(newDocumentBody, item);

                    _savedDetails.Add((newDocumentBody, newDocumentReference));
                }

                // General CFOP, note types, tax data and manual access keys are stored after the
                // loop.
                StoreFieldsInDFeIssueData();

                itemsSelection.dataGridListView.ModifyList(itemsSelection.documentController.GetList());
                itemsSelection.SetTotalValue(itemsSelection.documentController.VirtualTotal);

                // Service tax percentage: a forced value (not -1) becomes value * 100 / subtotal,
                // e.g. 5 on a subtotal of 50 gives 10, and 0 when the subtotal is 0. Otherwise it
                // is 0 when calculation is off, or the forced percentage if set, else the global
                // rate.
                decimal serviceTax =
                    RalnoRa.Utils.GlobalVars.ForcedServiceTaxValue != -1
                        ? (itemsSelection.documentController.VirtualSubTotal == 0
                            ? 0
                            : RalnoRa.Utils.GlobalVars.ForcedServiceTaxValue * 100 /
                              itemsSelection.documentController.VirtualSubTotal)
                        : !RalnoRa.Utils.GlobalVars.GlobalCalculateServiceTax
                            ? 0
                            : (RalnoRa.Utils.GlobalVars.ForcedServiceTax != -1
                                ? RalnoRa.Utils.GlobalVars.ForcedServiceTax
                                : RalnoRa.Utils.GlobalVars.GlobalServiceTax);

                decimal serviceTaxValue = itemsSelection.documentController.VirtualTotalServiceTax;

                var currentSzao = RalnoRa.Utils.GlobalVars.GlobalListBoardsBD
                    .FirstOrDefault(o => o.Id == _boardNumber);

                // A board with its service tax canceled or suspended reports zero rate and value.
                if (currentSzao != null)
                {
                    if (currentSzao.ServiceTxCanceled || currentSzao.ServiceTxSuspended)
                    {
                        serviceTax = 0;
                        serviceTaxValue = 0;
                    }
                }

                Function.SetInformation(
                    itemsSelection.documentController.VirtualSubTotal, // Subtotal
                    itemsSelection.documentController.VirtualTotalTaxes, // IVA
                    itemsSelection.documentController.HeaderDiscount, // Desconto aplicado
                    RalnoRa.Utils.GlobalVars.GlobalDiscountPercentage, // Percentagem de desconto
                    0, // Total pago
                    0, // Valor em Troco
                    serviceTax, // Taxa de servico
                    serviceTaxValue, // Valor da taxa de servico
                    itemsSelection.documentController.ItemsCount); // Contador

                return new RalnoRa.Entities.FunctionResponse(true);
            }
            catch (Exception exc)
            {
                // Logs and returns the message as an error so the caller shows it.
                RalnoRa.Utils.Log.Write(exc);
                var response = new RalnoRa.Entities.FunctionResponse();
                response.AppendError(exc.Message);
                return response;
            }
        }

        /// <summary>
        /// Runs after a successful save. Needs at least one saved line, and for "NFE" and contract
        /// types a registered customer (not key "0") whose VAT is not empty, null or a fixed
        /// placeholder code.
        /// </summary>
        private RalnoRa.Entities.FunctionResponse CanIssue()
        {
            var response = new RalnoRa.Entities.FunctionResponse(true);

            if (_savedDetails == null || _savedDetails.Count <= 0)
            {
                response.AppendError($"Nenhuma referência foi selecionada, não é possível Emitir a Nota");
                return response;
            }

            var customerMustExist =
                _currentDocumentType?.KeyId is "NFE" or ContractNFeKeyId;

            if (customerMustExist && currentCustomer.KeyId == "0")
            {
                response.AppendError(
                    $"É necessário selecionar um cliente para o documento '{_currentDocumentType.KeyId}'");
                return response;
            }

            if (customerMustExist && currentCustomer is { Vat: "" or "999999990" or null })
            {
                response.AppendError("Complete o cadastro do cliente, cliente sem CPF/CNPJ definido.");
                return response;
            }

            return response;
        }

        /// <summary>
        /// Saves first, then checks CanIssue, and builds a fresh sales document on a cloned
        /// database context. Each saved line becomes a detail, payment is taken, references are
        /// attached, the document is validated and saved, then it is issued fiscally and printed.
        /// Because of the finally block, every exit after the context is cloned, including
        /// cancelled payment and failed validation, resets the sale screen.
        /// </summary>
        private void OnButtonIssueClicked(XDctrButtonWT button)
        {
            var result = SaveDocumentRelations();

            if (!result.Success)
            {
                if (result.ErrorList.Count > 0)
                    result.ShowErrorMessage(true);

                return;
            }

            var validationResult = CanIssue();
            if (!validationResult.Success)
            {
                validationResult.ShowErrorMessage(true);
                return;
            }

            // A clone of the current database context is shared by the managers, the sale screen
            // call, the fiscal manager and printing.
            RalnoRa.Data.DbUniversal dbContext = RalnoRa.Data.Db.CurrentDatabase.Clone();
            RalnoRa.Business.SalesDocumentManager salesDocumentManager =
                new RalnoRa.Business.SalesDocumentManager(dbContext, 0);
            RalnoRa.Business.SalesDocumentDetailManager salesDocumentDetailManager =
                new RalnoRa.Business.SalesDocumentDetailManager(salesDocumentManager, true, dbContext);
            bool documentWasInitiated = false;

            try
            {
                ItemsSelectionWT.GetInstance().ENVIA(dbContext, _boardNumber, currentUser.Id, false, false,
                    RalnoRa.Utils.IniFile.Terminal, _xconfig);
                // Set before building the document; the error path sets it back to false.
                MainWindow.FCONTA_FLAG = true;

                salesDocumentManager.UsePosMode = true;
                salesDocumentManager.Init(_currentDocumentType.Id, currentDocumentSerie.Id);

                // Because this is set to true, the price branch below always takes the retail
                // price.
                salesDocumentManager.CurrentDocument.HasTaxIncludedPrices = true;
                salesDocumentManager.CurrentDocument.Table = _boardNumber;
                salesDocumentManager.DefaultWarehouseId = RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId;
                salesDocumentManager.CurrentDocument.CreateDate = Function.GetSessionDateTime(_xconfig);
                salesDocumentManager.SetSalesmanId(currentUser.Id);
                salesDocumentManager.SetAccount(new RalnoRa.Entities.Account
                {
                    KeyId = currentCustomer.KeyId,
                    Name = currentCustomer.Name
                });

                salesDocumentManager.CurrentDocument.Entity = currentCustomer;

                // One detail per saved line; GlobalDictionaryItems is indexed directly, so a
                // missing item key throws and ends in the catch.
                foreach ((RalnoRa.Entities.DocumentBodyBE doc, RalnoRa.Entities.DocumentReferenceBE docRef) in
                         _savedDetails)
                {
                    salesDocumentDetailManager.Init(false, true);

                    RalnoRa.Entities.FunctionResponse itemResult = salesDocumentDetailManager.SetItem(
                        RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[doc.ItemKeyId],
                        RalnoRa.Business.ItemDetailAdditionFlags.None);

                    if (!itemResult.Success)
                    {
                        itemResult.ShowErrorMessage(true);
                        return;
                    }

                    salesDocumentDetailManager.SetQuantity(doc.Quantity, true, true);

                    if (salesDocumentManager.CurrentDocument.HasTaxIncludedPrices)
                    {
                        salesDocumentDetailManager.SetPrice(doc.RetailPrice);
                    }
                    else
                    {
                        salesDocumentDetailManager.SetPrice(doc.NetPrice);
                    }

                    salesDocumentDetailManager.CurrentDetail.SystemEntryDate = doc.CreationDate;
                    salesDocumentDetailManager.CurrentDetail.TaxPointDate = doc.CreationDate;

                    salesDocumentDetailManager.CurrentDetail.SortLevel = doc.SortLevel;
                    salesDocumentDetailManager.CurrentDetail.SortKey = doc.SortKey;

                    // Keeps the saved body's Guid so the reference dictionary built below, keyed
                    // by that Guid, matches each detail.
                    salesDocumentDetailManager.CurrentDetail.Guid = doc.Guid;
                    salesDocumentDetailManager.CurrentDetail.ParentGuid = doc.ParentGuid;

                    // Reference now points to the document being built instead of the clone's own
                    // identifiers.
                    docRef.DestinationDocumentGuid = salesDocumentManager.CurrentDocument.Guid;
                    docRef.DestinationDocIdentifier = salesDocumentManager.CurrentDocument.GetIdentifier();

                    salesDocumentDetailManager.Commit(false, true, true);
                }

                // Totals are calculated before the payment window so it receives the document
                // total.
                salesDocumentManager.Calculate();

                PaymentWT paymentCtrl = new PaymentWT(this, _boardNumber, salesDocumentManager.CurrentDocument.TotalAmount, false);

                // Cancelling payment leaves without saving; the finally block still resets the
                // sale screen.
                if (paymentCtrl.Run() != (int)Gtk.ResponseType.Accept)
                {
                    return;
                }

                salesDocumentManager.CurrentDocument.PaymentDetails = paymentCtrl.ListInvoiceDetails;
                // Every payment line is booked to the cashier account chosen in the payment
                // window.
                salesDocumentManager.CurrentDocument.PaymentDetails.ForEach(p =>
                    p.BusinessAccountId = paymentCtrl.CashierAccount.Id);

                ((RalnoRa.Entities.SalesDocument)salesDocumentManager.CurrentDocument).AddDocumentReferencesToDetails(
                    _savedDetails.ToDictionary(kv => kv.Item1.Guid, kv => kv.Item2));

                if (!salesDocumentManager.Validate(false, false, true, true, false, false, false, true, true))
                {
                    MessageDG.ShowError("Erro", RalnoRa.Utils.Localization.Language.Translate(20351));
                    return;
                }

                var brFiscalDocMgr = new RalnoRa.Business.Brazil.BRFiscalDocumentManager(dbContext);
                brFiscalDocMgr.ReportProgress += FiscalDocumentManager_ReportProgress;

                // Checks for a series conflict before saving; a throw here ends in the catch with
                // nothing to void.
                RalnoRa.Business.Brazil.NFe.Base.NFeBaseManagerHelper.ValidateBySeriesConflict(
                    brFiscalDocMgr.GetCurrentBRDocumentType(salesDocumentManager.CurrentDocument.TypeEntity),
                    (RalnoRa.Entities.SalesDocument)salesDocumentManager.CurrentDocument, dbContext);

                if (!salesDocumentManager.Save(false))
                {
                    return;
                }

                // Marked only after the save, so the error path voids a document only once it has
                // been persisted.
                documentWasInitiated = true;
                RalnoRa.Entities.FunctionResponse<RalnoRa.Entities.Brazil.BRFiscalDocumentInfo> issueResponse =
                    brFiscalDocMgr.IssueDocument((RalnoRa.Entities.SalesDocument)salesDocumentManager.CurrentDocument);

                // A failed fiscal issue voids the saved document; IsNew is cleared first so Void
                // treats it as stored.
                if (issueResponse.Success is false)
                {
                    issueResponse.ShowErrorMessage(true);
                    salesDocumentManager.CurrentDocument.IsNew = false;
                    salesDocumentManager.Void();
                    return;
                }

                // Prints from the stored header and bodies, confirms, and clears the dialog for
                // the next document.
                PrintInvoice(issueResponse.ResponseData, salesDocumentManager.CurrentDocument, dbContext);
                MessageDG.ShowSuccess(this, "Sucesso", "Documento emitido com sucesso.");
                ClearDataAndFieldsAfterIssue();
            }
            catch (Exception exc)
            {
                MainWindow.FCONTA_FLAG = false;
                this._labelStatusEmission.Text = string.Empty;
                MessageDG.ShowError("Erro", exc.Message);
                if (documentWasInitiated)
                {
                    salesDocumentManager.CurrentDocument.IsNew = false;
                    salesDocumentManager.Void();
                }
            }
            finally
            {
                // Runs on every path, including the early returns above.
                ResetAndPrepareForNewSale(dbContext);
            }
        }

        /// <summary>
        /// Deletes the board's temporary document rows and resets the sale screen and its global
        /// variables with the cloned context.
        /// </summary>
        private void ResetAndPrepareForNewSale(RalnoRa.Data.DbUniversal dbContext)
        {
            // reset the sale screen and prepare it for a new sale...
            RalnoRa.Business.DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", _boardNumber);
            ItemsSelectionWT.GetInstance().ResetAndPrepareForNewOperation(dbContext, false, _boardNumber,
                saleZoneAreaObject, _xconfig, currentUser);
            ItemsSelectionWT.GetInstance().ResetGlobalVariables(dbContext, false);
        }

        /// <summary>
        /// Re-reads the stored header and bodies. Print system type 1 uses the last visible report
        /// named "FCONTA," plus the type's KeyId, printing nothing when none exists. Other types
        /// print through the sale screen with cash totals: non-change payments summed, and the
        /// absolute sum of change lines, e.g. change lines summing to -20 pass 20.
        /// </summary>
        private void PrintInvoice(RalnoRa.Entities.Brazil.BRFiscalDocumentInfo fiscalDocumentInfo,
            RalnoRa.Entities.ItemTransactionDocument currentDocument, RalnoRa.Data.DbUniversal dbContext)
        {
            var header =
                new RalnoRa.Data.Providers.DocumentHeaderProvider(dbContext).Get(currentDocument.Guid,
                    "DocumentsHeaders");
            header.PaymentTypeEntity =
                RalnoRa.Utils.GlobalVars.GlobalListPaymentType.FirstOrDefault(p => p.Id == header.PaymentType);
            var bodies = new RalnoRa.Data.SalesDocumentProvider(dbContext).GetAllDocumentBodyOf(
                currentDocument.Guid,
                "DocumentsBodys");

            if (currentDocument.TypeEntity.PrintSystemType == 1)
            {
                var docTypeReport = new RalnoRa.Data.Providers.ReportProvider(dbContext)
                    .GetAll(RalnoRa.Utils.IniFile.Terminal).LastOrDefault(o =>
                        o.Name.Equals("FCONTA," + currentDocument.TypeEntity.KeyId) &&
                        o.Visible);

                if (docTypeReport != null)
                {
                    SyvoVansUtil.Print(docTypeReport, header, bodies, currentDocument.TypeEntity,
                        currentDocument.SeriesEntity, true, null, false, fiscalDocumentInfo);
                }
            }
            else
            {
                var totalCashPayment = currentDocument.PaymentDetails
                    .Where(x => !x.IsChange).Sum(x => x.Total);
                var total_change = currentDocument.PaymentDetails
                    .Where(x => x.IsChange).Sum(x => x.Total);
                ItemsSelectionWT.GetInstance().FCONTA_PRINT(header, bodies, totalCashPayment,
                    Math.Abs(total_change), "DocumentsBodys", "", "DocumentsHeaders",
                    currentDocument.SeriesEntity, currentDocument.TypeEntity,
                    saleZoneAreaObject, currentUser, currentDocument.Entity);
            }
        }

        /// <summary>
        /// Called by Save after the line loop so issue data holds the form's general values as well
        /// as the per-line CFOPs.
        /// </summary>
        private void StoreFieldsInDFeIssueData()
        {
            RalnoRa.Business.Brazil.DFeIssueData.GeneralCfop = _entryGeneralCfop?.GetInteger();
            StoreNCAndNDFieldsInDFeIssueData();
            StoreManualAccessKeyInDFeIssueData();
        }

        private void StoreNCAndNDFieldsInDFeIssueData()
        {
            if (_dFeIssueHubMode != DFeIssueHubUIMode.DebitNote &&
                _dFeIssueHubMode != DFeIssueHubUIMode.CreditNote)
                return;

            // Combo position p maps to element p - 1: position 0 or a missing combo gives a
            // negative index, and ElementAtOrDefault then returns the enum's default value.
            RalnoRa.Business.Brazil.DFeIssueData.DebitNoteType =
                _debitNoteTypes.ElementAtOrDefault((_comboBoxNDTypes?.Active ?? -1) - 1);

            RalnoRa.Business.Brazil.DFeIssueData.CreditNoteType =
                _creditNoteTypes.ElementAtOrDefault((_comboBoxNCTypes?.Active ?? -1) - 1);

            // Null when no tax period row is shown.
            RalnoRa.Business.Brazil.DFeIssueData.TaxAssessmentPeriod = _taxAssessmentPeriodDateEdit?.CurrentDate;

            // Only credit and debit modes build this entry; the stored override is null when the
            // code matches no classification.
            if (_entryClassificationCode is not null)
                RalnoRa.Business.Brazil.DFeIssueData.IbsCbsTaxClassificationOverride =
                    GetTaxClassificationByCode(_entryClassificationCode.GetInteger());
        }

        /// <summary>
        /// Splits on ';' and trims, e.g. "A; B" adds "A" and "B"; an empty entry yields one empty
        /// string, which is passed on like any other part.
        /// </summary>
        private void StoreManualAccessKeyInDFeIssueData()
        {
            var accessKeys = _entryManualAccessKeys.Text.Split(';').Select(x => x.Trim()).ToList();

            if (RalnoRa.Business.Brazil.DFeIssueData.ManualAccessKeys == null)
                RalnoRa.Business.Brazil.DFeIssueData.ManualAccessKeys = new HashSet<string>();

            accessKeys.ForEach(RalnoRa.Business.Brazil.DFeIssueData.AddManualAccessKeys);
        }

        /// <summary>
        /// Zero means no CFOP; the first CFOP stored for a body Guid is kept.
        /// </summary>
        private void StoreCfopInDFeIssueData(RalnoRa.Entities.DocumentBodyBE newDocumentBody, int cfop)
        {
            if (cfop == 0) return;

            if (RalnoRa.Business.Brazil.DFeIssueData.DocumentBodyCfopOverrides == null)
                RalnoRa.Business.Brazil.DFeIssueData.DocumentBodyCfopOverrides = new Dictionary<Guid, int>();

            if (RalnoRa.Business.Brazil.DFeIssueData.DocumentBodyCfopOverrides.ContainsKey(newDocumentBody.Guid))
                return;

            RalnoRa.Business.Brazil.DFeIssueData.DocumentBodyCfopOverrides.Add(newDocumentBody.Guid, cfop);
        }

        /// <summary>
        /// When the current customer's VAT is not the fixed placeholder code, the user chooses
        /// between editing that customer and creating a new one. The edit callback replaces
        /// currentCustomer even with null, but refreshes the fields only for a non-null result.
        /// </summary>
        protected void OnButtonAddCustomerClicked(XDctrButtonWT button)
        {
            CustomerTempUI customerTemp;

            if (currentCustomer != null && currentCustomer.Vat != "999999990")
            {
                if (MessageDG.ShowQuestionYesNo(this, RalnoRa.Utils.Localization.Language.Translate(39924),
                        RalnoRa.Utils.Localization.Language.Translate(39925)) ==
                    MessageDG.MessageResponse.Yes)
                {
                    customerTemp = new CustomerTempUI(this, false, currentCustomer);
                }
                else
                {
                    customerTemp = new CustomerTempUI(this, false);
                }
            }
            else
            {
                customerTemp = new CustomerTempUI(this, false);
            }

            customerTemp.ShowAll();

            customerTemp.editionDoneEvent += customer =>
            {
                currentCustomer = customer;

                if (currentCustomer != null)
                {
                    LoadCustomer(currentCustomer);
                }
            };
        }

        /// <summary>
        /// On Enter, an inactive match shows a warning and keeps the previous customer, reloading
        /// its fields over the typed key; an unknown key sets the customer to null and blanks the
        /// fields.
        /// </summary>
        protected void OnEntryCustomerNumberKeyRelease(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
            {
                RalnoRa.Entities.Entity ent = RalnoRa.Utils.GlobalVars.GlobalListEntity.SingleOrDefault(c =>
                    c.KeyId == txtCustomerNumber.Text.Trim());

                if (ent != null && ent.Inactive)
                {
                    MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(63),
                        RalnoRa.Utils.Localization.Language.Translate(20524));
                }
                else
                    currentCustomer = ent;

                LoadCustomer(currentCustomer);
            }
        }

        /// <summary>
        /// Only reacts when the typed key differs from the current customer's; an inactive match is
        /// ignored silently and an unknown key clears the customer.
        /// </summary>
        protected void OnEntryCustomerNumberFocusOut(object o, FocusOutEventArgs args)
        {
            if (currentCustomer != null && currentCustomer.KeyId != txtCustomerNumber.Text)
            {
                var ent =
                    RalnoRa.Utils.GlobalVars.GlobalListEntity.SingleOrDefault(c =>
                        c.KeyId == txtCustomerNumber.Text.Trim());

                if (ent != null && ent.Inactive)
                    return;

                currentCustomer = ent;
                LoadCustomer(currentCustomer);
            }
        }

        /// <summary>
        /// The null checks cover changes fired while MyBuild is still creating widgets, before the
        /// filter entry exists.
        /// </summary>
        private void OnTxtCustomerNumber_Changed(object sender, EventArgs e)
        {
            if (_entryCustomerKeyIdFilter == null || txtCustomerNumber == null)
                return;

            _entryCustomerKeyIdFilter.Text = txtCustomerNumber.Text;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so Return always looks up the employee while keypad
        /// Enter does so only when GetInteger is not -1. A missing employee leaves currentUser null
        /// and the name unchanged.
        /// </summary>
        protected void OnEntryEmployeeNumberKeyRelease(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return ||
                args.Event.Key == Gdk.Key.KP_Enter && txtEmployeeNumber.GetInteger() != -1)
            {
                currentUser = RalnoRa.Utils.GlobalVars.GlobalListEmployee
                    .SingleOrDefault(e => e.Id == txtEmployeeNumber.GetInteger());

                if (currentUser != null)
                {
                    LoadUser(currentUser, false);
                }
            }
        }

        /// <summary>
        /// A manual edit of the number clears the loaded user; an edit caused by LoadUser with
        /// _loaded set only resets the flag.
        /// </summary>
        protected void OnEntryEmployeeNumberChange(object sender, EventArgs e)
        {
            if (currentUser != null)
            {
                if (!_loaded)
                {
                    ClearUser();
                }
                else
                {
                    _loaded = false;
                }
            }
        }

        protected void OnComboBoxDocumentSerieChange(object sender, EventArgs e)
        {
            currentDocumentSerie = _listDocSeries[cmbSerie.Active];
        }

        /// <summary>
        /// Re-derives the mode with Standard as fallback, removes the credit or debit rows,
        /// rebuilds them for the new mode, recreates the per-line CFOP combo with the new list, and
        /// re-selects the series. The old combo is replaced, so the handler is attached to the new
        /// one.
        /// </summary>
        protected void OnComboBoxDocumentTypeChange(object sender, EventArgs e)
        {
            _currentDocumentType = (_listDocTypes[_cmbDocumentType.Active]);
            SetDFeIssueHubModeByInvoiceType(DFeIssueHubUIMode.Standard);

            _dataVBox.Remove(_hbNCOrNDTypes);
            _dataVBox.Remove(_hbIbsCbsClassificationCode);
            _dataVBox.Remove(_hbTaxAssessmentPeriod);

            _comboBoxNCTypes = null;
            _comboBoxNDTypes = null;
            SetUpWindowForCreditAndDebitNoteMode();
            SetUpWindowForStandardMode();

            SetUpGeneralCfopsList();
            CreateCFOPFromItemComboBox();
            _comboBoxCFOPFromItem.Changed += OnComboBoxCFOPFromItem_Changed;

            // Setting the series position fires OnComboBoxDocumentSerieChange, which updates
            // currentDocumentSerie.
            LoadSelectedSerie();
            cmbSerie.Active = tempSelectedSerie;

            ShowAll();
        }

        /// <summary>
        /// Clears the classification code and, only for the unprocessed-invoices debit type, fills
        /// a fixed code; each text change fires OnEntryClassificationCode_Changed.
        /// </summary>
        private void OnComboBoxNDTypesChange(object sender, EventArgs e)
        {
            var debitNoteType = _debitNoteTypes.ElementAtOrDefault((_comboBoxNDTypes?.Active ?? -1) - 1);
            _entryClassificationCode.Text = string.Empty;

            if (debitNoteType != DebitNoteType.UnprocessedInvoicesDebit)
                return;

            var ibsCbsCode = "811002";
            _entryClassificationCode.Text = ibsCbsCode;
        }

        /// <summary>
        /// Searches unconverted headers with the filter criteria and lets the user pick several. A
        /// duplicate, or a document whose lines are all referenced already, shows a message and
        /// stops, leaving the remaining selections unprocessed while earlier ones stay added.
        /// </summary>
        protected void OnButtonSearchRelatedDocClicked(XDctrButtonWT button)
        {
            var criteria = new RalnoRa.Entities.DocumentSelectionCriteria();
            var prov = new RalnoRa.Data.SalesDocumentProvider();
            SetDocumentCriteria(criteria);

            tmpDocList = prov.GetUnconvertedHeaders(criteria);

            if (tmpDocList == null)
                tmpDocList = new List<RalnoRa.Entities.DocumentHeaderBE>();

            tmpRelatedDoc = null;

            var sQ = new QuickListSearchUI<RalnoRa.Entities.DocumentHeaderBE>(
                this, tmpDocList,
                QuickSearchTypes.DocumentsHeaders, 800, 600,
                null, true);

            List<RalnoRa.Entities.DocumentHeaderBE> listSelected = sQ.GetSelectedListItems();

            if (listSelected == null || listSelected.Count <= 0)
                return;

            foreach (RalnoRa.Entities.DocumentHeaderBE header in listSelected)
            {
                tmpRelatedDoc = header;

                if (_gridRelatedDocs.DocumentList.Any(d =>
                    d.SerieId == tmpRelatedDoc.SerieId && d.Number == tmpRelatedDoc.Number &&
                    d.DocumentTypeId == tmpRelatedDoc.DocumentTypeId))
                {
                    MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName,
                        "Este documento já se encontra na lista");
                    return;
                }

                RalnoRa.Entities.XConfigDocumentsTypesBE typeTemp = null;

                // Copies the reference type's description, key and invoice type onto the header
                // for the grid columns.
                if ((typeTemp = _listReferenceDocTypes.SingleOrDefault(d => d.Id == tmpRelatedDoc.DocumentTypeId)) !=
                    null)
                {
                    tmpRelatedDoc.DocumentTypeDescriptionHolder = typeTemp.Description;
                    tmpRelatedDoc.DocumentKeyId = typeTemp.KeyId;
                    tmpRelatedDoc.InvoiceType = typeTemp.InvoiceType;
                }

                if (AddLinesRelations(tmpRelatedDoc) == false)
                {
                    MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName,
                        "As linhas deste documento já foram referenciadas na totalidade");
                    return;
                }

                _gridRelatedDocs.AddDocument(tmpRelatedDoc);
            }
        }

        /// <summary>
        /// Builds search criteria from the filter widgets. A number filter is an exact number
        /// (initial equals final). The destination type decides which origin invoice types are
        /// searched, e.g. an "NFE" destination searches FT, FR, ND, FS and VD.
        /// </summary>
        private void SetDocumentCriteria(RalnoRa.Entities.DocumentSelectionCriteria criteria)
        {
            if (cmbSerieIni.Active >= 0 && _cmbDocIni.Active >= 0)
            {
                criteria.SeriesId = (_listDocSeriesFull[cmbSerieIni.Active].Id);
                criteria.TypeId = (_listReferenceDocTypes[_cmbDocIni.Active].Id);
            }
            else if (cmbSerieIni.Active >= 0)
            {
                criteria.SeriesId = (_listDocSeries[cmbSerieIni.Active].Id);
            }
            else if (_cmbDocIni.Active >= 0)
            {
                criteria.TypeId = (_listReferenceDocTypes[_cmbDocIni.Active].Id);
            }

            if (txtNumberIni.GetInteger() > 0)
            {
                criteria.InitialNumber = (txtNumberIni.GetInteger());
                criteria.FinalNumber = (txtNumberIni.GetInteger());
            }

            criteria.InitialDate = (_calendarInitialDate.Value);
            criteria.FinalDate = (_calendarFinalDate.Value);

            // check if document belongs to the same entity
            if (_cmbDocIni.Active >= 0 && !_listReferenceDocTypes[_cmbDocIni.Active].GlobalDocument)
            {
                // For non-global reference types only documents of the filter customer are
                // returned; an unmatched key leaves both entity bounds null.
                RalnoRa.Entities.Entity ent = RalnoRa.Utils.GlobalVars.GlobalListEntity.FirstOrDefault(x =>
                    x.KeyId == _entryCustomerKeyIdFilter.Text);

                criteria.InitialEntity = ent?.KeyId;
                criteria.FinalEntity = ent?.KeyId;
            }

            if (_currentDocumentType.KeyId.Equals("NFE"))
            {
                criteria.InvoiceTypes = new List<string>(5)
                    { "FT", "FR", "ND", "FS", "VD" };
            }
            else if (_currentDocumentType.InvoiceType.Equals("FC"))
            {
                criteria.InvoiceTypes = new List<string>(1) { "GC" };
            }
            else if (_currentDocumentType.IsShipmentDocument() ||
                     _currentDocumentType.InvoiceType.Equals("FT") || _currentDocumentType.InvoiceType.Equals("FR") ||
                     _currentDocumentType.InvoiceType.Equals("FS") || _currentDocumentType.InvoiceType.Equals("VD"))
            {
                criteria.InvoiceTypes = new List<string>(10)
                    { "GT", "GR", "GC", "GD", "GA", "NE", "ORC", "DI", "FPF", "FC" };
            }
        }

        /// <summary>
        /// Restores documents from a previous save; a document is listed only when it still has
        /// lines to show, and errors are logged only.
        /// </summary>
        private void ReloadReferences()
        {
            try
            {
                if (RalnoRa.Utils.GlobalVars.GlobalListDocRelations != null &&
                    RalnoRa.Utils.GlobalVars.GlobalListDocRelations.Count > 0)
                {
                    foreach (RalnoRa.Entities.DocumentHeaderBE headTemp in RalnoRa.Utils.GlobalVars
                                 .GlobalListDocRelations)
                    {
                        if (AddLinesRelations(headTemp))
                            _gridRelatedDocs.AddDocument(headTemp);
                    }
                }
            }
            catch (Exception exc)
            {
                RalnoRa.Utils.Log.Write(exc);
            }
        }

        /// <summary>
        /// Non-numeric text clears the description and leaves the lines alone. A number is stamped
        /// on every line in both grids, e.g. typing 12 sets Cfop 12 on all lines and overwrites any
        /// per-line choice.
        /// </summary>
        protected void OnEntryGeneralCfop_Changed(object sender, EventArgs e)
        {
            if (!int.TryParse(_entryGeneralCfop.Text, out var cfop))
            {
                _entryGeneralCfopDescription.Text = string.Empty;
                return;
            }

            List<CustomRelatedLine> unReleatedLines =
                _gridUnRelatedLines.DocumentList.ToList();
            List<CustomRelatedLine> releatedLines =
                _gridRelatedLines.DocumentList.ToList();

            unReleatedLines.ForEach(x => x.Cfop = cfop);
            releatedLines.ForEach(x => x.Cfop = cfop);

            // Both grids get their modified copies back through ModifyList so they redraw.
            _gridRelatedLines.ModifyList(releatedLines);
            _gridUnRelatedLines.ModifyList(unReleatedLines);

            var cfopDescription = RalnoRa.Business.Brazil.FiscalTables.CfopManager.Get(cfop)?.Description;
            SetEntryGeneralCfopDescription(cfopDescription);
        }

        /// <summary>
        /// The tax period row is removed and its picker dropped before parsing, so any invalid or
        /// unmatched code leaves no period row.
        /// </summary>
        protected void OnEntryClassificationCode_Changed(object sender, EventArgs e)
        {
            _dataVBox.Remove(_hbTaxAssessmentPeriod);
            _taxAssessmentPeriodDateEdit = null;

            if (!int.TryParse(_entryClassificationCode.Text, out var classificationCode))
            {
                _entryClassificationCodeDescription.Text = string.Empty;
                return;
            }

            var taxClassification = GetTaxClassificationByCode(classificationCode);

            SetEntryClassificationCodeDescription(taxClassification?.FullDescription);

            if (taxClassification == null)
                return;

            // The period row is added only when the classification's CST indicator reports a
            // competence adjustment.
            var cstIndicatorResult = RalnoRa.Entities.Brazil.IbsCbsCstIndicator.GetIndicators(taxClassification.CstCode);
            var hasCompetenceAdjustment = cstIndicatorResult is { HasCompetenceAdjustment: true };

            if (hasCompetenceAdjustment == false)
                return;

            var typeLabel = new Label("Período de Apuração");
            SkinUtilsUI.Font.SetLabelFont(typeLabel);

            typeLabel.WidthRequest = ViewUtils.scale((int)(100));
            typeLabel.HeightRequest = ViewUtils.scaleHeight((int)(25));
            typeLabel.Xalign = 0;

            // The picker shows year and month and starts at today; HasInvalidFields asks for
            // confirmation when it is left on the current month.
            _taxAssessmentPeriodDateEdit = new HollyLibrary.HDateEdit
            {
                CustomFormat = "yyyy-MM",
                DateTimeFormatType = HollyLibrary.DateTimeFormatTypeEnum.CustomFormat,
                CurrentDate = DateTime.Now.Date,
                HeightRequest = ViewUtils.scaleHeight((int)(30)),
            };

            _hbTaxAssessmentPeriod = new HBox(false, 6);
            _hbTaxAssessmentPeriod.PackStart(typeLabel, false, false, 0);
            _hbTaxAssessmentPeriod.PackStart(_taxAssessmentPeriodDateEdit, true, true, 0);

            _dataVBox.PackStart(_hbTaxAssessmentPeriod, false, false, 0);

            ShowAll();
        }

        /// <summary>
        /// Reads the number before " - " in the chosen text, replaces the selected line with a
        /// clone carrying that CFOP, and puts the CFOP button back in place of the combo at full
        /// padding. The prompt entry does not parse and changes nothing.
        /// </summary>
        protected void OnComboBoxCFOPFromItem_Changed(object sender, EventArgs e)
        {
            DataGridList<CustomRelatedLine> rootDataGridList = GetSelectedReferencedDataGridList();
            if (rootDataGridList != null &&
                int.TryParse(_comboBoxCFOPFromItem.ActiveText.Split(new[] { " - " }, StringSplitOptions.None)[0].Trim(),
                    out var cfop))
            {
                var document = rootDataGridList.GetSelectedDocument().Clone();
                document.Cfop = cfop;
                rootDataGridList.ModifySelectedDocument(document);
                RefreshHBoxMoveButtons((uint)_hBoxFillMoveButtonsSize, btnCFOPFromItem, GetArrowBySelectedGrid());
            }
        }

        /// <summary>
        /// Loads the header's lines (regular table, then the manual table), normalises their prices
        /// and discounts, and subtracts quantities already referenced. Lines with quantity left go
        /// to the unrelated grid, in-memory referenced quantities to the related grid. Returns true
        /// only when at least one line was added; errors are logged and give false.
        /// </summary>
        private bool AddLinesRelations(RalnoRa.Entities.DocumentHeaderBE header)
        {
            try
            {
                var refClient = new RalnoRa.Data.DocumentReferenceProvider();
                List<RalnoRa.Entities.DocumentReferenceBE> locallyReferenced =
                    refClient.GetAllForDocument(header.Guid);

                var provider = new RalnoRa.Data.SalesDocumentProvider();
                List<RalnoRa.Entities.DocumentBodyBE> newList =
                    new List<RalnoRa.Entities.DocumentBodyBE>();
                List<RalnoRa.Entities.DocumentBodyBE> alreadyReferenced =
                    new List<RalnoRa.Entities.DocumentBodyBE>();

                List<RalnoRa.Entities.DocumentBodyBE> details = provider.GetAllDocumentBodyOf(
                    header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys");

                if (details == null)
                {
                    details = provider.GetAllDocumentBodyOf(
                        header.DocumentTypeId, header.SerieId, header.Number, "DocBodysManual");
                }

                if (details == null)
                {
                    MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName,
                        "Não foram encontradas linhas para este documento");
                    return false;
                }

                foreach (RalnoRa.Entities.DocumentBodyBE detail in details)
                {
                    // Unit prices are rebuilt from totals with 6 decimals, e.g. a total of 10 over
                    // 3 units gives 3.333333; discounts are zeroed so recalculation uses these net
                    // values.
                    detail.RetailPrice = Math.Round((detail.TotalAmount / detail.Quantity), 6,
                        MidpointRounding.AwayFromZero);
                    detail.NetPrice =
                        Math.Round((detail.TotalNetAmount / detail.Quantity), 6, MidpointRounding.AwayFromZero);
                    detail.DiscountValue = 0M;
                    detail.Discount = "0";
                    detail.HeaderDiscountAmount = 0M;

                    detail.DiscountPercent1 = 0M;
                    detail.DiscountPercent2 = 0M;
                    detail.DiscountPercent3 = 0M;
                    detail.TotalDiscounts = 0M;

                    // Quantities already referenced in stored references are removed first, e.g.
                    // 10 with 3 stored leaves 7.
                    if (locallyReferenced != null)
                    {
                        decimal qtdReferenciada =
                            locallyReferenced.Sum(x => x.OriginBodyGuid == detail.Guid ? x.Quantity : 0);

                        // fix quantity
                        detail.Quantity -= qtdReferenciada;
                    }

                    // Quantities referenced by the last save on this board are shown in the
                    // related grid as a separate recalculated clone, and also subtracted, e.g. 7
                    // with 2 gives a related line of 2 and an unrelated line of 5.
                    if (RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences != null)
                    {
                        decimal qtdReferenciada =
                            RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences.Values.Sum(x =>
                                x.OriginBodyGuid == detail.Guid ? x.Quantity : 0);

                        if (qtdReferenciada > 0)
                        {
                            var alreadyReferencedDetail = detail.Clone();
                            alreadyReferencedDetail.Quantity = qtdReferenciada;
                            RalnoRa.Business.DocumentBodyBO.GetInstance()
                                .CalculateBody(alreadyReferencedDetail, true);
                            alreadyReferenced.Add(alreadyReferencedDetail);
                        }

                        // fix quantity
                        detail.Quantity -= qtdReferenciada;
                    }

                    // Lines used up completely are not listed; remaining ones are recalculated
                    // and, for items with attributes, get their stored attributes.
                    if (detail.Quantity > 0)
                    {
                        RalnoRa.Business.DocumentBodyBO.GetInstance().CalculateBody(detail, true);

                        if (RalnoRa.Utils.GlobalVars.GlobalDictionaryItems != null &&
                            RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.ContainsKey(detail.ItemKeyId) &&
                            RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[detail.ItemKeyId].AttributeInfo.HasAttributes)
                        {
                            var attributes = provider
                                .GetDetailAttributes(detail.Guid);

                            detail.AttributesInfo = new RalnoRa.Entities.ItemDocAttributeInfo();
                            detail.AttributesInfo.Attributes = attributes;
                        }

                        newList.Add(detail);
                    }
                }

                bool success = false;

                // New rows take the general CFOP when the entry holds a number, otherwise 0;
                // success becomes true when either grid receives at least one row.
                void AddLinesToGrid(DataGridList<CustomRelatedLine> targetGrid,
                    List<RalnoRa.Entities.DocumentBodyBE> linesToAdd)
                {
                    var tmpNewDocDetailLines = linesToAdd.Select(n => new CustomRelatedLine
                    {
                        DocumentBodyBE = n,
                        Cfop = int.TryParse(_entryGeneralCfop?.Text, out var cfop) ? cfop : 0
                    }).ToList();

                    if (tmpNewDocDetailLines.Count > 0)
                    {
                        targetGrid.DocumentList.AddRange(tmpNewDocDetailLines);
                        targetGrid.ReConnectData();
                        success = true;
                    }
                }

                AddLinesToGrid(_gridUnRelatedLines, newList);
                AddLinesToGrid(_gridRelatedLines, alreadyReferenced);

                return success;
            }
            catch (Exception exc)
            {
                RalnoRa.Utils.Log.Write(exc);
                return false;
            }
        }

        /// <summary>
        /// Asks for a quantity on the numeric keypad and moves that much from the selected line
        /// when OK is pressed.
        /// </summary>
        private void OnBtnMoveQnt_Clicked(XDctrButtonWT sender)
        {
            var keyboard =
                new MacEmployeeKeyboardWT(this, RalnoRa.Utils.Localization.Language.Translate(10302), 0);
            keyboard.OnOKClickedEvent += Value => { MoveItemsBetweenReferencedDataGridLists((decimal)Value); };
        }

        private void OnBtnMoveOne_Clicked(XDctrButtonWT sender)
        {
            MoveItemsBetweenReferencedDataGridLists(1);
        }

        /// <summary>
        /// Moves the whole selected line whatever its quantity; a selection in the unrelated grid
        /// takes precedence.
        /// </summary>
        private void OnBtnMoveLine_Clicked(XDctrButtonWT sender)
        {
            if (IsSelectedReferencedDataGridList(_gridUnRelatedLines))
            {
                MoveOneLineOfItems(_gridUnRelatedLines, _gridRelatedLines);
                return;
            }

            if (IsSelectedReferencedDataGridList(_gridRelatedLines))
            {
                MoveOneLineOfItems(_gridRelatedLines, _gridUnRelatedLines);
                return;
            }
        }

        /// <summary>
        /// Moves every line of the grid that has a selection into the other grid, with the
        /// unrelated grid checked first.
        /// </summary>
        private void OnBtnMoveAll_Clicked(XDctrButtonWT sender)
        {
            if (IsSelectedReferencedDataGridList(_gridUnRelatedLines))
            {
                MoveAllItems(_gridUnRelatedLines, _gridRelatedLines);
                return;
            }

            if (IsSelectedReferencedDataGridList(_gridRelatedLines))
            {
                MoveAllItems(_gridRelatedLines, _gridUnRelatedLines);
                return;
            }
        }

        /// <summary>
        /// Swaps the CFOP combo into the move row at half padding, reset to its prompt; without a
        /// selected line it only shows a message.
        /// </summary>
        private void OnBtnCFOPFromItem_Clicked(XDctrButtonWT sender)
        {
            if (GetSelectedReferencedDataGridList() != null)
            {
                _comboBoxCFOPFromItem.Active = 0;
                RefreshHBoxMoveButtons((uint)_hBoxFillMoveButtonsSize / 2, _comboBoxCFOPFromItem,
                    GetArrowBySelectedGrid());
            }
            else
            {
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName,
                    "Selecione um registro para alterar o CFOP");
            }
        }

        /// <summary>
        /// Focusing either grid enables the move and CFOP buttons and shows the arrow of the
        /// direction, keeping whichever CFOP widget is already shown.
        /// </summary>
        private void OnUnRelatedLines_FocusIn(object o, FocusInEventArgs args)
        {
            RefreshHBoxMoveButtons((uint)GetHBoxFillMoveButtonsSize(), GetCurrentCFOPWidget(), arrowDown);
            SetSensitiveReferencedItemsButtons(true);
        }

        private void OnRelatedLines_FocusIn(object o, FocusInEventArgs args)
        {
            RefreshHBoxMoveButtons((uint)GetHBoxFillMoveButtonsSize(), GetCurrentCFOPWidget(), arrowUp);
            SetSensitiveReferencedItemsButtons(true);
        }

        /// <summary>
        /// Removes the selected document, its lines from both grids, it from the global relation
        /// list, and every global reference whose origin is that document.
        /// </summary>
        protected void OnButtonDeleteRelatedDocClicked(XDctrButtonWT button)
        {
            if (_gridRelatedDocs.SelectedRow >= 0)
            {
                var header = _gridRelatedDocs.GetSelectedDocument();
                _gridRelatedDocs.RemoveDocument();

                if (header != null)
                {
                    if (RalnoRa.Utils.GlobalVars.GlobalListDocRelations != null &&
                        RalnoRa.Utils.GlobalVars.GlobalListDocRelations.Contains(header))
                    {
                        RalnoRa.Utils.GlobalVars.GlobalListDocRelations.Remove(header);
                    }

                    _gridUnRelatedLines.DocumentList
                        .RemoveAll(x => x.DocumentBodyBE.DocumentGuid.Equals(header.Guid));
                    _gridUnRelatedLines.ReConnectData();

                    _gridRelatedLines.DocumentList
                        .RemoveAll(x => x.DocumentBodyBE.DocumentGuid.Equals(header.Guid));
                    _gridRelatedLines.ReConnectData();

                    if (RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences != null)
                    {
                        RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences = RalnoRa.Utils.GlobalVars
                            .GlobalDictionaryDocumentReferences.Where(x => !x.Value.OriginDocumentGuid.Equals(header.Guid))
                            .ToDictionary(x => x.Key, x => x.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one document by reference type, series and number, looked up in the regular then
        /// the manual headers table. A missing customer is taken from the document. A different VAT
        /// is accepted only for global shipment types. The number entry is cleared afterwards.
        /// </summary>
        protected void OnButtonSaveRelatedDocClicked(XDctrButtonWT button)
        {
            if (cmbSerieIni.Active < 0 || _cmbDocIni.Active < 0)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName,
                    RalnoRa.Utils.Localization.Language.Translate(14198));
                return;
            }

            if (docHeaderControler == null)
                docHeaderControler = new RalnoRa.Business.DocumentHeaderBO();

            // Positions beyond the lists end the handler silently.
            if (_listReferenceDocTypes.Count <= _cmbDocIni.Active)
                return;

            if (_listDocSeries.Count <= cmbSerieIni.Active)
                return;

            int type_id = _listReferenceDocTypes[_cmbDocIni.Active].Id;
            int serie_id = _listDocSeries[cmbSerieIni.Active].Id;

            var header = new RalnoRa.Data.Providers.DocumentHeaderProvider();

            tmpRelatedDoc = null;
            tmpRelatedDoc = header.Get(txtNumberIni.GetInteger(), serie_id, type_id, "DocumentsHeaders");
            if (tmpRelatedDoc == null)
            {
                tmpRelatedDoc = header.Get(txtNumberIni.GetInteger(), serie_id, type_id, "DocHeadersManual");
            }

            if (tmpRelatedDoc == null)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName,
                    "Este documento não existe.\nPor favor selecione um novo documento.");
                return;
            }

            if (_gridRelatedDocs.DocumentList.Any(d =>
                d.SerieId == tmpRelatedDoc.SerieId && d.Number == tmpRelatedDoc.Number &&
                d.DocumentTypeId == tmpRelatedDoc.DocumentTypeId))
            {
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName,
                    "Este documento já se encontra na lista.");
                return;
            }

            if (currentCustomer == null)
            {
                currentCustomer = new RalnoRa.Entities.Entity
                {
                    KeyId = tmpRelatedDoc.EntityKeyId,
                    Vat = tmpRelatedDoc.EntityVat,
                    Name = tmpRelatedDoc.EntityDescription,
                    Address = tmpRelatedDoc.EntityAddress,
                    City = tmpRelatedDoc.EntityCity,
                    State = tmpRelatedDoc.EntityState,
                    PostalCode = tmpRelatedDoc.EntityPostalCode,
                    Country = tmpRelatedDoc.EntityCountry
                };
                LoadCustomer(currentCustomer);
            }

            // VATs are compared ignoring case.
            if (!tmpRelatedDoc.EntityVat.Equals(currentCustomer.Vat, StringComparison.InvariantCultureIgnoreCase))
            {
                var currentDoc = _listReferenceDocTypes.FirstOrDefault(x => x.Id == tmpRelatedDoc.DocumentTypeId);

                if (currentDoc == null || !currentDoc.GlobalDocument || !currentDoc.IsShipmentDocument())
                {
                    MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName,
                        "O documento seleccionado não pertence á mesma entidade.");
                    return;
                }
            }

            RalnoRa.Entities.XConfigDocumentsTypesBE typeTemp = null;

            if ((typeTemp = _listReferenceDocTypes.SingleOrDefault(d => d.Id == tmpRelatedDoc.DocumentTypeId)) != null)
            {
                tmpRelatedDoc.DocumentTypeDescriptionHolder = typeTemp.Description;
                tmpRelatedDoc.DocumentKeyId = typeTemp.KeyId;
                tmpRelatedDoc.InvoiceType = typeTemp.InvoiceType;
            }

            // Shows a message instead of adding when AddLinesRelations finds no lines left.
            if (AddLinesRelations(tmpRelatedDoc) == true)
                _gridRelatedDocs.AddDocument(tmpRelatedDoc);
            else
            {
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName,
                    "As linhas deste documento já foram referenciadas na totalidade");
            }

            txtNumberIni.Text = "";
        }

        /// <summary>
        /// Picks a stored load place and copies its description, city, postal code and country;
        /// cancelling changes nothing.
        /// </summary>
        protected void OnButtonLoadClick(XDctrButtonWT button)
        {
            List<RalnoRa.Entities.LoadUnloadPlaceBE> list_loadUnloadPlace =
                new RalnoRa.Data.LoadUnloadAddressProvider().GetAll();

            var search = new QuickListSearchUI<RalnoRa.Entities.LoadUnloadPlaceBE>(
                this, list_loadUnloadPlace, QuickSearchTypes.LoadUnloadPlaces, 800, 600);

            if (search.Run() == (int)Gtk.ResponseType.Accept)
            {
                var load = search.GetSelectedItem();

                if (load != null)
                {
                    txtLoadPlace.Text = load.Description;
                    txtLoadPlaceCity.Text = load.City;
                    txtLoadPlacePostalcode.Text = load.PostalCode;
                    cbxLoadcountry.Active = RalnoRa.Utils.Localization.GetCountryIndex(load.Country);
                }
            }
        }

        /// <summary>
        /// Same as the load place search but fills the unload fields.
        /// </summary>
        protected void OnButtonUnLoadClick(XDctrButtonWT button)
        {
            List<RalnoRa.Entities.LoadUnloadPlaceBE> list_loadUnloadPlace =
                new RalnoRa.Data.LoadUnloadAddressProvider().GetAll();

            var search = new QuickListSearchUI<RalnoRa.Entities.LoadUnloadPlaceBE>(
                this, list_loadUnloadPlace, QuickSearchTypes.LoadUnloadPlaces, 800, 600);

            if (search.Run() == (int)Gtk.ResponseType.Accept)
            {
                var load = search.GetSelectedItem();

                if (load != null)
                {
                    txtUnloadPlace.Text = load.Description;
                    txtUnLoadPlaceCity.Text = load.City;
                    txtUnLoadPlacePostalcode.Text = load.PostalCode;
                    cbxUnLoadcountry.Active = RalnoRa.Utils.Localization.GetCountryIndex(load.Country);
                }
            }
        }

        /// <summary>
        /// Searches the mode-filtered CFOP list; the code is written with at least four digits,
        /// e.g. 102 becomes "0102", which fires the change handler on the lines before the
        /// description is set.
        /// </summary>
        private void ButtonSearchCfop_Clicked(XDctrButtonWT button)
        {
            var search = new QuickListSearchUI<RalnoRa.Entities.Brazil.CFOP>(
                this,
                _generalCfops,
                QuickSearchTypes.Cfop,
                800,
                600);

            var selectedCfop = search.GetSelectedItem();

            if (selectedCfop is null)
                return;

            _entryGeneralCfop.Text = $"{selectedCfop.Code:D4}";
            SetEntryGeneralCfopDescription(selectedCfop.Description);
        }

        /// <summary>
        /// Searches all tax classifications from every group of the classification table, showing
        /// code and name columns; the code is written with at least four digits.
        /// </summary>
        private void ButtonSearchClassificationCode_Clicked(XDctrButtonWT button)
        {
            var allClassifications =
                RalnoRa.Business.Brazil.FiscalTables.IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary
                    .Values
                    .SelectMany(v => v).ToList();

            var columns = new List<XDctrGridViewColumn.Settings>
            {
                new ("ClassificationCode") { Caption = "Código" },
                new ("ClassificationName") { Caption = "Descrição"}
            };

            var search = new QuickListSearchUI<RalnoRa.Entities.Brazil.IbsCbsTaxClassification>(
                this,
                allClassifications,
                QuickSearchTypes.Selection,
                800,
                600,
                columns);

            var taxClassification = search.GetSelectedItem();

            if (taxClassification is null)
                return;

            _entryClassificationCode.Text = $"{taxClassification.ClassificationCode:D4}";
            SetEntryClassificationCodeDescription(taxClassification.FullDescription);
        }

        /// <summary>
        /// Cancelling the search clears both filter fields, since a null selection gives empty
        /// strings.
        /// </summary>
        private void OnBtnCustomerSearchFilter_Clicked(XDctrButtonWT button)
        {
            var selectedCustomer = SelectCustomerFromQuickSearch();
            _entryCustomerKeyIdFilter.Text = selectedCustomer?.KeyId ?? string.Empty;
            _entryCustomerNameFilter.Text = selectedCustomer?.Name ?? string.Empty;

            _entryCustomerNameFilter.Position = 0;
        }

        /// <summary>
        /// An empty key clears the name; an unknown key shows the no-match text in the name entry.
        /// </summary>
        private void OnEntryCustomerKeyIdFilter_Changed(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_entryCustomerKeyIdFilter.Text))
            {
                _entryCustomerNameFilter.Text = string.Empty;
                return;
            }

            var selectedCustomer = RalnoRa.Utils.GlobalVars.GlobalListEntity.FirstOrDefault(x =>
                x.KeyId == _entryCustomerKeyIdFilter.Text);

            _entryCustomerNameFilter.Text = selectedCustomer?.Name ?? "Nenhuma correspondência";
            _entryCustomerNameFilter.Position = 0;
        }

        private RalnoRa.Entities.Entity SelectCustomerFromQuickSearch()
        {
            QuickListSearchUI<RalnoRa.Entities.Entity> search =
                new QuickListSearchUI<RalnoRa.Entities.Entity>(
                    this, RalnoRa.Utils.GlobalVars.GlobalListEntity, QuickSearchTypes.Customers, 800,
                    600);

            return search.GetSelectedItem();
        }

        /// <summary>
        /// Disables the keyboard button, then enables it and remembers the sender only when its
        /// exact runtime type is Entry, TextView, FormatedEntryWT or EntryXD and it has focus;
        /// subclasses of those types do not match.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            btKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(Gtk.Entry))
            {
                if ((sender as Gtk.Entry).IsFocus)
                {
                    currentFocusedObject = sender as Widget;
                    btKeyboard.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(Gtk.TextView))
            {
                if ((sender as Gtk.TextView).IsFocus)
                {
                    currentFocusedObject = sender as Widget;
                    btKeyboard.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if ((sender as FormatedEntryWT).IsFocus)
                {
                    currentFocusedObject = sender as Widget;
                    btKeyboard.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(EntryXD))
            {
                if ((sender as EntryXD).IsFocus)
                {
                    currentFocusedObject = sender as Widget;
                    btKeyboard.Sensitive = true;
                }
            }
        }

        /// <summary>
        /// EntryXD gets an on-screen keyboard whose Enter repeats the customer or employee lookup
        /// for the entries named CustomerNumber or EmployeeNumber; a TextView gets a modal
        /// multi-line keyboard. Other focused types open nothing.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                keyboard = null;

                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = currentFocusedObject as EntryXD;
                    keyboard = new KeyboardWT(this, ref entry);
                    keyboard.OnEnterKeyPress += (() =>
                    {
                        if (entry.Name == "CustomerNumber")
                        {
                            currentCustomer = RalnoRa.Utils.GlobalVars.GlobalListEntity.SingleOrDefault(c =>
                                c.KeyId == txtCustomerNumber.Text.Trim());
                            LoadCustomer(currentCustomer);
                        }
                        else if (entry.Name == "EmployeeNumber" && txtEmployeeNumber.GetInteger() != -1)
                        {
                            currentUser = RalnoRa.Utils.GlobalVars.GlobalListEmployee
                                .SingleOrDefault(e => e.Id == txtEmployeeNumber.GetInteger());

                            if (currentUser != null)
                            {
                                LoadUser(currentUser, false);
                            }
                        }
                    });
                    ShowAll();
                }
                else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
                {
                    Gtk.TextView entry = currentFocusedObject as Gtk.TextView;
                    keyboard = new KeyboardWT(this, ref entry, false, true);
                    keyboard.Modal = true;
                }
            }
        }

        /// <summary>
        /// Checks in a fixed order and keeps the first failure: type, series, customer (not needed
        /// for global shipment types), employee, lines for listed documents, then the note type
        /// placeholder. The goods-return CFOP check runs only when nothing failed.
        /// </summary>
        private RalnoRa.Entities.FunctionResponse HasInvalidFields()
        {
            string customMessageIfCannotIssue;

            // before issuing a document, these validations are applied
            if (_currentDocumentType == null)
            {
                customMessageIfCannotIssue = "Tipo de Documento selecionado é inválido";
            }
            else if (currentDocumentSerie == null)
            {
                customMessageIfCannotIssue = "Serie selecionada é inválido";
            }
            else if (currentCustomer == null && (_currentDocumentType.GlobalDocument == false ||
                                                 _currentDocumentType.IsShipmentDocument() == false))
            {
                // A null customer fails unless the type is both global and a shipment document.
                customMessageIfCannotIssue = "Cliente selecionado é inválido";
            }
            else if (currentUser == null)
            {
                customMessageIfCannotIssue = "Empregado selecionado é inválido";
            }
            else if (_gridRelatedDocs?.DocumentList is { Count: > 0 } &&
                     _gridRelatedLines?.DocumentList is { Count: <= 0 })
            {
                // Documents were listed but none of their lines were moved to the related grid.
                customMessageIfCannotIssue = "Deve referenciar as linhas do documento";
            }
            else
            {
                // In debit or credit mode the placeholder position 0 is refused; other modes pass.
                customMessageIfCannotIssue = _dFeIssueHubMode switch
                {
                    DFeIssueHubUIMode.DebitNote when _comboBoxNDTypes is { Active: 0 } =>
                        "Selecione o Tipo de Nota de Débito antes de prosseguir",
                    DFeIssueHubUIMode.CreditNote when _comboBoxNCTypes is { Active: 0 } =>
                        "Selecione o Tipo de Nota de Crédito antes de prosseguir",
                    _ => null
                };
            }

            var errorMessage = customMessageIfCannotIssue;

            if (errorMessage is null)
                errorMessage = GetErrorWhenIsReturnWithSomeItemWithoutCFOP();

            // The confirmation is asked whenever the period is the current month, even when
            // another error was found; answering No replaces any earlier message.
            var competenceMonthIsCurrent =
                _taxAssessmentPeriodDateEdit is { CurrentDate.Year: var year, CurrentDate.Month: var month } &&
                year == DateTime.Now.Year && month == DateTime.Now.Month;

            if (competenceMonthIsCurrent
                && MessageDG.ShowQuestionYesNo(this, "Confirmação",
                    $"O Período de Apuração selecionado é {DateTime.Now:yyyy-MM}, pretende prosseguir?")
                    is MessageDG.MessageResponse.No)
                errorMessage = "Operação cancelada";

            // Starts as success; AppendError adds the message, and callers read Success to decide.
            var response = new RalnoRa.Entities.FunctionResponse(true)
            {
                CanShowErrorMessage = true
            };

            if (errorMessage != null)
                response.AppendError(errorMessage);

            return response;
        }

        /// <summary>
        /// Only in GoodsReturn mode: the first related line with CFOP 0 is selected in the grid and
        /// named in the message.
        /// </summary>
        private string GetErrorWhenIsReturnWithSomeItemWithoutCFOP()
        {
            CustomRelatedLine documentWithoutCFOP =
                _gridRelatedLines.DocumentList.FirstOrDefault(x => x.Cfop == 0);

            if (documentWithoutCFOP != null && _dFeIssueHubMode == DFeIssueHubUIMode.GoodsReturn)
            {
                _gridRelatedLines.SelectedRow = _gridRelatedLines.DocumentList
                    .FindIndex(x => x.DocumentBodyBE.Guid == documentWithoutCFOP.DocumentBodyBE.Guid);
                return "Selecione um CFOP para o item " + documentWithoutCFOP.DocumentBodyBE.ItemKeyId;
            }

            return null;
        }

        /// <summary>
        /// The CFOP button may be null before SetUpGeneralCfopWidgets runs, hence the check.
        /// </summary>
        private void SetSensitiveReferencedItemsButtons(bool sensitive)
        {
            btnMoveQnt.Sensitive = sensitive;
            btnMoveOne.Sensitive = sensitive;
            btnMoveLine.Sensitive = sensitive;
            btnMoveAll.Sensitive = sensitive;

            if (btnCFOPFromItem != null)
            {
                btnCFOPFromItem.Sensitive = sensitive;
            }
        }

        /// <summary>
        /// Empties the move row and repacks, in order, the padded spacer, the arrow, the four move
        /// buttons and the given CFOP widget, then shows them.
        /// </summary>
        private void RefreshHBoxMoveButtons(uint paddingHBoxFillMoveButtons, Widget cfopWidget, Widget arrowWidget)
        {
            hBoxMoveButtons.Foreach(hBoxMoveButtons.Remove);

            hBoxFillMoveButtons = new HBox();
            hBoxMoveButtons.PackStart(hBoxFillMoveButtons, true, false, paddingHBoxFillMoveButtons);
            hBoxMoveButtons.PackStart(arrowWidget, false, false, 5);
            hBoxMoveButtons.PackStart(btnMoveQnt, true, true, 5);
            hBoxMoveButtons.PackStart(btnMoveOne, true, true, 5);
            hBoxMoveButtons.PackStart(btnMoveLine, true, true, 5);
            hBoxMoveButtons.PackStart(btnMoveAll, true, true, 5);
            hBoxMoveButtons.PackStart(cfopWidget, true, true, 5);

            hBoxMoveButtons.ShowAll();
        }

        /// <summary>
        /// Arrow up when the related grid has a selection, otherwise down.
        /// </summary>
        private Widget GetArrowBySelectedGrid()
        {
            if (_gridRelatedLines.GetSelectedDocument() != null)
                return arrowUp;

            return arrowDown;
        }

        private bool HBoxMoveButtonsContainsWidget(Widget widget)
        {
            return hBoxMoveButtons.AllChildren.Cast<Widget>().Contains(widget);
        }

        /// <summary>
        /// Which CFOP widget is shown is read from the row itself: the combo while it is packed,
        /// else the button.
        /// </summary>
        private Widget GetCurrentCFOPWidget()
        {
            Widget cfopWidget = btnCFOPFromItem;

            if (HBoxMoveButtonsContainsWidget(_comboBoxCFOPFromItem))
                cfopWidget = _comboBoxCFOPFromItem;

            return cfopWidget;
        }

        /// <summary>
        /// Half padding while the combo is packed, full padding otherwise.
        /// </summary>
        private int GetHBoxFillMoveButtonsSize()
        {
            if (HBoxMoveButtonsContainsWidget(_comboBoxCFOPFromItem))
                return _hBoxFillMoveButtonsSize / 2;

            return _hBoxFillMoveButtonsSize;
        }

        /// <summary>
        /// A selection in the unrelated grid wins over one in the related grid; null when neither
        /// has one.
        /// </summary>
        private DataGridList<CustomRelatedLine> GetSelectedReferencedDataGridList()
        {
            CustomRelatedLine tUnRelated = _gridUnRelatedLines.GetSelectedDocument();
            CustomRelatedLine tRelated = _gridRelatedLines.GetSelectedDocument();

            if (tUnRelated != null)
                return _gridUnRelatedLines;
            if (tRelated != null)
                return _gridRelatedLines;

            return null;
        }

        private bool IsSelectedReferencedDataGridList(DataGridList<CustomRelatedLine> referencedDataGridList)
        {
            return referencedDataGridList.GetSelectedDocument() != null;
        }

        /// <summary>
        /// Lines are matched by body Guid: when the destination already holds the same origin line
        /// the quantity is merged into it, otherwise a row is moved or split off.
        /// </summary>
        private void MoveItems(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList, decimal quantityToMove)
        {
            CustomRelatedLine document = sourceDataGridList.GetSelectedDocument();

            if (document != null)
            {
                var sameDocumentInDestinationGrid = GetSameDocumentInDestinationGrid(document, destinationDataGridList);

                if (sameDocumentInDestinationGrid != null)
                    MoveExistingBodysBetweenDataGridLists(sourceDataGridList, destinationDataGridList, document, sameDocumentInDestinationGrid, quantityToMove);
                else
                    MoveNewBodysBetweenDataGridLists(sourceDataGridList, destinationDataGridList, document, quantityToMove);
            }
        }

        private void MoveExistingBodysBetweenDataGridLists(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList, CustomRelatedLine sourceDocument,
            CustomRelatedLine destinationDocument, decimal quantityToMove)
        {
            var previousRow = sourceDataGridList.SelectedRow;

            // Moving at least the whole quantity merges the entire row; less only shifts the
            // quantity. The source selection position is restored afterwards.
            if (quantityToMove >= sourceDocument.DocumentBodyBE.Quantity)
            {
                MoveExistingDocumentBetweenDataGridLists(sourceDataGridList,
                    destinationDataGridList, sourceDocument, destinationDocument);
            }
            else
            {
                MoveExistingItemBetweenDataGridLists(sourceDataGridList,
                    destinationDataGridList, sourceDocument, destinationDocument, quantityToMove);
            }

            sourceDataGridList.SelectedRow = previousRow;
        }

        private void MoveNewBodysBetweenDataGridLists(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList, CustomRelatedLine sourceDocument,
            decimal quantityToMove)
        {
            var previousRow = sourceDataGridList.SelectedRow;

            // At least the whole quantity moves the row object; less splits off a clone holding
            // the moved quantity.
            if (quantityToMove >= sourceDocument.DocumentBodyBE.Quantity)
            {
                MoveNewDocumentBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument);
            }
            else
            {
                MoveNewItemBetweenDataGridLists(
                    sourceDataGridList, destinationDataGridList, sourceDocument, sourceDocument.Clone(),
                    quantityToMove);
            }

            sourceDataGridList.SelectedRow = previousRow;
        }

        /// <summary>
        /// Partial move into an existing row, e.g. source 5, destination 2, moving 3 gives source 2
        /// and destination 5; both are recalculated.
        /// </summary>
        private void MoveExistingItemBetweenDataGridLists(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList, CustomRelatedLine sourceDocument,
            CustomRelatedLine destinationDocument, decimal quantityToMove)
        {
            var newQuantityToSourceDocument = sourceDocument.DocumentBodyBE.Quantity - quantityToMove;
            var newQuantityToDestinationDocument = destinationDocument.DocumentBodyBE.Quantity + quantityToMove;

            UpdateDocuments(
                sourceDocument, destinationDocument, newQuantityToSourceDocument, newQuantityToDestinationDocument);

            destinationDataGridList.ReConnectData();
            sourceDataGridList.ReConnectData();
        }

        /// <summary>
        /// Partial move into a new row, e.g. source 5 moving 2 leaves 3 and adds a clone of 2 to
        /// the destination.
        /// </summary>
        private void MoveNewItemBetweenDataGridLists(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList, CustomRelatedLine sourceDocument,
            CustomRelatedLine destinationDocument, decimal quantityToMove)
        {
            var newQuantityToSourceDocument = sourceDocument.DocumentBodyBE.Quantity - quantityToMove;
            var newQuantityToDestinationDocument = quantityToMove;

            UpdateDocuments(
                sourceDocument, destinationDocument, newQuantityToSourceDocument, newQuantityToDestinationDocument);

            destinationDataGridList.DocumentList.Add(destinationDocument);

            sourceDataGridList.ReConnectData();
            destinationDataGridList.ReConnectData();
        }

        /// <summary>
        /// The destination takes the source line's CFOP.
        /// </summary>
        private void UpdateDocuments(CustomRelatedLine sourceDocument, CustomRelatedLine destinationDocument,
            decimal quantitySourceDocument, decimal quantityDestinationDocument)
        {
            RecalculateDocument(sourceDocument, quantitySourceDocument);
            RecalculateDocument(destinationDocument, quantityDestinationDocument);
            destinationDocument.Cfop = sourceDocument.Cfop;
        }

        /// <summary>
        /// The whole source row is removed and its quantity and CFOP added to the matching
        /// destination row.
        /// </summary>
        private void MoveExistingDocumentBetweenDataGridLists(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList, CustomRelatedLine selectedDocument,
            CustomRelatedLine document)
        {
            sourceDataGridList.DocumentList.Remove(selectedDocument);
            sourceDataGridList.ReConnectData();

            document.Cfop = selectedDocument.Cfop;

            RecalculateDocument(document, document.DocumentBodyBE.Quantity + selectedDocument.DocumentBodyBE.Quantity);

            destinationDataGridList.ReConnectData();
        }

        /// <summary>
        /// Moves the same row object, keeping its CFOP and quantity.
        /// </summary>
        private void MoveNewDocumentBetweenDataGridLists(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList, CustomRelatedLine selectedDocument)
        {
            sourceDataGridList.DocumentList
                .Remove(selectedDocument);
            sourceDataGridList.ReConnectData();

            destinationDataGridList.DocumentList
                .Add(selectedDocument);
            destinationDataGridList.ReConnectData();
        }

        /// <summary>
        /// Moves the selected line completely, merging into a matching destination line when there
        /// is one.
        /// </summary>
        private void MoveOneLineOfItems(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList)
        {
            CustomRelatedLine document = sourceDataGridList.GetSelectedDocument();

            if (document != null)
            {
                var sameDocumentInDestinationGrid =
                    GetSameDocumentInDestinationGrid(document, destinationDataGridList);

                if (sameDocumentInDestinationGrid != null)
                {
                    MoveExistingDocumentBetweenDataGridLists(
                        sourceDataGridList, destinationDataGridList, document, sameDocumentInDestinationGrid);
                }
                else
                {
                    MoveNewDocumentBetweenDataGridLists(
                        sourceDataGridList, destinationDataGridList, document);
                }
            }
        }

        /// <summary>
        /// Every source line is merged into its matching destination line or appended; the source
        /// list is emptied only after the loop.
        /// </summary>
        private void MoveAllItems(DataGridList<CustomRelatedLine> sourceDataGridList,
            DataGridList<CustomRelatedLine> destinationDataGridList)
        {
            foreach (CustomRelatedLine document in sourceDataGridList.DocumentList)
            {
                CustomRelatedLine destinationDocument =
                    GetSameDocumentInDestinationGrid(document, destinationDataGridList);

                if (destinationDocument != null)
                    RecalculateDocument(destinationDocument,
                        destinationDocument.DocumentBodyBE.Quantity + document.DocumentBodyBE.Quantity);
                else
                    destinationDataGridList.DocumentList.Add(document);
            }

            sourceDataGridList.DocumentList.Clear();

            sourceDataGridList.ReConnectData();
            destinationDataGridList.ReConnectData();
        }

        /// <summary>
        /// Quantity moves follow the grid with a selection, the unrelated grid first.
        /// </summary>
        private void MoveItemsBetweenReferencedDataGridLists(decimal quantityToMove)
        {
            if (IsSelectedReferencedDataGridList(_gridUnRelatedLines))
            {
                MoveItems(_gridUnRelatedLines, _gridRelatedLines, quantityToMove);
                return;
            }

            if (IsSelectedReferencedDataGridList(_gridRelatedLines))
            {
                MoveItems(_gridRelatedLines, _gridUnRelatedLines, quantityToMove);
            }
        }

        /// <summary>
        /// Sets the quantity and lets the body calculation recompute the line totals.
        /// </summary>
        private void RecalculateDocument(CustomRelatedLine document, decimal quantity)
        {
            document.DocumentBodyBE.Quantity = quantity;
            RalnoRa.Business.DocumentBodyBO.GetInstance().CalculateBody(document.DocumentBodyBE, true);
        }

        /// <summary>
        /// Same origin line means equal body Guid, since split rows keep the Guid of their source.
        /// </summary>
        private CustomRelatedLine GetSameDocumentInDestinationGrid(CustomRelatedLine sourceDocument,
            DataGridList<CustomRelatedLine> destinationDataGridList)
        {
            return destinationDataGridList.DocumentList
                .FirstOrDefault(x => x.DocumentBodyBE.Guid == sourceDocument.DocumentBodyBE.Guid);
        }

        private void ResetCmbDocIni()
        {
            _cmbDocIni.Active = 0;
            _cmbDocIni.Sensitive = true;
        }

        /// <summary>
        /// Gives _hbNCOrNDTypes a fresh empty row and drops the note combos, so later removal and
        /// HasInvalidFields see no note type.
        /// </summary>
        private void ResetFieldsToStandard()
        {
            _hbNCOrNDTypes = new HBox();
            _comboBoxNCTypes = null;
            _comboBoxNDTypes = null;

            ResetCmbDocIni();
        }

        /// <summary>
        /// A null description shows the no-match text; the cursor goes to the start so the
        /// beginning of long text is visible.
        /// </summary>
        private void SetEntryGeneralCfopDescription(string description)
        {
            _entryGeneralCfopDescription.Text = description ?? "Nenhuma correspondência";
            _entryGeneralCfopDescription.Position = 0;
        }

        private void SetEntryClassificationCodeDescription(string description)
        {
            _entryClassificationCodeDescription.Text = description ?? "Nenhuma correspondência";
            _entryClassificationCodeDescription.Position = 0;
        }

        /// <summary>
        /// GoodsReturn and ContractNFe never change. Otherwise "NC" gives CreditNote, "ND" gives
        /// DebitNote, the contract KeyId gives ContractNFe, and anything else the fallback, e.g. a
        /// constructor CreditNote with an "FT" type stays CreditNote.
        /// </summary>
        private void SetDFeIssueHubModeByInvoiceType(DFeIssueHubUIMode notMatchedMode)
        {
            if (_dFeIssueHubMode == DFeIssueHubUIMode.GoodsReturn ||
                _dFeIssueHubMode == DFeIssueHubUIMode.ContractNFe)
                return;

            _dFeIssueHubMode = _currentDocumentType.InvoiceType switch
            {
                "NC" => DFeIssueHubUIMode.CreditNote,
                "ND" => DFeIssueHubUIMode.DebitNote,
                _ => _currentDocumentType.KeyId switch
                {
                    ContractNFeKeyId => DFeIssueHubUIMode.ContractNFe,
                    _ => notMatchedMode
                }
            };
        }

        /// <summary>
        /// Asks the series selector for the type, user and board. An unknown id falls back to the
        /// first series and stores it globally; an empty list leaves no series and position -1.
        /// </summary>
        private void LoadSelectedSerie()
        {
            var selectedSerieId = RalnoRa.Business.DocumentSeriesSelector.Select(
                _currentDocumentType.Id,
                currentUser,
                saleZoneAreaObject);

            tempSelectedSerie = _listDocSeries.FindIndex(o => o.Id == selectedSerieId);

            if (tempSelectedSerie < 0 && _listDocSeries.Count > 0)
            {
                currentDocumentSerie = _listDocSeries.First();
                RalnoRa.Utils.GlobalVars.GlobalSelectedSerieId = currentDocumentSerie.Id;
                tempSelectedSerie = 0;
            }
            else
            {
                currentDocumentSerie = tempSelectedSerie >= 0 ? _listDocSeries[tempSelectedSerie] : null;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a type qualifies when it is DocumentType 0, active
        /// and not "CM", or whenever its KeyId is the contract key.
        /// </summary>
        private List<RalnoRa.Entities.XConfigDocumentsTypesBE> GetSupportedDestinationDocuments()
        {
            static bool IsSupportedDoc(RalnoRa.Entities.XConfigDocumentsTypesBE doc)
            {
                return doc != null
                       && (doc.DocumentType == 0 && !doc.Inactive && doc.InvoiceType != "CM"
                           || doc.KeyId == ContractNFeKeyId);
            }

            return RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.Where(IsSupportedDoc).ToList();
        }

        /// <summary>
        /// Clears global relations, issue data, the grids and the form fields after a successful
        /// issue, then lets GTK process the resulting events.
        /// </summary>
        private void ClearDataAndFieldsAfterIssue()
        {
            RalnoRa.Utils.GlobalVars.GlobalListDocRelations?.Clear();
            RalnoRa.Utils.GlobalVars.GlobalDictionaryDocumentReferences?.Clear();
            RalnoRa.Business.Brazil.DFeIssueData.Clear();

            ClearRelatedDocuments();

            // Setting the text fires the general CFOP handler, which clears the description as the
            // text no longer parses.
            _entryGeneralCfop.Text = string.Empty;
            _entryGeneralCfopDescription.Text = string.Empty;

            if (_comboBoxNDTypes is not null)
                _comboBoxNDTypes.Active = 0;

            if (_comboBoxNCTypes is not null)
                _comboBoxNCTypes.Active = 0;

            _entryManualAccessKeys.Text = string.Empty;
            txtNumberIni.Text = string.Empty;
            _labelStatusEmission.Text = string.Empty;

            // Emptying the code fires its change handler, which removes the tax period row.
            if (_entryClassificationCode is not null)
                _entryClassificationCode.Text = string.Empty;

            _taxAssessmentPeriodDateEdit = null;

            ForceGtkEventsToCatchUp();
        }

        /// <summary>
        /// Shows each progress message and pumps pending GTK events so the label repaints while
        /// issuing is still running.
        /// </summary>
        private void FiscalDocumentManager_ReportProgress(object sender,
            RalnoRa.Business.Brazil.FiscalDocumentProgressEventArgs e)
        {
            _labelStatusEmission.Text = e.Message;
            ForceGtkEventsToCatchUp();
        }

        /// <summary>
        /// Used by the GoodsReturn and ContractNFe setups to choose the type by predicate, disable
        /// the combo and re-select the series.
        /// </summary>
        private void LockDocumentTypeCombo(Predicate<RalnoRa.Entities.XConfigDocumentsTypesBE> expression)
        {
            // If no type matches, the index is -1, the current type becomes null and the combo
            // shows nothing, while still locked; the series stays as it was (issuing then refuses
            // the missing type).
            int docTypeIndex = _listDocTypes.FindIndex(expression);

            _currentDocumentType = _listDocTypes.ElementAtOrDefault(docTypeIndex);
            _cmbDocumentType.Active = docTypeIndex;
            _cmbDocumentType.Sensitive = false;

            if (_currentDocumentType != null)
                LoadSelectedSerie();
            cmbSerie.Active = tempSelectedSerie;
        }

        /// <summary>
        /// Runs GTK main loop iterations until no events are pending, letting the UI redraw during
        /// long synchronous work.
        /// </summary>
        private static void ForceGtkEventsToCatchUp()
        {
            while (Gtk.Application.EventsPending())
                Gtk.Application.RunIteration();
        }

        /// <summary>
        /// Searches every group of the classification table and returns the first entry with the
        /// code, or null.
        /// </summary>
        private RalnoRa.Entities.Brazil.IbsCbsTaxClassification GetTaxClassificationByCode(int classificationCode)
        {
            return RalnoRa.Business.Brazil.FiscalTables.IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary
                .SelectMany(c => c.Value)
                .FirstOrDefault(c => c.ClassificationCode == classificationCode);
        }

        /// <summary>
        /// Combo text uses a scaled 13-point Sans font.
        /// </summary>
        private void ModifyComboBoxFont(ComboBox combo)
        {
            Pango.FontDescription fd = Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight((int)(13)));
            combo.Child.ModifyFont(fd);
        }

        /// <summary>
        /// Grid row wrapping a document body, with read-through properties for the columns and its
        /// own Cfop value kept apart from the body.
        /// </summary>
        private class CustomRelatedLine
        {
            private RalnoRa.Entities.DocumentBodyBE _currentDocumentBodyBE;

            public RalnoRa.Entities.DocumentBodyBE DocumentBodyBE
            {
                get { return _currentDocumentBodyBE; }
                set { _currentDocumentBodyBE = value; }
            }

            public string ItemKeyId => DocumentBodyBE.ItemKeyId;
            public string ItemDescription => DocumentBodyBE.ItemDescription;
            public decimal Quantity => DocumentBodyBE.Quantity;
            public decimal RetailPrice => DocumentBodyBE.RetailPrice;
            public decimal TotalAmount => DocumentBodyBE.TotalAmount;
            public int Cfop { get; set; }

            /// <summary>
            /// Empty when there is no body; otherwise the body's type, series and number formatted
            /// as a document identifier.
            /// </summary>
            public string DocumentIdentifier => DocumentBodyBE == null
                ? string.Empty
                : new RalnoRa.Entities.DocumentIdentifier(DocumentBodyBE.DocumentTypeId, DocumentBodyBE.SerieId,
                    DocumentBodyBE.Number).ToString();

            public CustomRelatedLine()
            {
                _currentDocumentBodyBE = new RalnoRa.Entities.DocumentBodyBE();
            }

            /// <summary>
            /// Copies the row and clones its body, so changing the clone's quantity during a split
            /// leaves the source row's body alone.
            /// </summary>
            public CustomRelatedLine Clone()
            {
                var clone = (CustomRelatedLine)MemberwiseClone();
                clone.DocumentBodyBE = _currentDocumentBodyBE.Clone();
                return clone;
            }
        }
    }
}
