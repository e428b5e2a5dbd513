using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// The customer of a PediZap order.
    /// </summary>
    public class PediZapCustomer
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("nome")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("celular")]
        public string Celular { get; set; }

        [JsonProperty("cpfCnpj")]
        public string CpfCnpj { get; set; }
    }
}
