namespace RalnoRa.Entities
{
    /// <summary>
    /// An amount printed apart from a sales document's lines: an advance deducted (with the advance
    /// invoice's identifier), a returned package or tax deducted, or an amount added.
    /// </summary>
    public class InvoiceDeduction
    {
        public string Description { get; set; }
        public DocumentIdentifier Identifier { get; set; }
        public decimal Total { get; set; }
        public decimal NetAmount { get; set; }
        public decimal TaxAmount { get; set; }
    }

    /// <summary>
    /// The fuel tax of one fuel sold on a document, printed with the fuel's data (nomenclature,
    /// energy mix, CO2) from the item's extra information.
    /// </summary>
    public class FuelTaxDescriptor
    {
        public string ItemKeyId { get; set; }
        public decimal FuelTaxAmount { get; set; }
        public string Nomenclature { get; set; }
        public string Designation { get; set; }
        public decimal FossilEnergyPercentage { get; set; }
        public decimal RenewableEnergyPercentage { get; set; }
        public decimal CO2Value { get; set; }
        public string CO2Unit { get; set; }
        public decimal BiofuelOvercharge { get; set; }
    }
}
