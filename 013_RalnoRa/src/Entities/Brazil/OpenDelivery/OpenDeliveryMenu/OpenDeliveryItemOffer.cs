using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// An item offered in a category at a price (Open Delivery itemOffers[]), with the option groups it takes.
    /// </summary>
    public class OpenDeliveryItemOffer
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "itemId")]
        public string ItemId { get; set; }

        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }

        [JsonProperty(PropertyName = "status")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryEntityStatus Status { get; set; }

        [JsonProperty(PropertyName = "price")]
        public OpenDeliveryItemPrice Price { get; set; }

        [JsonProperty(PropertyName = "availabilityId")]
        public List<string> AvailabilityId { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "optionGroupsId")]
        public List<string> OptionGroupsId { get; set; } = new List<string>();
    }
}
