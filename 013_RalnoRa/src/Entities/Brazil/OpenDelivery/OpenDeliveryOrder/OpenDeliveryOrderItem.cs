using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// An item of an order; its chosen options are items of the same shape.
    /// </summary>
    public class OpenDeliveryOrderItem
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty(PropertyName = "unit")]
        public string Unit { get; set; }

        [JsonProperty(PropertyName = "ean")]
        public string Ean { get; set; }

        [JsonProperty(PropertyName = "quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty(PropertyName = "specialInstructions")]
        public string SpecialInstructions { get; set; }

        [JsonProperty(PropertyName = "unitPrice")]
        public OpenDeliveryPrice UnitPrice { get; set; }

        [JsonProperty(PropertyName = "originalPrice")]
        public OpenDeliveryPrice OriginalPrice { get; set; }

        [JsonProperty(PropertyName = "optionsPrice")]
        public OpenDeliveryPrice OptionsPrice { get; set; }

        [JsonProperty(PropertyName = "totalPrice")]
        public OpenDeliveryPrice TotalPrice { get; set; }

        [JsonProperty(PropertyName = "options")]
        public List<OpenDeliveryOrderItem> Options { get; set; } = new List<OpenDeliveryOrderItem>();
    }
}
