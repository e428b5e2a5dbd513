/*
 * Holds the enterprise and session identifiers sent with JSON requests, and a struct of delivery
 * fee bands.
 */
namespace RalnoRa.Entities.AirMenu
{
    public class AmJSONResquestEntity
    {
        public string enterpriseId;
        public string sessionId;

        public AmJSONResquestEntity()
        {

        }
    }

    public struct DeliveryRanges
    {
        public int BaseKmRadius { get; set; }

        public decimal BaseTax { get; set; }

        public int RadiusExtension1 { get; set; }

        public decimal TaxAddition1 { get; set; }

        public int RadiusExtension2 { get; set; }

        public decimal TaxAddition2 { get; set; }

        public int RadiusExtension3 { get; set; }

        public decimal TaxAddition3 { get; set; }

        /// <summary>
        /// Sums all four fees regardless of radius. For example, 2 + 0.5 + 0 + 1 gives 3.5.
        /// </summary>
        public decimal TotalTax()
        {
            return BaseTax + TaxAddition1 + TaxAddition2 + TaxAddition3;
        }

        /// <summary>
        /// Counts the positive fees; the same values give 3.
        /// </summary>
        public int TaxCount()
        {
            var count = 0;
            if (BaseTax > 0) count += 1;
            if (TaxAddition1 > 0) count += 1;
            if (TaxAddition2 > 0) count += 1;
            if (TaxAddition3 > 0) count += 1;
            return count;
        }
    }
}
