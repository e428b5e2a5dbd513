using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMerchant
{
    /// <summary>
    /// Phones of the merchant.
    /// </summary>
    public class OpenDeliveryContactPhones
    {
        [JsonProperty(PropertyName = "commercialNumber")]
        public string CommercialNumber { get; set; }

        [JsonProperty(PropertyName = "whatsappNumber")]
        public string WhatsappNumber { get; set; }
    }
}
