namespace RalnoRa.Business
{
    /// <summary>
    /// How a document type moves the cashier (its CashierFlow column): nothing, money in (sales),
    /// money out (returns), or a forced closure document that settles without moving stock or
    /// applying campaigns.
    /// </summary>
    public enum DocumentTypeCashierFlow
    {
        None = 0,
        Entry = 1,
        Exit = 2,
        ForceClosure = 3
    }
}
