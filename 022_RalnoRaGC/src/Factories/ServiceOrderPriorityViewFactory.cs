/*
 * Creates a ServiceOrderPriorityView for a ServiceOrderPriorityViewModel, appends the view with
 * its view model to the view manager and returns it; other view model types throw at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class ServiceOrderPriorityViewFactory : ViewFactory
    {
        public ServiceOrderPriorityViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new ServiceOrderPriorityView((ServiceOrderPriorityViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
