/*
 * Token counts reported with an invoice-import response: prompt, completion and total. Each is an
 * int that stays 0 when absent.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class Usage
    {
        [JsonProperty("promptTokens")]
        public int PromptTokens { get; set; }

        [JsonProperty("completionTokens")]
        public int CompletionTokens { get; set; }

        [JsonProperty("totalTokens")]
        public int TotalTokens { get; set; }
    }
}
