/*
 * Static factory methods that create chart diagrams and dashboard views. The three diagram methods
 * return new default instances, while the generic methods wrap a view model built from the given
 * Type and set a zero border.
 */
using System;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.Charts;
using static RalnoRa.Utils.Localization;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    public static class Diagrams
    {
        public static SimpleDiagram2D CreateSalesByUserDiagram()
        {
            return new SimpleDiagram2D();
        }

        public static XYDiagram2D CreateSalesByFamilyDiagram()
        {
            return new XYDiagram2D();
        }

        public static XYDiagram3D CreateSalesByHourDiagram()
        {
            return new XYDiagram3D();
        }

        /// <summary>
        /// Wraps a new ChartReportViewModel for the given type in a DashboardChartView with no
        /// border.
        /// </summary>
        public static DashboardChartView CreateGenericChartDiagram(Type type)
        {
            return new DashboardChartView(new ChartReportViewModel(type))
            {
                BorderThickness = new Thickness(0)
            };
        }

        /// <summary>
        /// Builds a ReportViewModel for the given type and passes true as the view's second
        /// constructor argument, with no border.
        /// </summary>
        public static DashboardReportView CreateGenericReportDiagram(Type type, bool autoGenerate = true)
        {
            return new DashboardReportView(new ReportViewModel(type), true)
            {
               BorderThickness = new Thickness(0)
            };
        }
    }
}
