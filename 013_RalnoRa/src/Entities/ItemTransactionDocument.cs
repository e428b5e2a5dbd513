/*
 * Holds the header of an item-transaction document and derives its totals, counts, references and
 * fiscal identifiers from its detail lines. Most members are plain properties that other code
 * fills in. The computed ones (discount and virtual totals, item counts, cashier sums, warehouses,
 * origin references, ATCUD and QR code) are worked out again from Details, DocumentReferences and
 * TypeEntity on every read. Setters keep related state in step: the tax-included flag on the
 * lines, the issued voucher's number, the Account/Entity pair and the cached attribute grouping.
 * Clone makes a shallow copy and can rebuild the lines with new guids, relinking bundle children
 * to their cloned parents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Entities {
    /// <summary>
    /// Abstract base for documents that carry item lines. Derived types get its shared state:
    /// Details, PaymentDetails, DocumentReferences, the Account/Entity pair and the optional issued
    /// voucher.
    /// </summary>
    [ClassTranslation(32091)]
    public abstract class ItemTransactionDocument: Document {

        /// <summary>
        /// Starts with empty lines, payment details, references and origin identifier, and one new
        /// Entity that is both Entity and Account. Taxes and Address stay null, so ClearValues
        /// needs Taxes to be set first.
        /// </summary>
        public ItemTransactionDocument () : base() {
            _details = new ObservableCollection<SalesDocumentDetail> ();
            PaymentDetails = new List<InvoicePaymentDetailsBE> ();
            DocumentReferences = new List<DocumentReferenceBE> ();
            OriginReference = new DocumentIdentifier ();
            _entity = new Entity ();
            // Account and Entity point at the same object here. Because Account is now non-null, a
            // later Entity assignment will not replace Account.
            _account = _entity;
        }

        #region Properties

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DisplayNameLocalized (46167)]
        [DBField (false)]
        public DocumentIdentifier OriginReference { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DisplayNameLocalized (32043)]
        [DBField (false)]
        public Address Address { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized (32044)]
        [DBField("CreationUserId")]
        public int SalesManId { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DBField(true)]
        public int CloseUserId { get; set; }

        /// <summary>
        /// New documents start as new.
        /// </summary>
        private bool _isnew = true;
        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public bool IsNew {
            get => _isnew;
            set => _isnew = value;
        }

        [DisplayNameLocalized (32045)]
        [DBField (false)]
        public decimal HeaderDiscountAmount { get; set; }

        private bool _hasReceipts;
        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public bool HasReceipts {
            get => _hasReceipts;
            set => _hasReceipts = value;
        }

        /// <summary>
        /// Backing field for the tax-included flag. AdvancementAmount and ShipmentCostsTotal read
        /// it directly, so UseTaxIncludedPrices affects them as well.
        /// </summary>
        bool _hasTaxIncludedPrices;
        [DisplayNameLocalized (32046)]
        public bool HasTaxIncludedPrices {
            get => _hasTaxIncludedPrices;
            set {
                // Lines are updated only when the flag actually changes, so assigning the current
                // value leaves each line's IsTaxIncluded as it is.
                if (_hasTaxIncludedPrices != value) {
                    _hasTaxIncludedPrices = value;
                    foreach (var detail in Details) {
                        detail.IsTaxIncluded = value;
                    }
                } 
            }
        }

        /// <summary>
        /// Sets the flag without pushing it to the lines, unlike the HasTaxIncludedPrices setter.
        /// Lines that already have their own IsTaxIncluded keep it.
        /// </summary>
        public void UseTaxIncludedPrices(bool value) {
            _hasTaxIncludedPrices = value;
        }

        /// <summary>
        /// Keeps an issued voucher's DocNumber equal to the document number. A voucher assigned
        /// after the number was set gets it only when Number is assigned again.
        /// </summary>
        public override int Number {
            get => base.Number;
            set {
                base.Number = value;
                if (_issuedVoucher != null) {
                    _issuedVoucher.DocNumber = value;
                }
            }
        }

        [DisplayNameLocalized (32047)]
        [DBField (false)]
        public CommonStructures.DiscountPercentage HeaderDiscountPercentage { get; set; }

        [DisplayNameLocalized (32048)]
        public decimal LineDiscountAmount { get; set; }

        /// <summary>
        /// Line discounts plus header discount, e.g. 5 + 10 gives 15. There is no setter, so it
        /// changes only through the two parts.
        /// </summary>
        [DisplayNameLocalized (32049)]
        [DBField ("TotalDiscounts")]
        public decimal TotalDiscountAmount {
            get => LineDiscountAmount + HeaderDiscountAmount;
        }

        [DisplayNameLocalized (32050)]
        public decimal TotalIncome { get; set; }

        [DisplayNameLocalized (32051)]
        public decimal TotalTaxes { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public List<TaxValue> Taxes { get; set; }

        /// <summary>
        /// ClearValues, Clone and the computed totals read this collection; the constructor also
        /// assigns it.
        /// </summary>
        private ObservableCollection<SalesDocumentDetail> _details = new ObservableCollection<SalesDocumentDetail> ();
        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public ObservableCollection<SalesDocumentDetail> Details {
            get => _details;
            set
            {
                // Replacing the collection drops the cached grouping so GroupedDetails rebuilds
                // it. Adding or removing lines in the existing collection leaves the old grouping
                // cached.
                _details = value;
                _attributeGroupedDetail = null;
            }
        }

        /// <summary>
        /// Sets OsDate and stamps the same date on every line. A null Details collection only skips
        /// the lines.
        /// </summary>
        internal void SetSystemEntryDate(DateTime entryDate) {
            this.OsDate = entryDate;
            if(_details != null) {
                foreach(var detail in _details) {
                    detail.SystemEntryDate = entryDate;
                }
            }
        }

        /// <summary>
        /// Cache of Details grouped by attribute key. It is null until first built and reset when
        /// Details is replaced.
        /// </summary>
        List<AttributeGroupedDetail> _attributeGroupedDetail = null;
        public List<AttributeGroupedDetail> GroupedDetails {
            get {
                // Builds only when nothing is cached and SolroMex.IsSubscription is true.
                // Otherwise it returns what is cached, which is null if it was never built.
                if (_attributeGroupedDetail == null && SolroMex.IsSubscription) {
                    // Keys are compared ignoring case under the current culture, so two lines
                    // whose group keys differ only in case fall into one group.
                    Dictionary<string, AttributeGroupedDetail> dicts = new Dictionary<string, AttributeGroupedDetail>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (var detail in Details) {
                        AttributeGroupedDetail groupedDetail = new AttributeGroupedDetail(detail);
                        // The first line with a key creates the group; later lines with the same
                        // key are merged into it, so the result has one entry per distinct key.
                        if (dicts.ContainsKey(groupedDetail.GroupKey)) {
                            dicts[groupedDetail.GroupKey].Merge(detail);
                            continue;
                        }
                        dicts[groupedDetail.GroupKey] = groupedDetail;
                    }
                    _attributeGroupedDetail = new List<AttributeGroupedDetail>(dicts.Values);
                }
                return _attributeGroupedDetail;
            }
        }

        [Browsable (false)]
        public Dictionary<string, decimal> OriginalStock { get; set; }

        [DisplayNameLocalized (32052)]
        public decimal AdvancementAmount {
            // Picks the tax-included or the net advancement according to the backing field, not
            // the property.
            get => _hasTaxIncludedPrices ? AdvancementTaxIncludedAmount : AdvancementNetAmount;
        }

        public decimal AdvancementNetAmount { get; set; }
        public decimal AdvancementTaxIncludedAmount { get; set; }

        [DisplayNameLocalized (32053)]
        [DBField (false)]
        public decimal ShipmentCosts { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public decimal ShipmentNetCosts { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public decimal ShipmentCostsTotal {
            // Same choice as AdvancementAmount: the gross shipment cost when prices include tax,
            // the net one otherwise.
            get => _hasTaxIncludedPrices ? ShipmentCosts : ShipmentNetCosts;
        }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public string SignatureHashPT { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public int SignatureVersionPT { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public string SignatureStampPT { get; set; }

        Account _account;
        Entity _entity;
        [BrowsableFlags (BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InQuicksearchesNotDefault | BrowsableFlagTypes.DefaultNotVisible)]
        [DBField (false)]
        public Entity Entity {
            get => _entity;
            // Entity always changes, but Account follows only when it is null. Otherwise the two
            // can point to different objects after this setter.
            set
            {
                _entity = value;
                if (_account is null) {
                    _account = value;
                }
            }

        }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DBField (false)]
        [DisplayNameLocalized (40748)]
        public Address LoadPlace { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DBField (false)]
        [DisplayNameLocalized (40749)]
        public Address UnloadPlace { get; set; }

        [DisplayNameLocalized (32054)]
        public DateTime DueDate { get; set; }

        [DisplayNameLocalized (32055)]
        public decimal DueValue { get; set; }

        private DateTime _loadPlaceDate;
        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public DateTime LoadPlaceDate {
            get => _loadPlaceDate;
            set => _loadPlaceDate = value;
        }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public DateTime UnloadPlaceDate { get; set; }

        [DisplayNameLocalized (32056)]
        public string CarrierDescription { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DisplayNameLocalized (32057)]
        [DBField (false)]
        public PaymentTypeBE PaymentType { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DisplayNameLocalized (32058)]
        [DBField (false)]
        public PaymentModeBE PaymentMode { get; set; }

        [DisplayNameLocalized (32059)]
        [DBField ("Obs")]
        public string Observation { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public UserBE SalesMan { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DisplayNameLocalized (32060)]
        [DBField (false)]
        public XConfigRegionBE TaxRegion { get; set; }

        [DisplayNameLocalized (32061)]
        public string EmissionReason { get; set; }

        [DisplayNameLocalized (32062)]
        public string StatusReason { get; set; }

        [DisplayNameLocalized (32063)]
        public string ATDocCodeId { get; set; }

        [DisplayNameLocalized (32064)]
        public bool Deleted { get; set; }

        [DisplayNameLocalized (32065)]
        public int EntityAddressId { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public bool DoAsInvoice {
            // Fiscal check on the document type alone, always including rectifying documents.
            // Unlike IsFiscalSaleDocument it does not require the type to be a sales document.
            get {
                if (TypeEntity is null) {
                    return false;
                } else {
                    return TypeEntity.IsFiscalSaleDocument (true);
                } 
            }
        }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public bool IsCertified
        {
            get {

                if (TypeEntity is null) {
                    return false;
                }
                // This local shadows the InvoiceType property and reads the type's value, so the
                // result follows TypeEntity even if the property was changed separately.
                var InvoiceType = TypeEntity.InvoiceType;

                // Only these five codes make the document certified; any other code, including
                // null, gives false.
                if (InvoiceType == "FT" || InvoiceType == "FS" || InvoiceType == "FR" || InvoiceType == "NC" || InvoiceType == "ND") {
                    return true;
                }

                return false;

            }
        }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public List<InvoicePaymentDetailsBE> PaymentDetails { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public List<DocumentReferenceBE> DocumentReferences { get; set; }

        /// <summary>
        /// A caption the bulk screens show for the document in their lists (e.g. "FT A/?????" until
        /// it is numbered); not stored.
        /// </summary>
        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public string Tag { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public CommonStructures.ExternalDocumentPrimaryKey ExternalDocumentPrimaryKey { get; set; }

        [DisplayNameLocalized (32066)]
        [DBField (false)]
        public decimal GrossTotal {
            get {
                // Goes through the HasTaxIncludedPrices property, which reads the same field as
                // the other tax-included choices.
                return (HasTaxIncludedPrices) ? GrossTotalAmount : GrossTotalNetAmount;
            }
        }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        public DateTime MinTaxPointEntryDate {
            get {
                // Lines whose tax point date is on or before the first day of 2000 count as
                // CreateDate, so an unset date never becomes the minimum. With one such line and
                // one dated before CreateDate, the dated line wins; with only such lines, the
                // result is CreateDate.
                if (Details != null && Details.Count > 0) {
                    var finalDate = new DateTime (2000, 1, 1);
                    // The lambda captures finalDate while it still holds the cutoff, because Min
                    // finishes before the assignment.
                    finalDate = Details.Min (x => x.TaxPointDate.Date <= finalDate ? CreateDate : x.TaxPointDate.Date);
                    return finalDate;
                }
                return CreateDate;
            }
        }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearches)]
        [DBField (false)]
        [AmountWithCurrencyFieldCellTemplateAttribute ("Currency")]
        [DisplayNameLocalized (32067)]
        public decimal VirtualTotalAmount {
            // Example: TotalAmount 100, holding tax 10, additions 5, deductions 2, round 0.01 and
            // service tax 3 give 96.01.
            get { return TotalAmount - HoldingTaxAmount + ValuesAdditions - ValueDeductions + RoundValue + TotalServiceTax; }
        }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InQuicksearchesNotDefault)]
        [DBField (false)]
        [DisplayNameLocalized (32068)]
        public override Account Account
        {
            get => _account;
            // Setting an Entity also updates Entity. Setting any other Account leaves the previous
            // Entity in place, so Entity and Account can then differ.
            set {
                _account = value;
                if (value is Entity e) {
                    _entity = e;
                }
            }
        }

        [DisplayNameLocalized (32069)]
        public string DocumentKeyId { get; set; }

        [DisplayNameLocalized (32070)]
        public string InvoiceType { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        [DBField (false)]
        [DisplayNameLocalized (32073)]
        public override XConfigDocumentsTypesBE TypeEntity
        {
            get { return base.TypeEntity; }
            // The copies of KeyId, InvoiceType and the two flows are refreshed only for a non-null
            // type. Assigning null keeps the old copies.
            set {
                base.TypeEntity = value;
                if (value != null) {
                    DocumentKeyId = value.KeyId;
                    InvoiceType = value.InvoiceType;
                    CashierFlow = value.CashierFlow;
                    CheckingAccountFlow = value.CheckingAccountFlow;
                }
            }
        }

        [DisplayNameLocalized (32071)]
        public string ExtraDocReference { get; set; }

        [DisplayNameLocalized (32072)]
        public int CashierFlow { get; set; }

        [DisplayNameLocalized (31790)]
        public int CheckingAccountFlow { get; set; }

        public decimal RoundValue { get; set; }

        [Browsable (false)]
        public int CashierAccountSessionId { get; set; }

        /// <summary>
        /// MemberwiseClone shares every reference field with the original, including Taxes,
        /// PaymentDetails, ExtraInfo, the voucher and, unless withDetails is set, the Details
        /// collection itself.
        /// </summary>
        public ItemTransactionDocument Clone(bool withDetails = false, bool generateNewGuids = false, bool keepReferences = true) {
            var clone = (ItemTransactionDocument)this.MemberwiseClone();
            if (keepReferences) {
                // With keepReferences the clone gets its own list holding the same reference
                // objects, so adding or removing on one list does not touch the other.
                clone.DocumentReferences = DocumentReferences.ToList();
            } else {
                clone.DocumentReferences = new List<DocumentReferenceBE>();
            }

            if (generateNewGuids) {
                clone.Guid = System.Guid.NewGuid();
                clone.ClearCustomValuesIds(); //Clear custom value ids because they point to values for the original document and cannot be used for the new cloned document
            }
            if (withDetails) {
                // Assigning through the property also clears the clone's cached grouping, which it
                // had copied from the original.
                clone.Details = new ObservableCollection<SalesDocumentDetail>();
                foreach (var item in Details) {
                    var cloneDet = item.Clone(generateNewGuids, true, keepReferences);
                    clone.Details.Add(cloneDet);
                }
                // Clones are added in the same order as the originals, so index i pairs each
                // original line with its clone. A bundle child whose ParentGuid equals original
                // line i's Guid is repointed to clone i's Guid. Without new guids the two Guids
                // are equal and nothing changes.
                for (int i = 0; i < Details.Count; i++) {
                    foreach (var cloneChild in clone.Details.Where(x => x.ParentGuid == Details[i].Guid && x.Item.ItemType == (int)ItemTypeEnum.BundleChildren)) {
                        cloneChild.ParentGuid = clone.Details[i].Guid;
                    }
                }
            }
            return clone;
        }

        /// <summary>
        /// Zeros every stored total and amount. Computed values such as TotalDiscountAmount and
        /// VirtualTotalAmount drop to zero along with their parts.
        /// </summary>
        public void ClearValues() {
            this.TotalAmount = 0;
            this.TotalTaxAmount = 0;
            this.TotalNetAmount = 0;
            this.GrossTotalNetAmount = 0;
            this.GrossTotalAmount = 0;
            this.HoldingTaxAmount = 0;
            this.HoldingTaxPercentage = 0;
            this.PaidAmount = 0;
            this.HeaderDiscountAmount = 0;
            this.LineDiscountAmount = 0;
            this.TotalIncome = 0;
            this.TotalTaxes = 0;
            this.AdvancementNetAmount = 0;
            this.AdvancementTaxIncludedAmount = 0;
            this.ShipmentCosts = 0;
            this.ShipmentNetCosts = 0;
            this.DueValue = 0;
            this.RoundValue = 0;
            this.ValueDeductions = 0;
            this.ValuesAdditions = 0;
            this.TotalServiceTax = 0;
            // Taxes is not created by the constructor, so it must be set before this call.
            this.Taxes.Clear();
            this.PaymentDetails.Clear();
            // Each line also clears its own values, with true passed for every one.
            for (int i = 0; i < Details.Count; i++) {
                this.Details[i].ClearValues(true);
            }
        }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearches)]
        [ColumnVisibleIndex (100)]
        [DBField (false)]
        [DisplayNameLocalized (32085)]
        public string EntityId { get => this.Account.KeyId; }

        [BrowsableFlags (BrowsableFlagTypes.InQuicksearches)]
        [ColumnVisibleIndex (101)]
        [DBField (false)]
        [DisplayNameLocalized (32086)]
        public string EntityName { get => this.Account.Name; }

        [Browsable (false)]
        [DBField (false)]
        public bool IsSuspended { get; set; }

        decimal _points;
        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public decimal Points {
            get => _points;
            set => _points = value;
        }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public decimal LoyaltyDiscountAmount { get; set; }

        [DBField (false)]
        public decimal TotalVolumes {
            get {
                if (Details != null && Details.Count > 0) {
                    // Leaves out promotion lines, bundle-relationship lines and lines without an
                    // item, but does not filter on State, so removed lines still add their volume.
                    return Details.Where (x => x.Item != null && x.Item.ItemType != (int)ItemTypeEnum.Promotion && x.Item.ItemType != (int)ItemTypeEnum.BundleRelationship).Sum (x => x.VolumeCount);
                }
                return 0m;
            }
        }

        /// <summary>
        /// Details must be non-null.
        /// </summary>
        internal int ItemLineCount (Guid currentDetailGuid) {
            // returns the number of detail lines, that are not the current one and are not given IcitemTypes and are not void.
            return Details.Count (x => x.Item != null && x.Item.ItemType != (int)ItemTypeEnum.Promotion && x.Item.ItemType != (int)ItemTypeEnum.BundleRelationship && x.Guid != currentDetailGuid
                && x.State != DetailStateType.Removed);
        }

        [DBField (false)]
        public decimal TotalItemCount {
            // Example: a normal line with quantity 3, a serial-number line with quantity 2 and a
            // removed line with quantity 5 give 3 + 1 = 4. A serial-number line with zero or
            // negative quantity adds its quantity as is. Service lines count only when the
            // IncludeServiceItemsInItemCount flag is on.
            get => Details.Where (x => x.Item != null && x.Item.ItemType != (int)ItemTypeEnum.Promotion
            && (x.Item.ItemType != (int)ItemTypeEnum.Service || FlagSettingsManager.HasFlag (AdvancedFlags.IncludeServiceItemsInItemCount))
            && x.Item.ItemType != (int)ItemTypeEnum.OutCredit && x.Item.ItemType != (int)ItemTypeEnum.BundleRelationship && x.Item.ItemType != (int)ItemTypeEnum.BundleChildren && x.Item.ItemType != (int)ItemTypeEnum.InCredit
            && x.Item.ItemType != (int)ItemTypeEnum.ConsignmentContract
            && x.Item.ItemType != (int)ItemTypeEnum.PaymentFee && x.State != DetailStateType.Removed).Sum (x => (x.Item.ItemType == (int)ItemTypeEnum.SerialNumber) && (x.Quantity > 0) ? 1 : x.Quantity);
        }

        SalesDocumentExtraInfo _extraInfo = new SalesDocumentExtraInfo ();
        [BrowsableFlags (BrowsableFlagTypes.IgnoreNotBrowsable)]
        [DBField (false)]
        public SalesDocumentExtraInfo ExtraInfo {
            get => _extraInfo;
            set => _extraInfo = value;
        }

        [DBField (false)]
        public decimal ValueDeductions { get; set; }

        [DBField (false)]
        public decimal ValuesAdditions { get; set; }

        [DBField (false)]
        [Browsable (false)]
        public decimal TotalReturnedGoods { get; set; }

        [DBField (false)]
        [Browsable (false)]
        public decimal TotalCashierItems {
            // Outgoing cashier lines subtract their total, e.g. an incoming 50 and an outgoing 20
            // give 30.
            get => Details.Where (x => x.Item != null && x.Item.ItemType.IsCashierItem ()).Sum (x => x.Item.ItemType == (int)ItemTypeEnum.OutCashier ? -x.TotalAmount : x.TotalAmount);
        }

        [DBField (false)]
        [Browsable (false)]
        public bool HasAnyCashierItem {
            get
            {
                // Tolerates null lines and items through the null-conditional reads, and matches
                // only the incoming and outgoing cashier item types.
                return Details.Any (x => x?.Item?.ItemType == (int)ItemTypeEnum.InCashier
                || x?.Item?.ItemType == (int)ItemTypeEnum.OutCashier);
            }
        }

        [DBField (false)]
        [Browsable (false)]
        public decimal TotalPaymentFees {
            // Sums the full TotalAmount of every payment-fee line with an item.
            get => Details.Where (x => x.Item != null && x.Item.ItemType.IsPaymentFee ()).Sum (x => x.TotalAmount);
        }

        [Browsable (false)]
        [DBField (false)]
        public int Table { get; set; }

        [DBField (true)]
        [BrowsableFlags (BrowsableFlagTypes.DefaultNotVisible)]
        [DisplayNameLocalized (30146)]

        public bool Closed { get; set; }

        string _clientVat;
        [Browsable (false)]
        public string ClientVat {
            get => _clientVat;
            set => _clientVat = value;
        }

        string _checkSum;
        [Browsable (false)]
        public string CheckSum {
            get => _checkSum;
            set => _checkSum = value;
        }

        /// <summary>
        /// When set, this voucher's DocNumber follows Number on each later assignment of Number.
        /// </summary>
        Voucher _issuedVoucher = null;
        public Voucher IssuedVoucher {
            get => _issuedVoucher;
            set => _issuedVoucher = value;
        }
        public bool HasIssuedVoucher {
            get => _issuedVoucher != null;
        }

        public decimal TotalServiceTax { get; set; }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public WarehouseBE OriginWarehouse {
            get {
                if (Details != null && Details.Count > 0) {
                    // Takes the warehouse from the first line only. The result is null when there
                    // are no lines or no global warehouse has that id; DestinationWarehouse works
                    // the same way.
                    return GlobalVars.GlobalListWarehouses.Find (x => x.Id == Details [0].OriginWarehouse);
                }
                return null;
            }
        }

        [BrowsableFlags (BrowsableFlagTypes.IgnoreInList)]
        public WarehouseBE DestinationWarehouse {
            get {
                if (Details != null && Details.Count > 0) {
                    return GlobalVars.GlobalListWarehouses.Find (x => x.Id == Details [0].DestinationWarehouse);
                }
                return null;
            }
        }

        public string OriginReferences {
            get {
                string value = string.Empty;

                if (DocumentReferences != null && DocumentReferences.Count > 0) {
                    HashSet<string> uniqueRefs = new HashSet<string>();
                    DocumentReferences.ForEach (x => {
                        // Only references that name this document as destination and are
                        // conversions or reference origins are kept. The set removes duplicate
                        // identifiers, and its enumeration order sets the order of the joined
                        // text.
                        if (x.DestinationDocumentGuid == this.Guid && (x.RelationType == DocumentRelationType.Conversion || x.RelationType == DocumentRelationType.ReferenceOrigin)) {
                            if (!uniqueRefs.Contains (x.OriginDocIdentifier.StringIdentifier)) {
                                uniqueRefs.Add (x.OriginDocIdentifier.StringIdentifier);
                            }
                        }
                    });
                    value = String.Join (";", uniqueRefs);
                }
                // The document's own origin is appended last unless its type is None. Example:
                // references A, A, B and origin C give "A;B;C", with A and B in set order.
                if (OriginReference != null && OriginReference.Type != OriginDocuments.None) {
                    value = value + (string.IsNullOrEmpty (value) ? "" : ";") + OriginReference.StringIdentifier;
                }
                return value;
            }
        }

        /// <summary>
        /// Backing field for DocumentSeriesId; it starts empty, which ATCUD treats as "0".
        /// </summary>
        string _atcud = string.Empty;
        [BrowsableFlags (BrowsableFlagTypes.DefaultNotVisible)]
        public string DocumentSeriesId {
            get => _atcud;
            set => _atcud = value;
        }

        [BrowsableFlags (BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string ATCUD {
            get {

                // For business model 0, the code is empty while XDActiveProtectionDate is before
                // Constant.ATCUD_AP_DATE.
                if (SolroMex.BusinessModel == 0 && SolroMex.XDActiveProtectionDate < Constant.ATCUD_AP_DATE) {
                    return string.Empty;
                }

                string atcud = string.Empty;
                // The code is built only for client country code 351 and a type that is an ATCUD
                // document. The && stops before TypeEntity is read when the country code differs;
                // for a matching code TypeEntity must be non-null.
                if (SolroMex.ClientCountryCode == 351 && TypeEntity.IsATCUDDocument()) {
                    // Example: series "ABC123" with Number 45 gives "ABC123-45". A blank series
                    // gives "0-45".
                    atcud = string.IsNullOrWhiteSpace(DocumentSeriesId)? "0" : DocumentSeriesId;
                    atcud = string.Format ("{0}-{1}", atcud, Number);
                }
                return atcud;
            }
        }

        [BrowsableFlags (BrowsableFlagTypes.DefaultNotVisible)]
        public string QRCode {
            get {
                // The QR code text is generated anew from the whole document on every read.
                return QrCodeGenerator.Generate (this);
            }
        }

        public System.Drawing.Bitmap QRCodeImage {
            get {

                // No image is made without an ATCUD or when the generated text is null or only
                // whitespace.
                if (String.IsNullOrEmpty(ATCUD)) {
                    return null;
                }

                var qrCode = this.QRCode;

                if (qrCode == null || qrCode.Trim() == "") {
                    return null;
                }

                return ImageManipulation.GetQrcodeBitmap (qrCode, 5);
            }
        }

        public bool IsFiscalSaleDocument (bool includeRetifying = true)
        {
            // False when there is no type or the type is not a sales document. Otherwise the type
            // decides, with the given flag for rectifying documents.
            if (TypeEntity != null) {
                if (TypeEntity.DocumentType != (int)EDocumentType.Sales)
                    return false;
                else
                    return TypeEntity.IsFiscalSaleDocument(includeRetifying);
            }
            return false;
        }

        public void ClearEmptyDetail()
        {
            // Removes at most one trailing line, and only when it has no item key and is not the
            // sole line, so a document always keeps one line.
            if (Details != null && Details.Count > 1 && string.IsNullOrEmpty(Details[Details.Count - 1].ItemKeyId))
                Details.RemoveAt(Details.Count - 1);
        }

        public void RemoveDocReferencesFrom(SalesDocumentDetail detail) {
            // For each reference of the detail, removes only the first document reference with the
            // same origin body guid; further matches stay. The detail's DetailReferences must be
            // non-null.
            foreach (var detailReference in detail.DetailReferences) {
                // Get origin document reference where OriginBodyGuid matches the detail reference
                var itemReference = DocumentReferences.FirstOrDefault (dr =>
                    dr.OriginBodyGuid == detailReference.OriginBodyGuid);
                if (itemReference != null) {
                    DocumentReferences.Remove (itemReference);
                }
            }
        }

        public bool HasBeenUsedForOriginReferences(DocumentRelationType relationType)
        {
            // Checks this document as origin (OriginDocumentGuid), whereas OriginReferences looks
            // at it as destination.
            return DocumentReferences != null &&
                       DocumentReferences.Count() > 0 &&
                       DocumentReferences.Exists(x => x.OriginDocumentGuid == Guid && x.RelationType == relationType);
        }

        [Browsable (false)]
        public Tuple<DigitalArchiveDirectory, List<DigitalArchive>> DigitalArchive { get; set; }

        private decimal? _totalDueValue;

        /// <summary>
        /// Sum of the payments left to the checking account (change lines excluded), unless a value
        /// was set (the back office sets it to the payment amount when advancements are used).
        /// </summary>
        [DBField (false)]
        public decimal TotalDueValue {
            // The setter takes a non-nullable decimal, so once any value is set the computed sum
            // is not used again for this instance. Clone copies that state.
            get => _totalDueValue ?? (PaymentDetails == null ? 0 : PaymentDetails.Where (x => x.IsCheckingAccount && !x.IsChange).Sum (x => x.Total));
            set => _totalDueValue = value;
        }

        /// <summary>
        /// True when at least one line holds an item.
        /// </summary>
        public bool HasDetails () {
            return Details != null && Details.Any (x => !string.IsNullOrEmpty (x.ItemKeyId));
        }

        public bool HasReferenceType (DocumentRelationType relationType) {
            // False when DocumentReferences is null or holds no reference of that type.
            return DocumentReferences != null && DocumentReferences.Any (x => x.RelationType == relationType);
        }

        public bool HasTempTickets () {
            return HasReferenceType (DocumentRelationType.TemporaryTicket);
        }

        /// <summary>
        /// Drops the references of the document and of its lines, as a copy of a document needs.
        /// </summary>
        public void ClearDocumentReferences () {
            // The header references are replaced with new empty objects, but each line's
            // references are cleared in place. A clone made without withDetails shares those
            // lines, so it loses them as well.
            DocumentReferences = new List<DocumentReferenceBE> ();
            OriginReference = new DocumentIdentifier ();
            foreach (var detail in Details) {
                detail.DetailReferences.Clear ();
            }
        }
        #endregion Properties
    }
}
