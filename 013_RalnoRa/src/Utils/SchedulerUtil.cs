namespace RalnoRa.Utils
{
    /// <summary>
    /// Tells the scheduler program of this machine what to reload, through the running sync
    /// service (XDDataSyncService.SyncScheduler starts it with XDREFRESH and the refresh kind).
    /// </summary>
    public static class SchedulerUtil
    {
        /// <summary>Whether the scheduler can be reached: the sync service runs; otherwise infoMessage says so.</summary>
        public static bool CanExecuteSync(out string infoMessage)
        {
            if (GlobalVars.GlobalSyncService == null)
            {
                infoMessage = "The sync service is not running.";
                return false;
            }
            infoMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Whether the employee can open the scheduler: the sync service it is started through runs
        /// and the employee is one of the program's; otherwise infoMessage says why not.
        /// </summary>
        public static bool CanExecuteOpen(int employeeId, out string infoMessage)
        {
            if (!CanExecuteSync(out infoMessage))
            {
                return false;
            }

            if (GlobalVars.GlobalListEmployee == null || !GlobalVars.GlobalListEmployee.Exists(x => x.Id == employeeId))
            {
                infoMessage = "The employee " + employeeId + " is not known.";
                return false;
            }

            infoMessage = string.Empty;
            return true;
        }

        public static void SyncScheduler(SchedulerRefresh refreshType)
        {
            if (GlobalVars.GlobalSyncService != null)
            {
                GlobalVars.GlobalSyncService.SyncScheduler(refreshType);
            }
        }
    }
}
