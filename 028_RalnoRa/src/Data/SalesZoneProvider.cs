/*
 * Reads and writes SalesZone rows, each an integer Id with a name, a description and a default
 * salesman id, as the IEntityProvider<SalesZone> for that table. Get and GetAll share
 * GetFromDataRow to turn rows into entities, and Fill updates an entity the caller already holds.
 * On PostgreSQL, Save and Delete also pass the entity to ExtendableObjectDataProvider so its
 * extended fields follow the row: these are written after the main save and removed before the
 * main delete. Exists and GetNextId answer simple questions about the Ids in the table. Each
 * public method logs a failure and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    public class SalesZoneProvider : IEntityProvider<SalesZone>
    {

        #region Atributos
        /// <summary>
        /// Connection used for every query, taken from Db.CurrentDatabase unless a context is
        /// passed to the constructor.
        /// </summary>
        private DbUniversal _currentDb;
        #endregion

        #region Construtores
        public SalesZoneProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        public SalesZoneProvider(DbUniversal context)
        {
            this._currentDb = context;
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Returns the zone with this Id, or null when no row matches, because GetFromDataRow turns
        /// a null row into null.
        /// </summary>
        public SalesZone Get(string id)
        {
            DbParameter[] parameters = new DbParameter[1];
            SalesZone Entity = null;
            string query = @"SELECT 
                        Id, Name, Description, DefaultSalesmanId 
                FROM SalesZone WHERE 
		                Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                Entity = GetFromDataRow(_currentDb.GetDataRow(query, parameters));
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return Entity;
        }

        /// <summary>
        /// Returns every zone in the order the database yields them. The result is an empty list
        /// when the table is empty, and null only when GetDataTable returns null.
        /// </summary>
        public List<SalesZone> GetAll()
        {
            List<SalesZone> Entities = null;
            SalesZone Entity = null;
            string query = @"SELECT 
                        Id, Name, Description, DefaultSalesmanId 
                FROM SalesZone;";

            try
            {
                DataTable table = _currentDb.GetDataTable(query);
                if (table != null)
                {
                    Entities = new List<SalesZone>();
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        Entity = GetFromDataRow(table.Rows[i]);
                        Entities.Add(Entity);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return Entities;
        }
        #region Save
        /// <summary>
        /// Returns true on every path that completes; a failure is rethrown rather than returned as
        /// false.
        /// </summary>
        public bool Delete(SalesZone Entity)
        {
            DbParameter[] parameters = new DbParameter[1];
            string query = "DELETE FROM SalesZone WHERE Id = @p_id;";

            try
            {
                // Extended fields are removed first, while the zone row still exists. On other
                // database types only the row is deleted.
                if (_currentDb.DbType == DatabaseType.PostgreSQL)
                {
                    //caso a db seja NPgSql, remove os campos extendidos
                    ExtendableObjectDataProvider<SalesZone> xprovider = new ExtendableObjectDataProvider<SalesZone>(_currentDb);
                    xprovider.Delete(Entity);
                }

                parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);

                _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Runs INSERT when isNew is true and UPDATE otherwise. An UPDATE for an Id that is not
        /// stored changes nothing and still returns true. The Id is not generated here, so the
        /// caller must supply it, for example from GetNextId.
        /// </summary>
        public bool Save(SalesZone Entity, bool isNew)
        {
            DbParameter[] parameters = new DbParameter[4];
            string query = "";
            if (isNew)
            {
                query = @"INSERT INTO SalesZone
                    (Id, Name, Description, DefaultSalesmanId)
                    VALUES
                    (@p_id, @p_name, @p_description, @p_defaultSalesmanId);";
            }
            else
            {
                query = @"UPDATE SalesZone 
                  SET 
		                Name = @p_name, 
		                Description = @p_description,
		                DefaultSalesmanId = @p_defaultSalesmanId
                  WHERE Id = @p_id;";
            }

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                parameters[1] = _currentDb.CreateParameter("@p_name", Entity.Name);
                parameters[2] = _currentDb.CreateParameter("@p_description", Entity.Description);
                parameters[3] = _currentDb.CreateParameter("@p_defaultSalesmanId", Entity.DefaultSalesmanId);

                _currentDb.ExecuteCommand(query, parameters);

                // Extended fields are saved only after the zone row is written, and always with
                // isNew false, whether the zone itself was inserted or updated.
                if (_currentDb.DbType == DatabaseType.PostgreSQL)
                {
                    //caso a db seja NPgSql, adiciona os campos extendidos
                    ExtendableObjectDataProvider<SalesZone> xprovider = new ExtendableObjectDataProvider<SalesZone>(_currentDb);
                    xprovider.Save(Entity, false);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Overwrites Name, Description and DefaultSalesmanId on the entity with the values stored
        /// for Entity.Id. NULL columns and a missing row leave the entity's current values as they
        /// were.
        /// </summary>
        public void Fill(SalesZone Entity)
        {
            DbParameter[] parameters = new DbParameter[1];
            string query = @"SELECT 
                        Name, Description, DefaultSalesmanId 
                FROM SalesZone WHERE 
        		        Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                DataRow dr = _currentDb.GetDataRow(query, parameters);
                if (dr != null)
                {
                    if (!dr.IsNull("Name"))
                    {
                        Entity.Name = dr["Name"].ToString();
                    }
                    if (!dr.IsNull("Description"))
                    {
                        Entity.Description = dr["Description"].ToString();
                    }
                    if (!dr.IsNull("DefaultSalesmanId"))
                    {
                        Entity.DefaultSalesmanId = Convert.ToInt32(dr["DefaultSalesmanId"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        #region Métodos Privados
        /// <summary>
        /// Maps one row to a SalesZone, returning null for a null row. NULL columns keep the
        /// property defaults. Integer columns go through text, so a stored 12 is read as "12" and
        /// parsed back to 12.
        /// </summary>
        private SalesZone GetFromDataRow(DataRow dr)
        {
            SalesZone Entity = null;
            if (dr != null)
            {
                Entity = new SalesZone();
                if (!dr.IsNull("Id"))
                {
                    Entity.Id = Convert.ToInt32(dr["Id"].ToString());
                }
                if (!dr.IsNull("Name"))
                {
                    Entity.Name = dr["Name"].ToString();
                }
                if (!dr.IsNull("Description"))
                {
                    Entity.Description = dr["Description"].ToString();
                }
                if (!dr.IsNull("DefaultSalesmanId"))
                {
                    Entity.DefaultSalesmanId = Convert.ToInt32(dr["DefaultSalesmanId"].ToString());
                }
            }
            return Entity;
        }
        #endregion
        #endregion

        #region Queries
        /// <summary>
        /// True when at least one row has this Id; SELECT 1 returns no column data, only the
        /// presence of a row.
        /// </summary>
        public bool Exists(Int32 id)
        {
            DbParameter[] parameters = new DbParameter[1];
            bool result = false;
            string query = @"SELECT 
                        1
		                        FROM
                        SalesZone 
                    WHERE 
		                Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                DataTable table = _currentDb.GetDataTable(query, parameters);
                result = (table.Rows.Count > 0);

            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Next Id is the largest Id plus one, with 1 for an empty table; for example Ids 1, 2 and
        /// 5 give 6. Two callers reading at the same time can get the same value. COALESCE is standard
        /// syntax.
        /// </summary>
        public Int32 GetNextId()
        {
            Int32 _nextId = 0;
            string query = "select (COALESCE(Max(Id),0) + 1) as NextId from SalesZone;";

            try
            {
                // The aggregate always yields exactly one row, even for an empty table, so dr is
                // read without a null check.
                DataRow dr = _currentDb.GetDataRow(query);
                _nextId = Convert.ToInt32(dr["NextId"]);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
            return _nextId;
        }
        #endregion
    }
}
