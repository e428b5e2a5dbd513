using System.Collections.Generic;
using System.Linq;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Prices of the variants of an item. A variant without a price of its own takes the item's
    /// prices. Price line 0 is the purchase price, lines 1 to 5 the sale price lines.
    /// </summary>
    public class AttributePriceInfo
    {
        private readonly ItemAttributeInfo _owner;

        public AttributePriceInfo(ItemAttributeInfo owner)
        {
            _owner = owner;
            Prices = new List<ItemAttributePrices>();
        }

        public List<ItemAttributePrices> Prices { get; set; }

        public bool HasPrices => Prices != null && Prices.Count > 0;

        /// <summary>How the variants are priced: the item's attribute price mode.</summary>
        public ItemAttributePriceMode PriceMode
        {
            get { return _owner?.PriceMode ?? ItemAttributePriceMode.Undefined; }
            set { if (_owner != null) _owner.PriceMode = value; }
        }

        public bool HasPriceMode => _owner != null && _owner.PriceMode != ItemAttributePriceMode.Undefined;

        /// <summary>
        /// The price row of the variant with these values (in any order), or null.
        /// </summary>
        public ItemAttributePrices GetItemAttributePrice(List<ItemAttributeElement> elements)
        {
            if (!HasPrices || elements == null || elements.Count == 0) {
                return null;
            }
            var wanted = ItemAttributeElement.GetKey(ItemAttributeElement.KeysOrderByAttributeId(elements));
            return Prices.FirstOrDefault(x => ItemAttributeElement.GetKey(ItemAttributeElement.KeysOrderByAttributeId(ItemAttributeElement.FromKey(x.AttributesKey))) == wanted);
        }

        /// <summary>
        /// The sale price lines of the variant, or of the item when the variant has none.
        /// </summary>
        public PriceLines GetPriceLines(List<ItemAttributeElement> elements)
        {
            var prices = GetItemAttributePrice(elements);
            if (prices != null) {
                return prices.PriceLines;
            }
            var item = _owner?.Item;
            var lines = new PriceLines();
            if (item != null) {
                lines.Line1 = new Price { NetPrice = item.NetPrice1, TaxIncludedPrice = item.RetailPrice1 };
                lines.Line2 = new Price { NetPrice = item.NetPrice2, TaxIncludedPrice = item.RetailPrice2 };
                lines.Line3 = new Price { NetPrice = item.NetPrice3, TaxIncludedPrice = item.RetailPrice3 };
                lines.Line4 = new Price { NetPrice = item.NetPrice4, TaxIncludedPrice = item.RetailPrice4 };
                lines.Line5 = new Price { NetPrice = item.NetPrice5, TaxIncludedPrice = item.RetailPrice5 };
            }
            return lines;
        }

        /// <summary>
        /// Price line 0 (purchase) to 5 of the variant.
        /// </summary>
        public Price GetPrice(int priceLine, List<ItemAttributeElement> elements)
        {
            if (priceLine == 0) {
                var prices = GetItemAttributePrice(elements);
                if (prices != null) {
                    return prices.PurchasePrice;
                }
                var item = _owner?.Item;
                return item == null ? new Price() : new Price { NetPrice = item.PurchaseNetPrice, TaxIncludedPrice = item.PurchasePrice };
            }
            return ItemDocAttributeInfo.GetLine(GetPriceLines(elements), priceLine);
        }
    }
}
