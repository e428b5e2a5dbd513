using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// An option of a group: an item of the menu at a price.
    /// </summary>
    public class OpenDeliveryOption
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "itemId")]
        public string ItemId { get; set; }

        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }

        [JsonProperty(PropertyName = "status")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryEntityStatus Status { get; set; }

        [JsonProperty(PropertyName = "price")]
        public OpenDeliveryItemPrice Price { get; set; }

        [JsonProperty(PropertyName = "maxPermitted")]
        public int MaxPermitted { get; set; }
    }
}
