/*
 * Converts a reflected member into the card header DataTemplate for it, falling back to the
 * generic header template when no member-specific one exists or the lookup throws. A null value or
 * a failure to load the dictionary yields null, and the reverse conversion always yields null.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace RalnoRa.GC.Utils
{
    public class CardHeaderTemplateSelector : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A new dictionary is built and loaded from the packaged XAML on every call, so
                // nothing is cached between conversions; a load failure lands in the outer catch
                // and yields null.
                var loResourceDictionaryAux = new ResourceDictionary();
                loResourceDictionaryAux.Source = new Uri("/RalnoRa.GC;component/DataTemplates/EntityDataTemplates.xaml", UriKind.RelativeOrAbsolute);
                try
                {
                    // The key is the member name plus "_CardHeaderTemplate", e.g.
                    // "Name_CardHeaderTemplate". If the lookup finds nothing or throws, the generic
                    // "CardHeaderTemplate" is used instead.
                    if(value != null)
                        return (DataTemplate)(loResourceDictionaryAux[((MemberInfo)(value)).Name + "_CardHeaderTemplate"] ?? loResourceDictionaryAux["CardHeaderTemplate"]);
                }
                catch (Exception ex)
                {
                    return (DataTemplate)loResourceDictionaryAux["CardHeaderTemplate"];
                }
                // Reached only when value is null.
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: nothing maps a template back to a member.
            return null;
        }
    }
}
