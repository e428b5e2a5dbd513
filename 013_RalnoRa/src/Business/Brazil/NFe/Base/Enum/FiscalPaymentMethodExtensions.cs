/*
 * Turns a payment method into its numeric value padded to two digits.
 */
namespace RalnoRa.Business.Brazil.NFe.Base.Enum
{
    public static class FiscalPaymentMethodExtensions
    {
        public static string ToCode(this FiscalPaymentMethod payment)
        {
            // For example, an enum value of 3 becomes "03".
            return ((int)payment).ToString("D2");
        }
    }
}
