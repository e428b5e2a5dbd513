/*
 * Holds when the board has cashier lines but no regular invoice lines.
 */
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class JustCashierItems: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            var invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            var cashierList = invoiceDetails.CashierDetails;
            // A null or empty cashier list gives false; for example, 2 cashier lines and 0 invoice
            // lines gives true.
            return cashierList != null && cashierList.Count > 0 && invoiceDetails.InvoiceDetails.Count == 0;
        }
    }
}
