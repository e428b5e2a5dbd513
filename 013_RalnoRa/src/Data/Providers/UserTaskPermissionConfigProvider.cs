using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The permissions of the users on the task resources (table usertaskpermission, one row per
    /// user and resource).
    /// </summary>
    public class UserTaskPermissionConfigProvider
    {
        private readonly DbUniversal _currentDb;

        public UserTaskPermissionConfigProvider() => _currentDb = Db.CurrentDatabase;

        public UserTaskPermissionConfigProvider(DbUniversal context) => _currentDb = context;

        public List<UserTaskPermissionConfig> GetAll()
        {
            List<UserTaskPermissionConfig> list = new List<UserTaskPermissionConfig>();
            DataTable table = _currentDb.GetDataTable("Select UserId, TaskResourceId, Permission From usertaskpermission;");
            if (table == null)
                return list;
            foreach (DataRow row in table.Rows)
            {
                list.Add(new UserTaskPermissionConfig
                {
                    UserId = Convert.ToInt32(row["UserId"]),
                    TaskResourceId = Convert.ToInt32(row["TaskResourceId"]),
                    Permission = (UserTaskPermission)Convert.ToInt32(row["Permission"])
                });
            }
            return list;
        }

        /// <summary>
        /// Writes each permission, replacing the one stored for the same user and resource; all of
        /// them or none.
        /// </summary>
        public void Save(IEnumerable<UserTaskPermissionConfig> configs)
        {
            _currentDb.StartTransaction();
            try
            {
                foreach (UserTaskPermissionConfig config in configs)
                {
                    IDbDataParameter[] parameters =
                    {
                        _currentDb.CreateParameter("@p_userId", config.UserId),
                        _currentDb.CreateParameter("@p_taskResourceId", config.TaskResourceId),
                        _currentDb.CreateParameter("@p_permission", (int)config.Permission)
                    };
                    _currentDb.ExecuteCommand("Delete From usertaskpermission Where UserId = @p_userId And TaskResourceId = @p_taskResourceId;", parameters);
                    _currentDb.ExecuteCommand("Insert Into usertaskpermission (UserId, TaskResourceId, Permission) Values (@p_userId, @p_taskResourceId, @p_permission);", parameters);
                }
                _currentDb.CommitTransaction();
            }
            catch (Exception e)
            {
                _currentDb.RollbackTransaction();
                Log.Write(e);
                throw;
            }
        }

        public void DeleteForResource(int taskResourceId)
        {
            _currentDb.ExecuteCommand("Delete From usertaskpermission Where TaskResourceId = @p_taskResourceId;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_taskResourceId", taskResourceId) });
        }
    }
}
