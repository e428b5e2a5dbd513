using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// What was paid online (prepaid) and what is paid on delivery (pending), and how.
    /// </summary>
    public class OpenDeliveryPayments
    {
        [JsonProperty(PropertyName = "prepaid")]
        public decimal Prepaid { get; set; }

        [JsonProperty(PropertyName = "pending")]
        public decimal Pending { get; set; }

        [JsonProperty(PropertyName = "methods")]
        public List<OpenDeliveryPaymentMethod> Methods { get; set; } = new List<OpenDeliveryPaymentMethod>();
    }
}
