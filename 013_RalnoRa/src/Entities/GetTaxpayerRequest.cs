/*
 * JSON request body that names a taxpayer by document type and number, using camelCase keys.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class GetTaxpayerRequest
    {
        [JsonProperty("documentType")]
        public string DocumentType { get; set; }

        [JsonProperty("documentNumber")]
        public string DocumentNumber { get; set; }
    }
}
