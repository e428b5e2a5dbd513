namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// Identifies the invoice of a tax free sale (type, series, number and the characters of its signature).
    /// </summary>
    public class InvoiceIdentifiers
    {
        public string InvoiceType { get; set; }

        public int InvoiceSerie { get; set; }

        public int InvoiceNumber { get; set; }

        public string HashTermination { get; set; }
    }
}
