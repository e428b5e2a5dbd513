/*
 * Chooses the details template for an entity extra field by loading the details dictionary into
 * the container's own Resources and searching from there. Entity lookup fields, string fields with
 * a value list, non-text formatted fields and plain fields are tested in that order; anything else
 * gets null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    public class EntityExtraFieldDetailsTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is EntityExtraField)
            {

                // Replaces whatever Resources the container had, so the searches below find these
                // templates first; TryFindResource returns null rather than throwing for a missing
                // key.
                element.Resources = new ResourceDictionary()
                {
                    Source = new Uri("/RalnoRa.GC;component/DataTemplates/EntityExtraFieldsDetailsTemplate.xaml", UriKind.RelativeOrAbsolute)
                };

                EntityExtraField field = item as EntityExtraField;

                if (field != null)
                {
                    // An EntityType wins over every other test, so a lookup field with values
                    // still gets the lookup template.
                    if (field.EntityType != null)
                    { return element.TryFindResource("EntityExtraFieldLookupTemplate") as DataTemplate; }
                    else if (field.FieldType.Name.Equals("String") && field.Values.Count > 0)
                    { return element.TryFindResource("ValuesList_ExtraFieldTemplate") as DataTemplate; }
                    else if (field.FormatType != ExtraFieldFormatType.Text)
                    { return element.TryFindResource(field.FieldType.Name + "_" + field.FormatType.ToString() + "_ExtraFieldTemplate") as DataTemplate; }
                    else
                    { return element.TryFindResource(field.FieldType.Name + "_ExtraFieldTemplate") as DataTemplate; }
                }

            }

            return null;
        }
    }
}
