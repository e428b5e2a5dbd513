// DevExpress WPF stand-in: DevExpress.Xpf.Scheduler (scheduler control, its storage and views, its events, the
// appointment form's resource editor, the print adapter), plain WPF types with the members the back office's code and
// XAML use. The storage keeps appointments and resources in memory, with the default labels and statuses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.XtraScheduler;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/scheduler", "DevExpress.Xpf.Scheduler")]

namespace DevExpress.Xpf.Scheduler
{
    public class SchedulerControl : Control
    {
        public SchedulerStorage Storage { get; set; } = new SchedulerStorage();
        public DataTemplate VerticalAppointmentContentTemplate { get; set; }
        public SchedulerViewType ActiveViewType { get; set; }
        public SchedulerViewBase ActiveView => ActiveViewType switch
        {
            SchedulerViewType.Day => DayView,
            SchedulerViewType.WorkWeek => WorkWeekView,
            SchedulerViewType.Week => WeekView,
            SchedulerViewType.Month => MonthView,
            _ => TimelineView
        };
        public SchedulerViewBase DayView { get; } = new SchedulerViewBase();
        public SchedulerViewBase WorkWeekView { get; } = new SchedulerViewBase();
        public SchedulerViewBase WeekView { get; } = new SchedulerViewBase();
        public SchedulerViewBase MonthView { get; } = new SchedulerViewBase();
        public SchedulerViewBase TimelineView { get; } = new SchedulerViewBase();
        public SchedulerGroupType GroupType { get; set; }
        public AppointmentBaseCollection SelectedAppointments { get; } = new AppointmentBaseCollection();
        public Resource SelectedResource { get; set; }
        public TimeInterval SelectedInterval { get; set; } = new TimeInterval(DateTime.Today, TimeSpan.FromHours(1));
        public WorkDaysCollection WorkDays { get; } = new WorkDaysCollection();
        public SchedulerOptionsCustomization OptionsCustomization { get; } = new SchedulerOptionsCustomization();

        public void ShowEditAppointmentForm(Appointment appointment) { }
        /// <summary>Opens the recurrence form of the appointment that parentForm edits (RecurrenceFormShowing first).</summary>
        public void ShowRecurrenceForm(FrameworkElement parentForm, bool readOnly) =>
            RecurrenceFormShowing?.Invoke(this, new RecurrenceFormEventArgs { ParentForm = parentForm });

        public event AppointmentViewInfoCustomizingEventHandler AppointmentViewInfoCustomizing;
        public event EditAppointmentFormEventHandler EditAppointmentFormShowing;
        public event SchedulerMenuEventHandler PopupMenuShowing;
        public event QueryWorkTimeEventHandler QueryWorkTime;
        public event RecurrenceFormEventHandler RecurrenceFormShowing;
        public event RemindersFormEventHandler RemindersFormShowing;
        public event EventHandler SelectionChanged;
    }

    public class SchedulerViewBase : DependencyObject
    {
        public Style HorizontalResourceHeaderStyle { get; set; }
        public Style VerticalResourceHeaderStyle { get; set; }
        public void SelectAppointment(Appointment appointment) { }
    }

    public class SchedulerOptionsCustomization
    {
        public UsedAppointmentType AllowInplaceEditor { get; set; }
    }

    /// <summary>An appointment label or status: its colour and the name shown in menus.</summary>
    public abstract class UserInterfaceObject
    {
        protected UserInterfaceObject() { }
        protected UserInterfaceObject(Color color, string displayName, string menuCaption)
        {
            Color = color;
            DisplayName = displayName;
            MenuCaption = menuCaption;
        }
        public object Id { get; set; }
        public Color Color { get; set; }
        public string DisplayName { get; set; }
        public string MenuCaption { get; set; }
    }

    public class AppointmentLabel : UserInterfaceObject
    {
        public AppointmentLabel() { }
        public AppointmentLabel(Color color, string displayName, string menuCaption) : base(color, displayName, menuCaption) { }
    }

    public class AppointmentStatus : UserInterfaceObject
    {
        public AppointmentStatus() { }
        public AppointmentStatus(AppointmentStatusType type, Color color, string displayName, string menuCaption)
            : base(color, displayName, menuCaption) { Type = type; }
        public AppointmentStatusType Type { get; set; }
    }

    public class UserInterfaceObjectCollection<T> : List<T> where T : UserInterfaceObject
    {
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public T GetById(object id) => this.FirstOrDefault(o => Equals(o.Id, id));
    }

    public class AppointmentLabelCollection : UserInterfaceObjectCollection<AppointmentLabel>
    {
    }

    public class AppointmentStatusCollection : UserInterfaceObjectCollection<AppointmentStatus>
    {
    }

    /// <summary>The scheduler's appointments and resources, kept in memory.</summary>
    public class SchedulerStorage : DependencyObject
    {
        int _lastId;

        public AppointmentStorage AppointmentStorage { get; } = new AppointmentStorage();
        public ResourceStorage ResourceStorage { get; } = new ResourceStorage();

        public Appointment CreateAppointment(AppointmentType type) => new Appointment(type) { Id = ++_lastId };
        public void SetAppointmentId(Appointment appointment, object id) => appointment.Id = id;
        public void RefreshData() { }

        public event FetchAppointmentsEventHandler FetchAppointments;
        public event PersistentObjectCancelEventHandler FilterAppointment;
        public event PersistentObjectCancelEventHandler FilterResource;
        public event PersistentObjectCancelEventHandler AppointmentInserting;
        public event PersistentObjectCancelEventHandler AppointmentChanging;
        public event PersistentObjectCancelEventHandler AppointmentDeleting;
        public event PersistentObjectsEventHandler AppointmentsInserted;
        public event PersistentObjectsEventHandler AppointmentsChanged;
        public event PersistentObjectsEventHandler AppointmentsDeleted;
    }

    public class AppointmentStorage
    {
        public AppointmentStorage()
        {
            for (int i = 0; i < 11; i++)
                Labels.Add(new AppointmentLabel { Id = i });
            foreach (AppointmentStatusType type in new[] { AppointmentStatusType.Free, AppointmentStatusType.Tentative,
                         AppointmentStatusType.Busy, AppointmentStatusType.OutOfOffice, AppointmentStatusType.WorkingElsewhere })
                Statuses.Add(new AppointmentStatus { Id = (int)type, Type = type });
        }

        public AppointmentLabelCollection Labels { get; } = new AppointmentLabelCollection();
        public AppointmentStatusCollection Statuses { get; } = new AppointmentStatusCollection();
        public List<Appointment> Items { get; } = new List<Appointment>();
        public List<AppointmentCustomFieldMapping> CustomFieldMappings { get; } = new List<AppointmentCustomFieldMapping>();
        public Appointment GetAppointmentById(object id) => Items.FirstOrDefault(a => Equals(a.Id, id));
    }

    public class ResourceStorage
    {
        public List<Resource> Items { get; } = new List<Resource>();
        public List<ResourceCustomFieldMapping> CustomFieldMappings { get; } = new List<ResourceCustomFieldMapping>();
    }

    public delegate void FetchAppointmentsEventHandler(object sender, FetchAppointmentsEventArgs e);
    public delegate void QueryWorkTimeEventHandler(object sender, QueryWorkTimeEventArgs e);
    public delegate void AppointmentViewInfoCustomizingEventHandler(object sender, AppointmentViewInfoCustomizingEventArgs e);
    public delegate void EditAppointmentFormEventHandler(object sender, EditAppointmentFormEventArgs e);
    public delegate void SchedulerMenuEventHandler(object sender, SchedulerMenuEventArgs e);
    public delegate void RecurrenceFormEventHandler(object sender, RecurrenceFormEventArgs e);
    public delegate void RemindersFormEventHandler(object sender, RemindersFormEventArgs e);

    public class AppointmentViewInfo
    {
        public Appointment Appointment { get; set; }
        public object CustomViewInfo { get; set; }
    }

    public class AppointmentViewInfoCustomizingEventArgs : EventArgs
    {
        public AppointmentViewInfo ViewInfo { get; set; }
    }

    public class EditAppointmentFormEventArgs : CancelEventArgs
    {
        public Appointment Appointment { get; set; }
        public Window ParentForm { get; set; }
        public AppointmentFormController Controller { get; set; }
        public bool Handled { get; set; }
    }

    public class RecurrenceFormEventArgs : CancelEventArgs
    {
        public AppointmentFormController Controller { get; set; }
        public Appointment Appointment { get; set; }
        /// <summary>The form the recurrence form is opened from (an appointment form).</summary>
        public FrameworkElement ParentForm { get; set; }
        public bool Handled { get; set; }
    }

    public class SchedulerMenuEventArgs : EventArgs
    {
        public PopupMenu Menu { get; set; }
    }

    public class RemindersFormEventArgs : ReminderEventArgs
    {
        public bool Handled { get; set; }
        public bool Cancel { get; set; }
    }
}

namespace DevExpress.Xpf.Scheduler.UI
{
    public class AppointmentResourceEdit : DevExpress.Xpf.Editors.ComboBoxEdit
    {
    }
}

namespace DevExpress.Xpf.Scheduler.Reporting
{
    using DevExpress.XtraScheduler;

    /// <summary>What the scheduler's printed report takes from a scheduler control (placed beside it, invisible).</summary>
    public class DXSchedulerControlPrintAdapter : FrameworkElement
    {
        public static readonly DependencyProperty SchedulerControlProperty = Dp.Of<DXSchedulerControlPrintAdapter, SchedulerControl>(nameof(SchedulerControl));
        public SchedulerControl SchedulerControl { get => (SchedulerControl)GetValue(SchedulerControlProperty); set => SetValue(SchedulerControlProperty, value); }
        public TimeInterval TimeInterval { get; set; }
        public FirstDayOfWeek FirstDayOfWeek { get; set; }
    }

    public class SchedulerPrintingSettings
    {
        public DevExpress.XtraScheduler.Reporting.XtraSchedulerReport ReportInstance { get; set; }
        public string ReportTemplatePath { get; set; }
        public DXSchedulerControlPrintAdapter SchedulerPrintAdapter { get; set; }
    }

    public class SchedulerReportConfigurator
    {
        public void Configure(SchedulerPrintingSettings settings) { }
    }
}
