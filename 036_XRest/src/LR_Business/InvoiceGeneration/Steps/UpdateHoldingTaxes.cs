/*
 * Updates the withholding tax on the saved document lines when the invoice's customer is flagged
 * for holding tax, using the engine's shared database context.
 */
using System;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    class UpdateHoldingTaxes : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => nameof(UpdateHoldingTaxes);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // Only this call is guarded; a customer without HoldingTax leaves the document
            // unchanged and the step succeeds.
            try
            {
                //Se tiver isenção de IVA retenção, invocar o procedimento para o atualizar no documento
                if (_properties.Customer.HoldingTax)
                    new DocumentBodyProvider(_properties.DbContext).UpdateHoldingTaxes(_invoiceDetails.InvoiceHeader, "DocumentsBodys");
            }
            catch (Exception ex)
            {
                // The rollback runs first, so the shared transaction is undone before logging and
                // before the header is handed to the anomaly handler.
                _properties.DbContext.RollbackTransaction();
                Log.Write("UpdateHoldingTaxes was rolled back. Reason below.");
                Log.Write(ex);

                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
