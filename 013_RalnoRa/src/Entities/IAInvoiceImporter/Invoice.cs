/*
 * Invoice import payload made of one header and a list of lines. The constructor creates both, so
 * a new instance never has a null Header or Lines, and callers can add lines at once.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class Invoice
    {
        [JsonProperty("header")]
        public IAInvoiceHeader Header { get; set; }

        [JsonProperty("lines")]
        public List<IAInvoiceLine> Lines { get; set; }

        public Invoice()
        {
            this.Header = new IAInvoiceHeader();
            Lines = new List<IAInvoiceLine>();
        }
    }
}
