using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace RalnoRa.GC.Utils
{
    /// <summary>True only when every bound value is true (an editor enabled by several conditions at once).</summary>
    public class MultiBoolAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(x => x is bool && (bool)x);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
