using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    /// <summary>
    /// Whether the platform issued the tax invoice, and its address.
    /// </summary>
    public class OpenDeliveryTaxInvoice
    {
        [JsonProperty(PropertyName = "issued")]
        public bool Issued { get; set; }

        [JsonProperty(PropertyName = "taxInvoiceURL")]
        public string TaxInvoiceURL { get; set; }
    }
}
