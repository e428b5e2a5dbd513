/*
 * Request body for the products/batch endpoint, listing products to create, products to update and
 * ids to delete. Each list starts empty, so an unused one serializes as [].
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.WooCommerce
{
    public class WooCommerceProductBatch
    {
        public const string Endpoint = "products/batch";

        [JsonProperty("create")]
        public List<WooCommerceProduct> Create { get; set; } = new List<WooCommerceProduct>();

        [JsonProperty("update")]
        public List<WooCommerceProduct> Update { get; set; } = new List<WooCommerceProduct>();

        [JsonProperty("delete")]
        public List<int> Delete { get; set; } = new List<int>();
    }
}
