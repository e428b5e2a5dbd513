/*
 * JSON shapes for a merchant's status and service hours. The status reply keeps services and
 * weekly timePeriods as raw JSON and converts them on read, so either a single object or an array
 * parses. KeetaService, KeetaServiceHours and KeetaWeekHours carry typed service hours in which
 * timePeriods must be one object. Every read of a converting property builds new objects from the
 * raw JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Business.Brazil.OpenDelivery;

namespace RalnoRa.Entities.Brazil.Keeta
{
    public class KeetaMerchantStatusAndServiceHoursResponse
    {
        [JsonProperty(PropertyName = "status")]
        public OpenDeliveryEntityStatus Status { get; set; }

        /// <summary>
        /// Kept as a JToken so that both an object and an array under services deserialize without
        /// error. Read Services rather than this.
        /// </summary>
        [JsonProperty(PropertyName = "services")]
        public JToken ServicesRaw { get; set; }

        /// <summary>
        /// A lone object becomes a one-element list, and an array converts element by element. For
        /// example, {"id":"a"} gives one service, [{"id":"a"},{"id":"b"}] gives two, and a missing
        /// key gives an empty list. The list is rebuilt on every get, so changes made to it are not
        /// kept.
        /// </summary>
        [JsonIgnore]
        public List<KeetaStatusService> Services
        {
            get
            {
                if (ServicesRaw != null)
                {
                    if (ServicesRaw.Type != JTokenType.Array)
                    {
                        return new List<KeetaStatusService> { ServicesRaw.ToObject<KeetaStatusService>() };
                    }

                    return ServicesRaw.ToObject<List<KeetaStatusService>>();
                }

                return new List<KeetaStatusService>();
            }
        }

        [JsonProperty(PropertyName = "merchantSourceAppId")]
        public string MerchantSourceAppId { get; set; }
    }

    public class KeetaStatusService
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "serviceType")]
        public string ServiceType { get; set; }

        [JsonProperty(PropertyName = "serviceHours")]
        public KeetaStatusServiceHours ServiceHours { get; set; }
    }

    public class KeetaStatusServiceHours
    {
        [JsonProperty(PropertyName = "weekHours")]
        public List<KeetaStatusWeekHour> WeekHours { get; set; } = new List<KeetaStatusWeekHour>();
        [JsonProperty(PropertyName = "holidayHours")]
        public List<KeetaStatusHolidayHour> HolidayHours { get; set; } = new List<KeetaStatusHolidayHour>();
    }

    public class KeetaStatusWeekHour
    {
        [JsonProperty(PropertyName = "timePeriods")]
        public object TimePeriodsRaw { get; set; }

        /// <summary>
        /// An array yields only its first period: periods 08:00-12:00 and 14:00-18:00 give just
        /// 08:00-12:00, and an empty array gives null. An object converts directly. Any other raw
        /// value, such as a plain string, makes the JObject cast throw InvalidCastException.
        /// </summary>
        [JsonIgnore]
        public KeetaTimePeriod TimePeriods
        {
            get
            {
                if (TimePeriodsRaw == null)
                {
                    return null;
                }

                var timePeriodsJArray = TimePeriodsRaw as JArray;

                if (timePeriodsJArray != null)
                {
                    return timePeriodsJArray.Count > 0 ? timePeriodsJArray[0].ToObject<KeetaTimePeriod>() : null;
                }

                return ((JObject)TimePeriodsRaw).ToObject<KeetaTimePeriod>();
            }
        }

        [JsonProperty(PropertyName = "dayOfWeek")]
        public List<string> DayOfWeek { get; set; } = new List<string>();
    }

    public class KeetaStatusHolidayHour
    {
        [JsonProperty(PropertyName = "date")]
        public string Date { get; set; }

        /// <summary>
        /// Holiday periods are typed as a list, so here the JSON must hold an array.
        /// </summary>
        [JsonProperty(PropertyName = "timePeriods")]
        public List<KeetaTimePeriod> TimePeriods { get; set; } = new List<KeetaTimePeriod>();
    }

    public class KeetaService
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public OpenDeliveryEntityStatus Status { get; set; }

        [JsonProperty(PropertyName = "serviceType")]
        public string ServiceType { get; set; }

        [JsonProperty(PropertyName = "menuId")]
        public string MenuId { get; set; }

        [JsonProperty(PropertyName = "serviceHours")]
        public KeetaServiceHours ServiceHours { get; set; }
    }

    public class KeetaServiceHours
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "weekHours")]
        public List<KeetaWeekHours> WeekHours { get; set; } = new List<KeetaWeekHours>();
    }

    public class KeetaWeekHours
    {
        /// <summary>
        /// Typed as a single period, so an array here makes deserialization fail.
        /// KeetaStatusWeekHour, by contrast, accepts both shapes.
        /// </summary>
        [JsonProperty(PropertyName = "timePeriods")]
        public KeetaTimePeriod TimePeriods { get; set; }

        [JsonProperty(PropertyName = "dayOfWeek")]
        public List<string> DayOfWeek { get; set; } = new List<string>();
    }

    public class KeetaTimePeriod
    {
        [JsonProperty(PropertyName = "startTime")]
        public string StartTime { get; set; }

        [JsonProperty(PropertyName = "endTime")]
        public string EndTime { get; set; }
    }
}
