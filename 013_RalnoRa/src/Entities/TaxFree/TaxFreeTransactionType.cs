namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// How the VAT of a tax free sale is handled. The back office and the POS screens know the
    /// same choices by older names, kept as aliases.
    /// </summary>
    public enum TaxFreeTransactionType
    {
        /// <summary>Tax free is off.</summary>
        None = 0,
        NoReceipt = None,

        /// <summary>VAT is charged on the sale and refunded to the traveller afterwards.</summary>
        VatPaid = 1,

        /// <summary>The eligible lines are invoiced with the exemption tax.</summary>
        VatExempt = 2,
        ReceiptWithExemptTax = VatExempt,
        ExemptInvoiceStock = VatExempt,

        /// <summary>Invoiced exempt, with the VAT kept as a surety (a surety item line) until the export is proved.</summary>
        VatSurety = 3,
        ReceiptWithExemptTaxAndSureties = VatSurety,
        ExemptInvoiceStockSurety = VatSurety
    }
}
