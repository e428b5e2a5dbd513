/*
 * Returns a WPF DataTemplate whose visual tree is a single DocIdentifierMenuItem bound to the
 * given view model, for use as custom menu item content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views.CustomControls;

namespace RalnoRa.GC.Factories
{
    [GenerateContextMenuFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DocIdentifierMenuItemViewFactory : CustomMenuItemViewFactory
    {
        public override object Create(ViewModelBase dataContext)
        {
            // FrameworkElementFactory describes the element instead of creating it; WPF creates a
            // DocIdentifierMenuItem each time the template is applied.
            FrameworkElementFactory element = new FrameworkElementFactory(typeof(DocIdentifierMenuItem));
            // Every element made from this template gets this same view model as its DataContext.
            element.SetValue(FrameworkElement.DataContextProperty, dataContext);
            return new DataTemplate() { VisualTree = element };
        }
    }
}
