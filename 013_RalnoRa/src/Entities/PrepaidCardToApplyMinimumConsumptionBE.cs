using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A prepaid card whose consumption of the day stays under its series' minimum consumption, so
    /// that the difference is charged when the day closes.
    /// </summary>
    public class PrepaidCardToApplyMinimumConsumptionBE
    {
        public int Number { get; set; }
        public SeriesDiscountType SerieType { get; set; }
        public decimal CurrentConsumption { get; set; }
        public decimal MinimumConsumption { get; set; }
    }
}
