/*
 * Builds an EntityChartReportView around a ChartReportViewModel and returns it straight to the
 * caller, without calling the ViewManager.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class EntityChartReportViewFactory : ViewFactory
    {
        public EntityChartReportViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type.
            EntityChartReportView view = new EntityChartReportView((ChartReportViewModel)ViewModel);
            return view;
        }
    }
}
