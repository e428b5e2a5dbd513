/*
 * Creates the network map view for a NetworkMapViewModel, appends it to the view manager and
 * returns it.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class NetworkMapViewFactory : ViewFactory
    {
        public NetworkMapViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws for any other view model type.
            NetworkMapView xxx = new NetworkMapView((NetworkMapViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
