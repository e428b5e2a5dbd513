/*
 * Pairs a cashier sales document operation with the ledger entries of the cashier products it
 * processed, as invoice step properties.
 */
using System.Collections.Generic;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Entities;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class CashierSaleOperationProperties : IInvoiceStepProperties
    {
        public CashierSalesDocumentOperation CashierSaleOperation { get; set; }
        public List<BusinessAccountLedgerBE> ProcessedCashierProducts { get; set; }
    }
}
