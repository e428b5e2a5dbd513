/*
 * Groups an invoice header with its detail, cashier and kitchen body lists, its tax values and a
 * points document, as the properties of one invoice step.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class BoardInvoiceDetails : IInvoiceStepProperties
    {
        public DocumentHeaderBE InvoiceHeader { get; set; }
        public List<DocumentBodyBE> InvoiceDetails { get; set; }
        public List<DocumentBodyBE> CashierDetails { get; set; }
        public List<DocumentBodyBE> KitchenDetails { get; set; }
        public List<TaxValue> TaxDetails { get; set; }
        public SalesDocument PointsDocument { get; set; }
    }
}
