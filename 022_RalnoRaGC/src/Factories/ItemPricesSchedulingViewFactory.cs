/*
 * Creates the item prices scheduling view for its view model, appends it to the view manager under
 * that view model and returns the view.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ItemPricesSchedulingViewFactory : ViewFactory
    {
        public ItemPricesSchedulingViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws InvalidCastException for any other view model type.
            ItemPricesSchedulingView xxx = new ItemPricesSchedulingView((ItemPricesSchedulingViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
