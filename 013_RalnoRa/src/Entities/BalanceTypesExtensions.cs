namespace RalnoRa.Entities
{
    /// <summary>
    /// Helpers on <see cref="BalanceTypes"/>.
    /// </summary>
    public static class BalanceTypesExtensions
    {
        /// <summary>
        /// The opposite side of a ledger entry: credit for debit and debit for credit. An
        /// undefined balance stays undefined.
        /// </summary>
        public static BalanceTypes GetInverse(this BalanceTypes balanceType)
        {
            switch (balanceType)
            {
                case BalanceTypes.credit:
                    return BalanceTypes.debit;
                case BalanceTypes.debit:
                    return BalanceTypes.credit;
                default:
                    return BalanceTypes.none;
            }
        }
    }
}
