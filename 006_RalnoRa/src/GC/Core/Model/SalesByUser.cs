using RalnoRa.GC.Reports.ChartReports;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>The sales of the period by the user who made them (the dashboard's pie of sales by user).</summary>
    public class SalesByUser : TotalSalesBySalesmanChartReport
    {
    }
}
