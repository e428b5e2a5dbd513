using Newtonsoft.Json;

namespace RalnoRa.Entities.IFood
{
    /// <summary>
    /// Where an iFood order goes; State is the two-letter state (XX when unknown).
    /// </summary>
    public class IFoodDeliveryAddress
    {
        [JsonProperty("streetName")]
        public string StreetName { get; set; }

        [JsonProperty("streetNumber")]
        public string StreetNumber { get; set; }

        [JsonProperty("formattedAddress")]
        public string FormattedAddress { get; set; }

        [JsonProperty("neighborhood")]
        public string Neighborhood { get; set; }

        [JsonProperty("complement")]
        public string Complement { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("coordinates")]
        public IFoodCoordinates Coordinates { get; set; }
    }

    /// <summary>
    /// Kept as text, as the customer and address records store them.
    /// </summary>
    public class IFoodCoordinates
    {
        [JsonProperty("latitude")]
        public string Latitude { get; set; }

        [JsonProperty("longitude")]
        public string Longitude { get; set; }
    }
}
