/*
 * Calls XDOperations.DeletePaymentFees with the invoice properties and true, then reports default
 * success; any exception from that call reaches the engine unhandled.
 */
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class DeletePaymentFees : IInvoiceStep
    {
        XRestInvoiceProperties _properties;

        public string Identifier
        {
            get { return "DeletePaymentFees"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            XDOperations.DeletePaymentFees(_properties, true);

            return response;
        }
    }
}
