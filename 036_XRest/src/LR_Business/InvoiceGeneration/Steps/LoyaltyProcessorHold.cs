/*
 * Holds loyalty movements before the invoice is finished, and only when a points discount was
 * requested. A valid subscriber on a fiscal sale document gets HoldMovement for the header and
 * lines, followed by a balance refresh. Any other case clears the processor's balance and
 * campaigns.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Loyalty_Processor;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.License;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class LoyaltyProcessorHold : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails _boardDetails;

        public string Identifier => "LoyaltyProcessorHold";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _boardDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (!_properties.RequestLoyaltyPointsDiscount)
                return response;

            // The flag is cleared on every requested run, so a true value left by an earlier
            // invoice cannot remain when the hold branch is not taken.
            LoyaltyProcessor.Current.IsHoldSuccessful = false;
            if (LoyaltyProcessor.Current.ValidateSubscriber(_properties.Customer) && _properties.DocumentType.IsFiscalSaleDocument(true))
            {
                LoyaltyProcessor.Current.HoldMovement(_properties.Customer, _boardDetails.InvoiceHeader, _boardDetails.InvoiceDetails);
                LoyaltyProcessor.Current.GetSubscriberBalance(_properties.Customer);
            }
            else
            {
                LoyaltyProcessor.Current.ResetBalanceAndCampaigns();
            }

            return response;
        }
    }
}
