/*
 * Reads and writes ItemTempTaxCodes rows, each keyed by a task Guid and an item KeyId, through one
 * DbUniversal. That DbUniversal is either the current database or one passed in. All queries use
 * named parameters, and every row becomes an ItemTempTaxCode through LoadFromDataRow. The
 * transaction methods forward to the DbUniversal, so callers can group Save and Delete calls
 * between StartTransaction and CommitTransaction or RollbackTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class ItemTempTaxCodesProvider
    {
        private DbUniversal _currentDb;

        public ItemTempTaxCodesProvider()
        {
            // Takes Db.CurrentDatabase as it is at construction, and later reassignments of it do
            // not reach this instance.
            this._currentDb = Db.CurrentDatabase;
        }

        public ItemTempTaxCodesProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        public void StartTransaction()
        {
            _currentDb.StartTransaction();
        }
        public void CommitTransaction()
        {
            _currentDb.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            _currentDb.RollbackTransaction();
        }

        /// <summary>
        /// Returns null when GetDataRow finds no row for the task and item pair.
        /// </summary>
        public ItemTempTaxCode Get(Guid taskGuid, string itemKeyId)
        {
            DbParameter[] parms = { _currentDb.CreateParameter("@p_appTaskGuid", taskGuid), _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) };
            DataRow row = _currentDb.GetDataRow(@"select AppTaskGuid, ItemKeyId, IsTaxIncluded, NewTaxCode from ItemTempTaxCodes where AppTaskGuid = @p_appTaskGuid and ItemKeyId = @p_itemKeyId;", parms);
            if (row != null)
                return LoadFromDataRow(row);
            else
                return null;
        }

        /// <summary>
        /// Returns an empty list, never null, when the table is null or has no rows.
        /// </summary>
        public List<ItemTempTaxCode> GetAllFromTask(Guid taskGuid)
        {
            List<ItemTempTaxCode> tempList = new List<ItemTempTaxCode>();
            DbParameter[] parms = { _currentDb.CreateParameter("@p_appTaskGuid", taskGuid)};
            DataTable table = _currentDb.GetDataTable(@"select AppTaskGuid, ItemKeyId, IsTaxIncluded, NewTaxCode from ItemTempTaxCodes where AppTaskGuid = @p_appTaskGuid;", parms);
            if (table != null)
            {
                for( int i = 0; i < table.Rows.Count; i++)
                {
                    tempList.Add(LoadFromDataRow(table.Rows[i]));
                }
            }
            return tempList;
        }

        public List<ItemTempTaxCode> GetAll()
        {
            List<ItemTempTaxCode> tempList = new List<ItemTempTaxCode>();
            DataTable table = _currentDb.GetDataTable(@"select AppTaskGuid, ItemKeyId, IsTaxIncluded, NewTaxCode from ItemTempTaxCodes");
            if (table != null)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    tempList.Add(LoadFromDataRow(table.Rows[i]));
                }
            }
            return tempList;
        }

        /// <summary>
        /// Keeps rows whose task in apptasks has TaskType 'UpdateItemsTaxesTask', status 1 and an
        /// ExecutionDate at or before the local current time. A row with no matching task gets null
        /// apptasks columns and so fails the where clause. Errors are logged and rethrown.
        /// </summary>
        public List<ItemTempTaxCode> GetScheduleTasksForExecute()
        {
            List<ItemTempTaxCode> tempList = new List<ItemTempTaxCode>();
            DbParameter[] parms = { _currentDb.CreateParameter("@p_currentDate", DateTime.Now) };
            try
            {
                DataTable table = _currentDb.GetDataTable(@"
                    select 
                        t.AppTaskGuid,
                        t.ItemKeyId,
                        t.IsTaxIncluded,
                        t.NewTaxCode
                        from itemtemptaxcodes t
                        left join apptasks a on
                            t.AppTaskGuid = a.Guid
                        where
                            a.TaskType = 'UpdateItemsTaxesTask' and
                            a.status = 1 and
                            a.ExecutionDate <= @p_currentDate
                ", parms);

                if (table != null)
                {
                    ItemTempTaxCode tempItem;
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        tempItem = LoadFromDataRow(table.Rows[i]);
                        tempList.Add(tempItem);   
                    }

                }
                return tempList;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }
            
        }

        /// <summary>
        /// Replaces any row for the same task and item with three separate commands: Exists, then
        /// Delete, then insert. For example, saving item "A1" for task T with code 4 when a row
        /// with code 2 exists leaves one row with code 4. Any exception is logged and thrown again.
        /// </summary>
        public void Save(ItemTempTaxCode tempTaxCode)
        {
            try
            {
                if (this.Exists(tempTaxCode))
                    this.Delete(tempTaxCode);

                DbParameter[] parms = { _currentDb.CreateParameter("@p_appTaskGuid", tempTaxCode.AppTaskGuid),
                                        _currentDb.CreateParameter("@p_itemKeyId", tempTaxCode.ItemKeyId),
                                        _currentDb.CreateParameter("@p_isTaxIncluded", tempTaxCode.IsTaxIncluded),
                                        _currentDb.CreateParameter("@p_newTaxCode", tempTaxCode.NewTaxCode)};
                _currentDb.ExecuteCommand(@"insert into ItemTempTaxCodes (AppTaskGuid, ItemKeyId, IsTaxIncluded, NewTaxCode) values (@p_appTaskGuid, @p_itemKeyId, @p_isTaxIncluded, @p_newTaxCode);", parms);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        public bool Exists(ItemTempTaxCode tempTaxCode)
        {
            DbParameter[] parms = { _currentDb.CreateParameter("@p_appTaskGuid", tempTaxCode.AppTaskGuid),
                                        _currentDb.CreateParameter("@p_itemKeyId", tempTaxCode.ItemKeyId)};
            // Any count above zero means the pair is present.
            int value = Convert.ToInt32(_currentDb.ExecuteScalarCommand(@"select ifnull(count(*),0) from itemtemptaxcodes where AppTaskGuid = @p_appTaskGuid and ItemKeyId = @p_itemKeyId;", parms));
            return value > 0;
        }

        public void Delete(ItemTempTaxCode tempTaxCode)
        {
            DbParameter[] parms = { _currentDb.CreateParameter("@p_appTaskGuid", tempTaxCode.AppTaskGuid),
                                        _currentDb.CreateParameter("@p_itemKeyId", tempTaxCode.ItemKeyId)};
            _currentDb.ExecuteCommand(@"delete from itemtemptaxcodes where AppTaskGuid = @p_appTaskGuid and ItemKeyId = @p_itemKeyId;", parms);
        }

        /// <summary>
        /// Removes every row of the task, whatever its item.
        /// </summary>
        public void DeleteAllFromTask(Guid taskGuid)
        {
            DbParameter[] parms = { _currentDb.CreateParameter("@p_appTaskGuid", taskGuid)};
            _currentDb.ExecuteCommand(@"delete from itemtemptaxcodes where apptaskguid = @p_appTaskGuid;", parms);
        }

        /// <summary>
        /// Throws FormatException when AppTaskGuid is not valid Guid text or NewTaxCode is not
        /// integer text. For example, a database null in NewTaxCode becomes "" and fails to
        /// convert.
        /// </summary>
        private ItemTempTaxCode LoadFromDataRow(DataRow row)
        {
            ItemTempTaxCode tempTaxCode = new ItemTempTaxCode();
            tempTaxCode.AppTaskGuid = Guid.Parse(row["AppTaskGuid" ].ToString());
            tempTaxCode.ItemKeyId = row["ItemKeyId"].ToString();
            tempTaxCode.IsTaxIncluded = DbUtil.GetBoolean(row["IsTaxIncluded"]);
            tempTaxCode.NewTaxCode = Convert.ToInt32(row["NewTaxCode"].ToString());
            return tempTaxCode;
        }
    }
}
