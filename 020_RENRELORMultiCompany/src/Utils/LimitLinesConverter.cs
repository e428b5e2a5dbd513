/*
 * Shortens text for display to a budget of two lines of thirty characters and ends cut text with
 * an ellipsis.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RENRELOR.MultiCompany.Utils
{
    public class LimitLinesConverter : IValueConverter
    {
        private const int MaxCharsPerLine = 30;
        private const int MaxLines = 2;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            string text = value.ToString();
            int maxCharacters = MaxCharsPerLine * MaxLines;

            if (text.Length <= maxCharacters)
                return text;

            // Three characters are kept free for the dots: a 75-character string becomes its first
            // 57 characters plus "...", exactly 60. Text of 60 characters or fewer comes back
            // unchanged.
            return text.Substring(0, maxCharacters - 3) + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
