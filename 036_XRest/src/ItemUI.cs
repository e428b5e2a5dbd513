/*
 * Holds the fields of the ItemUI window, a partial Gtk.Window that keeps all of its state in
 * widget references, entity lists and flags. The widgets cover identification, barcode,
 * description, tax, unit, prices, margins, stock, nutrition, images and video, Brazilian fiscal
 * codes, attributes and several item grids. Provider and business-object fields sit beside lists
 * of loaded tax codes, units, warehouses and groups. None of these fields has an initializer, so
 * each reference starts as null, each bool as false and each int as 0 until other members of the
 * class assign them.
 */
using Gtk;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa;

namespace XRest
{
    public partial class ItemUI : Gtk.Window
    {
        /// <summary>
        /// Fields without an access modifier, such as this one, vbExtrFldLeft, vbExtrFldRight and
        /// the DataGridList and Dialog fields further down, are private by default in C#.
        /// </summary>
        HBox hbExtfFilld;
        VBox vbExtrFldLeft, vbExtrFldRight;

        /// <summary>
        /// The name ScroolBarLarge is kept as spelled, so any code that refers to it must use that
        /// spelling.
        /// </summary>
        private ScrolledWindow ScroolBarLarge;
        private Fixed fix;
        private VBox vbox2;
        private HBox hbox2;
        private VBox vbox3;
        private HBox hbox3;
        private Label labelId;
        private Entry txtKeyId;
        private XDctrButtonWT button322;
        private XDctrButtonWT buttonSearchByBarCode;
        private XDctrButtonWT buttonGenEAN13;
        private XDctrButtonWT _addToFavoritesButton;
        private XDctrButtonWT buttonCodBarAlter;
        /// <summary>
        /// ComboBoxXD and XDctrButtonWT are project widget types, distinct from the plain
        /// Gtk.ComboBox and Gtk.Button types.
        /// </summary>
        private ComboBoxXD cmbBarcodeType;
        private Gtk.Entry txtBarcode;
        private Gtk.Label labelBarcode;
        private HBox hbox6;
        private Label labelDescription;
        private Entry txtDescription;
        private Entry txtShortName1;
        private Label labelShortDescription;
        private HBox hbox4;
        private Label labelTax;
        private ComboBoxXD cmbTax;
        private Label labelUnitOfSale;
        private ComboBoxXD cmbUnitOfSale;
        private HBox hbox5;
        private Gtk.Label labelGroup;
        private ComboBoxXD cmbItemType;
        private Gtk.Label labelItemType;
        private NotebookXD notebook4;
        private Gtk.TextView txtObs;
        private VBox vbox12;
        private HBox hbox24;
        private Label labelPrintOrder;
        private XDctrNumbersWT txtPrintOrder;
        private CheckButton chkReplacementItem;
        private CheckButton chkGroupOnOrders;
        private CheckButton chkPrintLocalPrinter;
        private CheckButton chkFollowItem;
        private Table table2;

        /// <summary>
        /// Twenty check buttons, numbered 1 to 20, are declared in string order (1, 10 to 19, 2,
        /// 20, 3 to 9), so each number from 1 to 20 appears exactly once.
        /// </summary>
        private CheckButton checkbutton1;
        private CheckButton checkbutton10;
        private CheckButton checkbutton11;
        private CheckButton checkbutton12;
        private CheckButton checkbutton13;
        private CheckButton checkbutton14;
        private CheckButton checkbutton15;
        private CheckButton checkbutton16;
        private CheckButton checkbutton17;
        private CheckButton checkbutton18;
        private CheckButton checkbutton19;
        private CheckButton checkbutton2;
        private CheckButton checkbutton20;
        private CheckButton checkbutton3;
        private CheckButton checkbutton4;
        private CheckButton checkbutton5;
        private CheckButton checkbutton6;
        private CheckButton checkbutton7;
        private CheckButton checkbutton8;
        private CheckButton checkbutton9;
        private VBox vbox5;
        private HBox hbox21;
        private CheckButton chkStockControl;
        private HBox hboxStockOptions;
        private VBox vboxStock1;
        private VBox vboxStock2;
        private VBox vboxStock3;
        private Label labelStockMovements;
        private Label labelStockByWarehouse;
        private Label labelExistantStock;
        private XDctrNumbersWT txtStock;
        private Label labelWarehouse;
        /// <summary>
        /// This is a plain Gtk.ComboBox, unlike most combos here, which are ComboBoxXD, so it does
        /// not expose any ComboBoxXD members.
        /// </summary>
        private Gtk.ComboBox cmbWarehouses;
        private Label labelSaleComission;
        private XDctrNumbersWT txtSaleComission;
        private Label labelWarningStock;
        private Label labelRepositionStock;
        private Label labelStockLocation;
        private Label labelStockType;
        private Label labelRecalculateItemStock;
        private Gtk.ComboBox comboStockType;
        private XDctrButtonWT buttonStockMovements;
        private XDctrButtonWT buttonStockByWarehouse;
        private XDctrButtonWT buttonRecalculateItemStock;
        private XDctrNumbersWT txtWarningStock;
        private XDctrNumbersWT txtRepositionStock;
        private Gtk.Entry txtStockLocation;
        private Gtk.Label labelRepItem;
        private Gtk.Entry txtReplacementItem;
        private Gtk.Label labelMaxComission;
        private XDctrNumbersWT txtMaxComission;
        private VBox vbox10;
        private HBox hbox31;
        private Label labelLanguage2;
        private Entry txtShortName2;
        private HBox hbox32;
        private Label labelLanguage3;
        private Entry txtShortName3;
        private HBox hbox33;
        private Label labelLanguage4;
        private Entry txtShortName4;
        private HBox hbox34;
        private Label labelLanguage5;
        private Entry txtShortName5;
        private VBox vbox11;
        private HBox hbox35;
        private Label labelCalories;
        private XDctrNumbersWT txtCalories;
        private Label labelProteins;
        private XDctrNumbersWT txtProteins;
        private Label labelFats;
        private XDctrNumbersWT txtFats;
        private Label labelCarbonHydrates;
        private XDctrNumbersWT txtCarbonHydrates;
        private Label labelPreparationTime;
        private Label labelKerbWeight;
        private XDctrNumbersWT txtPreparationTime;
        private XDctrNumbersWT txtKerbWeight;
        private HBox hboxPrep;
        private XDctrNumbersWT txtPLU;
        private HBox hbox40;
        private Label labelPicture;
        private Entry txtImage;
        private XDctrButtonWT buttonSearchImage;
        private HBox hbox41;
        private Label labelVideo;
        private Entry txtVideo;
        private XDctrButtonWT buttonSearchVideo;
        private HBox hbox7;
        private NotebookXD notebook1;
        private Table table1;
        /// <summary>
        /// One declaration creates seven Label fields. Price labels 1 to 5 share their numbering
        /// with the retail price and margin fields below, and the purchase-price labels have no
        /// numbered counterpart.
        /// </summary>
        private Label labelPrice1, labelPrice2, labelPrice3, labelPrice4, labelPrice5, labelPurchasePrice, labelPurchasePriceNoTax;
        private Label labelRetailPrice1, labelRetailPrice2, labelRetailPrice3, labelRetailPrice4, labelRetailPrice5;
        /// <summary>
        /// These are EntryXD fields, not Gtk.Entry, and their numbering 1 to 5 plus the two
        /// purchase-price entries matches the label fields above.
        /// </summary>
        private EntryXD txtPrice1, txtPrice2, txtPrice3, txtPrice4, txtPrice5, txtPurchasePrice, txtPurchasePriceNoTax;
        private EntryXD txtRetailPrice1, txtRetailPrice2, txtRetailPrice3, txtRetailPrice4, txtRetailPrice5;
        private NotebookXD notebook2;
        private VBox vbox6;
        private CheckButton checkButtonRequiresQuantity;
        private CheckButton checkButtonDiscontinued;
        private CheckButton checkButtonAskingPrice;
        private CheckButton checkButtonQuantityFromBalance;
        private CheckButton checkButtonGroup;
        private CheckButton checkButtonGroupOnAccount;
        private CheckButton chkServiceTax, chkNotMinConsumption;
        private CheckButton chkIsResource;
        private VBox vbox4;
        /// <summary>
        /// Image resolves to Gtk.Image through the using Gtk directive, and Notebook on the next
        /// fields resolves to Gtk.Notebook, not NotebookXD.
        /// </summary>
        private Image imageItem;
        private Notebook notebook12;
        private HBox hbox42;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonNew, buttonDuplicate;
        private Fixed fixed1;
        private XDctrButtonWT buttonBarcodePrint, btPrintItems, buttonDelete, buttonClose, buttonSave;

        /// <summary>
        /// Window here is Gtk.Window, because System.Windows is not imported.
        /// </summary>
        private Window parentWindow;
        private object currentFocusedObject;
        /// <summary>
        /// GTK widgets are not thread-safe. Any work running on this thread that touches widgets
        /// must be posted back to the GTK main loop, for example through Gtk.Application.Invoke.
        /// </summary>
        private System.Threading.Thread tItemSearch;
        /// <summary>
        /// These provider, business-object and list fields hold the data the window works on. Each
        /// one is null until it is assigned, so code that runs before loading must check for null.
        /// </summary>
        private List<ItemGroupBE> _currentList;
        private ItemGroupBE _itemGroup;
        private ItemBE _currentItem;
        private XConfigBE _xconf;
        private ItemProvider _itemControl;
        private List<WarehouseBE> _warehouseList;
        private ItemGroupBO _itemGroupControl;
        private List<XConfigTaxCodeBE> _taxList;
        private ItemUnitProvider _unitControl;
        private List<ItemUnitBE> _unitList;

        /// <summary>
        /// Starts false like every other bool field here.
        /// </summary>
        private bool reloadFlag;

        private ComboBoxXD _tree;

        /// <summary>
        /// A second ItemBE reference held alongside _currentItem. The two are independent fields,
        /// and nothing in the declarations ties one to the other.
        /// </summary>
        private ItemBE itemBeforeUpdate;
        private ComboBoxXD _cmbBatch, _cmbSerialNumber;
        private NotebookXD _stockNoteBook;



        // ComplementaryItem
        DataGridList<ItemBE> dataGridItemComplements;

        /// <summary>
        /// The complement section pairs an HBox and VBox layout with a DataGridList of ItemBE and a
        /// backing List of ItemBE. The eco-tax, dosage, ration and composition sections below
        /// follow the same pattern.
        /// </summary>
        private HBox hboxItemComplements;
        private VBox vboxItemComplements;
        private XDctrButtonWT btnAddComplement, btnRemoveComplement, btnCopyComplement, btnAddFamily;
        private ButtonXD btnShowComplements;

        /// <summary>
        /// The list starts null, not empty, so it must be created before items are added.
        /// </summary>
        private List<ItemBE> _listItemComplements;

        // EcoTax
        DataGridList<ItemComplementBE> dataGridItemEcoTax;

        private HBox hboxItemEcoTax;
        private VBox vboxItemEcoTax;
        private XDctrButtonWT btnAddEcoTax, btnRemoveEcoTax, btnEditEcoTax;

        /// <summary>
        /// This list holds ItemComplementBE, not ItemBE, which matches the element type of
        /// dataGridItemEcoTax.
        /// </summary>
        private List<ItemComplementBE> _listItemEcoTax;

        // Dosages
        DataGridList<ItemBE> dataGridItemDosages;

        private HBox hboxItemDosages;
        private VBox vboxItemDosages;
        private XDctrButtonWT btnAddDosage, btnRemoveDosage, btnNewDosage;

        private List<ItemBE> _listItemDosages;

        // Preparation
        DataGridList<ItemBE> dataGridItemRations;

        private HBox hboxItemRations;
        private VBox vboxItemRations;
        private XDctrButtonWT btnAddRation, btnRemoveRation;

        private List<ItemBE> _listItemRations;



        //ItemComposition
        private HBox hboxItemComposition;
        DataGridList<ItemCompositionBE> dataGridItemComposition;
        private VBox vboxItemComposition;
        private XDctrButtonWT btnAddComposition, btnRemoveComposition, btnPrintComposition;



        /// <summary>
        /// Composition uses its own entity type, ItemCompositionBE, for both the grid and this
        /// list.
        /// </summary>
        private List<ItemCompositionBE> _listItemComposition;

        /// <summary>
        /// Three EntryXD inputs and three matching labels for composition key, description and
        /// quantity, declared separately from the composition grid.
        /// </summary>
        private EntryXD _entryItemCompositionKeyId, _entryItemCompositionDescription, _entryItemCompositionQuantity;
        private XDctrButtonWT btnOpenFTecnicaFacilitador;
        private Label _labelItemCompositionKeyId;
        private Label _labelItemCompositionDescription;
        private Label _labelItemCompositionQuantity;

        private Label lbCapacity;
        private EntryXD entryCapacity;
        private ComboBoxXD cmbCapacityUnit;

        // Tax Extra
        private Gtk.Label lbAlternativeTax;
        /// <summary>
        /// The alternative tax combo is a ComboBoxXD, like cmbTax, rather than a Gtk.ComboBox.
        /// </summary>
        private ComboBoxXD cmbAlternativeTax;

        private Label labelPercentageMargin1;
        /// <summary>
        /// Margin entries 1 to 5 are EntryXD fields numbered like txtPrice1 to txtPrice5.
        /// </summary>
        private EntryXD txtPercentageMargin1;
        private Label labelPercentageMargin2;
        private EntryXD txtPercentageMargin2;
        private Label labelPercentageMargin3;
        private EntryXD txtPercentageMargin3;
        private Label labelPercentageMargin4;
        private EntryXD txtPercentageMargin4;
        private Label labelPercentageMargin5;
        private EntryXD txtPercentageMargin5;


        // Switch Buttons
        private XDctrButtonWT leftSwitch;
        /// <summary>
        /// Holds one of two switch buttons; leftSwitch is declared on its own line just above.
        /// </summary>
        private XDctrButtonWT rightSwitch;

        /// <summary>
        /// There are seven VBox containers for the Brazilian fiscal tabs: identification, ICMS,
        /// PIS/COFINS, ISS, IBS/CBS, IS and others.
        /// </summary>
        private VBox _vboxFiscalBrazilIdentificationTab;
        private VBox _vboxFiscalBrazilIcmsTab;
        private VBox _vboxFiscalBrazilPisCofinsTab;
        private VBox _vboxFiscalBrazilIssTab;
        private VBox _vboxFiscalBrazilIbsCbsTab;
        private VBox _vboxFiscalBrazilIsTab;
        private VBox _vboxFiscalBrazilOthersTab;

        #region NCM
        private Frame frameNCM;
        private Entry entryNcmCode;
        /// <summary>
        /// The four NCM radio buttons are plain RadioButton fields. Whether they form a group
        /// depends on how they are constructed, not on this declaration.
        /// </summary>
        private RadioButton radioNcmNational;
        private RadioButton radioNcmImported;
        private RadioButton radioNcmState;
        private RadioButton radioNcmMunicipal;
        private Label labelNcmTableExpiration;
        #endregion

        private HBox modFreteHBox;
        /// <summary>
        /// Three freight-mode radio buttons, numbered 0 to 2, sit with modFreteHBox.
        /// </summary>
        private RadioButton radioModFrete0;
        private RadioButton radioModFrete1;
        private RadioButton radioModFrete2;

        private Frame frameCest;
        private ComboBox comboCest;

        private Frame frameIcms;
        /// <summary>
        /// Most ICMS values are held as a Gtk.Entry paired with a Frame, one pair per value (ICMS,
        /// FCP, FCPST, RedBC, MVAST, RedBCST, ICMSST, Dif, CredSN, ST, benefit code). The only
        /// exception is the bare txtICMS entry.
        /// </summary>
        private ComboBox cmbICMS;

        private Entry txtICMS;

        private Entry txtFCP;
        private Frame frameFCP;

        private Entry txtFCPST;
        private Frame frameFCPST;

        private Entry txtRedBC;
        private Frame frameRedBC;

        private Entry txtMVASTT;
        private Frame frameMVAST;

        private Entry txtRedBCST;
        private Frame frameRedBCST;

        private Entry txtICMSST;
        private Frame frameICMSST;

        private Entry txtDif;
        private Frame frameDif;

        private Entry txtCredSN;
        private Frame frameCredSN;

        private Entry txtST;
        private Frame frameST;

        private Entry txtBenefCode;
        private Frame frameBenefCode;

        private Frame framePis;
        /// <summary>
        /// PIS and COFINS each have separate input and output pairs, made of one ComboBox and one
        /// Entry per direction.
        /// </summary>
        private ComboBox cmbInPis;
        private Entry txtInPis;
        private ComboBox cmbOutPis;
        private Entry txtOutPis;

        private Frame frameCofins;
        private ComboBox cmbInCofins;
        private Entry txtInCofins;
        private ComboBox cmbOutCofins;
        private Entry txtOutCofins;

        private ComboBox cmbIPI;
        private Entry txtIPI;

        private Frame frameCfop;
        private Entry _entryCfopCode;
        private Entry _entryCfopDescription;
        private XDctrButtonWT _buttonSearchCfop;

        private ComboBox cmbISSCode;

        private Entry entryISSTax;

        private CheckButton holdISS; //Retenção do ISS;

        /// <summary>
        /// IBS/CBS and IS each keep a CST combo and a classification combo. Four rate entries are
        /// declared for state IBS, municipal IBS, federal CBS and federal IS.
        /// </summary>
        private ComboBox _cmbIbsCbsClassificationCode;
        private ComboBox _cmbIbsCbsCstCode;
        private ComboBox _cmbIsCstCode;
        private ComboBox _cmbIsClassificationCode;
        private Entry _entryIbsStateTaxRate;
        private Entry _entryIbsMunicipalTaxRate;
        private Entry _entryCbsFederalTaxRate;
        private Entry _entryIsFederalTaxRate;

        /// <summary>
        /// Starts false. Together with reloadFlag and _isLoadingItem, it is one of three bool state
        /// flags on the window.
        /// </summary>
        private bool _duplicateFlag;
        private ComboBox comboShowStockWarning;
        private Label labelAllowNegativeStock;
        private ComboBox comboAllowNegativeStock;
        private Label labelVisibleOnFamiX;
        /// <summary>
        /// Each visibility setting is a Label paired with a plain Gtk.ComboBox, and there are seven
        /// such pairs.
        /// </summary>
        private ComboBox comboVisibleOnFamiX;
        private Label labelVisibleOnAutoPLU;
        private ComboBox comboVisibleOnAutoPLU;
        private Label labelVisibleOnDelivery;
        private ComboBox comboVisibleOnDelivery;
        private Label labelVisibleOnFamiN;
        private ComboBox comboVisibleOnFamiN;
        private Label labelVisibleOnMobile;
        private ComboBox comboVisibleOnMobile;
        private Label labelVisibleOnOnlineShop;
        private ComboBox comboVisibleOnOnlineShop;
        private Label labelVisibleOnDigitalMenu;
        private ComboBox comboVisibleOnDigitalMenu;
        private ButtonConfigWT _itemSettings;
        private ItemDisplaySettings _itemDisplaySettings;
        private XDctrButtonWT btTranslations;
        /// <summary>
        /// Starts false until set by other members of the class.
        /// </summary>
        private bool _isLoadingItem;
        private List<ItemBE> _localItemList;
        private List<BatchType> _batchList;
        private List<SerialNumberType> _serialTypeNumberList;
        private XDctrNumbersWT txtProductionPrinter;

        private DataGridList<ItemSerialNumberStock> _serialNumberStockGridList;
        private DataGridList<ItemBatchStock> _batchStockGridList;
        private XDctrButtonWT _batchStockBtTraceability;
        private XDctrButtonWT _serialNumberStockBtTraceability;
        /// <summary>
        /// The type is written in full because RalnoRa.Entities.Brazil is not among this file's
        /// using directives.
        /// </summary>
        private List<RalnoRa.Entities.Brazil.CestBE> _currentCestList;

        /// <summary>
        /// These public const values are compile-time constants and are inlined into any assembly
        /// that reads them. Changing one means recompiling those callers as well as this one.
        /// </summary>
        public const int BrazilFiscalComboBoxWidth = 400;
        public const int BrazilFiscalLabelWidth = 130;
        public const int BrazilFiscalFrameWidth = 900;
        /// <summary>
        /// All four Brazil fiscal constants are ints, so any layout code that uses them gets
        /// whole-pixel values.
        /// </summary>
        public const int BrazilFiscalDefaultPadding = 3;

        /// <summary>
        /// A public const string is inlined into callers just like the int constants above, so a
        /// changed text needs a rebuild of every assembly that reads it.
        /// </summary>
        public const string BrazilFiscalDefaultComboBoxText = "-- Selecione --";

        //Attributes
        private HBox _hboxAttributes;
        /// <summary>
        /// The attributes section keeps two HBox containers, each with its own XDctrButtonWT
        /// button.
        /// </summary>
        private XDctrButtonWT _btAttributesManager;
        private HBox _hboxAttributesPrices;
        private XDctrButtonWT _btAttributesValuesPrices;

        // Availability checkboxes
        private CheckButton checkBoxAvailability1;
        /// <summary>
        /// Three availability check buttons, numbered 1 to 3, are declared as separate fields
        /// rather than as an array.
        /// </summary>
        private CheckButton checkBoxAvailability2;
        private CheckButton checkBoxAvailability3;

        /// <summary>
        /// An int that starts at 0 until it is assigned.
        /// </summary>
        private int oldType;

        /// <summary>
        /// Dialog resolves to Gtk.Dialog. The field stays null until it is assigned.
        /// </summary>
        Dialog dialog;

    }
}
