/*
 * Response body read from JSON: a success flag plus message, query and error-message strings, each
 * bound to a camelCase key.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class QueryResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("query")]
        public string Query { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
