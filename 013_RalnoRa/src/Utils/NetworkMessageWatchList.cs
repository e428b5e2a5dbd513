using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The messages sent to the other terminals that wait for their replies. Each reply that comes
    /// in is handed to the message it answers (by identifier), which decides what it means; the
    /// message is dropped once it stops processing, every terminal it was sent to has replied, or
    /// it has waited longer than Timeout.
    /// </summary>
    public static class NetworkMessageWatchList
    {
        private class WatchedMessage
        {
            public ISynchronousNetworkMessage Message;
            public HashSet<string> PendingServers;
            public DateTime SentAt;
        }

        private static readonly object _lock = new object();
        private static readonly Dictionary<Guid, WatchedMessage> _watched = new Dictionary<Guid, WatchedMessage>();

        public static TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Starts waiting for the replies of the given terminals to the message.
        /// </summary>
        public static void WatchMessage(IEnumerable<ServerIdentifier> servers, ISynchronousNetworkMessage message)
        {
            lock (_lock)
            {
                DropExpired();
                _watched[message.Identifier] = new WatchedMessage
                {
                    Message = message,
                    PendingServers = new HashSet<string>((servers ?? Enumerable.Empty<ServerIdentifier>()).Where(s => s != null).Select(Key)),
                    SentAt = DateTime.Now
                };
            }
        }

        /// <summary>
        /// Hands a reply to the message it answers; a reply to no watched message is ignored.
        /// </summary>
        public static void ProcessResponse(INetworkMessageResponse response)
        {
            WatchedMessage watched;
            lock (_lock)
            {
                DropExpired();
                if (response == null || !_watched.TryGetValue(response.MessageIdentifier, out watched))
                    return;
                if (response.ServerIdentity != null)
                    watched.PendingServers.Remove(Key(response.ServerIdentity));
            }

            watched.Message.AddResponse(response);

            lock (_lock)
            {
                if (!watched.Message.ContinueProcessing || watched.PendingServers.Count == 0)
                    _watched.Remove(response.MessageIdentifier);
            }
        }

        private static void DropExpired()
        {
            foreach (Guid id in _watched.Where(x => DateTime.Now - x.Value.SentAt > Timeout).Select(x => x.Key).ToList())
                _watched.Remove(id);
        }

        private static string Key(ServerIdentifier server)
        {
            return server.IP + ":" + server.Port + ":" + server.Pid;
        }
    }
}
