/*
 * Holds one decimal, AdvancedNonFiscalTotal, as the properties of an invoice step.
 */
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class AdvanceForTableProperties : IInvoiceStepProperties
    {
        public decimal AdvancedNonFiscalTotal { get; set; }
    }
}
