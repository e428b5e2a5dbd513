/*
 * Receives an invoice header from JSON, with JsonProperty binding each member to a camelCase key.
 * When a key is absent, the DateTime and decimal members keep their defaults, DateTime.MinValue
 * and zero.
 */
using Newtonsoft.Json;
using System;

namespace RalnoRa.Entities 
{
    public class IAInvoiceHeader
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("vat")]
        public string Vat { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("docReference")]
        public string DocReference { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("dueDate")]
        public DateTime DueDate { get; set; }

        [JsonProperty("headerDiscountAmount")]
        public decimal HeaderDiscountAmount { get; set; }

        [JsonProperty("grossAmount")]
        public decimal GrossAmount { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }
    }
}
