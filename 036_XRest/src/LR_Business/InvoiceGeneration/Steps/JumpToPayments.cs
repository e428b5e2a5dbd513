/*
 * Switches a payment-only invoice to the cashier flow. When the board has cashier details and a
 * non-null but empty list of item lines, the document type's CashierFlow is forced to 1. Setup
 * also registers fresh AdvanceForTableProperties in the engine.
 */
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class JumpToPayments : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "JumpToPayments";

        public void Setup(IInvoicingEngine context)
        {
            context.SetProperties(new AdvanceForTableProperties());
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            if (_invoiceDetails.CashierDetails != null && _invoiceDetails.CashierDetails.Count > 0)
            {
                if (_invoiceDetails.InvoiceDetails != null && _invoiceDetails.InvoiceDetails.Count == 0)
                    if (_properties.DocumentType.CashierFlow != 1)
                    {
                        // The type is cloned before the change, so CashierFlow is set on a copy
                        // held by these properties and not on the original object.
                        _properties.DocumentType = _properties.DocumentType.Clone();
                        _properties.DocumentType.CashierFlow = 1;
                    }
            }

            return InvoicingEngineResponses.DefaultSuccess();
        }
    }
}
