/*
 * Maps a bound employee id to that employee's name from the shared GlobalVars.GlobalListEmployee
 * list, for one-way display.
 */
using System;
using System.Linq;
using System.Windows.Data;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    public class IdToUserNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int userId = -1;
            // Null or non-integer input returns null, while an integer missing from the list
            // returns translated text 39003 instead of a name.
            if (value != null && int.TryParse(value.ToString(), out userId))
            {
                // If ids repeat, the first entry in list order wins.
                var user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == userId);
                if(user != null)
                {
                    return user.Name;
                }
                else
                {
                    return Localization.Language.Translate(39003);
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
