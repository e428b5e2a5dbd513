using System;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// Tells the open task screens that the user tasks changed (here or on another terminal); the
    /// sender of Updated is the UserTasksRefreshType that says which tables to read again.
    /// </summary>
    public static class UserTasksSynchronizer
    {
        public static EventHandler Updated;

        public static void OnUpdated(UserTasksRefreshType refreshType)
        {
            Updated?.Invoke(refreshType, EventArgs.Empty);
        }
    }
}
