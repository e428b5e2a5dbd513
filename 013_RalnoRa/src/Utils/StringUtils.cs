using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Text and number conversions shared by documents, SQL readers and fiscal exports. Numbers read
    /// from text accept either ',' or '.' as the decimal separator (the last one found), so values
    /// written by any culture, by MySQL or typed by a user read back the same.
    /// </summary>
    public static class StringUtils
    {
        private static readonly DateTime UniqueIdEpoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly object UniqueIdLock = new object();
        private static int _lastUniqueId;

        /// <summary>
        /// Puts the text in invariant form: spaces and a currency symbol before or after the number
        /// ("2.00 €", "R$ 2,00", as the screens show amounts) dropped, the last ',' or '.' is the decimal
        /// separator and any earlier one a group separator. "1.234,5" and "1,234.5" both give "1234.5".
        /// </summary>
        private static string NormalizeNumber(string value)
        {
            string text = value.Trim().Replace(" ", "").Replace("\u00A0", "");
            text = text.Trim(text.Where(c => !char.IsDigit(c) && c != '-' && c != '+' && c != ',' && c != '.').ToArray());
            int separator = Math.Max(text.LastIndexOf(','), text.LastIndexOf('.'));
            if (separator < 0) return text;
            return text.Substring(0, separator).Replace(",", "").Replace(".", "") + "." + text.Substring(separator + 1);
        }

        public static bool TryGetDecimal(this string value, out decimal result)
        {
            result = 0;
            if (string.IsNullOrWhiteSpace(value)) return false;
            return decimal.TryParse(NormalizeNumber(value), NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>Whether the text is one e-mail address (name@domain.tld, no spaces).</summary>
        public static bool IsEmail(this string value)
        {
            return !string.IsNullOrWhiteSpace(value) && System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>Whether the text is made of digits only (and is not empty).</summary>
        public static bool ContainsDigitsOnly(string value)
        {
            return !string.IsNullOrEmpty(value) && value.All(char.IsDigit);
        }

        /// <summary>Whether the text holds a character other than ASCII letters, digits, '_' and '-'.</summary>
        public static bool ContainsNonStandardChars(string value)
        {
            return !string.IsNullOrEmpty(value) && value.Any(c => !(c < 128 && (char.IsLetterOrDigit(c) || c == '_' || c == '-')));
        }

        /// <summary>The text as a double, read like TryGetDecimal (either separator).</summary>
        public static bool TryGetDouble(this string value, out double result)
        {
            result = 0;
            if (string.IsNullOrWhiteSpace(value)) return false;
            return double.TryParse(NormalizeNumber(value), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Empty text is 0; text that is no number throws FormatException (see StringToDecimalIgnoreErrors).
        /// </summary>
        /// <summary>The number of lines of the text (its line breaks plus one); 0 for none.</summary>
        public static int CountStringNewLines(this string value)
        {
            return string.IsNullOrEmpty(value) ? 0 : value.Count(c => c == '\n') + 1;
        }

        public static decimal StringToDecimal(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return 0;
            if (TryGetDecimal(value, out decimal result)) return result;
            throw new FormatException("Invalid decimal value: " + value);
        }

        /// <summary>
        /// null and DBNull are 0; numbers are taken as they are, anything else through its text.
        /// </summary>
        public static decimal StringToDecimal(this object value)
        {
            if (value == null || value is DBNull) return 0;
            if (value is IConvertible && !(value is string) && !(value is char))
            {
                try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
                catch (FormatException) { }
                catch (InvalidCastException) { }
            }
            return StringToDecimal(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public static decimal StringToDecimalIgnoreErrors(this string value, decimal defaultValue = 0)
        {
            return TryGetDecimal(value, out decimal result) ? result : defaultValue;
        }

        public static decimal StringToDecimalIgnoreErrors(this object value, decimal defaultValue = 0)
        {
            try
            {
                return value == null || value is DBNull ? defaultValue : StringToDecimal(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static double StringToDouble(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return 0;
            return double.Parse(NormalizeNumber(value), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text between the first start mark and the next end mark after it ("Pizza [Tuna]" gives
        /// "Tuna"); empty when either mark is missing.
        /// </summary>
        public static string Between(this string value, string start, string end)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            int from = value.IndexOf(start, StringComparison.Ordinal);
            if (from < 0) return string.Empty;
            from += start.Length;
            int to = value.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? string.Empty : value.Substring(from, to - from);
        }

        /// <summary>
        /// A number held as any value (a decimal, a data row's cell...): null and DBNull give 0,
        /// a text is read as StringToDouble reads it.
        /// </summary>
        public static double StringToDouble(this object value)
        {
            if (value == null || value is DBNull) return 0;
            if (value is string text) return StringToDouble(text);
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whole numbers only; "12,5" or "abc" give the default value.
        /// </summary>
        public static int StringToIntIgnoreErrors(this string value, int defaultValue = 0)
        {
            if (string.IsNullOrWhiteSpace(value)) return defaultValue;
            return int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
        }

        /// <summary>
        /// "true", "1", "-1", "yes", "on", "s" and "sim" (any case) and any other non-zero number are true.
        /// </summary>
        public static bool StringToBool(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            string text = value.Trim().ToLowerInvariant();
            switch (text)
            {
                case "true":
                case "yes":
                case "on":
                case "s":
                case "sim":
                    return true;
                case "false":
                case "no":
                case "off":
                case "n":
                case "nao":
                case "não":
                    return false;
            }
            return TryGetDecimal(text, out decimal number) && number != 0;
        }

        /// <summary>
        /// The decimal written with the format (invariant culture) and read back as a whole number
        /// from its digits: 2.244 with "N3" gives 2244.
        /// </summary>
        public static int DecimalToFullInteger(decimal value, string format)
        {
            string digits = GetDigits(value.ToString(format, CultureInfo.InvariantCulture));
            int result = string.IsNullOrEmpty(digits) ? 0 : int.Parse(digits, CultureInfo.InvariantCulture);
            return value < 0 ? -result : result;
        }

        /// <summary>
        /// Cuts the text to at most maxLength characters; null stays null.
        /// </summary>
        public static string ValidateStringLength(string value, int maxLength)
        {
            if (value == null || maxLength < 0 || value.Length <= maxLength) return value;
            return value.Substring(0, maxLength);
        }

        public static string GetDigits(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return new string(value.Where(char.IsDigit).ToArray());
        }

        public static string GetDigitsFromString(this string value)
        {
            return GetDigits(value);
        }

        /// <summary>The text as a UTF-8 stream (the content of a text layout, as TextLayout reads it).</summary>
        public static System.IO.Stream FromString(this string value)
        {
            return new System.IO.MemoryStream(new UTF8Encoding(false).GetBytes(value ?? string.Empty));
        }

        public static string GetAlphaNumeric(this string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return new string(value.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// Takes the accents off the letters (ç becomes c, ã becomes a) and drops control characters,
        /// for fiscal XML, customer displays and file names. With removeSpecialChars only letters,
        /// digits, spaces and . , - / ( ) : ; remain, and runs of spaces become one.
        /// </summary>
        public static string GetClearString(this string value, bool removeSpecialChars = false)
        {
            if (string.IsNullOrEmpty(value)) return value;
            StringBuilder result = new StringBuilder(value.Length);
            foreach (char c in value.Normalize(NormalizationForm.FormD))
            {
                UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(c);
                if (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.EnclosingMark) continue;
                char ch = c == 'ß' ? 's' : c == 'ø' ? 'o' : c == 'Ø' ? 'O' : c == 'æ' ? 'a' : c == 'Æ' ? 'A' : c == 'º' ? 'o' : c == 'ª' ? 'a' : c;
                if (ch == '\r' || ch == '\n' || ch == '\t')
                {
                    if (!removeSpecialChars) result.Append(ch);
                    else result.Append(' ');
                    continue;
                }
                if (char.IsControl(ch)) continue;
                if (removeSpecialChars && !char.IsLetterOrDigit(ch) && " .,-/():;".IndexOf(ch) < 0) continue;
                result.Append(ch);
            }
            string text = result.ToString().Normalize(NormalizationForm.FormC);
            if (removeSpecialChars)
            {
                while (text.Contains("  ")) text = text.Replace("  ", " ");
                text = text.Trim();
            }
            return text;
        }

        /// <summary>
        /// Drops emoji and pictographs (surrogate pairs, symbol blocks, variation selectors and
        /// zero-width joiners) that delivery platforms send in notes; null gives null.
        /// </summary>
        public static string RemoveAllEmoji(this string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            StringBuilder result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (char.IsHighSurrogate(c) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    i++;
                    continue;
                }
                if (char.IsSurrogate(c)) continue;
                if ((c >= '\u2600' && c <= '\u27BF') || (c >= '\u2B00' && c <= '\u2BFF') || (c >= '\uFE00' && c <= '\uFE0F') || c == '\u200D' || c == '\u20E3') continue;
                result.Append(c);
            }
            return result.ToString();
        }

        public static string FallbackIfEmptyOrWhitespace(string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }

        /// <summary>
        /// The string.Contains(string, StringComparison) of newer frameworks; a null source contains nothing.
        /// </summary>
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            return source != null && source.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Two discount texts match when they give the same cascade of percentages: empty is no
        /// discount, "10+5" equals "10,00+5.0", and zero steps do not count ("10+0" equals "10").
        /// </summary>
        public static bool CompareDiscountString(string first, string second)
        {
            return DiscountSteps(first).SequenceEqual(DiscountSteps(second));
        }

        private static List<string> DiscountSteps(string discount)
        {
            List<string> steps = new List<string>();
            if (string.IsNullOrWhiteSpace(discount)) return steps;
            foreach (string part in discount.Split('+'))
            {
                if (string.IsNullOrWhiteSpace(part)) continue;
                if (TryGetDecimal(part, out decimal step))
                {
                    if (step != 0) steps.Add(step.ToString("0.############", CultureInfo.InvariantCulture));
                }
                else
                {
                    steps.Add(part.Trim().ToUpperInvariant());
                }
            }
            return steps;
        }

        /// <summary>
        /// The customer name shown on a table: trimmed, with runs of blanks made one.
        /// </summary>
        public static string GetFormattedCustomerName(string customerName)
        {
            if (string.IsNullOrWhiteSpace(customerName)) return string.Empty;
            return string.Join(" ", customerName.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Display name (EnumDisplayName or another Description attribute, else the member name) to
        /// value, in declaration order.
        /// </summary>
        public static Dictionary<string, int> GetEnumDisplayNameValueDictionary<T>() where T : struct
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute description = field.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
                string name = description?.Description ?? field.Name;
                if (!result.ContainsKey(name)) result.Add(name, Convert.ToInt32(field.GetValue(null), CultureInfo.InvariantCulture));
            }
            return result;
        }

        /// <summary>
        /// A positive id that rises over time and never repeats in this process: the seconds since
        /// 2000 (UTC), moved one ahead of the previous id when two are asked for in the same second.
        /// Line sort keys and cash-machine operation ids use it. With waitForClock the call sleeps
        /// until the clock reaches the id instead of running ahead of it.
        /// </summary>
        public static int GetUniqueId(bool waitForClock = false)
        {
            lock (UniqueIdLock)
            {
                int clock = (int)(DateTime.UtcNow - UniqueIdEpoch).TotalSeconds;
                while (waitForClock && clock <= _lastUniqueId)
                {
                    Thread.Sleep(50);
                    clock = (int)(DateTime.UtcNow - UniqueIdEpoch).TotalSeconds;
                }
                _lastUniqueId = Math.Max(clock, _lastUniqueId + 1);
                return _lastUniqueId;
            }
        }
    }
}
