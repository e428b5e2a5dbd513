/*
 * Holds the single "token" string returned in an import response.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class ImportTokenResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
