namespace RalnoRa.Entities
{
    public partial class ItemEcoTax
    {
        /// <summary>
        /// Only shown on the document (fuel-tax description), not charged.
        /// </summary>
        public bool InformativeTax { get; set; }

        /// <summary>
        /// VAT of the tax cannot be deducted.
        /// </summary>
        public bool IgnoreTaxDeduction { get; set; }
    }
}
