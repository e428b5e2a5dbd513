using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Charts;
using RalnoRa.Framework;
using RalnoRa.Framework.Charts;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>A point of a chart: its argument (a month, a family, a customer...) and its value.</summary>
    public class ChartPointData
    {
        public string Argument { get; set; }

        [AmountCellTemplate]
        public decimal Value { get; set; }
    }

    /// <summary>A series of a chart: its points (Values) and the members its argument and value are read from.</summary>
    public class ChartSeries
    {
        public string DisplayName { get; set; }

        public string ArgumentDataMember { get; set; }

        public string ValueDataMember { get; set; }

        public object DataSource { get; set; }

        public List<object> Values { get; set; }
    }

    /// <summary>
    /// A report drawn as a chart (the dashboard's and the ribbon's charts): its query gives a point a row (Argument,
    /// Value) and the points are its one series; the chart's kind and look are the report's.
    /// </summary>
    public abstract class ChartReport : PeriodReportBase<ChartPointData>
    {
        public virtual string ChartName => Name;

        public bool ShowLegend { get; set; } = true;

        public bool ShowSeriesLabel { get; set; } = true;

        public bool Animated { get; set; }

        public bool Rotated { get; set; }

        public virtual DiagramType DiagramType => SeriesType == SeriesType.Pie || SeriesType == SeriesType.Donut ? DiagramType.SimpleDiagram2D : DiagramType.XYDiagram2D;

        public virtual SeriesType SeriesType => SeriesType.SideBySideBar;

        public PointView MyPointView { get; set; } = PointView.ArgumentAndValues;

        public NumericFormat MyNumericFormat { get; set; } = NumericFormat.Number;

        /// <summary>The member of a series' point the chart's arguments are read from.</summary>
        public virtual string ArgumentDataMember => nameof(ChartPointData.Argument);

        /// <summary>The member of a series' point the chart's values are read from.</summary>
        public virtual string ValueDataMember => nameof(ChartPointData.Value);

        /// <summary>The chart's series: the report's points.</summary>
        public virtual List<ChartSeries> Series
        {
            get
            {
                return new List<ChartSeries>
                {
                    new ChartSeries { DisplayName = Name, ArgumentDataMember = ArgumentDataMember, ValueDataMember = ValueDataMember, DataSource = Values, Values = Values.Cast<object>().ToList() }
                };
            }
        }

        public override void SetValues(IList values)
        {
            base.SetValues(values);
            RaisePropertyChanged(nameof(Series));
        }
    }

    /// <summary>
    /// A chart report shown beside its table (ShowChartTableView): picking a row tells the view (SelectedRowChanged),
    /// and the chart alone can be read again (RefreshChart).
    /// </summary>
    public abstract class ChartTableReport : ChartReport
    {
        private object _selectedItem;

        public event EventHandler ReportChartRefreshed;

        public event EventHandler SelectedRowChanged;

        public override object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                SelectedRowChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RefreshChart()
        {
            Refresh();
            ReportChartRefreshed?.Invoke(this, EventArgs.Empty);
        }
    }
}
