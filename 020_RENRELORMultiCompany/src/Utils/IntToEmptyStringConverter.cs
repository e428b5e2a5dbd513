/*
 * Shows an integer zero as an empty text and reads empty or unparsable text back as zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RENRELOR.MultiCompany.Utils
{
    public class IntToEmptyStringConverter : IValueConverter
    {   
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int intValue && intValue == 0)
            {
                return string.Empty; 
            }

            // Non-zero ints and any non-int value fall through to ToString.
            return value.ToString(); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(value as string))
            {
                return 0; 
            }

            // Text that fails to parse, such as "12a" or "99999999999" (beyond int range), also
            // becomes 0, so bad input is replaced without an error.
            if (int.TryParse(value as string, out int result))
            {
                return result;
            }

            return 0; 
        }
    }
}
