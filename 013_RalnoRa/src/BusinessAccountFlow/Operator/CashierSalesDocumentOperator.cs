/*
 * Saves a sales document's payments as business account ledger rows. The accounts touched by the
 * payments are collected, validated and authorized and initiated through the helper, all before
 * any write. A default account heading is then filled in. Inside one transaction, the document's
 * old ledgers are deleted when updating and one ledger is saved per remaining detail, with a
 * commit only if every save succeeds. Cash lines are merged and checking-account lines dropped
 * from operation.SaleDetails before mapping, so the caller's list is changed.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operator {
    public class CashierSalesDocumentOperator : BusinessAccountFlowOperator<CashierSalesDocumentOperation> {
        private readonly DbUniversal _dbContext;
        private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider;
        private readonly CashierSalesDocumentHelper _cashierSaleHelper;

        /// <summary>
        /// With no context given, Db.CurrentDatabase is used, and the provider and helper receive
        /// the same instance.
        /// </summary>
        public CashierSalesDocumentOperator(DbUniversal dbContext = null) {
            _dbContext = dbContext ?? Db.CurrentDatabase;
            _businessAccountLedgerProvider = new BusinessAccountLedgerProvider(_dbContext);
            _cashierSaleHelper = new CashierSalesDocumentHelper(_dbContext) { BusinessAccountPasswordRequester = BusinessAccountPasswordRequester };
        }

        /// <summary>
        /// Does the same setup, plus an opening requester handed to the helper.
        /// </summary>
        public CashierSalesDocumentOperator(BusinessAccountFlow.CashierSession.ICashierOpeningRequester cashierOpeningRequester, DbUniversal dbContext = null) : this(dbContext) {
            _cashierSaleHelper.CashierOpeningRequester = cashierOpeningRequester;
        }
        public override BusinessAccountFlowResponse SaveBusinessAccountFlowOperation(CashierSalesDocumentOperation operation) {
            // Accounts are read from SaleDetails before the cash merge and the checking-account
            // removal, so they include lines that are later dropped.
            HashSet<BusinessAccount> accountsInSale = GetAccountsOnSale(operation);
            var responseValidateOnSale = ValidateAccountsInSaleOperation(accountsInSale);

            if (!responseValidateOnSale.Success) {
                return responseValidateOnSale;
            }

            BusinessAccountFlowResponse response = AuthorizeAndInitiateCashiersOnSale(accountsInSale, operation.User);

            if (!response.Success) {
                return response;
            }

            SetSaleDefaulAccountHeadingIfNeeded(operation);

            try {
                _dbContext.StartTransaction();

                // Deletion runs after StartTransaction on the same context and before the new
                // ledgers are written.
                DeleteOldSaleWhenUpdating(operation);

                response = SaveSalesDocumentOperation(operation);
                if (!response.Success) {
                    _dbContext.RollbackTransaction();
                    return response;
                }

                _dbContext.CommitTransaction();


                return response;
            } catch {
                // Any exception rolls back before being rethrown unchanged.
                _dbContext.RollbackTransaction();
                throw;
            }
        }

        private BusinessAccountFlowResponse AuthorizeAndInitiateCashiersOnSale(HashSet<BusinessAccount> cashiersOnSale, UserBE user) {
            BusinessAccountFlowResponse response = new BusinessAccountFlowResponse(true);

            response.Merge(
                _cashierSaleHelper.AuthorizeAndInitiateCashiers(cashiersOnSale, user)
                );

            return response;
        }

        private BusinessAccountFlowResponse SaveSalesDocumentOperation(CashierSalesDocumentOperation operation) {
            BusinessAccountFlowResponse response = new BusinessAccountFlowResponse(true);

            // Both steps change SaleDetails and must run before mapping, which builds the ledgers
            // from the list as they leave it.
            JoinCashPaymentsInSaleOperation(operation);
            RemoveCheckinAccountDetailsIfExists(operation);
            var ledgers = operation.ToBusinessAccountLedgers(_dbContext);

            foreach (var ledger in ledgers) {
                // The first failed save stops the loop and returns an error, and the caller then
                // rolls back.
                if (!_businessAccountLedgerProvider.Save(ledger, true))
                {
                    response.AppendError(Language.Translate(20350));
                    return response;
                }
            }
            response.PrincipalOperationResult = ledgers;
            return response;
        }

        private HashSet<BusinessAccount> GetAccountsOnSale(CashierSalesDocumentOperation operation) {
            return _cashierSaleHelper.GetAccountsInPaymentDetails(operation.BusinessAccount, operation.SaleDetails.Select(p => p.Payment).ToList(), operation.DocumentType);
        }
        
        private void DeleteOldSaleWhenUpdating(CashierSalesDocumentOperation operation) {
            if (!operation.IsNew) {
                _businessAccountLedgerProvider.DeleteByDocumentGuid(operation.DocumentGuid);
            }
        }

        private void SetSaleDefaulAccountHeadingIfNeeded(CashierSalesDocumentOperation operation) {
            if (operation.AccountHeading != null) {
                return;
            }

            // This is reached only when no heading was given, so DocumentType must then be
            // non-null.
            operation.AccountHeading = operation.DocumentType.GetDefaultAccountHeading(_dbContext);
        }

        private void JoinCashPaymentsInSaleOperation(CashierSalesDocumentOperation saleOperation) {
            // Cash lines are those with payment mechanism "NU" and movement type sales. Three such
            // lines of 10, 15 and 5 beside a card line of 20 leave the card line plus one cash
            // line of 30, which is the first cash line moved to the end.
            bool IsCashPayment(CashierSaleDetail saleDetail) { //cash and "cashier movement type == sales" ensures that change now is not being joined
                return saleDetail.Payment.PaymentMechanism == "NU" && saleDetail.MovementType == CashierMovementType.sales;
            }

            var cashSaleDetails = saleOperation.SaleDetails.Where(IsCashPayment).ToList();

            if (cashSaleDetails == null || cashSaleDetails.Count == 0) {
                return;
            }

            var firstCashDetail = cashSaleDetails.First();
            firstCashDetail.Amount = cashSaleDetails.Sum(s => s.Amount);

            saleOperation.SaleDetails.RemoveAll(IsCashPayment);
            saleOperation.SaleDetails.Add(firstCashDetail);

        }

        private void RemoveCheckinAccountDetailsIfExists(CashierSalesDocumentOperation saleOperation) {
            bool SendToCheckinAccount(CashierSaleDetail saleDetail) {
                return saleDetail.Payment.SendToCheckingAccount; 
            }

            // Lines whose payment type has SendToCheckingAccount set are removed, so no ledger is
            // saved for them.
            if (!saleOperation.SaleDetails.Any(SendToCheckinAccount)) {
                return;
            }

            saleOperation.SaleDetails.RemoveAll(SendToCheckinAccount);
        }
        
        private BusinessAccountFlowResponse ValidateAccountsInSaleOperation(HashSet<BusinessAccount> cashiersOnSale) {
            BusinessAccountFlowResponse response = new BusinessAccountFlowResponse(true);

            // Null entries are skipped. When SolroMex.IsGC is true, no error is added. Otherwise
            // at least one account of Type 1 is required.
            var usesCheckerMatePaymentType = cashiersOnSale.Any(x => x != null && x.Type == 1);
            if (!SolroMex.IsGC && !usesCheckerMatePaymentType) {
                response.AppendError(Language.Translate(46354));
            }

            return response;
        }
    }
}
