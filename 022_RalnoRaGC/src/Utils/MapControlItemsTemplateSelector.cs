/*
 * Returns null for every item and container, so no template is chosen here.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Utils
{
    public class MapControlItemsTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }

    }


}
