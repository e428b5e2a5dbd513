/*
 * Gives every item the DefaultColumnTemplate resource, searched from the container outward.
 */
using RalnoRa.Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RalnoRa.GC.Utils
{
    public class ColumnTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cast throws if the item is not a Column.
            Column col = (Column)item;

            // FindResource throws when no resource with that key is in scope.
            return (DataTemplate)((Control)container).FindResource("DefaultColumnTemplate");
        }
    }
}
