/*
 * Sets the header's paid amount as the total minus holding taxes plus service tax. It reads values
 * that earlier steps fill, so it gives the intended figure only after those steps run.
 */
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    class CalculateInvoiceHeaderPaidAmount : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => nameof(CalculateInvoiceHeaderPaidAmount);

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // For example, total 100, holding taxes 5 and service tax 10 give a paid amount of
            // 105.
            _invoiceDetails.InvoiceHeader.PaidAmount = (_invoiceDetails.InvoiceHeader.Total - _invoiceDetails.InvoiceHeader.TotalHoldingTaxes) + _invoiceDetails.InvoiceHeader.TotalServiceTax;
            return response;
        }
    }
}
