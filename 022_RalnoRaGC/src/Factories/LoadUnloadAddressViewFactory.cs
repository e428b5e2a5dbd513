/*
 * Creates the load and unload address view for its view model, appends it to the view manager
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
    public class LoadUnloadAddressViewFactory : ViewFactory
    {
        public LoadUnloadAddressViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Another view model type throws at this cast.
            LoadUnloadAddressView xxx = new LoadUnloadAddressView((LoadUnloadAddressViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
