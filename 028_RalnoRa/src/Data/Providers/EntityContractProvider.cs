/*
 * Loads, saves and deletes contract records in the entitycontract table, and works out hour
 * balances from the intervention rows linked to each contract. Every query runs through the one
 * DbUniversal held in _currentDb. The write paths start, commit or roll back a transaction on that
 * object, so callers sharing it also share its transaction. Read paths turn each row into an
 * EntityContract, find its entity in the in-memory GlobalVars.GlobalListEntity and load its group
 * and type through their own providers, and they throw when any of those is missing. When the
 * database type is MYSQL, each read and write also goes through ExtendableObjectDataProvider for
 * the contract's extended data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Data access for contracts; an instance holds no cached rows, only the database object it
    /// talks to.
    /// </summary>
    public class EntityContractProvider
    {
        /// <summary>
        /// Every query, parameter and transaction call in this class goes through this object, and
        /// so does the MYSQL check that gates the extended-data calls.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Binds to whatever Db.CurrentDatabase holds at construction time; a later change to
        /// Db.CurrentDatabase does not reach an existing instance.
        /// </summary>
        public EntityContractProvider()
        {
            _currentDb=Db.CurrentDatabase;
        }

        /// <summary>
        /// Use this overload to run inside a caller's DbUniversal, for example to share a
        /// transaction that is already open on it.
        /// </summary>
        public EntityContractProvider(DbUniversal context)
        {
            _currentDb = context;
            
        }

        /// <summary>
        /// Returns the contract with this id, or null when GetDataRow finds no row. Any row it does
        /// find must resolve fully, or the method throws.
        /// </summary>
        public EntityContract Get(int id)
        {   
            try
            {
                DataRow dr;
                EntityContract entity = null;
                // Only @p_id is bound, so the array holds one slot.
                DbParameter[] parms=new DbParameter[1];
                const string query = @"
                select
	                id, entityKeyId, contractGroupId, contractTypeId, 
	                contractValue, startDate, endDate, observation, 
                    contractValueRp, TotalHours, UsedHours, AvailableHours, covenantid,
                    contractCostValue, canceled
	                from entitycontract
	                where
		                id = @p_id;
            ";
                parms[0] = _currentDb.CreateParameter("@p_id", id);
                dr=_currentDb.GetDataRow(query,parms);

                // A null row means no contract has this id; entity stays null and is returned as
                // it is.
                if (dr != null)
                {
                    entity = new EntityContract();

                    // Column names are looked up without regard to case when unambiguous, so "Id"
                    // matches the selected id column. A null id leaves Id at the EntityContract
                    // default.
                    if (!dr.IsNull("Id"))
                    {
                        entity.Id = Convert.ToInt32(dr["Id"].ToString());
                    }

                    Entity _entity = null;
                    // Entity keys are compared in upper case on both sides, so "ab1" in the row
                    // matches an entity whose KeyId is "AB1". The lookup uses the global list in
                    // memory, not a join.
                    _entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.ToUpper() == dr["EntityKeyId"].ToString().ToUpper());

                    // A contract whose entity key is not in the global list cannot be loaded at
                    // all; this throws, and the catch below logs and rethrows it.
                    if (_entity == null)
                    {
                        throw new Exception("invalid entity");
                    }

                    entity.ContractEntity = _entity;

                    // The group and type providers get the same _currentDb, so their lookups run
                    // on this instance's connection.
                    EntityContractGroupProvider entityContractGroupProvider = new EntityContractGroupProvider(_currentDb);

                    EntityContractGroup _entityContractGroup = null;
                    // Convert.ToInt32 on the text of the column; a null contractGroupId gives an
                    // empty string, and that fails to convert, so the load throws.
                    _entityContractGroup = entityContractGroupProvider.Get(Convert.ToInt32(dr["contractGroupId"].ToString()));

                    if (_entityContractGroup == null)
                    {
                        throw new Exception("invalid group");
                    }

                    entity.ContractGroup = _entityContractGroup;

                    EntityContractTypeProvider entityContractTypeProvider = new EntityContractTypeProvider(_currentDb);

                    EntityContractType _entityContractType = null;
                    _entityContractType = entityContractTypeProvider.Get(Convert.ToInt32(dr["contractTypeId"].ToString()));

                    if (_entityContractType == null)
                    {
                        throw new Exception("invalid type");
                    }

                    entity.ContractType = _entityContractType;

                    // A null numeric column reaches StringToDecimal as an empty string, because
                    // DBNull.ToString() returns an empty string.
                    entity.ContractValue = StringUtils.StringToDecimal(dr["contractValue"].ToString());
                    entity.ContractValueRP = StringUtils.StringToDecimal(dr["contractValueRp"].ToString());
                    entity.ContractCostValue = StringUtils.StringToDecimal(dr["contractCostValue"].ToString());
                    
                    entity.TotalHours = StringUtils.StringToDecimal(dr["TotalHours"].ToString());
                    entity.UsedHours = StringUtils.StringToDecimal(dr["UsedHours"].ToString());
                    entity.AvailableHours = StringUtils.StringToDecimal(dr["AvailableHours"].ToString());

                    // Convert.ToDateTime throws InvalidCastException on DBNull, so a contract with
                    // a null start or end date cannot be loaded.
                    entity.StartDate = Convert.ToDateTime(dr["startDate"]);
                    entity.EndDate = Convert.ToDateTime(dr["enddate"]);
                    entity.Observation = dr["Observation"].ToString();
                    // A null or empty covenantid maps to Guid.Empty. Any other text must be a
                    // well-formed GUID, or Guid.Parse throws FormatException.
                    if (string.IsNullOrEmpty(dr["CovenantId"].ToString()))
                    {
                        entity.CovenantId = Guid.Empty;
                    }
                    else
                    {
                        entity.CovenantId = Guid.Parse(dr["CovenantId"].ToString());
                    }

                    entity.Canceled = DbUtil.GetBoolean(dr["canceled"]);

                    // Extended data is filled only on MYSQL; on other database types the entity
                    // comes back with the mapped columns alone.
                    if (_currentDb.DbType == DbTypes.MYSQL)
                    {
                        new ExtendableObjectDataProvider<EntityContract>(_currentDb).Fill(ref entity);
                    }
                }

                return entity;
                
            }
            catch (Exception ex)
            {
                // Every failure is logged here before it reaches the caller, including the invalid
                // entity, group and type exceptions thrown above.
                Log.Write(ex);
                throw ex;
            }

            
        }


        /// <summary>
        /// True when at least one entitycontract row has this id. The int is formatted straight
        /// into the SQL text, so no parameter is needed.
        /// </summary>
        public bool Exists(int id)
        {
            string query = string.Format("Select count(*) from entitycontract where id={0};",id); 
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand(query))>0;
        }

        /// <summary>
        /// Loads every contract. One row whose entity, group or type fails to resolve aborts the
        /// whole call, and no partial list is returned.
        /// </summary>
        public List<EntityContract> GetAll()
        {   
            try
            {
                Entity _entity = null;
                // Unlike Get, these providers are built with their parameterless constructors and
                // are not handed _currentDb.
                EntityContractGroupProvider entityContractGroupProvider = new EntityContractGroupProvider();

                EntityContractGroup _entityContractGroup = null;

                EntityContractTypeProvider entityContractTypeProvider = new EntityContractTypeProvider();
                EntityContractType _entityContractType = null;

                List<EntityContract> entityList = new List<EntityContract>();
                EntityContract entity = null;
                DataTable dataTable = null;
                const string query = @"
                    select
	                    id, entityKeyId, contractGroupId, contractTypeId, 
	                    contractValue, startDate, endDate, observation,
                        contractValueRp, TotalHours, UsedHours, AvailableHours, covenantid, contractCostValue,
                        canceled
	                    from entitycontract
                ";
                dataTable = _currentDb.GetDataTable(query);

                // Each row goes through the same mapping as in Get, with the same exceptions for
                // bad references, null dates and malformed covenant ids.
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    entity=new EntityContract();
                    DataRow dr = dataTable.Rows[i];

                    if (!dr.IsNull("Id"))
                    {
                        entity.Id = Convert.ToInt32(dr["Id"].ToString());
                    }

                    // _entity and the other lookup variables are reused on each pass; each is
                    // reassigned before use, so no value carries over from one row to the next.
                    _entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.ToUpper() == dr["EntityKeyId"].ToString().ToUpper());
                    if (_entity == null)
                    {
                        throw new Exception("invalid entity");
                    }
                    entity.ContractEntity = _entity;

                    _entityContractGroup = entityContractGroupProvider.Get(Convert.ToInt32(dr["contractGroupId"].ToString()));
                    if (_entityContractGroup == null)
                    {
                        throw new Exception("invalid group");
                    }
                    entity.ContractGroup = _entityContractGroup;

                    _entityContractType = entityContractTypeProvider.Get(Convert.ToInt32(dr["contractTypeId"].ToString()));

                    if (_entityContractType == null)
                    {
                        throw new Exception("invalid type");
                    }

                    entity.ContractType = _entityContractType;

                    entity.ContractValue = StringUtils.StringToDecimal(dr["contractValue"].ToString());
                    entity.ContractValueRP = StringUtils.StringToDecimal(dr["contractValueRp"].ToString());
                    entity.ContractCostValue = StringUtils.StringToDecimal(dr["contractCostValue"].ToString());
                    entity.TotalHours = StringUtils.StringToDecimal(dr["TotalHours"].ToString());
                    entity.UsedHours = StringUtils.StringToDecimal(dr["UsedHours"].ToString());
                    entity.AvailableHours = StringUtils.StringToDecimal(dr["AvailableHours"].ToString());

                    entity.StartDate = Convert.ToDateTime(dr["startDate"]);
                    entity.EndDate = Convert.ToDateTime(dr["enddate"]);
                    entity.Observation = dr["Observation"].ToString();

                    if (string.IsNullOrEmpty(dr["CovenantId"].ToString()))
                    {
                        entity.CovenantId = Guid.Empty;
                    }
                    else
                    {
                        entity.CovenantId = Guid.Parse(dr["CovenantId"].ToString());
                    }

                    entity.Canceled = DbUtil.GetBoolean(dr["canceled"]);

                    entityList.Add(entity);
                }

                // Extended data is filled for the whole list in one FillAll call after all rows
                // are mapped, not row by row.
                if (_currentDb.DbType == DbTypes.MYSQL)
                {
                    new ExtendableObjectDataProvider<EntityContract>(_currentDb).FillAll(entityList);
                }

                return entityList;
            }
            catch (Exception ex)
            {
                // Logs the full exception text, while Get passes the exception object itself to
                // Log.Write.
                Log.Write(ex.ToString());
                throw ex;

            }
        }


        /// <summary>
        /// Deletes the contract row and, on MYSQL, its extended data, inside one transaction. It
        /// returns true on success and never returns false; a failure rolls back and throws.
        /// </summary>
        public bool Delete(EntityContract entity)
        {
            DbParameter[] parms = new DbParameter[1];
            string query = "delete from entitycontract where id = @p_id;";

            try
            {
               
                // The transaction is started on _currentDb itself, so any other provider sharing
                // this DbUniversal runs inside it until the commit or rollback.
                _currentDb.StartTransaction();

                parms[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                _currentDb.ExecuteCommand(query, parms);

                // The main row is deleted first, then the extended data. Both happen before the
                // commit, so a failure in either one undoes both.
                if (_currentDb.DbType == DbTypes.MYSQL)
                {
                    new ExtendableObjectDataProvider<EntityContract>(_currentDb).Delete(entity);
                }

                _currentDb.CommitTransaction();

                
                return true;
                
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sends the contract to Insert or Update. The returned int means different things: on
        /// insert it is the contract's own Id, on update it is the value ExecuteCommand returns for
        /// the update.
        /// </summary>
        public int Save(EntityContract Entity, bool isNew)
        {
            try
            {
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

                // Insert and Update roll back and rethrow without logging, so this is where their
                // failures are logged.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes a new row using the Id already set on the entity; the table's id is not generated
        /// here, so the caller must assign it first.
        /// </summary>
        private int Insert(EntityContract entity)
        {
            // Started before the try block, so a failure in StartTransaction itself is not rolled
            // back by the catch below.
            _currentDb.StartTransaction();
            // Fifteen parameters, one for each column in the insert list.
            DbParameter[] parm = new DbParameter[15];
            const string query = @"
                insert into entitycontract
                (
	                id, entityKeyId, contractGroupId, contractTypeId, 
	                contractValue, startDate, endDate, observation, 
                    contractValueRp, TotalHours, UsedHours, AvailableHours, 
                    covenantid, contractCostValue, canceled
                )
                values
                (
	                @p_id, @p_entityKeyId, @p_contractGroupId, @p_contractTypeId,
	                @p_contractValue, @p_startDate, @p_endDate, @p_observation,
                    @p_contractValueRp, @p_totalHours, @p_usedHours, @p_availableHours, 
                    @p_covenantid, @p_contractCostValue, @p_canceled
                );
            ";

            try
            {
                parm[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                // ContractEntity, ContractGroup and ContractType must be set; the query stores
                // only their key or id, not the objects themselves.
                parm[1] = _currentDb.CreateParameter("@p_entityKeyId", entity.ContractEntity.KeyId);
                parm[2] = _currentDb.CreateParameter("@p_contractGroupId", entity.ContractGroup.Id);
                parm[3] = _currentDb.CreateParameter("@p_contractTypeId", entity.ContractType.Id);
                parm[4] = _currentDb.CreateParameter("@p_contractValue", entity.ContractValue);
                parm[5] = _currentDb.CreateParameter("@p_startdate", entity.StartDate);
                parm[6] = _currentDb.CreateParameter("@p_enddate", entity.EndDate);
                parm[7] = _currentDb.CreateParameter("@p_observation", entity.Observation);
                parm[8] = _currentDb.CreateParameter("@p_contractValueRp", entity.ContractValueRP);
                parm[9] = _currentDb.CreateParameter("@p_totalHours", entity.TotalHours);
                parm[10] = _currentDb.CreateParameter("@p_usedHours", entity.UsedHours);
                parm[11] = _currentDb.CreateParameter("@p_availableHours", entity.AvailableHours);
                // Guid.Empty, which the readers produce for a null covenantid, is written back as
                // a GUID value, not as null.
                parm[12] = _currentDb.CreateParameter("@p_covenantId", entity.CovenantId);
                parm[13] = _currentDb.CreateParameter("@p_contractCostValue", entity.ContractCostValue);
                parm[14] = _currentDb.CreateParameter("@p_canceled", entity.Canceled);

                _currentDb.ExecuteCommand(query, parm);

                // On MYSQL the extended data is saved after the main row is inserted, inside the
                // same transaction.
                if (_currentDb.DbType == DbTypes.MYSQL)
                {
                    new ExtendableObjectDataProvider<EntityContract>(_currentDb).Save(entity, false);
                }

                _currentDb.CommitTransaction();

                // Returns the Id that the caller supplied, not a value read back from the
                // database.
                return entity.Id;
            }
            catch (Exception ex)
            {

                _currentDb.RollbackTransaction();
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every stored column of the row matching entity.Id inside one transaction and
        /// returns the value ExecuteCommand gives back.
        /// </summary>
        private int Update(EntityContract entity)
        {
            _currentDb.StartTransaction();
            DbParameter[] parm = new DbParameter[15];
            const string query = @"
                update entitycontract
	                set
		                entityKeyId = @p_entityKeyId,
		                contractGroupId = @p_contractGroupId,
		                contractTypeId = @p_contractTypeId,
		                contractValue = @p_contractValue,
		                startDate = @p_startDate,
		                endDate = @p_endDate,
		                observation = @p_observation,
                        contractValueRp = @p_contractValueRp, 
                        TotalHours = @p_totalHours, 
                        UsedHours = @p_usedHours, 
                        AvailableHours = @p_availableHours, 
                        covenantid = @p_covenantid,
                        contractCostValue = @p_contractCostValue,
                        canceled = @p_canceled
	                where
		                id = @p_id;
                    ";

            try
            {
                // @p_id is used only in the WHERE clause, so the id itself is never changed by
                // this update.
                parm[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                parm[1] = _currentDb.CreateParameter("@p_entityKeyId", entity.ContractEntity.KeyId);
                parm[2] = _currentDb.CreateParameter("@p_contractGroupId", entity.ContractGroup.Id);
                parm[3] = _currentDb.CreateParameter("@p_contractTypeId", entity.ContractType.Id);
                parm[4] = _currentDb.CreateParameter("@p_contractValue", entity.ContractValue);
                parm[5] = _currentDb.CreateParameter("@p_startdate", entity.StartDate);
                parm[6] = _currentDb.CreateParameter("@p_enddate", entity.EndDate);
                parm[7] = _currentDb.CreateParameter("@p_observation", entity.Observation);
                parm[8] = _currentDb.CreateParameter("@p_contractValueRp", entity.ContractValueRP);
                parm[9] = _currentDb.CreateParameter("@p_totalHours", entity.TotalHours);
                parm[10] = _currentDb.CreateParameter("@p_usedHours", entity.UsedHours);
                parm[11] = _currentDb.CreateParameter("@p_availableHours", entity.AvailableHours);
                parm[12] = _currentDb.CreateParameter("@p_covenantId", entity.CovenantId);
                parm[13] = _currentDb.CreateParameter("@p_contractCostValue", entity.ContractCostValue);
                parm[14] = _currentDb.CreateParameter("@p_canceled", entity.Canceled);

                // Here the extended data is saved before the main update runs; both are under the
                // same transaction, so a failure in either one rolls back both.
                if (_currentDb.DbType == DbTypes.MYSQL)
                {
                    new ExtendableObjectDataProvider<EntityContract>(_currentDb).Save(entity, false);
                }
                
                // When no row has this id, the update changes nothing and does not throw; the
                // caller sees whatever ExecuteCommand returns for that case.
                var rows=_currentDb.ExecuteCommand(query, parm);
                _currentDb.CommitTransaction();

                return rows;
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                throw ex;
            }
        }

        /// <summary>
        /// Returns the contracts for one entity key; the result is empty, not null, when none
        /// match.
        /// </summary>
        public List<EntityContract> GetByEntityKeyId(string EntityKeyId)
        {   
            try
            {
                DbParameter[] parm = new DbParameter[1];
                Entity _entity = null;
                EntityContractGroupProvider entityContractGroupProvider = new EntityContractGroupProvider();

                EntityContractGroup _entityContractGroup = null;

                EntityContractTypeProvider entityContractTypeProvider = new EntityContractTypeProvider();
                EntityContractType _entityContractType = null;

                List<EntityContract> entityList = new List<EntityContract>();
                EntityContract entity = null;
                DataTable dataTable = null;
                const string query = @"
                    select
	                    id, entityKeyId, contractGroupId, contractTypeId, 
	                    contractValue, startDate, endDate, observation,
                        contractValueRp, TotalHours, UsedHours, AvailableHours, covenantid, contractCostValue,
                        canceled
	                    from entitycontract
                        where
                            entityKeyId = @p_entityKeyId
                ";
                // The key is matched in SQL with =, so case sensitivity depends on the database
                // collation, while the entity lookup in memory below ignores case.
                parm[0] = _currentDb.CreateParameter("@p_entityKeyId",EntityKeyId);
                // Like GetAll, this mapping uses providers built without _currentDb, and a single
                // bad row throws for the whole call.
                dataTable = _currentDb.GetDataTable(query,parm);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    entity = new EntityContract();
                    DataRow dr = dataTable.Rows[i];

                    if (!dr.IsNull("Id"))
                    {
                        entity.Id = Convert.ToInt32(dr["Id"].ToString());
                    }

                    _entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.ToUpper() == dr["EntityKeyId"].ToString().ToUpper());

                    if (_entity == null)
                    {
                        throw new Exception("invalid entity");
                    }

                    entity.ContractEntity = _entity;
                    _entityContractGroup = entityContractGroupProvider.Get(Convert.ToInt32(dr["contractGroupId"].ToString()));

                    if (_entityContractGroup == null)
                    {
                        throw new Exception("invalid group");
                    }

                    entity.ContractGroup = _entityContractGroup;
                    _entityContractType = entityContractTypeProvider.Get(Convert.ToInt32(dr["contractTypeId"].ToString()));

                    if (_entityContractType == null)
                    {
                        throw new Exception("invalid type");
                    }

                    entity.ContractType = _entityContractType;

                    entity.ContractValue = StringUtils.StringToDecimal(dr["contractValue"].ToString());
                    entity.ContractValueRP = StringUtils.StringToDecimal(dr["contractValueRp"].ToString());
                    entity.ContractCostValue = StringUtils.StringToDecimal(dr["contractCostValue"].ToString());
                    entity.TotalHours = StringUtils.StringToDecimal(dr["TotalHours"].ToString());
                    entity.UsedHours = StringUtils.StringToDecimal(dr["UsedHours"].ToString());
                    entity.AvailableHours = StringUtils.StringToDecimal(dr["AvailableHours"].ToString());
                    entity.StartDate = Convert.ToDateTime(dr["startDate"]);
                    entity.EndDate = Convert.ToDateTime(dr["enddate"]);
                    entity.Observation = dr["Observation"].ToString();

                    if (string.IsNullOrEmpty(dr["CovenantId"].ToString()))
                    {
                        entity.CovenantId = Guid.Empty;
                    }
                    else
                    {
                        entity.CovenantId = Guid.Parse(dr["CovenantId"].ToString());
                    }

                    entity.Canceled = DbUtil.GetBoolean(dr["canceled"]);
                    entityList.Add(entity);
                }

                // Extended data is filled in one FillAll call for the whole list, as in GetAll.
                if (_currentDb.DbType == DbTypes.MYSQL)
                {
                    new ExtendableObjectDataProvider<EntityContract>(_currentDb).FillAll(entityList);
                }

                return entityList;
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                throw ex;

            }
        }

        /// <summary>
        /// Maps one row the same way Get does, including the MYSQL extended-data fill; it returns
        /// null for a null row and throws on an unresolved entity, group or type.
        /// </summary>
        private EntityContract EntityFromDataRow(DataRow dr)
        {
            if (dr != null)
            {
                EntityContract entity = new EntityContract();

                if (!dr.IsNull("Id"))
                {
                    entity.Id = Convert.ToInt32(dr["Id"].ToString());
                }

                Entity _entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.ToUpper() == dr["EntityKeyId"].ToString().ToUpper());

                if (_entity == null)
                {
                    throw new Exception("invalid entity");
                }

                entity.ContractEntity = _entity;

                // Uses _currentDb for the group and type lookups, as Get does.
                EntityContractGroupProvider entityContractGroupProvider = new EntityContractGroupProvider(_currentDb);
                EntityContractGroup _entityContractGroup = entityContractGroupProvider.Get(Convert.ToInt32(dr["contractGroupId"].ToString()));

                if (_entityContractGroup == null)
                {
                    throw new Exception("invalid group");
                }

                entity.ContractGroup = _entityContractGroup;

                EntityContractTypeProvider entityContractTypeProvider = new EntityContractTypeProvider(_currentDb);
                EntityContractType _entityContractType = entityContractTypeProvider.Get(Convert.ToInt32(dr["contractTypeId"].ToString()));

                if (_entityContractType == null)
                {
                    throw new Exception("invalid type");
                }

                entity.ContractType = _entityContractType;

                entity.ContractValue = StringUtils.StringToDecimal(dr["contractValue"].ToString());
                entity.ContractValueRP = StringUtils.StringToDecimal(dr["contractValueRp"].ToString());
                entity.ContractCostValue = StringUtils.StringToDecimal(dr["contractCostValue"].ToString());
                entity.TotalHours = StringUtils.StringToDecimal(dr["TotalHours"].ToString());
                entity.UsedHours = StringUtils.StringToDecimal(dr["UsedHours"].ToString());
                entity.AvailableHours = StringUtils.StringToDecimal(dr["AvailableHours"].ToString());

                entity.StartDate = Convert.ToDateTime(dr["startDate"]);
                entity.EndDate = Convert.ToDateTime(dr["enddate"]);
                entity.Observation = dr["Observation"].ToString();
                if (string.IsNullOrEmpty(dr["CovenantId"].ToString()))
                {
                    entity.CovenantId = Guid.Empty;
                }
                else
                {
                    entity.CovenantId = Guid.Parse(dr["CovenantId"].ToString());
                }

                entity.Canceled = DbUtil.GetBoolean(dr["canceled"]);

                if (_currentDb.DbType == DbTypes.MYSQL)
                {
                    new ExtendableObjectDataProvider<EntityContract>(_currentDb).Fill(ref entity);
                }

                return entity;
            }

            return null;
        }

        /// <summary>
        /// True when at least one service order or intervention row carries this contract id in its
        /// EntityContractId column.
        /// </summary>
        public bool HasDocuments(int EntityContractId)
        {
            DbParameter[] parm;
            DataTable dataTable = null;
            string query;
            bool hasDocuments;

            try
            {
                parm = new DbParameter[1];
                // UNION ALL keeps duplicate rows, so the row count adds the matches from both
                // tables. Only whether the count is zero matters here.
                query = @"
                    Select Guid from serviceorder
                    where EntityContractId = @p_entityKeyId
                    union all (
                      Select Guid from intervention 
                      where EntityContractId = @p_entityKeyId
                    )
                ";

                // The parameter keeps the name @p_entityKeyId, but the value bound to it is the
                // contract id, and the query uses it for both subqueries.
                parm[0] = _currentDb.CreateParameter("@p_entityKeyId", EntityContractId);
                dataTable = _currentDb.GetDataTable(query, parm);

                // Every failure is rethrown by the catch, so hasDocuments is always assigned when
                // the method reaches its return.
                hasDocuments = dataTable.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                throw ex;

            }

            return hasDocuments;
        }

        /// <summary>
        /// Returns the CommuteTime of one intervention, but only when a documentsreferences row
        /// with RelationType 8 points at it as OriginBodyGuid; otherwise it returns 0.
        /// </summary>
        public Decimal GetInvoiceKmsFromIntervention(Guid guid)
        {
            DbParameter[] parm = new DbParameter[1];
            // The inner query narrows Intervention to the single Guid first, and the join then
            // keeps it only if a matching reference row exists.
            string query = @"Select 
                              CommuteTime
                            from
                            (
                              Select Guid, CommuteTime
                              from Intervention
                              where Guid = @p_interventionGuid
                            )as inter inner join documentsreferences on Guid = documentsreferences.OriginBodyGuid 
                            where documentsreferences.RelationType = 8 ;";

            DataRow dr;
            Decimal km = 0;

            try
            {
                parm[0] = _currentDb.CreateParameter("@p_interventionGuid", guid);
                dr = _currentDb.GetDataRow(query, parm);

                // No row, or a null CommuteTime, leaves km at 0.
                if (dr != null&&!dr.IsNull("CommuteTime"))
                    km = StringUtils.StringToDecimal(dr["CommuteTime"].ToString());
                    
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return km;
        }

        /// <summary>
        /// Hours left on a contract when the interventions tied to one service order are set aside.
        /// Interventions with no service order still count. With isQuote false, only concluded
        /// interventions count.
        /// </summary>
        public Decimal GetHoursAvailableOutsideServiceOrder(Guid ServiceOrderGuid, int EntityContractId, bool isQuote)
        {
            DbParameter[] parm = new DbParameter[2];
            // AvailableHours is TotalHours minus the sum of DiscountTime less each reference
            // Quantity. For example, TotalHours 40 and interventions of 3 and 5 hours, the first
            // with one reference of Quantity 1, give (3-1)+(5-0)=7 used and 33 available. An
            // intervention with several reference rows adds one term per row.
            string query =@" Select
	                            ec.id,
	                            ec.Canceled AS Canceled,
	                            ec.TotalHours AS TotalHours,
	                            IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS UsedHours,
	                            ec.TotalHours - IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS AvailableHours,
	                            ec.startdate AS StartDate,
	                            ec.endDate AS EndDate,
                                (ec.startdate < NOW() && ec.enddate > NOW()) AS OnDate
                            from
	                            entitycontract as ec
		                            Left join
	                            intervention as it on ec.id = it.EntityContractId AND (it.ServiceOrderGuid IS NULL OR it.ServiceOrderGuid != @p_ServiceOrderGuid) <<!Quote>>
		                            Left join 
	                            serviceorder as so on so.Guid = it.ServiceOrderGuid AND so.guid != @p_ServiceOrderGuid
		                            Left join
	                            documentsreferences as refs on it.guid=refs.OriginBodyGuid
                            where
	                            ec.id = @p_id 
                            group by
                                ec.id ;";

            // The <<!Quote>> placeholder sits inside the LEFT JOIN condition. Replacing it with
            // AND it.Concluded drops unconcluded interventions from the sum, but it never drops
            // the contract row.
            if (isQuote)
            {
                query = query.Replace("<<!Quote>>", string.Empty);
            }
            else
            {
                query = query.Replace("<<!Quote>>", " AND it.Concluded ");
            }

            try
            {
                parm[0] = _currentDb.CreateParameter("@p_ServiceOrderGuid", ServiceOrderGuid);
                parm[1] = _currentDb.CreateParameter("@p_id",EntityContractId);
                // The where and group by on ec.id give at most one row, for the requested
                // contract.
                DataRow dr = _currentDb.GetDataRow(query, parm);

                if (dr != null)
                {  
                    // A null TotalHours makes the subtraction null. In that case no value is
                    // returned here, and the method falls through to return 0.
                    if(!dr.IsNull("AvailableHours"))
                        return StringUtils.StringToDecimal(dr["AvailableHours"].ToString());
                }else{
                    // When no row comes back, the stored TotalHours from Get is used instead; if
                    // Get also finds nothing, the method returns 0.
                    EntityContract entityCOntract = Get(EntityContractId);

                    if (entityCOntract != null)
                        return entityCOntract.TotalHours;                    
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return 0;

        }

        /// <summary>
        /// Hours left on a contract across all its interventions. With isQuote false, only
        /// concluded interventions count, through the same &lt;&lt;!Quote&gt;&gt; replacement. It
        /// returns 0 when there is no row or AvailableHours is null.
        /// </summary>
        public Decimal GetHoursAvailable(int EntityContractId, bool isQuote)
        {
            DbParameter[] parm = new DbParameter[1];
            string query = @" Select
	                            ec.id,
	                            ec.Canceled AS Canceled,
	                            ec.TotalHours AS TotalHours,
	                            IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS UsedHours,
	                            ec.TotalHours - IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS AvailableHours,
	                            ec.startdate AS StartDate,
	                            ec.endDate AS EndDate,
                                (ec.startdate < NOW() && ec.enddate > NOW()) AS OnDate
                            from
	                            entitycontract as ec
		                            Left join
	                            intervention as it on ec.id = it.EntityContractId <<!Quote>>
		                            Left join
	                            documentsreferences as refs on it.guid=refs.OriginBodyGuid
                            where
	                            ec.id = @p_id 
                            group by
	                            ec.id;";
            
            // Each call rebuilds query from the literal, so the placeholder is replaced once per
            // call.
            if (isQuote)
            {
                query = query.Replace("<<!Quote>>", string.Empty);
            }
            else
            {
                query = query.Replace("<<!Quote>>", " AND it.Concluded ");
            }

            try
            {
                parm[0] = _currentDb.CreateParameter("@p_id", EntityContractId);
                DataRow dr = _currentDb.GetDataRow(query, parm);

                if (dr != null&&!dr.IsNull("AvailableHours"))
                    return StringUtils.StringToDecimal(dr["AvailableHours"].ToString());
                    
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return 0;

        }

        /// <summary>
        /// Like GetHoursAvailable, but it leaves out the intervention whose Id equals pitId, so
        /// that intervention's own hours are not subtracted. For example, with 40 total, 7 used and
        /// 5 of those on pitId, the result is 38.
        /// </summary>
        public Decimal GetHoursAvailableOutsidePit(int EntityContractId, int pitId, bool isQuote)
        {
            DbParameter[] parm = new DbParameter[2];
            string query = @" Select
	                            ec.id,
	                            ec.Canceled AS Canceled,
	                            ec.TotalHours AS TotalHours,
	                            IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS UsedHours,
	                            ec.TotalHours - IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS AvailableHours,
	                            ec.startdate AS StartDate,
	                            ec.endDate AS EndDate,
                                (ec.startdate < NOW() && ec.enddate > NOW()) AS OnDate
                            from
	                            entitycontract as ec
		                            Left join
	                            intervention as it on ec.id = it.EntityContractId and it.Id != @p_pitId <<!Quote>>
		                            Left join
	                            documentsreferences as refs on it.guid=refs.OriginBodyGuid
                            where
	                            ec.id = @p_id 
                            group by
	                            ec.id;";

            if (isQuote)
            {
                query = query.Replace("<<!Quote>>", string.Empty);
            }
            else
            {
                query = query.Replace("<<!Quote>>", " AND it.Concluded ");
            }

            try
            {
                parm[0] = _currentDb.CreateParameter("@p_id", EntityContractId);
                // @p_pitId is bound in the join condition, so a pitId that matches no intervention
                // leaves the sum unchanged.
                parm[1] = _currentDb.CreateParameter("@p_pitId", pitId);
                DataRow dr = _currentDb.GetDataRow(query, parm);

                if (dr != null&&!dr.IsNull("AvailableHours"))
                    return StringUtils.StringToDecimal(dr["AvailableHours"].ToString());
                    
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return 0;

        }

        /// <summary>
        /// Sum of DiscountTime less reference quantities over every intervention of the contract.
        /// No Concluded filter is applied, so unconcluded interventions count too. It returns 0
        /// when there is no row.
        /// </summary>
        public Decimal GetUsedHours(int EntityContractId)
        {
            DbParameter[] parm = new DbParameter[1];
            string query = @" Select
	                            ec.id,
	                            ec.Canceled AS Canceled,
	                            ec.TotalHours AS TotalHours,
	                            IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS UsedHours,
	                            ec.TotalHours - IFNULL(SUM(it.DiscountTime - IFNULL(refs.Quantity, 0)),0) AS AvailableHours,
	                            ec.startdate AS StartDate,
	                            ec.endDate AS EndDate,
                                (ec.startdate < NOW() && ec.enddate > NOW()) AS OnDate
                            from
	                            entitycontract as ec
		                            Left join
	                            intervention as it on ec.id = it.EntityContractId
		                            Left join
	                            documentsreferences as refs on it.guid=refs.OriginBodyGuid
                            where
	                            ec.id = @p_id 
                            group by
	                            ec.id;";

            try
            {
                parm[0] = _currentDb.CreateParameter("@p_id", EntityContractId);
                DataRow dr = _currentDb.GetDataRow(query, parm);

                // UsedHours is wrapped in IFNULL(...,0) in the query, so a contract with no
                // interventions returns 0 from the query itself, not from the fallback.
                if (dr != null&&!dr.IsNull("UsedHours"))
                    return StringUtils.StringToDecimal(dr["UsedHours"].ToString());
                    
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return 0;

        }
    }
}
