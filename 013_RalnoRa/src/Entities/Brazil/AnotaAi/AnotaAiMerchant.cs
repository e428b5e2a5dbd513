/*
 * Binds the merchant data of an AnotaAi order; the JSON key merchant fills RestaurantId, while id,
 * name and unit map directly.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiMerchant
    {
        [JsonProperty(PropertyName = "merchant")]
        public string RestaurantId { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "unit")]
        public string Unit { get; set; }
    }
}
