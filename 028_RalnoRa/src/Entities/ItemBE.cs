/*
 * Holds one sale item's data as plain fields behind properties: names, five price lines with net
 * and retail values, tax ids, stock settings, printer flags, and composite and contract settings,
 * with attributes that drive list, detail and import display. Several getters look things up in
 * GlobalVars lists on every read (item groups, barcodes, tax codes, the active currency), so those
 * lists must be loaded before such properties are read, and the results follow later changes to
 * the lists. A few setters apply rules on write: short names are cut to 20 characters, a barcode
 * type other than 4 clears the attribute mask, and a positive unit of sale pulls a unit from the
 * global unit list. NetPrice and RetailPrice pick a price line by number. ToMaximaPLU turns the
 * item, plus a section, price line, tax and discount chosen by the caller, into a MaximaPLU
 * record, using SetOfferPrice for the discounted price.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using RalnoRa.Utils;
using RalnoRa.Business;


namespace RalnoRa.Entities
{
    [ClassTranslation(900, 32021), DescriptionField("Description"), UniqueKeyId(new string[] { "KeyId" }, null)]
    public partial class ItemBE : ExtendableObject
    {
        // Sets the defaults a new item starts with: the three grouping flags, AskingPrice and
        // VisibleOnFamiN are true, the integer visibility fields and KerbWeight are 0, and a
        // composite needs one component. Fields not named here keep the language defaults, so
        // CreationDate stays DateTime.MinValue until it is assigned.
        public ItemBE()
        {
            // The attribute info object is created here with this item passed in, because a field
            // initializer cannot refer to this. The null initializer on the field runs first, and
            // AttributeInfo has no setter, so this is the only assignment.
            this._attributeInfo = new ItemAttributeInfo(this);
            // SyncStamp starts as local time at construction, not UTC, and each instance keeps its
            // own moment until the SyncStamp setter replaces it.
            this._syncStamp = System.DateTime.Now;
            this._groupOnAccount = true;
            this._groupOnOrders = true;
            this._groupOnKitchen = true;
            this._askingPrice = true;
            this._visibleOnFamiN = true;
            this._visibleOnFamiX = 0;
            this._visibleOnMobile = 0;
            this._visibleOnAutoPLU = 0;
            this._visibleOnDelivery = 0;
            this._kerbWeight = 0;
            // A composite starts out needing one component; the property setter accepts any int
            // afterwards.
            this._compositeNeededComponents = 1;
        }

        private int _id;
        // Text key of the item; AlternativeBarcodes matches barcode rows against it ignoring case.
        private string _keyId;
        // Group number. BaseGroup and ItemGroup resolve it against GlobalVars.GlobalListItemGroups
        // on every read, and ToMaximaPLU writes it as the PLU family.
        private int _groupId;
        private string _description;
        private string _shortName1;
        private string _shortName2;
        private string _shortName3;
        private string _shortName4;
        private string _shortName5;
        private string _barcode;
        private decimal _retailPrice1;
        private decimal _retailPrice2;
        private decimal _retailPrice3;
        private decimal _retailPrice4;
        private decimal _retailPrice5;
        // Tax ids. Only _tax1 is looked up by TaxCodeDescriptionHolder.
        private int _tax1;
        private int _tax2;
        private int _tax3;
        private int _tax4;
        private int _tax5;
        private int _itemType;
        private int _unitOfSale;
        private decimal _currentStock;
        private decimal _warningStock;
        private string _replacementItem;
        private int _productionWarehouse;
        private decimal _saleComission;
        private decimal _maxDiscount;
        private int _ordersPrintingOrder;
        private int _documentsPrintingOrder;
        private bool _replacementReportsIncluded;
        private bool _printer1;
        private bool _printer2;
        private bool _printer3;
        private bool _printer4;
        private bool _printer5;
        private bool _printer6;
        private bool _printer7;
        private bool _printer8;
        private bool _printer9;
        private bool _printer10;
        private bool _printer11;
        private bool _printer12;
        private bool _printer13;
        private bool _printer14;
        private bool _printer15;
        private bool _printer16;
        private bool _printer17;
        private bool _printer18;
        private bool _printer19;
        private bool _printer20;
        private int _remote1;
        private int _remote2;
        private int _remote3;
        private int _remote4;
        private int _remote5;
        private bool _stockControl;
        private decimal _calories;
        private decimal _proteins;
        private decimal _fats;
        private decimal _carbonHydrates;
        private string _image;
        private string _video;
        private string _extraDescription;
        private bool _requiresQuantity;
        private bool _quantityFromBalance;
        // Writing through BarcodeType with any value other than 4 zeroes _barcodeAttributeMaskId.
        private int _barcodeType;
        private int _barcodeAttributeMaskId;
        private decimal _packQuantityHolder;
        private decimal _packPriceHolder;
        private bool _serviceTxAuto;
        private bool _groupOnOrders;
        private decimal _purchasePrice;
        private bool _localPrinting;
        private bool _groupOnKitchen;
        private bool _askingPrice;
        private bool _notMinConsumption;
        private decimal _preparationTime;
        private System.DateTime _syncStamp;
        private bool _groupOnAccount;
        private decimal _kerbWeight;
        private decimal _fixedWeight;
        private bool _showComplements;
        private int _capacityUnit;
        private decimal _capacity;
        private bool _followItem;
        private string _unitOfSaleShortName;
        private decimal _netPrice1;
        private decimal _netPrice2;
        private decimal _netPrice3;
        private decimal _netPrice4;
        private decimal _netPrice5;
        private decimal _purchaseNetPrice;
        // An empty Guid means no picture, and Picture then returns null.
        private System.Guid _pictureId;
        private System.Guid _thumbId;
        private bool _discontinued;
        private decimal _commission;
        // Filled with a new Guid by the SchedulerResource getter the first time it is read while
        // still empty.
        private System.Guid _schedulerResource;
        private int _maxQuantityFractionated;
        private int _stockType;
        private int _minimumStockWarning;
        private int _negativeStockPermission;
        private string _warningMessage;
        private DateTime _creationDate;
        private decimal _marginRef1;
        private decimal _marginRef2;
        private decimal _marginRef3;
        private decimal _marginRef4;
        private decimal _marginRef5;
        private decimal _averageCostPrice;
        private bool _isSchedulerResource;
        private int _firstIntervalTime;
        private int _secondIntervalTime;
        private int _firstIntervalPriceLine;
        private int _secondIntervalPriceLine;
        private int _ncmCode;
        private int _ncmRegion;
        private int _cestCode;
        /**
         * Fields added to simplify the integration with Brasil NFe
         **/
        private int _IcmsCode;
        private decimal _IcmsTax;
        private int _PisInCode;
        private decimal _PisInTax;
        private int _PisOutCode;
        private decimal _PisOutTax;
        private int _CofinsInCode;
        private decimal _CofinsInTax;
        private int _CofinsOutCode;
        private decimal _CofinsOutTax;
        private int _IpiCode;
        private decimal _IpiTax;
        private bool _taxOverProfit;
        private int _Cfop;
        // Set either directly through ItemUnit or by the UnitOfSale setter, which stores what
        // Clone() returns for the matching global unit rather than the list entry itself.
        // UnitOfSaleShortName falls back to its ShortName.
        private ItemUnitBE _saleUnit;
        private decimal _measure1;
        private decimal _measure2;
        private decimal _measure3;
        private decimal _ecoTaxValue;
        private string _formula;
        // Starts as a new instance, so ExtraInfo is non-null on a fresh item until the setter
        // replaces it.
        private ItemsExtraFieldsBE _extraInfo = new ItemsExtraFieldsBE();
        private int _visibleOnFamiX;
        private bool _visibleOnFamiN;
        private int _visibleOnAutoPLU;
        // Starts as ItemQuantityCalcMode.Default through this initializer, independent of the
        // constructor.
        private ItemQuantityCalcMode _quantityCalcMode = ItemQuantityCalcMode.Default;
        private int _visibleOnDelivery;
        private int _visibleOnMobile;
        private int _alternativeTaxId;
        private int _plu;
        private int _productionPrinter;
        // Starts empty, so CategoriesHolder yields an empty string on a new item. Entries are
        // keyed by int and shown by their Description.
        private Dictionary<int, ItemCategories> _categories = new Dictionary<int, ItemCategories>();
        private ItemAttributeInfo _attributeInfo = null;
        // Null means no serial number type, which SerialNumberTypeId reports as 0.
        private SerialNumberType _serialNumberType = null;
        /*
         * 4.Configurações adicionais de item Composto
         **/
        private CompositeType _compositeType;
        private CompositePriceType _compositePriceType;
        private CompositeDetailsPriceType _compositeDetailsPriceType;
        private bool _closedComposite;
        private bool _excludeDetailOnDocs;
        private int _compositeNeededComponents;
        //contratos e alertas
        private PeriodicityUnity _expireTimeUnit = PeriodicityUnity.Daily;
        private int _expireTime;
        //alert config
        private decimal _maxValue;
        private bool _taxInclude;

        [Browsable(false)]
        public int Id { get { return _id; } set { _id = value; } }
        // AlternativeBarcodes compares barcode rows with this key using
        // InvariantCultureIgnoreCase, so a key of "ab1" picks up rows stored as "AB1".
        [SwiftImportField(true), ColumnWidth(150), BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InDetail), DisplayNameLocalized(31311)]
        public string KeyId { get { return _keyId; } set { _keyId = value; } }
        [ColumnWidth(230), BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InDetail), SwiftImportField(false), DisplayNameLocalized(31314)]
        public string Description { get { return _description; } set { _description = value; } }
        [JsonIgnore, DisplayNameLocalized(37743), BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public ItemGroupBE BaseGroup
        {
            // Looks the group up in GlobalVars.GlobalListItemGroups on each read and returns what
            // that group's BaseGroup() gives. The result is null when no group in the list has Id
            // equal to _groupId. The list must be assigned before reading, as FirstOrDefault
            // throws on a null source; JsonIgnore keeps this derived value out of Json.NET output.
            get
            {
                ItemGroupBE g = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == _groupId);
                if (g != null)
                    return g.BaseGroup();
                return null;
            }
        }
        [JsonIgnore, BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InDetail | BrowsableFlagTypes.CollectionTableHide), DisplayNameLocalized(30130)]
        public ItemGroupBE ItemGroup
        {
            get
            {
                // Same lookup as BaseGroup, but it returns the matched group itself, or null when
                // none matches. JsonIgnore means only GroupId is serialized for the group link.
                ItemGroupBE g = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == _groupId);
                if (g != null)
                    return g;
                return null;
            }
        }
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InDetail), DisplayNameLocalized(31315), ColumnWidth(150), SwiftImportField(false)]
        public string ShortName1
        {
            get
            {
                return _shortName1;
            }
            set
            {
                // Stores the value, then cuts anything longer than 20 characters to its first 20;
                // null and empty values are kept as given. A 26-character name is stored as its
                // first 20 characters, and reading it back returns the shortened text, not the
                // input.
                _shortName1 = value;
                if (!string.IsNullOrEmpty(_shortName1) && _shortName1.Length > 20)
                    _shortName1 = _shortName1.Substring(0, 20);
            }
        }
        [DisplayNameLocalized(31316)]
        public string ShortName2
        {
            get
            {
                return _shortName2;
            }
            set
            {
                // Same 20-character cut as ShortName1.
                _shortName2 = value;
                if (!string.IsNullOrEmpty(_shortName2) && _shortName2.Length > 20)
                    _shortName2 = _shortName2.Substring(0, 20);
            }
        }
        [DisplayNameLocalized(31317)]
        public string ShortName3
        {
            get
            {
                return _shortName3;
            }
            set
            {
                // Same 20-character cut as ShortName1.
                _shortName3 = value;
                if (!string.IsNullOrEmpty(_shortName3) && _shortName3.Length > 20)
                    _shortName3 = _shortName3.Substring(0, 20);
            }
        }
        [DisplayNameLocalized(31318)]
        public string ShortName4
        {
            get
            {
                return _shortName4;
            }
            set
            {
                // Same 20-character cut as ShortName1.
                _shortName4 = value;
                if (!string.IsNullOrEmpty(_shortName4) && _shortName4.Length > 20)
                    _shortName4 = _shortName4.Substring(0, 20);
            }
        }
        [DisplayNameLocalized(31319)]
        public string ShortName5
        {
            get
            {
                return _shortName5;
            }
            set
            {
                // Same 20-character cut as ShortName1.
                _shortName5 = value;
                if (!string.IsNullOrEmpty(_shortName5) && _shortName5.Length > 20)
                    _shortName5 = _shortName5.Substring(0, 20);
            }
        }
        // Neither BaseGroup nor ItemGroup caches its result, so a new GroupId changes what they
        // return on their next read.
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InDetail), DisplayNameLocalized(31350), SwiftImportField(false), FamilyCellTemplate]
        public int GroupId { get { return _groupId; } set { _groupId = value; } }
        [DisplayNameLocalized(31344), BrowsableFlags(BrowsableFlagTypes.InLists), EnumCellTemplate(typeof(ItemType), false, true)]
        public int ItemType { get { return _itemType; } set { _itemType = value; } }
        [DisplayNameLocalized(31341), Browsable(true), BrowsableFlags(BrowsableFlagTypes.InLists), EntityModelIgnore]
        public string Barcode { get { return _barcode; } set { _barcode = value; } }
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.DefaultNotVisible), DisplayNameLocalized(38487)]
        public string AlternativeBarcodes
        {
            get
            {
                // Scans GlobalVars.GlobalListItemBarcodeBE on each read for rows whose ItemKeyId
                // equals KeyId ignoring case, and joins their barcodes, each followed by a
                // semicolon. Rows "111" and "222" give "111;222;" with the trailing separator, and
                // no rows give an empty string.
                List<ItemBarcodeBE> barcodes = GlobalVars.GlobalListItemBarcodeBE.FindAll(x => x.ItemKeyId.Equals(KeyId, StringComparison.InvariantCultureIgnoreCase));
                string result = string.Empty;
                for (int i = 0; i < barcodes.Count; i++)
                {
                    result += barcodes[i].Barcode + ";";
                }
                return result;
            }
        }
        [BrowsableFlags(BrowsableFlagTypes.InLists), DisplayNameLocalized(31353), BarcodeTypeCellTemplate]
        public int BarcodeType
        {
            get { return _barcodeType; }
            set
            {
                // Stores the type first, then clears the attribute mask for every type except 4.
                // Assigning BarcodeAttributeMaskId before a BarcodeType other than 4 therefore
                // loses the mask, while setting type 4 keeps whatever mask is present.
                _barcodeType = value;
                if (_barcodeType != 4)
                    _barcodeAttributeMaskId = 0;
            }
        }
        // The setter does no check against BarcodeType; only writes to BarcodeType reset this
        // value.
        [BarcodeTypeCellTemplate, BrowsableFlags(BrowsableFlagTypes.InLists), DisplayNameLocalized(31353)]
        public int BarcodeAttributeMaskId { get { return _barcodeAttributeMaskId; } set { _barcodeAttributeMaskId = value; } }
        // Tax1 is the id that TaxCodeDescriptionHolder describes; Tax2 to Tax5 have no derived
        // display.
        [TaxCellTemplate, BrowsableFlags(BrowsableFlagTypes.InLists), DisplayNameLocalized(31343)]
        public int Tax1 { get { return _tax1; } set { _tax1 = value; } }
        public int Tax2 { get { return _tax2; } set { _tax2 = value; } }
        public int Tax3 { get { return _tax3; } set { _tax3 = value; } }
        public int Tax4 { get { return _tax4; } set { _tax4 = value; } }
        public int Tax5 { get { return _tax5; } set { _tax5 = value; } }
        [BrowsableFlags(BrowsableFlagTypes.InLists), PermissionKey("ItemViewModel.ViewCostPrice"), AmountCellTemplate(true), DisplayNameLocalized(31349)]
        public decimal PurchaseNetPrice { get { return _purchaseNetPrice; } set { _purchaseNetPrice = value; } }
        [DisplayNameLocalized(31347), AmountCellTemplate(true), PermissionKey("ItemViewModel.ViewCostPrice"), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public decimal PurchasePrice { get { return _purchasePrice; } set { _purchasePrice = value; } }
        [DisplayNameLocalized(31348), BrowsableFlags(BrowsableFlagTypes.InLists), AmountCellTemplate(true)]
        public decimal NetPrice1 { get { return _netPrice1; } set { _netPrice1 = value; } }
        public decimal NetPrice2 { get { return _netPrice2; } set { _netPrice2 = value; } }
        public decimal NetPrice3 { get { return _netPrice3; } set { _netPrice3 = value; } }
        public decimal NetPrice4 { get { return _netPrice4; } set { _netPrice4 = value; } }
        public decimal NetPrice5 { get { return _netPrice5; } set { _netPrice5 = value; } }
        /// <summary>
        /// Retorna o preço associado ao id da pricelist especificada
        /// </summary>
        /// <param name="priceLineId">0 = Preço de Compra (Purchasse Price), 1= Preão 1, 2 = Preço 2</param>
        public decimal NetPrice(int priceLineId)
        {

            switch (priceLineId)
            {
                case 0:
                    return _purchaseNetPrice;
                case 1:
                    return _netPrice1;
                case 2:
                    return _netPrice2;
                case 3:
                    return _netPrice3;
                case 4:
                    return _netPrice4;
                case 5:
                    return _netPrice5;
                default:
                    return _netPrice1;
            }
        }
        /// <summary>
        /// Retorna o preço associado ao id da pricelist especificada
        /// </summary>
        /// <param name="priceLineId">0 = Preço de Compra (Purchasse Price), 1= Preão 1, 2 = Preço 2</param>
        public decimal RetailPrice(int priceLineId)
        {

            // Same numbering as NetPrice but over gross values: 0 gives PurchasePrice, 1 to 5 the
            // retail prices, and any other number RetailPrice1. RetailPrice(-1) therefore returns
            // _retailPrice1.
            switch (priceLineId)
            {
                case 0:
                    return _purchasePrice;
                case 1:
                    return _retailPrice1;
                case 2:
                    return _retailPrice2;
                case 3:
                    return _retailPrice3;
                case 4:
                    return _retailPrice4;
                case 5:
                    return _retailPrice5;
                default:
                    return _retailPrice1;
            }
        }
        // The campaign values are auto-properties with no link to the price fields or to NetPrice
        // and RetailPrice, so setting them leaves the price lines unchanged. The two campaign
        // dates default to DateTime.MinValue.
        [Browsable(true), BrowsableFlags(BrowsableFlagTypes.IgnoreInList), AmountCellTemplate(true)]
        public decimal CampaignNetPrice { get; set; }
        [Browsable(true), BrowsableFlags(BrowsableFlagTypes.IgnoreInList), AmountCellTemplate(true)]
        public decimal CampaignRetailPrice { get; set; }
        [Browsable(true), BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public decimal CampaignDiscount { get; set; }
        [Browsable(true), BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime CampaignStartDate { get; set; }
        [Browsable(true), BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public DateTime CampaignFinishDate { get; set; }
        [Browsable(true), BrowsableFlags(BrowsableFlagTypes.InLists), AmountCellTemplate(true), DisplayNameLocalized(31342)]
        public decimal RetailPrice1 { get { return _retailPrice1; } set { _retailPrice1 = value; } }
        // Formats price 1 with the N2 standard format, so the current culture supplies the group
        // and decimal separators: 1234.5 shows as 1,234.50 under an English culture.
        public string RetailPrice1Holder { get { return _retailPrice1.ToString("N2"); } }
        public decimal RetailPrice2 { get { return _retailPrice2; } set { _retailPrice2 = value; } }
        public decimal RetailPrice3 { get { return _retailPrice3; } set { _retailPrice3 = value; } }
        public decimal RetailPrice4 { get { return _retailPrice4; } set { _retailPrice4 = value; } }
        public decimal RetailPrice5 { get { return _retailPrice5; } set { _retailPrice5 = value; } }
        [BrowsableFlags(BrowsableFlagTypes.InLists), DisplayNameLocalized(31345), UnitOfSaleItemCellTemplate]
        public int UnitOfSale
        {
            get { return _unitOfSale;}
            set { 
                    // Stores the id, then for positive ids puts the Clone() of the matching unit
                    // from GlobalVars.GlobalListItemUnit into _saleUnit. Zero, negative or
                    // unmatched ids leave _saleUnit as it was, so a unit set earlier through
                    // ItemUnit or an earlier id survives. A positive id needs the global unit list
                    // to be assigned.
                    _unitOfSale = value;
                    if (_unitOfSale > 0)
                    {
                        ItemUnitBE itemUnit = GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == _unitOfSale);
                        if (itemUnit != null)
                            _saleUnit = itemUnit.Clone();
                    }
            }
        }
        [BrowsableFlags(BrowsableFlagTypes.InLists), DisplayNameLocalized(31351)]
        public decimal Capacity { get { return _capacity; } set { _capacity = value; } }
        [BrowsableFlags(BrowsableFlagTypes.InLists), UnitOfSaleItemCellTemplate, DisplayNameLocalized(31352)]
        public int CapacityUnit { get { return _capacityUnit; } set { _capacityUnit = value; } }
        [DisplayNameLocalized(31346), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string ExtraDescription { get { return _extraDescription; } set { _extraDescription = value; } }
        public string UnitOfSaleShortName
        {
            get
            {
                // An explicitly set short name wins. When it is null or empty and a sale unit
                // exists, the unit's ShortName is returned; otherwise the stored null or empty
                // value is returned.
                if (string.IsNullOrEmpty(_unitOfSaleShortName) && _saleUnit != null && _saleUnit != null)
                    return _saleUnit.ShortName;
                return _unitOfSaleShortName;
            }
            set
            {
                _unitOfSaleShortName = value;
            }
        }
        // Setting ItemUnit directly does not update UnitOfSale, so the id and the unit object can
        // differ until UnitOfSale is written again with a positive id.
        public ItemUnitBE ItemUnit { get { return _saleUnit; } set { _saleUnit = value; } }
        [DisplayNameLocalized(35201), QuantityCellTemplate, EntityModelIgnore]
        public decimal CurrentStock { get { return _currentStock; } set { _currentStock = value; } }
        public decimal WarningStock { get { return _warningStock; } set { _warningStock = value; } }
        public string ReplacementItem { get { return _replacementItem; } set { _replacementItem = value; } }
        public int ProductionWarehouse { get { return _productionWarehouse; } set { _productionWarehouse = value; } }
        public decimal SaleComission { get { return _saleComission; } set { _saleComission = value; } }
        public decimal MaxDiscount { get { return _maxDiscount; } set { _maxDiscount = value; } }
        public int OrdersPrintingOrder { get { return _ordersPrintingOrder; } set { _ordersPrintingOrder = value; } }
        public int DocumentsPrintingOrder { get { return _documentsPrintingOrder; } set { _documentsPrintingOrder = value; } }
        public bool ReplacementReportsIncluded { get { return _replacementReportsIncluded; } set { _replacementReportsIncluded = value; } }
        public bool Printer1 { get { return _printer1; } set { _printer1 = value; } }
        public bool Printer2 { get { return _printer2; } set { _printer2 = value; } }
        public bool Printer3 { get { return _printer3; } set { _printer3 = value; } }
        public bool Printer4 { get { return _printer4; } set { _printer4 = value; } }
        public bool Printer5 { get { return _printer5; } set { _printer5 = value; } }
        public bool Printer6 { get { return _printer6; } set { _printer6 = value; } }
        public bool Printer7 { get { return _printer7; } set { _printer7 = value; } }
        public bool Printer8 { get { return _printer8; } set { _printer8 = value; } }
        public bool Printer9 { get { return _printer9; } set { _printer9 = value; } }
        public bool Printer10 { get { return _printer10; } set { _printer10 = value; } }
        public bool Printer11 { get { return _printer11; } set { _printer11 = value; } }
        public bool Printer12 { get { return _printer12; } set { _printer12 = value; } }

        public bool Printer13 { get { return _printer13; } set { _printer13 = value; } }
        public bool Printer14 { get { return _printer14; } set { _printer14 = value; } }
        public bool Printer15 { get { return _printer15; } set { _printer15 = value; } }
        public bool Printer16 { get { return _printer16; } set { _printer16 = value; } }
        public bool Printer17 { get { return _printer17; } set { _printer17 = value; } }
        public bool Printer18 { get { return _printer18; } set { _printer18 = value; } }
        public bool Printer19 { get { return _printer19; } set { _printer19 = value; } }
        public bool Printer20 { get { return _printer20; } set { _printer20 = value; } }

        public int Remote1 { get { return _remote1; } set { _remote1 = value; } }
        public int Remote2 { get { return _remote2; } set { _remote2 = value; } }
        public int Remote3 { get { return _remote3; } set { _remote3 = value; } }
        public int Remote4 { get { return _remote4; } set { _remote4 = value; } }
        public int Remote5 { get { return _remote5; } set { _remote5 = value; } }
        public bool StockControl { get { return _stockControl; } set { _stockControl = value; } }
        public decimal Calories { get { return _calories; } set { _calories = value; } }
        public decimal Proteins { get { return _proteins; } set { _proteins = value; } }
        public decimal Fats { get { return _fats; } set { _fats = value; } }
        public decimal CarbonHydrates { get { return _carbonHydrates; } set { _carbonHydrates = value; } }
        public string Image { get { return _image; } set { _image = value; } }
        public string ImageTag
        {
            get
            {
                // Replaces the <<PATHTAG>> placeholder in the stored path with IniFile.PathTAG on
                // each read. The stored Image keeps the placeholder, and a null or empty path
                // comes back unchanged. A path "<<PATHTAG>>img/a.png" becomes PathTAG followed by
                // "img/a.png".
                if (!string.IsNullOrEmpty(_image))
                    return _image.Replace("<<PATHTAG>>", RalnoRa.Utils.IniFile.PathTAG);
                return _image;
            }
        }
        public string Video { get { return _video; } set { _video = value; } }
        public string VideoTag
        {
            get
            {
                // Same placeholder expansion as ImageTag, applied to the stored video path.
                if (!string.IsNullOrEmpty(_video))
                    return _video.Replace("<<PATHTAG>>", RalnoRa.Utils.IniFile.PathTAG);
                return _video;
            }
        }
        public bool RequiresQuantity { get { return _requiresQuantity; } set { _requiresQuantity = value; } }
        public bool QuantityFromBalance { get { return _quantityFromBalance; } set { _quantityFromBalance = value; } }
        public decimal PackQuantityHolder { get { return _packQuantityHolder; } set { _packQuantityHolder = value; } }
        public decimal PackPriceHolder { get { return _packPriceHolder; } set { _packPriceHolder = value; } }
        public bool ServiceTxAuto { get { return _serviceTxAuto; } set { _serviceTxAuto = value; } }
        public bool GroupOnOrders { get { return _groupOnOrders; } set { _groupOnOrders = value; } }
        public bool LocalPrinting { get { return _localPrinting; } set { _localPrinting = value; } }
        public bool GroupOnKitchen { get { return _groupOnKitchen; } set { _groupOnKitchen = value; } }
        public bool AskingPrice { get { return _askingPrice; } set { _askingPrice = value; } }
        public bool NotMinConsumption { get { return _notMinConsumption; } set { _notMinConsumption = value; } }
        public decimal PreparationTime { get { return _preparationTime; } set { _preparationTime = value; } }
        public string RetailPrice1ActualCurrency
        {
            get
            {
                // Converts price 1 with Localization.GetActualConvertionValue and the active
                // currency's EuroConvertionRate, then formats it with two decimals. The symbol
                // goes after the number when SymbolPosition is 1 and before it for any other
                // value: a converted 3.5 with symbol "€" gives "3.50€" or "€3.50". The "0.00"
                // format uses the current culture's decimal separator.
                if (GlobalVars.GlobalActualCurrency.SymbolPosition == 1)
                {
                    return Localization.GetActualConvertionValue(_retailPrice1, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                }
                return GlobalVars.GlobalActualCurrency.Symbol + Localization.GetActualConvertionValue(_retailPrice1, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00");
            }
        }
        public string RetailPrice2ActualCurrency
        {
            get
            {
                // Same conversion and symbol placement as RetailPrice1ActualCurrency, applied to
                // price 2.
                if (GlobalVars.GlobalActualCurrency.SymbolPosition == 1)
                {
                    return Localization.GetActualConvertionValue(_retailPrice2, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                }
                return GlobalVars.GlobalActualCurrency.Symbol + Localization.GetActualConvertionValue(_retailPrice2, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00");
            }
        }
        public string RetailPrice3ActualCurrency
        {
            get
            {
                // Same conversion and symbol placement as RetailPrice1ActualCurrency, applied to
                // price 3.
                if (GlobalVars.GlobalActualCurrency.SymbolPosition == 1)
                {
                    return Localization.GetActualConvertionValue(_retailPrice3, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                }
                return GlobalVars.GlobalActualCurrency.Symbol + Localization.GetActualConvertionValue(_retailPrice3, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00");
            }
        }
        public string RetailPrice4ActualCurrency
        {
            get
            {
                // Same conversion and symbol placement as RetailPrice1ActualCurrency, applied to
                // price 4.
                if (GlobalVars.GlobalActualCurrency.SymbolPosition == 1)
                {
                    return Localization.GetActualConvertionValue(_retailPrice4, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                }
                return GlobalVars.GlobalActualCurrency.Symbol + Localization.GetActualConvertionValue(_retailPrice4, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00");
            }
        }
        public string RetailPrice5ActualCurrency
        {
            get
            {
                // Same conversion and symbol placement as RetailPrice1ActualCurrency, applied to
                // price 5.
                if (GlobalVars.GlobalActualCurrency.SymbolPosition == 1)
                {
                    return Localization.GetActualConvertionValue(_retailPrice5, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                }
                return GlobalVars.GlobalActualCurrency.Symbol + Localization.GetActualConvertionValue(_retailPrice5, GlobalVars.GlobalActualCurrency.EuroConvertionRate).ToString("0.00");
            }
        }
        public System.DateTime SyncStamp { get { return _syncStamp; } set { _syncStamp = value; } }
        public bool GroupOnAccount { get { return _groupOnAccount; } set { _groupOnAccount = value; } }
        public decimal KerbWeight { get { return _kerbWeight; } set { _kerbWeight = value; } }
        public decimal FixedWeight { get { return _fixedWeight; } set { _fixedWeight = value; } }
        public bool ShowComplements { get { return _showComplements; } set { _showComplements = value; } }
        public bool FollowItem { get { return _followItem; } set { _followItem = value; } }
        [EntityModelIgnore, Browsable(false)]
        public System.Guid PictureId { get { return _pictureId; } set { _pictureId = value; } }
        // Returns null for an empty PictureId. Otherwise each read builds a new
        // PictureResourceManager and calls GetBitmap again, so repeated reads repeat the work and
        // each returns whatever that call produces.
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public System.Drawing.Bitmap Picture { get { if (!object.Equals(_pictureId, Guid.Empty)) return new PictureResourceManager().GetBitmap(_pictureId); return null; } }
        [EntityModelIgnore, Browsable(false)]
        public System.Guid ThumbId { get { return _thumbId; } set { _thumbId = value; } }
        public bool Discontinued { get { return _discontinued; } set { _discontinued = value; } }
        [DisplayNameLocalized(31246)]
        public decimal Commission { get { return _commission; } set { _commission = value; } }
        [Browsable(false)]
        public System.Guid SchedulerResource
        {
            get
            {
                // Reading assigns a new Guid when the stored value is empty and keeps it, so the
                // first read fixes the id and later reads return it. A read therefore changes
                // state: an item copied with Clone before that first read gets its own new Guid on
                // its own first read, while a copy made afterwards holds the same value.
                if (_schedulerResource == Guid.Empty)
                {
                    _schedulerResource = Guid.NewGuid();
                }
                return _schedulerResource;
            }
            set
            {
                _schedulerResource = value;
            }
        }
        public int NcmCode { get { return _ncmCode; } set { _ncmCode = value; } }
        public int NcmRegion { get { return _ncmRegion; } set { _ncmRegion = value; } }
        public int CestCode { get { return _cestCode; } set { _cestCode = value; } }

       public ComplementType ComplementTypeHolder { get; set; }
        public int MaxQuantityFractionated { get { return _maxQuantityFractionated; } set { _maxQuantityFractionated = value; } }
        public int StockType { get { return _stockType; } set { _stockType = value; } }
        public int MinimumStockWarning { get { return _minimumStockWarning; } set { _minimumStockWarning = value; } }
        public int NegativeStockPermission { get { return _negativeStockPermission; } set { _negativeStockPermission = value; } }
        public string WarningMessage { get { return _warningMessage; } set { _warningMessage = value; } }
        // The constructor does not set this, so a new item reports DateTime.MinValue until it is
        // assigned.
        [EntityModelIgnore]
        public DateTime CreationDate { get { return _creationDate; } set { _creationDate = value; } }
        // MarginRef1 to MarginRef5 and AverageCostPrice share the cost-price PermissionKey with
        // the purchase prices. Here they are stored values, not computed from the prices.
        [PermissionKey("ItemViewModel.ViewCostPrice")]
        public decimal MarginRef1 { get { return _marginRef1; } set { _marginRef1 = value; } }
        [PermissionKey("ItemViewModel.ViewCostPrice")]
        public decimal MarginRef2 { get { return _marginRef2; } set { _marginRef2 = value; } }
        [PermissionKey("ItemViewModel.ViewCostPrice")]
        public decimal MarginRef3 { get { return _marginRef3; } set { _marginRef3 = value; } }
        [PermissionKey("ItemViewModel.ViewCostPrice")]
        public decimal MarginRef4 { get { return _marginRef4; } set { _marginRef4 = value; } }
        [PermissionKey("ItemViewModel.ViewCostPrice")]
        public decimal MarginRef5 { get { return _marginRef5; } set { _marginRef5 = value; } }
        [PermissionKey("ItemViewModel.ViewCostPrice")]
        public decimal AverageCostPrice { get { return _averageCostPrice; } set { _averageCostPrice = value; } }
        public bool IsSchedulerResource { get { return _isSchedulerResource; } set { _isSchedulerResource = value; } }

        /// <summary>
        /// Define o modo de alteração da quantidade do item durante a escolha 
        /// </summary>
        public ItemQuantityCalcMode QuantityCalcMode { get { return _quantityCalcMode; } set { _quantityCalcMode = value; } }

        public int FirstIntervalTime { get { return _firstIntervalTime; } set { _firstIntervalTime = value; } }
        public int SecondIntervalTime { get { return _secondIntervalTime; } set { _secondIntervalTime = value; } }
        public int FirstIntervalPriceLine { get { return _firstIntervalPriceLine; } set { _firstIntervalPriceLine = value; } }
        public int SecondIntervalPriceLine { get { return _secondIntervalPriceLine; } set { _secondIntervalPriceLine = value; } }
        /**
         * Simplifies the integration with Brasil NFe
         **/
        public int IcmsCode { get { return _IcmsCode; } set { _IcmsCode = value; } }
        public decimal IcmsTax { get { return _IcmsTax; } set { _IcmsTax = value; } }
        public int PisInCode { get { return _PisInCode; } set { _PisInCode = value; } }
        public decimal PisInTax { get { return _PisInTax; } set { _PisInTax = value; } }
        public int PisOutCode { get { return _PisOutCode; } set { _PisOutCode = value; } }
        public decimal PisOutTax { get { return _PisOutTax; } set { _PisOutTax = value; } }
        public int CofinsInCode { get { return _CofinsInCode; } set { _CofinsInCode = value; } }
        public decimal CofinsInTax { get { return _CofinsInTax; } set { _CofinsInTax = value; } }
        public int CofinsOutCode { get { return _CofinsOutCode; } set { _CofinsOutCode = value; } }
        public decimal CofinsOutTax { get { return _CofinsOutTax; } set { _CofinsOutTax = value; } }
        public int IpiCode { get { return _IpiCode; } set { _IpiCode = value; } }
        public decimal IpiTax { get { return _IpiTax; } set { _IpiTax = value; } }
        public int Cfop { get { return _Cfop; } set { _Cfop = value; } }
        /// <summary>
        /// Brazilian tax settings of the item (itemstaxesbrasil), loaded when first needed.
        /// </summary>
        [JsonIgnore]
        public ItemTaxesBrazil TaxesBrazil { get; set; }
        [DisplayNameLocalized(37227), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public bool TaxOverProfit { get { return _taxOverProfit; } set { _taxOverProfit = value; } }
        public decimal Measure1 { get { return _measure1; } set { _measure1 = value; } }
        public decimal Measure2 { get { return _measure2; } set { _measure2 = value; } }
        public decimal Measure3 { get { return _measure3; } set { _measure3 = value; } }
        public decimal EcoTaxValue { get { return _ecoTaxValue; } set { _ecoTaxValue = value; } }
        public string Formula { get { return _formula; } set { _formula = value; } }
        public string ExtraTableType { get; set; }
        public ItemsExtraFieldsBE ExtraInfo { get { return _extraInfo; } set { _extraInfo = value; } }
        public int VisibleOnFamiX { get { return _visibleOnFamiX; } set { _visibleOnFamiX = value; } }
        public int VisibleOnAutoPLU { get { return _visibleOnAutoPLU; } set { _visibleOnAutoPLU = value; } }
        public int VisibleOnDelivery { get { return _visibleOnDelivery; } set { _visibleOnDelivery = value; } }
        public int VisibleOnMobile { get { return _visibleOnMobile; } set { _visibleOnMobile = value; } }
        public bool VisibleOnFamiN { get { return _visibleOnFamiN; } set { _visibleOnFamiN = value; } }
        public int AlternativeTaxId { get { return _alternativeTaxId; } set { _alternativeTaxId = value; } }
        // Looks up only Tax1 in GlobalVars.GlobalListTaxesCodes and returns its Description. An
        // unassigned list or an unmatched id yields an empty string rather than null.
        public string TaxCodeDescriptionHolder { get { string result = ""; if (GlobalVars.GlobalListTaxesCodes != null) { var tCode = GlobalVars.GlobalListTaxesCodes.FirstOrDefault(o => o.Id == _tax1); if (tCode != null) { result = tCode.Description; } } return result; } }
        
        public bool Signed { get;set;}
        public int PLU { get { return _plu; } set { _plu = value; } }
        public int ProductionPrinter { get { return _productionPrinter; } set { _productionPrinter = value; } }
        // Joins each category's Description with ", " in the dictionary's enumeration order, not
        // sorted by key. Categories "Drinks" and "Hot" give "Drinks, Hot", a single category gives
        // just its description, and none gives an empty string.
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.DefaultHideColumn | BrowsableFlagTypes.InDetail | BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.InSwiftImport), DisplayNameLocalized(39348), ColumnWidth(200)]
        public string CategoriesHolder { get { string result = ""; for (int i = 0; i < _categories.Count;i++ ) {var element = _categories.ElementAt(i); if (i == 0) { result += element.Value.Description; } else { result += ", " + element.Value.Description; }} return result; } }        
         // The setter replaces the dictionary reference outright, and CategoriesHolder reads
         // whichever dictionary is current.
         [Browsable(false)]
        public Dictionary<int,ItemCategories> Categories { get { return _categories; } set { _categories = value; } }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible), DisplayNameLocalized(39371)]
        public bool FixedCostPrice { get; set; }

        // Read-only; it returns the instance made in the constructor, which a Clone shares with
        // its source.
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible | BrowsableFlagTypes.IgnoreInList | BrowsableFlagTypes.LazyLoad), DisplayNameLocalized(39504)]
        public ItemAttributeInfo AttributeInfo { get { return _attributeInfo; } }
        [Browsable(false)]
        public BatchType BatchType { get; set; }
        // Derived from BatchType and 0 when none is set. There is no setter, so the batch type
        // changes only through BatchType.
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public int BatchTypeId { get { if (this.BatchType != null) return this.BatchType.Id; else return 0; } }
        [Browsable(false)]
        public SerialNumberType SerialNumberType { get { return _serialNumberType;} set { _serialNumberType = value; } }
        // The getter reports 0 when no serial number type is set. The setter acts only when
        // GlobalVars.GlobalSerialNumberTypes has the given key, and then stores that dictionary
        // entry. An unknown id leaves the current type in place, so writing 0 clears nothing
        // unless 0 is itself a key.
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public int SerialNumberTypeId { get { if (_serialNumberType != null) return _serialNumberType.Id; else return 0; }
            set { if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(value)) { _serialNumberType = GlobalVars.GlobalSerialNumberTypes[value]; } }
        }
        /*
         * 4.Campos adicionais de item Composto
         * 
         **/
        [Browsable(false)]
        public CompositeType CompositeType
        {
            get
            {
                return _compositeType;
            }

            set
            {
                _compositeType = value;
            }
        }
        [Browsable(false)]
        public CompositePriceType CompositePriceType
        {
            get
            {
                return _compositePriceType;
            }

            set
            {
                _compositePriceType = value;
            }
        }
        [Browsable(false)]
        public CompositeDetailsPriceType CompositeDetailsPriceType
        {
            get
            {
                return _compositeDetailsPriceType;
            }

            set
            {
                _compositeDetailsPriceType = value;
            }
        }
        // No initializer, so CompositeDetails, LabelSettings and ItemContractDetails are null on a
        // new item until assigned.
        [Browsable(false)]
        public List<CompositeDetail> CompositeDetails { get; set; }
        public ItemLabelSettings LabelSettings { get; set; }

        public bool ClosedComposite
        {
            get
            {
                return _closedComposite;
            }

            set
            {
                _closedComposite = value;
            }
        }

        public bool ExcludeDetailOnDocs
        {
            get
            {
                return _excludeDetailOnDocs;
            }

            set
            {
                _excludeDetailOnDocs = value;
            }
        }
        /// <summary>
        /// Number of components needed to make a composite
        /// </summary>
        public int CompositeNeededComponents
        {
            // Starts at 1 from the constructor; the setter accepts any int without range checks.
            get
            {
                return _compositeNeededComponents;
            }

            set
            {
                _compositeNeededComponents = value;
            }
        }
        public PeriodicityUnity ExpireTimeUnit
        {
            get
            {
                return this._expireTimeUnit;
            }
            set
            {
                this._expireTimeUnit = value;
            }
        }
        public int ExpireTime
        {
            get
            {
                return this._expireTime;
            }
            set
            {
                this._expireTime = value;
            }
        }

        public decimal MaxValue
        {
            get
            {
                return _maxValue;
            }

            set
            {
                _maxValue = value;
            }
        }
        public bool TaxInclude
        {
            get
            {
                return _taxInclude;
            }

            set
            {
                _taxInclude = value;
            }
        }

        [Browsable(false)]
        public List<ItemContractDetail> ItemContractDetails { get; set; }
        
        
        
        /// <summary>
        /// Creates a clone of this object
        /// </summary>
        /// <returns>Theitem clone</returns>
        public ItemBE Clone()
        {
            // MemberwiseClone copies every field as it stands, so reference members are shared
            // with the source: the categories dictionary, extra info, sale unit, the attribute
            // info object built for the source, the serial number and batch types, and the
            // composite and contract lists. Adding an entry to Categories on the clone therefore
            // shows on the original, while replacing a reference through a setter does not.
            return (ItemBE)this.MemberwiseClone();
        }

        public MaximaPLU ToMaximaPLU(int sectionDest,int usedPrice,int taxId,decimal percentageDiscount)
        {
            MaximaPLU plu = new MaximaPLU();

            // Every numeric value is written into the record as text. Fields not assigned below
            // keep whatever MaximaPLU starts them with.
            plu.SectionDest = sectionDest.ToString();
            plu.Number = this._plu.ToString();
            if (this._description.Length > 24)
            {
                plu.Name = Utils.Utils.RemoveDiacritics( this._description.Substring(0, 23));
            }
            else
            {
                plu.Name = Utils.Utils.RemoveDiacritics(this._description);
            }
            // usedPrice is cast to SclalePLUsPrices to choose the price line; a value matching
            // none of PLine1 to PLine5 leaves Price, Offer1 and OfferMode unset. Each case writes
            // the price in hundredths as a whole number, so a retail price of 2.50 gives "250".
            switch ((SclalePLUsPrices)usedPrice)
            {
                case SclalePLUsPrices.PLine1:
                    plu.Price = (100 * this._retailPrice1).ToString("0");
                    // Offer1 is the discounted price from SetOfferPrice. OfferMode becomes "1"
                    // only when that offer is not "0", which excludes a discount of 0 or below,
                    // one above 100, and a 100 percent discount.
                    plu.Offer1 = SetOfferPrice(this._retailPrice1,percentageDiscount);
                    if (plu.Offer1 != "0")
                    {
                        plu.OfferMode = "1";
                    }                    
                    break;
                case SclalePLUsPrices.PLine2:
                    plu.Price = (100 * this._retailPrice2).ToString("0");
                    plu.Offer1 = SetOfferPrice(this._retailPrice2, percentageDiscount);
                    if (plu.Offer1 != "0")
                    {
                        plu.OfferMode = "1";
                    }
                    break;
                case SclalePLUsPrices.PLine3:
                    plu.Price = (100 * this._retailPrice3).ToString("0");
                    plu.Offer1 = SetOfferPrice(this._retailPrice3, percentageDiscount);
                    if (plu.Offer1 != "0")
                    {
                        plu.OfferMode = "1";
                    }
                    break;
                case SclalePLUsPrices.PLine4:
                    plu.Price = (100 * this._retailPrice4).ToString("0");
                    plu.Offer1 = SetOfferPrice(this._retailPrice4, percentageDiscount);
                    if (plu.Offer1 != "0")
                    {
                        plu.OfferMode = "1";
                    }
                    break;
                case SclalePLUsPrices.PLine5:
                    plu.Price = (100 * this._retailPrice5).ToString("0");
                    plu.Offer1 = SetOfferPrice(this._retailPrice5, percentageDiscount);
                    if (plu.Offer1 != "0")
                    {
                        plu.OfferMode = "1";
                    }
                    break;
                default:
                    break;
            }
            // EAN is assigned only when a barcode exists, so an item without one leaves the
            // record's EAN as MaximaPLU starts it.
            if (this._barcode != null)
            {
                if (this._barcode.Length > 14)
                {
                    plu.EAN = this._barcode.Substring(0, 13);
                }
                else
                {
                    plu.EAN = this._barcode;
                }
            }
            // Tax comes from the caller's taxId, not from Tax1, and Family is the item's group id.
            plu.Tax = taxId.ToString();
            plu.Family = this._groupId.ToString();
            return plu;
        }

        private string SetOfferPrice(decimal retailPrice, decimal percentageDiscount)
        {
            decimal offerPrice = 0;
            // The discount applies only when it is above 0 and at most 100; otherwise offerPrice
            // stays 0 and the method returns "0". The discount amount is rounded to
            // GlobalVars.GlobalCurrency.DecimalItemPlaces, halves away from zero, before it is
            // subtracted. With 2 places, a price of 1.25 at 10 percent has a discount of 0.125
            // rounded to 0.13, an offer of 1.12 and a result of "112".
            if ((percentageDiscount > 0) && (percentageDiscount <= 100))
            {
                offerPrice = retailPrice - Math.Round((retailPrice * percentageDiscount) / 100, GlobalVars.GlobalCurrency.DecimalItemPlaces,MidpointRounding.AwayFromZero);
                if (offerPrice >= 0)
                {
                    // Returns the offer in hundredths as a whole number, on the same scale as the
                    // PLU Price. A 100 percent discount gives 0 and so "0", which ToMaximaPLU
                    // treats as no offer.
                    return (100 * offerPrice).ToString("0");
                }
            }
            return offerPrice.ToString();
        }
    }
}
