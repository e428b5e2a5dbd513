using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Implicit values NoAction 0, Credit 1 and Debit 2 match CashierFlow. Keep the two orders
    /// aligned.
    /// </summary>
    public enum CheckingAccountFlow
    {
        //no movement will be created
        [EnumDisplayName(13036)]
        NoAction,
        //a receipt will be created
        [EnumDisplayName(13039)]
        Credit,
        //a payment will be created
        [EnumDisplayName(13040)]
        Debit
    }
}
