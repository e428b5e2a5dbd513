using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Starts the transaction that covers the critical document phase of the invoice. If the operation fails there will be an FCONTA anomaly.
    /// To do this we need the Invoice Header Details of this step to be the first in the steps list. Otherwise if a step in the middle or at the end
    /// of the list resets these properties then when the transaction fails the anomaly would not be launched because it depends on these properties.
    /// </summary>
    public class StartTransactionForCriticalDocumentSection : IInvoiceStep
    {
        /// <summary>
        /// The transaction starts here, so every later step until commit runs inside it.
        /// </summary>
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier
        {
            get { return "StartTransactionForCriticalDocumentSection"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                _properties.DbContext.StartTransaction();
            }
            catch (Exception ex)
            {
                _properties.DbContext.RollbackTransaction();

                Log.Write("StartTransactionForCriticalDocumentSection was rolled back. Reason below.");
                Log.Write(ex);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
