using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// A price in the menu: value, value before discount, currency (BRL).
    /// </summary>
    public class OpenDeliveryItemPrice
    {
        [JsonProperty(PropertyName = "value")]
        public decimal Value { get; set; }

        [JsonProperty(PropertyName = "originalValue")]
        public decimal? OriginalValue { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }
    }
}
