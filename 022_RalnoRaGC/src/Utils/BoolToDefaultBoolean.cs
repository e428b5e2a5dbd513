using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Utils;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// A view model's flag to a grid column's DefaultBoolean setting (AllowEditing...): true and
    /// false as they are, anything else Default.
    /// </summary>
    public class BoolToDefaultBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag ? (flag ? DefaultBoolean.True : DefaultBoolean.False) : DefaultBoolean.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DefaultBoolean flag && flag != DefaultBoolean.Default ? (object)(flag == DefaultBoolean.True) : null;
        }
    }
}
