using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The closing slip of a cashier account session, as printed: the cashier, the session's
    /// period and balance, every ledger movement, the totals per payment type and, for blind
    /// closings, the declared-against-sold conference.
    /// </summary>
    public class CashierAccountSlip
    {
        public string Title { get; set; }

        public string CashierDescription { get; set; }

        public decimal Balance { get; set; }

        public DocumentCurrencyBE Currency { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>Null while the session is open.</summary>
        public DateTime? EndDate { get; set; }

        public List<BusinessAccountLedgerBE> CashierAccountDetails { get; set; }

        public List<BusinessAccountLedgerBE> CashierAccountResume { get; set; }

        public List<ClosingConferenceData> ClosingConferenceResume { get; set; } = new List<ClosingConferenceData>();
    }
}
