using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Data
{
    /// <summary>
    /// Reads and writes the dynamic reports of table DynamicReport: Guid, name, description, type, owner and
    /// visibility in columns, the report itself (T) as JSON in ReportData. Visibility follows PermissionType as for
    /// the other shared settings: 0 everyone, 1 the owner (UserId), 2 the groups in AssetsGroupPermissions.
    /// </summary>
    public class DynamicReportProvider<T> where T : DynamicReportBase
    {
        private const string Columns = "T1.Guid, T1.Name, T1.Description, T1.ReportType, T1.ReportData, T1.UserId, T1.PermissionType";
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private readonly DbUniversal _currentDb;

        public DynamicReportProvider() : this(Db.CurrentDatabase)
        {
        }

        public DynamicReportProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public T Get(string guid)
        {
            return Read("SELECT " + Columns + " FROM DynamicReport T1 WHERE T1.Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid)).FirstOrDefault();
        }

        /// <summary>The reports of one type, whoever may see them.</summary>
        public List<T> GetAll(int reportType)
        {
            return Read("SELECT " + Columns + " FROM DynamicReport T1 WHERE T1.ReportType = @p_reportType;", _currentDb.CreateParameter("@p_reportType", reportType));
        }

        /// <summary>The reports of one type that the user (or the user's group) may see.</summary>
        public List<T> GetAll(int reportType, int userId, int groupId)
        {
            return Read("SELECT " + Columns + " FROM DynamicReport T1 WHERE T1.ReportType = @p_reportType AND (T1.PermissionType = 0 OR T1.PermissionType IS NULL" +
                        " OR (T1.PermissionType = 1 AND T1.UserId = @p_userId)" +
                        " OR (T1.PermissionType = 2 AND EXISTS (SELECT 1 FROM AssetsGroupPermissions a WHERE a.Guid = T1.Guid AND a.GroupId = @p_groupId)));",
                _currentDb.CreateParameter("@p_reportType", reportType), _currentDb.CreateParameter("@p_userId", userId), _currentDb.CreateParameter("@p_groupId", groupId));
        }

        /// <summary>isNew picks INSERT or UPDATE.</summary>
        public bool Save(T value, bool isNew)
        {
            string sql = isNew
                ? "INSERT INTO DynamicReport (Guid, Name, Description, ReportType, ReportData, UserId, PermissionType) VALUES (@p_guid, @p_name, @p_description, @p_reportType, @p_reportData, @p_userId, @p_permissionType);"
                : "UPDATE DynamicReport SET Name = @p_name, Description = @p_description, ReportType = @p_reportType, ReportData = @p_reportData, UserId = @p_userId, PermissionType = @p_permissionType WHERE Guid = @p_guid;";
            return _currentDb.ExecuteCommand(sql, new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_guid", value.Guid),
                _currentDb.CreateParameter("@p_name", value.Name ?? string.Empty),
                _currentDb.CreateParameter("@p_description", value.Description ?? string.Empty),
                _currentDb.CreateParameter("@p_reportType", value.ReportType),
                _currentDb.CreateParameter("@p_reportData", JsonConvert.SerializeObject(value, Settings)),
                _currentDb.CreateParameter("@p_userId", value.UserId),
                _currentDb.CreateParameter("@p_permissionType", value.PermissionType)
            }) == 1;
        }

        public bool Delete(T value)
        {
            return _currentDb.ExecuteCommand("DELETE FROM DynamicReport WHERE Guid = @p_guid;", new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", value.Guid) }) == 1;
        }

        /// <summary>The objects that use the report (table DynamicReportReference), by their Guid, with their kind.</summary>
        public Dictionary<string, GCReportType> GetReportReferences(string guid)
        {
            DataTable data = _currentDb.GetDataTable("SELECT ReferenceGuid, ReportType FROM DynamicReportReference WHERE DynamicReportGuid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", guid) });
            var references = new Dictionary<string, GCReportType>();
            foreach (DataRow row in (data ?? new DataTable()).Rows)
                references[row["ReferenceGuid"].ToString()] = (GCReportType)Convert.ToInt32(row["ReportType"]);
            return references;
        }

        private List<T> Read(string sql, params IDbDataParameter[] parameters)
        {
            var list = new List<T>();
            DataTable data = _currentDb.GetDataTable(sql, parameters);
            foreach (DataRow row in (data ?? new DataTable()).Rows)
            {
                string json = row["ReportData"] as string;
                T report = string.IsNullOrEmpty(json) ? (T)Activator.CreateInstance(typeof(T)) : JsonConvert.DeserializeObject<T>(json, Settings);
                report.Guid = row["Guid"].ToString();
                report.Name = row["Name"] as string;
                report.Description = row["Description"] as string;
                report.ReportType = row.IsNull("ReportType") ? 0 : Convert.ToInt32(row["ReportType"]);
                report.UserId = row.IsNull("UserId") ? 0 : Convert.ToInt32(row["UserId"]);
                report.PermissionType = row.IsNull("PermissionType") ? 0 : Convert.ToInt32(row["PermissionType"]);
                list.Add(report);
            }
            return list;
        }
    }

    /// <summary>The entity types that the parameters and fields of a dynamic report name (table DynamicReportTypes).</summary>
    public class DynamicReportTypesProvider
    {
        private readonly DbUniversal _currentDb;

        public DynamicReportTypesProvider() : this(Db.CurrentDatabase)
        {
        }

        public DynamicReportTypesProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public bool Save(string guid, string typeName)
        {
            return _currentDb.ExecuteCommand("INSERT INTO DynamicReportTypes (Guid, TypeName) VALUES (@p_guid, @p_typeName);",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", guid), _currentDb.CreateParameter("@p_typeName", typeName) }) == 1;
        }

        public void Delete(string guid)
        {
            _currentDb.ExecuteCommand("DELETE FROM DynamicReportTypes WHERE Guid = @p_guid;", new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", guid) });
        }
    }
}
