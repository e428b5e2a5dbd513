using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class InvoicePaymentDetailsBE
    {
        /// <summary>
        /// A payment line of a document, telling whether it is change given back and whether it is
        /// left on the checking account.
        /// </summary>
        public InvoicePaymentDetailsBE(int invoiceNumber, int serieId, int documentTypeId, int currencyId,
            decimal currencyRate, int paymentTypeId, decimal total, string paymentMechanism, bool isChange,
            bool isCheckingAccount, decimal tipValue = 0)
            : this(invoiceNumber, serieId, documentTypeId, currencyId, currencyRate, paymentTypeId, total, paymentMechanism, isChange, tipValue)
        {
            IsCheckingAccount = isCheckingAccount;
            SendToCheckingAccountHolder = isCheckingAccount;
        }

        /// <summary>
        /// A payment of the document with the given payment type, in the document's currency; its
        /// description is the payment type's.
        /// </summary>
        public InvoicePaymentDetailsBE(ItemTransactionDocument document, PaymentTypeBE paymentType, decimal total)
            : this(document.Number, document.Series, document.Type, document.Currency?.Id ?? 0,
                  document.Currency?.EuroConvertionRate ?? 1, paymentType?.Id ?? 0, total, paymentType?.PaymentMechanism,
                  false, paymentType?.SendToCheckingAccount ?? false, 0)
        {
        }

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
