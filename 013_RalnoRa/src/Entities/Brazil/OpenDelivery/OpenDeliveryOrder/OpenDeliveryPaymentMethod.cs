using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// One payment of an order.
    /// </summary>
    public class OpenDeliveryPaymentMethod
    {
        [JsonProperty(PropertyName = "value")]
        public decimal Value { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        [JsonProperty(PropertyName = "type")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryPaymentState Type { get; set; }

        [JsonProperty(PropertyName = "method")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryPaymentMethodEnum Method { get; set; }

        [JsonProperty(PropertyName = "brand")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryPaymentBrand? Brand { get; set; }

        [JsonProperty(PropertyName = "methodInfo")]
        public string MethodInfo { get; set; }

        [JsonProperty(PropertyName = "changeFor")]
        public decimal? ChangeFor { get; set; }
    }
}
