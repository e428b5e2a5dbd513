/*
 * Builds a ChartTableReportView around a ChartTableReportViewModel and appends the pair to the
 * view manager before returning the view; any other view model type makes the cast throw
 * InvalidCastException.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class ChartTableReportViewFactory : ViewFactory
    {
        public ChartTableReportViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new ChartTableReportView((ChartTableReportViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
