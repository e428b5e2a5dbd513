/*
 * Builds a ServiceOrderAssistanceTypeView from a ServiceOrderAssistanceTypeViewModel, appends the
 * view and its view model to the view manager and returns the view; other view model types throw
 * at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class ServiceOrderAssistanceTypeViewFactory : ViewFactory
    {
        public ServiceOrderAssistanceTypeViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new ServiceOrderAssistanceTypeView((ServiceOrderAssistanceTypeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
