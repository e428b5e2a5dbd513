using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// A group of options of an item offer (Open Delivery optionGroups[]): how many may be chosen and how their prices add up.
    /// </summary>
    public class OpenDeliveryOptionGroup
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

        [JsonProperty(PropertyName = "status")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryEntityStatus Status { get; set; }

        [JsonProperty(PropertyName = "minPermitted")]
        public int MinPermitted { get; set; }

        [JsonProperty(PropertyName = "maxPermitted")]
        public int MaxPermitted { get; set; }

        [JsonProperty(PropertyName = "priceMethod")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryPriceMethod PriceMethod { get; set; }

        [JsonProperty(PropertyName = "options")]
        public List<OpenDeliveryOption> Options { get; set; } = new List<OpenDeliveryOption>();

        /// <summary>
        /// Keys of the items that share this group (menu building only, not sent).
        /// </summary>
        [JsonIgnore]
        public List<string> RelatedItemKeys { get; set; } = new List<string>();
    }
}
