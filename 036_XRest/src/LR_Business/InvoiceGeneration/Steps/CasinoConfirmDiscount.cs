/*
 * Confirms a customer bar discount through DocumentControllerBO. This happens only when the global
 * customer-bar-discount switch is on and the customer has a non-empty card. A missing customer or
 * card skips the call and still returns success. Any exception inside the call rolls back the
 * shared DbContext transaction and logs a note and the exception. The header is then passed to
 * LogAndThrowFcontaAnomaly.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    class CasinoConfirmDiscount : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => nameof(CasinoConfirmDiscount);

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // Confirm discount for Casino
            try
            {
                if (GlobalVars.GlobalUsingCustomerBarDiscount &&
                    (_properties.Customer != null) &&
                    !(string.IsNullOrEmpty(_properties.Customer.CustomerCard)))
                {
                    DocumentControllerBO.GetInstance().CasinoConfirmDiscount(_properties.Customer,
                        _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails, _properties.DocumentType);
                }
            }
            catch (Exception exept)
            {
                // The rollback runs before the anomaly path, so database work done in the shared
                // transaction so far is undone whatever LogAndThrowFcontaAnomaly then does.
                _properties.DbContext.RollbackTransaction();
                Log.Write("CasinoConfirmDiscount was rolled back. Reason below.");
                Log.Write(exept);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
