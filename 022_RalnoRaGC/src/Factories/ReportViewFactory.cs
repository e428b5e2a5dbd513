/*
 * Holds three factories, for plain, pivot and chart report views. Each creates its view from the
 * matching view model type and appends it to the view manager under that view model.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ReportViewFactory : ViewFactory
    {
        public ReportViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Only the plain report view takes the extra true argument at construction.
            ReportView xxx = new ReportView((ReportViewModel)ViewModel, true);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }

    /// <summary>
    /// Same steps as the plain report factory, built on PivotReportView and its view model.
    /// </summary>
    public class PivotReportViewFactory : ViewFactory
    {
        public PivotReportViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            PivotReportView xxx = new PivotReportView((PivotReportViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }


    /// <summary>
    /// Same steps again, for ChartReportView; a mismatched view model throws at the cast.
    /// </summary>
    public class ChartReportViewFactory : ViewFactory
    {
        public ChartReportViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            ChartReportView xxx = new ChartReportView((ChartReportViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
