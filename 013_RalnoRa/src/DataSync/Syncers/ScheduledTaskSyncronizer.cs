using System;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// Tells the task scheduler service of the scheduled tasks changed on another terminal: the
    /// change (Create, Update, Delete, or List when the whole list was read again) and the task.
    /// </summary>
    public static class ScheduledTaskSyncronizer
    {
        public static event EventHandler<ScheduledTaskSincronizerEventArgs> ScheduledTaskChanged;

        public static void OnScheduledTaskChanged(DataOperations action, ScheduledTask task)
        {
            ScheduledTaskChanged?.Invoke(null, new ScheduledTaskSincronizerEventArgs { Action = action, Task = task });
        }
    }

    public class ScheduledTaskSincronizerEventArgs : EventArgs
    {
        public DataOperations Action { get; set; }

        public ScheduledTask Task { get; set; }
    }
}
