/*
 * Reads and writes BatchType rows over a DbUniversal connection chosen at construction. Every read
 * builds its SQL on GetSelect and maps each row with GetBatchType. Save sends a write to Insert or
 * Update with parameterized SQL. HasBatches and CanDelete count references from other tables, and
 * GetNextFreeId proposes the next Id. Error handling differs by method: Delete, GetAll,
 * GetDictionary and HasBatches log and return a fallback value, while Get, Save, GetNextFreeId and
 * CanDelete log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.Data.Providers
{
    public class BatchTypeProvider : IEntityProvider<BatchType>
    {
        /// <summary>
        /// Every query in this class runs on this connection, which is fixed once the constructor
        /// has run.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Captures whatever Db.CurrentDatabase holds at construction; a later change there does
        /// not affect this instance.
        /// </summary>
        public BatchTypeProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public BatchTypeProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Matches only on Id and ignores the entity's other values. It returns true whenever no
        /// exception occurs, even if no row matched, and it does not call CanDelete itself.
        /// </summary>
        public bool Delete(BatchType batchType)
        {
            try
            {
                string sqlQuery = "DELETE FROM BatchType WHERE Id = @p_id";
                DbParameter[] dbParam = new DbParameter[1];
                dbParam[0] = _currentDb.CreateParameter("@p_id", batchType.Id);
                _currentDb.ExecuteCommand(sqlQuery, dbParam);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Every call throws, so callers must load entities through Get, GetAll or GetDictionary
        /// instead.
        /// </summary>
        public void Fill(BatchType Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Every call returns null; lookups by key must use the int overload.
        /// </summary>
        public BatchType Get(string KeyId)
        {
            return null;
        }

        /// <summary>
        /// Returns null when no row has this Id; database errors are logged and then passed to the
        /// caller.
        /// </summary>
        public BatchType Get(int id)
        {

            string sqlQuery = GetSelect() + " WHERE Id = @p_id";
            DbParameter[] dbParam = new DbParameter[1];

            try
            {
                dbParam[0] = _currentDb.CreateParameter("@p_id", id);
                DataRow dr = _currentDb.GetDataRow(sqlQuery, dbParam);
                if (dr != null)
                {
                    BatchType batchType = GetBatchType(dr);
                    return batchType;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// A failure is logged and gives an empty list, so callers cannot tell a failed query from
        /// an empty table.
        /// </summary>
        public List<BatchType> GetAll()
        {
            try
            {
                var list = new List<BatchType>();

                string sqlQuery = this.GetSelect();
                DataTable dataTable = _currentDb.GetDataTable(sqlQuery);
                if (dataTable != null)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DataRow dataRow = dataTable.Rows[i];
                        BatchType batchType = GetBatchType(dataRow);
                        list.Add(batchType);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<BatchType>();
            }
        }

        /// <summary>
        /// The caller's isNew flag alone picks INSERT or UPDATE, with no check for whether the Id
        /// exists. Because exceptions are rethrown, this method never returns false.
        /// </summary>
        public bool Save(BatchType batchType, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(batchType);
                }
                else
                {
                    Update(batchType);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keys the entities by Id; failures give an empty dictionary, as in GetAll.
        /// </summary>
        public Dictionary<int, BatchType> GetDictionary()
        {
            try
            {
                Dictionary<int, BatchType> dict = new Dictionary<int, BatchType>();

                string sqlQuery = this.GetSelect();
                DataTable dataTable = _currentDb.GetDataTable(sqlQuery);
                if (dataTable != null)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DataRow dataRow = dataTable.Rows[i];
                        BatchType resource = GetBatchType(dataRow);
                        // If two rows carried the same Id, the later row would replace the earlier
                        // one rather than throw on Add.
                        if (!dict.ContainsKey(resource.Id))
                        {
                            dict.Add(resource.Id, resource);
                        }
                        else
                        {
                            dict[resource.Id] = resource;
                        }
                    }
                }

                return dict;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new Dictionary<int, BatchType>();
            }
        }

        /// <summary>
        /// The Id comes from the caller, for example from GetNextFreeId, because the table
        /// definition has no auto-increment.
        /// </summary>
        void Insert(BatchType batchType)
        {
            DbParameter[] dbParam = new DbParameter[7];
            string sqlQuery = @"INSERT INTO BatchType
		                          (
		                            Id, Description, HasExpirationDate, HasProductionDate, MinimumExpirationDays, MovementType, MovementSugestion
		                          )
		                          VALUES
		                          (
                                    @p_id, @p_Description, @p_HasExpirationDate, @p_HasProductionDate, @p_MinimumExpirationDays, @p_MovementType, @p_MovementSugestion
		                          );";


            dbParam[0] = _currentDb.CreateParameter("@p_id", batchType.Id);
            dbParam[1] = _currentDb.CreateParameter("@p_Description", batchType.Description);
            dbParam[2] = _currentDb.CreateParameter("@p_HasExpirationDate", batchType.HasExpirationDate);
            dbParam[3] = _currentDb.CreateParameter("@p_HasProductionDate", batchType.HasProductionDate);
            dbParam[4] = _currentDb.CreateParameter("@p_MinimumExpirationDays", batchType.MinimumExpirationDays);
            dbParam[5] = _currentDb.CreateParameter("@p_MovementType", batchType.MovementType);
            // The entity property MovementSuggestion maps to the column MovementSugestion.
            dbParam[6] = _currentDb.CreateParameter("@p_MovementSugestion", batchType.MovementSuggestion);

            _currentDb.ExecuteCommand(sqlQuery, dbParam);
        }

        /// <summary>
        /// Overwrites every column except Id, using Id to find the row to change.
        /// </summary>
        void Update(BatchType batchType)
        {
            string sqlQuery = @"UPDATE BatchType SET Description = @p_Description, HasExpirationDate = @p_HasExpirationDate, HasProductionDate = @p_HasProductionDate, MinimumExpirationDays = @p_MinimumExpirationDays, MovementType = @p_MovementType, MovementSugestion = @p_MovementSugestion WHERE Id = @p_id;";
            DbParameter[] dbParam = new DbParameter[7];
            dbParam[0] = _currentDb.CreateParameter("@p_id", batchType.Id);
            dbParam[1] = _currentDb.CreateParameter("@p_Description", batchType.Description);
            dbParam[2] = _currentDb.CreateParameter("@p_HasExpirationDate", batchType.HasExpirationDate);
            dbParam[3] = _currentDb.CreateParameter("@p_HasProductionDate", batchType.HasProductionDate);
            dbParam[4] = _currentDb.CreateParameter("@p_MinimumExpirationDays", batchType.MinimumExpirationDays);
            dbParam[5] = _currentDb.CreateParameter("@p_MovementType", batchType.MovementType);
            dbParam[6] = _currentDb.CreateParameter("@p_MovementSugestion", batchType.MovementSuggestion);

            _currentDb.ExecuteCommand(sqlQuery, dbParam);
        }

        /// <summary>
        /// Counts only itembatch rows; CanDelete also checks ItemBatchDetail and items. A count of
        /// 0 gives false and a count of 3 gives true.
        /// </summary>
        public bool HasBatches(BatchType batchType)
        {
            string sqlQuery = @"SELECT Count(KeyId) as Count FROM itembatch WHERE BatchTypeId = @p_BatchTypeId;";
            DbParameter[] dbParam = new DbParameter[1];


            try
            {
                dbParam[0] = _currentDb.CreateParameter("@p_BatchTypeId", batchType.Id);
                DataRow dataRow = _currentDb.GetDataRow(sqlQuery, dbParam);

                if (dataRow != null && dataRow["Count"] != null)
                {
                    return Convert.ToInt32(dataRow["Count"]) > 0;
                }

                // A missing row or count value is treated as having batches, so the answer leans
                // toward blocking.
                return true;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Errors are also treated as having batches instead of being rethrown.
                return true;
            }
        }

        /// <summary>
        /// Each column is copied only when it is not DBNull, so null columns leave the entity's
        /// defaults in place. Values go through ToString before conversion.
        /// </summary>
        BatchType GetBatchType(DataRow dr)
        {

            BatchType batchType = new BatchType();

            if (!dr.IsNull("Id"))
            {
                batchType.Id = Convert.ToInt32(dr["Id"].ToString());
            }

            if (!dr.IsNull("Description"))
            {
                batchType.Description = dr["Description"].ToString();
            }

            if (!dr.IsNull("HasExpirationDate"))
            {
                batchType.HasExpirationDate = dr["HasExpirationDate"].ToString().StringToBool();
            }

            if (!dr.IsNull("HasProductionDate"))
            {
                batchType.HasProductionDate = dr["HasProductionDate"].ToString().StringToBool();
            }
            
            if (!dr.IsNull("MinimumExpirationDays"))
            {
                batchType.MinimumExpirationDays = Convert.ToInt32(dr["MinimumExpirationDays"].ToString());
            }

            if (!dr.IsNull("MovementType"))
            {
                // The integer is cast to the enum with no range check, so a number outside the
                // defined members is kept as it is.
                batchType.MovementType = (ItemMovementType)Convert.ToInt32(dr["MovementType"].ToString());
            }

            if (!dr.IsNull("MovementSugestion"))
            {
                batchType.MovementSuggestion = (BatchMovementSuggestion)Convert.ToInt32(dr["MovementSugestion"].ToString());
            }

            return batchType;

        }

        /// <summary>
        /// Get, GetAll and GetDictionary all use this column list, and GetBatchType reads exactly
        /// these column names.
        /// </summary>
        string GetSelect()
        {
            return "SELECT Id, Description, HasExpirationDate, HasProductionDate, MinimumExpirationDays, MovementType, MovementSugestion FROM BatchType";
        }

        /// <summary>
        /// Returns the highest Id plus one, or 1 when the table is empty because Max gives NULL and
        /// ifnull replaces it. With Ids 1, 2 and 5 the result is 6. If the value cannot be parsed,
        /// TryParse leaves 0.
        /// </summary>
        public int GetNextFreeId()
        {
            try
            {
                DataRow dr = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From BatchType");
                int value; int.TryParse((dr[0].ToString()), out value);

                return value;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds up rows that reference the batch type across itembatch, ItemBatchDetail and items,
        /// using UNION ALL so duplicates still count. The method returns true only for a total of
        /// 0; for example, two itembatch rows and one item give 3 and return false.
        /// </summary>
        public bool CanDelete(int currentBatchTypeId)
        {
            try
            {
                DbParameter[] dbParams = new DbParameter[1];
                dbParams[0] = _currentDb.CreateParameter("@p_currentBatchTypeId", currentBatchTypeId);

                string sqlQuery = @"select 
                            count(BatchTypeId) as count
                        from
                            (select 
                                BatchTypeId
                            from
                                itembatch
                            where
                                BatchTypeId = @p_currentBatchTypeId union all select 
                                BatchTypeId
                            from
                                ItemBatchDetail
                            where
                                BatchTypeId = @p_currentBatchTypeId union all select 
                                BatchTypeId
                            from
                                items
                            where
                                BatchTypeId = @p_currentBatchTypeId) as tabx";
                DataRow dataRow = _currentDb.GetDataRow(sqlQuery, dbParams);

                if (dataRow != null && !dataRow.IsNullOrNotExists("count"))
                {
                    int quantity = 0;
                    // If parsing fails, quantity stays 0 and deletion is allowed.
                    int.TryParse(dataRow["count"].ToString(), out quantity);
                    return quantity == 0;
                }

                //If something gets wrong, better confirm and return true. This DataRow should never results null.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

    }
}
