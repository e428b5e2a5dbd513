namespace RalnoRa.Utils
{
    /// <summary>
    /// Values are implicit: NoAction is 0, Credit is 1 and Debit is 2. This is the same order as
    /// CheckingAccountFlow.
    /// </summary>
    public enum CashierFlow
    {
        /// <summary>
        /// No movement will be created
        /// </summary>
        NoAction,
        /// <summary>
        /// A receipt will be created
        /// </summary>
        Credit,
        /// <summary>
        /// A payment will be created
        /// </summary>
        Debit,
        NeverOpenCashier,
        Normal,
        PublishingBilling
    }
}
