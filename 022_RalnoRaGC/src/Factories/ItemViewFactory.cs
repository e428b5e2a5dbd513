/*
 * Creates the item view for an item view model, either appended to the view manager for display or
 * handed to the manager's preload call.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ItemViewFactory : ViewFactory
    {
        public ItemViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            ItemView xxx = new ItemView((ItemViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }

        public override IView PreloadView(ViewModelBase ViewModel)
        {
            // Each preload builds a new view and passes it to PreloadView instead of AppendView.
            ItemView xxx = new ItemView((ItemViewModel)ViewModel);
            ViewManager.PreloadView(ViewModel, xxx);
            return xxx;
        }
    }
}
