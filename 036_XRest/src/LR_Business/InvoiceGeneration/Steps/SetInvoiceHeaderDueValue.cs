/*
 * Sets the invoice header's DueValue from the payment lines whose type sends them to a checking
 * account, so those lines must already be on the header. When the engine has no
 * SeriesDiscountProperties loaded, Setup falls back to an empty instance, and the checks below
 * never meet a null properties object. Execute writes DueValue only when at least one payment line
 * has SendToCheckingAccount; otherwise the existing value stays.
 */
using System;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetInvoiceHeaderDueValue : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        private SeriesDiscountProperties _seriesDiscountProperties;

        public string Identifier => "SetInvoiceHeaderDueValue";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            if (context.ArePropertiesLoaded<SeriesDiscountProperties>())
            {
                _seriesDiscountProperties = context.GetProperties<SeriesDiscountProperties>();
            }
            else
            {
                _seriesDiscountProperties = new SeriesDiscountProperties();
            }
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            if (_invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Exists(x => x.PaymentType().SendToCheckingAccount))
            {
                // A prepaid-card discount series that is not of the CommercialMembers type always
                // gets a due value, whatever the document type or customer.
                if (_seriesDiscountProperties.DiscountSeries != null && _seriesDiscountProperties.DiscountSeries.PrepaidCards && _seriesDiscountProperties.DiscountSeries.SerieType != SeriesDiscountType.CommercialMembers)
                {
                    // The due value is the sum of the checking-account lines, each converted to
                    // base currency with the current EuroConvertionRate. The sum is rounded half
                    // away from zero to the currency's decimal places, so with 2 places 10.005
                    // becomes 10.01.
                    _invoiceDetails.InvoiceHeader.DueValue = Math.Round(_invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Where(i => i.PaymentType().SendToCheckingAccount).Select(i => i.PaymentType().Currency().ToBaseCurrency(i.Total, GlobalVars.GlobalActualCurrency.EuroConvertionRate)).Sum(),
                                                                                GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                    return response;
                }
                else if (!_invoiceDetails.InvoiceHeader.InvoiceType.Equals("FR") && !_properties.Customer.KeyId.Equals("0"))
                {
                    // Same sum as above, reached only when the document type is not "FR" and the
                    // customer KeyId is not "0".
                    _invoiceDetails.InvoiceHeader.DueValue = Math.Round(_invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Where(i => i.PaymentType().SendToCheckingAccount).Select(i => i.PaymentType().Currency().ToBaseCurrency(i.Total, GlobalVars.GlobalActualCurrency.EuroConvertionRate)).Sum(),
                                                                                   GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                    return response;
                }
                else
                {
                    // For type "FR" or customer "0", nothing is left due.
                    _invoiceDetails.InvoiceHeader.DueValue = 0.0m;
                    return response;
                }
            }
            return response;
        }
    }
}
