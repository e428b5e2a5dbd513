/*
 * Reports the IsDelivery flag of the invoice's XRestInvoiceProperties, as loaded from the context.
 */
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class CurrentTableIsDelivery: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            return context.GetProperties<XRestInvoiceProperties>().IsDelivery;
        }
    }
}
