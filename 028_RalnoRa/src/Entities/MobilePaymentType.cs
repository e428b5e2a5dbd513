/*
 * Plain data holder for a payment type: its Id, Name and PaymentMechanism text, plus the
 * SendToCheckingAccount and RequiresExchange flags.
 */
namespace RalnoRa.Entities
{
    public class MobilePaymentType
    {
        public MobilePaymentType()
        {
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string PaymentMechanism { get; set; }
        public bool SendToCheckingAccount { get; set; }
        public bool RequiresExchange { get; set; }
    }
}
