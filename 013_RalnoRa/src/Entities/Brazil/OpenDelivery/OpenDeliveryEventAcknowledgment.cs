using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery
{
    /// <summary>
    /// Acknowledges an event so the platform stops reporting it.
    /// </summary>
    public class OpenDeliveryEventAcknowledgment
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "orderId")]
        public string OrderId { get; set; }

        [JsonProperty(PropertyName = "eventType")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryOrderEvents EventType { get; set; }
    }
}
