using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.Tef
{
    /// <summary>
    /// The card payments of sales and receipts through the terminal's TEF (Brazil): which payments
    /// go through it, their authorisation (each card payment authorised at the TEF server, kept
    /// in teftransactiondetails as pending and tied to its payment line by the line's ChildGuid),
    /// the flow that confirms them once the document is stored or reverses them when it is not,
    /// the refund of a document's card payments and the reprint of the last receipt.
    /// The payments of one authorisation share the TEF counter (fiscal receipt) and the time, so
    /// that confirming or reversing the last one finishes them all at the TEF server.
    /// </summary>
    public class TefTransactionManager
    {
        private readonly DbUniversal _dbContext;
        private readonly ITefClient _tefClient;
        private readonly IPendingTefTransactionManager _pendingTefTransactionManager;
        private readonly ITefTransactionProcessor _tefTransactionProcessor;
        private readonly TefTransactionDetailProvider _detailProvider;

        public TefTransactionManager(DbUniversal dbContext, ITefClient tefClient, IPendingTefTransactionManager pendingTefTransactionManager,
            ITefTransactionProcessor tefTransactionProcessor)
        {
            _dbContext = dbContext ?? Db.CurrentDatabase;
            _tefClient = tefClient ?? throw new ArgumentNullException(nameof(tefClient));
            _pendingTefTransactionManager = (pendingTefTransactionManager ?? PendingTefTransactionManager.GetInstance()).SetTefClient(tefClient);
            _tefTransactionProcessor = tefTransactionProcessor ?? new TefTransactionProcessor(tefClient, _pendingTefTransactionManager);
            _detailProvider = new TefTransactionDetailProvider(_dbContext);
        }

        #region Which payments go through TEF

        /// <summary>
        /// The TEF operation a payment needs, by the fiscal kind of its payment type (credit card,
        /// debit card, Pix paid on the terminal) or else by its mechanism (CC credit, CD debit);
        /// null for any other payment. Pix taken by the Pix service (mechanism PX) is not TEF.
        /// </summary>
        public static Operation? GetOperation(PaymentTypeBE paymentType, string paymentMechanism)
        {
            if (paymentMechanism == PaymentMechanism.PX.ToString())
            {
                return null;
            }

            switch ((FiscalPaymentMethod)(paymentType?.BrPaymentTypeId ?? 0))
            {
                case FiscalPaymentMethod.CreditCard:
                    return Operation.Credit;
                case FiscalPaymentMethod.DebitCard:
                    return Operation.Debit;
                case FiscalPaymentMethod.PixDynamic:
                    return Operation.Pix;
            }

            if (paymentMechanism == PaymentMechanism.CC.ToString())
            {
                return Operation.Credit;
            }

            if (paymentMechanism == PaymentMechanism.CD.ToString())
            {
                return Operation.Debit;
            }

            return null;
        }

        /// <summary>
        /// A payment line (not a change line) of a positive amount whose payment needs a TEF
        /// operation.
        /// </summary>
        public static bool PaymentRequestsTef(int paymentTypeId, string paymentMechanism, decimal amount, bool isChange)
        {
            if (isChange || amount <= 0)
            {
                return false;
            }

            PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType?.FirstOrDefault(x => x.Id == paymentTypeId);
            return GetOperation(paymentType, paymentMechanism) != null;
        }

        /// <summary>
        /// A TEF is active on this terminal and the sale has a payment that goes through it.
        /// </summary>
        public static bool SaleRequestsTefProcessing(DocumentHeaderBE documentHeader)
        {
            return documentHeader?.InvoicePaymentDetailsList != null && TefUtils.AnyTefActive
                && documentHeader.InvoicePaymentDetailsList.Any(x => PaymentRequestsTef(x.PaymentTypeId, x.PaymentMechanism, x.Total, x.IsChange));
        }

        public static bool SaleRequestsTefProcessing(ItemTransactionDocument document)
        {
            return document?.PaymentDetails != null && TefUtils.AnyTefActive
                && document.PaymentDetails.Any(x => PaymentRequestsTef(x.PaymentTypeId, x.PaymentMechanism, x.Total, x.IsChange));
        }

        public static bool ReceiptRequestsTefProcessing(ReceiptHeaderBE receiptHeader)
        {
            return receiptHeader?.ReceiptPaymentDetailList != null && TefUtils.AnyTefActive
                && receiptHeader.ReceiptPaymentDetailList.Any(x => PaymentRequestsTef(x.PaymentTypeId, x.PaymentMechanism, x.Total, x.IsChange));
        }

        #endregion

        #region Authorisations

        public Task<TefAuthorizationResponse> AuthorizeSaleAsync(DocumentHeaderBE documentHeader)
        {
            var payments = documentHeader.InvoicePaymentDetailsList
                .Where(x => PaymentRequestsTef(x.PaymentTypeId, x.PaymentMechanism, x.Total, x.IsChange))
                .Select(x => new TefPayment(x.PaymentTypeId, x.PaymentMechanism, x.Total, guid => x.ChildGuid = guid))
                .ToList();
            int userId = documentHeader.CloseUserId > 0 ? documentHeader.CloseUserId : documentHeader.CreationUserId;
            return Task.Run(() => Authorize(documentHeader.Guid, documentHeader.DocumentIdentifier, userId, payments));
        }

        public Task<TefAuthorizationResponse> AuthorizeSaleAsync(ItemTransactionDocument document)
        {
            var payments = document.PaymentDetails
                .Where(x => PaymentRequestsTef(x.PaymentTypeId, x.PaymentMechanism, x.Total, x.IsChange))
                .Select(x => new TefPayment(x.PaymentTypeId, x.PaymentMechanism, x.Total, guid => x.ChildGuid = guid))
                .ToList();
            return Task.Run(() => Authorize(document.Guid, document.DocumentIdentifier, document.CloseUserId, payments));
        }

        public Task<TefAuthorizationResponse> AuthorizeReceiptAsync(ReceiptHeaderBE receiptHeader)
        {
            var payments = receiptHeader.ReceiptPaymentDetailList
                .Where(x => PaymentRequestsTef(x.PaymentTypeId, x.PaymentMechanism, x.Total, x.IsChange))
                .Select(x => new TefPayment(x.PaymentTypeId, x.PaymentMechanism, x.Total, guid => x.ChildGuid = guid))
                .ToList();
            return Task.Run(() => Authorize(receiptHeader.Guid, receiptHeader.DocumentIdentifier, receiptHeader.CreationUserId, payments));
        }

        /// <summary>
        /// Authorises the undoing of the document's confirmed card payments (a card or Pix
        /// cancellation each, for its amount); the flow confirms them. A document without such
        /// payments gives a successful response with no flow.
        /// </summary>
        public Task<TefAuthorizationResponse> AuthorizeRefundAsync(Guid documentGuid)
        {
            return Task.Run(() =>
            {
                List<TefTransactionDetail> confirmed = (_detailProvider.GetAll(documentGuid) ?? new List<TefTransactionDetail>())
                    .Where(x => x.Status == TefTransactionStatus.Confirmed
                        && (x.TefOperation == TefOperation.Credit || x.TefOperation == TefOperation.Debit || x.TefOperation == TefOperation.Pix))
                    .ToList();

                var refunds = confirmed.Select(x => new TefPayment(x.PaymentTypeId, null, x.Amount, null)
                {
                    Operation = x.TefOperation == TefOperation.Pix ? Operation.PixCancellation : Operation.CardCancellation
                }).ToList();

                string identification = confirmed.Select(x => x.InvoiceIdentification).FirstOrDefault(x => !string.IsNullOrEmpty(x));
                return Authorize(documentGuid, identification, GlobalVars.GlobalEmployeeNumber, refunds);
            });
        }

        /// <summary>
        /// Prints again the last TEF receipt at the terminal; the response carries its receipts.
        /// </summary>
        public Task<TefTransactionDetailResponse> ReprintLastTefAsync()
        {
            return Task.Run(() =>
            {
                var response = new TefTransactionDetailResponse();
                var transaction = new Transaction
                {
                    Operation = Operation.ReprintLast,
                    SessionDate = DateTime.Now,
                    TefCounter = NextTefCounter(),
                    UserId = GlobalVars.GlobalEmployeeNumber
                };

                TefFunctionResponse<Transaction> processed = _tefTransactionProcessor.ProcessTransaction(transaction);
                response.Merge(processed);
                if (processed.Success && processed.ResponseData != null)
                {
                    response.ResponseData = ToDetail(processed.ResponseData, Guid.Empty, 0, TefOperation.Credit, TefTransactionStatus.Confirmed);
                }

                return response;
            });
        }

        private TefAuthorizationResponse Authorize(Guid documentGuid, string invoiceIdentification, int userId, List<TefPayment> payments)
        {
            var response = new TefAuthorizationResponse(true);
            if (payments == null || payments.Count == 0)
            {
                return response;
            }

            TefFunctionResponse<int> pendingRefund = _pendingTefTransactionManager.RefundPendingTransactionsIfExists();
            if (pendingRefund != null && !pendingRefund.Success)
            {
                return response.Merge(pendingRefund);
            }

            _pendingTefTransactionManager.ShowLastRefundedPendingTransactionMessage();

            DateTime startedAt = DateTime.Now;
            int counter = NextTefCounter();
            var authorized = new List<TefTransactionDetail>();
            foreach (TefPayment payment in payments)
            {
                var transaction = new Transaction
                {
                    Operation = payment.Operation ?? GetOperation(GlobalVars.GlobalListPaymentType?.FirstOrDefault(x => x.Id == payment.PaymentTypeId), payment.PaymentMechanism).Value,
                    Amount = payment.Amount,
                    InvoiceIdentification = invoiceIdentification,
                    DocumentGuid = documentGuid.ToString(),
                    SessionDate = startedAt,
                    TefCounter = counter,
                    UserId = userId
                };

                TefFunctionResponse failure = AuthorizeOne(transaction, out Transaction authorizedTransaction);
                if (failure != null)
                {
                    ReverseAuthorized(authorized);
                    return response.Merge(failure);
                }

                TefTransactionDetail detail = ToDetail(authorizedTransaction, documentGuid, payment.PaymentTypeId, ToTefOperation(transaction.Operation), TefTransactionStatus.Pending);
                detail.CreatedAt = startedAt;
                detail.TefCounter = counter;
                _detailProvider.Save(detail, true);
                payment.Link?.Invoke(detail.Guid);
                authorized.Add(detail);
            }

            var flow = new TefAuthorizationFlow(authorized.Last(), _tefClient);
            flow.OnFinalizationAttempted += (sender, e) => SetStatus(authorized, e.Status);
            response.AuthorizationFlow = flow;
            response.AuthorizedTransactions = authorized;
            return response;
        }

        /// <summary>
        /// Starts and runs the transaction at the TEF server without ending it; null when it was
        /// authorised, else the failing response (a server that is down leaves the transaction to
        /// be refunded before the next one).
        /// </summary>
        private TefFunctionResponse AuthorizeOne(Transaction transaction, out Transaction authorizedTransaction)
        {
            authorizedTransaction = transaction;

            TefFunctionResponse<Transaction> init = _tefClient.InitClient();
            if (init != null && !init.Success)
            {
                return init;
            }

            TefFunctionResponse<Transaction> started = _tefClient.InitTransaction(transaction);
            if (started != null && !started.Success)
            {
                if (started.TefServerIsDown)
                {
                    _pendingTefTransactionManager.SetPendingTransactionToBeRefunded(transaction);
                }

                return started;
            }

            var resumed = _tefClient.ResumeTransaction(started?.ResponseData ?? transaction);
            if (resumed == null || !resumed.Success)
            {
                if (resumed != null && resumed.TefServerIsDown)
                {
                    _pendingTefTransactionManager.SetPendingTransactionToBeRefunded(transaction);
                }

                return resumed ?? new TefFunctionResponse().AppendNewError("A transação TEF não foi concluída").Build();
            }

            authorizedTransaction = resumed.ResponseData.transaction ?? transaction;
            return null;
        }

        private void ReverseAuthorized(List<TefTransactionDetail> authorized)
        {
            if (authorized.Count == 0)
            {
                return;
            }

            var flow = new TefAuthorizationFlow(authorized.Last(), _tefClient);
            TefFunctionResponse reversed = flow.Reverse();
            SetStatus(authorized, reversed.Success ? TefTransactionStatus.Reversed : TefTransactionStatus.ReversalFailed);
        }

        private void SetStatus(List<TefTransactionDetail> details, TefTransactionStatus status)
        {
            foreach (TefTransactionDetail detail in details)
            {
                detail.Status = status;
                _detailProvider.Save(detail, false);
            }
        }

        private int NextTefCounter()
        {
            try
            {
                TefTransactionDetail last = _detailProvider.GetLastTransaction();
                return last == null ? 1 : last.TefCounter + 1;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        private static TefOperation ToTefOperation(Operation operation)
        {
            switch (operation)
            {
                case Operation.Debit:
                    return TefOperation.Debit;
                case Operation.Pix:
                    return TefOperation.Pix;
                case Operation.CardCancellation:
                case Operation.PixCancellation:
                case Operation.Cancel:
                    return TefOperation.CancellationDirectTicket;
                default:
                    return TefOperation.Credit;
            }
        }

        private static TefTransactionDetail ToDetail(Transaction transaction, Guid documentGuid, int paymentTypeId, TefOperation operation, TefTransactionStatus status)
        {
            return new TefTransactionDetail
            {
                DocumentGuid = documentGuid,
                CreatedAt = transaction.SessionDate == DateTime.MinValue ? DateTime.Now : transaction.SessionDate,
                Amount = transaction.Amount,
                InvoiceIdentification = transaction.InvoiceIdentification,
                Nsu = transaction.TefNSU,
                HostNsu = transaction.HostNSU,
                Status = status,
                TefOperation = operation,
                AuthorizationCode = transaction.TransactionApprovedCode,
                PaymentTypeId = paymentTypeId,
                UserId = transaction.UserId,
                TefCounter = transaction.TefCounter,
                StoreCoupon = transaction.StoreCoupon,
                ClientCoupon = transaction.ClientCoupon
            };
        }

        #endregion

        /// <summary>
        /// A payment to authorise: its payment type, mechanism and amount, the operation when it is
        /// known already (refunds), and what ties the stored TEF record to the payment line.
        /// </summary>
        private class TefPayment
        {
            public TefPayment(int paymentTypeId, string paymentMechanism, decimal amount, Action<Guid> link)
            {
                PaymentTypeId = paymentTypeId;
                PaymentMechanism = paymentMechanism;
                Amount = amount;
                Link = link;
            }

            public int PaymentTypeId { get; }
            public string PaymentMechanism { get; }
            public decimal Amount { get; }
            public Action<Guid> Link { get; }
            public Operation? Operation { get; set; }
        }
    }
}
