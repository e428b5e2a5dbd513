/*
 * One selectable option in iFood catalog JSON, tying a product id to its price, its position among
 * sibling options and optional per-context price overrides.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.IFood
{
    public class IFoodOption
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Read-only, so serialization always emits "AVAILABLE" whatever the payload held.
        /// </summary>
        [JsonProperty("status")]
        public string Status => "AVAILABLE";

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("price")]
        public IFoodPrice Price { get; set; }

        [JsonProperty("contextModifiers")]
        public List<IFoodContextModifier> ContextModifiers { get; set; }

        [JsonProperty("externalCode")]
        public string ExternalCode { get; set; }
    }
}
