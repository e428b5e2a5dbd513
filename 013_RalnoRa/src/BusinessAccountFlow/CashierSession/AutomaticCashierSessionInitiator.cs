/*
 * Opens a cashier session automatically when the account has none. If a session is already open,
 * the method returns success and writes nothing. Otherwise it saves a new session record and then
 * a ledger entry that credits the account's working capital as the opening movement. Both records
 * use the OS time and the user captured once when the object is built, so the session start and
 * the float's creation and payment dates agree. All database access goes through providers built
 * on the given context, or on the current database when none is passed.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Linq;

namespace RalnoRa.BusinessAccountFlow.CashierSession {

    public class AutomaticCashierSessionInitiator : ICashierSessionInitiator {
        private readonly CashierAccountSessionProvider _cashierAccountSessionProvider;
        private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider;
        private readonly XConfigMemoryHelper _xConfigMemoryHelper;

        /// <summary>
        /// Captured at construction, not per call, so an instance kept and reused later stamps the
        /// older time on both the session and the ledger.
        /// </summary>
        private readonly DateTime _currentOsDate = DateTime.Now;
        private readonly UserBE _currentUser = SystemSettings.CurrentUser;

        public AutomaticCashierSessionInitiator(DbUniversal dbContext = null) {
            var dbContextInUse = dbContext ?? Db.CurrentDatabase;
            _cashierAccountSessionProvider = new CashierAccountSessionProvider(dbContextInUse);
            _businessAccountLedgerProvider = new BusinessAccountLedgerProvider(dbContextInUse);
            _xConfigMemoryHelper = new XConfigMemoryHelper(dbContextInUse);
        }

        /// <summary>
        /// The open-session check comes first, so calling this again for an already open cashier
        /// never writes a second opening float.
        /// </summary>
        public FunctionResponse InitiateCashierSession(BusinessAccount cashierAccount) {
            var response = new FunctionResponse(true);
            if (_cashierAccountSessionProvider.IsOpenCashier(cashierAccount.Id)) {
                return response;
            }

            // A failed session save is reported and stops before the float is recorded; a failed
            // ledger save is also reported. The session can therefore exist without its float entry.
            if (!_cashierAccountSessionProvider.Save(CreateCashierAccountSession(cashierAccount), true)) {
                response.AppendError(Language.Translate(46355, cashierAccount.ToString()));
                return response;
            }
            if (!_businessAccountLedgerProvider.Save(CreateAutomaticOpeningLedger(cashierAccount), true)) {
                response.AppendError(Language.Translate(46355, cashierAccount.ToString()));
            }
            return response;
        }

        private CashierAccountSession CreateCashierAccountSession(BusinessAccount cashierAccount) {
            // Both the opener and the salesman are the current user, and IsSessionOwner is true
            // only when that user's Id equals the account's AccountOwner.
            return new CashierAccountSession { StartDate = _currentOsDate, SalesmanId = _currentUser.Id, CashierAccountId = cashierAccount.Id, OpenSalesmanId = _currentUser.Id, IsSessionOwner = (cashierAccount.AccountOwner == _currentUser.Id) };
        }

        private BusinessAccountLedgerBE CreateAutomaticOpeningLedger(BusinessAccount cashierAccount) {
            // The configuration row for this terminal's ConfigID supplies the session date and
            // shift stamped on the opening entry.
            XConfigBE config = _xConfigMemoryHelper.Get(IniFile.ConfigID);
            PaymentTypeBE paymentType = GetPaymentType();
            DocumentCurrencyBE currency = paymentType.Currency();
            BusinessAccountLedgerBE ledger = new BusinessAccountLedgerBE {
                ApplicationSessionDate = SolroMex.IsGC ? default(DateTime) : config.SessionDate,
                Shift = config.Shift,
                Terminal = IniFile.Terminal,
                CreationDate = _currentOsDate,
                PaymentDate = _currentOsDate,
                CreationUserId = _currentUser.Id,
                BusinessAccountId = cashierAccount.Id,
                Amount = cashierAccount.WorkingCapital,
                PaymentTypeId = paymentType.Id,
                CurrencyId = currency.Id,
                CurrencyRate = currency.EuroConvertionRate,
                BalanceType = BalanceTypes.credit,
                MovementType = CashierMovementType.Opening,
                Comments = $"{Language.Translate(42224)} - {cashierAccount.Id}",
                CreatedBy = Hash.GetHash(_currentUser.Name, Hash.HashType.SHA1)
            };
            return ledger;
        }

        private PaymentTypeBE GetPaymentType() {
            // Picks the first payment type whose mechanism is "NU" and whose currency matches the
            // current global currency, and that type's currency supplies the entry's rate.
            return GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU") && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id);
        }
    }
}
