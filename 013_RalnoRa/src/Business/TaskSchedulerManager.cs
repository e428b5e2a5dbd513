/*
 * Coordinates scheduled-task persistence. Tasks are saved and deleted through
 * ScheduledTaskProvider, and DataOperationsManager is notified with a synchronizable copy only
 * when the provider reports success. Execution history goes through TaskSchedulerProvider:
 * SaveHistory records a run, and TaskWasExecuted looks one up by task id and execution date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class TaskSchedulerManager
    {
        private readonly ScheduledTaskProvider _taskProvider;
        private readonly TaskSchedulerProvider _taskSchedulerProvider;
        private readonly HistoryTaskScheduler _historyTaskScheduler;
        public TaskSchedulerManager()
        {
            _taskProvider = new ScheduledTaskProvider();
            _taskSchedulerProvider = new TaskSchedulerProvider();
            _historyTaskScheduler = new HistoryTaskScheduler();
        }

        public List<ScheduledTask> GetAllActiveTasks()
        {
            return _taskProvider.GetAllActive();
        }

        /// <summary>
        /// Returns false without any notification when the provider save fails; on success isNew
        /// selects OnCreate or OnUpdate.
        /// </summary>
        public bool Save(ScheduledTask entity, bool isNew)
        {
            if (_taskProvider.Save(entity, isNew))
            {
                if (isNew)
                {
                    DataOperationsManager.OnCreate(entity.ToSynchronizableScheduledTask());
                }
                else
                {
                    DataOperationsManager.OnUpdate(entity.ToSynchronizableScheduledTask());
                }

                return true;
            }
            return false;
        }

        public void SaveHistory(DateTime startTime, Guid taskId, DateTime executionDate, string occurrence)
        {
            // The manager keeps one history object and overwrites its fields on every call; the
            // fresh Guid makes each call a separate new record rather than a repeat of the last
            // one.
            _historyTaskScheduler.Id = Guid.NewGuid();
            _historyTaskScheduler.TaskId = taskId;
            _historyTaskScheduler.ExecutionDate = executionDate;
            _historyTaskScheduler.Occurrence = occurrence;
            _historyTaskScheduler.Terminal = IniFile.Terminal.ToString();
            _taskSchedulerProvider.Save(_historyTaskScheduler, true);
        }

        public bool Delete(ScheduledTask entity)
        {
            if (_taskProvider.Delete(entity))
            {
                DataOperationsManager.OnDelete(entity.ToSynchronizableScheduledTask());
                return true;
            }

            return false;
        }

        public List<ScheduledTask> GetAllScheduledTask()
        {
            return _taskProvider.GetAll();
        }

        /// <summary>
        /// True when the history provider finds a record for this task id and execution date, such
        /// as one written by SaveHistory.
        /// </summary>
        public bool TaskWasExecuted(Guid taskId, DateTime executionDate)
        {
            return _taskSchedulerProvider.Get(taskId, executionDate) != null;
        }
        /// <summary>
        /// CreateDirectory does nothing if the folder already exists, so every call returns a
        /// folder that is present on disk.
        /// </summary>
        public static string GetServiceTempPath()
        {
            var taskServicePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "XDTaskScheduler");
            Directory.CreateDirectory(taskServicePath);

            return taskServicePath;
        }
    }
}
