using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// Totals of an order: items, other fees, discount and what the customer pays.
    /// </summary>
    public class OpenDeliveryOrderTotal
    {
        [JsonProperty(PropertyName = "itemsPrice")]
        public OpenDeliveryPrice ItemsPrice { get; set; }

        [JsonProperty(PropertyName = "otherFees")]
        public OpenDeliveryPrice OtherFees { get; set; }

        [JsonProperty(PropertyName = "discount")]
        public OpenDeliveryPrice Discount { get; set; }

        [JsonProperty(PropertyName = "orderAmount")]
        public OpenDeliveryPrice OrderAmount { get; set; }
    }
}
