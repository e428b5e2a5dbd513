using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Widgets
{
    /// <summary>The data of a report widget of a cloud dashboard: its record and the report it shows.</summary>
    public class CloudWidgetBase
    {
        public ICloudWidget Record { get; set; }

        public ReportBase Report { get; set; }
    }
}
