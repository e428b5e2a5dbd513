using System.Collections.Generic;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Printing
{
    /// <summary>
    /// The data a dashboard layout prints: the dashboard's report widgets, each one's rows.
    /// </summary>
    public class DashboardData
    {
        public string Name { get; set; }

        public List<ReportBase> ReportWidgets { get; set; }
    }
}
