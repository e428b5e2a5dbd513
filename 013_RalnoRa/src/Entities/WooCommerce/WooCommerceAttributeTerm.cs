namespace RalnoRa.Entities.WooCommerce
{
    /// <summary>
    /// A value of a global product attribute (products/attributes/{id}/terms).
    /// </summary>
    public class WooCommerceAttributeTerm
    {
        public int id { get; set; }

        public string name { get; set; }

        public string slug { get; set; }

        /// <summary>
        /// The term to create for an item attribute value.
        /// </summary>
        public static WooCommerceAttributeTerm From(ItemAttributeValue value)
        {
            return new WooCommerceAttributeTerm { name = value.Value };
        }
    }
}
