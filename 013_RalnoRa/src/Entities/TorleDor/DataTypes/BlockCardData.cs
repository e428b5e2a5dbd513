using RalnoRa.Entities.Constants;

namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// A request to block a card for payment (or to price a charge): the total the app expects and the fee setup to apply.
    /// </summary>
    public class BlockCardData
    {
        public int CardId { get; set; }

        public decimal TotalValue { get; set; }

        public PaymentFeeConfiguration TorleDorCommodityTax { get; set; }
    }
}
