using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A session of a cashier account: from its opening to its closing, who opened and closed it and
    /// the balance declared at the close.
    /// </summary>
    public class CashierAccountSession
    {
        public int Id { get; set; }

        /// <summary>
        /// A new session's own key; the declarations of its close are stored under it.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        public int CashierAccountId { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// Null while the session is open.
        /// </summary>
        public DateTime? EndDate { get; set; }

        public int SalesmanId { get; set; }

        public int OpenSalesmanId { get; set; }

        public int CloseSalesmanId { get; set; }

        /// <summary>
        /// True when the user who opened the session owns the cashier account.
        /// </summary>
        public bool IsSessionOwner { get; set; }

        public decimal Balance { get; set; }
    }
}
