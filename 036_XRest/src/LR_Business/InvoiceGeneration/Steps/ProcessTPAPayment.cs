/*
 * Sends the invoice payment to a card terminal through TpaMachineTransactionHelpers.Purchase. When
 * the properties carry no payment lines, Execute first builds one line for the whole amount. That
 * line uses the current global currency and the selected payment type. The list is shared between
 * the invoice header and the properties. A Purchase result of false stops the engine with no error
 * message; true returns success.
 */
using System.Linq;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;
using XRest.Util;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ProcessTPAPayment : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private IInvoicingEngine _context;

        public string Identifier => nameof(ProcessTPAPayment);

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // A null or empty list both lead to the built line; an existing list goes to Purchase
            // unchanged.
            if (_properties.InvoicePaymentDetailsList == null || _properties.InvoicePaymentDetailsList.Count == 0)
            {
                decimal changeTotalAmount = 0;
                // Cashier detail amounts add to the paid amount: paid 50 with cashier details of 5
                // and 2.5 gives a Total of 57.5. With no details, the total is just the paid
                // amount.
                if (_invoiceDetails.CashierDetails is { Count: > 0 })
                {
                    changeTotalAmount = _invoiceDetails.CashierDetails.Sum(x => x.TotalAmount);
                }

                var invoicePaymentDetailsList = new System.Collections.Generic.List<InvoicePaymentDetailsBE>(1)
                {
                    new()
                    {
                        InvoiceNumber = _invoiceDetails.InvoiceHeader.Number,
                        SerieId = _invoiceDetails.InvoiceHeader.SerieId,
                        DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId,
                        CurrencyId = RalnoRa.Utils.GlobalVars.GlobalActualCurrency.Id,
                        CurrencyRate = RalnoRa.Utils.GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                        PaymentTypeId = _properties.PaymentTypeBE.Id,
                        Total = _invoiceDetails.InvoiceHeader.PaidAmount + changeTotalAmount,
                        PaymentMechanism = _properties.PaymentTypeBE.PaymentMechanism,
                        IsChange = false,
                        TipValue = decimal.Zero,
                        IsCheckingAccount = _properties.PaymentTypeBE.SendToCheckingAccount,
                    }
                };

                // The same list instance goes into both places, so edits made through either are
                // seen by the other.
                _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList = invoicePaymentDetailsList;
                _properties.InvoicePaymentDetailsList = invoicePaymentDetailsList;
            }

            // The first flag is true only when the payment mode adds no days. The unnamed flag is
            // true for external devices outside ExchangeTableWT. No TPA detail is saved from this
            // call.
            if (!TpaMachineTransactionHelpers.Purchase(checkIfDocumentHasPaymentPeriod: _invoiceDetails.InvoiceHeader.PaymentModeEntity.IncrementDays == 0,
                        sendToCheckingAccount: _invoiceDetails.InvoiceHeader.PaymentTypeEntity.SendToCheckingAccount,
                        paymentInfo: _properties.InvoicePaymentDetailsList,
                        _properties.FromExternalDevice && _properties.ContextWindow is not ExchangeTableWT,
                        saveTPADetail: false,
                        _properties.DbContext))
            {
                return InvoicingEngineResponses.StopWithNoErrorResponse();
            }

            return response;
        }
    }
}
