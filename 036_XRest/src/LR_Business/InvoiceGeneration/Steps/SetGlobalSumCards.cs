/*
 * Adds the invoice header Total to the running GlobalVars.GlobalSumCards. Running the step twice
 * for one invoice counts that invoice twice.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetGlobalSumCards : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "SetGlobalSumCards";

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            GlobalVars.GlobalSumCards += _invoiceDetails.InvoiceHeader.Total;
            return response;
        }
    }
}
