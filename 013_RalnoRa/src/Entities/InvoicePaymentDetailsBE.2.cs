using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class InvoicePaymentDetailsBE
    {
        /// <summary>
        /// The payment is left on the customer's checking account instead of being paid now.
        /// </summary>
        public bool IsCheckingAccount { get; set; }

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
