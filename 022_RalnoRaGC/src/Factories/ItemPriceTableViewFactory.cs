/*
 * Creates the item price table view for its view model, appends it to the view manager under that
 * view model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ItemPriceTableViewFactory : ViewFactory
    {
        public ItemPriceTableViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws if another view model type is passed.
            ItemPriceTableView xxx = new ItemPriceTableView((ItemPriceTableViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx ;
        }
    }
}
