/*
 * Payment type whose method name is "debitCard"; its Clear override does nothing.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.AirMenu.Payment
{
    public class DebitCard : AirMenuPayment
    {
        public DebitCard() : base("debitCard")
        {
        }

        public override void Clear()
        {

        }
    }
}
