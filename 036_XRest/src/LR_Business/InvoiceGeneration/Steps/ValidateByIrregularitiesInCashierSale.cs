/*
 * Validates a cashier sale before the invoice is generated. The sale's operation must have a
 * business account, and orders from XDOrders must also pass the irregularity check on their
 * payment details against that account. Failures raise exceptions for XDOrders requests and stop
 * the engine with a warning otherwise.
 */
using System;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateByIrregularitiesInCashierSale : IInvoiceStep
    {
        private XRestInvoiceProperties _invoiceProperties;
        private CashierSaleOperationProperties _cashierSaleProps;
        private IInvoicingEngine _context;

        public string Identifier => nameof(ValidateByIrregularitiesInCashierSale);

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _invoiceProperties = _context.GetProperties<XRestInvoiceProperties>();
            _cashierSaleProps = _context.GetProperties<CashierSaleOperationProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            //Se não deu nome(conta corrente), não efetiva (aborta sem erro) com a excepção de que o pedido não veio do hotel/backoffice.
            if (_cashierSaleProps.CashierSaleOperation.BusinessAccount == null)
            {
                // The same translated message is used either way: XDOrders gets an exception,
                // while other sources get a warning result that stops the engine.
                if (_invoiceProperties.FromXDOrders)
                {
                    throw new Exception(Language.Translate(46360));
                }

                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = Language.Translate(46360),
                });
            }

            // Runs only after a business account is known to exist, since the check reads it.
            ValidateByIrregularitiesForXDOrders();

            return response;
        }

        private void ValidateByIrregularitiesForXDOrders()
        {
            if (!_invoiceProperties.FromXDOrders)
            {
                return;
            }

            var cashierDocumentHelper = new CashierSalesDocumentHelper(_invoiceProperties.DbContext);
            var account = _cashierSaleProps.CashierSaleOperation.BusinessAccount;

            // The payment details list is passed as it stands, together with the account from the
            // same sale operation; a failed result becomes an exception carrying its error
            // message.
            var validateByIrregularities = cashierDocumentHelper.ValidateByIrregularitiesForExternalDevices(_invoiceProperties.InvoicePaymentDetailsList, account);

            if (!validateByIrregularities.Success)
            {
                throw new Exception(validateByIrregularities.GetErrorMessage());
            }
        }
    }
}
