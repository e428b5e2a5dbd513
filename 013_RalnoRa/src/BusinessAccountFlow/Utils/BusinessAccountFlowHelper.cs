/*
 * Checks whether a cash movement would push a business account past its limits before it is
 * recorded. Both public overloads reduce their input to an account id, a movement type and an
 * amount. They then share one private check, which reads the account and its ledger balance
 * through providers built on the stored context. A response carrying errors means the movement
 * should not go ahead.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Utils
{
    public class BusinessAccountFlowHelper
    {
        private readonly DbUniversal _dbContext;

        public BusinessAccountFlowHelper(DbUniversal dbContext = null)
        {
            // A null argument falls back to the current database, read once at construction.
            _dbContext = dbContext ?? Db.CurrentDatabase;
        }

        public FunctionResponse VerifyAccountBalance(BusinessAccountLedgerBE movement)
        {
            return VerifyAccountBalance(movement.BusinessAccountId, movement.MovementType, movement.Amount);
        }


        public FunctionResponse VerifyAccountBalance(Operation.BusinessAccountFlowOperation operation)
        {
            return VerifyAccountBalance(operation.BusinessAccount.Id, GetMovementByOperation(operation), operation.Amount);
        }


        private FunctionResponse VerifyAccountBalance(int businessAccountId, CashierMovementType movementType, decimal newAmount)
        {
            FunctionResponse response = new FunctionResponse(true) { CanShowErrorMessage = true };
            BusinessAccountProvider businessAccountProvider = new BusinessAccountProvider(_dbContext);
            BusinessAccountLedgerProvider businessAccounLedgerProvider = new BusinessAccountLedgerProvider(_dbContext);

            BusinessAccount businessAccount = businessAccountProvider.Get(businessAccountId);

            // Missing accounts, and accounts with neither limit set, pass without reading the
            // ledger.
            if (businessAccount == null || (businessAccount.MaxBalance == decimal.Zero && businessAccount.WarningBalance == decimal.Zero))
                return response;

            decimal accountBalance = businessAccounLedgerProvider.GetTotalBalanceOfAccount(businessAccountId);

            // Only credit types add; debit and none both subtract, so a balance of 100 with a
            // debit of 30 gives 70.
            decimal postMovementBalance = movementType.GetCorrespondingBalanceType() == BalanceTypes.credit ? accountBalance + newAmount : accountBalance - newAmount;

            // The ceiling is checked first and blocks outright, and a non-positive MaxBalance
            // disables it. For example, a balance of 100 plus a credit of 50 against a MaxBalance
            // of 150 gives 150 >= 150, which fails without showing the warning prompt.
            if (businessAccount.MaxBalance > decimal.Zero && postMovementBalance >= businessAccount.MaxBalance)
            {
                response.AppendError(Language.Translate(34341));
                return response;
            }

            if (businessAccount.WarningBalance == decimal.Zero)
                return response;

            // Below the warning level the user gets a yes/no prompt; only an explicit No becomes
            // an error, and Yes lets the movement proceed.
            if (postMovementBalance < businessAccount.WarningBalance &&
                    MessageDispatcher.Show(Language.Translate(34337),
                                           Language.Translate(34336),
                                           MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
            {
                response.AppendError(Language.Translate(46505, businessAccount.ToString()));
                return response;
            }

            return response;
        }

        private CashierMovementType GetMovementByOperation(Operation.BusinessAccountFlowOperation operation)
        {
            // Only the manual operation carries its own type; unknown operation classes become
            // NotDefined.
            return operation switch
            {
                Operation.CashierManualMovementOperation operationManual => operationManual.MovementType,
                Operation.CashierOpeningOperation _                      => CashierMovementType.Opening,
                Operation.CashierSalesDocumentOperation _                => CashierMovementType.sales,
                Operation.CashierClosingOperation _                      => CashierMovementType.Closing,
                _                                                        => CashierMovementType.NotDefined
            };
        }
    }
}
