using System.Collections.Generic;

namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// The invoice of a tax free sale: identifiers, type, date, VAT by rate and lines.
    /// </summary>
    public class Invoice
    {
        public InvoiceIdentifiers InvoiceIdentifiers { get; set; }

        public string InvoiceType { get; set; }

        /// <summary>yyyy-MM-dd.</summary>
        public string InvoiceDate { get; set; }

        public List<CalculatedTax> CalculatedTaxes { get; set; }

        public List<InvoiceLine> InvoiceLineList { get; set; }
    }
}
