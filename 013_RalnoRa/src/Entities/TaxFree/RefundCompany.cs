namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// The company that refunds the VAT.
    /// </summary>
    public class RefundCompany
    {
        public string TaxRegistrationNumber { get; set; }
    }
}
