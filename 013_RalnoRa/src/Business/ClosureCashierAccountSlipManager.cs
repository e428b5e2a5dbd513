// Data Access and provides
using RalnoRa.Data;
using RalnoRa.Entities;
// Utils
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// Builds the closing slip for a cashier session and keeps it for the caller: call
    /// CloseCashierAccount first, then read CashierAccountSlip.
    /// </summary>
    public class ClosureCashierAccountSlipManager
    {
        /// <summary>
        /// Set only when a build succeeds; a failed call leaves the slip from the previous
        /// successful call in place, or null if there was none.
        /// </summary>
        private CashierAccountSlip _cashierAccountSlip;

        public CashierAccountSlip CashierAccountSlip
        {
            get { return _cashierAccountSlip; }
        }

        public ClosureCashierAccountSlipManager()
        {
        }

        // Faz o fecho de uma sessao de caixa
        public bool CloseCashierAccount(int cashierAccountSessionId)
        {
            // The result is true only when the session, its account and the ledger details were
            // all found.
            bool result = BuildCashierAccountSlip(cashierAccountSessionId);

            return result;
        }

        private bool BuildCashierAccountSlip(int cashierAccountSessionId)
        {
            CashierAccountSlip cashierAccountSlip = new CashierAccountSlip();
            
            // Only negative ids are rejected here; zero goes on to the provider lookup, and a
            // session that is not found also gives false.
            if (cashierAccountSessionId < 0)
                return false;
            
            CashierAccountSessionProvider provider = new CashierAccountSessionProvider();
            CashierAccountSession cashierAccountSession = provider.Get(cashierAccountSessionId);
            
            if (cashierAccountSession == null)
                return false;

            // The account is looked up by the session's CashierAccountId, and its Name becomes the
            // cashier description on the slip.
            BusinessAccountProvider accountProvider = new BusinessAccountProvider();
            BusinessAccount account = accountProvider.Get(cashierAccountSession.CashierAccountId);
            
            if (account == null)
                return false;
            
            cashierAccountSlip.Title = Language.Translate(20052); 
            cashierAccountSlip.CashierDescription = account.Name;
            cashierAccountSlip.Balance = cashierAccountSession.Balance;
            // The currency comes from the global current currency, not from the session.
            cashierAccountSlip.Currency = GlobalVars.GlobalActualCurrency;
            cashierAccountSlip.StartDate = cashierAccountSession.StartDate;
            cashierAccountSlip.EndDate = cashierAccountSession.EndDate;
            // Details and resume are both read by session id, each through its own provider
            // instance.
            cashierAccountSlip.CashierAccountDetails = new BusinessAccountLedgerProvider().GetAllBusinessAccountLedgerForCashierAccount(cashierAccountSessionId);
            cashierAccountSlip.CashierAccountResume = new BusinessAccountLedgerProvider().GetAllBusinessAccountLedgerForCashierAccountResume(cashierAccountSessionId);

            // Only the details list is checked; a null resume does not make the build fail.
            if (cashierAccountSlip.CashierAccountDetails == null)
                return false;

            _cashierAccountSlip = cashierAccountSlip;

            return true;
        }
    }
}
