/*
 * Maps AppTasks rows to and from one concrete task class T, so each provider instance works with
 * rows whose TaskType equals T's class name. Get and GetAll run parameterized SELECTs through the
 * DbUniversal in _currentDb and pass each row to FillData, which copies the non-null columns onto
 * a fresh T. Save and Delete write back by Guid. The caller chooses between INSERT and UPDATE with
 * the isNew flag, because nothing here checks whether the row already exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Runtime.InteropServices;

namespace RalnoRa.Data
{
    /// <summary>
    /// T must have a public parameterless constructor at run time, because instances come from
    /// Activator.CreateInstance&lt;T&gt;(). The BaseAppTask constraint is what lets FillData and
    /// Save reach the shared task properties.
    /// </summary>
    public class AppTaskProvider<T> where T : BaseAppTask
    {
        /// <summary>
        /// Set once by a constructor and used by every query. The default constructor reads
        /// Db.CurrentDatabase at that moment, so a later change of the current database does not
        /// reach an existing provider.
        /// </summary>
        private DbUniversal _currentDb;

        public AppTaskProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public AppTaskProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Looks up by Guid alone, without the TaskType filter that GetAll applies, so a row stored
        /// for another task class is still loaded into a T. Returns null when no row comes back.
        /// Exceptions from FillData, such as a failed Status cast, reach the caller.
        /// </summary>
        public T Get(string guid)
        {
            DbParameter[] localParameters = new DbParameter[1];
            string sql = @"SELECT * FROM AppTasks WHERE Guid = @p_guid ";
            localParameters[0] = _currentDb.CreateParameter("@p_guid", guid);
            DataRow dataRow = _currentDb.GetDataRow(sql, localParameters);
            T task = Activator.CreateInstance<T>();
            if (dataRow != null)
            {
                FillData(dataRow, task);
                return task;
            }
            return null;
        }

        public List<T> GetAll()
        {
            List<T> taskList = new List<T>();
            DbParameter[] localParameters = new DbParameter[1];
            string sql = @"SELECT * FROM AppTasks WHERE TaskType = @p_taskType ";
            // typeof(T).Name is the bare class name, the same text Save writes from TaskType.Name.
            // For UpdatePricesTask the filter is 'UpdatePricesTask', with no namespace.
            localParameters[0] = _currentDb.CreateParameter("@p_taskType", typeof(T).Name);
            DataTable dataTable = _currentDb.GetDataTable(sql, localParameters);
            if (dataTable != null)
            {
                foreach (DataRow item in dataTable.Rows)
                {
                    // A row that fails to convert is logged by message and skipped, so the
                    // returned list can be shorter than the table.
                    try
                    {
                        T task = Activator.CreateInstance<T>();
                        FillData(item, task);
                        taskList.Add(task);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.Message);
                    }
                }
            }
            return taskList;
        }

        public void Save(T Entity, bool isNew)
        {
            if (isNew)
            {
                DbParameter[] localParameters = new DbParameter[7];
                string sql = @"INSERT INTO AppTasks (Guid, Description, TaskType, ExecutionDate, Data, Status, Notify) VALUES (@p_guid, @p_description, @p_taskType, @p_executionDate, @p_data, @p_status, @p_notify)";
                localParameters[0] = _currentDb.CreateParameter("@p_guid", Entity.TaskGuid);
                localParameters[1] = _currentDb.CreateParameter("@p_description", Entity.Description);
                localParameters[2] = _currentDb.CreateParameter("@p_taskType", Entity.TaskType.Name);
                localParameters[3] = _currentDb.CreateParameter("@p_executionDate", Entity.ExecutionDate);
                localParameters[4] = _currentDb.CreateParameter("@p_data", Entity.TaskData);
                localParameters[5] = _currentDb.CreateParameter("@p_status", Entity.Status);
                localParameters[6] = _currentDb.CreateParameter("@p_notify", Entity.IsNotify);
                _currentDb.ExecuteCommand(sql, localParameters);
            }
            else
            {
                DbParameter[] localParameters = new DbParameter[7];
                // Guid appears in both SET and WHERE with the same parameter, so the key never
                // changes. This method does not check how many rows were changed.
                string sql = @"UPDATE AppTasks SET Guid = @p_guid, Description = @p_description, TaskType = @p_taskType, ExecutionDate = @p_executionDate, Data = @p_data, Status = @p_status, Notify = @p_notify WHERE Guid =@p_guid ";
                localParameters[0] = _currentDb.CreateParameter("@p_guid", Entity.TaskGuid);
                localParameters[1] = _currentDb.CreateParameter("@p_description", Entity.Description);
                localParameters[2] = _currentDb.CreateParameter("@p_taskType", Entity.TaskType.Name);
                localParameters[3] = _currentDb.CreateParameter("@p_executionDate", Entity.ExecutionDate);
                localParameters[4] = _currentDb.CreateParameter("@p_data", Entity.TaskData);
                localParameters[5] = _currentDb.CreateParameter("@p_status", Entity.Status);
                localParameters[6] = _currentDb.CreateParameter("@p_notify", Entity.IsNotify);
                _currentDb.ExecuteCommand(sql, localParameters);
            }
        }

        public void Delete(T Entity)
        {
            DbParameter[] localParameters = new DbParameter[1];
            string sql = "DELETE FROM AppTasks WHERE Guid =@p_guid";
            localParameters[0] = _currentDb.CreateParameter("@p_guid", Entity.TaskGuid);
            _currentDb.ExecuteCommand(sql, localParameters);
        }

        private static void FillData(DataRow dr, T dataObject)
        {
            // Starts as Guid.Empty and stays so when the column is null or cannot be parsed,
            // because TryParse sets its out value to Guid.Empty on failure.
            Guid guid = new Guid();
            if (!(dr.IsNull("Guid")))
            {                
                Guid.TryParse(dr["Guid"].ToString(), out guid);
            }
            if (!(dr.IsNull("Description")))
            {
                dataObject.Description = dr["Description"].ToString();
            }
            dataObject.TaskGuid = guid;
            if (!(dr.IsNull("ExecutionDate")))
            {
                dataObject.ExecutionDate = Convert.ToDateTime(dr["ExecutionDate"]);
            }
            if (!(dr.IsNull("Data")))
            {
                dataObject.TaskData = dr["Data"].ToString();
            }
            if (!(dr.IsNull("Status")))
            {
                // This unboxes the column value straight to the enum. It succeeds only when the
                // boxed value has the enum's underlying type; any other numeric type throws
                // InvalidCastException.
                dataObject.Status = (AppTaskStatus)dr["Status"];
            }
            if (!(dr.IsNull("Notify")))
            {
                dataObject.IsNotify = Convert.ToBoolean(dr["Notify"]);
            }
        }
    }
}
