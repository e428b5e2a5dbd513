/*
 * Two account types with explicit values 1 and 2, so 0 matches neither.
 */
namespace RalnoRa.Utils
{
    public enum DefaultBusinessAccountType
    {
        CashierAccount = 1,
        BankAccount = 2
    }
}
