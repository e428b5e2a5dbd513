/*
 * Request body for updating a Keeta merchant, where every property is left out of the JSON when
 * null, so a caller sets only the parts it sends.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.OpenDelivery;

namespace RalnoRa.Entities.Brazil.Keeta.KeetaMerchant
{
    public class MerchantUpdateRequest
    {
        [JsonProperty(PropertyName = "merchantStatus", NullValueHandling = NullValueHandling.Ignore)]
        public OpenDeliveryMerchantStatus? MerchantStatus { get; set; }

        [JsonProperty(PropertyName = "entityType", NullValueHandling = NullValueHandling.Ignore)]
        public string EntityType { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft writes each entry according to its runtime type.
        /// </summary>
        [JsonProperty(PropertyName = "updatedObjects", NullValueHandling = NullValueHandling.Ignore)]
        public List<object> UpdatedObjects { get; set; }
    }
}
