/*
 * Creates the item tax change view for an ItemTaxChangeViewModel, appends it to the view manager
 * under that view model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ItemTaxChangeViewFactory : ViewFactory
    {
        public ItemTaxChangeViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws for any other view model type.
            ItemTaxChangeView xxx = new ItemTaxChangeView((ItemTaxChangeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
