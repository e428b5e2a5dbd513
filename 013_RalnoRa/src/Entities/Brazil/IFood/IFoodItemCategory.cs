using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.IFood
{
    /// <summary>
    /// A category of an iFood catalog with its items; made from an item group (its id is the
    /// external code).
    /// </summary>
    public class IFoodItemCategory
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; } = "AVAILABLE";

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("template")]
        public string Template { get; set; } = "DEFAULT";

        /// <summary>
        /// The catalog the category was read from or written to (not sent).
        /// </summary>
        [JsonIgnore]
        public string CatalogId { get; set; }

        [JsonProperty("items")]
        public List<IFoodItem> Items { get; set; }

        public static explicit operator IFoodItemCategory(ItemGroupBE group)
        {
            var category = new IFoodItemCategory();
            category.ExternalCode = group.Id.ToString();
            category.Name = group.Description;
            return category;
        }
    }
}
