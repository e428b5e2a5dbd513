/*
 * Turns cashier flow operations into BusinessAccountLedgerBE rows, and turns openings into a
 * CashierAccountSession. Every ledger starts from the base mapping of the shared operation fields.
 * The opening, manual movement and closing mappers then set their balance type, movement type and
 * own fields on it. Transfers give two ledgers: the main one on BusinessAccount, and a mirror from
 * a GetNew method on the other cashier with the opposite balance. Both mirror-producing paths
 * carry the operation Id in OriginalTransferId.
 */
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operation {
    public static class BusinessAccountFlowMapping {
        /// <summary>
        /// This is the base mapping that every other mapper reuses. A null Id or BusinessAccount
        /// maps to 0, but User and Terminal must be non-null because they are dereferenced
        /// directly. CreatedBy is the user name hashed by Hash.GetHash with SHA1. CreationDate and
        /// the PaymentDate fallback both read OsDate, and OsDate caches its first value, so both
        /// get the same timestamp.
        /// </summary>
        public static BusinessAccountLedgerBE ToBusinessAccountLedger(this BusinessAccountFlowOperation operation) {
            // This is the fallback for PaymentTypeId, CurrencyId and CurrencyRate. With no
            // PaymentType all three get 1. With a payment type whose Currency() is null, only the
            // currency id and the rate get 1.
            int paymentTypeMoeda = 1;
            return new BusinessAccountLedgerBE {
                Id = operation.Id ?? 0,
                BusinessAccountId = operation.BusinessAccount?.Id ?? 0,
                Amount = operation.Amount,
                CreationDate = operation.OsDate,
                PaymentDate = operation.PaymentDate ?? operation.OsDate, //Quando nulll, a Data de Pagamento corresponde à Data de Criação.
                ApplicationSessionDate = operation.ApplicationSessionDate,
                IsReconciled = operation.IsReconciled,
                IsPending = operation.IsPending,
                CreationUserId = operation.User.Id,
                Terminal = operation.Terminal.Id,
                Shift = operation.Shift,
                Comments = operation.Comments,
                CreatedBy = RalnoRa.Utils.Hash.GetHash(operation.User.Name, RalnoRa.Utils.Hash.HashType.SHA1),
                PaymentTypeId = operation.PaymentType?.Id ?? paymentTypeMoeda,
                CurrencyId = operation.PaymentType?.Currency()?.Id ?? paymentTypeMoeda, //No caso das contas caixa, é a moeda do primeiro paymentType da session.
                CurrencyRate = operation.PaymentType?.Currency()?.EuroConvertionRate ?? paymentTypeMoeda
            };
        }

        /// <summary>
        /// BusinessAccount and User must be set. The user is marked session owner only when their
        /// Id equals the account's AccountOwner.
        /// </summary>
        public static CashierAccountSession ToCashierAccountSession(this CashierOpeningOperation operation) {
            return new CashierAccountSession {
                StartDate = operation.OsDate,
                SalesmanId = operation.User.Id,
                CashierAccountId = operation.BusinessAccount.Id,
                OpenSalesmanId = operation.User.Id,
                IsSessionOwner = operation.BusinessAccount.AccountOwner == operation.User.Id,
            };
        }

        public static BusinessAccountLedgerBE ToBusinessAccountLedger(this CashierOpeningOperation operation) {
            // The cast makes overload resolution pick the base mapper instead of calling this
            // method again. Amount is virtual, so the opening's fallback to WorkingCapital still
            // applies there.
            var ledger = ToBusinessAccountLedger((BusinessAccountFlowOperation)operation);
            ledger.BalanceType = BalanceTypes.credit;
            ledger.MovementType = CashierMovementType.Opening;

            if (operation.OriginCashier != null) {
                ledger.OriginalTransferId = operation.Id.Value;
            }

            return ledger;
        }

        public static BusinessAccountLedgerBE GetNewOriginOpeningAsBusinessAccountLedger(this CashierOpeningOperation operation) {
            // Mirror ledgers are built only for new operations, and callers get null otherwise.
            // OriginCashier and Id must be set.
            if (!operation.IsNew) {
                return null;
            }

            //adicionar ledger da abertura na conta caixa para fechar transação de transferência
            var originLedger = ToBusinessAccountLedger((BusinessAccountFlowOperation)operation);
            originLedger.Id = 0;
            originLedger.BusinessAccountId = operation.OriginCashier.Id;
            originLedger.BalanceType = BalanceTypes.debit;
            originLedger.MovementType = CashierMovementType.Opening;
            originLedger.Comments = $"{Language.Translate(42225)} - {operation.OriginCashier.Id}";
            originLedger.OriginalTransferId = operation.Id.Value;

            return originLedger;
        }

        public static BusinessAccountLedgerBE ToBusinessAccountLedger(this CashierManualMovementOperation operation) {
            var ledger = operation.GetManualMovementAsCommonBusinessAccountLedger();
            ledger.BalanceType = operation.MovementType.GetCorrespondingBalanceType();

            if (operation.OriginOrDestinationCashier != null) {
                ledger.OriginalTransferId = operation.Id.Value;
            }

            return ledger;
        }

        public static BusinessAccountLedgerBE GetNewManualTransferenceMovementAsBusinessAccountLedger(this CashierManualMovementOperation operation) {
            if (!operation.IsNew) {
                return null;
            }

            var originalHeading = operation.GetManualMovementAsCommonBusinessAccountLedger();

            // The constructor accepts only these three movement types, so one of the first three
            // arms always matches.
            int langId = operation.MovementType switch {
                CashierMovementType.Inlet => 46635,
                CashierMovementType.Outlet => 46636,
                CashierMovementType.Depletion => 46634,
                _ => 0
            };

            originalHeading.Id = 0;
            // The mirror is booked on the other cashier with the inverse balance type, and its
            // comment names the main account's Id.
            originalHeading.BusinessAccountId = operation.OriginOrDestinationCashier.Id;
            originalHeading.BalanceType = operation.MovementType.GetCorrespondingBalanceType().GetInverse();
            originalHeading.Comments = $"{Language.Translate(langId)} - {operation.BusinessAccount.Id}";
            originalHeading.OriginalTransferId = operation.Id.Value;

            return originalHeading;
        }

        public static BusinessAccountLedgerBE ToBusinessAccountLedger(this CashierClosingOperation operation) {
            var ledger = operation.GetClosingAsCommonBusinessAccountLedger();
            // The main closing ledger clears the payment type. The destination mirror below keeps
            // the one set by the base mapping.
            ledger.PaymentTypeId = 0;
            ledger.Comments = $"{Language.Translate(42227)} - {operation.BusinessAccount}";
            return ledger;
        }

        public static BusinessAccountLedgerBE GetNewDestinationClosingAsBusinessAccountLedger(this CashierClosingOperation operation) {
            // Unlike the other GetNew methods, there is no IsNew check, so a ledger is built on
            // every call. DestinationCashier must be non-null.
            var clsingLedger = operation.GetClosingAsCommonBusinessAccountLedger();
            clsingLedger.Id = 0;
            clsingLedger.BusinessAccountId = operation.DestinationCashier.Id;
            clsingLedger.BalanceType = operation.BalanceType.GetInverse();
            clsingLedger.Comments = $"{Language.Translate(42228)} - {operation.BusinessAccount.Id}";
            return clsingLedger;
        }

        static BusinessAccountLedgerBE GetManualMovementAsCommonBusinessAccountLedger(this CashierManualMovementOperation operation) {
            var ledger = ToBusinessAccountLedger((BusinessAccountFlowOperation)operation);
            ledger.MovementType = operation.MovementType;
            ledger.AccountHeadingId = operation?.AccountHeading?.Id ?? 0;
            ledger.AccountCategoryId = operation?.AccountCategory?.Id ?? 0;
            ledger.DocReferences = Language.Translate(34334);
            ledger.IsManual = true;

            return ledger;
        }

        static BusinessAccountLedgerBE GetClosingAsCommonBusinessAccountLedger(this CashierClosingOperation operation) {
            // The base mapper reads the base Amount, not the closing's decimal? Amount, so Amount
            // is overwritten here with the absolute session balance. A balance of -50 gives Amount
            // 50 with BalanceType credit, and 30 gives 30 with debit. A null balance makes .Value
            // throw. The currency comes from the closing operation, not from the payment type.
            var ledger = ToBusinessAccountLedger((BusinessAccountFlowOperation)operation);
            ledger.BalanceType = operation.BalanceType;
            ledger.MovementType = CashierMovementType.Closing;
            ledger.CurrencyId = operation.Currency.Id;
            ledger.CurrencyRate = operation.Currency.EuroConvertionRate;
            ledger.Amount = operation.Amount.Value;
            ledger.OriginalTransferId = operation.Id.Value;
            return ledger;
        }
    }
}
