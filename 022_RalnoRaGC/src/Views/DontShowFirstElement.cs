/*
 * Multi-value converter that hides an element when it is the first item of a list. values[0] is
 * the list and values[1] is the item; index 0 gives Collapsed and any other position gives
 * Visible.
 */
using System;
using System.Windows;

namespace RalnoRa.GC.Views
{
    public class DontShowFirstElement : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or a non-list first value also collapses the element, while an item
            // not found in the list (IndexOf returns -1) is shown.
            if (values != null && values.Length > 1 && values[0] != null && values[0] is System.Collections.IList && values[1] != null)
                return ((System.Collections.IList)values[0]).IndexOf(values[1]) == 0 ? Visibility.Collapsed : Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back is not supported; this always returns null.
            return null;
        }
    }
}
