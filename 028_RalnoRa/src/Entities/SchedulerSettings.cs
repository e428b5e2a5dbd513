/*
 * Holds scheduler working hours and rules, with a member-by-member copy. The defaults are
 * WeekDays.WorkDays, a working day from 9:30 to 18:30, and appointment overlap allowed.
 */
using System;

namespace RalnoRa.Entities
{
    public class SchedulerSettings
    {
        #region Properties

        private WeekDays _workDays = WeekDays.WorkDays;
        public WeekDays WorkDays
        {
            get { return _workDays; }
            set { _workDays = value; }
        }

        /// <summary>
        /// TimeSpan(9, 30, 0) is 9 hours 30 minutes from midnight, and WorkTimeEnd uses the same
        /// form for 18:30.
        /// </summary>
        private TimeSpan _workTimeStart = new TimeSpan(9, 30, 0);
        public TimeSpan WorkTimeStart
        {
            get { return _workTimeStart; }
            set { _workTimeStart = value; }
        }

        private TimeSpan _workTimeEnd = new TimeSpan(18, 30, 0);
        public TimeSpan WorkTimeEnd
        {
            get { return _workTimeEnd; }
            set { _workTimeEnd = value; }
        }

        private bool _allowResourceAppointmentOverlap = true;
        public bool AllowResourceAppointmentOverlap
        {
            get { return _allowResourceAppointmentOverlap; }
            set { _allowResourceAppointmentOverlap = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// MemberwiseClone copies every field of this instance, so the returned object carries the
        /// current values, not the defaults of the SchedulerSettings created just before.
        /// </summary>
        public SchedulerSettings Clone()
        {
            SchedulerSettings retn = new SchedulerSettings();
            retn = (SchedulerSettings)this.MemberwiseClone();
            return retn;
        }

        #endregion


    }
}
