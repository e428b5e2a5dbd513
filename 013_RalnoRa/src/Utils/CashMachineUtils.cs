/*
 * Nests OperationType, whose values start at 1, so 0 names no member.
 */
namespace RalnoRa.Utils
{
    public static class CashMachineUtils
    {
        public enum OperationType
        {
            Payment = 1,
            Sale = 2,
        }
    }
}
