/*
 * Creates the item tax change schedule view for its view model, appends it to the view manager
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
    public class ItemTaxChangeScheduleViewFactory : ViewFactory
    {
        public ItemTaxChangeScheduleViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Passing another view model type throws here, before anything is appended.
            ItemTaxChangeScheduleView xxx = new ItemTaxChangeScheduleView((ItemTaxChangeScheduleViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
