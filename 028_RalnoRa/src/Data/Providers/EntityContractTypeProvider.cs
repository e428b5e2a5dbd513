/*
 * Reads and writes contract types in the EntityContractType table through a DbUniversal context.
 * Get and GetAll map columns the same way, casting stored integers to the periodicity and contract
 * service enums. Save sends new records to Insert, which writes the Id the caller supplies, and
 * others to Update. Delete first calls EntityInUse, which counts contracts referencing the type,
 * and refuses to delete while any exist. Failures are rethrown after logging, except in Insert and
 * Update, which rethrow without logging and rely on Save to log.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Npgsql;
using NpgsqlTypes;

using System.Data;
using System.Data.Common;
using System.Net.Sockets;

using RalnoRa.Data;
using RalnoRa.Entities;

using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class EntityContractTypeProvider
    {
        /// <summary>
        /// All statements run on this context; the default constructor reads Db.CurrentDatabase
        /// once.
        /// </summary>
        DbUniversal _currentDb;

        public EntityContractTypeProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        /// <summary>
        /// Build an entityProvider with a given context. Should be the same as the entity
        /// </summary>
        public EntityContractTypeProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Returns null when no row has this id; database errors are logged and rethrown rather
        /// than turned into null.
        /// </summary>
        public EntityContractType Get(int id)
        {
            EntityContractType result = null;
            DataRow dr;

            string stmt = @"
                    select
	                    id, description, renewable, periodicity, contracttype
	                    from EntityContractType
	                    where
		                    id = @p_id;
            ";

            DbParameter[] parameters = new DbParameter[1];

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                dr = _currentDb.GetDataRow(stmt, parameters);

                if (dr != null)
                {
                    result = new EntityContractType();

                    if (!dr.IsNull("Id"))
                    {
                        result.Id = Convert.ToInt32(dr["Id"].ToString());
                    }

                    if (!dr.IsNull("Description"))
                    {
                        result.Description = dr["Description"].ToString();
                    }

                    if (!dr.IsNull("Description"))
                    {
                        result.Description = dr["Description"].ToString();
                    }

                    if (!dr.IsNull("Renewable"))
                    {
                        result.Renewable = RalnoRa.Data.DbUtil.GetBoolean(dr["Renewable"]);
                    }

                    if (!dr.IsNull("Periodicity"))
                    {
                        // The enum cast accepts any integer, so a stored value with no matching
                        // enum member gives an undefined enum value instead of an error.
                        result.Periodicity = (Utils.SimplePeriodicityType)Convert.ToInt32(dr["periodicity"].ToString());
                    }

                    if (!dr.IsNull("ContractType"))
                    {
                        result.ContractType = (Utils.ContractServiceType)Convert.ToInt32(dr["ContractType"].ToString());
                    }

                    return result;
                }

                return null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns every contract type in database order; an empty table gives an empty list.
        /// </summary>
        public List<EntityContractType> GetAll()
        {
            List<EntityContractType> result;

            try
            {
                EntityContractType item = null;
                DataTable dt = null;
                DataRow dr = null;

                result = new List<EntityContractType>();

                String stmt = @"
                    select
	                    id, description, renewable, periodicity, contracttype
	                    from EntityContractType
                ";

                // A null table makes the Rows access below throw, which is logged as text and
                // rethrown.
                dt = _currentDb.GetDataTable(stmt);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    item = new EntityContractType();

                    dr = dt.Rows[i];

                    if (!dr.IsNull("Id"))
                    {
                        item.Id = Convert.ToInt32(dr["Id"].ToString());
                    }

                    if (!dr.IsNull("Description"))
                    {
                        item.Description = dr["Description"].ToString();
                    }

                    if (!dr.IsNull("Renewable"))
                    {
                        item.Renewable = RalnoRa.Data.DbUtil.GetBoolean(dr["Renewable"]);
                    }

                    if (!dr.IsNull("Periodicity"))
                    {
                        item.Periodicity = (Utils.SimplePeriodicityType)Convert.ToInt32(dr["periodicity"].ToString());
                    }

                    if (!dr.IsNull("ContractType"))
                    {
                        item.ContractType = (Utils.ContractServiceType)Convert.ToInt32(dr["ContractType"].ToString());
                    }

                    result.Add(item);
                }
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Returns true or throws. EntityInUse runs before the try block, so its failures are
        /// logged inside EntityInUse rather than here.
        /// </summary>
        public bool Delete(EntityContractType entity)
        {
            // The in-use check throws before any delete statement is built or run, so a referenced
            // type is left untouched.
            if (EntityInUse(entity))
            {
                throw new Exception("O tipo de contrato está em utilização, não é possível eliminar.");
            }

            DbParameter[] parameters = new DbParameter[1];

            string stmt = @"
                delete from entitycontracttype where id = @p_id;
            ";

            bool result;
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", entity.Id);

                _currentDb.ExecuteCommand(stmt, parameters);

                result = true;
            }
            catch (Exception e)
            {
                RalnoRa.Utils.Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Returns the Id written by Insert or the ExecuteCommand result from Update, so the
        /// meaning of the value depends on isNew.
        /// </summary>
        public int Save(EntityContractType Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    return Insert(Entity);
                }
                else
                {
                    return Update(Entity);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// No Id is generated here: the caller's entity.Id is inserted as given and also returned.
        /// </summary>
        int Insert(EntityContractType entity)
        {
            DbParameter[] parameters = new DbParameter[5];

            string stmt = @"
                insert into EntityContractType (id, description , renewable, periodicity, contracttype)
                values (@p_id, @p_description, @p_renewable, @p_periodicity, @p_contracttype);
            ";

            int result;
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                parameters[1] = _currentDb.CreateParameter("@p_description", entity.Description);
                parameters[2] = _currentDb.CreateParameter("@p_renewable", entity.Renewable);
                // Both enums are stored as their integer values, which Get and GetAll cast back.
                parameters[3] = _currentDb.CreateParameter("@p_periodicity", (int)entity.Periodicity);
                parameters[4] = _currentDb.CreateParameter("@p_contracttype", (int)entity.ContractType);

                _currentDb.ExecuteCommand(stmt, parameters);

                result = entity.Id;
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;

        }

        /// <summary>
        /// Updates the row found by entity.Id; the Id itself is not in the SET list and never
        /// changes.
        /// </summary>
        int Update(EntityContractType entity)
        {
            DbParameter[] parameters = new DbParameter[5];

            String stmt = @"
                    update EntityContractType
	                    set
		                    description = @p_description,
		                    renewable = @p_renewable,
		                    periodicity = @p_periodicity,
                            contracttype = @p_contracttype
	                    where
		                    id = @p_id;
                    ";

            int result;

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                parameters[1] = _currentDb.CreateParameter("@p_description", entity.Description);
                parameters[2] = _currentDb.CreateParameter("@p_renewable", entity.Renewable);
                parameters[3] = _currentDb.CreateParameter("@p_periodicity", (int)entity.Periodicity);
                parameters[4] = _currentDb.CreateParameter("@p_contracttype", (int)entity.ContractType);

                // The return value is whatever ExecuteCommand reports for this statement, passed
                // back through Save.
                result = _currentDb.ExecuteCommand(stmt, parameters);
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }

        /// <summary>
        /// True only when at least one entitycontract row has this contracttypeid; e.g. two such
        /// contracts give a count of 2 and true, none give 0 and false.
        /// </summary>
        public bool EntityInUse(EntityContractType entity)
        {
            DbParameter[] parameters = new DbParameter[1];

            DataRow dr = null;

            string stmt = @"
                    select 
	                    count(id) countid
	                    from entitycontract 
	                    where
		                    contracttypeid = @p_contractTypeId
            ";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_contractTypeId", entity.Id);

                dr = _currentDb.GetDataRow(stmt, parameters);

                // A missing row or a null count is treated as not in use.
                if (dr != null && !dr.IsNull("countid") && Convert.ToInt32(dr["countid"].ToString()) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }
    }
}
