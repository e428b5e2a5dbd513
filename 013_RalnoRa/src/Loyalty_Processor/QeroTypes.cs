using System.Collections.Generic;

namespace RalnoRa.Loyalty_Processor
{
    /// <summary>A subscriber of the Qero loyalty programme; its secondary id is the phone number it is known by.</summary>
    public class QeroSubscriber
    {
        public string Id { get; set; }
        public string SecundaryId { get; set; }
    }

    /// <summary>The points of a subscriber and the share of them a purchase may use.</summary>
    public class QeroSubscriberBalance
    {
        public decimal Available { get; set; }
        public decimal MaxPointsUsePercentage { get; set; }
    }

    /// <summary>
    /// The campaign discounts Qero grants on a held purchase: the hold (subscriber and gross
    /// amount) and a discount percentage per product.
    /// </summary>
    public class QeroCampaignDiscounts
    {
        public string SubscriberId { get; set; }
        public decimal AmountGross { get; set; }
        public List<QeroDiscountsPercentages> Percentages { get; set; } = new List<QeroDiscountsPercentages>();
    }

    public class QeroDiscountsPercentages
    {
        /// <summary>The item key.</summary>
        public string ProductId { get; set; }
        public decimal Percentage { get; set; }
    }
}
