/*
 * Maps one additional fee of an AnotaAi order from JSON: its type, description and decimal value.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiAdditionalFees
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "value")]
        public decimal Value { get; set; }
    }
}
