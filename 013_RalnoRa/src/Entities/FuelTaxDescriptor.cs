namespace RalnoRa.Entities
{
    /// <summary>
    /// The fuel tax of one fuel sold on a document, as the invoice prints it apart from the lines:
    /// the tax amount of its lines, and the fuel's nomenclature, designation, energy shares and
    /// CO2 data (from the fuel item's extra fields 1 to 7).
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
