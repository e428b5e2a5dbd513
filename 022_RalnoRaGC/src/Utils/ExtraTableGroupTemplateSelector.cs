/*
 * Gives every ExtraFieldsTable item the ExtraTableGroupTemplate from the extra fields dictionary,
 * loaded fresh on each call; null or any other item gets null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RalnoRa.Entities;

namespace RalnoRa.GC.Utils
{
    public class ExtraTableGroupTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            if (item != null && item is ExtraFieldsTable)
            {
                ResourceDictionary rd = new ResourceDictionary();
                rd.Source = new Uri("/RalnoRa.GC;component/DataTemplates/EntityExtraFieldsTemplate.xaml", UriKind.RelativeOrAbsolute);

                // The cast throws if the key holds something that is not a DataTemplate.
                return (DataTemplate)rd["ExtraTableGroupTemplate"];
            }

            return null;
        }
    }
}
