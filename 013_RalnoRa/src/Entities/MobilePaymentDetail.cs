using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One payment of an action from a waiter's handheld or a self-service terminal: the payment
    /// type, the amount (the change given back when IsChange), the tip and the paying customer's
    /// phone.
    /// </summary>
    public class MobilePaymentDetail
    {
        public MobilePaymentType PaymentType { get; set; }
        public decimal Amount { get; set; }
        public decimal TipValue { get; set; }
        public bool IsChange { get; set; }
        public string CustomerPhoneNumber { get; set; }
    }

    public static class MobilePaymentDetailExtensions
    {
        /// <summary>The payments as the document's payment details, in the current currency.</summary>
        public static List<InvoicePaymentDetailsBE> ToInvoicePaymentDetails(this List<MobilePaymentDetail> payments)
        {
            DocumentCurrencyBE currency = GlobalVars.GlobalActualCurrency;
            return (payments ?? new List<MobilePaymentDetail>()).Select(p => new InvoicePaymentDetailsBE(0, 0, 0, currency?.Id ?? 0, currency?.EuroConvertionRate ?? 1,
                p.PaymentType.Id, p.Amount, p.PaymentType.PaymentMechanism, p.IsChange, p.PaymentType.SendToCheckingAccount, p.TipValue)).ToList();
        }
    }
}
