/*
 * Turns a business-model code into a Portuguese label for WPF bindings: any value whose text
 * parses as an int is mapped, 0 to 2 to named models and other numbers to the unknown label.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RalnoRa.GC
{
    public class BusinesModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int i = -1;
            // A null or non-numeric value such as "abc" falls through to the empty string.
            if (value != null && int.TryParse(value.ToString(), out i))
            {
                switch (i)
                {
                    case 0:
                        return "Tradicional";
                    case 1:
                        return "Subscrição Mensal";
                    case 2:
                        return "Subscrição Anual";
                    default:
                        return "Desconhecido";
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return -1;
        }
    }
}
