/*
 * Current price and its original value, both doubles, for iFood JSON.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.IFood
{
    public class IFoodPrice
    {
        [JsonProperty("value")]
        public double Value { get; set; }

        [JsonProperty("originalValue")]
        public double OriginalValue { get; set; }
    }
}
