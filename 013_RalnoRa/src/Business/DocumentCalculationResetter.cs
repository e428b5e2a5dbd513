using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// The values an open order is recalculated with after the customer (or the company setup)
    /// changes: the price line, the tax region, the line and document discounts, and whether every
    /// line must be recalculated even when its price would not change.
    /// </summary>
    public class DocumentCalculationResetter
    {
        /// <summary>Price line the lines are repriced on.</summary>
        public int CurrentPriceLine { get; set; }

        /// <summary>Tax region of the customer; 0 keeps the company's.</summary>
        public int CurrentRegionId { get; set; }

        /// <summary>Discount given to every line (0: keep each line's own).</summary>
        public decimal CurrentLineDiscount { get; set; }

        public decimal CurrentDocumentDiscount { get; set; }

        /// <summary>The customer's own discount is not applied (a discount was typed for this order).</summary>
        public bool SkipCustomerDiscountApplication { get; set; }

        public bool ForceBodyRecalculation { get; set; }

        /// <summary>
        /// Takes the customer's settings: its price line (else the default line), its tax region
        /// when it differs from the company's, and its discount as the line discount unless that
        /// is skipped. A document discount already set is kept.
        /// </summary>
        public void FillWithCurrentSettings(XConfigBE config, Entity customer, int defaultPriceLine)
        {
            CurrentPriceLine = customer != null && customer.PriceLine > 0 ? customer.PriceLine : defaultPriceLine;
            if (CurrentPriceLine <= 0)
                CurrentPriceLine = 1;

            int companyRegion = config != null ? config.RegionId : 0;
            CurrentRegionId = customer != null && customer.RegionId > 0 && customer.RegionId != companyRegion ? customer.RegionId : 0;

            CurrentLineDiscount = !SkipCustomerDiscountApplication && customer != null ? customer.Discount : 0m;
        }
    }
}
