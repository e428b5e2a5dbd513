using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One line of a price table (table PriceTableItems): the price and discounts of an item or of
    /// an item group on the table's price line.
    /// </summary>
    public class PriceTableItem
    {
        public int PriceLineId { get; set; }

        /// <summary>
        /// The item key, or the group id for a group line.
        /// </summary>
        public string ItemKeyId { get; set; }

        public string ItemAttributeCode { get; set; }

        public PriceTableItemType ItemType { get; set; }

        public decimal PercentageReference { get; set; }

        public CommonStructures.DiscountPercentage Discounts { get; set; }

        public CommonStructures.Price Prices { get; set; }

        public bool IsTaxIncludedPrice { get; set; }

        /// <summary>
        /// The price line of the item the price is taken from while editing; 0 keeps the price.
        /// </summary>
        public int ItemPriceLineId { get; set; }

        /// <summary>
        /// The key of the line within its table: item (or group) key and attribute code.
        /// </summary>
        public string UniqueKeyHolder
        {
            get { return ItemKeyId + (string.IsNullOrEmpty(ItemAttributeCode) ? string.Empty : "|" + ItemAttributeCode); }
        }

        /// <summary>
        /// The description of the item or group, as the program holds it.
        /// </summary>
        public string DescriptionHolder
        {
            get
            {
                if (ItemType == PriceTableItemType.ItemGroup)
                {
                    ItemGroupBE group = GlobalVars.GlobalListItemGroups?.Find(g => g.Id.ToString() == ItemKeyId);
                    return group?.Description;
                }
                return ItemKeyId != null && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(ItemKeyId)
                    ? GlobalVars.GlobalDictionaryItems[ItemKeyId].Description
                    : null;
            }
        }

        /// <summary>
        /// The line's values as the price table screen's grid shows them.
        /// </summary>
        public string ItemTypeHolder => ItemType.GetEnumDisplayName();

        public string PriceHolder => Price.ToString("0.00");

        public string Discount1Holder => Discount1.ToString("0.00");

        public string Discount2Holder => Discount2.ToString("0.00");

        public string Discount3Holder => Discount3.ToString("0.00");

        public string ItemPriceLineHolder => ((PriceLines)ItemPriceLineId).GetEnumDisplayName();

        /// <summary>
        /// The price with or without tax, as the line's IsTaxIncludedPrice says; set, the other price
        /// follows from the item's tax.
        /// </summary>
        public decimal Price
        {
            get { return Prices.GetPrice(IsTaxIncludedPrice); }
            set
            {
                ItemBE item = null;
                if (ItemType == PriceTableItemType.Item && ItemKeyId != null)
                    GlobalVars.GlobalDictionaryItems?.TryGetValue(ItemKeyId, out item);
                decimal tax = item?.TaxRate ?? 0m;
                Prices = IsTaxIncludedPrice
                    ? new CommonStructures.Price { TaxIncludedPrice = value, NetPrice = Calculate.CalculateNetPrice(value, tax) }
                    : new CommonStructures.Price { NetPrice = value, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(value, tax) };
            }
        }

        public decimal Discount1
        {
            get { return Discounts.Percentage1; }
            set { CommonStructures.DiscountPercentage d = Discounts; d.Percentage1 = value; Discounts = d; }
        }

        public decimal Discount2
        {
            get { return Discounts.Percentage2; }
            set { CommonStructures.DiscountPercentage d = Discounts; d.Percentage2 = value; Discounts = d; }
        }

        public decimal Discount3
        {
            get { return Discounts.Percentage3; }
            set { CommonStructures.DiscountPercentage d = Discounts; d.Percentage3 = value; Discounts = d; }
        }
    }
}
