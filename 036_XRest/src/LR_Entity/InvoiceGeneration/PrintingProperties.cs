/*
 * Holds two flags for an invoice step: SaveA4Enabled and ToPrint.
 */
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class PrintingProperties : IInvoiceStepProperties
    {
        public bool SaveA4Enabled { get; set; }

        public bool ToPrint { get; set; }
    }
}
