using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Must run before SetInvoiceHeaderDueValue, which reads this list.
    /// </summary>
    public class SetInvoiceHeaderPaymentDetailsFromProperties : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "SetInvoiceHeaderPaymentDetailsFromProperties";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // This assigns the same list reference rather than a copy, so later changes through
            // either the header or the properties show in both.
            _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList = _properties.InvoicePaymentDetailsList;
            // The lines were made before the document had its number (the payment screen, the
            // steps above): they take the document's number, series and type, which the cashier
            // steps and the saving of the lines read.
            foreach (var payment in _properties.InvoicePaymentDetailsList)
            {
                payment.InvoiceNumber = _invoiceDetails.InvoiceHeader.Number;
                payment.SerieId = _invoiceDetails.InvoiceHeader.SerieId;
                payment.DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId;
            }
            return response;
        }
    }
}
