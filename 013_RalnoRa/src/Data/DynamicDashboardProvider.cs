using System;
using System.Data;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads a stored dashboard (table dynamicdashboard) by its Guid into the data type the caller
    /// names (IDynamicDashboardProviderData).
    /// </summary>
    public class DynamicDashboardProvider<T> where T : IDynamicDashboardProviderData, new()
    {
        private readonly DbUniversal _currentDb;

        public DynamicDashboardProvider() : this(Db.CurrentDatabase)
        {
        }

        public DynamicDashboardProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The dashboard, or the default (null) when none has the Guid.</summary>
        public T Get(Guid guid)
        {
            DataTable data = _currentDb.GetDataTable("SELECT Guid, Name, Description, DashboardConfig, UserId, AddToRibbon, PermissionType FROM dynamicdashboard WHERE Guid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", guid.ToString()) });
            if (data.Rows.Count == 0)
                return default(T);
            DataRow row = data.Rows[0];
            return new T
            {
                Guid = row["Guid"].ToString(),
                Name = row["Name"] as string,
                Description = row["Description"] as string,
                DashboardConfig = row["DashboardConfig"] as string,
                UserId = row.IsNull("UserId") ? 0 : Convert.ToInt32(row["UserId"]),
                AddToRibbon = !row.IsNull("AddToRibbon") && Convert.ToBoolean(row["AddToRibbon"]),
                PermissionType = row.IsNull("PermissionType") ? 0 : Convert.ToInt32(row["PermissionType"])
            };
        }
    }
}
