/*
 * Creates the item units view for an ItemUnitsViewModel, appends it to the view manager under that
 * view model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ItemUnitsViewFactory : ViewFactory
    {
        public ItemUnitsViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Any other view model type throws InvalidCastException.
            ItemUnitsView xxx = new ItemUnitsView((ItemUnitsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
