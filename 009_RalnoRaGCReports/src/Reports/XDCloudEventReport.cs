using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    /// <summary>
    /// The events of the cloud synchronization in a period (table CloudEventLog, written by the
    /// core's CloudSyncService), newest first; opened from the cloud console.
    /// </summary>
    public class XDCloudEventReport : PeriodReportBase<CloudEventLog>
    {
        public override string Name => Language.Translate(14083);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT Id, EventType, EventCategory, Date, Message FROM CloudEventLog WHERE DATE(Date) BETWEEN @initialDate AND @finalDate ORDER BY Date DESC, Id DESC;",
                DataTableName = "CloudEventLog"
            };
        }
    }
}
