using System;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The screen of a chart report: the ribbon's charts, the dashboard's chart widgets and the
    /// customer summary's charts. The chart's data is the report's; its look is the report's too.
    /// </summary>
    public class ChartReportViewModel : ReportViewModel
    {
        public ChartReportViewModel(Type reportType) : base(reportType)
        {
        }

        public ChartReportViewModel(ChartReport report) : base(report)
        {
        }

        public new ChartReport Model
        {
            get { return (ChartReport)base.Model; }
        }

        /// <summary>Shows the SQL the chart's data is read with.</summary>
        public void ShowSQLQueryText()
        {
            MessageDispatcher.Show(Model.GetQuery()?.Sql ?? string.Empty, Model.ChartName);
        }
    }
}
