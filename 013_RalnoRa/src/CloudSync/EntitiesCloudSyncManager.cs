using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.CloudSync
{
    /// <summary>
    /// Sends the entities of this database to the cloud account (the XDCloud settings): each table
    /// that a cloud table configuration describes (a class implementing ICloudTableConfigProvider,
    /// mapped to its entity type by CloudSyncConfigMappingAttribute) goes in batches of changed
    /// rows; a batch the service accepts gets its rows' sync stamp written back. The service's
    /// address is <see cref="BaseUrl"/>.
    /// </summary>
    public class EntitiesCloudSyncManager
    {
        /// <summary>Address of the cloud synchronization service.</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8447/cloudsync";

        /// <summary>Rows sent per request.</summary>
        private static int BatchSize => IniFile.CloudSyncBatch > 0 ? IniFile.CloudSyncBatch : 500;

        private readonly Dictionary<ICloudTableConfigProvider, CloudSyncConfigMappingAttribute> _providers;
        private ClientWebSocket _webSocket;
        private int _synchronizing;

        public EntitiesCloudSyncManager()
        {
            _providers = FindProviders(false);
        }

        public bool IsSynchronizing => _synchronizing != 0;

        public bool WebSocketConnected => _webSocket != null && _webSocket.State == WebSocketState.Open;

        /// <summary>The cloud settings last saved from the cloud console.</summary>
        public XDCloud CloudConfig { get; set; }

        /// <summary>The entity types that have a cloud table configuration.</summary>
        public List<Type> SynchronizedTypes => _providers.Values.Select(m => m.Type).Distinct().ToList();

        /// <summary>
        /// The table configuration of an entity type that takes part in the given operations, or
        /// null when the type is not synchronized.
        /// </summary>
        public ICloudTableConfigProvider GetCloudTableConfigProvider(Type entityType, DataOperations operations = DataOperations.All)
        {
            return _providers.FirstOrDefault(p => p.Value.Type == entityType
                                                  && (p.Value.Operations == default(DataOperations) || (p.Value.Operations & operations) != 0)).Key;
        }

        /// <summary>Sends the changed rows of every table.</summary>
        public Task SyncAction()
        {
            return Task.Run(() =>
            {
                if (Interlocked.Exchange(ref _synchronizing, 1) != 0)
                    return;
                try
                {
                    foreach (var provider in _providers.Keys)
                        SendPendingRows(provider, BatchSize);
                }
                finally
                {
                    _synchronizing = 0;
                }
            });
        }

        /// <summary>Sends every changed row of one table.</summary>
        public Task FullEntitySyncAction(ICloudTableConfigProvider provider)
        {
            return Task.Run(() =>
            {
                if (provider == null)
                    return;
                while (SendPendingRows(provider, BatchSize) == BatchSize)
                {
                }
            });
        }

        /// <summary>Asks the cloud to forget the documents dated between the two days.</summary>
        public Task ClearDocumentsBetweenDates(DateTime startDate, DateTime endDate)
        {
            return Task.Run(() => Send("documents/clear", new { StartDate = startDate.Date, EndDate = endDate.Date }));
        }

        /// <summary>
        /// Sends one entity at once after it was created, changed or deleted here; false when its
        /// type is not synchronized or the service refused it.
        /// </summary>
        public bool SyncEntity(object entity, DataOperations operation)
        {
            var provider = entity == null ? null : GetCloudTableConfigProvider(entity.GetType(), operation);
            if (provider == null)
                return false;

            var manager = new CloudSyncTableConfigManager(provider);
            var table = operation == DataOperations.Delete ? manager.FillDeleteEntity(entity) : manager.FillSingleEntity(entity);
            if (table == null || table.Values.Count == 0)
                return false;

            if (!Send("entities", new[] { table }))
                return false;
            if (operation != DataOperations.Delete)
                provider.UpdateCloudSyncStamp(table, table.Values.Cast<object>().ToList(), Db.CurrentDatabase);
            return true;
        }

        /// <summary>
        /// Opens the cloud's notification channel (the service address with the ws scheme, path
        /// "notifications"); each message it sends is reported as a synchronization notice.
        /// </summary>
        public void StartWebSocketCloudConnection()
        {
            if (_webSocket != null && _webSocket.State == WebSocketState.Open)
                return;

            var address = new UriBuilder(BaseUrl.TrimEnd('/') + "/notifications");
            address.Scheme = address.Scheme == Uri.UriSchemeHttps ? "wss" : "ws";
            _webSocket = new ClientWebSocket();
            var socket = _webSocket;

            Task.Run(async () =>
            {
                try
                {
                    await socket.ConnectAsync(address.Uri, CancellationToken.None);
                    var buffer = new byte[4096];
                    while (socket.State == WebSocketState.Open)
                    {
                        var message = new StringBuilder();
                        WebSocketReceiveResult received;
                        do
                        {
                            received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            message.Append(Encoding.UTF8.GetString(buffer, 0, received.Count));
                        } while (!received.EndOfMessage && received.MessageType != WebSocketMessageType.Close);

                        if (received.MessageType == WebSocketMessageType.Close)
                            break;
                        CloudSyncService.Instance.NotifySynchronization(message.ToString(), CloudSyncServiceCategory.Synchronization);
                    }
                }
                catch (Exception ex)
                {
                    CloudSyncService.Instance.NotifyError("WebSocket: " + ex.Message, ex, CloudSyncServiceCategory.Synchronization);
                }
            });
        }

        /// <summary>Sends up to <paramref name="limit"/> changed rows of a table; the number sent.</summary>
        private int SendPendingRows(ICloudTableConfigProvider provider, int limit)
        {
            var table = new CloudSyncTableConfigManager(provider).Fill(limit);
            if (table == null || table.Values.Count == 0)
                return 0;

            if (!Send("entities", new[] { table }))
            {
                CloudSyncService.Instance.NotifyWarning(provider.TypeName + ": " + table.Values.Count + " rows not accepted", CloudSyncServiceCategory.Entities);
                return 0;
            }

            provider.UpdateCloudSyncStamp(table, table.Values.Cast<object>().ToList(), Db.CurrentDatabase);
            CloudSyncService.Instance.NotifySynchronization(provider.TypeName + ": " + table.Values.Count, CloudSyncServiceCategory.Entities);
            return table.Values.Count;
        }

        /// <summary>
        /// The table configurations of this library: the ones for accumulated totals or the others.
        /// </summary>
        internal static Dictionary<ICloudTableConfigProvider, CloudSyncConfigMappingAttribute> FindProviders(bool accumulated)
        {
            var result = new Dictionary<ICloudTableConfigProvider, CloudSyncConfigMappingAttribute>();
            foreach (var type in typeof(EntitiesCloudSyncManager).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(ICloudTableConfigProvider).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                var mapping = (CloudSyncConfigMappingAttribute)Attribute.GetCustomAttribute(type, typeof(CloudSyncConfigMappingAttribute));
                if (mapping != null && mapping.IsAccumulated == accumulated)
                    result.Add((ICloudTableConfigProvider)Activator.CreateInstance(type), mapping);
            }
            return result;
        }

        /// <summary>
        /// Posts a JSON body to a route of the service, on behalf of the cloud account of the
        /// settings; true when the service accepts it.
        /// </summary>
        internal static bool Send(string route, object data)
        {
            var account = ConfigHelper.Load<RalnoRa.Entities.XDCloud>(RalnoRa.Entities.XDCloud.IConfigId) ?? new RalnoRa.Entities.XDCloud();
            var body = JsonConvert.SerializeObject(new { account.Account, account.StoreId, Terminal = IniFile.Terminal, Data = data });
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString(BaseUrl.TrimEnd('/') + "/" + route, "POST", body);
                }
                return true;
            }
            catch (WebException ex)
            {
                CloudSyncService.Instance.NotifyError(route + ": " + ex.Message, ex, CloudSyncServiceCategory.Synchronization);
                return false;
            }
        }
    }
}
