using System;
using System.Globalization;
using System.Windows.Data;

namespace RalnoRa.UI.Utils
{
    /// <summary>
    /// A size less the converter parameter, e.g. a window's width less 50 for the room left to its content; back, the
    /// parameter is added again.
    /// </summary>
    public class RemoveParameterToValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, culture) - System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value, culture) + System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        }
    }
}
