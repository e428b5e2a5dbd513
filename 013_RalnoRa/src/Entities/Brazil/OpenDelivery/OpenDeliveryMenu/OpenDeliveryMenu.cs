using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// A menu of the merchant (Open Delivery menus[]): the categories it shows.
    /// </summary>
    public class OpenDeliveryMenu
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "externalCode")]
        public string ExternalCode { get; set; }

        [JsonProperty(PropertyName = "disclaimer")]
        public string Disclaimer { get; set; }

        [JsonProperty(PropertyName = "disclaimerURL")]
        public string DisclaimerURL { get; set; }

        [JsonProperty(PropertyName = "categoryId")]
        public List<string> CategoryId { get; set; } = new List<string>();
    }
}
