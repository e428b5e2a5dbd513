using System;
using System.Globalization;
using System.Windows.Data;

namespace RalnoRa.GC.Utils
{
    /// <summary>The opposite of a bool, both ways (ReceiptDocumentView: the header check is read-only while the receipt can't be edited).</summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
