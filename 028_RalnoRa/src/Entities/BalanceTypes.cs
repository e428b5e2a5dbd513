/*
 * Balance sides: none is 0, then debit is 1 and credit is 2.
 */
namespace RalnoRa.Entities
{
    public enum BalanceTypes
    {
        none = 0,
        debit,
        credit
    }
}
