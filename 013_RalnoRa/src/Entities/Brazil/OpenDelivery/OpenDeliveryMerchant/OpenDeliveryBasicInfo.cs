using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMerchant
{
    /// <summary>
    /// Name, documents, address, contacts and images of the merchant.
    /// </summary>
    public class OpenDeliveryBasicInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "document")]
        public string Document { get; set; }

        [JsonProperty(PropertyName = "corporateName")]
        public string CorporateName { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "averagePreparationTime")]
        public int AveragePreparationTime { get; set; }

        [JsonProperty(PropertyName = "minOrderValue")]
        public RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder.OpenDeliveryPrice MinOrderValue { get; set; }

        [JsonProperty(PropertyName = "merchantType")]
        public string MerchantType { get; set; }

        [JsonProperty(PropertyName = "merchantCategories")]
        public List<string> MerchantCategories { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "address")]
        public OpenDeliveryAddress Address { get; set; }

        [JsonProperty(PropertyName = "contactEmails")]
        public List<string> ContactEmails { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "contactPhones")]
        public OpenDeliveryContactPhones ContactPhones { get; set; }

        [JsonProperty(PropertyName = "logoImage")]
        public RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryImage LogoImage { get; set; }

        [JsonProperty(PropertyName = "bannerImage")]
        public RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu.OpenDeliveryImage BannerImage { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTime? CreatedAt { get; set; }
    }
}
