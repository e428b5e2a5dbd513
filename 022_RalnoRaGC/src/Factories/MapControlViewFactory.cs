/*
 * Creates the map control view for a MapControlViewModel, appends it to the view manager under
 * that view model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class MapControlViewFactory : ViewFactory
    {
        public MapControlViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Any other view model type fails at this cast.
            MapControlView xxx = new MapControlView((MapControlViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
