using System.Collections.Generic;
using System.Linq;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The attribute values chosen on a document line, with the price lines of that variant.
    /// </summary>
    public class ItemDocAttributeInfo
    {
        public ItemDocAttributeInfo()
        {
            Attributes = new List<ItemAttributeElement>();
        }

        public List<ItemAttributeElement> Attributes { get; set; }

        public PriceLines PriceLines { get; set; }

        /// <summary>
        /// The chosen values of the given attributes, in the line's order.
        /// </summary>
        public List<ItemAttributeElement> GetElements(List<ItemAttribute> attributes)
        {
            if (Attributes == null || attributes == null) {
                return new List<ItemAttributeElement>();
            }
            return Attributes.Where(x => attributes.Any(a => a.Id == x.ItemAttributeId)).ToList();
        }

        /// <summary>
        /// The key of the stock row the line moves: the values of the stock attributes, sorted
        /// by attribute id.
        /// </summary>
        public string GetStockKey(List<ItemAttribute> stockAttributes)
        {
            return ItemAttributeElement.GetKey(ItemAttributeElement.KeysOrderByAttributeId(GetElements(stockAttributes)));
        }

        /// <summary>
        /// Sale price line 1 to 5 of the variant.
        /// </summary>
        public Price GetPrice(int priceLine)
        {
            return GetLine(PriceLines, priceLine);
        }

        /// <summary>
        /// True when every given value is among the line's values.
        /// </summary>
        public bool Contains(List<ItemAttributeElement> elements)
        {
            return elements != null && Attributes != null && elements.All(e => Attributes.Any(a =>
                a.ItemAttributeId == e.ItemAttributeId && a.ItemAttributeValueId == e.ItemAttributeValueId));
        }

        public ItemDocAttributeInfo Clone()
        {
            var clone = (ItemDocAttributeInfo)MemberwiseClone();
            clone.Attributes = Attributes?.ToList();
            return clone;
        }

        internal static Price GetLine(PriceLines lines, int priceLine)
        {
            switch (priceLine) {
                case 1: return lines.Line1;
                case 2: return lines.Line2;
                case 3: return lines.Line3;
                case 4: return lines.Line4;
                case 5: return lines.Line5;
                default: return new Price();
            }
        }
    }
}
