/*
 * Holds the notifications delivered to one client, identified by a Guid created once per instance,
 * and calls OnShowNotificationAction as each one arrives.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.ViewModel
{
    public class NotificationClientViewModel : INotificationClient
    {
        public readonly Guid XD_NotificationClientId = Guid.NewGuid();
        private List<BaseNotification> _notifications = new List<BaseNotification>();

        public Guid Id
        {
            get { return XD_NotificationClientId; }
        }

        public Action OnShowNotificationAction { get; internal set; }

        public List<BaseNotification> Notifications
        {
            get { return _notifications; }
            set { _notifications = value; }
        }

        public void OnNewNotification(BaseNotification notification)
        {
            // The action runs before the add, so while it runs Notifications does not yet hold the
            // new notification.
            OnShowNotificationAction.Invoke();
            _notifications.Add(notification);
        }

        public void OnDismissNotification(BaseNotification notification)
        {
        }
    }
}
