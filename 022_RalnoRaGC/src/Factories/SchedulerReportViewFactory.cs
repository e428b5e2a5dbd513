/*
 * Creates a SchedulerReportView from a SchedulerReportViewModel, appends the view together with
 * its view model to the view manager and returns it; other view model types throw at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class SchedulerReportViewFactory : ViewFactory
    {
        public SchedulerReportViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new SchedulerReportView((SchedulerReportViewModel)ViewModel);
           
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
