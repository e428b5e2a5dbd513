namespace RalnoRa.Entities
{
    public partial class ItemComplementBE
    {
        /// <summary>
        /// How an eco-tax complement is charged on its parent line.
        /// </summary>
        public EcoTaxCalculationType CalculationType { get; set; }
    }
}
