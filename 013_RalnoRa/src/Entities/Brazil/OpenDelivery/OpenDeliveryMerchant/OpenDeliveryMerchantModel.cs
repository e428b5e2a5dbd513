using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMerchant
{
    /// <summary>
    /// The merchant as published to the platform (Open Delivery merchant): basic info, services and the menu.
    /// </summary>
    public class OpenDeliveryMerchantModel
    {
        [JsonProperty(PropertyName = "lastUpdate")]
        public DateTime? LastUpdate { get; set; }

        [JsonProperty(PropertyName = "tTL")]
        public int? TTL { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryMerchantStatus Status { get; set; }

        [JsonProperty(PropertyName = "basicInfo")]
        public OpenDeliveryBasicInfo BasicInfo { get; set; }

        [JsonProperty(PropertyName = "services")]
        public List<RalnoRa.Entities.Brazil.MarketPlace.OpenDeliveryService> Services { get; set; } = new List<RalnoRa.Entities.Brazil.MarketPlace.OpenDeliveryService>();

        [JsonProperty(PropertyName = "menus")]
        public List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryMenu> Menus { get; set; } = new List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryMenu>();

        [JsonProperty(PropertyName = "categories")]
        public List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryMenuCategory> Categories { get; set; } = new List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryMenuCategory>();

        [JsonProperty(PropertyName = "itemOffers")]
        public List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryItemOffer> ItemOffers { get; set; } = new List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryItemOffer>();

        [JsonProperty(PropertyName = "items")]
        public List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryMenuItem> Items { get; set; } = new List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryMenuItem>();

        [JsonProperty(PropertyName = "optionGroups")]
        public List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryOptionGroup> OptionGroups { get; set; } = new List<RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryOptionGroup>();
    }
}
