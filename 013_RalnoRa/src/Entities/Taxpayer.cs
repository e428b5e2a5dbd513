/*
 * Taxpayer record read from JSON whose Portuguese keys, such as numeroNIF and regimeIva, are
 * mapped onto English property names.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class Taxpayer
    {
        [JsonProperty("numeroNIF")]
        public string TaxIdentificationNumber { get; set; }

        [JsonProperty("nome")]
        public string TaxpayerName { get; set; }

        [JsonProperty("tipoContribuinte")]
        public string TaxpayerType { get; set; }

        [JsonProperty("estadoContribuinte")]
        public string TaxpayerStatus { get; set; }

        [JsonProperty("regimeIva")]
        public string VatRegime { get; set; }
    }
}
