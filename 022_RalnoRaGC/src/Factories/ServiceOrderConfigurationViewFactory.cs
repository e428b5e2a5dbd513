/*
 * Builds a ServiceOrderConfigurationView for a ServiceOrderConfigurationViewModel, appends it
 * together with its view model to the view manager and returns it; a view model of another type
 * throws.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class ServiceOrderConfigurationViewFactory : ViewFactory
    {
        public ServiceOrderConfigurationViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new ServiceOrderConfigurationView((ServiceOrderConfigurationViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
