namespace RalnoRa.Utils
{
    /// <summary>
    /// Tells the scheduler program of this machine what to reload, through the running sync
    /// service (XDDataSyncService.SyncScheduler starts it with XDREFRESH and the refresh kind).
    /// </summary>
    public static class SchedulerUtil
    {
        public static void SyncScheduler(SchedulerRefresh refreshType)
        {
            if (GlobalVars.GlobalSyncService != null)
            {
                GlobalVars.GlobalSyncService.SyncScheduler(refreshType);
            }
        }
    }
}
