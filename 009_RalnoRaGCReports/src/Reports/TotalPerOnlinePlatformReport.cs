using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    /// <summary>The documents issued for each online platform's orders in a period and their total.</summary>
    [ClassTranslation(42192)]
    [ReportDataType(typeof(OnlinePlatformTotalData))]
    public class TotalPerOnlinePlatformReport : OnlinePlatformReportBase<OnlinePlatformTotalData>
    {
        public override string Name => Language.Translate(42192);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT " + Platform + " AS Platform, COUNT(*) AS Documents, SUM(h.Total) AS Total" + FromIssuedDocuments() +
                      " GROUP BY " + Platform + " ORDER BY Platform;",
                DataTableName = "TotalPerOnlinePlatform"
            };
        }
    }
}
