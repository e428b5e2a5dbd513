using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A line of a sales, purchase or stock document. The managers (SalesDocumentDetailManager,
    /// SalesDocumentManager) compute its totals; the line keeps them with the values they start
    /// from: item, quantity, price, tax and the line and header discounts.
    /// </summary>
    public class SalesDocumentDetail : DocumentDetail, INotifyPropertyChanged, IDataError
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public SalesDocumentDetail()
        {
            State = DetailStateType.New;
            DetailReferences = new List<DocumentReferenceBE>();
            ChildDetails = new List<SalesDocumentDetail>();
            Components = new List<SalesDocumentDetailComponent>();
            TaxValues = new List<TaxValue>();
            ItemMeasure = new ItemMeasures();
            ItemGroup = new ItemGroupBE();
            TaxValue = new TaxValue();
        }

        public DetailStateType State { get; set; }

        public ObjectStatus ObjectStatus { get; private set; }

        public void SetStatus(ObjectStatus status)
        {
            ObjectStatus |= status;
        }

        public void ResetStatus(ObjectStatus status)
        {
            ObjectStatus &= ~status;
        }

        public void ResetStatus()
        {
            ObjectStatus = default(ObjectStatus);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ItemGroupBE ItemGroup { get; set; }

        public string Observations { get; set; }

        public string SupplierItemKeyId { get; set; }

        public bool IsNewSupplierItemKeyId { get; set; }

        public ItemMeasures ItemMeasure { get; set; }

        /// <summary>
        /// Prices, discounts and totals of the line follow the document: tax included or net.
        /// </summary>
        public bool IsTaxIncluded { get; set; }

        /// <summary>
        /// The unit price in the line's price mode.
        /// </summary>
        public decimal UnitPrice
        {
            get => IsTaxIncluded ? Price.TaxIncludedPrice : Price.NetPrice;
            set {
                var price = Price;
                if (IsTaxIncluded) {
                    price.TaxIncludedPrice = value;
                } else {
                    price.NetPrice = value;
                }
                Price = price;
            }
        }

        /// <summary>
        /// Net unit price after the line discounts; rounded to the currency decimals when asked.
        /// </summary>
        public decimal NetPrice(bool rounded)
        {
            var value = Price.NetPrice - Price.NetPrice * (DiscountPercent.TotalPercentage / 100);
            if (rounded) {
                value = Math.Round(value, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
            }
            return value;
        }

        /// <summary>
        /// Net unit price after the line discounts, not rounded.
        /// </summary>
        public decimal NetPrice()
        {
            return NetPrice(false);
        }

        /// <summary>
        /// The unit cost the line's profit is measured against: the average cost price, or the last
        /// cost price when there is no average.
        /// </summary>
        [DBField(false)]
        public decimal ProfitCostPrice => AverageCostPrice != 0 ? AverageCostPrice : LastCostPrice;

        /// <summary>
        /// Profit of the line: its net total after the line discount less its cost (quantity times
        /// ProfitCostPrice).
        /// </summary>
        [DBField(false)]
        public decimal ProfitValue => Total - ProfitCostPrice * Quantity;

        /// <summary>
        /// ProfitValue over the net total, in percent; 0 for a line without a net total.
        /// </summary>
        [DBField(false)]
        public decimal ProfitRate => Total == 0 ? 0 : Math.Round(ProfitValue / Total * 100m, 2);

        /// <summary>
        /// The terminal the line was made on (not stored).
        /// </summary>
        [DBField(false)]
        public int Terminal { get; set; }

        /// <summary>
        /// Tax-included unit price after the line discounts.
        /// </summary>
        public decimal TaxIncludedPrice()
        {
            return Price.TaxIncludedPrice - Price.TaxIncludedPrice * (DiscountPercent.TotalPercentage / 100);
        }

        /// <summary>
        /// Undiscounted total of the line: unit price times quantity.
        /// </summary>
        public decimal GetTotalPrice()
        {
            return UnitPrice * Quantity;
        }

        public DiscountPercentage DiscountPercent { get; set; }

        /// <summary>
        /// The cascaded line discount; setting it keeps the value in the first percentage only.
        /// </summary>
        public decimal TotalDiscountPercent
        {
            get => DiscountPercent.TotalPercentage;
            set {
                var discount = DiscountPercent;
                discount.TotalPercentage = value;
                DiscountPercent = discount;
            }
        }

        public bool DiscountSetByUser { get; set; }

        public bool DiscountWasEvaluated { get; set; }

        public OfferMethod IsOffer { get; set; }

        public decimal DiscountAmount { get; set; }

        public decimal HeaderDiscountAmount { get; set; }

        /// <summary>
        /// Line total after the line discount, before the header discount.
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// Tax-included total after every discount.
        /// </summary>
        public decimal TotalAmount { get; set; }

        public decimal TotalIncome { get; set; }

        public decimal TotalTaxAmount { get; set; }

        public decimal TotalTaxes { get; set; }

        public decimal RoundValue { get; set; }

        public decimal MaxNetAmount { get; set; }

        public decimal ExtraCost { get; set; }

        public decimal HoldingTaxAmount { get; set; }

        public decimal HoldingTaxPercentage { get; set; }

        public decimal Commission { get; set; }

        public decimal ServiceTaxValue { get; set; }

        public int ServiceTaxUserId { get; set; }

        public TaxValue TaxValue { get; set; }

        /// <summary>
        /// The taxes of the child lines a line is split into (margin-taxed goods).
        /// </summary>
        public List<TaxValue> TaxValues { get; set; }

        public override int DefaultTaxId => TaxValue?.Id ?? 0;

        public decimal DefaultTaxRate => TaxValue == null ? 0 : TaxValue.Tax;

        public EcoTaxCalculationType EcoTaxCalculationType { get; set; }

        public int UserId { get; set; }

        public int CloseUserId { get; set; }

        public DateTime SystemEntryDate { get; set; }

        public int SortLevel { get; set; }

        public int TotalPrintAmount { get; set; }

        public bool StockWasValidated { get; set; }

        public bool IsChecked { get; set; }

        public string Error { get; set; }

        public string Warning { get; set; }

        public bool HasError => !string.IsNullOrEmpty(Error);

        public List<DocumentReferenceBE> DetailReferences { get; set; }

        public List<SalesDocumentDetail> ChildDetails { get; set; }

        public List<SalesDocumentDetailComponent> Components { get; set; }

        public bool HasComponents => Components != null && Components.Count > 0;

        /// <summary>
        /// A returnable package given back by the customer: it is credited apart from the totals.
        /// </summary>
        public bool IsReturn => Item != null && Item.ItemType == (int)ItemType.ReturnablePackage && Quantity < 0;

        /// <summary>
        /// A cash-in or cash-out line on a document that is not a cashier document.
        /// </summary>
        public bool CashierItemSoldWithoutCashierDocument(ItemTransactionDocument document)
        {
            if (Item == null || (Item.ItemType != (int)ItemType.CashIn && Item.ItemType != (int)ItemType.CashOut)) {
                return false;
            }
            var type = document?.TypeEntity;
            return type == null || type.InvoiceType == null || !type.IsCashierDocument();
        }

        /// <summary>
        /// Key that groups the lines moving the same stock: item, then the attribute stock key,
        /// warehouse and batches when asked. GetUniqueKey(false, true, false) matches
        /// ItemStock.GetUniqueKey() for the same item and attributes.
        /// </summary>
        public string GetUniqueKey(bool includeWarehouse, bool includeAttributes = true, bool includeBatches = false)
        {
            var stock = new ItemStock { ItemKeyId = ItemKeyId, WarehouseId = OriginWarehouse };
            if (includeAttributes && HasAttributes()) {
                stock.Attributes = ItemAttributes;
            }
            var key = stock.GetUniqueKey(includeWarehouse);
            if (includeBatches && Batches != null && Batches.Count > 0) {
                key += "|" + string.Join(",", Batches.Select(x => x.KeyId));
            }
            return key;
        }

        /// <summary>
        /// The line moves the stock of the other line's item: the same item, or, when asked, an
        /// item of the other line's composition.
        /// </summary>
        public bool EqualsOrContains(SalesDocumentDetail detail, bool searchItemCompositions)
        {
            if (detail == null || string.IsNullOrEmpty(ItemKeyId)) {
                return false;
            }
            if (string.Equals(ItemKeyId, detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase)) {
                return true;
            }
            return searchItemCompositions && CompositionQuantity(detail.ItemKeyId) != 0;
        }

        /// <summary>
        /// Quantity of the other line's stock this line moves: its own quantity for the same item,
        /// or its quantity times the composition quantity for a component of the other item.
        /// </summary>
        public decimal GetQuantity(SalesDocumentDetail detail, XConfigDocumentsTypesBE documentType, bool searchItemCompositions)
        {
            if (detail == null) {
                return 0;
            }
            if (string.Equals(ItemKeyId, detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase)) {
                return Quantity;
            }
            return searchItemCompositions ? Quantity * CompositionQuantity(detail.ItemKeyId) : 0;
        }

        private decimal CompositionQuantity(string compositeKeyId)
        {
            if (string.IsNullOrEmpty(compositeKeyId) || GlobalVars.GlobalDictionaryItemCompositions == null
                || !GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(compositeKeyId)) {
                return 0;
            }
            return GlobalVars.GlobalDictionaryItemCompositions[compositeKeyId]
                .Where(x => string.Equals(x.CompositionKeyId, ItemKeyId, StringComparison.InvariantCultureIgnoreCase))
                .Sum(x => x.Quantity);
        }

        /// <summary>
        /// Zeroes the amounts; with keepPrices the unit price and the discounts stay.
        /// </summary>
        public void ClearValues(bool keepPrices)
        {
            if (!keepPrices) {
                Price = new Price();
                DiscountPercent = new DiscountPercentage();
            }
            DiscountAmount = 0;
            HeaderDiscountAmount = 0;
            Total = 0;
            TotalAmount = 0;
            TotalIncome = 0;
            TotalNetAmount = 0;
            TotalTaxAmount = 0;
            TotalTaxes = 0;
            RoundValue = 0;
            HoldingTaxAmount = 0;
            Commission = 0;
            ServiceTaxValue = 0;
            if (TaxValue != null) {
                TaxValue.TaxAmount = 0;
                TaxValue.TaxIncidenceAmount = 0;
                TaxValue.TaxTotalAmount = 0;
                TaxValue.SecondaryTaxAmount = 0;
            }
        }

        /// <summary>
        /// New Guids for the line and its components; the children point at the new Guid.
        /// </summary>
        public void ResetGuids()
        {
            Guid = Guid.NewGuid();
            foreach (var component in Components) {
                component.Guid = Guid.NewGuid();
                component.ParentGuid = Guid;
            }
            foreach (var child in ChildDetails) {
                child.ParentGuid = Guid;
            }
        }

        public SalesDocumentDetail Clone()
        {
            return Clone(false, true, true);
        }

        /// <summary>
        /// A copy of the line. deepCopy gives it its own item, tax, measures and components;
        /// keepReferences keeps (a copy of) the line references, else they are dropped.
        /// </summary>
        public SalesDocumentDetail Clone(bool generateNewGuids, bool deepCopy = true, bool keepReferences = true)
        {
            var clone = (SalesDocumentDetail)MemberwiseClone();
            clone.PropertyChanged = null;
            CopyListsTo(clone);
            clone.DetailReferences = keepReferences ? DetailReferences?.ToList() : new List<DocumentReferenceBE>();
            clone.ChildDetails = ChildDetails?.ToList();
            clone.TaxValues = TaxValues?.ToList();
            clone.Components = Components?.ToList();
            if (deepCopy) {
                clone.Item = Item?.Clone();
                clone.TaxValue = TaxValue?.Clone();
                clone.ItemMeasure = ItemMeasure?.Clone();
                clone.Components = Components?.Select(x => x.Clone(generateNewGuids)).ToList();
            }
            if (generateNewGuids) {
                clone.Guid = Guid.NewGuid();
                foreach (var component in clone.Components ?? new List<SalesDocumentDetailComponent>()) {
                    component.ParentGuid = clone.Guid;
                }
            }
            return clone;
        }
    }
}
