// DevExpress WPF stand-in: DevExpress.XtraScheduler, the scheduler's data (appointments, resources, labels, statuses,
// time intervals, storage events) as plain objects with the members the back office's code uses. A storage holds its
// appointments in memory; drawing, reminders timing and recurrence are not done.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace DevExpress.XtraScheduler
{
    public class TimeInterval
    {
        public TimeInterval() { }
        public TimeInterval(DateTime start, DateTime end) { Start = start; End = end; }
        public TimeInterval(DateTime start, TimeSpan duration) : this(start, start + duration) { }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan Duration => End - Start;
        public bool AllDay => Start.TimeOfDay == TimeSpan.Zero && End.TimeOfDay == TimeSpan.Zero && End > Start;
        public bool Contains(DateTime date) => date >= Start && date < End;
    }

    public class TimeOfDayInterval
    {
        public TimeOfDayInterval() { }
        public TimeOfDayInterval(TimeSpan start, TimeSpan end) { Start = start; End = end; }
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
        public TimeSpan Duration => End - Start;
    }

    public enum AppointmentType { Normal, Pattern, Occurrence, ChangedOccurrence, DeletedOccurrence }
    public enum AppointmentStatusType { Free, Tentative, Busy, OutOfOffice, WorkingElsewhere, Custom }
    public enum UsedAppointmentType { None, Recurring, NonRecurring, All }
    public enum SchedulerViewType { Day, WorkWeek, Week, Month, Timeline, FullWeek, Gantt }
    public enum SchedulerGroupType { None, Date, Resource }

    [Flags]
    public enum WeekDays { Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }

    public abstract class WorkDay
    {
    }

    public class WeekDaysWorkDay : WorkDay
    {
        public WeekDaysWorkDay(WeekDays weekDays) { WeekDays = weekDays; }
        public WeekDays WeekDays { get; }
    }

    public class Holiday : WorkDay
    {
        public Holiday(DateTime date, string displayName) { Date = date; DisplayName = displayName; }
        public DateTime Date { get; }
        public string DisplayName { get; }
    }

    public class WorkDaysCollection : List<WorkDay>
    {
        public void Add(WeekDays weekDays) => Add(new WeekDaysWorkDay(weekDays));
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public enum FirstDayOfWeek { System, Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

    /// <summary>The values of an appointment's or resource's custom fields, by field name.</summary>
    public class CustomFieldCollection
    {
        readonly List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();
        public object this[string name]
        {
            get => _values.FirstOrDefault(v => v.Key == name).Value;
            set
            {
                int i = _values.FindIndex(v => v.Key == name);
                if (i < 0) _values.Add(new KeyValuePair<string, object>(name, value));
                else _values[i] = new KeyValuePair<string, object>(name, value);
            }
        }
        public object this[int index]
        {
            get => index < _values.Count ? _values[index].Value : null;
            set => _values[index] = new KeyValuePair<string, object>(_values[index].Key, value);
        }
        public int Count => _values.Count;
    }

    /// <summary>Settings kept for compatibility with older scheduler versions.</summary>
    public static class SchedulerCompatibility
    {
        /// <summary>Whether objects in the scheduler's XML (recurrence, reminders) are written as Base64.</summary>
        public static bool Base64XmlObjectSerialization { get; set; } = true;
    }

    /// <summary>How an appointment repeats (the scheduler's XML); the stand-in does not read it.</summary>
    public class RecurrenceInfo
    {
        public object Id { get; set; } = Guid.NewGuid();
        public int OccurrenceCount { get; set; } = 1;
        public void FromXml(string xml) { }
    }

    /// <summary>The occurrences of a recurring appointment: not expanded by the stand-in.</summary>
    public class OccurrenceCalculator
    {
        public static OccurrenceCalculator CreateInstance(RecurrenceInfo info) => new OccurrenceCalculator();
        public AppointmentBaseCollection CalcOccurrences(TimeInterval interval, Appointment pattern) =>
            throw new NotSupportedException("Recurrences are not expanded by the DevExpress stand-in.");
    }

    public class Reminder
    {
        public TimeSpan TimeBeforeStart { get; set; }
        public Appointment Appointment { get; set; }
        public void Dismiss() { if (Appointment != null) Appointment.HasReminder = false; }
    }

    /// <summary>What a storage keeps (appointments, resources, dependencies): an id and custom field values.</summary>
    public abstract class PersistentObject
    {
        public object Id { get; set; }
        public CustomFieldCollection CustomFields { get; } = new CustomFieldCollection();
        /// <summary>The data source row the object was read from (none when it was made in code).</summary>
        public object SourceObject { get; set; }
        public object GetSourceObject(ISchedulerStorageBase storage) => SourceObject;
    }

    /// <summary>A scheduler storage (of either scheduler control).</summary>
    public interface ISchedulerStorageBase
    {
    }

    public class Appointment : PersistentObject
    {
        public Appointment() : this(AppointmentType.Normal) { }
        public Appointment(AppointmentType type) { Type = type; }

        public AppointmentType Type { get; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan Duration { get => End - Start; set => End = Start + value; }
        public bool AllDay { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public object LabelKey { get; set; }
        public object StatusKey { get; set; }
        public object ResourceId { get; set; }
        public ResourceIdCollection ResourceIds { get; } = new ResourceIdCollection();
        public RecurrenceInfo RecurrenceInfo { get; set; }
        public Reminder Reminder { get; set; }
        public bool HasReminder { get; set; }
        public bool IsRecurring => Type != AppointmentType.Normal;
        public bool IsOccurrence => Type == AppointmentType.Occurrence || Type == AppointmentType.ChangedOccurrence;
        public bool IsException => Type == AppointmentType.ChangedOccurrence || Type == AppointmentType.DeletedOccurrence;
        public Appointment RecurrencePattern { get; set; }
        public int RecurrenceIndex { get; set; }

        /// <summary>How much of the task is done, in percent (Gantt view).</summary>
        public int PercentComplete { get; set; }
        /// <summary>The appointment's label (its index among the storage's labels).</summary>
        public object LabelId { get => LabelKey; set => LabelKey = value; }
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void CancelUpdate() { }

        public Appointment GetOccurrence(int index) => null;
        public void Delete() => Deleted?.Invoke(this, EventArgs.Empty);
        public void DeleteAppointment() => Delete();

        internal event EventHandler Deleted;
    }

    public class ResourceIdCollection : Collection<object>
    {
    }

    public class AppointmentBaseCollection : List<Appointment>
    {
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public class Resource : PersistentObject
    {
        public string Caption { get; set; }
        public Color Color { get; set; }
    }

    public class ResourceBaseCollection : List<Resource>
    {
    }

    public class AppointmentCustomFieldMapping
    {
        public AppointmentCustomFieldMapping(string name, string member) { Name = name; Member = member; }
        public string Name { get; }
        public string Member { get; }
    }

    public class ResourceCustomFieldMapping
    {
        public ResourceCustomFieldMapping(string name, string member) { Name = name; Member = member; }
        public string Name { get; }
        public string Member { get; }
    }

    public delegate void PersistentObjectsEventHandler(object sender, PersistentObjectsEventArgs e);
    public delegate void PersistentObjectCancelEventHandler(object sender, PersistentObjectCancelEventArgs e);

    public class PersistentObjectsEventArgs : EventArgs
    {
        public PersistentObjectsEventArgs(IList<object> objects) { Objects = objects; }
        public IList<object> Objects { get; }
    }

    public class PersistentObjectCancelEventArgs : CancelEventArgs
    {
        public PersistentObjectCancelEventArgs(object obj) { Object = obj as PersistentObject; }
        public PersistentObject Object { get; }
    }

    public class FetchAppointmentsEventArgs : EventArgs
    {
        public TimeInterval Interval { get; set; }
        public bool ForceReloadAppointments { get; set; }
    }

    public class QueryWorkTimeEventArgs : EventArgs
    {
        public TimeInterval Interval { get; set; }
        public Resource Resource { get; set; }
        public TimeOfDayInterval WorkTime { get; set; }
    }

    public class ReminderAlertNotification
    {
        public Reminder Reminder { get; set; }
        public Appointment ActualAppointment => Reminder?.Appointment;
        public bool Handled { get; set; }
        public bool Ignore { get; set; }
    }

    public class ReminderAlertNotificationCollection : List<ReminderAlertNotification>
    {
    }

    public delegate void ReminderEventHandler(object sender, ReminderEventArgs e);

    public class ReminderEventArgs : EventArgs
    {
        public ReminderEventArgs() : this(new ReminderAlertNotificationCollection()) { }
        public ReminderEventArgs(ReminderAlertNotificationCollection alertNotifications) { AlertNotifications = alertNotifications; }
        public ReminderAlertNotificationCollection AlertNotifications { get; }
    }

    /// <summary>
    /// What an appointment form edits: a copy of the appointment's values, written back to it by ApplyChanges.
    /// </summary>
    public class AppointmentFormController
    {
        public AppointmentFormController(DevExpress.Xpf.Scheduler.SchedulerControl control, Appointment apt)
        {
            Control = control;
            SourceAppointment = apt;
            Subject = apt.Subject;
            Location = apt.Location;
            Description = apt.Description;
            Start = apt.Start;
            End = apt.End;
            AllDay = apt.AllDay;
            Label = control?.Storage.AppointmentStorage.Labels.GetById(apt.LabelKey);
            Status = control?.Storage.AppointmentStorage.Statuses.GetById(apt.StatusKey);
            AppointmentResourceIds = new List<object>(apt.ResourceIds);
        }

        public DevExpress.Xpf.Scheduler.SchedulerControl Control { get; }
        public Appointment SourceAppointment { get; }
        /// <summary>True when the appointment is not in the storage yet.</summary>
        public bool IsNewAppointment => Control == null || !Control.Storage.AppointmentStorage.Items.Contains(SourceAppointment);
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public DevExpress.Xpf.Scheduler.AppointmentLabel Label { get; set; }
        public DevExpress.Xpf.Scheduler.AppointmentStatus Status { get; set; }
        public System.Collections.IList AppointmentResourceIds { get; set; }
        /// <summary>The reminder times offered (their texts).</summary>
        public System.Collections.IList ReminderSpans { get; } = new List<string>();
        public string ReminderSpan { get; set; }

        /// <summary>Writes the edited values to the appointment, and adds it to the storage when it is new.</summary>
        public virtual void ApplyChanges()
        {
            Appointment apt = SourceAppointment;
            apt.Subject = Subject;
            apt.Location = Location;
            apt.Description = Description;
            apt.Start = Start;
            apt.End = End;
            apt.AllDay = AllDay;
            apt.LabelKey = Label?.Id;
            apt.StatusKey = Status?.Id;
            apt.ResourceIds.Clear();
            foreach (object id in AppointmentResourceIds ?? new List<object>())
                apt.ResourceIds.Add(id);
            if (IsNewAppointment && Control != null)
                Control.Storage.AppointmentStorage.Items.Add(apt);
        }
    }

    public class RemindersFormDefaultActionEventArgs : ReminderEventArgs
    {
        public bool Handled { get; set; }
    }

    public enum SchedulerMenuItemId
    {
        DefaultMenu, AppointmentMenu, OpenAppointment, NewAllDayEvent, NewRecurringAppointment, NewRecurringEvent,
        RestoreOccurrence, SwitchViewMenu, LabelSubMenu, StatusSubMenu
    }
}

namespace DevExpress.XtraScheduler.Commands
{
    /// <summary>A scheduler command: what a menu item of the scheduler runs.</summary>
    public abstract class SchedulerCommand
    {
        public abstract void Execute(object parameter);
    }

    /// <summary>Deletes the appointments given to it (an occurrence or the whole series is the user's choice).</summary>
    public class DeleteAppointmentsQueryCommand : SchedulerCommand
    {
        public DeleteAppointmentsQueryCommand(object control) { }
        public override void Execute(object parameter) => (parameter as Appointment)?.Delete();
    }
}

namespace DevExpress.XtraScheduler.Native
{
    public static class MenuItemHelper
    {
        public static System.Windows.Input.ICommand WrapCommand(DevExpress.XtraScheduler.Commands.SchedulerCommand command) => new WrappedCommand(command);

        sealed class WrappedCommand : System.Windows.Input.ICommand
        {
            readonly DevExpress.XtraScheduler.Commands.SchedulerCommand _command;
            public WrappedCommand(DevExpress.XtraScheduler.Commands.SchedulerCommand command) { _command = command; }
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => _command.Execute(parameter);
        }
    }
}

namespace DevExpress.XtraScheduler.Reporting
{
    /// <summary>A scheduler report laid out from a template file; printing is not done here.</summary>
    public class XtraSchedulerReport
    {
    }
}

namespace DevExpress.XtraScheduler.Compatibility
{
    /// <summary>Makes appointments outside a storage.</summary>
    public static class StaticAppointmentFactory
    {
        public static Appointment CreateAppointment(AppointmentType type) => new Appointment(type) { RecurrenceInfo = new RecurrenceInfo() };
    }
}
