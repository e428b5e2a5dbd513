/*
 * Product length, width and height as strings, for WooCommerce product JSON.
 */
namespace RalnoRa.Entities.WooCommerce
{
    public class WooCommerceProductDimension
    {
        public string length { get; set; }
        public string width { get; set; }
        public string height { get; set; }
    }
}
