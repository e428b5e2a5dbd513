/*
 * Creates the about view for its view model, appends it to the view manager under that view model
 * and returns it.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class AboutViewFactory : ViewFactory
    {
        public AboutViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // With an as cast, a view model of another type reaches the view as null instead of
            // throwing.
            var xxx = new AboutView(ViewModel as AboutViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
