using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class ReceiptPaymentDetailBE
    {
        /// <summary>
        /// Amount of the payment (its net amount).
        /// </summary>
        public decimal Total
        {
            get { return NetAmount; }
            set { NetAmount = value; }
        }

        /// <summary>
        /// Card terminal outcome of the payment, when it went through a terminal.
        /// </summary>
        public TPAPaymentDetail TPAPaymentDetail { get; set; }

        /// <summary>
        /// The payment type of the line, from the loaded payment types; null when it is not
        /// loaded.
        /// </summary>
        public PaymentTypeBE PaymentType()
        {
            return GlobalVars.GlobalListPaymentType?.FirstOrDefault(x => x.Id == PaymentTypeId);
        }
    }
}
