using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The screen of a chart report: the ribbon's charts, the dashboard's chart widgets and the
    /// customer summary's charts. The chart's data is the report's; its look is the report's too.
    /// </summary>
    public class ChartReportViewModel : ReportViewModel
    {
        /// <summary>The CRM's chart panel with no chart chosen: the customer's sales by month.</summary>
        public ChartReportViewModel() : this(typeof(RalnoRa.GC.Reports.ChartReports.TotalSalesByMonthForCustomerChartReport))
        {
        }

        /// <summary>The dynamic chart stored under this guid.</summary>
        public ChartReportViewModel(string reportGuid)
            : this(new RalnoRa.Presenter.DynamicChartPresenter().Get(reportGuid) ?? new DynamicChartData { Guid = reportGuid, Name = reportGuid })
        {
        }

        public ChartReportViewModel(Type reportType) : base(reportType)
        {
        }

        public ChartReportViewModel(ChartReport report) : base(report)
        {
        }

        /// <summary>A dynamic chart: its series are read from its dynamic report's rows when it is refreshed.</summary>
        public ChartReportViewModel(DynamicChartData chart) : base(new DynamicChart(chart))
        {
            ChartSettings = chart.SettingsEntity.Clone();
            Model.ReportRefreshed += (s, e) => LoadDynamicSeries();
        }

        public bool IsDynamicChart => Model is DynamicChart;

        public bool IsDrillDownChart => false;

        /// <summary>The rows a dynamic chart is drawn from.</summary>
        public DataTable ChartDataSource { get; private set; }

        /// <summary>A dynamic chart's series: one, or one for each value of its series column.</summary>
        public List<ChartSeries> ChartSeries { get; private set; } = new List<ChartSeries>();

        public DynamicChartSettings ChartSettings { get; private set; }

        private void LoadDynamicSeries()
        {
            var chart = (DynamicChart)Model;
            DynamicReportData report = new DynamicReportProvider<DynamicReportData>().Get(chart.Data.SelectedDynamicReportGuid);
            if (report == null)
                return;
            ChartDataSource = ReportDataProvider.GetInstance().ExecuteQuery(report.Query, chart.ParameterGroups);
            ChartSeries = ChartSettings.HasSeriesMember
                ? ChartDataSource.AsEnumerable().GroupBy(r => Convert.ToString(r[ChartSettings.SerieMember])).Select(g => new ChartSeries
                {
                    DisplayName = g.Key, ArgumentDataMember = ChartSettings.Argument, ValueDataMember = ChartSettings.Value, DataSource = g.CopyToDataTable()
                }).ToList()
                : new List<ChartSeries> { new ChartSeries { DisplayName = ChartSettings.Argument, ArgumentDataMember = ChartSettings.Argument, ValueDataMember = ChartSettings.Value, DataSource = ChartDataSource } };
            RaisePropertyChanged(nameof(ChartSeries));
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
