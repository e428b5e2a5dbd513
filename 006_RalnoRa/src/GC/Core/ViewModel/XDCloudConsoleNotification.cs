using System;
using RalnoRa.CloudSync;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A notice of the cloud synchronization service as the cloud console lists it.</summary>
    public class XDCloudConsoleNotification
    {
        public XDCloudConsoleNotification(CloudSyncServiceNotificationKind notificationType, CloudSyncServiceCategory category, string description)
        {
            Date = DateTime.Now;
            NotificationType = notificationType;
            Category = category;
            Description = description;
        }

        public DateTime Date { get; }

        public CloudSyncServiceNotificationKind NotificationType { get; }

        public CloudSyncServiceCategory Category { get; }

        public string Description { get; }
    }
}
