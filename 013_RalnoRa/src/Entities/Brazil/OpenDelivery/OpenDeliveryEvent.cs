using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery
{
    /// <summary>
    /// An order event the platform reports (polling): which order, what happened, when.
    /// </summary>
    public class OpenDeliveryEvent
    {
        [JsonProperty(PropertyName = "eventId")]
        public string EventId { get; set; }

        [JsonProperty(PropertyName = "eventType")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryOrderEvents EventType { get; set; }

        [JsonProperty(PropertyName = "orderId")]
        public string OrderId { get; set; }

        [JsonProperty(PropertyName = "orderURL")]
        public string OrderURL { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty(PropertyName = "sourceAppId")]
        public string SourceAppId { get; set; }
    }
}
