using System;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The network synchronization as the programs reach it: its default client and the mobile
    /// documents service (the back office disposes it on exit when one was started).
    /// </summary>
    public static class DataSync
    {
        /// <summary>The service that receives documents from mobile devices; null while none runs.</summary>
        public static IDisposable MobileDocumentService { get; set; }

        /// <summary>
        /// The terminal's client of the network synchronization: messages to one server or to all, by
        /// the transport the configuration chooses (the shared database or the local network).
        /// </summary>
        public static class DefaultClient
        {
            private static ISyncClient _client;

            /// <summary>The client messages go through; made from the configured sync type when first needed.</summary>
            public static ISyncClient Client
            {
                get
                {
                    if (_client == null)
                    {
                        _client = (SyncType)GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType == SyncType.Database
                            ? (ISyncClient)new DatabaseSyncClient()
                            : new IPSyncClient();
                    }
                    return _client;
                }
                set { _client = value; }
            }

            /// <summary>Sends to one server; without <paramref name="waitForSend"/> the send runs in the background.</summary>
            public static void SendIndividualMessage(ServerIdentifier server, DeliverableMessage message, bool waitForSend = true)
            {
                var client = Client;
                if (waitForSend)
                    client.SendIndividualMessage(server, message);
                else
                    Task.Run(() => client.SendIndividualMessage(server, message));
            }

            /// <summary>Sends to every server; without <paramref name="waitForSend"/> the send runs in the background.</summary>
            public static void SendMessage(DeliverableMessage message, bool waitForSend = true)
            {
                var client = Client;
                if (waitForSend)
                    client.SendMessage(message);
                else
                    Task.Run(() => client.SendMessage(message));
            }
        }
    }
}
