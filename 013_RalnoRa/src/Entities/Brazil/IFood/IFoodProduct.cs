/*
 * An iFood catalog product for JSON, with text fields, image references, its option groups and a
 * fixed serving value, and an ItemBE converts implicitly into it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.IFood;

namespace RalnoRa.Entities.Brazil.IFood
{
    public class IFoodProduct
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("additionalInformation")]
        public string AdditionalInformation { get; set; }

        [JsonProperty("imagePath")]
        public string ImagePath { get; set; }

        [JsonProperty("ean")]
        public string Ean { get; set; }

        [JsonProperty("serving")]
        public string Serving => "NOT_APPLICABLE";

        [JsonProperty("optionGroups")]
        public List<IFoodOptionGroup> OptionGroups { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        /// <summary>
        /// Creates an empty product and returns whatever Update, an extension brought in by the
        /// business namespace, returns after filling it from the item.
        /// </summary>
        public static implicit operator IFoodProduct(ItemBE item)
        {
            return new IFoodProduct().Update(item);
        }
    }
}
