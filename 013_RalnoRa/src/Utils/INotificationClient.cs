using System;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A view that shows the notifications the terminal receives.
    /// </summary>
    public interface INotificationClient
    {
        Guid Id { get; }

        void OnNewNotification(BaseNotification notification);

        void OnDismissNotification(BaseNotification notification);
    }
}
