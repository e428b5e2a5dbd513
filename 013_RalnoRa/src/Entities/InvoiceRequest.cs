/*
 * Request body with content and customer strings, written under lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class InvoiceRequest
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("customer")]
        public string Customer { get; set; }
    }
}
