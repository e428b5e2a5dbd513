/*
 * Saves a manual cash movement on a cashier, optionally paired with an origin or destination
 * cashier. The checks run in order: the account is present, the counterpart differs from it, both
 * are authorized, the balance is verified, and new movements get a session through the injected
 * initiator. Any failure returns before the database is touched. One transaction then saves the
 * principal ledger entry and the counterpart entry; on any exception it rolls back and rethrows.
 */
using System;
using System.Collections.Generic;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operator
{
    public class CashierManualMovementOperator : BusinessAccountFlowOperator<CashierManualMovementOperation>
    {
        private readonly DbUniversal _dbContext;
        private readonly ICashierSessionInitiator _sessionInitiator;
        private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider;
        
        public CashierManualMovementOperator(ICashierSessionInitiator sessionInitiator, DbUniversal dbContext = null)
        {
            _dbContext = dbContext ?? Db.CurrentDatabase;
            // The initiator is mandatory; null fails here at construction with ArgumentException
            // rather than at the first save.
            _sessionInitiator = sessionInitiator ?? throw new ArgumentException();
            _businessAccountLedgerProvider = new BusinessAccountLedgerProvider(_dbContext);
        }

        public override BusinessAccountFlowResponse SaveBusinessAccountFlowOperation(CashierManualMovementOperation operation)
        {
            BusinessAccountFlowResponse response = new BusinessAccountFlowResponse(true);

            if (operation.BusinessAccount == null)
            {
                response.AppendError(Language.Translate(46360));
                return response;
            }

            // With no counterpart the right side is null, so only a movement between an account
            // and itself is rejected.
            if (operation.BusinessAccount.Id == operation?.OriginOrDestinationCashier?.Id)
            {
                response.AppendError(Language.Translate(46760));
                return response;
            }

            // A failed authorization is returned as it is, so the caller gets the authorization
            // response object itself.
            BusinessAccountFlowResponse authResponse = AuthorizePrincipalAndTransferenceAccounts(operation.User, operation.BusinessAccount, operation.OriginOrDestinationCashier);

            if (!authResponse.Success)
            {
                return authResponse;
            }

            BusinessAccountFlowResponse accountBalanceResponse = VerifyAccountBalance(operation);

            if (!accountBalanceResponse.Success)
            {
                return accountBalanceResponse;
            }

            // The response is replaced by the session-initiation result, and the ledger results
            // below are set on it.
            response = InitiateCashierSession(operation);

            if (response != null && !response.Success)
            {
                return response;
            }

            try
            {
                _dbContext.StartTransaction();

                BusinessAccountLedgerBE principalOperationResult = BusinessAccountFlowMapping.ToBusinessAccountLedger(operation);
                // IsNew is passed through, so an edit updates the existing principal row instead
                // of inserting a new one.
                _businessAccountLedgerProvider.Save(principalOperationResult, operation.IsNew);
                response.PrincipalOperationResult = new List<BusinessAccountLedgerBE>(1) { principalOperationResult };

                response.TransferredOperationResult = SaveTransferenceCashierManualMovement(operation);

                _dbContext.CommitTransaction();

                return response;
            }
            catch (Exception)
            {
                _dbContext.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// For edits, the counterpart is the row linked to the operation's original transfer Id
        /// whose account is not the principal; it is updated in place, and null is returned if none
        /// is found. New movements without a counterpart return null; otherwise a new counterpart
        /// entry is inserted.
        /// </summary>
        private BusinessAccountLedgerBE SaveTransferenceCashierManualMovement(CashierManualMovementOperation operation)
        {
            if (!operation.IsNew)
            {
                BusinessAccountLedgerBE transferenceBusinessAccountLedger = _businessAccountLedgerProvider.GetLedgersByOriginalTransferId(operation.Id.Value)
                    .Find(b => b.BusinessAccountId != operation.BusinessAccount.Id);
                if (transferenceBusinessAccountLedger != null)
                {
                    transferenceBusinessAccountLedger.Amount = operation.Amount;
                    transferenceBusinessAccountLedger.Shift = operation.Shift;
                    transferenceBusinessAccountLedger.Terminal = operation.Terminal.Id;
                    transferenceBusinessAccountLedger.CreationUserId = operation.User.Id;
                    _businessAccountLedgerProvider.Save(transferenceBusinessAccountLedger, false);
                }
                return transferenceBusinessAccountLedger;
            }

            if (operation.OriginOrDestinationCashier == null)
            {
                return null;
            }

            BusinessAccountLedgerBE transferenceClosingDestinationResponse = BusinessAccountFlowMapping.GetNewManualTransferenceMovementAsBusinessAccountLedger(operation);
            _businessAccountLedgerProvider.Save(transferenceClosingDestinationResponse, true);

            return transferenceClosingDestinationResponse;
        }

        /// <summary>
        /// Merges the helper's result into a fresh response, so the caller always gets a
        /// BusinessAccountFlowResponse carrying the helper's outcome.
        /// </summary>
        private BusinessAccountFlowResponse VerifyAccountBalance(CashierManualMovementOperation operation)
        {
            BusinessAccountFlowHelper flowHelper = new BusinessAccountFlowHelper(_dbContext);
            BusinessAccountFlowResponse response = new BusinessAccountFlowResponse(true);

            var accountBalanceResponse = flowHelper.VerifyAccountBalance(operation);
            response.Merge(accountBalanceResponse);

            return response;
        }


        /// <summary>
        /// Only new movements ask the initiator for a session; edits return a successful response
        /// untouched.
        /// </summary>
        private BusinessAccountFlowResponse InitiateCashierSession(CashierManualMovementOperation operation)
        {
            BusinessAccountFlowResponse response = new BusinessAccountFlowResponse(true);

            if (!operation.IsNew)
            {
                return response;
            }

            var initiateSessionResponse = _sessionInitiator.InitiateCashierSession(operation.BusinessAccount);
            response.Merge(initiateSessionResponse);

            return response;
        }
    }
}
