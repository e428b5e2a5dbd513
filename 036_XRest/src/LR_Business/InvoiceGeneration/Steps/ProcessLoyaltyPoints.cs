/*
 * Applies loyalty points to the invoice header when prices include tax. Requests from an external
 * device are skipped unless the context window is ExchangeTableWT.
 */
#region Using Directives

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Loyalty_Processor;

using XRest.LR_Entity.InvoiceGeneration;
using XRest.UI_Forms;

#endregion Using Directives

namespace XRest.LR_Business.InvoiceGeneration.Steps;

public class ProcessLoyaltyPoints : IInvoiceStep
{
    private XRestInvoiceProperties _properties;
    private BoardInvoiceDetails _invoiceDetails;

    public string Identifier => "ProcessLoyaltyPoints";

    public void Setup(IInvoicingEngine context)
    {
        _properties = context.GetProperties<XRestInvoiceProperties>();
        _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
    }

    public FunctionResponse<InvoiceStepSummary> Execute()
    {
        FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

        if (_properties.FromExternalDevice && _properties.ContextWindow is not ExchangeTableWT)
        {
            return response;
        }

        // A null or false HasTaxIncludedPrices skips loyalty handling completely.
        if (_invoiceDetails.InvoiceHeader.HasTaxIncludedPrices is true)
        {
            InternalExecute();
        }

        return response;
    }

    private void InternalExecute()
    {
        // When a points discount is requested, the loyalty processor works on the header.
        // Otherwise the header simply takes the discount amount already held in the properties.
        if (_properties.RequestLoyaltyPointsDiscount is true)
        {
            LoyaltyProcessor.ProcessLoyaltyPoints(_properties.DocumentType, _properties.Customer, _invoiceDetails.InvoiceHeader, _properties.Board.Id);
        }
        else
        {
            _invoiceDetails.InvoiceHeader.LoyaltyDiscountAmount = _properties.LoyaltyDiscountAmount;
        }
    }
}
