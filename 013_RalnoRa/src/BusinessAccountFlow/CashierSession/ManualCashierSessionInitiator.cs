/*
 * Manual opening only checks and never creates a session. It returns success for null accounts,
 * for accounts that are not cashiers, and for cashiers that are already open. A closed cashier
 * gets a translated error naming the account, so the caller must have it opened by hand first.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.CashierSession {

    public class ManualCashierSessionInitiator : ICashierSessionInitiator {
        private readonly CashierAccountSessionProvider _cashierAccountSessionProvider;

        public ManualCashierSessionInitiator(DbUniversal dbContext) {
            _cashierAccountSessionProvider = new CashierAccountSessionProvider(dbContext ??  Db.CurrentDatabase);
        }

        public FunctionResponse InitiateCashierSession(BusinessAccount cashierAccount) {
            var response = new FunctionResponse(true);
            // The conditions short-circuit, so the open-session query runs only for a non-null
            // account of cashier type.
            if (cashierAccount == null || cashierAccount.Type != (int)BusinessAccountType.Cashier || _cashierAccountSessionProvider.IsOpenCashier(cashierAccount.Id)) {
                return response;
            }
            response.AppendError(Language.Translate(46356, cashierAccount.ToString()));
            return response;
        }
    }
}
