/*
 * Keeps only the digits of the input and punctuates them by length: 11 digits as 123.456.789-01,
 * more than 11 in the pattern 12.345.678/0001-95, and anything shorter returned as bare digits.
 */
namespace RalnoRa.Utils
{
    public static class VatFormatUtils
    {
        public static string FormatCPF_CNPJ(string cpfCnpj)
        {
            string formatted;
            string digits = StringUtils.GetDigitsFromString(cpfCnpj);

            switch (digits.Length)
            {
                case 11:
                    formatted = digits.Insert(3, ".").Insert(7, ".").Insert(11, "-");
                    break;
                case int length when length > 11:
                    formatted = digits.Insert(2, ".").Insert(6, ".").Insert(10, "/").Insert(15, "-");
                    break;
                default:
                    formatted = digits;
                    break;
            }

            return formatted;
        }

    }
}
