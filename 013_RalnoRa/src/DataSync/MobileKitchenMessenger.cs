/*
 * Sends kitchen entity create, update and delete events to connected kitchen displays. Each public
 * method wraps the entity in a SyncMessage with its runtime type and operation. It builds one
 * deliverable from that message and passes the same deliverable to every server whose DeviceType
 * is exactly "Kitchen Display". Errors from building or sending are caught and logged rather than
 * thrown.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.DataSync
{
    public static class MobileKitchenMessenger
    {
        /// <summary>
        /// Sends to one server through the shared DataSync default client, with the same false flag
        /// for every kitchen send.
        /// </summary>
        private static void SendMessage(ServerIdentifier identifier, DeliverableMessage message)
        {
            RalnoRa.Utils.DataSync.DefaultClient.SendIndividualMessage(identifier, message, false);
        }

        public static void OnCreateKitchen(object entity)
        {
            // GetType runs on the entity before the try block, so a null entity throws to the
            // caller instead of being logged.
            var syncMessage = new SyncMessage();
            syncMessage.Object = entity;
            syncMessage.ObjectType = entity.GetType();
            syncMessage.Operation = SyncMessage.OperationType.Create;
            try
            {
                var deliv = syncMessage.MakeDeliverable();
                // The try wraps the whole loop, so an exception on one server stops delivery to
                // the servers after it.
                foreach (var server in NetworkSyncUtils.Connection.GetCopyOfAvailableServerList())
                {
                    // String == is ordinal and case-sensitive, so "kitchen display" or a trailing
                    // space would not match.
                    if (server.DeviceType == "Kitchen Display") {
                        SendMessage(server, deliv);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Write("DataSyncError OnCreateKitchen: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the same Create message as the broadcast overload but sends it only to the given
        /// server, and skips it silently if that server is not a kitchen display.
        /// </summary>
        public static void OnCreateKitchen(object entity, ServerIdentifier server)
        {
            var syncMessage = new SyncMessage();
            syncMessage.Object = entity;
            syncMessage.ObjectType = entity.GetType();
            syncMessage.Operation = SyncMessage.OperationType.Create;
            try
            {
                var deliv = syncMessage.MakeDeliverable();
                if (server.DeviceType == "Kitchen Display")
                {
                    SendMessage(server, deliv);
                }
            }
            catch (System.Exception e)
            {
                Log.Write("DataSyncError OnCreateKitchen: " + e.Message);
            }
        }

        public static void OnDeleteKitchen(object entity)
        {
            var syncMessage = new SyncMessage();
            syncMessage.Object = entity;
            syncMessage.ObjectType = entity.GetType();
            syncMessage.Operation = SyncMessage.OperationType.Delete;
            try
            {
                var deliv = syncMessage.MakeDeliverable();
                foreach (var server in NetworkSyncUtils.Connection.GetCopyOfAvailableServerList())
                {
                    if (server.DeviceType == "Kitchen Display")
                    {
                        SendMessage(server, deliv);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Write("DataSyncError OnDeleteKitchen: " + e.Message);
            }
        }

        /// <summary>
        /// The object initializer produces the same kind of message as the other methods, here with
        /// the Update operation.
        /// </summary>
        public static void OnUpdateKitchen(object entity)
        {
            // Call constructor for SyncMessage to set the required parameters.
            var syncMessage = new SyncMessage()
            {
                Object = entity,
                ObjectType = entity.GetType(),
                Operation = SyncMessage.OperationType.Update
            };

            try
            {
                // Create a deliverable message from your SyncMessage.
                var deliv = syncMessage.MakeDeliverable();

                // Iterate through all available servers.
                foreach (var server in NetworkSyncUtils.Connection.GetCopyOfAvailableServerList())
                {
                    // Check if the server type is "Kitchen Display".
                    if (server.DeviceType == "Kitchen Display")
                    {
                        // Send the deliverable message to the individual server.
                        SendMessage(server, deliv);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Log if there is an error.
                Log.Write("DataSyncError OnUpdateKitchen: " + e.Message);
            }
        }
    }
}
