/*
 * Invoice step that fails when any payment detail uses the GoldenCheque mechanism. It marks the
 * default success response as failed and appends a translated error, instead of throwing.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidatePaymentDetails: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        public string Identifier => "ValidatePaymentDetails";
        
        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            // A null payment list gives a null result, which the check below treats as no golden
            // cheque.
            var existingGoldenCheque = _properties.InvoicePaymentDetailsList?.Exists(payment => payment.PaymentMechanism.Equals(PaymentMechanism.GoldenCheque.ToString()));

            if (existingGoldenCheque != null && (bool)existingGoldenCheque)
            {
                determinationResponse.Success = false;
                // The error text is one translated message with a second translated text formatted
                // into it.
                determinationResponse.AppendError(string.Format(Language.Translate(46777), Language.Translate(30762)));
            }
            return determinationResponse;
        }
    }
}
