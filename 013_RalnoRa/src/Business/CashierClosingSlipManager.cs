/*
 * Builds a closing slip for one cashier account session. CloseCashierAccount loads the session and
 * its account, then collects the ledger details, a ledger summary and per-payment-type conference
 * values into a CashierAccountSlip. The slip is then exposed through CashierAccountSlip. It
 * returns false and keeps the earlier slip when the id is negative, the session or account is
 * missing, or the ledger details are null.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public class CashierClosingSlipManager
    {
        /// <summary>
        /// Holds the last slip that was built successfully; it is null until a build succeeds.
        /// </summary>
        private CashierAccountSlip _cashierAccountSlip;
        private readonly CashierAccountSessionProvider _cashierSessionProvider = new CashierAccountSessionProvider();
        private readonly BusinessAccountLedgerProvider _ledgerProvider = new BusinessAccountLedgerProvider();

        public CashierAccountSlip CashierAccountSlip => _cashierAccountSlip;

        public bool CloseCashierAccount(int cashierAccountSessionId)
        {
            return BuildCashierAccountSlip(cashierAccountSessionId);
        }

        private bool BuildCashierAccountSlip(int cashierAccountSessionId)
        {
            if (cashierAccountSessionId < 0) return false;

            var cashierSession = _cashierSessionProvider.Get(cashierAccountSessionId);
            if (cashierSession == null) return false;

            var cashierAccount = new BusinessAccountProvider().Get(cashierSession.CashierAccountId);
            if (cashierAccount == null) return false;

            var slip = new CashierAccountSlip
            {
                Title = Language.Translate(Messages.XD20052),
                CashierDescription = cashierAccount.Name,
                Balance = cashierSession.Balance,
                Currency = GlobalVars.GlobalActualCurrency,
                StartDate = cashierSession.StartDate,
                EndDate = cashierSession.EndDate,
                CashierAccountDetails = _ledgerProvider.GetAllBusinessAccountLedgerForCashierAccount(cashierAccountSessionId),
                CashierAccountResume = _ledgerProvider.GetAllBusinessAccountLedgerForCashierAccountResume(cashierAccountSessionId),
                ClosingConferenceResume = GetConferenceResume(cashierAccountSessionId),
            };

            // Only the details list is checked. The conference list is never null because
            // GetConferenceResume falls back to an empty list.
            if (slip.CashierAccountDetails == null) return false;

            _cashierAccountSlip = slip;

            return true;
        }

        /// <summary>
        /// Turns each row of the conference values table into one ClosingConferenceData. A null
        /// table or null rows gives an empty list rather than null.
        /// </summary>
        private List<ClosingConferenceData> GetConferenceResume(int sessionId)
        {
           return _cashierSessionProvider.GetCashierConferenceValues(sessionId)
                  ?.Rows?.Cast<System.Data.DataRow>()
                  ?.Select(conferenceRow => new ClosingConferenceData
                  {
                      PaymentTypeDescription = conferenceRow.GetValueOrFallback<string>("PaymentTypeDescription"),
                      CurrencyDescription = conferenceRow.GetValueOrFallback<string>("CurrencyDescription"),
                      Sales = conferenceRow.GetValueOrFallback<decimal>("Sales"),
                      Declared = conferenceRow.GetValueOrFallback<decimal>("Declared"),
                      Difference = conferenceRow.GetValueOrFallback<decimal>("Difference"),
                  })
                  ?.ToList() ?? new List<ClosingConferenceData>();

        }
    }
}
