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
        /// Brazil: the fiscal payment method code (tPag) the type is sent as; 0 when it is taken
        /// from the payment mechanism.
        /// </summary>
        public int BrPaymentTypeId { get; set; }

        /// <summary>
        /// Brazil: the card brand code (tBand) of the type; 0 for none.
        /// </summary>
        public int BrPaymentTypeProviderId { get; set; }

        /// <summary>
        /// Brazil: the description (xPag) sent with the code "other" (99).
        /// </summary>
        public string BrPaymentTypeDescription { get; set; }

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
