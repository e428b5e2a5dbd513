using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>Asks the user what to do with a task that is due (run it now, move it, cancel it).</summary>
    public delegate AppTaskDialogResult AppTaskDialogRequestHandler(object sender, AppTaskDialogEventArgs e);

    public class AppTaskDialogEventArgs : EventArgs
    {
        public AppTaskDialogEventArgs(BaseAppTask currentTask)
        {
            CurrentTask = currentTask;
        }

        public BaseAppTask CurrentTask { get; }
    }

    /// <summary>The user's answer about a due task; null means leave it for now.</summary>
    public class AppTaskDialogResult
    {
        public AppTaskOption SelectedOption { get; set; }

        public DateTime ReScheduleDate { get; set; }
    }

    /// <summary>
    /// The program's scheduled tasks (price updates, tax changes...): kept in memory with their
    /// stored state (AppTask table through AppTaskProvider) and run once their execution date has
    /// come; a task that notifies asks first (ShowAppTaskDialogRequest) and may be run, moved to
    /// another date or cancelled.
    /// </summary>
    public class AppTaskManager : IDisposable
    {
        private readonly object _sync = new object();
        private Timer _timer;
        private List<BaseAppTask> _tasks = new List<BaseAppTask>();

        public static event AppTaskDialogRequestHandler ShowAppTaskDialogRequest;

        /// <summary>Raised when a task has run (its status says how).</summary>
        public event EventHandler<AppTaskExecuteEventArgs> TaskExecuted;

        public List<BaseAppTask> Tasks
        {
            get { return _tasks; }
            set { _tasks = value ?? new List<BaseAppTask>(); }
        }

        /// <summary>Checks the due tasks every minute from now on (the first check right away).</summary>
        public void Start()
        {
            Stop();
            _timer = new Timer(_ => CheckTasks(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        public void AddTask(BaseAppTask task)
        {
            new AppTaskProvider().Save(task, true);
            task.IsNew = false;
            lock (_sync)
                _tasks.Add(task);
        }

        public void UpdateTask(BaseAppTask task)
        {
            new AppTaskProvider().Save(task, false);
            lock (_sync)
            {
                int index = _tasks.FindIndex(x => x.TaskGuid == task.TaskGuid);
                if (index >= 0)
                    _tasks[index] = task;
                else
                    _tasks.Add(task);
            }
        }

        public void RemoveTask(BaseAppTask task)
        {
            new AppTaskProvider().Delete(task.TaskGuid.ToString());
            lock (_sync)
                _tasks.RemoveAll(x => x.TaskGuid == task.TaskGuid);
        }

        /// <summary>How many tasks of the type there are.</summary>
        public int GetCount(Type taskType)
        {
            lock (_sync)
                return _tasks.Count(x => x.GetType() == taskType || x.TaskType == taskType);
        }

        /// <summary>Runs (or asks about) every task whose execution date has come and that has not run yet.</summary>
        public void CheckTasks()
        {
            List<BaseAppTask> due;
            lock (_sync)
                due = _tasks.Where(x => x.Status == AppTaskStatus.NotExecuted && !x.IsExecuting && x.ExecutionDate <= DateTime.Now).ToList();
            foreach (BaseAppTask task in due)
            {
                if (task.IsNotify && !task.IsNotifying)
                {
                    task.IsNotifying = true;
                    AppTaskDialogResult answer;
                    try
                    {
                        answer = ShowAppTaskDialogRequest?.Invoke(this, new AppTaskDialogEventArgs(task));
                    }
                    finally
                    {
                        task.IsNotifying = false;
                    }
                    if (answer == null)
                        continue;
                    if (answer.SelectedOption == AppTaskOption.Cancel)
                    {
                        RemoveTask(task);
                        continue;
                    }
                    if (answer.SelectedOption == AppTaskOption.Reschedule)
                    {
                        task.ExecutionDate = answer.ReScheduleDate;
                        UpdateTask(task);
                        continue;
                    }
                }
                Execute(task);
            }
        }

        /// <summary>Runs the task now and stores how it went.</summary>
        public void Execute(BaseAppTask task)
        {
            var provider = new AppTaskProvider();
            var args = new AppTaskExecuteEventArgs(task);
            task.Status = AppTaskStatus.Executing;
            provider.SetStatus(task.TaskGuid.ToString(), task.Status);
            try
            {
                task.Execute(new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true });
                task.Status = AppTaskStatus.Executed;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                args.Error = ex;
                task.Status = AppTaskStatus.Error;
            }
            provider.SetStatus(task.TaskGuid.ToString(), task.Status);
            TaskExecuted?.Invoke(this, args);
        }
    }
}
