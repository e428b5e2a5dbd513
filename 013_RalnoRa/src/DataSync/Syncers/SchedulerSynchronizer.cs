using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// Applies appointment changes received from other terminals to the shared appointment list
    /// (GlobalVars.GlobalListAppointments) and tells the open schedulers to refresh (RefreshData).
    /// </summary>
    public class SchedulerSynchronizer : InMemoryOperationProvider
    {
        /// <summary>Raised after each change received, so that open calendars reload their appointments.</summary>
        public static event EventHandler RefreshData;

        private static void OnRefreshData()
        {
            RefreshData?.Invoke(null, EventArgs.Empty);
        }

        public IEnumerable GetList()
        {
            return GlobalVars.GlobalListAppointments;
        }

        void InMemoryOperationProvider.Save(object entity)
        {
            var appointment = entity as AppointmentBE;
            if (appointment == null)
                return;
            if (GlobalVars.GlobalListAppointments == null)
                GlobalVars.GlobalListAppointments = new List<AppointmentBE>();
            GlobalVars.GlobalListAppointments.Add(appointment);
            OnRefreshData();
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            var appointment = entity as AppointmentBE;
            int index = appointment == null || GlobalVars.GlobalListAppointments == null ? -1 : GlobalVars.GlobalListAppointments.FindIndex(x => x.Id == appointment.Id);
            if (index >= 0)
                GlobalVars.GlobalListAppointments[index] = appointment;
            OnRefreshData();
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            var appointment = entity as AppointmentBE;
            if (appointment != null && GlobalVars.GlobalListAppointments != null)
                GlobalVars.GlobalListAppointments.RemoveAll(x => x.Id == appointment.Id);
            OnRefreshData();
        }

        public void ReloadList()
        {
            GlobalVars.GlobalListAppointments = new AppointmentProvider(true).GetAll();
            OnRefreshData();
        }
    }
}
