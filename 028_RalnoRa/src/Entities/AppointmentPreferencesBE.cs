/*
 * Holds a set of integer appointment settings plus one string, FieldVisibleInCalendar, with plain
 * get/set properties. The class adds no validation, so any int is stored as given. Clone gives a
 * separate copy for editing.
 */
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class AppointmentPreferencesBE
    {
        #region Variables

        private int _subject;
        private int _location;
        private int _duration;
        private int _start;
        private int _end;
        private int _allDay;
        private int _entityKeyId;
        private int _resources;
        private int _label;
        private int _status;
        private int _reminder;
        private int _recurrence;
        private int _description;
        private string _fieldVisibleInCalendar;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// A new instance starts with every int field at 0 and FieldVisibleInCalendar at null.
        /// </summary>
        public AppointmentPreferencesBE()
        {
        }

        #endregion Constructors

        #region Properties

        public int Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public int Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public int Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public int End
        {
            get { return _end; }
            set { _end = value; }
        }

        public int AllDay
        {
            get { return _allDay; }
            set { _allDay = value; }
        }

        public int EntityKeyId
        {
            get { return _entityKeyId; }
            set { _entityKeyId = value; }
        }

        public int Resources
        {
            get { return _resources; }
            set { _resources = value; }
        }

        public int Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public int Reminder
        {
            get { return _reminder; }
            set { _reminder = value; }
        }

        public int Recurrence
        {
            get { return _recurrence; }
            set { _recurrence = value; }
        }

        public int Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string FieldVisibleInCalendar
        {
            get { return _fieldVisibleInCalendar; }
            set { _fieldVisibleInCalendar = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// MemberwiseClone copies every field. Since the fields are ints plus an immutable string,
        /// changing the copy never affects the original.
        /// </summary>
        public AppointmentPreferencesBE Clone()
        {
            return (AppointmentPreferencesBE)this.MemberwiseClone();
        }

        #endregion Methods
    }
}
