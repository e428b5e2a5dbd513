/*
 * Computes the total service tax over the invoice lines through DocumentBodyBO and writes it to
 * the header, but only when the global service-tax switch is on. With the switch off, the header's
 * TotalServiceTax keeps its previous value. The step always returns the default success response.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CalculateServiceTax : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => nameof(CalculateServiceTax);

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (GlobalVars.GlobalCalculateServiceTax)
            {
                // Only FromExternalDevice varies from call to call. The other two flags are always
                // passed as false from this step.
                decimal totalServiceTax = new DocumentBodyBO(_properties.DbContext).CalculateServiceTax(_invoiceDetails.InvoiceDetails, false, false, _properties.FromExternalDevice);
                _invoiceDetails.InvoiceHeader.TotalServiceTax = totalServiceTax;
            }
            return response;
        }
    }
}
