/*
 * Passes a synced message's object to GlobalVars.KitchenWeightNotify as a
 * KitchenWeightNotification; an object of any other type arrives there as null.
 */
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.DataSync
{
    public class KitchenWeightNotificationInjector : ISyncInjector
    {
        public void Inject(SyncMessage message)
        {
            var notif = message.Object as KitchenWeightNotification;
            GlobalVars.KitchenWeightNotify(this, notif);
        }
    }
}
