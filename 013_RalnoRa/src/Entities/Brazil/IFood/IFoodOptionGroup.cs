/*
 * A group of options in iFood catalog JSON, with min and max bounds, a position, a type string and
 * the ids of the options it contains.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.IFood
{
    public class IFoodOptionGroup
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        /// <summary>
        /// A public field rather than a getter-only property, so it starts as "AVAILABLE" but
        /// incoming JSON can overwrite it.
        /// </summary>
        [JsonProperty("status")] 
        public string Status = "AVAILABLE";

        [JsonProperty("optionGroupType")]
        public string OptionGroupType { get; set; }

        [JsonProperty("optionIds")]
        public List<string> OptionIds { get; set; }
    }
}
