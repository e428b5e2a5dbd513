// DevExpress stand-in, WinForms part: the WinForms scheduler (its storage with data-source mappings, views, Gantt
// view, dependencies, labels, popup menu, reminders form), resources tree, split container, look-and-feel and skins,
// as plain WinForms types with the members 022's task Gantt uses. Nothing is drawn; the storage keeps its
// appointments, resources and dependencies in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraScheduler
{
    public interface IAppointmentLabel
    {
        object Id { get; }
        string DisplayName { get; set; }
        string MenuCaption { get; set; }
        Color Color { get; set; }
    }

    /// <summary>An appointment label of the WinForms scheduler (its colour and name).</summary>
    public class AppointmentLabel : IAppointmentLabel
    {
        public AppointmentLabel() { }
        public AppointmentLabel(Color color, string displayName, string menuCaption) { Color = color; DisplayName = displayName; MenuCaption = menuCaption; }
        public object Id { get; set; }
        public string DisplayName { get; set; }
        public string MenuCaption { get; set; }
        public Color Color { get; set; }
        public override string ToString() => DisplayName;
    }

    public class AppointmentLabelCollection : List<IAppointmentLabel>
    {
        int _lock;
        public bool IsUpdateLocked => _lock > 0;
        public void BeginUpdate() => _lock++;
        public void EndUpdate() => _lock = Math.Max(0, _lock - 1);

        /// <summary>The scheduler's default labels (None, Important, Business, ... Phone Call).</summary>
        internal static AppointmentLabelCollection CreateDefault()
        {
            var labels = new AppointmentLabelCollection();
            string[] names = { "None", "Important", "Business", "Personal", "Vacation", "Must Attend", "Travel Required", "Needs Preparation", "Birthday", "Anniversary", "Phone Call" };
            Color[] colors = { Color.White, Color.FromArgb(255, 194, 190), Color.FromArgb(168, 213, 255), Color.FromArgb(193, 244, 156), Color.FromArgb(243, 228, 199), Color.FromArgb(244, 206, 147), Color.FromArgb(199, 244, 255), Color.FromArgb(207, 219, 152), Color.FromArgb(224, 207, 233), Color.FromArgb(141, 233, 223), Color.FromArgb(255, 247, 165) };
            for (int i = 0; i < names.Length; i++)
                labels.Add(new AppointmentLabel(colors[i], names[i], names[i]) { Id = i });
            return labels;
        }
    }
}

namespace DevExpress.XtraScheduler
{
    /// <summary>The data source fields an appointment's values are read from.</summary>
    public class AppointmentMappingInfo
    {
        public string AllDay { get; set; }
        public string AppointmentId { get; set; }
        public string Description { get; set; }
        public string End { get; set; }
        public string Label { get; set; }
        public string Location { get; set; }
        public string PercentComplete { get; set; }
        public string RecurrenceInfo { get; set; }
        public string ReminderInfo { get; set; }
        public string ResourceId { get; set; }
        public string Start { get; set; }
        public string Subject { get; set; }
        public string Type { get; set; }
    }

    /// <summary>The data source fields a resource's values are read from.</summary>
    public class ResourceMappingInfo
    {
        public string Caption { get; set; }
        public string Id { get; set; }
        public string ParentId { get; set; }
    }

    /// <summary>The data source fields a dependency's values are read from.</summary>
    public class AppointmentDependencyMappingInfo
    {
        public string DependentId { get; set; }
        public string ParentId { get; set; }
        public string Type { get; set; }
    }

    public class AppointmentCustomFieldMappingCollection : List<AppointmentCustomFieldMapping> { }
    public class ResourceCustomFieldMappingCollection : List<ResourceCustomFieldMapping> { }

    /// <summary>What the storages of appointments, resources and dependencies share: updates held back while locked.</summary>
    public abstract class PersistentObjectStorage<T> : List<T>
    {
        int _lock;
        public object DataSource { get; set; }
        public string Filter { get; set; }
        public bool IsUpdateLocked => _lock > 0;
        public void BeginUpdate() => _lock++;
        public void EndUpdate() => _lock = Math.Max(0, _lock - 1);
        public void CancelUpdate() => _lock = Math.Max(0, _lock - 1);
        public List<T> Items => this;
    }

    public class AppointmentStorage : PersistentObjectStorage<Appointment>
    {
        public AppointmentMappingInfo Mappings { get; } = new AppointmentMappingInfo();
        public AppointmentCustomFieldMappingCollection CustomFieldMappings { get; } = new AppointmentCustomFieldMappingCollection();
        public AppointmentLabelCollection Labels { get; } = AppointmentLabelCollection.CreateDefault();
        public bool CommitIdToDataSource { get; set; } = true;
        public Appointment GetAppointmentById(object id) => this.FirstOrDefault(a => Equals(a.Id, id) || (a.Id != null && id != null && a.Id.ToString() == id.ToString()));
    }

    public class ResourceStorage : PersistentObjectStorage<Resource>
    {
        public ResourceMappingInfo Mappings { get; } = new ResourceMappingInfo();
        public ResourceCustomFieldMappingCollection CustomFieldMappings { get; } = new ResourceCustomFieldMappingCollection();
    }

    public enum AppointmentDependencyType { FinishToStart, StartToStart, FinishToFinish, StartToFinish }

    /// <summary>A Gantt dependency: the dependent task follows its parent.</summary>
    public class AppointmentDependency : PersistentObject
    {
        public object ParentId { get; set; }
        public object DependentId { get; set; }
        public AppointmentDependencyType Type { get; set; }
    }

    public class AppointmentDependencyStorage : PersistentObjectStorage<AppointmentDependency>
    {
        public AppointmentDependencyMappingInfo Mappings { get; } = new AppointmentDependencyMappingInfo();
    }

    /// <summary>
    /// The WinForms scheduler's storage: its appointments (with labels), resources and Gantt dependencies, kept in
    /// memory, and the events raised around their changes.
    /// </summary>
    public class SchedulerStorage : Component, ISupportInitialize, ISchedulerStorageBase
    {
        int _lock;

        public SchedulerStorage() { }
        public SchedulerStorage(IContainer container) { container?.Add(this); }

        public AppointmentStorage Appointments { get; } = new AppointmentStorage();
        public ResourceStorage Resources { get; } = new ResourceStorage();
        public AppointmentDependencyStorage AppointmentDependencies { get; } = new AppointmentDependencyStorage();
        public bool EnableReminders { get; set; }
        public bool IsUpdateLocked => _lock > 0;
        public void BeginUpdate() => _lock++;
        public void EndUpdate() => _lock = Math.Max(0, _lock - 1);
        public void BeginInit() { }
        public void EndInit() { }
        public void SetAppointmentId(Appointment appointment, object id) => appointment.Id = id;

        public event PersistentObjectCancelEventHandler AppointmentChanging;
        public event PersistentObjectCancelEventHandler AppointmentDeleting;
        public event PersistentObjectCancelEventHandler AppointmentInserting;
        public event PersistentObjectsEventHandler AppointmentsChanged;
        public event PersistentObjectsEventHandler AppointmentsDeleted;
        public event PersistentObjectsEventHandler AppointmentsInserted;
        public event PersistentObjectCancelEventHandler AppointmentDependencyDeleting;
        public event PersistentObjectCancelEventHandler AppointmentDependencyInserting;
        public event PersistentObjectsEventHandler AppointmentDependenciesChanged;
        public event PersistentObjectsEventHandler AppointmentDependenciesDeleted;
        public event PersistentObjectsEventHandler AppointmentDependenciesInserted;
        public event ReminderEventHandler ReminderAlert;
    }

    /// <summary>A time ruler of a day view (its time zone).</summary>
    public class TimeRuler
    {
        public string TimeZoneId { get; set; }
        public bool UseClientTimeZone { get; set; } = true;
    }

    public class TimeRulerCollection : List<TimeRuler> { }

    /// <summary>A view of the WinForms scheduler.</summary>
    public class SchedulerView
    {
        public bool Enabled { get; set; } = true;
        public Resource SelectedResource { get; set; }
        public void SelectAppointment(Appointment appointment) { }
    }

    public class DayView : SchedulerView
    {
        public TimeRulerCollection TimeRulers { get; } = new TimeRulerCollection();
    }

    public class WorkWeekView : DayView { }
    public class WeekView : SchedulerView { }
    public class MonthView : SchedulerView { }
    public class TimelineView : SchedulerView { }

    public enum PercentCompleteDisplayType { None, BarOnly, NumberOnly, Both }

    public class GanttViewAppointmentDisplayOptions
    {
        public PercentCompleteDisplayType PercentCompleteDisplayType { get; set; }
    }

    public class CellsAutoHeightOptions
    {
        public bool Enabled { get; set; }
    }

    public class GanttView : TimelineView
    {
        public GanttViewAppointmentDisplayOptions AppointmentDisplayOptions { get; } = new GanttViewAppointmentDisplayOptions();
        public CellsAutoHeightOptions CellsAutoHeightOptions { get; } = new CellsAutoHeightOptions();
        public int ResourcesPerPage { get; set; }
        public bool ShowResourceHeaders { get; set; } = true;
    }

    public class SchedulerViewRepository
    {
        public DayView DayView { get; } = new DayView();
        public WorkWeekView WorkWeekView { get; } = new WorkWeekView();
        public WeekView WeekView { get; } = new WeekView();
        public MonthView MonthView { get; } = new MonthView();
        public TimelineView TimelineView { get; } = new TimelineView();
        public GanttView GanttView { get; } = new GanttView();
    }

    public class SchedulerOptionsBehavior
    {
        public bool ShowRemindersForm { get; set; } = true;
    }

    public delegate void AppointmentFormEventHandler(object sender, AppointmentFormEventArgs e);
    public delegate void AppointmentDependencyFormEventHandler(object sender, AppointmentDependencyFormEventArgs e);
    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    /// <summary>The appointment form is about to show; Handled stops it.</summary>
    public class AppointmentFormEventArgs : EventArgs
    {
        public AppointmentFormEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; }
        public bool Handled { get; set; }
    }

    /// <summary>The dependency form is about to show; Handled stops it.</summary>
    public class AppointmentDependencyFormEventArgs : EventArgs
    {
        public AppointmentDependencyFormEventArgs(AppointmentDependency dependency) { AppointmentDependency = dependency; }
        public AppointmentDependency AppointmentDependency { get; }
        public bool Handled { get; set; }
    }

    /// <summary>An item of the scheduler's popup menu.</summary>
    public class SchedulerMenuItem
    {
        public SchedulerMenuItemId Id { get; set; }
        public string Caption { get; set; }
        public Image Image { get; set; } = new Bitmap(16, 16);
    }

    /// <summary>The scheduler's popup menu (or one of its sub-menus), by item id.</summary>
    public class SchedulerPopupMenu : SchedulerMenuItem
    {
        public List<SchedulerMenuItem> Items { get; } = new List<SchedulerMenuItem>();
        public void RemoveMenuItem(SchedulerMenuItemId id) => Items.RemoveAll(i => i.Id == id);
        public SchedulerMenuItem GetMenuItemById(SchedulerMenuItemId id) => Items.FirstOrDefault(i => i.Id == id);
        public SchedulerPopupMenu GetPopupMenuById(SchedulerMenuItemId id) => Items.OfType<SchedulerPopupMenu>().FirstOrDefault(i => i.Id == id);
    }

    /// <summary>The scheduler's popup menu is about to show.</summary>
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(SchedulerPopupMenu menu) { Menu = menu; }
        public SchedulerPopupMenu Menu { get; }
    }

    /// <summary>The WinForms scheduler control (shown here as a plain control; nothing is drawn).</summary>
    public class SchedulerControl : Control, ISupportInitialize
    {
        public SchedulerViewType ActiveViewType { get; set; }
        public SchedulerGroupType GroupType { get; set; }
        public DateTime Start { get; set; }
        public SchedulerStorage Storage { get; set; }
        public SchedulerViewRepository Views { get; } = new SchedulerViewRepository();
        public SchedulerOptionsBehavior OptionsBehavior { get; } = new SchedulerOptionsBehavior();
        public AppointmentBaseCollection SelectedAppointments { get; } = new AppointmentBaseCollection();
        public TimeInterval SelectedInterval { get; set; } = new TimeInterval();

        /// <summary>The view of ActiveViewType.</summary>
        public SchedulerView ActiveView
        {
            get
            {
                switch (ActiveViewType)
                {
                    case SchedulerViewType.Day: return Views.DayView;
                    case SchedulerViewType.WorkWeek: return Views.WorkWeekView;
                    case SchedulerViewType.Week: return Views.WeekView;
                    case SchedulerViewType.Month: return Views.MonthView;
                    case SchedulerViewType.Timeline: return Views.TimelineView;
                    default: return Views.GanttView;
                }
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        public event EventHandler ActiveViewChanged;
        public event EventHandler SelectionChanged;
        public event AppointmentFormEventHandler EditAppointmentFormShowing;
        public event AppointmentDependencyFormEventHandler EditAppointmentDependencyFormShowing;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
    }
}

namespace DevExpress.XtraScheduler.Internal.Implementations
{
    public class ResourceBase
    {
        /// <summary>The resource of nothing (no resource selected).</summary>
        public static readonly Resource Empty = new Resource();
    }
}

namespace DevExpress.XtraScheduler.Forms
{
    /// <summary>The reminders form of a scheduler, shown for the reminders that alert.</summary>
    public class RemindersForm : Form
    {
        public RemindersForm(SchedulerControl control) { Control = control; }
        public SchedulerControl Control { get; }
        public void OnReminderAlert(ReminderEventArgs e) { }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    /// <summary>A column of a tree list.</summary>
    public class TreeListColumn
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; }
    }

    public class TreeListColumnCollection : List<TreeListColumn>
    {
    }
}

namespace DevExpress.XtraScheduler.UI
{
    /// <summary>A column of the scheduler's resources tree.</summary>
    public class ResourceTreeColumn : DevExpress.XtraTreeList.Columns.TreeListColumn
    {
    }

    /// <summary>The tree of a scheduler's resources beside it.</summary>
    public class ResourcesTree : Control, ISupportInitialize
    {
        public DevExpress.XtraTreeList.Columns.TreeListColumnCollection Columns { get; } = new DevExpress.XtraTreeList.Columns.TreeListColumnCollection();
        public SchedulerControl SchedulerControl { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A panel of a split container.</summary>
    public class SplitGroupPanel : Panel
    {
    }

    /// <summary>Two panels side by side with a movable splitter.</summary>
    public class SplitContainerControl : Control, ISupportInitialize
    {
        int _splitterPosition;
        public SplitGroupPanel Panel1 { get; } = new SplitGroupPanel();
        public SplitGroupPanel Panel2 { get; } = new SplitGroupPanel();
        public int SplitterPosition
        {
            get => _splitterPosition;
            set { _splitterPosition = value; SplitterPositionChanged?.Invoke(this, EventArgs.Empty); }
        }
        public event EventHandler SplitterPositionChanged;
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.LookAndFeel
{
    /// <summary>The default look and feel of the WinForms controls.</summary>
    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel() { }
        public DefaultLookAndFeel(IContainer container) { container?.Add(this); }
        public bool EnableBonusSkins { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }

    /// <summary>A look and feel: which skin the controls take.</summary>
    public class UserLookAndFeel
    {
        public string SkinName { get; set; }
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        /// <summary>Lets the WinForms forms take the skin.</summary>
        public static void EnableFormSkins() { }
    }
}
