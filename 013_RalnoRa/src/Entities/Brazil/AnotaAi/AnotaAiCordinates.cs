/*
 * Binds a delivery address's latitude and longitude, both kept as strings.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiCordinates
    {
        [JsonProperty(PropertyName = "latitude")]
        public string Latitude { get; set; }
        [JsonProperty(PropertyName = "longitude")]
        public string Longitude { get; set; }
    }
}
