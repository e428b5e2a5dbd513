/*
 * Ignores the message contents and asks SchedulerUtil to resync the scheduler's clients.
 */
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.DataSync
{
    public class SchedulerCustomerInjector : ISyncInjector
    {
        public void Inject(SyncMessage message)
        {
            SchedulerUtil.SyncScheduler(SchedulerRefresh.Clients);
        }
    }
}
