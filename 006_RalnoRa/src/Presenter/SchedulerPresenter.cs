/*
 * Presents scheduler appointments, serving reads from the shared global appointment list and
 * routing saves and deletes through an appointment provider before mirroring each change into that
 * list and reporting it to the data operations manager. A RefreshData event tells the scheduler
 * view model to reload. It fires when a save or delete fails or throws, and when the scheduler
 * synchronizer raises its own refresh event, which the constructor forwards through a weakly held
 * handler. Overlap checks run against the same global list, so they see the edits made here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.ServiceModel;
using RalnoRa.DataSync.Syncers;
using RalnoRa.ViewModel;

namespace RalnoRa.Presenter
{
    public class SchedulerPresenter : PresenterBase<AppointmentBE>
    {
        /// <summary>
        /// Created once per presenter; Get and Exists go to it, not to the global list.
        /// </summary>
        private AppointmentProvider _provider;
        /// <summary>
        /// Kept so the finalizer can remove the exact delegate instance the constructor added.
        /// </summary>
        private EventHandler _syncHandler;
        public event EventHandler RefreshData;

        public SchedulerPresenter()
        {
            _provider = new AppointmentProvider(true);
            RefreshData += SchedulerViewModel.RefreshData;
            // The handler holds the presenter weakly so the static event does not keep it alive.
            WeakReference weakSelf = new WeakReference(this);
            // Declared as null first so the lambda can refer to itself and unsubscribe once the
            // presenter has been collected.
            EventHandler handler = null;
            handler = (s, e) =>
            {
                SchedulerPresenter self = weakSelf.Target as SchedulerPresenter;
                if (self != null)
                    self.SchedulerSynchronizer_RefreshData(s, e);
                else
                    SchedulerSynchronizer.RefreshData -= handler;
            };
            _syncHandler = handler;
            SchedulerSynchronizer.RefreshData += _syncHandler;
        }

        ~SchedulerPresenter()
        {
            // Removes the forwarding handler that the constructor added.
            SchedulerSynchronizer.RefreshData -= _syncHandler;
        }

        /// <summary>
        /// Re-raises the synchronizer's refresh as this presenter's own event, with the presenter
        /// as sender.
        /// </summary>
        private void SchedulerSynchronizer_RefreshData(object sender, EventArgs e)
        {
            if (RefreshData != null)
            {
                RefreshData(this, EventArgs.Empty);
            }
        }

        #region " Implementation"

        /// <summary>
        /// Returns the shared global list itself, not a copy, and ignores LoadFullData. Any change
        /// a caller makes to it changes the cache that every other reader sees.
        /// </summary>
        public override List<AppointmentBE> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalListAppointments;
        }

        public override bool Save(AppointmentBE value, bool isNew)
        {
            try
            {

                // The global list is changed only after the provider reports success, so a failed
                // save leaves the cache as it was.
                if (_provider.Save(value, isNew))
                {
                    #region " Data Sync"

                    if (isNew)
                    {
                        DataOperationsManager.OnCreate(value);
                        // A clone is stored instead of the passed instance, so later edits in the
                        // form do not reach the cache until they are saved again.
                        GlobalVars.GlobalListAppointments.Add((AppointmentBE)value.Clone());
                    }
                    else
                    {
                        DataOperationsManager.OnUpdate(value);
                        int index = GlobalVars.GlobalListAppointments.FindIndex(x => x.Id == value.Id);
                        GlobalVars.GlobalListAppointments[index] = (AppointmentBE)value.Clone();
                    }


                    #endregion
                    return true;
                }
                else
                {
                    // A refused save triggers a refresh so the view shows the stored state again.
                    if (RefreshData != null)
                    {
                        RefreshData(this, EventArgs.Empty);
                    }
                    return false;
                }

            }
            catch (Exception ex)
            {
                // The exception is swallowed: the caller only gets false, and the view is reloaded
                // as for a refused save.
                if (RefreshData != null)
                {
                    RefreshData(this, EventArgs.Empty);
                }
                return false;
            }
        }

        public override bool Delete(AppointmentBE value)
        {
            try
            {
                if (_provider.Delete(value))
                {
                    #region " Data Sync"

                    DataOperationsManager.OnDelete(value);
                    int index = GlobalVars.GlobalListAppointments.FindIndex(x => x.Id == value.Id);
                    GlobalVars.GlobalListAppointments.RemoveAt(index);

                    #endregion
                    return true;
                }
                else
                {
                    if (RefreshData != null)
                    {
                        RefreshData(this, EventArgs.Empty);
                    }
                    return false;
                }

            }
            catch (Exception ex)
            {
                if (RefreshData != null)
                {
                    RefreshData(this, EventArgs.Empty);
                }
                return false;
            }
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((AppointmentBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((AppointmentBE)value);
        }
        #endregion

        public AppointmentBE Get(int Id)
        {
            return _provider.Get(Id);
        }

        /// <summary>
        /// Reads only the cache. SingleOrDefault returns null when no entry has the Id and throws
        /// if more than one does.
        /// </summary>
        public AppointmentBE GetFromGlobal(int Id)
        {
            return GlobalVars.GlobalListAppointments.SingleOrDefault(x => x.Id == Id);
        }

        public bool Exists(int id)
        {
            return _provider.Exists(id);
        }

        /// <summary>
        /// Persists only the reminder and copies only ReminderInfo into the cached entry. Unlike
        /// Save, this method catches no exceptions.
        /// </summary>
        public bool SaveReminder(AppointmentBE value)
        {
            if (_provider.SaveReminder(value))
            {
                DataOperationsManager.OnUpdate(value);
                int index = GlobalVars.GlobalListAppointments.FindIndex(x => x.Id == value.Id);
                GlobalVars.GlobalListAppointments[index].ReminderInfo = value.ReminderInfo;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the other cached appointments whose time range intersects the given one and that
        /// share at least one resource with it.
        /// </summary>
        public List<AppointmentBE> GetAppointmentOverlaps(AppointmentBE appointment)
        {
            List<AppointmentBE> Overlaps = new List<AppointmentBE>();
            for (int i = 0; i < GlobalVars.GlobalListAppointments.Count; i++)
            {
                AppointmentBE pc = GlobalVars.GlobalListAppointments[i];
                bool timeOverlap = false;
                // The appointment is matched by Id and skipped, so a saved appointment never
                // collides with its own cached copy.
                if (pc.Id != appointment.Id)
                {
                    // The four cases are: pc starts earlier and ends inside; pc starts inside and
                    // ends later; pc encloses the appointment; pc lies within it. Ranges that only
                    // touch do not count. For pc 09:00–10:00 against 10:00–11:00 every case fails,
                    // while pc 09:30–10:30 meets the first.
                    if ((pc.StartTime < appointment.StartTime) && (appointment.StartTime < pc.EndTime)
                      && (pc.EndTime <= appointment.EndTime))
                    {
                        timeOverlap = true;
                    }
                    else if ((pc.StartTime > appointment.StartTime) && (pc.StartTime < appointment.EndTime)
                      && (pc.EndTime >= appointment.EndTime))
                    {
                        timeOverlap = true;
                    }
                    else if ((pc.StartTime <= appointment.StartTime) && (pc.EndTime >= appointment.EndTime))
                    {
                        timeOverlap = true;
                    }
                    else if ((pc.StartTime >= appointment.StartTime) && (pc.EndTime <= appointment.EndTime))
                    {
                        timeOverlap = true;
                    }

                    // If either ResourceIds list is null, no overlap is reported, even when the
                    // times intersect.
                    if ((timeOverlap) && (appointment.ResourceIds != null) && (pc.ResourceIds != null))
                    {
                        //now check if it is the same resource
                        for (int j = 0; j < appointment.ResourceIds.Count; j++)
                        {
                            if (pc.ResourceIds.Exists(x => x == appointment.ResourceIds[j]))
                            {
                                Overlaps.Add(pc);
                                // Stops after the first shared resource so pc is added only once.
                                break;
                            }
                        }
                    }
                }
            }
            return Overlaps;
        }
    }
}
