using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// Time window of a scheduled order.
    /// </summary>
    public class OpenDeliverySchedule
    {
        [JsonProperty(PropertyName = "scheduledDateTimeStart")]
        public DateTime ScheduledDateTimeStart { get; set; }

        [JsonProperty(PropertyName = "scheduledDateTimeEnd")]
        public DateTime ScheduledDateTimeEnd { get; set; }
    }
}
