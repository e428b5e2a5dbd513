/*
 * Invoice step that asks for a VAT number on a numeric keyboard dialog. It does so when the
 * current customer's VAT is "999999990" or empty, the request is not from an external device, and
 * VAT requests are allowed. An accepted entry replaces the invoice's customer with the global
 * customer.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class VatRequest: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        public string Identifier => "VatRequest";
        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            
            // A null Vat string fails both comparisons, so the dialog is not shown in that case.
            if ((_properties.Customer.Vat == "999999990" || _properties.Customer.Vat == "") && !_properties.FromExternalDevice && _properties.AllowVatRequest)
            {
                return InternalExecute();
            }
            
            return determinationResponse;
        }

        private FunctionResponse<InvoiceStepSummary> InternalExecute()
        {
            var numKeyb = new XDctrNumericKeyboardWT(WidgetUtil.GetActiveWindow(), Language.Translate(4262), true) {DialogValidation = RalnoRa.Business.EntityValidator.ValidateCustomerFromVat};
            var vat = numKeyb.RunString();
            // Cancel stops invoicing without an error. A blank entry, or one that
            // UseCustomerFromVat rejects, keeps the existing customer and continues.
            if (numKeyb.DialogResult == RalnoRa.Framework.MessageResult.Cancel)
            {
                return InvoicingEngineResponses.StopWithNoErrorResponse();
            }

            if (!string.IsNullOrWhiteSpace(vat) && Function.UseCustomerFromVat(vat))
            {
                _properties.Customer = GlobalVars.GlobalCustomer;
            }
                
            return InvoicingEngineResponses.DefaultSuccess();
        }
    }
}
