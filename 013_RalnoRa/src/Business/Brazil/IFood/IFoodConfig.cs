using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.IFood
{
    /// <summary>
    /// iFood link settings of a terminal (config row per SecondaryId): the merchant, payment
    /// matches, price line, alerts and automatic acceptance, and the catalog version in use.
    /// </summary>
    public class IFoodConfig : IConfig
    {
        public string Id => "IFoodConfig";

        [JsonIgnore]
        public string SecondaryId { get; set; }

        public bool Active { get; set; }
        public string MerchantId { get; set; }
        public List<IFoodPaymentMatch> PaymentsMatch { get; set; } = new List<IFoodPaymentMatch>();
        /// <summary>
        /// Price line of the items sent to the catalog; 1 is the first line.
        /// </summary>
        public int PriceLine { get; set; } = 1;
        public bool BeepOnNewOrder { get; set; }
        public bool AutoAccept { get; set; }
        public bool PrintScontaInAutoAccept { get; set; }
        public MediaProcessInfo CustomSoundInfo { get; set; }
        /// <summary>
        /// Catalog API version of the merchant (v2 once migrated); null until asked.
        /// </summary>
        public string CatalogVersion { get; set; }

        /// <summary>
        /// Address of the iFood merchant API; a setting, so that a run can point it elsewhere.
        /// </summary>
        public string ApiUrl { get; set; } = "https://merchant-api.ifood.com.br";

        /// <summary>
        /// The application's credentials at iFood (client credentials of the OAuth token).
        /// </summary>
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Copies the stored values onto this instance; false on bad JSON.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                if (PaymentsMatch == null)
                {
                    PaymentsMatch = new List<IFoodPaymentMatch>();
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
