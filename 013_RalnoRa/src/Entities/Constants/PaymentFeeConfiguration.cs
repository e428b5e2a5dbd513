namespace RalnoRa.Entities.Constants
{
    /// <summary>
    /// The fee settings charged on a card payment.
    /// </summary>
    public class PaymentFeeConfiguration
    {
    }
}
