/*
 * Builds a SalesZoneView for a SalesZoneViewModel, appends the view with its view model to the
 * view manager and returns it; the class has internal visibility, unlike most sibling factories.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    class SalesZoneViewFactory : ViewFactory
    {
        public SalesZoneViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new SalesZoneView((SalesZoneViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
