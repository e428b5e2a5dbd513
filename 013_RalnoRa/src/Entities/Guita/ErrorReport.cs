/*
 * JSON shape of an error report, read from the lower-case "code" and "message" fields.
 */
using Newtonsoft.Json;


namespace RalnoRa.Entities.Guita
{
    public class ErrorReport
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
