using Newtonsoft.Json;

namespace RalnoRa.Entities.IFood
{
    /// <summary>
    /// The customer of an iFood order. The API gives a masked phone with a localizer code that the
    /// courier or the store dials after it.
    /// </summary>
    public class IFoodCustomer
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// CPF or CNPJ, when the customer asked for it on the invoice.
        /// </summary>
        [JsonProperty("documentNumber")]
        public string TaxPayerIdentificationNumber { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public IFoodApiPhone ApiPhone { get; set; }

        [JsonIgnore]
        public string Phone => ApiPhone?.Number;

        public class IFoodApiPhone
        {
            [JsonProperty("number")]
            public string Number { get; set; }

            [JsonProperty("localizer")]
            public string Localizer { get; set; }
        }
    }
}
