/*
 * Reports the CancelPayment flag of the invoice's XRestInvoiceProperties, read from the loader on
 * each call.
 */
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class CancelPaymentIsSet: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return context.GetProperties<XRestInvoiceProperties>().CancelPayment;
        }
    }
}
