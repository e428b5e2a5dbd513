using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Data.Filtering;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// A detail grid's stored filter (the criteria's text, GridDetailDescriptor.AppliedFilter) to
    /// the grid's filter criteria and back.
    /// </summary>
    public class FilterCriteriaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string filter && !string.IsNullOrEmpty(filter) ? CriteriaOperator.Parse(filter) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }
    }
}
