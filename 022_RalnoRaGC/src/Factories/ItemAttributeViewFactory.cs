using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Keeps the base preload, which builds no view, as the item factory's would build an item
    /// view rather than an attribute view.
    /// </summary>
    public class ItemAttributeViewFactory : ViewFactory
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
