using System;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The chart kinds of the pivot report's chart (PivotReportView): the chart type box lists them (each item's
    /// Tag is the series type) and GenerateDiagram makes the diagram that draws the pivot's series as that type,
    /// a pie on a simple diagram, the others on an XY diagram, with the point values shown or not.
    /// </summary>
    public static class ChartFactory
    {
        private static readonly Type[] SeriesTypes =
        {
            typeof(BarSideBySideSeries2D), typeof(BarStackedSeries2D), typeof(LineSeries2D), typeof(AreaSeries2D),
            typeof(PointSeries2D), typeof(PieSeries2D)
        };

        public static void InitComboBox(ComboBoxEdit comboBox)
        {
            comboBox.Items.Clear();
            foreach (Type type in SeriesTypes)
                comboBox.Items.Add(new ComboBoxEditItem { Content = type.Name.Replace("Series2D", string.Empty), Tag = type });
            comboBox.SelectedIndex = 0;
        }

        public static Diagram GenerateDiagram(Type seriesType, bool? showPointValues)
        {
            Series series = (Series)Activator.CreateInstance(seriesType);
            series.LabelsVisibility = showPointValues == true;
            Diagram diagram = typeof(PieSeries).IsAssignableFrom(seriesType) ? new SimpleDiagram2D() : (Diagram)new XYDiagram2D();
            diagram.SeriesTemplate = series;
            return diagram;
        }
    }
}
