using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The grid column generator style a view model names (its ColumnGenerator), from the
    /// application's resources; without one the grid makes its columns its own way.
    /// </summary>
    public class ColumnGeneratorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string key ? Application.Current?.TryFindResource(key) as Style : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
