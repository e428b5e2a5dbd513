/*
 * Runs TEF sale, receipt, refund and reprint operations while a waiting dialog is shown. Each
 * operation passes a delegate to RunWithWaitingAsync. That method opens the dialog, opens a child
 * scope from TefContainer holding this gateway's database context, the dialog's notifier and a
 * SiTef command processor, resolves a TefTransactionManager and awaits the operation. The success
 * message is then shown, and the dialog is closed even when the operation throws. The refund path
 * also confirms the authorized flow and reports errors itself.
 */
using MessagingToolkit.QRCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Entities.Brazil.Tef;
using Autofac;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.LR_Business.Tef
{
    public class TefGateway
    {
        private readonly DbUniversal _dbContext;

        public TefGateway(DbUniversal dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Uses the process-wide current database when no context is supplied.
        /// </summary>
        public TefGateway() : this(Db.CurrentDatabase)
        {
        }

        public async Task<TefAuthorizationResponse> AuthorizeSaleAsync(DocumentHeaderBE documentHeader)
        {
            var response = await RunWithWaitingAsync((tefTransactionManager) => {
                return tefTransactionManager.AuthorizeSaleAsync(documentHeader);
            });

            return response;
        }

        public async Task<TefAuthorizationResponse> AuthorizeSaleAsync(ItemTransactionDocument transactionDocument)
        {
            var response = await RunWithWaitingAsync((tefTransactionManager) => {
                return tefTransactionManager.AuthorizeSaleAsync(transactionDocument);
            });

            return response;
        }

        public async Task<TefAuthorizationResponse> AuthorizeReceiptAsync(ReceiptHeaderBE receiptHeader)
        {
            var response = await RunWithWaitingAsync((tefTransactionManager) => {
                return tefTransactionManager.AuthorizeReceiptAsync(receiptHeader);
            });

            return response;
        }

        public async Task<TefFunctionResponse<List<TefTransactionDetail>>> RefundWithFeedbackAsync(Guid documentGuid)
        {
            var refundResponse = new TefFunctionResponse<List<TefTransactionDetail>>();

            var authorizationResponse = await RunWithWaitingAsync((tefTransactionManager) => {
                return tefTransactionManager.AuthorizeRefundAsync(documentGuid);
            });

            // When the authorization fails, its errors are merged into the refund response and
            // shown. If there is no error to show, a generic refund-failure message is displayed
            // instead. The flow is not confirmed in either case.
            if(authorizationResponse != null && !authorizationResponse.Success)
            {
                refundResponse.Merge(authorizationResponse);

                var showErrorMessage = refundResponse.ErrorList?.Any() == true;
                if (showErrorMessage)
                {
                    refundResponse.ShowErrorMessage();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Erro, RalnoRa.Utils.Constant.ApplicationName, "Não foi possível fazer o estorno da transação TEF");
                }
                return refundResponse;
            }

            // The authorization flow is confirmed only after the authorization succeeds; the
            // confirmation reports its own feedback.
            var confirmFeedbackResponse = authorizationResponse.AuthorizationFlow.ConfirmWithFeedback();

            if(confirmFeedbackResponse != null && !confirmFeedbackResponse.Success)
            {
                // A failed confirmation response is returned directly. The cast through object
                // requires its runtime type to be TefFunctionResponse<List<TefTransactionDetail>>.
                return (TefFunctionResponse<List<TefTransactionDetail>>)(object)confirmFeedbackResponse;
            }

            // On success, the refunded transactions are the ones authorized in the first step.
            refundResponse.ResponseData = authorizationResponse.AuthorizedTransactions;

            return refundResponse;
        }

        public async Task<TefTransactionDetailResponse> ReprintLastTefAsync()
        {
            TefTransactionDetailResponse response = await RunWithWaitingAsync((tefTransactionManager) => {
                return tefTransactionManager.ReprintLastTefAsync();
            });

            return response;
        }

        /// <summary>
        /// TResult is constrained to TefFunctionResponse so that ShowSuccessMessage can be called
        /// for every operation type.
        /// </summary>
        private async Task<TResult> RunWithWaitingAsync<TResult>(Func<TefTransactionManager, Task<TResult>> action) where TResult : TefFunctionResponse
        {
            WaitingNotifier waitingNotifier = null;
            try
            {
                // The dialog title is the display name of the configured TEF client type, and the
                // Escape key cannot close the dialog.
                waitingNotifier = MessageDispatcher.ShowNotifiableWaitingDialog(new WaitingDialogOptions {
                    Width = 400,
                    Height = 250,
                    Title = TefUtils.GetCurrentTefConfig(_dbContext).ClientType.GetEnumDisplayName(),
                    Orientation = ItemGroupOrientation.Horizontal,
                    CanCloseWithEscapeBindKey = false,
                    CancelOptions = (true, false, null),
                    WaitingWithMessagePump = true
                });

                // The per-call registrations give the scope this gateway's context and the live
                // notifier, which TEF services resolve from it. The scope is disposed after the
                // result is awaited, so scoped services such as ITefClient exist for one operation
                // only. TefContainer.Register must have run first, or GetNewScope returns null.
                using (var scope = TefContainer.GetNewScope(b =>
                {
                    b.RegisterInstance(_dbContext).As<DbUniversal>();
                    b.RegisterInstance(waitingNotifier).As<WaitingNotifier>();
                    b.RegisterType<SiTefCommandProcessor>().As<ITefCommandProcessor>().InstancePerLifetimeScope();
                }))
                {
                    var tefTransactionManager = scope.Resolve<TefTransactionManager>();

                    var task = action(tefTransactionManager);
                    TResult response = await task;
                    // Called on every returned response, whatever its outcome.
                    response.ShowSuccessMessage();
                    return response;
                }
            }
            finally
            {
                // Runs even when the operation or the dialog setup throws. The null check covers a
                // failure before the notifier was created.
                waitingNotifier?.EndWaiting();
            }
        }
    }
}
