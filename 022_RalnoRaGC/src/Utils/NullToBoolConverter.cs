using System;
using System.Globalization;
using System.Windows.Data;

namespace RalnoRa.GC.Utils
{
    /// <summary>True when the bound value is set (a row that carries a value), false for null.</summary>
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
