/*
 * Invoice step that, unless the call comes from an external function, shows the customer's
 * observation note when alerts are on. It then rejects customers that are inactive or barred from
 * documents.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class VerifyCustomerAbilities: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;

        public string Identifier => "VerifyCustomerAbilities";
        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            
            // With ExternalFunction set, no check runs at all, so inactive customers pass as well.
            if (!_properties.ExternalFunction)
            {
                 InternalExecute();
            }

            return determinationResponse;
        }

        private void InternalExecute()
        {
            if (_properties.Customer.AlertMessage && !string.IsNullOrEmpty(_properties.Customer.Obs))
            {
                MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, _properties.Customer.Obs);
            }

            // The note is shown before this check, so an inactive customer with an alert sees the
            // note and then gets the exception.
            if (_properties.Customer.Inactive)
            {
                throw new System.Exception(Language.Translate(20524));
            }

            // Customers barred from documents are still accepted when the invoice is a prepayment
            // consumption.
            if (_properties.Customer.ForbiddenDocuments && !_properties.PrePaymentConsumption)
            {
                throw new System.Exception(Language.Translate(14019));
            }
        }
    }
}
