/*
 * Request payload pairing an integer card id with a PaymentFeeConfiguration held in
 * TorleDorCommodityTax.
 */
using RalnoRa.Entities.Constants;

namespace RalnoRa.Entities.TorleDor.Request
{
    public class TorleDorCardRequest
    {
        public int CardId { get; set; }

        public PaymentFeeConfiguration TorleDorCommodityTax { get; set; }

        public TorleDorCardRequest() { }
    }
}
