using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Reports.Data
{
    /// <summary>
    /// The dynamic reports configured over an extra table (table ExtraTableReportConfig: ExtraTableGuid, DynamicReportGuid,
    /// TypeName of the extra table, ConfigData); the reports themselves are rows of DynamicReport.
    /// </summary>
    public class ExtraTableReportConfigProvider
    {
        private readonly DbUniversal _currentDb;

        public ExtraTableReportConfigProvider() : this(Db.CurrentDatabase)
        {
        }

        public ExtraTableReportConfigProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The reports configured for the extra table typeName; a configuration whose report is gone is skipped.</summary>
        public List<DynamicReportData> GetAllDynamicReportData(string typeName)
        {
            var reports = new DynamicReportProvider<DynamicReportData>(_currentDb);
            DataTable data = _currentDb.GetDataTable("SELECT DynamicReportGuid FROM ExtraTableReportConfig WHERE TypeName = @p_typeName;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_typeName", typeName) });
            return (data ?? new DataTable()).Rows.Cast<DataRow>().Select(row => reports.Get(row["DynamicReportGuid"].ToString())).Where(report => report != null).ToList();
        }
    }
}
