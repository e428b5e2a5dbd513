/*
 * Stores and reads links between an asset, identified by a guid string, and user groups in the
 * AssetsGroupPermissions table, through one static database handle that starts as
 * Db.CurrentDatabase and can be replaced by SetDatabaseContext. Save inserts one row per call,
 * Delete removes every row for a guid, and GetGroups loads each linked group through
 * UserGroupProvider. Save and Delete log failures and return false, while GetGroups logs and
 * rethrows.
 */
using System.Web;
using System.Data;

using System;
using System.Collections.Generic;
using System.Data.Common;

using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public static class AssetsGroupsPermissionsProvider
    {
        /// <summary>
        /// The handle is static, so SetDatabaseContext changes the database for every later call
        /// from any caller.
        /// </summary>
        private static DbUniversal _currentDb = Db.CurrentDatabase;

        public static void SetDatabaseContext(DbUniversal context)
        {
            _currentDb = context;
        }

        public static bool Save(string guid, int groupId)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[2];
                // No existing row is checked first, so saving the same guid and group twice
                // inserts a second row unless the table itself rejects it.
                string sql = "INSERT INTO AssetsGroupPermissions (Guid, GroupId) VALUES(@p_guid, @p_groupId);";

                parameters[0] = _currentDb.CreateParameter("@p_guid", guid);
                parameters[1] = _currentDb.CreateParameter("@p_groupId", groupId);

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                return false;
            }
        }

        public static bool Delete(string guid)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[1];
                string sql = "DELETE FROM AssetsGroupPermissions WHERE Guid = @p_guid; ";
                parameters[0] = _currentDb.CreateParameter("@p_guid", guid);

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                return false;
            }
        }

        public static List<UserGroupBE> GetGroups(string guid)
        {
            List<UserGroupBE> groups = new List<UserGroupBE>();
            DataRow dr;
            DbParameter[] parameters = new DbParameter[1];

            string sql = "select * from assetsgrouppermissions where Guid = @p_guid;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_guid", guid);
 
                System.Data.DataTable dtAssets = _currentDb.GetDataTable(sql, parameters);

                for (int i = 0; i < dtAssets.Rows.Count; i++)
                {
                    dr = dtAssets.Rows[i];
                    int groupId = 0;

                    // A null GroupId leaves groupId at 0, and Get(0) is still called and its
                    // result added to the list.
                    if (!dr.IsNull("GroupId"))
                        groupId = Convert.ToInt32(dr["GroupId"].ToString());

                    UserGroupProvider ugProv = new UserGroupProvider(_currentDb);

                    groups.Add(ugProv.Get(groupId));
                }

                return groups;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
