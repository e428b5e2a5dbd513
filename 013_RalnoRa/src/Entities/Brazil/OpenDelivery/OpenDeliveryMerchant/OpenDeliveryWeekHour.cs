using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMerchant
{
    /// <summary>
    /// Days of the week (MONDAY, ...) and their opening period.
    /// </summary>
    public class OpenDeliveryWeekHour
    {
        [JsonProperty(PropertyName = "dayOfWeek")]
        public List<string> DayOfWeek { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "timePeriods")]
        public OpenDeliveryTimePeriod TimePeriods { get; set; }
    }
}
