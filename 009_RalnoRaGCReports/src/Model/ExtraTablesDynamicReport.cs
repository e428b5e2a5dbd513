using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A dynamic report over an extra table (GCReportType.ExtraTablesDynamicReport): a dynamic
    /// report kept in table DynamicReport like the others, and in ExtraTableReportConfig with the
    /// extra table (ExtraTableGuid, TypeName) it belongs to.
    /// </summary>
    public class ExtraTablesDynamicReport : DynamicReportData
    {
        public ExtraTablesDynamicReport()
        {
            ReportType = (int)GCReportType.ExtraTablesDynamicReport;
        }

        public string ExtraTableGuid { get; set; } = string.Empty;

        public string TypeName { get; set; }

        /// <summary>The report as stored (its JSON).</summary>
        [JsonIgnore]
        public string ReportData => JsonConvert.SerializeObject(this);
    }
}
