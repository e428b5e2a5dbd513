using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// An item of the menu (Open Delivery items[]).
    /// </summary>
    public class OpenDeliveryMenuItem
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty(PropertyName = "image")]
        public OpenDeliveryImage Image { get; set; }

        [JsonProperty(PropertyName = "serving")]
        public string Serving { get; set; }

        [JsonProperty(PropertyName = "unit")]
        public string Unit { get; set; }

        [JsonProperty(PropertyName = "ean")]
        public string Ean { get; set; }

        [JsonProperty(PropertyName = "nutritionalInfo")]
        public List<string> NutritionalInfo { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "status")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryEntityStatus Status { get; set; }
    }
}
