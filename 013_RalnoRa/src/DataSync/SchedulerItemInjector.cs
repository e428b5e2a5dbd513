/*
 * Ignores the message contents and asks SchedulerUtil to resync the scheduler's items.
 */
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.DataSync
{
    public class SchedulerItemInjector : ISyncInjector
    {
        public void Inject(SyncMessage message)
        {
            SchedulerUtil.SyncScheduler(SchedulerRefresh.Items);
        }
    }
}
