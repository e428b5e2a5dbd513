namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// VAT of a tax free invoice at one rate.
    /// </summary>
    public class CalculatedTax
    {
        public decimal TaxPercentage { get; set; }

        public decimal TaxAmount { get; set; }
    }
}
