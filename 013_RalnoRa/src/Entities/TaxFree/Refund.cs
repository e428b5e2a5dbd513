namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// How the VAT of a tax free sale is refunded: TransactionType 1 when VAT was paid, 2 when the sale was exempt, 0 otherwise.
    /// </summary>
    public class Refund
    {
        public int TransactionType { get; set; }

        public decimal RefundableAmount { get; set; }

        public RefundCompany RefundCompany { get; set; }
    }
}
