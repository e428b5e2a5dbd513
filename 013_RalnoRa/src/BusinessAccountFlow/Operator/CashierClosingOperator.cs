/*
 * Validates and saves the closing of a cashier session, either as a new closing or as an edit of
 * an existing one. The checks run before any write: the account must be present, the destination
 * must not be the same account, new closings need an open session, then authorization and
 * blind-closing validation. After a missing balance is filled in, one transaction writes the
 * declarations, with correction records for edits. For new closings, the same transaction also
 * writes the principal ledger entry, the optional destination-cashier entry and the closed
 * session. Edits only read back the existing closing movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.BusinessAccountFlow.BlindClosing;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operator
{
    public class CashierClosingOperator : BusinessAccountFlowOperator<CashierClosingOperation>
    {
        private readonly DbUniversal _dbContext;
        private readonly CashierAccountSessionProvider _cashierAccountSessionProvider;
        private readonly CashierAccountSessionDeclarationProvider _cashierAccountSessionDeclarationProvider;
        private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider;
        private readonly BlindCashierClosingValidator _blindCashierClosureValidator;

        public CashierClosingOperator(DbUniversal dbContext = null)
        {
            _dbContext = dbContext ?? Db.CurrentDatabase;
            _cashierAccountSessionProvider = new CashierAccountSessionProvider(_dbContext);
            _cashierAccountSessionDeclarationProvider = new CashierAccountSessionDeclarationProvider(_dbContext);
            _businessAccountLedgerProvider = new BusinessAccountLedgerProvider(_dbContext);
            _blindCashierClosureValidator = new BlindCashierClosingValidator(_dbContext);
        }

        public override BusinessAccountFlowResponse SaveBusinessAccountFlowOperation(CashierClosingOperation operation)
        {
            CashierClosingOperationResponse response = new CashierClosingOperationResponse(true)
            {
                CanShowErrorMessage = true
            };

            if (operation.BusinessAccount == null)
            {
                response.AppendError(Language.Translate(46360));
                return response;
            }

            // With no destination cashier the right side is null, so this only stops a closing
            // whose destination is the closing account itself.
            if (operation.BusinessAccount.Id == operation?.DestinationCashier?.Id)
            {
                response.AppendError(Language.Translate(46760));
                return response;
            }

            // Only new closings need the cashier to be open; edits of an existing closing skip
            // this check.
            if (operation.IsNew && !_cashierAccountSessionProvider.IsOpenCashier(operation.BusinessAccount.Id))
            {
                response.AppendError(Language.Translate(46372));
                return response;
            }

            FunctionResponse authResponse = AuthorizePrincipalAndDestinationCashiers(operation);
            response.Merge(authResponse);

            // Merge carries the authorization outcome into the closing response, and a failure
            // stops before the balance is computed or anything is written.
            if (response != null && !response.Success)
            {
                return response;
            }

            // The balance is filled in before validation, so the validator receives the operation
            // with Amount set.
            CalculateSessionBalanceIfWasNotSet(operation);
            // The validator's response replaces the one built so far, and the ledger results below
            // are set on this new object.
            response = _blindCashierClosureValidator.ValidateCashierClosingRequest(operation);

            if (response != null && !response.Success)
            {
                return response;
            }

            try
            {
                // The ledger, session and declaration providers all share _dbContext, so their
                // writes join this one transaction.
                _dbContext.StartTransaction();

                SaveCashierSessionDeclarationValues(operation);

                if (operation.IsNew)
                {
                    // Only reached for new closings, so the principal ledger entry is always
                    // inserted here.
                    BusinessAccountLedgerBE principalOperationResult = BusinessAccountFlowMapping.ToBusinessAccountLedger(operation);
                    _businessAccountLedgerProvider.Save(principalOperationResult, operation.IsNew);
                    response.PrincipalOperationResult = new List<BusinessAccountLedgerBE>(1) { principalOperationResult };

                    response.TransferredOperationResult = SaveDestinationClosingCashier(operation);

                    // The session already exists, so it is saved with false, the same flag used
                    // elsewhere here for updating existing rows, and it is recorded as closed
                    // after the ledger entries.
                    _cashierAccountSessionProvider.Save(operation.GetClosedCashierAccountSession(), false);
                }
                else
                {
                    // Edits leave the ledger alone; the response reports the existing closing
                    // movement of the current session.
                    response.PrincipalOperationResult = new List<BusinessAccountLedgerBE>(1) { _businessAccountLedgerProvider.GetCloseCashierMovement(operation.CurrentSession) };
                }

                _dbContext.CommitTransaction();

                return response;
            }
            catch (Exception)
            {
                // Undoes the writes made through _dbContext, then rethrows so callers still see
                // the original exception.
                _dbContext.RollbackTransaction();
                throw;
            }
        }

        private FunctionResponse AuthorizePrincipalAndDestinationCashiers(CashierClosingOperation operation)
        {
            return AuthorizePrincipalAndTransferenceAccounts(operation.User, operation.BusinessAccount, operation.DestinationCashier);
        }

        /// <summary>
        /// Joins card, other and currency declarations, in that order, into one list and inserts
        /// each one. For an edit, it first records corrections against the stored values and clears
        /// the session's stored declarations, so the full new set replaces them.
        /// </summary>
        private void SaveCashierSessionDeclarationValues(CashierClosingOperation operation)
        {
            CashierSessionClosingDeclaration sessionClosingDeclaration = operation.SessionClosingDeclaration;

            List<CashierAccountSessionDeclaration> cardDeclarations = sessionClosingDeclaration.CardDeclarations;
            List<CashierAccountSessionDeclaration> othersDeclarations = sessionClosingDeclaration.OthersDeclarations;
            List<CashierAccountSessionDeclaration> currencyDeclarations = sessionClosingDeclaration.CurrencyDeclarations;


            var declarations = new List<CashierAccountSessionDeclaration>(
                cardDeclarations.Count + othersDeclarations.Count + currencyDeclarations.Count);
            declarations.AddRange(cardDeclarations);
            declarations.AddRange(othersDeclarations);
            declarations.AddRange(currencyDeclarations);

            if (!operation.IsNew)
            {
                // Corrections are built before the reset because they compare against the stored
                // declarations that the reset removes.
                CreateCorrectionsDeclarations(operation, declarations);
                // The session guid is read from the first declaration, so an edit needs at least
                // one declaration.
                _cashierAccountSessionDeclarationProvider.ResetCashierAccountSessionDeclarations(declarations[0].CashierAccountSessionGuid);
            }

            foreach (CashierAccountSessionDeclaration declaration in declarations)
            {
                _cashierAccountSessionDeclarationProvider.Insert(declaration);
            }
        }

        /// <summary>
        /// Matches each new declaration to a stored one by payment group, currency and payment
        /// type. Unchanged amounts give no correction. Changed or new entries record the stored
        /// amount (0 if none) and the new amount. Stored entries left unmatched are recorded as
        /// corrected to 0. Example: stored card 100 and cash 50, new card 120 only; this gives
        /// corrections card 100→120 and cash 50→0.
        /// </summary>
        private void CreateCorrectionsDeclarations(CashierClosingOperation operation, List<CashierAccountSessionDeclaration> newDeclarations)
        {
            List<CashierAccountSessionDeclaration> existingDeclarations = _cashierAccountSessionDeclarationProvider.GetAllBySessionGuid(operation.CurrentSession.Guid);

            foreach (CashierAccountSessionDeclaration declarationValue in newDeclarations)
            {
                CashierAccountSessionDeclaration declarationObj = existingDeclarations.Find(x =>
                    x.PaymentGroupId == declarationValue.PaymentGroupId && x.CurrencyId == declarationValue.CurrencyId && x.PaymentTypeId == declarationValue.PaymentTypeId);

                if (declarationObj != null && declarationObj.Amount == declarationValue.Amount)
                {
                    // Correction without changes. This should not happend but just in case remove the object from the list.
                    existingDeclarations.Remove(declarationObj);
                    continue;
                }
                CashierDeclarationsCorrection correction = CreateObject(operation, declarationValue);
                // A declaration with no stored match counts as corrected from 0.
                correction.OriginalAmount = (declarationObj != null) ? declarationObj.Amount : 0;
                correction.CorrectedAmount = declarationValue.Amount;
                new Data.Providers.CashierDeclarationsCorrectionProvider().Insert(correction);

                if (declarationObj != null)
                {
                    // Remove the found object from the list
                    existingDeclarations.Remove(declarationObj);
                }
            }

            // Create a correction with amount 0 for declarations that are not in the new list
            if (existingDeclarations != null && existingDeclarations.Count() > 0)
            {
                foreach (CashierAccountSessionDeclaration existingDeclaration in existingDeclarations)
                {
                    CashierDeclarationsCorrection correction = CreateObject(operation, existingDeclaration);
                    correction.OriginalAmount = existingDeclaration.Amount;
                    correction.CorrectedAmount = 0;
                    new Data.Providers.CashierDeclarationsCorrectionProvider().Insert(correction);
                }
            }
        }

        /// <summary>
        /// Builds the common part of a correction from the current session, the account, the user,
        /// the current time and the operation's reason; callers fill in both amounts.
        /// </summary>
        private CashierDeclarationsCorrection CreateObject(CashierClosingOperation operation, CashierAccountSessionDeclaration declaration)
        {
            return new CashierDeclarationsCorrection()
            {
                CashierAccountSessionGuid = operation.CurrentSession.Guid,
                BusinessAccountId = operation.BusinessAccount.Id,
                CorrectedUserId = operation.User.Id,
                CorrectedDate = DateTime.Now,
                PaymentGroupId = declaration.PaymentGroupId,
                PaymentTypeId = declaration.PaymentTypeId,
                CurrencyId = declaration.CurrencyId,
                CorrectionReason = operation.CorrectionReason
            };
        }

        /// <summary>
        /// For edits, finds the ledger row linked to the operation's original transfer whose
        /// account is not the principal, then updates its amount, shift, terminal and user in
        /// place; returns null if no such row exists. For new closings, inserts an entry for the
        /// destination cashier, or returns null when there is none.
        /// </summary>
        private BusinessAccountLedgerBE SaveDestinationClosingCashier(CashierClosingOperation operation)
        {
            if (!operation.IsNew)
            {
                BusinessAccountLedgerBE transferenceBusinessAccountLedger = _businessAccountLedgerProvider.GetLedgersByOriginalTransferId(operation.Id.Value)
                    .Find(b => b.BusinessAccountId != operation.BusinessAccount.Id);
                if(transferenceBusinessAccountLedger != null)
                {
                    // Amount is set by this point, either by the caller or by
                    // CalculateSessionBalanceIfWasNotSet.
                    transferenceBusinessAccountLedger.Amount = operation.Amount.Value;
                    transferenceBusinessAccountLedger.Shift = operation.Shift;
                    transferenceBusinessAccountLedger.Terminal = operation.Terminal.Id;
                    transferenceBusinessAccountLedger.CreationUserId = operation.User.Id;
                    _businessAccountLedgerProvider.Save(transferenceBusinessAccountLedger, false);
                }
                return transferenceBusinessAccountLedger;
            }
            
            if (operation.DestinationCashier == null)
            {
                return null;
            }

            BusinessAccountLedgerBE transferenceClosingDestinationResponse = BusinessAccountFlowMapping.GetNewDestinationClosingAsBusinessAccountLedger(operation);
            _businessAccountLedgerProvider.Save(transferenceClosingDestinationResponse, true);

            return transferenceClosingDestinationResponse;
        }

        /// <summary>
        /// Leaves a caller-supplied amount untouched. Otherwise it asks the session provider for
        /// the balance from the session start date to the operation's OsDate for this account,
        /// passing the terminal's HideCashierOpeningValue setting.
        /// </summary>
        private void CalculateSessionBalanceIfWasNotSet(CashierClosingOperation operation)
        {
            if (operation.Amount.HasValue)
            {
                return;
            }

            //Set the balance
            operation.Amount = _cashierAccountSessionProvider.GetCashierSessionBalance(operation.CurrentSession.StartDate, operation.OsDate, operation.BusinessAccount.Id, operation.Terminal.TerminalMisc.HideCashierOpeningValue);
        }
    }
}
