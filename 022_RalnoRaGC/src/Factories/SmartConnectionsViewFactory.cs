/*
 * Creates a SmartConnectionsView for a SmartConnectionsViewModel, appends the view with its view
 * model to the view manager and returns it; other view model types throw at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class SmartConnectionsViewFactory : ViewFactory
    {
        public SmartConnectionsViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new SmartConnectionsView((SmartConnectionsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
