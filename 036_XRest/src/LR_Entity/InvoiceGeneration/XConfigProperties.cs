/*
 * Holds one XConfigBE record, exposed as Object, as the properties of an invoice step.
 */
using RalnoRa.Entities;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class XConfigProperties : IInvoiceStepProperties
    {
        public XConfigBE Object { get; set; }
    }
}
