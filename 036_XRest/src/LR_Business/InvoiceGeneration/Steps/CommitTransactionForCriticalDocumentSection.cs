/*
 * Commits the transaction on the invoice properties' DbContext. If the commit throws, the
 * transaction is rolled back, the reason and the exception are logged, and
 * LogAndThrowFcontaAnomaly is called with the invoice header.
 */
using System;
using RalnoRa.Data;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CommitTransactionForCriticalDocumentSection : IInvoiceStep
    {
        BoardInvoiceDetails _invoiceDetails;
        XRestInvoiceProperties _properties;

        public string Identifier
        {
            get { return "CommitTransactionForCriticalDocumentSection"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                _properties.DbContext.CommitTransaction();
            }
            catch (Exception e)
            {
                // Rollback comes before logging, so the transaction is closed whatever the anomaly
                // call does.
                _properties.DbContext.RollbackTransaction();

                Log.Write("CommitTransactionForCriticalDocumentSection was rolled back. Reason below.");
                Log.Write(e);

                // If this call returns instead of throwing, the step still reports the default
                // success.
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
