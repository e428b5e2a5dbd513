/*
 * Binds the delivery address of an AnotaAi order from JSON, with each property mapped to its
 * camelCase key. Every field is a string except Coordinates, which nests an AnotaAiCordinates
 * object. Street number and postal code therefore keep their text exactly as sent.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiDeliveryAddress
    {
        [JsonProperty(PropertyName = "formattedAddress")]
        public string FormattedAddress { get; set; }
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        /// <summary>
        /// Stays null when the order JSON has no coordinates block.
        /// </summary>
        [JsonProperty(PropertyName = "coordinates")]
        public AnotaAiCordinates Coordinates { get; set; }
        [JsonProperty(PropertyName = "neighborhood")]
        public string Neighborhood { get; set; }
        [JsonProperty(PropertyName = "streetName")]
        public string StreetName { get; set; }
        [JsonProperty(PropertyName = "streetNumber")]
        public string StreetNumber { get; set; }
        [JsonProperty(PropertyName = "postalCode")]
        public string PostalCode { get; set; }
        [JsonProperty(PropertyName = "reference")]
        public string Reference { get; set; }
        [JsonProperty(PropertyName = "complement")]
        public string Complement { get; set; }
    }
}
