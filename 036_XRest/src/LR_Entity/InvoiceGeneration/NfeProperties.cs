/*
 * Carries the Brazilian fiscal document from an NFe or NFSe send, or null.
 */
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class NfeProperties : IInvoiceStepProperties
    {
        public object? Document { get; set; }
    }
}
