/*
 * Holds one XConfigDocumentsCountersBE record as the properties of an invoice step.
 */
using RalnoRa.Entities;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class InvoiceCounterProperties : IInvoiceStepProperties
    {
        public XConfigDocumentsCountersBE Counter { get; set; }
    }
}
