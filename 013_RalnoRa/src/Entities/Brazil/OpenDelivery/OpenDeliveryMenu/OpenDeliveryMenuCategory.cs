using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// A category of a menu (Open Delivery categories[]): its item offers, in order.
    /// </summary>
    public class OpenDeliveryMenuCategory
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "image")]
        public OpenDeliveryImage Image { get; set; }

        [JsonProperty(PropertyName = "externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty(PropertyName = "status")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryEntityStatus Status { get; set; }

        [JsonProperty(PropertyName = "availabilityId")]
        public List<string> AvailabilityId { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "itemOfferId")]
        public List<string> ItemOfferId { get; set; } = new List<string>();
    }
}
