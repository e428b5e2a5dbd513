using System;
using System.Globalization;
using System.Windows.Data;

namespace RalnoRa.UI.Utils
{
    /// <summary>
    /// True when the bound value is the converter parameter (compared as text), e.g. the toggle button of a filter
    /// that is checked while the view model's selected filter is the button's. Back, a checked button gives its
    /// parameter; an unchecked one changes nothing.
    /// </summary>
    public class MatchValueToParameterConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Equals(value?.ToString(), parameter?.ToString(), StringComparison.Ordinal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? parameter : Binding.DoNothing;
        }
    }
}
