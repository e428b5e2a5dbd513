/*
 * Stores, for one item key, five net prices, five retail prices, an integer tax value, a date,
 * boolean flags and identifiers as plain get/set properties, each backed by its own private field
 * with no validation. Attributes on each property carry display metadata such as localized name
 * ids, column widths, cell templates and list or form visibility flags. The only computed member,
 * DescriptionHolder, looks up ItemKeyId in the global item list on every read. No setter depends
 * on another, so properties can be assigned in any order, and DescriptionHolder reflects whatever
 * ItemKeyId holds when it is read.
 */
using System;
using RalnoRa.Utils;
using System.Linq;

namespace RalnoRa.Entities
{
    public partial class ItemTempPrices
    {
        /// <summary>
        /// The constructor is empty, so every field keeps its default: prices and tax are 0, flags
        /// are false, strings are null and the date is DateTime.MinValue.
        /// </summary>
        public ItemTempPrices()
        {
        }

        /// <summary>
        /// DescriptionHolder compares this value to ItemBE.KeyId with ordinary string equality,
        /// which is case-sensitive, so "a1" does not match "A1".
        /// </summary>
        private string _itemKeyId;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInForm|BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31311)]
        [ColumnWidth(150)]
        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        /// <summary>
        /// NetPrice1 through NetPrice5 all carry the same localized name id 31348, so a caption
        /// built from that id alone is identical for all five.
        /// </summary>
        private decimal _netPrice1;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31348)]
        [AmountCellTemplate(true)]
        public decimal NetPrice1
        {
            get { return _netPrice1; }
            set { _netPrice1 = value; }
        }

        private decimal _netPrice2;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31348)]
        [AmountCellTemplate(true)]
        public decimal NetPrice2
        {
            get { return _netPrice2; }
            set { _netPrice2 = value; }
        }

        private decimal _netPrice3;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31348)]
        [AmountCellTemplate(true)]
        public decimal NetPrice3
        {
            get { return _netPrice3; }
            set { _netPrice3 = value; }
        }

        private decimal _netPrice4;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31348)]
        [AmountCellTemplate(true)]
        public decimal NetPrice4
        {
            get { return _netPrice4; }
            set { _netPrice4 = value; }
        }

        private decimal _netPrice5;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31348)]
        [AmountCellTemplate(true)]
        public decimal NetPrice5
        {
            get { return _netPrice5; }
            set { _netPrice5 = value; }
        }

        /// <summary>
        /// RetailPrice1 through RetailPrice5 likewise share one localized name id, 31342.
        /// </summary>
        private decimal _retailPrice1;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31342)]
        [AmountCellTemplate(true)]
        public decimal RetailPrice1
        {
            get { return _retailPrice1; }
            set { _retailPrice1 = value; }
        }

        private decimal _retailPrice2;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31342)]
        [AmountCellTemplate(true)]
        public decimal RetailPrice2
        {
            get { return _retailPrice2; }
            set { _retailPrice2 = value; }
        }

        private decimal _retailPrice3;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31342)]
        [AmountCellTemplate(true)]
        public decimal RetailPrice3
        {
            get { return _retailPrice3; }
            set { _retailPrice3 = value; }
        }

        private decimal _retailPrice4;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31342)]
        [AmountCellTemplate(true)]
        public decimal RetailPrice4
        {
            get { return _retailPrice4; }
            set { _retailPrice4 = value; }
        }

        private decimal _retailPrice5;
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31342)]
        [AmountCellTemplate(true)]
        public decimal RetailPrice5
        {
            get { return _retailPrice5; }
            set { _retailPrice5 = value; }
        }

        /// <summary>
        /// The type is a non-nullable DateTime, so an unset date reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        private DateTime _applyPricesDate;
        [DisplayNameLocalized(32820)]
        [ColumnWidth(150)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInForm | BrowsableFlagTypes.InLists)]
        public DateTime ApplyPricesDate
        {
            get { return _applyPricesDate; }
            set { _applyPricesDate = value; }
        }

        /// <summary>
        /// Nothing in this class links this flag to ApplyPricesDate; either can be set without the
        /// other.
        /// </summary>
        private bool _applyOnDate;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool ApplyOnDate
        {
            get { return _applyOnDate; }
            set { _applyOnDate = value; }
        }

        private Guid _appTaskGuid;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Guid AppTaskGuid
        {
            get { return _appTaskGuid; }
            set { _appTaskGuid = value; }
        }

        /// <summary>
        /// IgnorePrice1 through IgnorePrice5 pair by number with the five price slots, but setting
        /// one here does not change or clear the matching stored price.
        /// </summary>
        private bool _ignorePrice1;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IgnorePrice1
        {
            get { return _ignorePrice1; }
            set { _ignorePrice1 = value; }
        }

        private bool _ignorePrice2;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IgnorePrice2
        {
            get { return _ignorePrice2; }
            set { _ignorePrice2 = value; }
        }

        private bool _ignorePrice3;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IgnorePrice3
        {
            get { return _ignorePrice3; }
            set { _ignorePrice3 = value; }
        }

        private bool _ignorePrice4;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IgnorePrice4
        {
            get { return _ignorePrice4; }
            set { _ignorePrice4 = value; }
        }

        private bool _ignorePrice5;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IgnorePrice5
        {
            get { return _ignorePrice5; }
            set { _ignorePrice5 = value; }
        }

        /// <summary>
        /// DocumentGuid and DetailGuid are strings, unlike AppTaskGuid, so assigning them performs
        /// no GUID format check.
        /// </summary>
        private string _documentGuid;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string DocumentGuid
        {
            get { return _documentGuid; }
            set { _documentGuid = value; }
        }

        private string _detailGuid;
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string DetailGuid
        {
            get { return _detailGuid; }
            set { _detailGuid = value; }
        }

        /// <summary>
        /// Stored as a plain int that defaults to 0; no range is enforced here.
        /// </summary>
        private int _newTax;
        [TaxCellTemplate()]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInForm | BrowsableFlagTypes.InLists)]
        public int NewTax
        {
            get { return _newTax; }
            set { _newTax = value; }
        }

        private string _descriptionHolder;
        /// <summary>
        /// Read-only and computed on each access, so the backing field declared above it is never
        /// assigned or read.
        /// </summary>
        public string DescriptionHolder
        {
            get
            {
                // FirstOrDefault scans the whole global list each time. For example, with items
                // keyed "A1" and "B2" and _itemKeyId "B2", the second item matches and its
                // Description is returned. If _itemKeyId is null, only an item whose KeyId is also
                // null matches. If the global list itself is null, FirstOrDefault throws
                // ArgumentNullException.
                ItemBE _item = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == _itemKeyId);
                // When no item matches, the result is null rather than an empty string.
                return _item != null ? _item.Description : null;
            }
        }

    }
}
