/*
 * Refunds an MB Way payment through the SIBS back-office service while a document is issued, and
 * stops the invoicing engine with a warning whenever the refund cannot go ahead. Setup takes the
 * shared property bags from the engine. Execute filters the document and checks its payment lines,
 * then opens a waiting dialog. It loads the stored MB Way payment by the guid held in the static
 * InvoiceHelperMbwayPaymentDetails, checks connectivity and compares amounts before calling
 * RefundMBway. Every return after the dialog opens cancels it first.
 */
using RalnoRa.Business;
using System;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.SIBS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SIBS;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class RefundMbway : IInvoiceStep

    {
        private BoardInvoiceDetails _invoiceDetails;
        private CancellationTokenSource _processDialog;
        private XRestInvoiceProperties _properties;
        /// <summary>
        /// Replaced by the lookup in Execute; RefundMBway reads its TransactionId, so it may only
        /// run once that lookup has returned a non-null detail.
        /// </summary>
        private PaymentMBWayDetail _paymentMBWayDetail = new PaymentMBWayDetail();
        public string Identifier => "RefundMbway";
        private readonly SIBSPaymentManager _sibsmanager = new SIBSPaymentManager();

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            PaymentMBWayDetailsProvider paymentMBWayDetailsProvider = new PaymentMBWayDetailsProvider(_properties.DbContext);

            // Only documents paid with mechanism "MW" and keyed "NC" go on; every other document
            // leaves with the default success and nothing is refunded.
            if (_invoiceDetails.InvoiceHeader.PaymentTypeEntity.PaymentMechanism != "MW" ||
            _invoiceDetails.InvoiceHeader.DocumentKeyId != "NC")
            {
                return response;
            }
            // In the exit cashier flow, a single payment line with another mechanism blocks the
            // refund; an empty payment list passes, since Exists then finds nothing.
            if (_properties.DocumentType.CashierFlow == (int)DocumentTypeCashierFlow.Exit)
            {
                if (_properties.InvoicePaymentDetailsList.Exists(x => x.PaymentMechanism != "MW"))
                {
                    return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                    {
                        MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                        MessageTitle = Constant.ApplicationName,
                        Message = "Não é possível processar o reembolso, pois o pagamento associado a esta fatura não foi realizado com o método de pagamento MB Way."
                    });
                }
            }
            _processDialog = RalnoRa.Framework.MessageDispatcher.ShowWaitingDialog(Language.Translate(30511), true);

            // The guid comes from static shared state, not from this invoice's header, and must be
            // parsable here, because Guid.Parse throws otherwise.
            _paymentMBWayDetail = paymentMBWayDetailsProvider.GetByDocumentGuid(Guid.Parse(InvoiceHelperMbwayPaymentDetails.DocumentGuid));

            if (_paymentMBWayDetail == null)
            {
                _processDialog.Cancel();
                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = "Não foi possível efectuar o reembolso!"
                });
            }
            if (!NetworkUtils.CheckForInternetConnection(true))
            {
                _processDialog.Cancel();
                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = "Não foi possível estabelecer ligação á Internet, Para Efectuar o reembolso"
                });
            }
            // The stored paid amount must cover the invoice total, which is parsed from text with
            // the current culture. For example, 20.00 paid against a total of 15.50 is refunded
            // for 15.50, while 10.00 against 15.50 falls to the else branch and stops.
            if (_paymentMBWayDetail.Amount >= decimal.Parse(_invoiceDetails.InvoiceHeader.ActualCurrencyTotal))
            {
                // Waits synchronously on the refund; a false result clears the helper state,
                // closes the dialog and stops the engine.
                if (!RefundMBway().Result)
                {
                    ResetHelper();
                    _processDialog.Cancel();
                    return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                    {
                        MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                        MessageTitle = Constant.ApplicationName,
                        Message = "Não foi possível efectuar o reembolso!"
                    });
                }
                _processDialog.Cancel();
                ResetHelper();
            }

            else
            {
                _processDialog.Cancel();
                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = "Não foi possível fazer a Devolução! \n\n O Montante pago por meio do MB WAY é inferior ao valor total requerido."
                });
            }
            return response;
        }


        /// <summary>
        /// Sends "RefundPayment" with the local time as text, the document identifier, the invoice
        /// total and currency, and the original transaction id. It succeeds only if the call
        /// succeeded, returned data and reports PaymentStatus "Success".
        /// </summary>
        private async Task<bool> RefundMBway()
        {
            TransactionBackOfficeResponse response = await _sibsmanager.ExecutePaymentEndpointBackOfficeAsync("RefundPayment", DateTime.Now.ToString(), _invoiceDetails.InvoiceHeader.DocumentIdentifier, decimal.Parse(_invoiceDetails.InvoiceHeader.ActualCurrencyTotal), _invoiceDetails.InvoiceHeader.ActualCurrencyKeyId, _paymentMBWayDetail.TransactionId);
            return response.Success && response.Data != null && response.Data.PaymentStatus == "Success";
        }
        /// <summary>
        /// Clears the static helper's verification flag and counter, which are shared rather than
        /// owned by this step.
        /// </summary>
        private void ResetHelper()
        {
            InvoiceHelperMbwayPaymentDetails.VerifySucess = false;
            InvoiceHelperMbwayPaymentDetails.Counter = 0;
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }
    }
}
