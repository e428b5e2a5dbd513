using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    public class EnumBitwiseToDisplayConverter : IValueConverter
    {
        private Type _enumType;
        private Dictionary<int, string> _enumDic;
        public EnumBitwiseToDisplayConverter(Type enumType)
        {
           _enumType = enumType;
        }
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ret = null;
            if(value != null && value is int i)
            {
                if (parameter != null && parameter is Type t && t != _enumType)
                {
                    _enumType = t;
                    _enumDic = null;
                }
                if (_enumDic == null && _enumType != null)
                {                                        
                    EnumTypeConverter c = new EnumTypeConverter(_enumType);
                    _enumDic = new Dictionary<int, string>();
                    foreach (object item in _enumType.GetEnumValues())
                        _enumDic.Add((int)item, c.GetDisplayName(item));
                }
                // Lists every name whose bits are all set in the value, so a member worth 0 always
                // matches and a combined member matches alongside its parts. For flags 1, 2, 4 and
                // a value of 5, the result is the names of 1 and 4 joined by ", ". The name table
                // is rebuilt when a different type is passed as parameter.
                ret = string.Join(", ", _enumDic.Where(x => ((int)value & x.Key) == x.Key).Select(x => x.Value));
            }
            return ret;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
