/*
 * Unwraps the GetTaxpayer payload found under the "ObterContribuinte" JSON key.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class GetTaxpayerResponse
    {
        [JsonProperty("ObterContribuinte")]
        public GetTaxpayer GetTaxpayer { get; set; }
    }
}
