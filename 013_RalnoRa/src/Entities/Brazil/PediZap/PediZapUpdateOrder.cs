using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A change of a PediZap order's status; unset fields are not sent.
    /// </summary>
    public class PediZapUpdateOrder
    {
        [JsonProperty("status")]
        public int? Status { get; set; }

        [JsonProperty("observacao")]
        public string Observation { get; set; }
    }
}
