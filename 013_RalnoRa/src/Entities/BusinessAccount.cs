namespace RalnoRa.Entities
{
    /// <summary>
    /// A business account: a cashier, a bank or another account money moves through, with its
    /// balance limits and, for cashiers, how sessions are controlled.
    /// </summary>
    public class BusinessAccount : ExtendableObject
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }

        public decimal Balance { get; set; }
        public decimal MaxBalance { get; set; }
        public decimal WarningBalance { get; set; }

        /// <summary>
        /// Amount a cashier session starts with.
        /// </summary>
        public decimal WorkingCapital { get; set; }

        /// <summary>
        /// CashierControl value: how cashier sessions are opened.
        /// </summary>
        public int CashierControl { get; set; }
        public bool DailySession { get; set; }
        public bool Offline { get; set; }
        public bool IsCashierBlocked { get; set; }

        public string Password { get; set; }
        public string UserPermissions { get; set; }

        /// <summary>
        /// The user the account belongs to (0: shared).
        /// </summary>
        public int AccountOwner { get; set; }

        /// <summary>
        /// SEPA creditor identifier, for bank accounts that collect direct debits.
        /// </summary>
        public string CreditorSchemeId { get; set; }

        /// <summary>
        /// The kinds of account by the POS's names: a cashier, a bank (checking) account.
        /// </summary>
        public enum BusinessType
        {
            Cashier = BusinessAccountType.Cashier,
            CheckingAccount = BusinessAccountType.Bank
        }

        /// <summary>
        /// A cashier that works online (not only while the terminal is offline), so that sales can
        /// be sent to it.
        /// </summary>
        public bool IsOnlineCashier()
        {
            return Type == (int)BusinessAccountType.Cashier && !Offline;
        }

        /// <summary>
        /// A copy of the account that the screens may edit without touching the loaded one; its
        /// custom values are copied into a dictionary of its own.
        /// </summary>
        public BusinessAccount Clone()
        {
            var copy = (BusinessAccount)MemberwiseClone();
            copy.CustomValues = new System.Collections.Generic.Dictionary<string, object>(CustomValues, System.StringComparer.InvariantCultureIgnoreCase);
            return copy;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
