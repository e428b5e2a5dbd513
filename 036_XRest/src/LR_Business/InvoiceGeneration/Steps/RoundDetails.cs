/*
 * Adjusts the stored body lines in the "DocumentsBodys" table against the invoice's tax details
 * through AdjustMatchDocumentBody. The adjustment is skipped when the invoice has no tax details.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;
using System;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class RoundDetails : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => "RoundDetails";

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
                if (_invoiceDetails.TaxDetails != null)
                {
                    new RalnoRa.Data.Providers.DocumentBodyProvider(_properties.DbContext).AdjustMatchDocumentBody(_invoiceDetails.InvoiceHeader, _invoiceDetails.TaxDetails, "DocumentsBodys");
                }
            }
            catch (Exception ex)
            {
                // Any failure rolls back the engine's shared database transaction and logs the
                // cause, then hands the header to LogAndThrowFcontaAnomaly. SaveCashierDocument
                // and SaveDocumentCounter follow the same pattern.
                _properties.DbContext.RollbackTransaction();
                Log.Write("RoundDetails was rolled back. Reason below.");
                Log.Write(ex);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }
            return response;
        }
    }
}
