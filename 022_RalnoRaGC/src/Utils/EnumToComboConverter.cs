using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The values of an enum (the type itself, or the type of the value given) as Key/Value pairs for a combo box:
    /// Key the value, Value its display name.
    /// </summary>
    public class EnumToComboConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Type enumType = value as Type ?? value?.GetType();
            if (enumType == null || !enumType.IsEnum)
                return null;
            return Enum.GetValues(enumType).Cast<Enum>().Select(x => new KeyValuePair<object, string>(x, x.GetEnumDisplayName())).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
