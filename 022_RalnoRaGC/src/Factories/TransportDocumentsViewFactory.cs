/*
 * Builds a TransportDocumentsView for a TransportDocumentsViewModel, appends the view with its
 * view model to the view manager and returns it; a view model of another type throws at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class TransportDocumentsViewFactory : ViewFactory
    {
        public TransportDocumentsViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new TransportDocumentsView((TransportDocumentsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
