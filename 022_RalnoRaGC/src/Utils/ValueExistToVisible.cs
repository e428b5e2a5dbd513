using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Visible when there is a value (not null, not an empty text), else collapsed.
    /// </summary>
    public class ValueExistToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null || value is string text && text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
