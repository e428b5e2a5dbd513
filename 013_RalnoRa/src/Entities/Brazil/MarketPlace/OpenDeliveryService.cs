using Newtonsoft.Json;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMerchant;

namespace RalnoRa.Entities.Brazil.MarketPlace
{
    /// <summary>
    /// A service (delivery, takeout, indoor) of the merchant as published to the platform: its
    /// status, the menu it sells and its opening hours.
    /// </summary>
    public class OpenDeliveryService
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "serviceType")]
        public string ServiceType { get; set; }

        [JsonProperty(PropertyName = "menuId")]
        public string MenuId { get; set; }

        [JsonProperty(PropertyName = "serviceHours")]
        public OpenDeliveryServiceHours ServiceHours { get; set; }
    }
}
