/*
 * Stamps the invoice header with the id and EuroConvertionRate of the currency active in
 * GlobalVars.GlobalActualCurrency when the step runs. Setup must run first, because Execute reads
 * the invoice details it loads.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetupDocumentCurrency : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "SetupDocumentCurrency";

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            _invoiceDetails.InvoiceHeader.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            _invoiceDetails.InvoiceHeader.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
            return response;
        }
    }
}
