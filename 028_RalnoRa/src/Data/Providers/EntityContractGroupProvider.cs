/*
 * Reads and writes contract groups in the entitycontractgroup table through a DbUniversal handle
 * fixed at construction, either the current global database or one passed in. Get and GetAll map
 * rows to EntityContractGroup objects and read each column only when it is not null. Save picks
 * the private Insert or Update from the caller's isNew flag. Delete first asks EntityInUse whether
 * any entitycontract row still references the group. Database errors are logged and rethrown by
 * Get, GetAll, Delete, Save and EntityInUse, while Insert and Update rethrow without logging, so
 * through Save an error is logged once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class EntityContractGroupProvider
    {
        /// <summary>
        /// Every query runs on this handle, and the parameterless constructor keeps the object that
        /// Db.CurrentDatabase held at construction even if that property changes later.
        /// </summary>
        private DbUniversal _currentDb;

        public EntityContractGroupProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public EntityContractGroupProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public EntityContractGroup Get(int id)
        {
            EntityContractGroup _entity = null;
            DataRow r;

            var parms = new System.Data.Common.DbParameter[1];

            var query =
                @"
                    select 
	                    id, description 
	                    from entitycontractgroup
	                    where	
		                    id = @p_id;
            ";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", id);

                r = _currentDb.GetDataRow(query, parms);

                // A null row gives a null result, so callers must test for null rather than for an
                // empty entity.
                if (r != null)
                {
                    _entity = new EntityContractGroup();

                    // The query selects lowercase id and description, and DataRow lookup by name
                    // falls back to a case-insensitive match, so "Id" and "Description" still find
                    // them.
                    if (!r.IsNull("Id"))
                    {
                        // The value goes through its string form and must be integer text: "42"
                        // becomes 42, while other text throws FormatException, which is logged and
                        // rethrown below.
                        _entity.Id = Convert.ToInt32(r["Id"].ToString());
                    }
                    if (!r.IsNull("Description"))
                    {
                        _entity.Description = r["Description"].ToString();
                    }

                    return _entity;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public List<EntityContractGroup> GetAll()
        {
            try
            {
                List<EntityContractGroup> _entityList = new List<EntityContractGroup>();
                EntityContractGroup _entity = null;
                DataRow r = null;
                DataTable tbl = null;

                var query =
                    @"
                    select
	                    id, description
	                    from entitycontractgroup
                ";

                tbl = _currentDb.GetDataTable(query);

                // An empty table yields an empty list, never null, and because the query has no
                // ORDER BY, rows keep the order the database returns.
                for (int i = 0; i < tbl.Rows.Count; i++)
                {
                    _entity = new EntityContractGroup();
                    r = tbl.Rows[i];

                    if (!r.IsNull("Id"))
                    {
                        _entity.Id = Convert.ToInt32(r["Id"].ToString());
                    }
                    if (!r.IsNull("Description"))
                    {
                        _entity.Description = r["Description"].ToString();
                    }

                    _entityList.Add(_entity);
                }

                return _entityList;

            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                throw ex;
            }
        }

        public bool Delete(EntityContractGroup entity)
        {
            // The usage check runs before and outside the try, so for a group still in use no
            // delete is attempted and this exception is not logged here.
            if (EntityInUse(entity))
            {
                throw new Exception("O Grupo de Contrato está em utilização, não é possível eliminar");
            }

            var parms = new System.Data.Common.DbParameter[1];

            var query =
                @"
                delete from entitycontractgroup where id = @p_id;
            ";

            bool isOk;
            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", entity.Id);

                _currentDb.ExecuteCommand(query, parms);

                isOk = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            // Every failure throws, so callers get true or an exception and never false.
            return isOk;
        }

        public int Save(EntityContractGroup Entity, bool isNew)
        {
            try
            {
                // Only the caller's flag chooses between Insert and Update; nothing here checks
                // whether the id already exists.
                if (isNew)
                {
                    return this.Insert(Entity);
                }
                else
                {
                    return this.Update(Entity);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        private int Insert(EntityContractGroup entity)
        {
            var parms = new System.Data.Common.DbParameter[2];
            var query =
                @"
                insert into entitycontractgroup (id, description )
                values (@p_id, @p_description);
            ";

            int result;

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                parms[1] = _currentDb.CreateParameter("@p_description", entity.Description);

                _currentDb.ExecuteCommand(query, parms);

                // The id is written from the entity, so the caller must supply it, and the value
                // returned is that same id rather than one made by the database.
                result = entity.Id;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        private int Update(EntityContractGroup entity)
        {
            var parms = new System.Data.Common.DbParameter[2];
            var query =
                    @"
                    update entitycontractgroup
	                    set
		                    description = @p_description
	                    where
		                    id = @p_id;
                    ";

            int result;

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                parms[1] = _currentDb.CreateParameter("@p_description", entity.Description);

                // Unlike Insert, this returns whatever ExecuteCommand returns, not the entity id.
                result = _currentDb.ExecuteCommand(query, parms);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        public bool EntityInUse(EntityContractGroup entity)
        {
            var parms = new System.Data.Common.DbParameter[1];
            DataRow r = null;

            var query =
                @"
                    select 
	                    count(id) countid
	                    from entitycontract 
	                    where
		                    contractgroupid = @p_contractGroupId
            ";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_contractGroupId", entity.Id);

                r = _currentDb.GetDataRow(query, parms);

                // True only for a count above zero, so 3 gives true and 0 gives false, and a
                // missing row or null count is treated as unused.
                if (r != null && !r.IsNull("countid") && Convert.ToInt32(r["countid"].ToString()) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
