using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the ExtraTablesAndFieldsSettings table: the definitions (Data, as JSON) of
    /// the extra tables and fields that users add to a type. Visibility follows PermissionType as
    /// for filters and views: 0 everyone, 1 the owner (UserId), 2 the groups listed in
    /// AssetsGroupPermissions for the Guid.
    /// </summary>
    public class ExtraTablesAndFieldsSettingsProvider
    {
        private const string Columns = "T1.Guid, T1.Description, T1.UserId, T1.TypeName, T1.PermissionType, T1.Data, T1.AssetsType, T1.AllowInDocuments";

        private readonly DbUniversal _currentDb;

        public ExtraTablesAndFieldsSettingsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ExtraTablesAndFieldsSettingsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Returns null when no row has this Guid.
        /// </summary>
        public ExtraTablesAndFieldsSettings Get(string guid)
        {
            List<ExtraTablesAndFieldsSettings> list = Read("SELECT " + Columns + " FROM ExtraTablesAndFieldsSettings T1 WHERE T1.Guid = @p_guid;",
                _currentDb.CreateParameter("@p_guid", guid));
            return list.Count > 0 ? list[0] : null;
        }

        public List<ExtraTablesAndFieldsSettings> GetAll()
        {
            return Read("SELECT " + Columns + " FROM ExtraTablesAndFieldsSettings T1;");
        }

        /// <summary>
        /// The settings of one type and kind of asset (AssetsType as its number), for every user.
        /// </summary>
        public List<ExtraTablesAndFieldsSettings> GetAll(string typeName, int assetsType)
        {
            return Read("SELECT " + Columns + " FROM ExtraTablesAndFieldsSettings T1 WHERE T1.TypeName = @p_typeName AND T1.AssetsType = @p_assetsType;",
                _currentDb.CreateParameter("@p_typeName", typeName),
                _currentDb.CreateParameter("@p_assetsType", assetsType));
        }

        /// <summary>
        /// The settings of one type and kind of asset that the user (or the user's group) may see;
        /// with onlyInDocuments, only those allowed in documents.
        /// </summary>
        public List<ExtraTablesAndFieldsSettings> GetAll(string typeName, AssetsType assetsType, int userId, int groupId, bool onlyInDocuments)
        {
            string query = "SELECT " + Columns + " FROM ExtraTablesAndFieldsSettings AS T1 INNER JOIN " +
                           "(SELECT DISTINCT e.Guid FROM ExtraTablesAndFieldsSettings e LEFT JOIN AssetsGroupPermissions a ON e.Guid = a.Guid " +
                           " WHERE e.TypeName = @p_typeName AND e.AssetsType = @p_assetsType AND " +
                           " (e.PermissionType = 0 OR (e.PermissionType = 1 AND e.UserId = @p_userId) OR (e.PermissionType = 2 AND a.GroupId = @p_groupId))) AS G " +
                           "ON T1.Guid = G.Guid" + (onlyInDocuments ? " WHERE T1.AllowInDocuments = 1;" : ";");

            return Read(query,
                _currentDb.CreateParameter("@p_typeName", typeName),
                _currentDb.CreateParameter("@p_assetsType", (int)assetsType),
                _currentDb.CreateParameter("@p_userId", userId),
                _currentDb.CreateParameter("@p_groupId", groupId));
        }

        /// <summary>
        /// isNew picks INSERT or UPDATE. Returns false, after logging, when the command fails.
        /// </summary>
        public bool Save(ExtraTablesAndFieldsSettings entity, bool isNew)
        {
            string query = isNew
                ? "INSERT INTO ExtraTablesAndFieldsSettings (Guid, Description, UserId, TypeName, PermissionType, Data, AssetsType, AllowInDocuments) " +
                  "VALUES (@p_guid, @p_description, @p_userId, @p_typeName, @p_permissionType, @p_data, @p_assetsType, @p_allowInDocuments);"
                : "UPDATE ExtraTablesAndFieldsSettings SET Description = @p_description, UserId = @p_userId, TypeName = @p_typeName, " +
                  "PermissionType = @p_permissionType, Data = @p_data, AssetsType = @p_assetsType, AllowInDocuments = @p_allowInDocuments WHERE Guid = @p_guid;";

            try
            {
                _currentDb.ExecuteCommand(query, new DbParameter[]
                {
                    _currentDb.CreateParameter("@p_guid", entity.Guid),
                    _currentDb.CreateParameter("@p_description", entity.Description),
                    _currentDb.CreateParameter("@p_userId", entity.UserId),
                    _currentDb.CreateParameter("@p_typeName", entity.TypeName),
                    _currentDb.CreateParameter("@p_permissionType", entity.PermissionType),
                    _currentDb.CreateParameter("@p_data", entity.Data),
                    _currentDb.CreateParameter("@p_assetsType", (int)entity.AssetsType),
                    _currentDb.CreateParameter("@p_allowInDocuments", entity.AllowInDocuments)
                });
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool Delete(ExtraTablesAndFieldsSettings entity)
        {
            return Delete(entity.Guid);
        }

        /// <summary>
        /// Removes the setting and the group rows that share it.
        /// </summary>
        public bool Delete(string guid)
        {
            try
            {
                _currentDb.ExecuteCommand("DELETE FROM ExtraTablesAndFieldsSettings WHERE Guid = @p_guid; DELETE FROM AssetsGroupPermissions WHERE Guid = @p_guid;",
                    new DbParameter[] { _currentDb.CreateParameter("@p_guid", guid) });
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        private List<ExtraTablesAndFieldsSettings> Read(string query, params DbParameter[] parameters)
        {
            try
            {
                DataTable dt = _currentDb.GetDataTable(query, parameters);
                var list = new List<ExtraTablesAndFieldsSettings>();
                foreach (DataRow dr in dt.Rows)
                {
                    var entity = new ExtraTablesAndFieldsSettings();
                    entity.Guid = dr["Guid"].ToString();
                    if (!dr.IsNull("Description")) entity.Description = dr["Description"].ToString();
                    if (!dr.IsNull("UserId")) entity.UserId = Convert.ToInt32(dr["UserId"]);
                    if (!dr.IsNull("TypeName")) entity.TypeName = dr["TypeName"].ToString();
                    if (!dr.IsNull("PermissionType")) entity.PermissionType = Convert.ToInt32(dr["PermissionType"]);
                    if (!dr.IsNull("Data")) entity.Data = dr["Data"].ToString();
                    if (!dr.IsNull("AssetsType")) entity.AssetsType = (AssetsType)Convert.ToInt32(dr["AssetsType"]);
                    if (!dr.IsNull("AllowInDocuments")) entity.AllowInDocuments = Convert.ToBoolean(dr["AllowInDocuments"]);
                    list.Add(entity);
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
    }
}
