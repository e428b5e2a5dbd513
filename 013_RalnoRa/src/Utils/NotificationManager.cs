using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Hands the notifications received by this terminal (from the network or from its own
    /// code) to the registered clients, and tells them when one is dismissed.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly object _lock = new object();
        private static List<INotificationClient> _clients = new List<INotificationClient>();

        /// <summary>Starts with no clients registered.</summary>
        public static void Initialize()
        {
            lock (_lock)
            {
                _clients = new List<INotificationClient>();
            }
        }

        /// <summary>A client is registered once, by its id.</summary>
        public static void RegisterClient(INotificationClient client)
        {
            lock (_lock)
            {
                if (client != null && _clients.All(c => c.Id != client.Id))
                    _clients.Add(client);
            }
        }

        public static void UnregisterClient(INotificationClient client)
        {
            lock (_lock)
            {
                if (client != null)
                    _clients.RemoveAll(c => c.Id == client.Id);
            }
        }

        /// <summary>
        /// Gives the notification to every client; when it is dismissed, every client is told.
        /// </summary>
        public static void InternalNotify(BaseNotification notification)
        {
            if (notification == null)
                return;

            notification.Dismissed += (sender, args) =>
            {
                foreach (var client in Clients())
                    client.OnDismissNotification(notification);
            };

            foreach (var client in Clients())
                client.OnNewNotification(notification);
        }

        private static List<INotificationClient> Clients()
        {
            lock (_lock)
            {
                return _clients.ToList();
            }
        }
    }
}
