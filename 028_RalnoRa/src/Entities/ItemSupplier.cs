/*
 * Holds one supplier's terms for an item: its code at that supplier, net and retail prices,
 * currency, three discounts, minimum order, unit of measure and details of the last document with
 * that supplier. Almost every property stores and returns its own field with no checks, and its
 * attributes give the display name, column width, cell template and grid or tab visibility. Two
 * properties are derived. SupplierName is looked up from the global entity list by SupplierId and
 * cached, and setting SupplierId clears that cache. DocumentHolder builds a read-only label from
 * the three last-document fields.
 */
using System;
using System.Linq;

namespace RalnoRa.Entities
{
    [Utils.UniqueKeyId(new string[] { "ItemId", "SupplierId", "SupplierItemId" }, null)]
    [Utils.ClassTranslation(32182, 32181)]
    public partial class ItemSupplier
    {
        private string _itemId;
        private string _supplierId;
        // Cache behind SupplierName; it stays null until a read finds a matching entity, and the
        // SupplierId setter resets it.
        private string _supplierName;
        private string _supplierItemId;
        private decimal _netPrice;
        private decimal _retailPrice;
        // Left unset, this keeps the default DateTime value, DateTime.MinValue.
        private DateTime _costPriceDate;
        private string _currencyKeyId;
        private decimal _currencyRate;
        private decimal _discount1;
        private decimal _discount2;
        private decimal _discount3;
        private decimal _minOrder;
        // The three last-document fields are combined by DocumentHolder and named, as strings, in
        // its EntityLinkCellTemplate attribute.
        private int _lastDocSeries;
        private string _lastDocType;
        private int _lastDocNumber;
        private decimal _lastQuantity;
        private decimal _lastNetAmount;
        private int _unitOfMeasure;
        // Sets nothing, so strings start null and numbers start at zero until the properties are
        // assigned.
        public ItemSupplier()
        {

        }
        // Its BrowsableFlags value is InQuicksearches only, without the grid and tab flags that
        // most other properties carry.
        [Utils.DisplayNameLocalized(32163, null)]
        [Utils.ColumnWidth(75)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.InQuicksearches)]
        public string ItemId
        {
            get
            {
                return _itemId;
            }
            set
            {
                _itemId = value;
            }
        }
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.DisplayNameLocalized(32164, null)]
        [Utils.ColumnWidth(75)]
        public string SupplierId
        {
            get
            {
                // Only null becomes the empty string; an empty string is returned as it is, so
                // callers never get null from this getter.
                if (ReferenceEquals(_supplierId, null))
                {
                    return "";
                }
                return _supplierId;
            }
            set
            {
                _supplierId = value;
                // Clearing the cached name here makes the next SupplierName read look up the new
                // id, so the name follows the id.
                _supplierName = null;
            }
        }
        [Utils.ColumnWidth(150)]
        [Utils.DisplayNameLocalized(32232, null)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        public string SupplierName
        {
            get
            {
                // The name is looked up lazily and cached in the field; the SupplierId setter
                // clears the cache, so the next read looks the name up again.
                if (string.IsNullOrEmpty(_supplierName))
                {
                    // The lookup compares the raw field, so while no id is set it searches for a
                    // null KeyId, not the empty string the SupplierId getter would return.
                    // FirstOrDefault takes the first match when several entities share a KeyId.
                    Entity _supplier=Utils.GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == _supplierId);
                    // With no match the cache stays empty, so every later read repeats the search
                    // until a matching entity appears.
                    if (_supplier != null)
                    {
                        _supplierName = _supplier.Name;
                    }
                }
                // Can be null when no entity in the global list has this supplier id.
                return _supplierName;
            }
        }
        [Utils.DisplayNameLocalized(32165, null)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.ColumnWidth(75)]
        public string SupplierItemId
        {
            get
            {
                return _supplierItemId;
            }
            set
            {
                _supplierItemId = value;
            }
        }
        // Prices are stored as given; nothing here checks their sign or works out one price from
        // another.
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.DisplayNameLocalized(32166, null)]
        [Utils.ColumnWidth(75)]
        [Utils.AmountCellTemplate(true)]
        public decimal NetPrice
        {
            get
            {
                return _netPrice;
            }
            set
            {
                _netPrice = value;
            }
        }
        [Utils.DisplayNameLocalized(32167, null)]
        [Utils.ColumnWidth(75)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.AmountCellTemplate(true)]
        public decimal RetailPrice
        {
            get
            {
                return _retailPrice;
            }
            set
            {
                _retailPrice = value;
            }
        }
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.DisplayNameLocalized(32168, null)]
        [Utils.ColumnWidth(75)]
        public DateTime CostPriceDate
        {
            get
            {
                return _costPriceDate;
            }
            set
            {
                _costPriceDate = value;
            }
        }
        // Like CurrencyRate, LastDocSeries, LastDocType, LastDocNumber and UnitOfMeasure, this
        // property has no BrowsableFlags attribute.
        [Utils.DisplayNameLocalized(32169, null)]
        [Utils.ColumnWidth(75)]
        public string CurrencyKeyId
        {
            get
            {
                return _currencyKeyId;
            }
            set
            {
                _currencyKeyId = value;
            }
        }
        // The rate is kept beside the prices, but nothing in this class applies it to them.
        [Utils.ColumnWidth(75)]
        [Utils.DisplayNameLocalized(32170, null)]
        public decimal CurrencyRate
        {
            get
            {
                return _currencyRate;
            }
            set
            {
                _currencyRate = value;
            }
        }
        // Each of the three discounts is an independent stored value; this class does not combine
        // them or limit their range.
        [Utils.PercentageCellTemplate()]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.DisplayNameLocalized(32171, null)]
        [Utils.ColumnWidth(75)]
        public decimal Discount1
        {
            get
            {
                return _discount1;
            }
            set
            {
                _discount1 = value;
            }
        }
        [Utils.ColumnWidth(75)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.PercentageCellTemplate()]
        [Utils.DisplayNameLocalized(32172, null)]
        public decimal Discount2
        {
            get
            {
                return _discount2;
            }
            set
            {
                _discount2 = value;
            }
        }
        [Utils.ColumnWidth(75)]
        [Utils.DisplayNameLocalized(32173, null)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.PercentageCellTemplate()]
        public decimal Discount3
        {
            get
            {
                return _discount3;
            }
            set
            {
                _discount3 = value;
            }
        }
        // Stored as given with no range check; zero is the default when nothing is set.
        [Utils.QuantityCellTemplate()]
        [Utils.DisplayNameLocalized(32174, null)]
        [Utils.ColumnWidth(75)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        public decimal MinOrder
        {
            get
            {
                return _minOrder;
            }
            set
            {
                _minOrder = value;
            }
        }
        [Utils.ColumnWidth(75)]
        [Utils.DisplayNameLocalized(32175, null)]
        public int LastDocSeries
        {
            get
            {
                return _lastDocSeries;
            }
            set
            {
                _lastDocSeries = value;
            }
        }
        [Utils.DisplayNameLocalized(32176, null)]
        [Utils.ColumnWidth(75)]
        public string LastDocType
        {
            get
            {
                return _lastDocType;
            }
            set
            {
                _lastDocType = value;
            }
        }
        [Utils.DisplayNameLocalized(32177, null)]
        [Utils.ColumnWidth(75)]
        public int LastDocNumber
        {
            get
            {
                return _lastDocNumber;
            }
            set
            {
                _lastDocNumber = value;
            }
        }
        [Utils.DisplayNameLocalized(32178, null)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.QuantityCellTemplate()]
        [Utils.ColumnWidth(75)]
        public decimal LastQuantity
        {
            get
            {
                return _lastQuantity;
            }
            set
            {
                _lastQuantity = value;
            }
        }
        [Utils.DisplayNameLocalized(32033, null)]
        [Utils.ColumnWidth(75)]
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.EditableInGrid | Utils.BrowsableFlagTypes.EditableInTab)]
        [Utils.AmountCellTemplate(true)]
        public decimal LastNetAmount
        {
            get
            {
                return _lastNetAmount;
            }
            set
            {
                _lastNetAmount = value;
            }
        }
        [Utils.ColumnWidth(75)]
        [Utils.DisplayNameLocalized(32180, null)]
        public int UnitOfMeasure
        {
            get
            {
                return _unitOfMeasure;
            }
            set
            {
                _unitOfMeasure = value;
            }
        }
        // The attribute names LastDocType, LastDocSeries and LastDocNumber as strings, so renaming
        // those properties means updating these strings as well.
        [Utils.BrowsableFlags(Utils.BrowsableFlagTypes.BrowsableInGrid | Utils.BrowsableFlagTypes.BrowsableInTab)]
        [Utils.ColumnWidth(75)]
        [Utils.EntityLinkCellTemplate("LastDocType", Utils.DocTypeField.KeyId, "LastDocSeries", "LastDocNumber")]
        [Utils.DisplayNameLocalized(31810, null)]
        public string DocumentHolder
        {
            get
            {
                // Any one non-default part is enough to build the label; the empty string comes
                // back only when the type is null or empty and both numbers are zero.
                if (!string.IsNullOrEmpty(_lastDocType) || _lastDocSeries != 0 || _lastDocNumber != 0)
                {
                    // For example, type "INV", series 2 and number 15 give "INV 2/15". A null type
                    // with series 0 and number 5 gives " 0/5", because a null string joins as
                    // nothing.
                    return _lastDocType + " " + _lastDocSeries + "/" + _lastDocNumber;
                }
                return "";
            }
        }
    }
}
