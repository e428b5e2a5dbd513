/*
 * Maps a taxpayer lookup reply, whose JSON keys mensagem and contribuinte become Message and
 * Taxpayer.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class GetTaxpayer
    {
        [JsonProperty("mensagem")]
        public string Message { get; set; }

        [JsonProperty("contribuinte")]
        public Taxpayer Taxpayer { get; set; }
    }
}
