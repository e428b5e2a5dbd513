/*
 * Maps a bool to Visible or Collapsed for bindings, and maps Visibility back to a bool.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RENRELOR.MultiCompany.Utils
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }

            // Anything that is not a bool, including null, is collapsed rather than shown.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility visibilityValue)
            {
                return visibilityValue == Visibility.Visible;
            }

            // Hidden and Collapsed both come back as false, as does any non-Visibility value.
            return false;
        }
    }
}
