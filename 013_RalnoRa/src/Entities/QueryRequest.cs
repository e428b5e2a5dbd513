/*
 * Request body with a single prompt string under the key "prompt".
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class QueryRequest
    {
        [JsonProperty("prompt")]
        public string Prompt { get; set; }
    }
}
