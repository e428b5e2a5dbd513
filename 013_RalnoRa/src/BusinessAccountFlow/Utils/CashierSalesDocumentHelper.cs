/*
 * Works out which business accounts a sale, receipt or payment list will touch, checks that the
 * current user may use each one, and then opens cashier sessions through the initiator that
 * matches each cashier's control setting. Accounts are gathered into a set compared by Id. The
 * selected account goes in first, then, when online, the default account for each payment type.
 * The helper also decides whether a document should be received in a cashier at all. Both
 * requesters are settable properties and are read when sessions are authorized and initiated.
 */
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.BusinessAccountFlow.Utils {
    public class CashierSalesDocumentHelper {
        private readonly DbUniversal _dbContext;
        private readonly PaymentTypeProvider _paymentTypeProvider;
        private readonly CashierAccountSessionProvider _cashierSessionProvider;
        private readonly DefaultBusinessAccountGetter _defaultAccountGetter;

        /// <summary>
        /// BusinessAccountAuthorizer uses this requester, and it stays the dummy implementation
        /// unless the caller replaces it.
        /// </summary>
        public IBusinessAccountPasswordRequester BusinessAccountPasswordRequester { get; set; } = new DummyBusinessAccountPasswordRequester();

        public CashierSalesDocumentHelper(DbUniversal dbContext = null) {
            _dbContext = dbContext ?? Db.CurrentDatabase;
            _cashierSessionProvider = new CashierAccountSessionProvider(_dbContext);
            _paymentTypeProvider = new PaymentTypeProvider(_dbContext);
            _defaultAccountGetter = new DefaultBusinessAccountGetter(new BusinessAccountProvider(_dbContext));
        }

        /// <summary>
        /// Has no default and is passed unchanged to the factory, where only the request-opening
        /// initiator uses it.
        /// </summary>
        public ICashierOpeningRequester CashierOpeningRequester { get; set; }

        #region Authorize and Initiate

        public FunctionResponse AuthorizeAndInitiateCashiersFrom(SalesDocument salesDocument, BusinessAccount selectedAccount, UserBE currentUser) {
            return AuthorizeAndInitiateCashiers(GetAccountsFrom(salesDocument, selectedAccount), currentUser);
        }

        public FunctionResponse AuthorizeAndInitiateCashiersFrom(List<InvoicePaymentDetailsBE> paymentDetails, BusinessAccount selectedAccount, UserBE currentUser) {
            return AuthorizeAndInitiateCashiers(GetAccountsFrom(paymentDetails, selectedAccount), currentUser);
        }

        public FunctionResponse AuthorizeAndInitiateCashiersForExternalDevices(SalesDocument salesDocument, BusinessAccount selectedAccount, UserBE currentUser) {
            return AuthorizeAndInitiateCashiersForExternalDevices(GetAccountsFrom(salesDocument, selectedAccount), selectedAccount, currentUser);
        }

        public FunctionResponse ValidateByIrregularitiesForExternalDevices(List<InvoicePaymentDetailsBE> paymentDetails, BusinessAccount selectedAccount) {
            return ValidateByIrregularitiesForExternalDevices(GetAccountsFrom(paymentDetails, selectedAccount), selectedAccount);
        }

        public FunctionResponse AuthorizeAndInitiateCashiersFrom(ReceiptHeaderBE receiptHeader, BusinessAccount selectedAccount, UserBE currentUser) {
            // Each receipt payment line's type is loaded through the provider, and the document
            // type comes from the global list by the receipt's type Id.
            var paymentTypes = receiptHeader.ReceiptPaymentDetailList.Select(r => _paymentTypeProvider.Get(r.PaymentTypeId)).ToList();
            var documentType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(d => d.Id == receiptHeader.DocumentTypeId);
            var usedCashiers = GetAccountsInPaymentDetails(selectedAccount, paymentTypes, documentType);
            return AuthorizeAndInitiateCashiers(usedCashiers, currentUser);
        }

        /// <summary>
        /// Only validates and opens nothing. It fails when there is no selected account, or when
        /// any non-null cashier whose control is not RequestOpening has no open session;
        /// request-opening cashiers are left out of the open-session check.
        /// </summary>
        public FunctionResponse ValidateByIrregularitiesForExternalDevices(HashSet<BusinessAccount> cashiers, BusinessAccount selectedAccount) {
            FunctionResponse response = new FunctionResponse(true);
            if (selectedAccount == null) {
                response.AppendError(Language.Translate(46378));
                return response;
            }
            if (cashiers.Where(a => a != null && a.Type == (int)BusinessAccountType.Cashier && a.CashierControl != (int)CashierControl.RequestOpening).Any(a => !_cashierSessionProvider.IsOpenCashier(a.Id))) {
                response.AppendError(Language.Translate(46379));
                return response;
            }
            return response;
        }

        /// <summary>
        /// Runs in two passes: every account, cashier or not, is authorized before any session is
        /// opened, so a refusal stops the run before anything is written. Session initiation then
        /// covers cashier-type accounts only and stops at the first failure, and sessions opened
        /// earlier in that loop stay open.
        /// </summary>
        public FunctionResponse AuthorizeAndInitiateCashiers(HashSet<BusinessAccount> cashiers, UserBE currentUser) {
            FunctionResponse response = new FunctionResponse(true) { CanShowErrorMessage = true };
            foreach (var account in cashiers) {
                var authorizer = new BusinessAccountAuthorizer(BusinessAccountPasswordRequester);
                if (!authorizer.AuthorizeUserToAccessAccount(currentUser, account)) {
                    response.AppendError(Language.Translate(46353, account.ToString()));
                    return response;
                }
            }
            var sessionFactory = new CashierSessionInitiatorFactory(CashierOpeningRequester, _dbContext);
            foreach (var account in cashiers.Where(a => a.Type == (int)BusinessAccountType.Cashier).ToList()) {
                var cashierResponse = sessionFactory.Create(account.CashierControl).InitiateCashierSession(account);
                if (!cashierResponse.Success) {
                    response.Merge(cashierResponse);
                    return response;
                }
            }
            return response;
        }

        #endregion Authorize And Initiate

        #region Accounts

        public HashSet<BusinessAccount> GetAccountsInPaymentDetails(BusinessAccount selectedAccount, List<PaymentTypeBE> payments, XConfigDocumentsTypesBE documentType) {
            // Equality is by Id, so two different instances of the same account count once; the
            // Any check below also tests by Id.
            var usedAccounts = new HashSet<BusinessAccount>(new GenericEqualityComparer<BusinessAccount>((x, y) => { return x.Id == y.Id; }));

            if (selectedAccount != null) {
                usedAccounts.Add(selectedAccount);
            }
            // Offline, only the selected account is returned and no default accounts are looked
            // up.
            if (GlobalVars.IsOffline) {
                return usedAccounts;
            }
            foreach (var paymentType in payments) {
                // IsOffline is always false at this point because the offline case returned above,
                // so the getter takes its online chain. User and Terminal are left unset, so only
                // the payment and document-type rules can supply an account. Example: cash and
                // card both mapped to cashier account 7 add account 7 once.
                var defaultPaymentAccount = _defaultAccountGetter.GetDefaultBusinessAccount(new DefaultBusinessAccountConfig(GlobalVars.IsOffline) {
                    CashierPayment = (paymentType, documentType),
                    DocumentsType = documentType
                });
                if (defaultPaymentAccount != null && !usedAccounts.Any(a => a.Id == defaultPaymentAccount.Id)) {
                    usedAccounts.Add(defaultPaymentAccount);
                }
            }
            return usedAccounts;
        }

        public BusinessAccount GetSelectedCashierOrDefaultAsFallback(BusinessAccount selectedAccount, DefaultBusinessAccountConfig defaultAccountConfig) {
            // An explicit selection always wins; the default lookup runs only when the selection
            // is null.
            return selectedAccount ?? _defaultAccountGetter.GetDefaultBusinessAccount(defaultAccountConfig);
        }

        #endregion Accounts

        #region ShouldReceiveSaleInCashier

        public bool ShouldReceiveSaleInCashier(DocumentHeaderBE documentHeader) {
            // The document's SaleZoneAreaObjectId is passed as the board Id for the delivery
            // check, while receipts pass no board and so are never treated as delivery.
            return ShouldReceiveSaleInCashier(documentHeader.InvoicePaymentDetailsList.Select(p => p.PaymentType()).ToList(), documentHeader.PaidAmount, documentHeader.DocumentTypeId, documentHeader.SaleZoneAreaObjectId);
        }

        public bool ShouldReceiveSaleInCashier(ReceiptHeaderBE receiptHeader) {
            return ShouldReceiveSaleInCashier(receiptHeader.ReceiptPaymentDetailList.Select(r => r.PaymentType()).ToList(), receiptHeader.Total, receiptHeader.DocumentTypeId);
        }

        public bool ShouldReceiveSaleInCashier(Document document, BusinessAccount selectedAccount = null) {
            var paymentDetails = (document as ItemTransactionDocument)?.PaymentDetails ?? (document as ReceiptDocument)?.PaymentDetails;
            var usedCashiers = GetAccountsFrom(paymentDetails, selectedAccount);

            // With no accounts found, the answer is false outright when SolroMex.IsGC is set or
            // the document type is a cashier document.
            if ((usedCashiers == null || usedCashiers.Count <= 0) && (SolroMex.IsGC || document.TypeEntity.IsCashierDocument())) return false;

            // The payment amount is taken as absolute, so -50 becomes 50 and passes the
            // positive-amount test.
            return ShouldReceiveSaleInCashier(paymentDetails.Select(p => p.PaymentType()).ToList(), Math.Abs(document.PaymentAmount), document.TypeEntity.Id);
        }

        private bool ShouldReceiveSaleInCashier(List<PaymentTypeBE> payments, decimal paidAmount, int documentTypeId, int? boardId = null) {
            var documentType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(d => d.Id == (int)documentTypeId);

            // Counts as delivery only when delivery is enabled globally, a board Id is given, and
            // the delivery record for that board has IsDelivery equal to 1.
            var isDelivery = GlobalVars.GlobalIsDelivery && boardId.HasValue && (new DeliveryProvider(_dbContext).GetByBoardNumber(boardId.Value)?.IsDelivery == 1);

            // All is true on an empty list, so a document with no payment lines counts as sent to
            // the checking account and yields false. Null payment types count as not sent.
            var isBeingSentPaymentToCheckingAccount = payments.All(p => p?.SendToCheckingAccount == true);

            // All four conditions must hold: the document type's cashier flow is not None, the
            // amount is above zero, not every payment goes to the checking account, and the sale
            // is not a delivery.
            return documentType.CashierFlow != (int)CashierControl.None && paidAmount > 0 && !isBeingSentPaymentToCheckingAccount && !isDelivery;
        }

        #endregion ShouldReceiveSaleInCashier

        #region Helper Methods

        private FunctionResponse AuthorizeAndInitiateCashiersForExternalDevices(HashSet<BusinessAccount> cashiers, BusinessAccount selectedAccount, UserBE currentUser) {
            var validateResponse = ValidateByIrregularitiesForExternalDevices(cashiers, selectedAccount);
            // The irregularity check runs first; if it fails, its response is returned and no
            // authorization is attempted.
            return !validateResponse.Success ? validateResponse : AuthorizeAndInitiateCashiers(cashiers, currentUser);
        }

        private HashSet<BusinessAccount> GetAccountsFrom(SalesDocument salesDocument, BusinessAccount selectedAccount) {
            var paymentTypes = salesDocument.PaymentDetails.Select(r => r.PaymentType()).ToList();
            return GetAccountsInPaymentDetails(selectedAccount, paymentTypes, salesDocument.TypeEntity);
        }

        private HashSet<BusinessAccount> GetAccountsFrom(List<InvoicePaymentDetailsBE> paymentDetails, BusinessAccount selectedAccount) {
            var paymentTypes = paymentDetails.Select(r => r.PaymentType()).ToList();
            // The document type comes from the first payment line. For an empty list the lookup
            // key is null, no Id matches it, and the document type is null.
            var documentType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(d => d.Id == paymentDetails.FirstOrDefault()?.DocumentTypeId);
            return GetAccountsInPaymentDetails(selectedAccount, paymentTypes, documentType);
        }

        #endregion Helper Methods
    }
}
