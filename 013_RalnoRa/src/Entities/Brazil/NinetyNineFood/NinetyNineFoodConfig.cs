using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities.Brazil.OpenDelivery;

namespace RalnoRa.Entities.Brazil.NinetyNineFood
{
    /// <summary>
    /// 99Food link settings (Open Delivery). The API addresses and client credentials are stored
    /// with the rest of the config (ApiUrl, ApiTokenUrl, ApiClientId, ApiClientSecret).
    /// </summary>
    public class NinetyNineFoodConfig : OpenDeliveryConfig
    {
        public string ApiUrl { get; set; }
        public string ApiTokenUrl { get; set; }
        public string ApiClientId { get; set; }
        public string ApiClientSecret { get; set; }

        [JsonIgnore]
        public override string ClientId => ApiClientId;

        [JsonIgnore]
        public override string ClientSecret => ApiClientSecret;

        [JsonIgnore]
        public override string BaseUrl => ApiUrl;

        [JsonIgnore]
        public override string TokenUrl => ApiTokenUrl;

        [JsonIgnore]
        public override OpenDeliveryPlatform OpenDeliveryPlatform => OpenDeliveryPlatform.NinetyNineFood;

        /// <summary>
        /// Copies the stored values onto this instance; false on bad JSON.
        /// </summary>
        public override bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                if (PaymentsMatch == null)
                {
                    PaymentsMatch = new List<OpenDeliveryPaymentMatch>();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
