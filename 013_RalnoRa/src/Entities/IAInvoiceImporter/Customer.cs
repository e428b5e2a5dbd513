/*
 * Customer block for the invoice-import payload, serialized with camelCase JSON names. The
 * constructor fills every field from SolroMex static values, so a new instance already holds the
 * current client's data.
 */
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class Customer
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("vat")]
        public string Vat { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("license")]
        public string License { get; set; }

        public Customer()
        {
            Name = SolroMex.ClientComercialName;
            // Falls back to the fiscal name when the commercial name is null, empty or whitespace
            // only; a commercial name of "  " therefore yields ClientFiscalName.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = SolroMex.ClientFiscalName;
            }
            Vat = SolroMex.ClientVat;
            Address = SolroMex.ClientAddress;
            PostalCode = SolroMex.ClientPostalCode;
            // The "license" field is sent as SolroMex.Number.
            License = SolroMex.Number;
        }
    }
}
