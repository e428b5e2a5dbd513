/*
 * Turns a printer id bound in the view into that printer's description, found in the terminal view
 * model's DokPrintersList. The string "0" maps to a translated text, and any other value with no
 * match is shown unchanged.
 */
using System;
using System.Linq;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    public class PrinterHolderConverter : IValueConverter
    {
        TerminalViewModel _viewmodel;
        public PrinterHolderConverter(TerminalViewModel viewmodel)
        {
            _viewmodel = viewmodel;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the string "0" matches here; a boxed integer 0 goes on to the id lookup.
            if ("0".Equals(value))
            {
                return RalnoRa.Utils.Localization.Language.Translate(38108);
            }
            int printerId;
            if (_viewmodel != null && value != null && Int32.TryParse(value.ToString(), out printerId) && _viewmodel.DokPrintersList != null && _viewmodel.DokPrintersList.Count > 0)
            {
                DokPrinter printer = _viewmodel.DokPrintersList.FirstOrDefault(x => x.Id == printerId);
                if (printer != null)
                {
                    return printer.Description;
                }
            }

            // For example, "7" with no printer of id 7, or with an empty list, shows "7".
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
