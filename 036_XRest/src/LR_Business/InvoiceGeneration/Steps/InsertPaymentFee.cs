/*
 * When a payment fee configuration is present and active, inserts the fee into the invoice lines
 * and the table and recalculates the header. It then stores the resulting tax details on
 * BoardInvoiceDetails and updates the paid amount.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class InsertPaymentFee : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => "InsertPaymentFee";

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // A null PaymentFeeConfig counts as inactive, so the step then changes nothing.
            if (_properties.PaymentFeeConfig?.IsActive() ?? false)
            {
                XDOperations.InsertPaymentFee(_properties.DbContext, _properties.Board.Id, _properties.User.Id, 
                    _invoiceDetails.InvoiceDetails, _invoiceDetails.InvoiceHeader, _properties.PaymentFeeConfig, 
                    insertInTable: true);

                var taxDetails = new DocumentHeaderBO(_properties.DbContext).CalculateHeader(
                    _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails, calculateHeader: true);

                _invoiceDetails.TaxDetails = taxDetails;

                var header = _invoiceDetails.InvoiceHeader;
                // PaidAmount is derived from the recalculated totals, e.g. Total 100, holding
                // taxes 5 and service tax 10 give 100 - 5 + 10 = 105.
                header.PaidAmount = header.Total - header.TotalHoldingTaxes + header.TotalServiceTax;
            }

            return response;
        }
    }
}
