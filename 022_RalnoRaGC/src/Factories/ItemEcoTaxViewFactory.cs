/*
 * Creates the item eco-tax view for an ItemEcoTaxViewModel, appends it to the view manager and
 * returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ItemEcoTaxViewFactory : ViewFactory
    {
        public ItemEcoTaxViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Any other view model type fails at this cast.
            ItemEcoTaxView xxx = new ItemEcoTaxView((ItemEcoTaxViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
