using Newtonsoft.Json;

namespace RalnoRa.Business.AddressSearch
{
    /// <summary>
    /// Field names follow ViaCEP's JSON: "logradouro" is the street, "bairro" the neighborhood,
    /// "localidade" the city.
    /// </summary>
    public class ViaCEPResponse
    {
        [JsonProperty(PropertyName = "cep")]
        public string PostalCode { get; set; }

        [JsonProperty(PropertyName = "logradouro")]
        public string Address { get; set; }

        [JsonProperty(PropertyName = "complemento")]
        public string Complement { get; set; }

        [JsonProperty(PropertyName = "bairro")]
        public string Neighborhood { get; set; }

        [JsonProperty(PropertyName = "localidade")]
        public string City { get; set; }

        [JsonProperty(PropertyName = "uf")]
        public string UF { get; set; }
    }
}
