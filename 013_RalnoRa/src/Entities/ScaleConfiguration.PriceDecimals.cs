namespace RalnoRa.Entities
{
    public partial class ScaleConfiguration
    {
        /// <summary>
        /// Decimal places of the prices sent to the scales.
        /// </summary>
        public int PriceDecimalPlaces { get; set; } = 2;
    }
}
