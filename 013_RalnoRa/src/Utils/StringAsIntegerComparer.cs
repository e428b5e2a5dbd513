using System;
using System.Globalization;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Compares two codes as numbers when they hold numbers ("9" before "10"), numbers before
    /// other text, and other text alphabetically. Handled tells whether a number took part, so a
    /// grid can keep its own order for plain text.
    /// </summary>
    public class StringAsIntegerComparer
    {
        private readonly string _value1;
        private readonly string _value2;

        public StringAsIntegerComparer(object value1, object value2)
        {
            _value1 = value1?.ToString() ?? string.Empty;
            _value2 = value2?.ToString() ?? string.Empty;
        }

        public bool Handled { get; private set; }

        public int StringNumberCompare()
        {
            bool isNumber1 = decimal.TryParse(_value1.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number1);
            bool isNumber2 = decimal.TryParse(_value2.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number2);

            Handled = isNumber1 || isNumber2;
            if (isNumber1 && isNumber2)
                return number1.CompareTo(number2);
            if (isNumber1)
                return -1;
            if (isNumber2)
                return 1;

            return string.Compare(_value1, _value2, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
