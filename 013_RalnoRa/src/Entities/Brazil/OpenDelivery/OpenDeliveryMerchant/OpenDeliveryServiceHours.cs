using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMerchant
{
    /// <summary>
    /// Opening hours of a service.
    /// </summary>
    public class OpenDeliveryServiceHours
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "weekHours")]
        public List<OpenDeliveryWeekHour> WeekHours { get; set; } = new List<OpenDeliveryWeekHour>();
    }
}
