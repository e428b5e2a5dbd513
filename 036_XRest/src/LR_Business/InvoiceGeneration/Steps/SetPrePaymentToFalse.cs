/*
 * Clears the PrePayment flag on the engine's XRestInvoiceProperties, so steps that read that
 * object afterwards see false, whatever earlier steps set.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetPrePaymentToFalse : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;

        public string Identifier => "SetPrePaymentToFalse";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            _properties.PrePayment = false;
            return response;
        }
    }
}
