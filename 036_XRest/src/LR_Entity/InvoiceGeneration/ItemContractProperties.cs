/*
 * Holds a sales document manager and an item contract manager as the properties of an invoice
 * step.
 */
using RalnoRa.Business;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class ItemContractProperties : IInvoiceStepProperties
    {
        public SalesDocumentManager ContractDocumentManager { get; set; }
        public ItemContractManager ContractManager { get; set; }
    }
}
