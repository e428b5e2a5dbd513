/*
 * Chooses the editing template for an entity extra field, loading the extra fields dictionary into
 * the container's Resources on each call. Tests run in order: entity lookup, dynamic report
 * lookup, string value list, non-text format, then the plain type template; a null container, null
 * item or other item type gets null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    public class EntityExtraFieldTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is EntityExtraField)
            {

                ResourceDictionary rd = new ResourceDictionary();
                rd.Source = new Uri("/RalnoRa.GC;component/DataTemplates/EntityExtraFieldsTemplate.xaml", UriKind.RelativeOrAbsolute);

                // Replacing the container's Resources puts these templates first in the
                // TryFindResource search, which gives null instead of throwing when a key is
                // missing.
                element.Resources = rd;

                EntityExtraField field = item as EntityExtraField;

                if(field != null)
                {
                    // Because EntityType is tested first, a field that is both an entity lookup
                    // and a dynamic report lookup gets the entity template.
                    if (field.EntityType != null)
                    { return element.TryFindResource("EntityExtraFieldLookupTemplate") as DataTemplate; }
                    else if (field.IsDynamicReportLookup)
                    { return element.TryFindResource("DynamicReport_ExtraFieldTemplate") as DataTemplate; }
                    else if (field.FieldType.Name.Equals("String") && field.Values.Count > 0 )
                    { return element.TryFindResource("ValuesList_ExtraFieldTemplate") as DataTemplate; }
                    else if(field.FormatType != ExtraFieldFormatType.Text)
                    { return element.TryFindResource(field.FieldType.Name + "_" + field.FormatType.ToString() + "_ExtraFieldTemplate") as DataTemplate; }
                    else
                    { return element.TryFindResource(field.FieldType.Name + "_ExtraFieldTemplate") as DataTemplate; }
                }

            }

            return null;
        }
    }
}
