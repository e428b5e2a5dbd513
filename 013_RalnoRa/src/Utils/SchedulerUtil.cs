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

        public static void SyncScheduler(SchedulerRefresh refreshType)
        {
            if (GlobalVars.GlobalSyncService != null)
            {
                GlobalVars.GlobalSyncService.SyncScheduler(refreshType);
            }
        }
    }
}
