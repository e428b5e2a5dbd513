/*
 * One invoice line in the import payload, mapped to camelCase JSON names.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class IAInvoiceLine
    {
        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("unitPrice")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        /// <summary>
        /// TaxValue is nullable, so an absent or null "taxValue" stays null, while the other
        /// decimal fields default to 0.
        /// </summary>
        [JsonProperty("taxValue")]
        public decimal? TaxValue { get; set; }

        [JsonProperty("totalPrice")]
        public decimal TotalPrice { get; set; }
    }
}
