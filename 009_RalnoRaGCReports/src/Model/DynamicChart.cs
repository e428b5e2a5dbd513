using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Framework.Charts;
using RalnoRa.GC.Reports.Data;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>How a dynamic chart's series show their points: the label of each point and its number format.</summary>
    public class DynamicChartSeriesSettings
    {
        public MyPointView PointView { get; set; } = MyPointView.ArgumentAndValues;

        public MyNumericFormat ValueNumOptions { get; set; } = MyNumericFormat.General;
    }

    /// <summary>
    /// The design of a dynamic chart: the dynamic report it reads, the column of the arguments,
    /// of the values and (when the chart has several series) of the series, and its look.
    /// </summary>
    public class DynamicChartSettings : RalnoRa.Entities.IConfig
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string DynamicReportGuid { get; set; }

        public string Argument { get; set; }

        public string Value { get; set; }

        /// <summary>The column whose values name the series; none gives a single series.</summary>
        public string SerieMember { get; set; }

        [JsonIgnore]
        public bool HasSeriesMember => !string.IsNullOrEmpty(SerieMember);

        public DiagramType SelectedDiagram { get; set; } = DiagramType.XYDiagram2D;

        public SeriesType SelectedSeries { get; set; }

        public PaletteName SelectedPalette { get; set; }

        public string ChartTitle { get; set; }

        public bool ShowLegend { get; set; } = true;

        public bool ShowSeriesLegend { get; set; }

        public bool Animate { get; set; }

        public DynamicChartSeriesSettings SeriesSettings { get; set; } = new DynamicChartSeriesSettings();

        public DynamicChartSettings Clone()
        {
            return JsonConvert.DeserializeObject<DynamicChartSettings>(JsonConvert.SerializeObject(this));
        }

        /// <summary>Kept in Config under the chart's name (a user's own look of a chart), when stored there.</summary>
        [JsonIgnore]
        public string Id => "DynamicChart_" + Name;

        [JsonIgnore]
        public string SecondaryId => string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            JsonConvert.PopulateObject(objectString, this);
            return true;
        }
    }

    /// <summary>A dynamic chart as it is stored (table DynamicReport, of type DynamicChart): its name, owner and design.</summary>
    public class DynamicChartData : DynamicReportBase
    {
        public DynamicChartData()
        {
            ReportType = (int)GCReportType.DynamicChart;
        }

        public DynamicChartSettings SettingsEntity { get; set; } = new DynamicChartSettings();

        [JsonIgnore]
        public string SelectedDynamicReportGuid
        {
            get { return SettingsEntity.DynamicReportGuid; }
            set { SettingsEntity.DynamicReportGuid = value; }
        }

        /// <summary>The chart report made of it, as its screen last saved it.</summary>
        [JsonIgnore]
        public string ReportData { get; set; }
    }

    /// <summary>
    /// A dynamic chart as a chart report: the rows of its dynamic report, its argument and value
    /// columns as the chart's points (a multi-series chart is drawn from ChartReportViewModel).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DynamicChart : ChartReport
    {
        private readonly DynamicReportData _report;

        public DynamicChart() : this(new DynamicChartData())
        {
        }

        public DynamicChart(DynamicChartData data)
        {
            Data = data;
            _report = string.IsNullOrEmpty(data.SelectedDynamicReportGuid) ? null : new DynamicReportProvider<DynamicReportData>().Get(data.SelectedDynamicReportGuid);
            ParameterGroups.Clear();
            if (_report != null)
                ParameterGroups.AddRange(new DynamicReport(_report).ParameterGroups);
        }

        [JsonProperty]
        public DynamicChartData Data { get; }

        public override string Name => Data.Name ?? string.Empty;

        public override string ChartName => string.IsNullOrEmpty(Data.SettingsEntity.ChartTitle) ? Name : Data.SettingsEntity.ChartTitle;

        public override SeriesType SeriesType => Data.SettingsEntity.SelectedSeries;

        public override DiagramType DiagramType => Data.SettingsEntity.SelectedDiagram;

        /// <summary>The dynamic report's query, its argument and value columns read as the points.</summary>
        public override ReportQuery GetQuery()
        {
            ReportQuery query = _report?.Query ?? new ReportQuery { Sql = "SELECT '' AS Argument, 0 AS Value" };
            return new ReportQuery
            {
                Sql = _report == null ? query.Sql : "SELECT w.`" + Data.SettingsEntity.Argument + "` AS Argument, w.`" + Data.SettingsEntity.Value + "` AS Value FROM (" + query.FinalQuery.TrimEnd(' ', ';') + ") w",
                DataTableName = GetType().Name
            };
        }
    }
}
