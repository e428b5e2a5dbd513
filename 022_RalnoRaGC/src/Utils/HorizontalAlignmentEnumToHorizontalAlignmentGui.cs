using System;
using System.Windows.Data;

namespace RalnoRa.GC.Utils
{
    public partial class HorizontalAlignmentEnumToHorizontalAlignmentGui : IValueConverter
    {
        /// <summary>
        /// One-way only: edited alignments are never written back, since null is always returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            return null;
        }
    }
}
