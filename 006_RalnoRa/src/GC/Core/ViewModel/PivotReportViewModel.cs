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

        /// <summary>A dynamic pivot report (the ribbon's BI group).</summary>
        public PivotReportViewModel(RalnoRa.GC.Reports.Model.DynamicReportData reportData) : base(reportData)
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
