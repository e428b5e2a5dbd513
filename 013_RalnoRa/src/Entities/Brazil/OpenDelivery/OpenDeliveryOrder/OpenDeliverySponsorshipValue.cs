using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// Part of a discount paid by one sponsor (MARKETPLACE, MERCHANT, ...).
    /// </summary>
    public class OpenDeliverySponsorshipValue
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "amount")]
        public OpenDeliveryPrice Amount { get; set; }
    }
}
