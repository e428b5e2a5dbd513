/*
 * Saves the opening of a cashier, optionally funded from an origin cashier. First it checks that
 * the account is present, that the origin differs from it, and that the user is authorized for
 * both. One transaction then creates the session if needed, saves the principal ledger entry, and
 * inserts or updates the origin cashier's entry. Any exception rolls the transaction back and
 * rethrows.
 */
using System;
using System.Collections.Generic;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operator
{
    public class CashierOpeningOperator : BusinessAccountFlowOperator<CashierOpeningOperation>
    {
        private readonly DbUniversal _dbContext;
        private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider;
        private readonly CashierAccountSessionProvider _cashierAccountSessionProvider;

        public CashierOpeningOperator(DbUniversal dbContext = null)
        {
            _dbContext = dbContext ?? Db.CurrentDatabase;
            _businessAccountLedgerProvider = new BusinessAccountLedgerProvider(_dbContext);
            _cashierAccountSessionProvider = new CashierAccountSessionProvider(_dbContext);
        }

        public override BusinessAccountFlowResponse SaveBusinessAccountFlowOperation(CashierOpeningOperation operation)
        {
            BusinessAccountFlowResponse response = new BusinessAccountFlowResponse(true);

            if (operation.BusinessAccount == null)
            {
                response.AppendError(Language.Translate(46360));
                return response;
            }

            // With no origin cashier the left side is null, so only an opening funded from the
            // account itself is rejected.
            if (operation?.OriginCashier?.Id == operation.BusinessAccount.Id)
            {
                response.AppendError(Language.Translate(46760));
                return response;
            }

            // The response is replaced by the authorization result, and the ledger results below
            // are set on it.
            response = AuthorizeDestinationAndOriginOpeningCashiers(operation);

            if (response != null && !response.Success)
            {
                return response;
            }

            try
            {
                _dbContext.StartTransaction();

                // The session is written inside the same transaction as the ledger entries, so a
                // failing ledger save also rolls back the new session.
                CreateSessionIfNotExists(operation);

                BusinessAccountLedgerBE principalOperationResult = BusinessAccountFlowMapping.ToBusinessAccountLedger(operation);
                // IsNew is passed through, so an edit updates the existing principal row.
                _businessAccountLedgerProvider.Save(principalOperationResult, operation.IsNew);
                response.PrincipalOperationResult = new List<BusinessAccountLedgerBE>(1) { principalOperationResult };

                response.TransferredOperationResult = SaveOriginOpening(operation);

                _dbContext.CommitTransaction();

                return response;
            }
            catch (Exception)
            {
                _dbContext.RollbackTransaction();
                throw;
            }
        }

        private BusinessAccountFlowResponse AuthorizeDestinationAndOriginOpeningCashiers(CashierOpeningOperation openingOperation)
        {
            return AuthorizePrincipalAndTransferenceAccounts(openingOperation.User, openingOperation.BusinessAccount, openingOperation.OriginCashier);
        }


        private BusinessAccountLedgerBE SaveOriginOpening(CashierOpeningOperation operation)
        {
            // An edit looks up the origin movement by the principal account's Id rather than by
            // the operation Id, updates it in place, and returns null when none is found.
            if (!operation.IsNew && operation.Id.HasValue) // Edit
            {
                BusinessAccountLedgerBE originBusinessAccountLedger = _businessAccountLedgerProvider.GetOriginCashierMovement(operation.BusinessAccount.Id);
                if (originBusinessAccountLedger != null)
                {
                    originBusinessAccountLedger.Amount = operation.Amount;
                    originBusinessAccountLedger.Shift = operation.Shift;
                    originBusinessAccountLedger.Terminal = operation.Terminal.Id;
                    originBusinessAccountLedger.CreationUserId = operation.User.Id;
                    _businessAccountLedgerProvider.Save(originBusinessAccountLedger, false);
                }

                return originBusinessAccountLedger;
            }

            // A new opening without an origin cashier has no counterpart entry to save.
            if (operation.OriginCashier == null)
            {
                return null;
            }

            BusinessAccountLedgerBE originOpeningVMResponse = BusinessAccountFlowMapping.GetNewOriginOpeningAsBusinessAccountLedger(operation);
            _businessAccountLedgerProvider.Save(originOpeningVMResponse, true);
            
            return originOpeningVMResponse;
        }

        /// <summary>
        /// New openings always insert a session. An edit inserts one only when the cashier is not
        /// currently open. Example: IsNew false with an open cashier returns at once; IsNew false
        /// with a closed cashier saves a new session.
        /// </summary>
        private void CreateSessionIfNotExists(CashierOpeningOperation operation)
        {
            if (!operation.IsNew && _cashierAccountSessionProvider.IsOpenCashier(operation.BusinessAccount.Id))
            {
                return;
            }

            _cashierAccountSessionProvider.Save(BusinessAccountFlowMapping.ToCashierAccountSession(operation), true);
        }
    }
}
