using Newtonsoft.Json;

namespace RalnoRa.Entities.WooCommerce
{
    /// <summary>
    /// A product category of the shop (products/categories). localId and parentLocalId link it to the
    /// item group it stands for here, and are never sent.
    /// </summary>
    public class WooCommerceCategory : WordPressObject
    {
        public WooCommerceCategory()
        {
        }

        public WooCommerceCategory(string name, int parent, int localId, int parentLocalId, string slug)
        {
            this.name = name;
            this.parent = parent;
            this.localId = localId;
            this.parentLocalId = parentLocalId;
            this.slug = slug;
        }

        public string name { get; set; }

        public string slug { get; set; }

        /// <summary>
        /// Id of the parent category in the shop, 0 for a top category.
        /// </summary>
        public int parent { get; set; }

        [JsonIgnore]
        public int localId { get; set; }

        [JsonIgnore]
        public int parentLocalId { get; set; }
    }
}
