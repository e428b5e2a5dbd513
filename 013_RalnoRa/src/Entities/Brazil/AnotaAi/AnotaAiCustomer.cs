/*
 * Binds the customer block of an AnotaAi order: id, name and phone, all as strings.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiCustomer
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
    }
}
