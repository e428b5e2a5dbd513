using System;
using System.Globalization;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Number and identifier formats of the fiscal XML documents: decimals with a dot and no
    /// thousands separator, CPF/CNPJ as digits only.
    /// </summary>
    public static class FiscalFormatHelper
    {
        /// <summary>
        /// Two decimal places, e.g. 12.5 gives "12.50".
        /// </summary>
        public static string ToXmlDecimal(this decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A rate with two to four decimal places, e.g. 18 gives "18.00" and 4.65 gives "4.65",
        /// 1.8750 gives "1.875".
        /// </summary>
        public static string ToXmlPercentage(this decimal value)
        {
            return value.ToString("0.00##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds half away from zero to the given places; null gives null.
        /// </summary>
        public static string FormatDecimal(decimal? value, int decimalPlaces)
        {
            if (!value.HasValue)
            {
                return null;
            }
            var format = "0." + new string('0', decimalPlaces);
            return Math.Round(value.Value, decimalPlaces, MidpointRounding.AwayFromZero).ToString(decimalPlaces > 0 ? format : "0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a decimal written in the XML format; null or empty gives 0, other text throws.
        /// </summary>
        public static decimal ToFiscalDecimal(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0m;
            }
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// As ToFiscalDecimal, but text that is not a number gives 0.
        /// </summary>
        public static decimal TryParseFiscalDecimal(string value)
        {
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var result) ? result : 0m;
        }

        /// <summary>
        /// Keeps only the digits of a CPF or CNPJ; null stays null.
        /// </summary>
        public static string NormalizeCpfOrCnpj(string value)
        {
            if (value == null)
            {
                return null;
            }
            var digits = new System.Text.StringBuilder();
            foreach (var c in value)
            {
                if (char.IsDigit(c)) digits.Append(c);
            }
            return digits.ToString();
        }

        /// <summary>
        /// Card brand code (tBand) as written in the XML, e.g. 2 gives "02"; a code the layout
        /// does not list throws.
        /// </summary>
        public static string ToXmlCardBrand(int cardBrandId)
        {
            return EnumHelper.GetXmlValueAs<string>(EnumHelper.FromXmlValue<TNFeInfNFePagDetPagCardTBand>(cardBrandId.ToString("00")));
        }
    }
}
