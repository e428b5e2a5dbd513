using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Derives from the item factory, so it inherits its preload override, which builds an item
    /// view rather than an attribute view.
    /// </summary>
    public class ItemAttributeViewFactory : ItemViewFactory
    {
        public ItemAttributeViewFactory(IViewManager manager)
            : base(manager) { }

        /// <summary>
        /// The view model must be an ItemAttributeViewModel or the cast throws.
        /// </summary>
        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            ItemAttributeView xxx = new ItemAttributeView((ItemAttributeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
