using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Loyalty_Processor;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Pipeline step that adds the loyalty program's discounts to the advanced discount settings.
    /// </summary>
    public class GetLoyaltyDiscountSettings : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private AdvancedDiscountProperties _advancedDiscountProperties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "GetLoyaltyDiscountSettings";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _advancedDiscountProperties = context.GetProperties<AdvancedDiscountProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            // Only a validated subscriber with available discounts gets them, and they are
            // appended to the list built by the advanced discount step, or to a new list when
            // that step did not run.
            if (LoyaltyProcessor.Current.ValidateSubscriber(_properties.Customer) && LoyaltyProcessor.Current.HasDiscounts())
            {
                if (_advancedDiscountProperties.Settings == null)
                    _advancedDiscountProperties.Settings = new System.Collections.Generic.List<AdvancedDiscountSettings>();
                LoyaltyProcessor.Current.SetDiscountsToAdvancedDiscountSettings(_advancedDiscountProperties.Settings,
                    _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails);
            }

            return response;
        }
    }
}
