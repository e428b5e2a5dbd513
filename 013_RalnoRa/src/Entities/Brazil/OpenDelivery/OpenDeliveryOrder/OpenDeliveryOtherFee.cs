using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// A fee on top of the items (delivery, service, ...).
    /// </summary>
    public class OpenDeliveryOtherFee
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "receivedBy")]
        public string ReceivedBy { get; set; }

        [JsonProperty(PropertyName = "receiverDocument")]
        public string ReceiverDocument { get; set; }

        [JsonProperty(PropertyName = "price")]
        public OpenDeliveryPrice Price { get; set; }

        [JsonProperty(PropertyName = "observation")]
        public string Observation { get; set; }
    }
}
