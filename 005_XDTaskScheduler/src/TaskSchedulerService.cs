/*
 * Drives the scheduled tasks. StartExecution loads one executioner per active task and starts a
 * 30-second timer. Each tick starts every executioner that is due and not running, earliest first.
 * The list follows data changes through the ScheduledTaskChanged event, which adds, refreshes,
 * removes or reloads executioners by task Id. Execute returns once the background run is queued,
 * so a tick does not wait for tasks to finish.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.DataSync.Syncers;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace XDTaskScheduler
{
    internal class TaskSchedulerService
    {
        private readonly Timer _timer;
        /// <summary>
        /// Not readonly because List events and StartExecution replace it as a whole; the timer
        /// reads whichever list is current when it ticks.
        /// </summary>
        private List<TaskExecutioner> _executingTasks = new List<TaskExecutioner>();
        private readonly TaskSchedulerManager _schedulerManager = new TaskSchedulerManager();
        private static readonly NLog.Logger _logger = LogManager.GetLogger("seltenor");
        private readonly string serviceName = "XDTaskScheduler";

        public TaskSchedulerService()
        {
            // The interval is in milliseconds, so a task starts up to 30 seconds after its
            // NextExecutionDate.
            _timer = new Timer(30000);
            _timer.Elapsed += (sender, e) =>
            {
                List<TaskExecutioner> taskToExecute = new List<TaskExecutioner>();
                // Due means a NextExecutionDate at or before now with no run in progress, so
                // MaxValue dates are never due. The selection is copied into its own list before
                // the loop starts the tasks.
                taskToExecute.AddRange(_executingTasks.Where(task => !task.Executing
                && task.NextExecutionDate <= DateTime.Now).OrderBy(task => task.NextExecutionDate));

                foreach (var task in taskToExecute)
                {
                    try
                    {
                        _logger.Info(serviceName + " - About to execute Task " + task.Task.Description);
                        task.Execute();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, serviceName + " - Error Executing Task " + task.Task.Description);
                    }
                }
            };
            // The static event keeps a reference to this service, and each change arrives through
            // ProcessTaskChange.
            ScheduledTaskSyncronizer.ScheduledTaskChanged += ProcessTaskChange;
        }

        /// <summary>
        /// Create adds an executioner only for an untracked task, reloaded by Id. Update adds an
        /// untracked task as it came in the event, drops a tracked task that is now inactive, and
        /// otherwise reloads the task and recomputes its dates. Delete removes a tracked task, and
        /// List rebuilds the whole list from the active tasks.
        /// </summary>
        private void ProcessTaskChange(object sender, ScheduledTaskSincronizerEventArgs e)
        {
            _logger.Trace(_logger.Name, $"{serviceName} - Processing Task Change: {e.Action} - {e.Task.Description} ({e.Task.Id})");
            try
            {
                ScheduledTaskProvider taskProvider = new ScheduledTaskProvider();
                if (e.Action == DataOperations.Create)
                {
                    if (!FindExecutingTask(e.Task.Id, out _))
                    {
                        // No puede pasar, ya que las tareas se crean como inactivas
                        // Si estuviera activa, se obtienen con toda la info en el primer evento del timer
                        // y esta se crea aparte
                        // Aún así, se crean, por si acaso.
                        var task = taskProvider.Get(e.Task.Id);
                        _executingTasks.Add(new TaskExecutioner(task));
                    }
                }
                else if (e.Action == DataOperations.Update)
                {
                    if (!FindExecutingTask(e.Task.Id, out TaskExecutioner executioner))
                    {
                        // An inactive task added here gets MaxValue as its next date, so it stays
                        // in the list without running until a later change.
                        executioner = new TaskExecutioner(e.Task);
                        _executingTasks.Add(executioner);
                    }
                    else if (!e.Task.Active)
                    {
                        _executingTasks.Remove(executioner);
                    }
                    else
                    {
                        var task = taskProvider.Get(e.Task.Id);
                        executioner.UpdateExecutionTask(task);
                    }
                }
                else if (e.Action == DataOperations.Delete)
                {
                    if (FindExecutingTask(e.Task.Id, out TaskExecutioner executioner))
                    {
                        _executingTasks.Remove(executioner);
                    }
                }
                else if (e.Action == DataOperations.List)
                {
                    // Volvemos a obtener la lista de tareas ya ordenada
                    _executingTasks = GetAllExecutingTasks();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, serviceName + " - Error syncronizing tasks List");
            }
        }

        /// <summary>
        /// Returns the first executioner whose task has that Id, or null with false.
        /// </summary>
        private bool FindExecutingTask(Guid taskId, out TaskExecutioner executioner)
        {
            executioner = _executingTasks.Find(x => x.Task.Id == taskId);
            return (executioner != null);
        }

        public void StartExecution()
        {
            try
            {
                // Ya las tenemos ordenadas por próxima ejecución al aplicar el método
                _executingTasks = GetAllExecutingTasks();
                _timer.Start();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, serviceName + " - Error obtaining tasks list");
                // Rethrown after logging, so a failed load stops startup and the timer is never
                // started.
                throw;
            }
        }

        private List<TaskExecutioner> GetAllExecutingTasks()
        {
            // Each constructor computes its dates, possibly with a history lookup for recovery,
            // before the list is sorted.
            return _schedulerManager.GetAllActiveTasks().Select(task => new TaskExecutioner(task))
                .OrderBy(task => task.NextExecutionDate).ToList();
        }
    }
}
