/*
 * Hands the header and its lines to DocumentHeaderBO.CalculateHeader and stores the returned tax
 * details on the shared invoice details, where later steps can read them.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CalculateInvoiceHeader : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => nameof(CalculateInvoiceHeader);

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            var taxDetails = new DocumentHeaderBO(_properties.DbContext).CalculateHeader(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails, false);
            // Only the return value is stored here. Any earlier TaxDetails on the shared object is
            // replaced on each run.
            _invoiceDetails.TaxDetails = taxDetails;

            return response;
        }
    }
}
