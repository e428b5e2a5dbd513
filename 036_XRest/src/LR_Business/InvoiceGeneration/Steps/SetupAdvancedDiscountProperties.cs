/*
 * Registers a new AdvancedDiscountProperties with null Settings in the engine, so later steps find
 * those properties loaded. Each run stores a fresh instance with Settings null.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetupAdvancedDiscountProperties : IInvoiceStep
    {
        private IInvoicingEngine _context;

        public string Identifier => "SetupAdvancedDiscountProperties";

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            var properties = new AdvancedDiscountProperties { Settings = null };
            _context.SetProperties(properties);
            return response;
        }
    }
}
