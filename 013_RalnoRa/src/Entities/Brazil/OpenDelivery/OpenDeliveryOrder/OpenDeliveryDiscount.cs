using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// A discount of an order, on its items, delivery fee or total, and who pays it.
    /// </summary>
    public class OpenDeliveryDiscount
    {
        [JsonProperty(PropertyName = "amount")]
        public OpenDeliveryPrice Amount { get; set; }

        [JsonProperty(PropertyName = "target")]
        public string Target { get; set; }

        [JsonProperty(PropertyName = "targetId")]
        public string TargetId { get; set; }

        [JsonProperty(PropertyName = "sponsorshipValues")]
        public List<OpenDeliverySponsorshipValue> SponsorshipValues { get; set; } = new List<OpenDeliverySponsorshipValue>();
    }
}
