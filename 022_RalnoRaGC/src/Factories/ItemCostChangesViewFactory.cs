/*
 * Creates the item cost changes view for its view model, appends it to the view manager under that
 * view model and returns the view.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ItemCostChangesViewFactory : ViewFactory
    {
        public ItemCostChangesViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws InvalidCastException for any other view model type.
            ItemCostChangesView xxx = new ItemCostChangesView((ItemCostChangesViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
