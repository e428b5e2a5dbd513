/*
 * Wraps one BRFiscalDocumentInfo object as the properties of an invoice step.
 */
using RalnoRa.Entities.Brazil;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class BRFiscalDocumentProperties : IInvoiceStepProperties
    {
        public BRFiscalDocumentInfo FiscalDocumentInfo { get; set; }
    }
}
