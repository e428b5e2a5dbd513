
namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// Which payment type here a PediZap payment becomes, by its type, method and brand.
    /// </summary>
    public class PediZapPaymentMatch
    {
        public int PaymentId { get; set; }
        public string PaymentType { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentBrand { get; set; }
    }
}
