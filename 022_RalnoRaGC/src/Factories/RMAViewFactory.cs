/*
 * Creates an RMAView for an RMAViewModel, appends it with its view model to the view manager and
 * returns it; other view model types throw at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class RMAViewFactory : ViewFactory
    {
        public RMAViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new RMAView((RMAViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
