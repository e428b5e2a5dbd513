/*
 * Publishes scheduler entity create, update and delete events through the default DataSync
 * client's general SendMessage rather than to individual servers. Each method wraps the entity in
 * a SyncMessage that carries its runtime type and the operation, and logs the call to the console.
 * It then converts the message to a deliverable inside a try block, so build or send errors are
 * printed instead of thrown.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.DataSync
{
    public static class SchedulerMessenger
    {
        private static ISyncClient _client;
        
        private static void SendMessage(DeliverableMessage message)
        {
            // Unlike the kitchen and printer messengers, no server list or device type filter is
            // applied here.
            RalnoRa.Utils.DataSync.DefaultClient.SendMessage(message, false);
        }

        public static void OnCreate(object entity)
        {
            // GetType runs before the try, so a null entity throws to the caller rather than being
            // printed.
            var syncMessage = new SyncMessage();
            syncMessage.Object = entity;
            syncMessage.ObjectType = entity.GetType();
            syncMessage.Operation = SyncMessage.OperationType.Create;
            Console.WriteLine("SchedulerMessenger Ini: OnCreate");

            try
            {
                SendMessage(syncMessage.MakeDeliverable());
            }
            catch (Exception e)
            {
                Console.WriteLine("SchedulerMessenger OnCreate: " + e.Message);
            }
        }

        public static void OnUpdate(object entity)
        {
            var syncMessage = new SyncMessage();
            syncMessage.Object = entity;
            syncMessage.ObjectType = entity.GetType();
            syncMessage.Operation = SyncMessage.OperationType.Update;

            Console.WriteLine("SchedulerMessenger Ini: OnUpdate");

            try
            {
                SendMessage(syncMessage.MakeDeliverable());
            }
            catch (Exception e)
            {
                Console.WriteLine("SchedulerMessenger OnUpdate: " + e.Message);
            }
        }

        public static void OnDelete(object entity)
        {
            var syncMessage = new SyncMessage();
            syncMessage.Object = entity;
            syncMessage.ObjectType = entity.GetType();
            syncMessage.Operation = SyncMessage.OperationType.Delete;

            Console.WriteLine("SchedulerMessenger Ini: OnDelete");

            try
            {
                SendMessage(syncMessage.MakeDeliverable());
            }
            catch (Exception e)
            {
                Console.WriteLine("SchedulerMessenger OnDelete: " + e.Message.ToString());
            }

        }


    }
}
