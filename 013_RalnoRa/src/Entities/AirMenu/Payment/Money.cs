/*
 * Payment type whose method name is "money"; its Clear override does nothing.
 */
namespace RalnoRa.Entities.AirMenu.Payment
{
    public class Money : AirMenuPayment
    {
        public Money() : base("money")
        {
        }

        public override void Clear()
        {

        }
    }
}
