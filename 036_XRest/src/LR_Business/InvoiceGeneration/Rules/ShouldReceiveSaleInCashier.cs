/*
 * Invoice rule that is true when the sale should be received in the cashier. All four of these
 * must hold: isRoom is false, the document type's cashier flow is non-zero, either something has
 * been paid or the invoice counts as closed, and not every payment type sends to the checking
 * account. isRoom is true only in delivery mode when the board's delivery record has IsDelivery
 * equal to 1.
 */
using RalnoRa;
using RalnoRa.Data;
using System.Linq;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ShouldReceiveSaleInCashier : IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            var invoiceProperties = context.GetProperties<XRestInvoiceProperties>();
            var invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            var paymentTypeProvider = new PaymentTypeProvider(invoiceProperties.DbContext);

            // All returns true for an empty list, so an invoice with no payment lines counts as
            // sent to the checking account, and the rule returns false.
            var isToSendToCheckingAccount = invoiceProperties.InvoicePaymentDetailsList.All(x => paymentTypeProvider.Get(x.PaymentTypeId).SendToCheckingAccount);
            // Closed here means cashier details exist and no invoice detail lines remain. A null
            // CashierDetails makes the lifted comparison false.
            var invoiceIsClosed = invoiceDetails.CashierDetails?.Count > 0 && invoiceDetails.InvoiceDetails.Count == 0;

            var isRoom = GlobalVars.GlobalIsDelivery && new DeliveryProvider(invoiceProperties.DbContext)
                                                        .GetByBoardNumber(invoiceDetails.InvoiceHeader.SaleZoneAreaObjectId)?.IsDelivery == 1;

            // Uses & rather than &&, which gives the same result here because every operand is
            // already a computed bool.
            return !isRoom & (invoiceProperties.DocumentType.CashierFlow != 0) & (invoiceDetails.InvoiceHeader.PaidAmount > 0 || invoiceIsClosed) & !isToSendToCheckingAccount;
        }
    }
}
