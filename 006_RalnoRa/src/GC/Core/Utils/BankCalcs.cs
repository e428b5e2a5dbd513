using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>Checks of bank account numbers: an IBAN's length for its country and its ISO 7064 mod 97-10 check digits.</summary>
    public static class BankCalcs
    {
        private static readonly Dictionary<string, int> IbanLengths = new Dictionary<string, int>
        {
            { "AD", 24 }, { "AO", 25 }, { "AT", 20 }, { "BE", 16 }, { "BG", 22 }, { "BR", 29 }, { "CH", 21 }, { "CV", 25 }, { "CY", 28 },
            { "CZ", 24 }, { "DE", 22 }, { "DK", 18 }, { "EE", 20 }, { "ES", 24 }, { "FI", 18 }, { "FO", 18 }, { "FR", 27 }, { "GB", 22 },
            { "GI", 23 }, { "GL", 18 }, { "GR", 27 }, { "HR", 21 }, { "HU", 28 }, { "IE", 22 }, { "IS", 26 }, { "IT", 27 }, { "LI", 21 },
            { "LT", 20 }, { "LU", 20 }, { "LV", 21 }, { "MC", 27 }, { "MT", 31 }, { "MZ", 25 }, { "NL", 18 }, { "NO", 15 }, { "PL", 28 },
            { "PT", 25 }, { "RO", 24 }, { "SE", 24 }, { "SI", 19 }, { "SK", 24 }, { "SM", 27 }, { "ST", 25 }, { "VA", 22 }
        };

        /// <summary>The IBAN (spaces allowed, any case) checked by its country's length and its check digits.</summary>
        public static ValidationResult ValidateIBAN(string iban)
        {
            string value = (iban ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            if (value.Length == 0)
                return ValidationResult.ValueMissing;
            if (value.Length < 4)
                return ValidationResult.ValueTooSmall;
            int length;
            if (!IbanLengths.TryGetValue(value.Substring(0, 2), out length))
                return ValidationResult.CountryCodeNotKnown;
            if (value.Length < length)
                return ValidationResult.ValueTooSmall;
            if (value.Length > length)
                return ValidationResult.ValueTooBig;
            if (!value.All(char.IsLetterOrDigit))
                return ValidationResult.ValueFailsModule97Check;
            int remainder = 0;
            foreach (char c in value.Substring(4) + value.Substring(0, 4))
                foreach (char digit in char.IsDigit(c) ? c.ToString() : (c - 'A' + 10).ToString())
                    remainder = (remainder * 10 + (digit - '0')) % 97;
            return remainder == 1 ? ValidationResult.IsValid : ValidationResult.ValueFailsModule97Check;
        }
    }
}
