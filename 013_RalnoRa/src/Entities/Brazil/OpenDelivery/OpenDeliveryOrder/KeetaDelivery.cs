/*
 * Newtonsoft.Json data classes for an order's delivery block and for a pair of coordinates, whose
 * properties are bound to the exact camelCase JSON keys named in each attribute.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    public class OpenDeliveryDelivery
    {
        [JsonProperty(PropertyName = "deliveredBy")]
        public string DeliveredBy { get; set; }

        [JsonProperty(PropertyName = "deliveryAddress")]
        public OpenDeliveryDeliveryAddress DeliveryAddress { get; set; }

        [JsonProperty(PropertyName = "estimatedDeliveryDateTime")]
        public DateTime EstimatedDeliveryDateTime { get; set; }

        /// <summary>
        /// Nullable, unlike EstimatedDeliveryDateTime above, so a missing or null
        /// "deliveryDateTime" stays null and is not read as the DateTime default.
        /// </summary>
        [JsonProperty(PropertyName = "deliveryDateTime")]
        public DateTime? DeliveryDateTime { get; set; }

        [JsonProperty(PropertyName = "pickupCode")]
        public string PickupCode { get; set; }
    }

    /// <summary>
    /// Latitude and longitude stay as the JSON text, and no number parsing or range check happens
    /// here.
    /// </summary>
    public class OpenDeliveryCoordinates
    {
        [JsonProperty(PropertyName = "latitude")]
        public string Latitude { get; set; }
        [JsonProperty(PropertyName = "longitude")]
        public string Longitude { get; set; }
    }
}
