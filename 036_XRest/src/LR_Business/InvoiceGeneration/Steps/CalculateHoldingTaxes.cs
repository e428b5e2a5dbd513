/*
 * Applies a holding tax to invoice lines and totals it on the header. A line qualifies only if it
 * is a Normal item and its net amount is above the configured limit. For such a line, the
 * customer's holding-tax percentage is applied to its income after the global discount percentage,
 * rounded to six places. The header then gets the same percentage and the sum of all line values,
 * rounded to the currency's decimal places.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CalculateHoldingTaxes : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => nameof(CalculateHoldingTaxes);

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // ToList runs the lambda at once. Lines that fail the check keep whatever
            // TotalHoldingTaxes they already held, and those values still count in the header sum.
            _invoiceDetails.InvoiceDetails = _invoiceDetails.InvoiceDetails.Select(o =>
            {
                if (o.ItemType == (int)ItemType.Normal &&
                    o.TotalNetAmount > GlobalVars.GlobalXConfigBE.OtherConfigurations.HoldingTaxLimit)
                {
                    o.HoldingTaxValue = _properties.Customer.HoldingTaxAmount;
                    // Both percentages are divided by 100 here. For example, income 200, discount
                    // 10 and rate 5 give (200 - 20) * 0.05 = 9.000000.
                    o.TotalHoldingTaxes = Math.Round(
                        (o.TotalIncome - (o.TotalIncome * (GlobalVars.GlobalDiscountPercentage / 100))) *
                        (_properties.Customer.HoldingTaxAmount / 100), 6, MidpointRounding.AwayFromZero);
                }

                return o;
            }).ToList();

            _invoiceDetails.InvoiceHeader.HoldingTaxValue = _properties.Customer.HoldingTaxAmount;
            // This is a second rounding of the six-place line values, so with two currency
            // decimals a sum of 9.125 becomes 9.13.
            _invoiceDetails.InvoiceHeader.TotalHoldingTaxes = Math.Round(_invoiceDetails.InvoiceDetails.Sum(o => o.TotalHoldingTaxes), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
            return response;
        }
    }
}
