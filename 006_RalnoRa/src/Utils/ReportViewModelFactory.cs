using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.Utils
{
    /// <summary>The view model of a report shown in an entity's screen (the entity reports' factory makes them with it).</summary>
    public static class ReportViewModelFactory
    {
        public static ViewModelBase CreateReportViewModel(ReportBase report)
        {
            return new ReportViewModel(report);
        }
    }
}
