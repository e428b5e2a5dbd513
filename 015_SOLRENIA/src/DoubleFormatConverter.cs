/*
 * Binding converter that shows a double rounded to a whole number. Math.Round uses banker's
 * rounding here, so 2.5 shows as 2 and 3.5 as 4.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SOLRENIA
{
  public class DoubleFormatConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return Math.Round((double)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
