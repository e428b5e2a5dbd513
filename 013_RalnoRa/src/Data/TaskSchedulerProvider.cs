/*
 * Stores and loads HistoryTaskScheduler records in the historytaskscheduler table through a
 * DbUniversal database handle. Save sends each entity to Insert or Update, and both build their
 * parameters from one shared helper so the SQL names line up. Get looks up a row by id and
 * execution date, and GetFromDataRow turns that row back into an entity.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class TaskSchedulerProvider
    {
        /// <summary>
        /// Database handle used both to create parameters and to run commands, so every parameter
        /// comes from the same handle that executes it.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public TaskSchedulerProvider()
        {
            // With no handle given, the provider uses Db.CurrentDatabase.
            _currentDb = Db.CurrentDatabase;
        }

        public TaskSchedulerProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The isNew flag alone decides between insert and update. Any exception from those is
        /// logged and becomes a false result, so callers learn of failure only through the return
        /// value.
        /// </summary>
        public bool Save(HistoryTaskScheduler Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        private System.Data.Common.DbParameter[] HistoryTaskSchedulerParameters(HistoryTaskScheduler HistoryTaskScheduler)
        {
            return new[]
            {
                _currentDb.CreateParameter("@p_Id", HistoryTaskScheduler.Id.ToString()),
                _currentDb.CreateParameter("@p_StartTime", (object)HistoryTaskScheduler.ExecutionDate),
                _currentDb.CreateParameter("@p_StartDate", (object)HistoryTaskScheduler.ExecutionDate),
                _currentDb.CreateParameter("@p_Occurrence", HistoryTaskScheduler.Occurrence),
                _currentDb.CreateParameter("@p_Terminal", HistoryTaskScheduler.Terminal),
                _currentDb.CreateParameter("@p_TaskId", (object)HistoryTaskScheduler.TaskId),
            };
        }

        private void Insert(HistoryTaskScheduler HistoryTaskScheduler)
        {
            string sql = @"insert into historytaskscheduler
                  (
                    Id, StartTime, StartDate, Occurrence, Terminal, TaskId
                  )
                  values
                  (
                    @p_Id, @p_StartTime, @p_StartDate, @p_Occurrence, @p_Terminal,@p_TaskId
                  )";

            try
            {
                _currentDb.ExecuteCommand(sql, HistoryTaskSchedulerParameters(HistoryTaskScheduler));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Rethrowing after logging lets Save catch the error and return false.
                throw;
            }
        }

        private void Update(HistoryTaskScheduler HistoryTaskScheduler)
        {
            // The row is matched on Id alone, and every other column is overwritten from the
            // entity.
            string sql = @"
                    Update historytaskscheduler
                    Set
                        StartTime = @p_StartTime,
                        StartDate = @p_StartDate,
                        Occurrence = @p_Occurrence,
                        Terminal = @p_Terminal,
                        TaskId = @p_TaskId
                    Where  
                        Id = @p_Id;";

            try
            {
                _currentDb.ExecuteCommand(sql, HistoryTaskSchedulerParameters(HistoryTaskScheduler));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// A row is returned only when both Id and StartDate match. If the data row is null, the
        /// method returns null.
        /// </summary>
        public HistoryTaskScheduler Get(Guid id, DateTime executionDate)
        {
            string sql = @"Select * from historytaskscheduler where Id = @p_Id and StartDate = @p_StartDate";
            var parameters = new[]
            {
                _currentDb.CreateParameter("@p_Id", id.ToString()),
                _currentDb.CreateParameter("@p_StartDate", (object)executionDate),
            };

            var dr = _currentDb.GetDataRow(sql, parameters);
            if (dr != null)
            {
                return GetFromDataRow(dr);
            }

            return null;
        }

        /// <summary>
        /// StartTime is never read back, so ExecutionDate comes only from StartDate. Missing
        /// columns fall back to an empty string or DateTime.MinValue.
        /// </summary>
        private HistoryTaskScheduler GetFromDataRow(System.Data.DataRow dr)
        {
            if (dr == null)
            {
                return null;
            }

            HistoryTaskScheduler ht = new HistoryTaskScheduler()
            {
                Id = Guid.Parse(dr.GetValueOrFallback<string>("Id", string.Empty)),
                Occurrence = dr.GetValueOrFallback<string>("Occurrence", string.Empty),
                ExecutionDate = dr.GetValueOrFallback<DateTime>("StartDate", DateTime.MinValue), 
                Terminal = dr.GetValueOrFallback<string>("Terminal", string.Empty),
                TaskId = Guid.Parse(dr.GetValueOrFallback<string>("TaskId", string.Empty))
            };
            return ht;
        }
    }
}
