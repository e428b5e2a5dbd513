namespace RalnoRa.Entities.WooCommerce
{
    /// <summary>
    /// An image of a product: the shop's id once uploaded (none before), or the address it is taken from.
    /// </summary>
    public class WooCommerceImage
    {
        public int? id { get; set; }

        public string name { get; set; }

        public string src { get; set; }
    }
}
