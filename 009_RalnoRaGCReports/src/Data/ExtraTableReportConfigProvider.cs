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

        /// <summary>Every report configured over an extra table, with its table; one whose report is gone is skipped.</summary>
        public List<ExtraTablesDynamicReport> GetAll()
        {
            return Read("SELECT ExtraTableGuid, DynamicReportGuid, TypeName FROM ExtraTableReportConfig;");
        }

        public List<ExtraTablesDynamicReport> GetAll(string typeName)
        {
            return Read("SELECT ExtraTableGuid, DynamicReportGuid, TypeName FROM ExtraTableReportConfig WHERE TypeName = @p_typeName;",
                _currentDb.CreateParameter("@p_typeName", typeName));
        }

        /// <summary>Keeps the report's extra table (the report itself is saved by DynamicReportProvider).</summary>
        public bool Save(ExtraTablesDynamicReport value, bool isNew)
        {
            string sql = isNew
                ? "INSERT INTO ExtraTableReportConfig (ExtraTableGuid, DynamicReportGuid, TypeName) VALUES (@p_table, @p_report, @p_typeName);"
                : "UPDATE ExtraTableReportConfig SET ExtraTableGuid = @p_table, TypeName = @p_typeName WHERE DynamicReportGuid = @p_report;";
            return _currentDb.ExecuteCommand(sql, new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_table", value.ExtraTableGuid ?? string.Empty),
                _currentDb.CreateParameter("@p_report", value.Guid),
                _currentDb.CreateParameter("@p_typeName", value.TypeName)
            }) == 1;
        }

        /// <summary>Deletes the report and its configuration.</summary>
        public bool Delete(ExtraTablesDynamicReport value)
        {
            _currentDb.ExecuteCommand("DELETE FROM ExtraTableReportConfig WHERE DynamicReportGuid = @p_report;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_report", value.Guid) });
            return new DynamicReportProvider<ExtraTablesDynamicReport>(_currentDb).Delete(value);
        }

        private List<ExtraTablesDynamicReport> Read(string sql, params IDbDataParameter[] parameters)
        {
            var reports = new DynamicReportProvider<ExtraTablesDynamicReport>(_currentDb);
            var list = new List<ExtraTablesDynamicReport>();
            foreach (DataRow row in (_currentDb.GetDataTable(sql, parameters) ?? new DataTable()).Rows)
            {
                ExtraTablesDynamicReport report = reports.Get(row["DynamicReportGuid"].ToString());
                if (report == null)
                    continue;
                report.ExtraTableGuid = row["ExtraTableGuid"].ToString();
                report.TypeName = row["TypeName"] as string;
                list.Add(report);
            }
            return list;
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
