/*
 * Unlike the generic provider, this one reads AppTasks rows of any task class and picks the
 * concrete type for each row from its TaskType column. Status can be read or set on its own by
 * Guid, and whole tasks are saved by INSERT or UPDATE according to the caller's isNew flag. Lists
 * come from GetAll, GetFromType or two hand-written readers for the price and tax task classes.
 * GetAll and GetFromType share FillData and skip failed rows after logging them. The two typed
 * readers convert each column themselves and fail the whole call on a bad row.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using MySql.Data;
using System;
using System.Data;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes rows of the AppTasks table, keyed by the task Guid stored as text. The
    /// TaskType column holds the bare class name, which FillData resolves inside the
    /// RalnoRa.Entities namespace.
    /// </summary>
    public class AppTaskProvider
    {
        /// <summary>
        /// Captured once by a constructor and used by every method. The default constructor takes
        /// Db.CurrentDatabase as it is at construction time.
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
        /// Reads only the Status column for one Guid. The cast below unboxes, so the column's boxed
        /// type must match the enum's underlying type.
        /// </summary>
        public AppTaskStatus GetStatus(string AppTaskGuid)
        {
            var parameters = new System.Data.Common.DbParameter[] 
            {
                _currentDb.CreateParameter("@p_guid", AppTaskGuid)
            };

            string sql = " SELECT Status FROM AppTasks WHERE Guid = @p_guid ";

            DataRow dr = _currentDb.GetDataRow(sql, parameters);

            // NotExecuted is the fallback, kept only when the indexer returns a null reference.
            AppTaskStatus appTaskStatus = AppTaskStatus.NotExecuted;

            if (dr["Status"] != null)
                appTaskStatus = (AppTaskStatus)dr["Status"];

            return appTaskStatus;
        }

        /// <summary>
        /// Changes only Status and leaves the other columns alone. A Guid with no row matches
        /// nothing.
        /// </summary>
        public void SetStatus(string AppTaskGuid, AppTaskStatus status)
        {
            var parameters = new System.Data.Common.DbParameter[] 
            {
                _currentDb.CreateParameter("@p_guid", AppTaskGuid),
                _currentDb.CreateParameter("@p_status", status)
            };

            string sql = " UPDATE AppTasks SET Status = @p_status WHERE Guid = @p_guid ";

            _currentDb.ExecuteCommand(sql, parameters);
        }

        public void Delete(string AppTaskGuid)
        {
            var parameters = new System.Data.Common.DbParameter[]
            {
                _currentDb.CreateParameter("@p_guid", AppTaskGuid)
            };

            string sql = "DELETE FROM AppTasks WHERE Guid =@p_guid";

            _currentDb.ExecuteCommand(sql, parameters);
        }

        /// <summary>
        /// Writes all seven columns. TaskType is stored as the bare class name so that FillData can
        /// later rebuild the type under RalnoRa.Entities. The UPDATE branch uses the Guid both to
        /// set and to find the row, so the key stays the same.
        /// </summary>
        public void Save(BaseAppTask appTask, bool isNew)
        {
            if (isNew)
            {
                var parameters = new System.Data.Common.DbParameter[] 
                {
                    _currentDb.CreateParameter("@p_guid", appTask.TaskGuid),
                    _currentDb.CreateParameter("@p_description", appTask.Description),
                    _currentDb.CreateParameter("@p_taskType", appTask.TaskType.Name),
                    _currentDb.CreateParameter("@p_executionDate", appTask.ExecutionDate),
                    _currentDb.CreateParameter("@p_data", appTask.TaskData),
                    _currentDb.CreateParameter("@p_status", appTask.Status),
                    _currentDb.CreateParameter("@p_notify", appTask.IsNotify)
                };

                string sqlInsert = " INSERT INTO AppTasks (Guid, Description, TaskType, ExecutionDate, Data, Status, Notify) " +
                                   " VALUES (@p_guid, @p_description, @p_taskType, @p_executionDate, @p_data, @p_status, @p_notify)";

                _currentDb.ExecuteCommand(sqlInsert, parameters);
            }
            else
            {
                var parameters = new System.Data.Common.DbParameter[]               
                {
                    _currentDb.CreateParameter("@p_guid", appTask.TaskGuid),
                    _currentDb.CreateParameter("@p_description", appTask.Description),
                    _currentDb.CreateParameter("@p_taskType", appTask.TaskType.Name),
                    _currentDb.CreateParameter("@p_executionDate", appTask.ExecutionDate),
                    _currentDb.CreateParameter("@p_data", appTask.TaskData),
                    _currentDb.CreateParameter("@p_status", appTask.Status),
                    _currentDb.CreateParameter("@p_notify", appTask.IsNotify)           
                };

                string sqlUpdate = " UPDATE AppTasks SET Guid = @p_guid, Description = @p_description, TaskType = @p_taskType, " +
                                   " ExecutionDate = @p_executionDate, Data = @p_data, Status = @p_status, Notify = @p_notify WHERE Guid =@p_guid ";

                _currentDb.ExecuteCommand(sqlUpdate, parameters);
            }
        }

        public List<BaseAppTask> GetAll()
        {
            var tasks = new List<BaseAppTask>();

            // Loads every task whatever its type, passing each row to FillData. A null returned
            // for a missing or unknown TaskType is still added, so the list can hold null entries.
            string sqlUpdate = "SELECT * FROM AppTasks";

            var tableTask = _currentDb.GetDataTable(sqlUpdate);
            if (tableTask != null)
            {
                foreach (DataRow dr in tableTask.Rows)
                {
                    try
                    {
                        tasks.Add(this.FillData(dr));
                    }
                    catch (Exception ex)
                    {
                        Utils.Log.Write(ex.Message);
                    }
                }
            }
            return tasks;
        }

        public List<UpdatePricesTask> GetUpdatePricesTasks()
        {
            var tasks = new List<UpdatePricesTask>();
            DataTable tableTask;
            UpdatePricesTask appTask = null;
            // Matches the class name as a literal, the same text Save stores for this type.
            string sqlDataTable = "SELECT * FROM AppTasks where TaskType = 'UpdatePricesTask';";
            try
            {
                tableTask = _currentDb.GetDataTable(sqlDataTable);
                if (tableTask != null)
                {
                    // Columns are converted through strings with Parse and Convert, so a malformed
                    // Guid, date, status or flag throws and, through the catch below, fails the
                    // whole call after logging. The Data column is not read, so TaskData keeps the
                    // value a new UpdatePricesTask starts with.
                    for(int i=0;i<tableTask.Rows.Count;i++){
                        appTask = new UpdatePricesTask();
                        appTask.TaskGuid = Guid.Parse(tableTask.Rows[i]["Guid"].ToString());
                        appTask.Description = tableTask.Rows[i]["Description"].ToString();
                        appTask.ExecutionDate = Convert.ToDateTime(tableTask.Rows[i]["ExecutionDate"].ToString());
                        // Convert.ToInt32 on the string accepts whatever numeric type the driver
                        // returns, unlike the direct unboxing cast in FillData.
                        appTask.Status = (AppTaskStatus)Convert.ToInt32(tableTask.Rows[i]["Status"].ToString());
                        appTask.IsNotify = Convert.ToBoolean(tableTask.Rows[i]["Notify"].ToString());
                        tasks.Add(appTask);
                    }  
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return tasks;
        }

        public List<UpdateItemsTaxesTask> GetUpdateItemsTaxesTasks()
        {
            var tasks = new List<UpdateItemsTaxesTask>();
            DataTable tableTask;
            UpdateItemsTaxesTask appTask = null;
            string sqlDataTable = "SELECT * FROM AppTasks where TaskType = 'UpdateItemsTaxesTask';";
            try
            {
                tableTask = _currentDb.GetDataTable(sqlDataTable);
                if (tableTask != null)
                {
                    // Same column handling as GetUpdatePricesTasks, filtered to the tax task
                    // class. Data is not read here either.
                    for (int i = 0; i < tableTask.Rows.Count; i++)
                    {
                        appTask = new UpdateItemsTaxesTask();
                        appTask.TaskGuid = Guid.Parse(tableTask.Rows[i]["Guid"].ToString());
                        appTask.Description = tableTask.Rows[i]["Description"].ToString();
                        appTask.ExecutionDate = Convert.ToDateTime(tableTask.Rows[i]["ExecutionDate"].ToString());
                        appTask.Status = (AppTaskStatus)Convert.ToInt32(tableTask.Rows[i]["Status"].ToString());
                        appTask.IsNotify = Convert.ToBoolean(tableTask.Rows[i]["Notify"].ToString());
                        tasks.Add(appTask);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return tasks;
        }

        public List<BaseAppTask> GetFromType(Type appTaskType)
        {
            var tasks = new List<BaseAppTask>();

            // The name is embedded in the SQL text as a literal, with each single quote doubled so
            // it stays inside the quotes. Only Name is used, so two classes with the same name in
            // different namespaces would match the same rows.
            string sqlUpdate = "SELECT * FROM AppTasks WHERE TaskType = '" + appTaskType.Name.Replace("'", "''") + "'";

            var tableTask = _currentDb.GetDataTable(sqlUpdate);
            if (tableTask != null)
            {
                foreach (DataRow dr in tableTask.Rows)
                {
                    try
                    {
                        tasks.Add(this.FillData(dr));
                    }
                    catch (Exception ex)
                    {
                        Utils.Log.Write(ex.Message);
                    }
                }
            }
            return tasks;
        }


        /// <summary>
        /// Returns null when TaskType is null or names no type that can be found. Type.GetType
        /// given a namespace-qualified name with no assembly searches only the calling assembly and
        /// the core library, so task classes must sit in the assembly that holds this provider.
        /// Each class also needs a public parameterless constructor.
        /// </summary>
        private BaseAppTask FillData(DataRow dr)
        {
            if (!dr.IsNull("TaskType"))
            {
                string taskType = dr["TaskType"].ToString();
                var type = Type.GetType("RalnoRa.Entities."+taskType);
                if(type != null)
                {
                    var appTask = (BaseAppTask)Activator.CreateInstance(type);
                    // Stays Guid.Empty when the column is null or does not parse, since TryParse
                    // writes Guid.Empty on failure.
                    Guid AppTaskGuid;
                    AppTaskGuid = new Guid();
                    if (!dr.IsNull("Guid"))
                    {
                        Guid.TryParse(dr["Guid"].ToString(), out AppTaskGuid);
                    }
                    if (!dr.IsNull("Description"))
                    {
                        appTask.Description = dr["Description"].ToString();
                    }
                    appTask.TaskGuid = AppTaskGuid;
                    if (!dr.IsNull("ExecutionDate"))
                    {
                        appTask.ExecutionDate = Convert.ToDateTime(dr["ExecutionDate"]);
                    }
                    if (!dr.IsNull("Data"))
                    {
                        appTask.TaskData = dr["Data"].ToString();
                    }
                    if (!dr.IsNull("Status"))
                    {
                        // This unboxing cast throws InvalidCastException unless the boxed value
                        // has the enum's underlying type. GetAll and GetFromType then log the
                        // error and skip the row.
                        appTask.Status = (AppTaskStatus)dr["Status"];
                    }
                    if (!dr.IsNull("Notify"))
                    {
                        appTask.IsNotify = Convert.ToBoolean(dr["Notify"]);
                    }
                    return appTask;
                }
                return null;
            }
            return null;
        }
    }

}
