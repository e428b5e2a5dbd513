using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Widgets
{
    /// <summary>A dashboard widget showing a chart report (ChartWidgetConfig).</summary>
    public class ChartWidget : GenericWidget
    {
        /// <summary>The chart palette (MyChart.PaletteName) of the dashboard's theme.</summary>
        public int Palette { get; set; }
    }

    /// <summary>A chart widget of the chart report T.</summary>
    public class ChartWidget<T> : ChartWidget
    {
        public ChartWidget(ChartWidgetConfig config)
        {
            Configuration = config;
        }
    }

    /// <summary>A dashboard widget showing a report's table (ReportWidgetConfig).</summary>
    public class ReportWidget : GenericWidget
    {
    }

    /// <summary>A dashboard widget showing a chart whose report parameters the widget keeps (ChartWithParamWidgetConfig).</summary>
    public class ChartWithParamWidget : GenericWidget
    {
        /// <summary>The chart palette (MyChart.PaletteName) of the dashboard's theme.</summary>
        public int Palette { get; set; }
    }

    /// <summary>A chart widget of the chart report (or dynamic chart) T.</summary>
    public class ChartWithParamWidget<T> : ChartWithParamWidget
    {
        public ChartWithParamWidget(ChartWithParamWidgetConfig config)
        {
            Configuration = config;
        }

        public T Model { get; set; }
    }

    /// <summary>A dashboard widget showing a report's table with the report parameters the widget keeps (ReportWithParamWidgetConfig).</summary>
    public class ReportWithParamWidget : GenericWidget
    {
    }

    /// <summary>A report widget of the report (or dynamic report) T.</summary>
    public class ReportWithParamWidget<T> : ReportWithParamWidget
    {
        public ReportWithParamWidget(ReportWithParamWidgetConfig config)
        {
            Configuration = config;
        }

        public T Model { get; set; }
    }
}
