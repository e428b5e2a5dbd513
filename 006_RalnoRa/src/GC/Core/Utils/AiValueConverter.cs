/*
 * Two-way value conversion to a target type, with a caller-supplied parameter on each direction.
 */
using System;

namespace RalnoRa.GC.Core.Utils
{
    public interface AiValueConverter
    {
        object Convert(object value, Type targetType, object parameter);
        object ConvertBack(object value, Type targetType, object parameter);
    }
}
