/*
 * Refunds an exit-flow credit note (DocumentKeyId "NC") paid with mechanism "GA" through
 * ApiManager. HandleInvoiceProcessing shows a cancellable waiting dialog and loads the stored
 * payment detail for the DocumentGuid held in the static InvoiceHelperGuitaPaymentDetails. It then
 * checks connectivity, and ProcessInvoice refunds only when the stored amount equals the invoice
 * total. Every failure becomes an exception that first clears the shared TransactionId and cancels
 * the dialog, so Execute always returns success when it returns. Setup must run first to load the
 * invoice details and properties.
 */
using RalnoRa.Business;
using System.Threading;
using System.Threading.Tasks;
using Log = RalnoRa.Utils.Log;
using static RalnoRa.Entities.Guita.InvoiceHelperGuitaPaymentDetails;
using RalnoRa.Business.Guita;
using RalnoRa.Data.Providers;
using RalnoRa.Entities.Guita;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.Util;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class RefundGuitaDetails : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        /// <summary>
        /// Replaced by the provider lookup during processing, which can yield null.
        /// </summary>
        private RalnoRa.Entities.PaymentGuitaDetail _paymentGuitaDetail = new RalnoRa.Entities.PaymentGuitaDetail();
        /// <summary>
        /// Token source of the waiting dialog. It is cancelled on success, before each thrown
        /// message, and again in the finally block.
        /// </summary>
        private CancellationTokenSource _processDialog;
        private XRestInvoiceProperties _properties;
        /// <summary>
        /// Kept from the last status query so a failed refund can report the API's status reason.
        /// </summary>
        private TransactionDataResponse _transactionDataResponse;

        public string Identifier => nameof(RefundGuitaDetails);

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            
            // Both the exit cashier flow and the GA/NC check must hold; other documents pass
            // through untouched.
            if (_properties.DocumentType.CashierFlow == (int)DocumentTypeCashierFlow.Exit 
                && ShouldProcessInvoice())
            {
                HandleInvoiceProcessing();
            }
            
            return response;
        }

        public void Setup(IInvoicingEngine context)
        {
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        private bool ShouldProcessInvoice()
        {
            return _invoiceDetails.InvoiceHeader.PaymentTypeEntity.PaymentMechanism == "GA" &&
                   _invoiceDetails.InvoiceHeader.DocumentKeyId == "NC";
        }

        private void HandleInvoiceProcessing()
        {
            using var processDialog = _processDialog = new CancellationTokenSource();
            
            try
            {
                var paymentGuitaDetailProvider = new GuitaPaymentDetailProvider(_properties.DbContext);

                //To show ProcessDialog
                _processDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(30511), cancelAvailable: true);
                
                // Fetch the guita details associated to the invoice.
                _paymentGuitaDetail = paymentGuitaDetailProvider.GetByDocumentGuid(System.Guid.Parse(DocumentGuid.ToString()));
                

                // With no stored detail, the refund is refused when the payment lines still carry
                // mechanism "GA".
                if (_paymentGuitaDetail is null && _properties.DocumentType.CashierFlow == (int)DocumentTypeCashierFlow.Exit)
                {
                    if (_properties.InvoicePaymentDetailsList.Exists(p => p.PaymentMechanism == "GA"))
                    {
                        CancelProcessDialogAndThrowException("Não é possível processar o reembolso, pois o pagamento associado a esta fatura não foi realizado com o método de pagamento Guita.");
                        return;
                    }
                }
                

                if (!NetworkUtils.CheckForInternetConnection(logFailure: true))
                {
                    CancelProcessDialogAndThrowException("Não foi possível estabelecer ligação à Internet, Para Efectuar o reembolso");
                    return;
                }
                ProcessInvoice();
            }
            finally
            {
                // Runs after success and after an exception, so the dialog is cancelled even when
                // a message is thrown.
                CancelProcessDialog();
            }
        }

        private void ProcessInvoice()
        {
            // ActualCurrencyTotal is a string parsed with decimal.Parse under the current culture.
            // A stored 20.00 against "20.00" refunds; 15.00 against "20.00" throws.
            if (_paymentGuitaDetail.Amount == decimal.Parse(_invoiceDetails.InvoiceHeader.ActualCurrencyTotal))
            {
                ProcessRefundAndHandleErrors();
                return;
            }
            CancelProcessDialogAndThrowException("Não foi possível fazer a Devolução! \n\n O Montante pago por meio do Guita é inferior ao valor total requerido.");
        }

        private void ProcessRefundAndHandleErrors()
        {
            string transactionId = _paymentGuitaDetail.TransactionId.ToString();
            var refundPaymentTask = ProcessRefund(transactionId);
            // Result blocks until the asynchronous refund ends; an exception rethrown in
            // ProcessRefund arrives wrapped in an AggregateException.
            if (refundPaymentTask.Result)
            {
                CancelProcessDialog();
                // Resets the shared verification flag and counter in the static helper after a
                // successful refund.
                IsVerificationSuccessful = false;
                Counter = 0;
            }
            else
            {
                string message = "Não foi possível Efectuar o reembolso. Detalhes de pagamento não encontrados.";
                // When a status was fetched, its reason description and message replace the
                // default text.
                if (_transactionDataResponse != null)
                    message = _transactionDataResponse.StatusReason.Description + ". " + _transactionDataResponse.StatusReason.Message;
                CancelProcessDialogAndThrowException(message);
            }
        }

        private void CancelProcessDialogAndThrowException(string message)
        {
            // Clears the shared transaction id before throwing, so no earlier id stays in the
            // static helper.
            TransactionId = System.Guid.Empty;
            if (_processDialog != null)
            {
                CancelProcessDialog();
            }
            throw new System.Exception(message);
        }


        private void CancelProcessDialog()
        {
            _processDialog.Cancel();
        }
                
        private async Task<bool> ProcessRefund(string parentTransactionId)
        {
            ApiManager _apiManager = new ApiManager();
            try
            {
                GenerateRefund refund = new()
                {
                    ParentTransactionId = parentTransactionId,
                };

                // The refund is requested against the original payment's transaction id. Without a
                // Location there is nothing to query, and the refund counts as failed.
                LocationResponse getPaymentLocation = await _apiManager.GenerateRefundPayment(refund);
                if (getPaymentLocation.Location is null)
                {
                    return false;
                }

                // The status is read once from the returned location, with no retry.
                _transactionDataResponse = await _apiManager.GetPaymentStatus(getPaymentLocation.Location);
                
                if (_transactionDataResponse == null)
                {
                    return false;
                }

                // Only type "refund" with status "accepted" counts as done; any other pair returns
                // false and leaves the response for the error message.
                return _transactionDataResponse.Type == "refund" && _transactionDataResponse.Status == "accepted";
            }
            catch (System.Exception ex)
            {
                // Logged here and rethrown, so the caller still sees the failure.
                Log.Write(ex);
                throw;
            }
        }
    }
}
