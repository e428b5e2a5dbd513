using RalnoRa.GC.Reports.ChartReports;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>The sales of the period by the items' family (the dashboard's stacked bars of sales by family).</summary>
    public class SalesByFamily : TotalSalesByFamilyChartReport
    {
    }
}
