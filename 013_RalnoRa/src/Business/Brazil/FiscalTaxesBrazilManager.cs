using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Helpers of the Brazilian fiscal data shown to users.
    /// </summary>
    public static class FiscalTaxesBrazilManager
    {
        /// <summary>
        /// Writes a CPF (11 digits) as 000.000.000-00 and a CNPJ (14 digits) as 00.000.000/0000-00,
        /// whatever punctuation it came with; any other value is returned as it is.
        /// </summary>
        public static string FormatVat(string vat)
        {
            string digits = FiscalFormatHelper.NormalizeCpfOrCnpj(vat);
            if (digits == null)
            {
                return vat;
            }

            if (digits.Length == 11)
            {
                return $"{digits.Substring(0, 3)}.{digits.Substring(3, 3)}.{digits.Substring(6, 3)}-{digits.Substring(9, 2)}";
            }

            if (digits.Length == 14)
            {
                return $"{digits.Substring(0, 2)}.{digits.Substring(2, 3)}.{digits.Substring(5, 3)}/{digits.Substring(8, 4)}-{digits.Substring(12, 2)}";
            }

            return vat;
        }

        /// <summary>
        /// The CFOPs of the fiscal tables as (code, description), by code.
        /// </summary>
        public static List<Tuple<int, string>> GetCfopList()
        {
            return FiscalTables.CfopManager.CfopDictionary.Values.OrderBy(cfop => cfop.Code)
                .Select(cfop => Tuple.Create(cfop.Code, cfop.Description)).ToList();
        }
    }
}
