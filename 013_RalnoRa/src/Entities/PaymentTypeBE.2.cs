using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class PaymentTypeBE
    {
        /// <summary>
        /// Checking-account payments of this type get a Multibanco payment reference.
        /// </summary>
        public bool GenerateMBReference { get; set; }

        public bool VisibleOnXDOrders { get; set; }

        /// <summary>
        /// The currency the payment type is paid in, from the loaded currencies; null when it is
        /// not loaded.
        /// </summary>
        public DocumentCurrencyBE Currency()
        {
            return GlobalVars.GlobalCurrencyList?.FirstOrDefault(x => x.Id == CurrencyId);
        }
    }
}
