/*
 * Reads and writes rows of the entitytypes table and maps each row onto an EntityTypes object.
 * Each instance works through one DbUniversal handle captured at construction. The single-row
 * readers and GetAll copy the same seven columns and skip NULLs, so a NULL column leaves that
 * property at its default. Save inserts or updates by Id, depending on the caller's flag. Most
 * methods log a failure and return null or false, but GetNextFreeEntityTypeId logs the error and
 * throws it again.
 */
namespace RalnoRa.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class EntityTypesProvider : IEntityProvider<EntityTypes>
    {
        /// <summary>
        /// Database handle used by every method. It is set by a constructor, and no method here
        /// assigns it again.
        /// </summary>
        private DbUniversal _currentDb;

        #region constructors

        public EntityTypesProvider()
        {
            // Takes whatever Db.CurrentDatabase holds at this moment. If that value changes later,
            // this instance keeps the handle it captured.
            _currentDb = Db.CurrentDatabase;
        }

        public EntityTypesProvider(DbUniversal context)
        {
            _currentDb = context;
        }
        #endregion

        #region IEntityProvider implementation

        /// <summary>
        /// Any exception is logged and gives null, including one raised while reading the returned
        /// row or parsing a column. A null result therefore does not tell the caller which of these
        /// cases happened.
        /// </summary>
        public EntityTypes Get(int id)
        {
            try
            {
                DataRow dr = _currentDb.GetDataRow("SELECT * FROM entitytypes WHERE ID = " + id);
                EntityTypes Entity = new EntityTypes();
                // Each column is copied only when it is not DBNull, so a NULL leaves the property
                // at 0, false or null. Numbers pass through ToString and Convert.ToInt32, so a
                // stored 5 and a stored "5" both give 5. Text that does not parse throws and ends
                // in the catch.
                if (!dr.IsNull("Id"))
                    Entity.Id = Convert.ToInt32(dr["Id"].ToString());
                if (!dr.IsNull("Description"))
                    Entity.Description = dr["Description"].ToString();
                if (!dr.IsNull("UseConfig"))
                    Entity.UseConfig = DbUtil.GetBoolean(_currentDb.DbType, dr["UseConfig"]);
                if (!dr.IsNull("Prefix"))
                    Entity.Prefix = dr["Prefix"].ToString();
                if (!dr.IsNull("StartingNumber"))
                    Entity.StartingNumber = Convert.ToInt32(dr["StartingNumber"].ToString());
                if (!dr.IsNull("Padding"))
                    Entity.Padding = Convert.ToInt32(dr["Padding"].ToString());
                if (!dr.IsNull("SensitiveLevel"))
                    Entity.SensitiveLevel = Convert.ToInt32(dr["SensitiveLevel"].ToString());

                return Entity;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        public EntityTypes Get(string id)
        {
            try
            {
                DbParameter[] sqlParam = new DbParameter[1];
                sqlParam[0] = _currentDb.CreateParameter("@p_id", id);

                DataRow dr = _currentDb.GetDataRow("SELECT * FROM entitytypes WHERE ID = @p_id", sqlParam);
                EntityTypes Entity = new EntityTypes();
                if (!dr.IsNull("Id"))
                    Entity.Id = Convert.ToInt32(dr["Id"].ToString());
                if (!dr.IsNull("Description"))
                    Entity.Description = dr["Description"].ToString();
                if (!dr.IsNull("UseConfig"))
                    Entity.UseConfig = DbUtil.GetBoolean(_currentDb.DbType, dr["UseConfig"]);
                if (!dr.IsNull("Prefix"))
                    Entity.Prefix = dr["Prefix"].ToString();
                if (!dr.IsNull("StartingNumber"))
                    Entity.StartingNumber = Convert.ToInt32(dr["StartingNumber"].ToString());
                if (!dr.IsNull("Padding"))
                    Entity.Padding = Convert.ToInt32(dr["Padding"].ToString());
                if (!dr.IsNull("SensitiveLevel"))
                    Entity.SensitiveLevel = Convert.ToInt32(dr["SensitiveLevel"].ToString());

                return Entity;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Finds a type by its exact Description. Unlike the two Get overloads, it checks the row
        /// for null, so a missing match gives null and nothing is logged. If several rows share the
        /// description, the row that GetDataRow returns is used.
        /// </summary>
        public EntityTypes GetByDescription(string description)
        {
            try
            {
                DbParameter[] sqlParam = new DbParameter[1];
                sqlParam[0] = _currentDb.CreateParameter("@p_description", description);

                DataRow dr = _currentDb.GetDataRow("SELECT * FROM entitytypes WHERE Description = @p_description", sqlParam);

                EntityTypes Entity = null;
                if (dr != null)
                {
                    Entity = new EntityTypes();
                    if (!dr.IsNull("Id"))
                        Entity.Id = Convert.ToInt32(dr["Id"].ToString());
                    if (!dr.IsNull("Description"))
                        Entity.Description = dr["Description"].ToString();
                    if (!dr.IsNull("UseConfig"))
                        Entity.UseConfig = DbUtil.GetBoolean(_currentDb.DbType, dr["UseConfig"]);
                    if (!dr.IsNull("Prefix"))
                        Entity.Prefix = dr["Prefix"].ToString();
                    if (!dr.IsNull("StartingNumber"))
                        Entity.StartingNumber = Convert.ToInt32(dr["StartingNumber"].ToString());
                    if (!dr.IsNull("Padding"))
                        Entity.Padding = Convert.ToInt32(dr["Padding"].ToString());
                    if (!dr.IsNull("SensitiveLevel"))
                        Entity.SensitiveLevel = Convert.ToInt32(dr["SensitiveLevel"].ToString());
                }
                return Entity;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Devolve os tipos de entidades configuradas na base de dados
        /// </summary>
        /// <returns></returns>
        public List<EntityTypes> GetAll()
        {
            try
            {
                DataTable dt = _currentDb.GetDataTable("SELECT * FROM entitytypes");
                // An empty table gives an empty list. Null comes back only when the query or the
                // mapping of some row throws, and then no partial list is returned.
                List<EntityTypes> entityTypes = new List<EntityTypes>();

                // Rows are mapped in the order the DataTable holds them. The query has no ORDER
                // BY, so the list follows no defined order.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];

                    EntityTypes entityType = new EntityTypes();
                    if (!dr.IsNull("Id"))
                        entityType.Id = Convert.ToInt32(dr["Id"].ToString());
                    if (!dr.IsNull("Description"))
                        entityType.Description = dr["Description"].ToString();
                    if (!dr.IsNull("UseConfig"))
                        entityType.UseConfig = DbUtil.GetBoolean(_currentDb.DbType, dr["UseConfig"]);
                    if (!dr.IsNull("Prefix"))
                        entityType.Prefix = dr["Prefix"].ToString();
                    if (!dr.IsNull("StartingNumber"))
                        entityType.StartingNumber = Convert.ToInt32(dr["StartingNumber"].ToString());
                    if (!dr.IsNull("Padding"))
                        entityType.Padding = Convert.ToInt32(dr["Padding"].ToString());
                    if (!dr.IsNull("SensitiveLevel"))
                        entityType.SensitiveLevel = Convert.ToInt32(dr["SensitiveLevel"].ToString());

                    entityTypes.Add(entityType);
                }

                return entityTypes;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Only Entity.Id is used; the other properties play no part. A null Entity throws inside
        /// the try, so the call is logged and returns false.
        /// </summary>
        public bool Delete(EntityTypes Entity)
        {
            DbParameter[] sqlParam = new DbParameter[1];
            string sql = "DELETE from entitytypes WHERE Id = @p_id;";

            try
            {
                sqlParam[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                _currentDb.ExecuteCommand(sql, sqlParam);
                // True only means ExecuteCommand returned without throwing. The number of rows
                // removed is not checked, so an Id with no row still returns true.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }


        public bool Delete(int id)
        {
            DbParameter[] sqlParam = new DbParameter[1];
            string sql = "DELETE from entitytypes WHERE Id = @p_id;";

            try
            {
                sqlParam[0] = _currentDb.CreateParameter("@p_id", id);
                _currentDb.ExecuteCommand(sql, sqlParam);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// isNew chooses an INSERT that includes Id, so the caller must set Id first.
        /// GetNextFreeEntityTypeId gives the largest Id plus one. Otherwise an UPDATE rewrites the
        /// other six columns of the row whose Id matches. Both branches bind the same seven
        /// parameters.
        /// </summary>
        public bool Save(EntityTypes Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    DbParameter[] sqlParam = new DbParameter[7];
                    string sql = "INSERT INTO entitytypes (Id, Description, UseConfig, Prefix, StartingNumber, Padding, SensitiveLevel) values(@p_id, @p_description, @p_useConfig, @p_prefix, @p_startingNumber, @p_padding, @p_sensitiveLevel);";

                    sqlParam[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    sqlParam[1] = _currentDb.CreateParameter("@p_description", Entity.Description);
                    sqlParam[2] = _currentDb.CreateParameter("@p_useConfig", Entity.UseConfig);
                    sqlParam[3] = _currentDb.CreateParameter("@p_prefix", Entity.Prefix);
                    sqlParam[4] = _currentDb.CreateParameter("@p_startingNumber", Entity.StartingNumber);
                    sqlParam[5] = _currentDb.CreateParameter("@p_padding", Entity.Padding);
                    // SensitiveLevel is a Bitwise on the object and is cast to int for the column.
                    sqlParam[6] = _currentDb.CreateParameter("@p_sensitiveLevel", (int)Entity.SensitiveLevel);

                    _currentDb.ExecuteCommand(sql, sqlParam);
                }
                else
                {
                    DbParameter[] sqlParam = new DbParameter[7];
                    string sql = "UPDATE entitytypes   SET        Description = @p_description, UseConfig = @p_useConfig, Prefix = @p_prefix, StartingNumber = @p_startingNumber, Padding = @p_padding, SensitiveLevel = @p_sensitiveLevel    WHERE         Id = @p_id;";

                    sqlParam[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    sqlParam[1] = _currentDb.CreateParameter("@p_description", Entity.Description);
                    sqlParam[2] = _currentDb.CreateParameter("@p_useConfig", Entity.UseConfig);
                    sqlParam[3] = _currentDb.CreateParameter("@p_prefix", Entity.Prefix);
                    sqlParam[4] = _currentDb.CreateParameter("@p_startingNumber", Entity.StartingNumber);
                    sqlParam[5] = _currentDb.CreateParameter("@p_padding", Entity.Padding);
                    sqlParam[6] = _currentDb.CreateParameter("@p_sensitiveLevel", (int)Entity.SensitiveLevel);

                    _currentDb.ExecuteCommand(sql, sqlParam);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        //Não é necessário pois não temos tabelas em baixo
        public void Fill(EntityTypes Entity)
        {
        }

        #endregion

        /// <summary>
        /// Returns the largest Id plus one. On an empty table MAX gives NULL and ifnull turns the
        /// result into 1. For Ids 0, 1 and 7 it returns 8.
        /// </summary>
        public int GetNextFreeEntityTypeId()
        {
            try
            {
                DataRow dr = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From entitytypes");

                int retVal;
                // If the counter text does not parse, TryParse leaves retVal at 0, and 0 is
                // returned.
                int.TryParse(dr[0].ToString(), out retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a map from each EntityKeyId in entitiestypes to the entity types joined to it,
        /// keyed by type Id. For rows (A, 0), (A, 1), (A, 0) and (B, 0), the result is A → {0, 1}
        /// and B → {0}. If anything throws, it returns null rather than a partial map.
        /// </summary>
        public Dictionary<string, Dictionary<int, EntityTypes>> GetDicEntityListTypes()
        {
            DbDataReader dr = null;
            // SELECT * over the join returns columns from both tables. Values are found by name
            // with GetOrdinal, so a column name that both tables share resolves to whichever
            // column GetOrdinal picks.
            string sql = "SELECT * FROM entitiestypes AS entities        INNER JOIN entitytypes AS entity             ON entities.EntityTypeId = entity.Id ";

            Dictionary<string, Dictionary<int, EntityTypes>> entityDic = new Dictionary<string, Dictionary<int, EntityTypes>>();

            try
            {
                using (dr = _currentDb.GetDataReader(sql))
                {
                    while (dr.Read())
                    {
                        EntityTypes et = new EntityTypes();

                        string entityKeyId = "";
                        // A NULL EntityKeyId falls back to the empty string, so those rows are
                        // grouped under the "" key.
                        int tempEntityKeyId = dr.GetOrdinal("EntityKeyId");
                        if (!dr.IsDBNull(tempEntityKeyId))
                            entityKeyId = dr.GetString(tempEntityKeyId);

                        int tempId = dr.GetOrdinal("Id");
                        // These reads use typed getters (GetInt32, GetString), while the DataRow
                        // readers convert through text. A column whose stored type differs
                        // therefore throws, and the whole call returns null.
                        if (!dr.IsDBNull(tempId))
                            et.Id = dr.GetInt32(tempId);

                        int tempDescription = dr.GetOrdinal("Description");
                        if (!dr.IsDBNull(tempDescription))
                            et.Description = dr.GetString(tempDescription);

                        int tempUseConfig = dr.GetOrdinal("UseConfig");
                        if (!dr.IsDBNull(tempUseConfig))
                            et.UseConfig = DbUtil.GetBoolean(_currentDb.DbType, dr.GetValue(tempUseConfig));

                        int tempPrefix = dr.GetOrdinal("Prefix");
                        if (!dr.IsDBNull(tempPrefix))
                            et.Prefix = dr.GetString(tempPrefix);

                        int tempStartingNumber = dr.GetOrdinal("StartingNumber");
                        if (!dr.IsDBNull(tempStartingNumber))
                            et.StartingNumber = dr.GetInt32(tempStartingNumber);

                        int tempPadding = dr.GetOrdinal("Padding");
                        if (!dr.IsDBNull(tempPadding))
                            et.Padding = dr.GetInt32(tempPadding);

                        int tempSensitiveLevel = dr.GetOrdinal("SensitiveLevel");
                        if (!dr.IsDBNull(tempSensitiveLevel))
                            et.SensitiveLevel = dr.GetInt32(tempSensitiveLevel);


                        // The first row seen for a key and type Id is kept. Later rows with the
                        // same pair are skipped, so they neither overwrite it nor make Add throw.
                        if (entityDic.ContainsKey(entityKeyId))
                        {
                            if (!entityDic[entityKeyId].ContainsKey(et.Id))
                            {
                                entityDic[entityKeyId].Add(et.Id, et);
                            }
                        }
                        else
                        {
                            Dictionary<int, EntityTypes> types = new Dictionary<int, EntityTypes>();

                            types.Add(et.Id, et);
                            entityDic.Add(entityKeyId, types);
                        }

                    }

                }
                return entityDic;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
            finally
            {
                // Closes the reader only if it is still open. Any error from closing is swallowed,
                // so it cannot replace the returned map or the logged exception.
                try
                {
                    if (dr != null && !dr.IsClosed)
                        dr.Close();
                }
                catch { }
            }
        }

    }
}
