/*
 * Stores scheduled tasks in a ScheduledTasks table and rebuilds them from rows using pluggable
 * scheduler implementations. Schedulers arrive through the MEF import or SetTaskSchedulers and are
 * kept in a static dictionary keyed by scheduler Id that every instance shares. Every read goes
 * through TryGetTask, which uses the row's TaskSchedulerId to pick the scheduler that creates the
 * settings and the concrete task; rows whose scheduler is not registered are skipped. Because of
 * this, the dictionary must be filled before any reads, or they all return null or an empty list.
 * Save routes to Insert or Update, which bind one shared parameter set, and the Status column
 * serves as a run flag changed inside a transaction.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Log = RalnoRa.Utils.Log;
using Task = System.Threading.Tasks.Task;

namespace RalnoRa.Data.Providers
{
    public class ScheduledTaskProvider : IEntityProvider<ScheduledTask>, IEntityProvider<ScheduledTask, string>
    {
        /// <summary>
        /// Database handle used for every query: Db.CurrentDatabase by default, or the context
        /// passed to the second constructor.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Static, so the last plugin set assigned through any instance or SetTaskSchedulers
        /// applies to all instances.
        /// </summary>
        private static IEnumerable<Lazy<ITaskScheduler>> _allTaskSchedulers;
        public ScheduledTaskProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ScheduledTaskProvider(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }


        /// <summary>
        /// Maps scheduler Id to scheduler and is read by TryGetTask; it is replaced as a whole each
        /// time SetTaskSchedulers runs.
        /// </summary>
        private static Dictionary<Guid, ITaskScheduler> _allTaskSchedulersDictionary = new Dictionary<Guid, ITaskScheduler>();
        /// <summary>
        /// With AllowRecomposition, MEF can assign this again when the plugin set changes, and each
        /// assignment rebuilds the shared dictionary through SetTaskSchedulers.
        /// </summary>
        [ImportMany(typeof(ITaskScheduler), AllowRecomposition = true)]
        public IEnumerable<Lazy<ITaskScheduler>> AllTaskSchedulers
        {
            get => _allTaskSchedulers;
            set
            {
                SetTaskSchedulers(value);
            }
        }

        /// <summary>
        /// Reads every Lazy's Value, which instantiates each plugin, and keeps only schedulers
        /// whose CanBeLoaded returns true. When two schedulers share an Id, the first one
        /// enumerated is kept and the later one is ignored. A null value makes the LINQ Select
        /// throw, after the dictionary has already been reset to empty.
        /// </summary>
        public static void SetTaskSchedulers(IEnumerable<Lazy<ITaskScheduler>> value)
        {
            _allTaskSchedulers = value;
            // A fresh dictionary ensures that schedulers from an earlier plugin set are not
            // carried over.
            _allTaskSchedulersDictionary = new Dictionary<Guid, ITaskScheduler>();
            foreach (ITaskScheduler item in _allTaskSchedulers.Select(x => x.Value).Where(x => x.CanBeLoaded()))
            {
                if (!_allTaskSchedulersDictionary.ContainsKey(item.Id))
                {
                    _allTaskSchedulersDictionary.Add(item.Id, item);
                }
            }
        }

        public bool Delete(ScheduledTask Entity)
        {
            string sql = @"DELETE FROM ScheduledTasks WHERE Id = @p_Id;";
            DbParameter[] arrParams = new DbParameter[] {
                _currentDb.CreateParameter("@p_Id", Entity.Id)
            };

            // Returns true only when a row with this Id existed and was removed.
            return _currentDb.ExecuteCommand(sql, arrParams) > 0;
        }

        public void Fill(ScheduledTask Entity)
        {
            // Always throws, so callers must load tasks through Get or GetAll instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null when no row matches, when TaskSchedulerId does not parse, or when that
        /// scheduler is not registered.
        /// </summary>
        public ScheduledTask Get(Guid taskId)
        {
            string sql = @"SELECT * FROM ScheduledTasks WHERE Id = @p_Guid;";
            DbParameter[] arrParams = new DbParameter[] {
                _currentDb.CreateParameter("@p_Guid", taskId)
            };

            DataRow dr = _currentDb.GetDataRow(sql, arrParams);
            if (dr != null && TryGetTask(dr, out ScheduledTask task))
            {
                return task;
            }
            return null;
        }

        public ScheduledTask Get(string KeyId)
        {
            // Text that is not a GUID returns null without querying the database.
            if (Guid.TryParse(KeyId, out Guid result))
            {
                return Get(result);
            }
            return null;
        }

        /// <summary>
        /// Builds the task through the row's own scheduler: it creates that scheduler's settings
        /// type, fills it from the Settings column, and passes it to CreateTask. Only then are the
        /// common columns copied onto the task. Returns false, leaving task null, when the
        /// scheduler cannot be resolved.
        /// </summary>
        private bool TryGetTask(DataRow dr, out ScheduledTask task)
        {
            task = null;
            if (Guid.TryParse(dr["TaskSchedulerId"].ToString(), out Guid taskSchedulerId) && _allTaskSchedulersDictionary.TryGetValue(taskSchedulerId, out ITaskScheduler taskScheduler))
            {
                IConfig settings = taskScheduler.CreateSettings();
                // Settings holds the JSON written by ExecuteSqlCommand, so the scheduler's IConfig
                // must be able to read that format back.
                settings.Deserialize(dr["Settings"].ToString());
                task = taskScheduler.CreateTask(settings);



                // Id is read as text, and text that does not parse becomes Guid.Empty instead of
                // throwing.
                task.Id = Guid.TryParse(dr.Field<string>("Id"), out Guid id) ? id : Guid.Empty;
                task.Description = dr.Field<string>("Description");
                // Field<T> unboxes, so the stored value must box the enum's underlying type or an
                // InvalidCastException is thrown. The same holds for DaysOfWeek and Months, and a
                // DBNull in a non-nullable column also throws.
                task.Frequency = dr.Field<Frequency>("Frequency");
                task.StartTime = dr.Field<DateTime>("StartTime");
                // Declared nullable, so a DBNull EndDate becomes null rather than throwing.
                task.EndDate = dr.Field<DateTime?>("EndDate");
                task.DaysOfWeek = dr.Field<WeekDays>("DaysOfWeek");

                task.DaysOfMonth = dr.Field<int>("DaysOfMonth");
                task.Months = dr.Field<Months>("Months");
                task.MinutesInterval = dr.Field<int>("MinutesInterval");
                task.EmailToNotify = dr.Field<string>("EmailToNotify");

                // As with Id, a missing or malformed ConfiguredEmailId becomes Guid.Empty.
                task.ConfiguredEmailId = Guid.TryParse(dr.Field<string>("ConfiguredEmailId"), out Guid emailId) ?emailId: Guid.Empty;
                // Reading the column as object lets it arrive as a bool or as a number, for
                // example 1 becomes true. A DBNull comes back as null, and Convert.ToBoolean(null)
                // gives false.
                task.IsEnabledToNotifyByEmail = Convert.ToBoolean(dr.Field<object>("IsEnabledToNotifyByEmail"));
                task.IsEnabledToNotifyBySMS = Convert.ToBoolean(dr.Field<object>("IsEnabledToNotifyBySMS"));
                task.PhoneNumberToNotify = dr.Field<string>("PhoneNumberToNotify");

                task.Active = Convert.ToBoolean(dr.Field<object>("Active"));
                task.RecoveryOption = dr.Field<int>("RecoveryOption");
                task.NotifyOption = dr.Field<int>("NotifyOption");
                return true;
            }
            return false;
        }

        public List<ScheduledTask> GetAll()
        {
            List<ScheduledTask> result = new List<ScheduledTask>();

            string sql = @"Select * from ScheduledTasks;";
            DataTable dt = _currentDb.GetDataTable(sql);

            // A null table or zero rows yields an empty list, not null.
            if (dt?.Rows?.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Rows whose scheduler is not registered are dropped silently, so the count
                    // can be lower than the table's row count.
                    if (TryGetTask(dr, out ScheduledTask task))
                    {
                        result.Add(task);
                    }
                }
            }
            return result;
        }

        public List<ScheduledTask> GetAllActive()
        {
            // Uses local time from DateTime.Now.
            return GetAllActive(DateTime.Now);
        }

        public List<ScheduledTask> GetAllActive(DateTime executionDate)
        {
            List<ScheduledTask> result = new List<ScheduledTask>();

            // Only rows with active = 1 are returned, decoded exactly as in GetAll.
            string sql = @"Select * from ScheduledTasks where active = 1;";

            DbParameter[] arrParams = new DbParameter[] {
                _currentDb.CreateParameter("@p_ExecutionDate", executionDate)
            };

            var dt = _currentDb.GetDataTable(sql, arrParams);
            if (dt?.Rows?.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (TryGetTask(dr, out ScheduledTask task))
                    {
                        result.Add(task);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Any exception is logged and reported as false, so callers never see the exception from
        /// Insert or Update. For a new entity the Id is overwritten with a new GUID, so the caller
        /// must read the Id back from the entity after saving.
        /// </summary>
        public bool Save(ScheduledTask Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Entity.Id = Guid.NewGuid();
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
               
                return false;
            }

        }

        /// <summary>
        /// Matches on Id; when no row matches nothing changes, yet Save still returns true because
        /// the affected count is discarded.
        /// </summary>
        private void Update(ScheduledTask Entity)
        {
            string sql = @"UPDATE ScheduledTasks
                SET
                Description = @p_Description,
                TaskSchedulerId = @p_TaskSchedulerId,
                EmailToNotify = @p_EmailToNotify,
                StartTime = @p_StartTime,
                EndDate = @p_EndDate,
                Settings = @p_Settings,
                Frequency = @p_Frequency,
                DaysOfWeek = @p_DaysOfWeek,
                DaysOfMonth = @p_DaysOfMonth,
                MinutesInterval = @p_MinutesInterval,
                Active = @p_Active,
                Months = @p_Months,
                Status = @p_Status,
                IsEnabledToNotifyByEmail = @p_IsEnabledToNotifyByEmail,
                IsEnabledToNotifyBySMS = @p_IsEnabledToNotifyBySMS,
                PhoneNumberToNotify = @p_PhoneNumberToNotify,
                ConfiguredEmailId = @p_ConfiguredEmailId, 
                RecoveryOption = @p_RecoveryOption,
                NotifyOption = @p_NotifyOption
                WHERE
                Id = @p_Id";

            ExecuteSqlCommand(sql, Entity);
        }

        /// <summary>
        /// Writes every column, including Status, so a new row starts with whatever Status the
        /// entity holds.
        /// </summary>
        private void Insert(ScheduledTask Entity)
        {
            Entity.Id = Guid.NewGuid();
            string sql = @"INSERT INTO ScheduledTasks (
                    Id, Description, TaskSchedulerId, StartTime, EndDate, Settings, EmailToNotify ,Frequency, DaysOfWeek, DaysOfMonth, MinutesInterval, Active, Status, Months, IsEnabledToNotifyByEmail,IsEnabledToNotifyBySMS,PhoneNumberToNotify,ConfiguredEmailId, RecoveryOption,NotifyOption 
                )
                VALUES (
                    @p_Id, @p_Description, @p_TaskSchedulerId, @p_StartTime, @p_EndDate, @p_Settings, @p_EmailToNotify,@p_Frequency, @p_DaysOfWeek, @p_DaysOfMonth, @p_MinutesInterval, @p_Active, @p_Status, @p_Months,@p_IsEnabledToNotifyByEmail, @p_IsEnabledToNotifyBySMS,@p_PhoneNumberToNotify,@p_ConfiguredEmailId, @p_RecoveryOption, @p_NotifyOption
                )";
            ExecuteSqlCommand(sql, Entity);
        }

        /// <summary>
        /// Binds the same 20 parameters for both INSERT and UPDATE, so a new column needs a
        /// parameter here and a change to both statements. Entity.Settings is serialized to JSON
        /// with Newtonsoft, and Id is bound as a string.
        /// </summary>
        private void ExecuteSqlCommand(string sql, ScheduledTask Entity)
        {

            try
            {
                var settings = Newtonsoft.Json.JsonConvert.SerializeObject(Entity.Settings);
                DbParameter[] arrParams = new DbParameter[] {
                    _currentDb.CreateParameter("@p_Id", Entity.Id.ToString()),
                    _currentDb.CreateParameter("@p_Description",Entity.Description),
                    _currentDb.CreateParameter("@p_TaskSchedulerId",Entity.TaskSchedulerId),
                    _currentDb.CreateParameter("@p_StartTime",Entity.StartTime),
                    _currentDb.CreateParameter("@p_EndDate", Entity.EndDate),
                    _currentDb.CreateParameter("@p_Settings", settings),
                    _currentDb.CreateParameter("@p_EmailToNotify",Entity.EmailToNotify),
                    _currentDb.CreateParameter("@p_Frequency",Entity.Frequency),
                    _currentDb.CreateParameter("@p_DaysOfWeek",Entity.DaysOfWeek),
                    _currentDb.CreateParameter("@p_DaysOfMonth",Entity.DaysOfMonth),
                    _currentDb.CreateParameter("@p_MinutesInterval",Entity.MinutesInterval),
                    _currentDb.CreateParameter("@p_Active",Entity.Active),
                    _currentDb.CreateParameter("@p_Months",Entity.Months),
                    _currentDb.CreateParameter("@p_Status",Entity.Status),
                    _currentDb.CreateParameter("@p_IsEnabledToNotifyByEmail",Entity.IsEnabledToNotifyByEmail),
                    _currentDb.CreateParameter("@p_IsEnabledToNotifyBySMS",Entity.IsEnabledToNotifyBySMS),
                    _currentDb.CreateParameter("@p_PhoneNumberToNotify",Entity.PhoneNumberToNotify),
                    _currentDb.CreateParameter("@p_ConfiguredEmailId",Entity.ConfiguredEmailId),
                    _currentDb.CreateParameter("@p_RecoveryOption",Entity.RecoveryOption),
                    _currentDb.CreateParameter("@p_NotifyOption",Entity.NotifyOption)
                };
                _ = _currentDb.ExecuteCommand(sql, arrParams);

            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown, so Save catches it, logs it a second
                // time and returns false.
                Log.Write(ex);
                throw;
            }
        }

        public bool IsTaskRunning(Guid taskId)
        {
            // A missing row or a null Status reads as NotExecuted, so this returns false for an
            // unknown task.
            return GetTaskStatus(taskId) == AppTaskStatus.Executing;
        }

        /// <summary>
        /// Returns false when the task is already Executing, because the update matches no row. For
        /// example, of two back-to-back calls the first changes the row and gets true, and the
        /// second gets false.
        /// </summary>
        public bool SetRunningTask(Guid taskId)
        {
            return SetTaskStatus(taskId, AppTaskStatus.Executing);
        }

        public bool SetIdleTask(Guid taskId)
        {
            // Marks the task Executed; it returns false if the status was already Executed.
            return SetTaskStatus(taskId, AppTaskStatus.Executed);
        }

        private AppTaskStatus GetTaskStatus(Guid taskId)
        {
            string sql = @"SELECT Status FROM ScheduledTasks WHERE Id = @p_Id";

            DbParameter[] arrParams = new DbParameter[] {
                _currentDb.CreateParameter("@p_Id", taskId)
            };

            DataRow row = _currentDb.GetDataRow(sql, arrParams);

            if (row != null && row["Status"] != DBNull.Value)
            {
                // The cast unboxes, so the provider must return Status as a boxed int; another
                // numeric type throws here.
                return (AppTaskStatus)(int)row["Status"];
            }

            return AppTaskStatus.NotExecuted;
        }

        private bool SetTaskStatus(Guid taskId, AppTaskStatus status)
        {
            // The Status <> @p_Status condition makes the update a compare-and-set, so the
            // affected count shows whether the status actually changed.
            string sql = @"UPDATE ScheduledTasks SET Status = @p_Status WHERE Id = @p_Id AND Status <> @p_Status;";

            DbParameter[] arrParams = new DbParameter[] {
                _currentDb.CreateParameter("@p_Id", taskId),
                _currentDb.CreateParameter("@p_Status", (int)status)
            };

            try
            {
                // On any failure the transaction is rolled back, the exception logged, and false
                // returned, which is the same result as "no change".
                _currentDb.StartTransaction();
                var result = _currentDb.ExecuteCommand(sql, arrParams);

                _currentDb.CommitTransaction();
                return result > 0;
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                return false;
            }

        }
    }
}
