using RalnoRa.GC.Reports.ChartReports;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>The sales of the period by the hour of the day they were closed in (the dashboard's 3D area of sales by hour).</summary>
    public class SalesByHour : DocumentsChartReport
    {
        public override string Name => Language.Translate(44063);

        protected override string Argument => HourOf("v.CloseDate");
    }
}
