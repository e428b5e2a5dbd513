/*
 * Rebuilds the board's header and detail lines as a SalesDocument and attaches the global document
 * references. It then passes the document to CashierSaleConversionCompensator on the invoice
 * DbContext. Any exception while building or compensating rolls back the current transaction, is
 * logged, and goes to LogAndThrowFcontaAnomaly with the header.
 */
using System;
using RalnoRa.Business.BusinessAccountFlow;
using RalnoRa.Data;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CompensateCashierSaleConversions : IInvoiceStep
    {
        XRestInvoiceProperties _invoiceProperties;
        BoardInvoiceDetails _invoiceDetails;

        public string Identifier
        {
            get { return "CompensateCashierSaleConversions"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _invoiceProperties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                var provider = new SalesDocumentProvider(_invoiceProperties.DbContext);
                SalesDocument documentToSave = provider.BuildFromOldEntities<SalesDocument>(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails, true, false);
                // Only references whose RelationType is Conversion are attached; other entries in
                // the global dictionary are ignored here.
                documentToSave.AddDocumentReferencesToDetails(GlobalVars.GlobalDictionaryDocumentReferences, kv => kv.Value.RelationType == DocumentRelationType.Conversion);

                new CashierSaleConversionCompensator(_invoiceProperties.DbContext).CompensateCashierSaleConversions(documentToSave);
            }
            catch (Exception e)
            {
                // Rollback runs first, so the transaction is closed even if the anomaly call
                // throws.
                _invoiceProperties.DbContext.RollbackTransaction();

                Log.Write("CompensateCashierSaleConversions was rolled back. Reason below.");
                Log.Write(e);

                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
