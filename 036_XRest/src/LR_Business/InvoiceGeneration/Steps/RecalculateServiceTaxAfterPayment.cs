/*
 * Recomputes the service tax on the invoice detail lines through DocumentBodyBO after payment,
 * passing the external-device flag, and always reports success. Setup must supply the database
 * context and invoice details before Execute runs.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class RecalculateServiceTaxAfterPayment : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => nameof(RecalculateServiceTaxAfterPayment);

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            new DocumentBodyBO(_properties.DbContext).CalculateServiceTax(_invoiceDetails.InvoiceDetails, true, false, _properties.FromExternalDevice);
            return response;
        }
    }
}
