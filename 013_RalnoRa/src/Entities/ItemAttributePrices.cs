using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The prices of one variant of an item (a row of ItemAttributePrices): the variant is the
    /// attributes key (its attribute values), with a purchase price and five sale price lines.
    /// </summary>
    public class ItemAttributePrices
    {
        public ItemAttributePrices()
        {
        }

        public ItemAttributePrices(string attributesKey)
        {
            AttributesKey = attributesKey;
        }

        public string ItemKeyId { get; set; }

        /// <summary>
        /// Stored in the ItemAttributeCode column.
        /// </summary>
        public string AttributesKey { get; set; }

        public Price PurchasePrice { get; set; }
        public Price Price1 { get; set; }
        public Price Price2 { get; set; }
        public Price Price3 { get; set; }
        public Price Price4 { get; set; }
        public Price Price5 { get; set; }

        /// <summary>
        /// The five sale price lines, Price1 to Price5.
        /// </summary>
        public PriceLines PriceLines
        {
            get
            {
                return new PriceLines { Line1 = Price1, Line2 = Price2, Line3 = Price3, Line4 = Price4, Line5 = Price5 };
            }
        }
    }
}
