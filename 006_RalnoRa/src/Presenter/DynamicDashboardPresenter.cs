using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// The stored dashboards (table dynamicdashboard) the current user may see - everyone's, their
    /// own, their group's (AssetsGroupPermissions) - read, stored with their widgets and deleted.
    /// </summary>
    public class DynamicDashboardPresenter : PresenterBase<DynamicDashboardData>
    {
        private const string Columns = "d.Guid, d.Name, d.Description, d.DashboardConfig, d.UserId, d.AddToRibbon, d.PermissionType";

        public override List<DynamicDashboardData> GetEntityList(bool LoadFullData = false)
        {
            var user = SystemSettings.CurrentUser;
            return Read("SELECT " + Columns + " FROM dynamicdashboard d WHERE d.PermissionType = 0 OR d.PermissionType IS NULL OR (d.PermissionType = 1 AND d.UserId = @p_user) " +
                        "OR (d.PermissionType = 2 AND EXISTS (SELECT 1 FROM AssetsGroupPermissions p WHERE p.Guid = d.Guid AND p.GroupId = @p_group));",
                Db.CurrentDatabase.CreateParameter("@p_user", user.Id), Db.CurrentDatabase.CreateParameter("@p_group", user.GroupId));
        }

        public DynamicDashboardData Get(string guid)
        {
            var list = Read("SELECT " + Columns + " FROM dynamicdashboard d WHERE d.Guid = @p_guid;", Db.CurrentDatabase.CreateParameter("@p_guid", guid));
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>The widgets (Config) are written into DashboardConfig.</summary>
        public override bool Save(DynamicDashboardData value, bool isNew)
        {
            if (value.Config != null)
                value.DashboardConfig = JsonConvert.SerializeObject(value.Config, new DynamicDashboardConfigsConverter());
            var db = Db.CurrentDatabase;
            string sql = isNew
                ? "INSERT INTO dynamicdashboard (Guid, Name, Description, DashboardConfig, UserId, AddToRibbon, PermissionType) VALUES (@p_guid, @p_name, @p_description, @p_config, @p_user, @p_ribbon, @p_permission);"
                : "UPDATE dynamicdashboard SET Name = @p_name, Description = @p_description, DashboardConfig = @p_config, UserId = @p_user, AddToRibbon = @p_ribbon, PermissionType = @p_permission WHERE Guid = @p_guid;";
            return db.ExecuteCommand(sql, new IDbDataParameter[]
            {
                db.CreateParameter("@p_guid", value.Guid), db.CreateParameter("@p_name", value.Name), db.CreateParameter("@p_description", value.Description),
                db.CreateParameter("@p_config", value.DashboardConfig), db.CreateParameter("@p_user", value.UserId), db.CreateParameter("@p_ribbon", value.AddToRibbon),
                db.CreateParameter("@p_permission", value.PermissionType)
            }) > 0;
        }

        public override bool Delete(DynamicDashboardData value)
        {
            return Db.CurrentDatabase.ExecuteCommand("DELETE FROM dynamicdashboard WHERE Guid = @p_guid;", new IDbDataParameter[] { Db.CurrentDatabase.CreateParameter("@p_guid", value.Guid) }) > 0;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((DynamicDashboardData)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((DynamicDashboardData)value);
        }

        private static List<DynamicDashboardData> Read(string sql, params IDbDataParameter[] parameters)
        {
            var list = new List<DynamicDashboardData>();
            DataTable data = Db.CurrentDatabase.GetDataTable(sql, parameters);
            foreach (DataRow row in data.Rows)
            {
                list.Add(new DynamicDashboardData
                {
                    Guid = row["Guid"].ToString(), Name = row["Name"] as string, Description = row["Description"] as string, DashboardConfig = row["DashboardConfig"] as string,
                    UserId = row.IsNull("UserId") ? 0 : Convert.ToInt32(row["UserId"]), AddToRibbon = !row.IsNull("AddToRibbon") && Convert.ToBoolean(row["AddToRibbon"]),
                    PermissionType = row.IsNull("PermissionType") ? 0 : Convert.ToInt32(row["PermissionType"])
                });
            }
            return list;
        }
    }
}
