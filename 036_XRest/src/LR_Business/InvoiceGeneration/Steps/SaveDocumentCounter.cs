/*
 * Records the invoice's signature on its document counter. The PT signature hash and version are
 * copied from the header onto the counter, and DocumentCounterProvider then saves it with its
 * second argument false.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;
using System;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class SaveDocumentCounter : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private InvoiceCounterProperties _counterProperties;
        private XRestInvoiceProperties _properties;

        public string Identifier => "SaveDocumentCounter";

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _counterProperties = context.GetProperties<InvoiceCounterProperties>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();
            try
            {
                // Skipped when MainWindow.GlobalReEditSaleZoneAreaObjectId is above zero; under
                // that same condition SaveCheckingAccountDocument passes false as its last
                // argument.
                if (MainWindow.GlobalReEditSaleZoneAreaObjectId <= 0)
                {
                    _counterProperties.Counter.SignatureHashPT = _invoiceDetails.InvoiceHeader.SignatureHashPT;
                    _counterProperties.Counter.SignatureVersionPT = _invoiceDetails.InvoiceHeader.SignatureVersionPT;
                    new DocumentCounterProvider(_properties.DbContext).Save(_counterProperties.Counter, false);
                }
            }
            catch (Exception ex)
            {
                // A failed save rolls back the shared transaction and is logged before
                // LogAndThrowFcontaAnomaly is called with the header.
                _properties.DbContext.RollbackTransaction();
                Log.Write("SaveDocumentCounter was rolled back. Reason below.");
                Log.Write(ex);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }
            return response;
        }
    }
}
