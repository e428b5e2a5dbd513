using RalnoRa.Entities.Constants;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The fees of the card payment service: the item (by SKU) they are charged as, for standard
    /// and for checking-account payments.
    /// </summary>
    public class TorleDorPaymentFeesConfiguration
    {
        public string ProductSku { get; set; }
        public PaymentFeeConfiguration StandardPaymentFeeConfiguration { get; set; } = new PaymentFeeConfiguration();
        public PaymentFeeConfiguration CheckingAccountPaymentFeeConfiguration { get; set; } = new PaymentFeeConfiguration();
    }
}
