using System;
using System.Windows.Data;

namespace RalnoRa.GC.Utils
{
    public partial class HorizontalAlignmentEnumToHorizontalAlignmentGui : IValueConverter
    {
        /// <summary>
        /// A column's ColumnHorizontalContentAlignment becomes the WPF alignment of the same name;
        /// Default (or no value) stretches.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && Enum.TryParse(value.ToString(), out System.Windows.HorizontalAlignment alignment) ? alignment : System.Windows.HorizontalAlignment.Stretch;
        }

        /// <summary>
        /// One-way only: edited alignments are never written back, since null is always returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            return null;
        }
    }
}
