/*
 * Pairs a numeric payment id with type, method and brand strings.
 */
namespace RalnoRa.Entities.Brazil.Keeta
{
    public class KeetaPaymentMatch
    {
        public int PaymentId { get; set; }
        public string PaymentType { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentBrand { get; set; }
    }
}
