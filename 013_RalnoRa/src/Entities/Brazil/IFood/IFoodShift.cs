/*
 * Binds one iFood shift from JSON. Start and end times are kept as strings, and there is one
 * boolean per weekday key. Each day flag stays false when its key is absent.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.IFood
{
    public class IFoodShift
    {
        [JsonProperty("startTime")] public string StartTime { get; set; }
        [JsonProperty("endTime")] public string EndTime { get; set; }
        [JsonProperty("monday")] public bool Monday { get; set; }
        [JsonProperty("tuesday")] public bool Tuesday { get; set; }
        [JsonProperty("wednesday")] public bool Wednesday { get; set; }
        [JsonProperty("thursday")] public bool Thursday { get; set; }
        [JsonProperty("friday")] public bool Friday { get; set; }
        [JsonProperty("saturday")] public bool Saturday { get; set; }
        [JsonProperty("sunday")] public bool Sunday { get; set; }
    }
}
