/*
 * Binds a scheduled AnotaAi order's date, start and end text, and timezone.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiScheduleOrder
    {
        [JsonProperty("date")] public DateTime Date { get; set; }
        [JsonProperty("start")] public string Start { get; set; }
        [JsonProperty("end")] public string End { get; set; }
        [JsonProperty("timezone")] public string Timezone { get; set; }
        /// <summary>
        /// Formats the date as yyyy-MM-dd, then "entre" start "e" end, with start and end passed
        /// through unchanged.
        /// </summary>
        public string FormatedDateTimeDelivery => $"{Date.ToString("yyyy-MM-dd")} entre {Start} e {End}";

    }
}
