/*
 * Rebuilds AdvancedDiscountProperties.Settings with the line discounts and then the document
 * discounts that the shared InvoicingHelper.DiscountManager produces for the current invoice.
 * Lines whose Guid already appears in InvoicingHelper.BodiesWithDiscountsApplied are left out of
 * both calls.
 */
using System.Linq;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class GetAdvancedDiscountSettingsForInvoice : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private AdvancedDiscountProperties _advancedDiscountProperties;

        public string Identifier => "GetAdvancedDiscountSettingsForInvoice";

        public void Setup(IInvoicingEngine context)
        {
            _advancedDiscountProperties = context.GetProperties<AdvancedDiscountProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // Replacing the list discards anything added earlier, so the loyalty step, which
            // appends to this same list, has to run after this one for its discounts to survive.
            _advancedDiscountProperties.Settings = new System.Collections.Generic.List<AdvancedDiscountSettings>();

            _advancedDiscountProperties.Settings.AddRange(
                InvoicingHelper.DiscountManager.ApplyLineDiscounts(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails.Where(x => !InvoicingHelper.BodiesWithDiscountsApplied.ContainsKey(x.Guid)).ToList()));

            _advancedDiscountProperties.Settings.AddRange(
                InvoicingHelper.DiscountManager.ApplyDocumentDiscounts(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails.Where(x => !InvoicingHelper.BodiesWithDiscountsApplied.ContainsKey(x.Guid)).ToList()));

            return response;
        }
    }
}
