using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync
{
    /// <summary>
    /// Listens to the changes saved on this terminal and asks the scheduler program to reload what
    /// changed: appointments, customers, items or users.
    /// </summary>
    public class SchedulerSyncService : IDataOperationListener
    {
        public void OnCreate(object entity) { Sync(entity); }

        public void OnUpdate(object entity) { Sync(entity); }

        public void OnRead(object entity) { }

        public void OnDelete(object entity) { }

        public void OnCheckEdition(EntityCheckMessage message) { }

        public List<Type> GetTypesToListen()
        {
            return new List<Type> { typeof(AppointmentBE), typeof(Entity), typeof(ItemBE), typeof(UserBE) };
        }

        public void Dispose() { }

        private static void Sync(object entity)
        {
            if (entity is AppointmentBE) SchedulerUtil.SyncScheduler(SchedulerRefresh.Appointments);
            else if (entity is Entity) SchedulerUtil.SyncScheduler(SchedulerRefresh.Clients);
            else if (entity is ItemBE) SchedulerUtil.SyncScheduler(SchedulerRefresh.Items);
            else if (entity is UserBE) SchedulerUtil.SyncScheduler(SchedulerRefresh.Users);
        }
    }
}
