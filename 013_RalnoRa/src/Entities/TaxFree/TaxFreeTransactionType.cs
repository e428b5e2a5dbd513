namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// How the VAT of a tax free sale is handled.
    /// </summary>
    public enum TaxFreeTransactionType
    {
        VatExempt = 0,
        VatPaid = 1,
        VatSurety = 2
    }
}
