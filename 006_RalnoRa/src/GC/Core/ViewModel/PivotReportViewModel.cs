using System;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The pivot grid screen of a report (ribbon pivot buttons, the welcome page's pivot links).</summary>
    public class PivotReportViewModel : ReportViewModel
    {
        private bool _chartSelectionOnly;

        public PivotReportViewModel(Type reportType) : base(reportType)
        {
        }

        /// <summary>The pivot's chart shows only the selected cells.</summary>
        public bool ChartSelectionOnly
        {
            get { return _chartSelectionOnly; }
            set { _chartSelectionOnly = value; RaisePropertyChanged(nameof(ChartSelectionOnly)); }
        }
    }
}
