using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.WooCommerce
{
    /// <summary>
    /// A global product attribute of the shop (products/attributes) with its terms, which are read
    /// separately and never sent.
    /// </summary>
    public class WooCommerceAttribute
    {
        public int id { get; set; }
        public string name { get; set; }

        [JsonIgnore]
        public List<WooCommerceAttributeTerm> terms { get; set; }

        /// <summary>
        /// The shop attribute to create for an item attribute.
        /// </summary>
        public static WooCommerceAttribute From(ItemAttribute attribute)
        {
            return new WooCommerceAttribute { name = attribute.Name };
        }
    }
}
