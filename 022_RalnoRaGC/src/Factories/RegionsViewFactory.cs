/*
 * Creates the regions view for a RegionsViewModel, appends it to the view manager under that view
 * model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class RegionsViewFactory : ViewFactory
    {
        public RegionsViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Any other view model type throws at this cast.
            RegionsView xxx = new RegionsView((RegionsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
