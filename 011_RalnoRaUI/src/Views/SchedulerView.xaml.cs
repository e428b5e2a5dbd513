/*
 * Hosts a DevExpress WPF scheduler and connects it to a SchedulerViewModel. It subscribes to
 * view-model request events and to scheduler storage events. Each cancelable storage event
 * (inserting, changing, deleting) checks the user's permission and may ask for confirmation. When
 * it accepts, it sets a shared lock flag and remembers the appointment. The matching completed
 * event (inserted, changed, deleted) passes appointment ids to the view model, reselects the
 * appointment and clears the lock. Other handlers translate labels, menus and statuses, compute
 * per-resource work time and holidays, pick print templates by view type, and open modal tool
 * windows for appointments and preferences, closing the waiting dialog before each window is
 * shown.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Scheduler;
using DevExpress.Xpf.Scheduler.Reporting;
using DevExpress.Xpf.Scheduler.UI;
using DevExpress.Xpf.WindowsUI;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Commands;
using DevExpress.XtraScheduler.Native;
using DevExpress.XtraScheduler.Reporting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.UI.Utils;
using RalnoRa.UI.Utils.WaitingDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.UI.Views.CustomControls;
using SchedulerViewType = DevExpress.XtraScheduler.SchedulerViewType;
using SchedulerGroupType = DevExpress.XtraScheduler.SchedulerGroupType;
using WeekDays = DevExpress.XtraScheduler.WeekDays;

namespace RalnoRa.UI.Views;

/// <summary>
/// Interação lógica para SchedulerView.xam
/// </summary>
public partial class SchedulerView : UserControl
{
    #region Variables

    /// <summary>
    /// Static progress hook shared by every instance. In XDSpa mode it is raised with a null sender
    /// and rising step values during construction and the two Loaded handlers, and only when
    /// someone has subscribed.
    /// </summary>
    public static EventHandler<UpdateLoadingProgressBarEventArgs> UpdateLoadingProgressBarRequest;

    /// <summary>
    /// The modal tool window currently shown by one of the ToolWindow methods. It is reset to null
    /// once that window's ShowDialog returns. ShowMessageBoxScheduler and ExternalRefresh check it
    /// to tell whether a dialog is open.
    /// </summary>
    private ToolWindow _toolWindow;
    private Window _window;
    /// <summary>
    /// Holds the scheduler's Grid content while the preferences view replaces Content, so that
    /// _viewModel_ExitSchedulerSettingsRequest can put it back.
    /// </summary>
    private Grid _scheduler;
    /// <summary>
    /// Created in the constructor and given uiSchedulerPrintAdapter in WindowLoaded.
    /// _viewModel_PrintPreviewRequest does nothing while it is null.
    /// </summary>
    private SchedulerPrintingSettings printingSettings;
    private SchedulerViewModel _viewModel;
    /// <summary>
    /// The last fetched interval longer than one day and shorter than 150 days. Its start and end
    /// years decide which years' holidays are added to the work days.
    /// </summary>
    private TimeInterval _navigatorInterval = new TimeInterval();
    /// <summary>
    /// The first selected appointment, updated by uiScheduler_SelectionChanged. The open and
    /// appointment-button handlers may also set it to a new, unsaved appointment built from the
    /// selected interval and resource; that appointment is then reused until the selection changes.
    /// </summary>
    private Appointment _selectedAppointment;
    /// <summary>
    /// Header styles captured in WindowLoaded, so _viewModel_ChangeSchedulerViewsStyle can switch
    /// between the default headers and ResourceHeaderStyle.
    /// </summary>
    private Style _horizontalHeaderStyleOriginal;
    private Style _verticalHeaderStyleOriginal;
    private Style _resourceHeaderStyle;
    /// <summary>
    /// Snapshots of the translated labels and statuses taken before the CRM overrides are applied.
    /// They are passed to the preferences views next to the live storage collections.
    /// </summary>
    private AppointmentLabelCollection _labels;
    private AppointmentStatusCollection _statuses;
    /// <summary>
    /// Set by a cancelable storage handler once it accepts an operation. It is cleared by the
    /// matching completed handler, or after the appointment form closes. While it is set, further
    /// inserting, changing and deleting events pass with no permission check or confirmation, and
    /// the appointment button does nothing.
    /// </summary>
    private bool _schedulerStorageLocked;
    /// <summary>
    /// The object accepted by the last inserting, changing or deleting handler. The completed
    /// handlers compare the first reported object to it by reference to know that the notification
    /// belongs to the accepted operation. The same object raised twice in a row is not checked
    /// again.
    /// </summary>
    private Appointment _lastInsert;
    private Appointment _lastChange;
    private Appointment _lastDelete;
    /// <summary>
    /// Set by uiScheduler_RemindersFormShowing around each reminder dismissal. While it is set, the
    /// change handlers treat the storage update as a reminder change: no permission check, no
    /// confirmation, and a call to AppointmentReminderChanged instead of AppointmentsChanged.
    /// </summary>
    private bool _dismiss;

    /// <summary>
    /// Report template file per view type, used when the scheduler is grouped by resource. The
    /// files are looked up under the SchedulerReportTemplates folder of the current directory. View
    /// types not listed fall back to DailyStyleFitToPage.schrepx.
    /// </summary>
    private Dictionary<SchedulerViewType, string> ViewTypeToReportMapping = new Dictionary<SchedulerViewType, string>()
    {
        {
            SchedulerViewType.Day,
            "DailyStyleFitToPage.schrepx"
        },
        {
            SchedulerViewType.Week,
            "WeeklyStyle.schrepx"
        },
        {
            SchedulerViewType.WorkWeek,
            "WeeklyStyle2Columns.schrepx"
        },
        {
            SchedulerViewType.Month,
            "MonthlyStyle.schrepx"
        },
        {
            SchedulerViewType.Timeline,
            "TimelineStyle.schrepx"
        }
    };


    /// <summary>
    /// Template map used when the scheduler is not grouped by resource. It differs from the
    /// resource map only in the Day entry.
    /// </summary>
    private Dictionary<SchedulerViewType, string> ViewTypeToReportMappingNoRes = new Dictionary<SchedulerViewType, string>()
    {
        {
            SchedulerViewType.Day,
            "DailyStyleFitToPageNoRes.schrepx"
        },
        {
            SchedulerViewType.Week,
            "WeeklyStyle.schrepx"
        },
        {
            SchedulerViewType.WorkWeek,
            "WeeklyStyle2Columns.schrepx"
        },
        {
            SchedulerViewType.Month,
            "MonthlyStyle.schrepx"
        },
        {
            SchedulerViewType.Timeline,
            "TimelineStyle.schrepx"
        }
    };
    #endregion

    #region Constructor

    /// <summary>
    /// Progress is reported before and after InitializeComponent, and uiScheduler is used only
    /// after InitializeComponent has created it. Every view-model request handled below is
    /// subscribed here, together with the three cancelable storage events. The completed storage
    /// events are subscribed in WindowLoaded.
    /// </summary>
    public SchedulerView(Window window, SchedulerViewModel viewModel)
    {
        _window = window;
        _viewModel = viewModel;

        if (GlobalVars.XDSpa && UpdateLoadingProgressBarRequest != null)
            UpdateLoadingProgressBarRequest(null, new UpdateLoadingProgressBarEventArgs(12));

        this.InitializeComponent();

        if (GlobalVars.XDSpa && UpdateLoadingProgressBarRequest != null)
            UpdateLoadingProgressBarRequest(null, new UpdateLoadingProgressBarEventArgs(13));

        // In XDSpa mode in-place editing is switched off at startup, and
        // uiScheduler_PreviewMouseLeftButtonDown switches it off again on every single click in
        // either mode. Otherwise the view model builds the scheduler menu.
        if (GlobalVars.XDSpa)
        {
            uiScheduler.OptionsCustomization.AllowInplaceEditor = UsedAppointmentType.None;
        }
        else
        {
            _viewModel.GetSchedulerMenu();
        }

        // Must exist before Loaded, because WindowLoaded attaches the print adapter to it.
        this.printingSettings = new SchedulerPrintingSettings();
        this.DataContext = _viewModel;
        _viewModel.UpdateIdRequest += _viewModel_UpdateId;
        _viewModel.UpdateShowResourceImageRequest += _viewModel_ChangeSchedulerViewsStyle;
        _viewModel.OpenSchedulerSettingsRequest += _viewModel_OpenSchedulerSettingsRequest;
        _viewModel.SaveSchedulerSettingsRequest += _viewModel_SaveSchedulerSettingsRequest;
        _viewModel.ResetViewSchedulerSettingsRequest += _viewModel_ResetViewSchedulerSettingsRequest;
        _viewModel.ExitSchedulerSettingsRequest += _viewModel_ExitSchedulerSettingsRequest;
        _viewModel.OpenSchedulerUserSettingsRequest += _viewModel_OpenSchedulerUserSettingsRequest;
        _viewModel.PrintPreviewRequest += _viewModel_PrintPreviewRequest;
        // These cancelable events decide whether an insert, change or delete is allowed at all.
        // Setting e.Cancel in the handlers stops the operation in the storage.
        this.uiScheduler.Storage.AppointmentDeleting += new
        PersistentObjectCancelEventHandler(this.SchedulerStorage_AppointmentDeleting);
        this.uiScheduler.Storage.AppointmentChanging += new
        PersistentObjectCancelEventHandler(this.SchedulerStorage_AppointmentChanging);
        this.uiScheduler.Storage.AppointmentInserting += new
        PersistentObjectCancelEventHandler(this.SchedulerStorage_AppointmentInserting);
        // Static event on SchedulerViewModel, so a refresh raised by any code reaches this view.
        SchedulerViewModel.RefreshSchedulerDataRequest += SchedulerViewModel_RefreshSchedulerDataRequest;
        _viewModel.ShowErrorPermissionRequest += _viewModel_ShowErrorPermissionRequest;
        _viewModel.ChangeSpaFilterGroupsMenuRequest += ChangeSpaFilterGroupsMenuRequest;
        _viewModel.OpenAppointmentRequest += OpenAppointmentRequest;
        _viewModel.DeleteAppointmentRequest += DeleteAppointmentRequest;
        this.Loaded += WindowLoaded;
    }


    #endregion

    #region XdGcView

    /// <summary>
    /// Runs on the control's Loaded event. It sets up header styles, print settings, the reminder
    /// hook, the completed storage events and the date navigator height.
    /// </summary>
    private void WindowLoaded(object sender,
                              RoutedEventArgs e)
    {
        if (GlobalVars.XDSpa && UpdateLoadingProgressBarRequest != null)
            UpdateLoadingProgressBarRequest(null, new UpdateLoadingProgressBarEventArgs(15));

        // The view model's startup flags are cleared only when the scheduler is already visible at
        // load.
        if (uiScheduler.IsVisible)
        {
            _viewModel.DisableStartupActiveVariables();
        }

        if (GlobalVars.XDSpa)
        {
            // The group filter popup is built from the view model's current groups. The sender and
            // args are just passed through; the method does not read them.
            ChangeSpaFilterGroupsMenuRequest(sender, e);
        }

        // The original styles must be captured before any call that replaces them, or the default
        // headers could not be restored.
        this._horizontalHeaderStyleOriginal = this.uiScheduler.DayView.HorizontalResourceHeaderStyle;
        this._verticalHeaderStyleOriginal = this.uiScheduler.TimelineView.VerticalResourceHeaderStyle;
        // FindResource throws if ResourceHeaderStyle is not found in the resource lookup path.
        this._resourceHeaderStyle =
            (Style) FindResource("ResourceHeaderStyle");

        this.uiSchedulerPrintAdapter.FirstDayOfWeek =
            FirstDayOfWeek.Monday;

        if (printingSettings != null)
        {
            this.printingSettings.SchedulerPrintAdapter =
            this.uiSchedulerPrintAdapter;
        }

        this.uiScheduler.RemindersFormShowing += uiScheduler_RemindersFormShowing;

        // Walks from the end so that removing an item does not shift the indexes still to be
        // visited. This clears any selection left from before.
        if (uiScheduler.SelectedAppointments != null)
        {
            for (int i = uiScheduler.SelectedAppointments.Count - 1; i >= 0; i--)
            {
                uiScheduler.SelectedAppointments.Remove(uiScheduler.SelectedAppointments[i]);
            }
        }

        // The completed events pair with the cancelable handlers wired in the constructor through
        // _lastInsert, _lastChange, _lastDelete and the lock flag.
        uiScheduler.Storage.AppointmentsInserted += new PersistentObjectsEventHandler(SchedulerStorage_AppointmentsInserted);
        uiScheduler.Storage.AppointmentsChanged += new PersistentObjectsEventHandler(SchedulerStorage_AppointmentsChanged);
        uiScheduler.Storage.AppointmentsDeleted += new PersistentObjectsEventHandler(SchedulerStorage_AppointmentsDeleted);

        // Reads the pixel bounds of the monitor that holds the host window. Heights under 768 show
        // one navigator row and heights from 768 to 949 show two; for example, 900 gives 2 rows.
        // From 950 up the navigator keeps the row count set in XAML.
        System.Drawing.Rectangle rect = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(_window).Handle).Bounds;

        if (rect.Height < 768)
        {
            uiDateNavigator.RowCount = 1;
        }
        else if (rect.Height < 950)
        {
            uiDateNavigator.RowCount = 2;
        }
    }

    /// <summary>
    /// Order matters here. Labels and statuses are recoloured, the storage reloads, work days and
    /// holidays are reapplied, and only then is the appointment reselected in the rebuilt data.
    /// </summary>
    private void SchedulerViewModel_RefreshSchedulerDataRequest(object sender,
                                                                EventArgs e)
    {
        uiScheduler_UpdateLabelsAndStatuses();
        uiScheduler.Storage.RefreshData();
        uiScheduler_SetWorkDays();
        UpdateSelectedAppointment();
    }

    /// <summary>
    /// Unsubscribes itself, so this setup runs once. Translation comes first because it also
    /// snapshots _labels and _statuses. The CRM overrides are applied after that, so the snapshots
    /// keep the translated defaults.
    /// </summary>
    private void uiScheduler_Loaded(object sender,
                                    RoutedEventArgs e)
    {
        if (GlobalVars.XDSpa && UpdateLoadingProgressBarRequest != null)
            UpdateLoadingProgressBarRequest(null, new UpdateLoadingProgressBarEventArgs(16));

        uiScheduler.Loaded -= uiScheduler_Loaded;
        TranslateLabelsAndStatuses();
        uiScheduler_UpdateLabelsAndStatuses();
        _viewModel_ChangeSchedulerViewsStyle(null, null);
        uiScheduler_SetWorkDays();
    }


    #region Custom

    /// <summary>
    /// Applies one style to the horizontal headers of the day, week, work-week and month views and
    /// to the vertical headers of the timeline. ShowResourceImage picks ResourceHeaderStyle or the
    /// originals captured in WindowLoaded.
    /// </summary>
    private void _viewModel_ChangeSchedulerViewsStyle(object sender,
                                                      EventArgs e)
    {
        if (_viewModel.ShowResourceImage)
        {
            this.uiScheduler.DayView.HorizontalResourceHeaderStyle = this._resourceHeaderStyle;
            this.uiScheduler.WeekView.HorizontalResourceHeaderStyle = this._resourceHeaderStyle;
            this.uiScheduler.WorkWeekView.HorizontalResourceHeaderStyle =
                this._resourceHeaderStyle;
            this.uiScheduler.MonthView.HorizontalResourceHeaderStyle = this._resourceHeaderStyle;
            this.uiScheduler.TimelineView.VerticalResourceHeaderStyle = this._resourceHeaderStyle;
        }
        else
        {
            this.uiScheduler.DayView.HorizontalResourceHeaderStyle =
                this._horizontalHeaderStyleOriginal;
            this.uiScheduler.WeekView.HorizontalResourceHeaderStyle =
                this._horizontalHeaderStyleOriginal;
            this.uiScheduler.WorkWeekView.HorizontalResourceHeaderStyle =
                this._horizontalHeaderStyleOriginal;
            this.uiScheduler.MonthView.HorizontalResourceHeaderStyle =
                this._horizontalHeaderStyleOriginal;
            this.uiScheduler.TimelineView.VerticalResourceHeaderStyle =
                this._verticalHeaderStyleOriginal;
        }
    }

    /// <summary>
    /// A throwaway appointment is created only to get a CustomFieldCollection with the storage's
    /// custom field layout. Values are copied by index, so the displayed appointment must have at
    /// least as many custom fields in the same order. The copy becomes CustomViewInfo for the
    /// appointment template.
    /// </summary>
    private void uiScheduler_AppointmentViewInfoCustomizing(object sender,
                                                            AppointmentViewInfoCustomizingEventArgs e)
    {
        CustomFieldCollection c =
            uiScheduler.Storage.CreateAppointment(
                AppointmentType.Normal).CustomFields;
        for (int i = 0; i < c.Count; i++)
        {
            c[i] = e.ViewInfo.Appointment.CustomFields[i];
        }

        e.ViewInfo.CustomViewInfo = c;
    }

    /// <summary>
    /// Only the first selected appointment counts. The button label is a translated prefix followed
    /// by the subject, or a second translated text when the subject is null or empty. With no
    /// selection, a separate text is shown. UpdateSelectedAppointment calls this with null
    /// arguments to reset the label and field.
    /// </summary>
    private void uiScheduler_SelectionChanged(object sender,
                                              EventArgs e)
    {
        _selectedAppointment = null;
        if (uiScheduler.SelectedAppointments != null)
        {
            AppointmentBaseCollection c = uiScheduler.SelectedAppointments;
            if (c.Count > 0)
            {
                _selectedAppointment = c[0];
            }
        }

        if (_selectedAppointment != null)
        {
            if (string.IsNullOrEmpty(_selectedAppointment.Subject))
            {
                uiAppointmentButtonLabel.Text = Language.Translate(33401) + Language.Translate(33402);
            }
            else
            {
                uiAppointmentButtonLabel.Text = Language.Translate(33401) + _selectedAppointment.Subject;
            }
        }
        else
        {
            uiAppointmentButtonLabel.Text = Language.Translate(33403);
        }
    }

    /// <summary>
    /// Setting e.Cancel hides the resource. In own-events mode only the resource whose KeyId custom
    /// field equals the user's SchedulerResource stays visible, and no other filter applies.
    /// Otherwise a group filter that is set and not "all" hides resources whose Group field is null
    /// or different. Then an entity filter hides resources of another EntityType and, when
    /// EntityTypeFilter is zero or more, hides a matched entity lacking that type. A resource with
    /// no matching entity stays visible.
    /// </summary>
    private void uiScheduler_FilterResource(object sender,
                                            PersistentObjectCancelEventArgs e)
    {
        if (SystemSettings.CurrentUser.SchedulerOwnEvents)
        {
            // The unboxing cast throws if KeyId is missing or not a Guid.
            if (SystemSettings.CurrentUser.SchedulerResource != (Guid) e.Object.CustomFields["KeyId"])
            {
                e.Cancel = true; // Só permite marcações na agenda do proprio
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(_viewModel.SelectedGroupFilter) &&
                _viewModel.SelectedGroupFilter != "all")
            {
                if ((e.Object.CustomFields["Group"] != null &&
                     e.Object.CustomFields["Group"].ToString() != _viewModel.SelectedGroupFilter) ||
                    e.Object.CustomFields["Group"] == null)
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (_viewModel.SelectedEntityFilter != null)
            {
                // The custom field (object) is compared to the filter with ==.
                if (e.Object.CustomFields["EntityType"] == _viewModel.SelectedEntityFilter)
                {
                    if (_viewModel.EntityTypeFilter >= 0)
                    {
                        Entity entity =
                            GlobalVars.GlobalListEntity.FirstOrDefault(x =>
                                x.SchedulerResource == (Guid) e.Object.CustomFields["KeyId"]);

                        if (entity != null && !entity.Types.ContainsKey(_viewModel.EntityTypeFilter))
                        {
                            e.Cancel = true;
                        }
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
    }

    /// <summary>
    /// Applies only in own-events mode and only to appointments that carry a ResourceIds list. An
    /// appointment stays visible if any of its resource ids maps to a global resource whose KeyId
    /// is the user's SchedulerResource. Appointments without ResourceIds are never hidden here.
    /// </summary>
    private void uiScheduler_FilterAppointment(object sender,
                                               PersistentObjectCancelEventArgs e)
    {
        if (SystemSettings.CurrentUser.SchedulerOwnEvents && e.Object.CustomFields["ResourceIds"] != null)
        {
            bool hasResource = false;
            // The cast requires ResourceIds to hold a List<int>.
            foreach (int id in (List<int>) e.Object.CustomFields["ResourceIds"])
            {
                SchedulerResourceBE resource =
                    GlobalVars.GlobalListSchedulerResources.FirstOrDefault(x => x.Id == id);
                if (resource != null && SystemSettings.CurrentUser.SchedulerResource == resource.KeyId)
                {
                    hasResource = true;
                    break;
                }
            }

            if (!hasResource)
            {
                e.Cancel = true;
            }
        }
    }

    #region Labels & Status

    /// <summary>
    /// Works on fixed counts of eleven labels and five statuses, so the storage must have at least
    /// that many of each, or indexing throws. BeginUpdate and EndUpdate group the renames into one
    /// change notification.
    /// </summary>
    private void TranslateLabelsAndStatuses()
    {
        uiScheduler.Storage.AppointmentStorage.Labels.BeginUpdate();
        uiScheduler.Storage.AppointmentStorage.Labels[0].DisplayName = Language.Translate(36998);
        uiScheduler.Storage.AppointmentStorage.Labels[1].DisplayName = Language.Translate(36999);
        uiScheduler.Storage.AppointmentStorage.Labels[2].DisplayName = Language.Translate(37000);
        uiScheduler.Storage.AppointmentStorage.Labels[3].DisplayName = Language.Translate(37001);
        uiScheduler.Storage.AppointmentStorage.Labels[4].DisplayName = Language.Translate(37002);
        uiScheduler.Storage.AppointmentStorage.Labels[5].DisplayName = Language.Translate(37003);
        uiScheduler.Storage.AppointmentStorage.Labels[6].DisplayName = Language.Translate(37004);
        uiScheduler.Storage.AppointmentStorage.Labels[7].DisplayName = Language.Translate(37005);
        uiScheduler.Storage.AppointmentStorage.Labels[8].DisplayName = Language.Translate(37006);
        uiScheduler.Storage.AppointmentStorage.Labels[9].DisplayName = Language.Translate(37007);
        uiScheduler.Storage.AppointmentStorage.Labels[10].DisplayName = Language.Translate(37008);
        uiScheduler.Storage.AppointmentStorage.Labels.EndUpdate();

        uiScheduler.Storage.AppointmentStorage.Statuses.BeginUpdate();
        uiScheduler.Storage.AppointmentStorage.Statuses[0].DisplayName = Language.Translate(37009);
        uiScheduler.Storage.AppointmentStorage.Statuses[1].DisplayName = Language.Translate(37010);
        uiScheduler.Storage.AppointmentStorage.Statuses[2].DisplayName = Language.Translate(37011);
        uiScheduler.Storage.AppointmentStorage.Statuses[3].DisplayName = Language.Translate(37012);
        uiScheduler.Storage.AppointmentStorage.Statuses[4].DisplayName = Language.Translate(37013);
        uiScheduler.Storage.AppointmentStorage.Statuses.EndUpdate();

        // Fresh copies with the storage's current colours, translated names and menu captions.
        // Later edits to the storage items do not alter these objects.
        _labels = new AppointmentLabelCollection();

        for (int i = 0; i < 11; i++)
        {
            _labels.Add(new AppointmentLabel(uiScheduler.Storage.AppointmentStorage.Labels[i].Color,
                                             uiScheduler.Storage.AppointmentStorage.Labels[i].DisplayName,
                                             uiScheduler.Storage.AppointmentStorage.Labels[i].MenuCaption));
        }

        _statuses = new AppointmentStatusCollection();

        for (int i = 0; i < 5; i++)
        {
            // Every copied status is given the Custom type, whatever the type of the source
            // status.
            _statuses.Add(new AppointmentStatus(AppointmentStatusType.Custom,
                                                uiScheduler.Storage.AppointmentStorage.Statuses[i].Color,
                                                uiScheduler.Storage.AppointmentStorage.Statuses[i].DisplayName,
                                                uiScheduler.Storage.AppointmentStorage.Statuses[i].MenuCaption));
        }
    }

    /// <summary>
    /// Overrides the colours and names only when the view model supplies exactly eleven categories
    /// or exactly five statuses; any other count leaves that collection as it is. Colours are
    /// strings parsed by WPF's ColorConverter, such as "#FF00FF00" or a named colour, and an
    /// invalid string throws. A positive CrmId takes its name from the global CRM list and falls
    /// back to the stored DisplayName when no entry matches.
    /// </summary>
    private void uiScheduler_UpdateLabelsAndStatuses()
    {
        if (_viewModel.SchedulerCrmCategories != null && _viewModel.SchedulerCrmCategories.Count == 11)
        {
            uiScheduler.Storage.AppointmentStorage.Labels.BeginUpdate();
            for (int i = 0; i < 11; i++)
            {
                uiScheduler.Storage.AppointmentStorage.Labels[i].Color =
                    (Color) ColorConverter.ConvertFromString(_viewModel.SchedulerCrmCategories[i].Color);

                if (_viewModel.SchedulerCrmCategories[i].CrmId > 0)
                {
                    var item =
                        GlobalVars.GlobalCrmCategoryList.Find(x =>
                                                                  x.Id ==
                                                                  _viewModel.SchedulerCrmCategories[i].CrmId);

                    if (item != null)
                    {
                        uiScheduler.Storage.AppointmentStorage.Labels[i].DisplayName = item.Name;
                    }
                    else
                    {
                        uiScheduler.Storage.AppointmentStorage.Labels[i].DisplayName = _viewModel.SchedulerCrmCategories[i].DisplayName;
                    }
                }
                else
                {
                    uiScheduler.Storage.AppointmentStorage.Labels[i].DisplayName = _viewModel.SchedulerCrmCategories[i].DisplayName;
                }
            }

            uiScheduler.Storage.AppointmentStorage.Labels.EndUpdate();
        }

        if (_viewModel.SchedulerCrmStatuses != null && _viewModel.SchedulerCrmStatuses.Count == 5)
        {
            uiScheduler.Storage.AppointmentStorage.Statuses.BeginUpdate();
            for (int i = 0; i < 5; i++)
            {
                uiScheduler.Storage.AppointmentStorage.Statuses[i].Color =
                    (Color) ColorConverter.ConvertFromString(_viewModel.SchedulerCrmStatuses[i].Color);
                // Statuses are forced to Custom so the colour set above is used.
                uiScheduler.Storage.AppointmentStorage.Statuses[i].Type =
                    AppointmentStatusType.Custom;

                if (_viewModel.SchedulerCrmStatuses[i].CrmId > 0)
                {
                    var item =
                        GlobalVars.GlobalCrmStateList.Find(x =>
                                                               x.Id ==
                                                               _viewModel.SchedulerCrmStatuses[i].CrmId);

                    if (item != null)
                    {
                        uiScheduler.Storage.AppointmentStorage.Statuses[i].DisplayName = item.State;
                    }
                    else
                    {
                        uiScheduler.Storage.AppointmentStorage.Statuses[i].DisplayName = _viewModel.SchedulerCrmStatuses[i].DisplayName;
                    }
                }
                else
                {
                    uiScheduler.Storage.AppointmentStorage.Statuses[i].DisplayName = _viewModel.SchedulerCrmStatuses[i].DisplayName;
                }
            }

            uiScheduler.Storage.AppointmentStorage.Statuses.EndUpdate();
        }
    }

    #endregion

    #region Menu

    /// <summary>
    /// Walks the top-level menu links and one level of submenu links. Items nested deeper are not
    /// visited. A submenu link itself is renamed first, then its button children.
    /// </summary>
    private void uiScheduler_PopupMenuShowing_BruteForceTranslation(object sender,
                                                                    SchedulerMenuEventArgs e)
    {
        for (int i = 0; i < e.Menu.ItemLinks.Count; i++)
        {
            if (e.Menu.ItemLinks[i] != null)
            {
                if (e.Menu.ItemLinks[i] is BarSubItemLink)
                {
                    BarSubItemLink subMenu = (BarSubItemLink) e.Menu.ItemLinks[i];

                    BarButtonItemLink_Translation(subMenu);

                    for (int j = 0; j < subMenu.ItemLinks.Count; j++)
                    {
                        if (subMenu.ItemLinks[j] != null && subMenu.ItemLinks[j] is BarButtonItemLink)
                        {
                            BarButtonItemLink_Translation((BarButtonItemLink) subMenu.ItemLinks[j]);
                        }
                    }
                }
                else if (e.Menu.ItemLinks[i] is BarButtonItemLink)
                {
                    BarButtonItemLink_Translation((BarButtonItemLink) e.Menu.ItemLinks[i]);
                }
            }
        }
    }

    /// <summary>
    /// Sets the caption and the enabled state by the menu item's name. Item names not listed keep
    /// their content and state, and GotoToday, CustomizeTimeRuler and EditSeries are renamed but
    /// never disabled. All three "new" items share the Scheduler.new permission, and open, status
    /// and label share Scheduler.edit.
    /// </summary>
    private void BarButtonItemLink_Translation(BarButtonItemLink menuItemLink)
    {
        switch (menuItemLink.Item.Name)
        {
            case "NewAppointment":
                menuItemLink.Item.Content = Language.Translate(36847);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler.new");
                break;
            case "NewAllDayEvent":
                menuItemLink.Item.Content = Language.Translate(36848);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler.new");
                break;
            case "NewRecurringAppointment":
                menuItemLink.Item.Content = Language.Translate(36849);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler.new");
                break;
            case "GotoToday":
                menuItemLink.Item.Content = Language.Translate(36850);
                break;
            case "SwitchViewMenu":
                menuItemLink.Item.Content = Language.Translate(36851);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler_ViewsGroup");
                break;
            case "SwitchToDayView":
                menuItemLink.Item.Content = Language.Translate(36852);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler_dayView");
                break;
            case "SwitchToWorkWeekView":
                menuItemLink.Item.Content = Language.Translate(36853);
                menuItemLink.Item.IsEnabled =
                    SystemSettings.CurrentUser.CheckActionPermission("Scheduler_workWeekView");
                break;
            case "SwitchToWeekView":
                menuItemLink.Item.Content = Language.Translate(36854);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler_weekview");
                break;
            case "SwitchToMonthView":
                menuItemLink.Item.Content = Language.Translate(36855);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler_monthView");
                break;
            case "SwitchToTimelineView":
                menuItemLink.Item.Content = Language.Translate(36856);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler_timeLine");
                break;
            case "CustomizeTimeRuler":
                menuItemLink.Item.Content = Language.Translate(36857);
                break;
            case "OpenAppointment":
                menuItemLink.Item.Content = Language.Translate(36858);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler.edit");
                break;
            case "EditSeries":
                menuItemLink.Item.Content = Language.Translate(36859);
                break;
            case "StatusSubMenu":
                menuItemLink.Item.Content = Language.Translate(36860);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler.edit");
                break;
            case "LabelSubMenu":
                menuItemLink.Item.Content = Language.Translate(36861);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler.edit");
                break;
            case "DeleteAppointment":
                menuItemLink.Item.Content = Language.Translate(36862);
                menuItemLink.Item.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission("Scheduler.delete");
                break;
        }
    }

    /// <summary>
    /// Builds an unsaved appointment from the selected interval and resource and asks the scheduler
    /// to show its edit form. uiScheduler_EditAppointmentFormShowing replaces that form with the
    /// tool window.
    /// </summary>
    public void NewAppointment()
    {
        Appointment apt = uiScheduler.Storage.CreateAppointment(AppointmentType.Normal);

        apt.Start = uiScheduler.SelectedInterval.Start;
        apt.End = uiScheduler.SelectedInterval.End;
        apt.ResourceId = uiScheduler.SelectedResource.Id;

        uiScheduler.ShowEditAppointmentForm(apt);
    }


    /// <summary>
    /// With nothing selected, the new appointment is stored in _selectedAppointment. A second
    /// request then opens the same unsaved object until the selection changes.
    /// </summary>
    private void OpenAppointmentRequest(object sender,
                                        EventArgs e)
    {
        if (_selectedAppointment == null)
        {
            _selectedAppointment =
                uiScheduler.Storage.CreateAppointment(AppointmentType.Normal);
            _selectedAppointment.Start = uiScheduler.SelectedInterval.Start;
            _selectedAppointment.End = uiScheduler.SelectedInterval.End;
            _selectedAppointment.ResourceId = uiScheduler.SelectedResource.Id;
        }

        uiScheduler.ShowEditAppointmentForm(_selectedAppointment);
    }

    /// <summary>
    /// A recurring appointment goes through DeleteAppointmentsQueryCommand, wrapped by
    /// MenuItemHelper, and other appointments go through AppointmentManager. With nothing selected,
    /// a warning is shown instead.
    /// </summary>
    private void DeleteAppointmentRequest(object sender,
                                          EventArgs e)
    {
        if (_selectedAppointment != null)
        {
            if (_selectedAppointment.IsRecurring)
            {
                MenuItemHelper.WrapCommand(new DeleteAppointmentsQueryCommand(uiScheduler))
                              .Execute(_selectedAppointment);
            }
            else
            {
                AppointmentManager apt = new AppointmentManager(uiScheduler, _selectedAppointment);
                apt.DeleteAppointment();
            }
        }
        else
        {
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37095),
                                          Language.Translate(37407));
        }
    }

    #endregion

    #region Form

    /// <summary>
    /// The built-in edit form is always cancelled. A null Id marks a new appointment, so creating
    /// needs Scheduler.new and editing needs Scheduler.edit. The waiting dialog started here is
    /// closed inside ToolWindow before the modal form is shown.
    /// </summary>
    private void uiScheduler_EditAppointmentFormShowing(object sender,
                                                        EditAppointmentFormEventArgs e)
    {
        e.Cancel = true;

        if (!SystemSettings.CurrentUser.CheckActionPermission("Scheduler.new") && e.Appointment.Id == null)
        {
            ShowMessageScheduler(Language.Translate(37153), Language.Translate(37328),
                                 ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return;
        }

        if (!SystemSettings.CurrentUser.CheckActionPermission("Scheduler.edit") && e.Appointment.Id != null)
        {
            ShowMessageScheduler(Language.Translate(37153), Language.Translate(37329),
                                 ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return;
        }

        WaitingDialogTask.Run();

        ToolWindow("AppointmentForm", e);
    }

    /// <summary>
    /// The recurrence editor is allowed only when the parent form is an AppointmentFormViewBase
    /// with an AppointmentManager. That manager becomes the controller; otherwise the recurrence
    /// form is cancelled.
    /// </summary>
    private void uiScheduler_RecurrenceFormShowing(object sender,
                                                   RecurrenceFormEventArgs e)
    {
        AppointmentFormViewBase appointmentForm = e.ParentForm as AppointmentFormViewBase;
        if (appointmentForm.AppointmentManager != null)
        {
            e.Controller = (AppointmentFormController) appointmentForm.AppointmentManager;
        }
        else
        {
            e.Cancel = true;
        }
    }

    #endregion

    #region Appointments

    /// <summary>
    /// Skipped while locked or already cancelled. The object equal to _lastInsert is let through
    /// unchecked. Without Scheduler.new the insert is cancelled with a message. Otherwise the lock
    /// is set and the object is remembered for SchedulerStorage_AppointmentsInserted.
    /// </summary>
    private void SchedulerStorage_AppointmentInserting(object sender,
                                                       PersistentObjectCancelEventArgs e)
    {
        if (!_schedulerStorageLocked)
        {
            if (e.Cancel == false && e.Object != null)
            {
                if (e.Object is Appointment && e.Object != _lastInsert)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission("Scheduler.new"))
                    {
                        ShowMessageScheduler(Language.Translate(37153), Language.Translate(37328),
                                             ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        e.Cancel = true;
                        _lastInsert = null;
                        return;
                    }

                    _schedulerStorageLocked = true;
                    _lastInsert = (Appointment) e.Object;
                }
            }
        }
    }

    /// <summary>
    /// Only the first reported object is compared. A match gets temporary ids and is passed to the
    /// view model, and the view reselects it when the view model reports success. An inserted
    /// recurring occurrence that is the same object as the last accepted deletion is also passed
    /// on. Any non-empty notification clears the lock.
    /// </summary>
    private void SchedulerStorage_AppointmentsInserted(object sender,
                                                       PersistentObjectsEventArgs e)
    {
        if (e.Objects != null && e.Objects.Count > 0)
        {
            if (e.Objects[0] == _lastInsert)
            {
                _lastInsert = null;
                if (_viewModel.AppointmentsInserted(SetTempIds(e)))
                {
                    UpdateSelectedAppointment(e);
                }
            }
            else if (((Appointment) e.Objects[0]).IsRecurring &&
                     ((Appointment) e.Objects[0]).IsOccurrence &&
                     e.Objects[0] == _lastDelete)
            {
                _lastDelete = null;
                _viewModel.AppointmentsInserted(SetTempIds(e));
            }

            _schedulerStorageLocked = false;
        }
    }

    /// <summary>
    /// A reminder dismissal, flagged by _dismiss, only sets the lock; the confirmation and
    /// permission check are skipped. Otherwise a first-time object needs Scheduler.edit, and a
    /// confirmation is asked when the user's preference requires it. With the preference off the
    /// answer counts as Yes. Yes locks and remembers the object; No cancels the change.
    /// </summary>
    private void SchedulerStorage_AppointmentChanging(object sender,
                                                      PersistentObjectCancelEventArgs e)
    {
        if (!_schedulerStorageLocked && e.Cancel == false && e.Object != null && e.Object is Appointment)
        {
            if (_dismiss)
            {
                _schedulerStorageLocked = true;
                return;
            }

            if (e.Object != _lastChange)
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission("Scheduler.edit"))
                {
                    ShowMessageScheduler(Language.Translate(37153), Language.Translate(37329),
                                         ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    e.Cancel = true;
                    return;
                }

                MessageBoxResult messageBoxResult = MessageBoxResult.Yes;

                if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    messageBoxResult = ShowMessageBoxScheduler(Language.Translate(37382),
                                                               Language.Translate(37381), MessageBoxButton.YesNo,
                                                               MessageBoxImage.Question);
                }

                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    _schedulerStorageLocked = true;
                    _lastChange = (Appointment) e.Object;
                }
                else
                {
                    e.Cancel = true;
                    _lastChange = null;
                }
            }
        }
    }

    /// <summary>
    /// The dismissal path sends one appointment to AppointmentReminderChanged and, for a single id
    /// only, sets _dismiss to the inverse of its result. uiScheduler_RemindersFormShowing reads
    /// _dismiss right after Dismiss to decide whether to show its message. The normal path handles
    /// only the accepted change.
    /// </summary>
    private void SchedulerStorage_AppointmentsChanged(object sender,
                                                      PersistentObjectsEventArgs e)
    {
        if (e.Objects != null && e.Objects.Count > 0)
        {
            if (_dismiss)
            {
                List<int> ids = GetIds(e);
                if (ids != null && ids.Count == 1)
                {
                    _dismiss = !_viewModel.AppointmentReminderChanged(
                        _viewModel.AppointmentsData.SingleOrDefault(x => x.Id == ids[0]));
                }

                _schedulerStorageLocked = false;
            }
            else
            {
                if (e.Objects[0] == _lastChange)
                {
                    _lastChange = null;

                    bool ok = true;
                    string helpText = string.Empty;

                    // GetIds also gives temporary negative ids to appointments without an integer
                    // id, so every reported object has an entry.
                    List<int> ids = GetIds(e);

                    foreach (int id in ids)
                    {
                        AppointmentBE apt = null;

                        // SingleOrDefault throws when two loaded appointments share the id. That
                        // case skips the validation and reloads everything from the database
                        // below.
                        try
                        {
                            apt = _viewModel.AppointmentsData.SingleOrDefault(x => x.Id == id);
                        }
                        catch
                        {
                            ok = false;
                            break;
                        }

                        if (apt != null)
                        {
                            List<string> messages =
                                _viewModel.VerifyAppointment(apt);

                            // The first appointment with validation messages stops the loop.
                            // helpText is then non-empty, so AppointmentsChanged is never called
                            // for this batch.
                            if (messages != null && messages.Count > 0)
                            {
                                helpText = string.Join("\n", messages);
                                ShowMessageScheduler(Language.Translate(33420),
                                                     Language.Translate(36742) +
                                                     "\n" + helpText,
                                                     ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);

                                break;
                            }
                        }
                    }

                    if (ok)
                    {
                        // On success the storage refresh and reselection are queued on the
                        // dispatcher, so they run after this storage event has returned. A
                        // validation failure, or a false result from AppointmentsChanged, hands
                        // the ids to RefreshAppointments instead.
                        if (string.IsNullOrEmpty(helpText) && _viewModel.AppointmentsChanged(ids))
                        {
                            Dispatcher.BeginInvoke((Delegate) new System.Action(() =>
                            {
                                uiScheduler.Storage.RefreshData();
                                UpdateSelectedAppointment(e);
                            }), Array.Empty<object>());
                        }
                        else
                        {
                            _viewModel.RefreshAppointments(ids);
                        }
                        _schedulerStorageLocked = false;
                    }
                    else
                    {
                        // The lock is cleared before the queued reload, so the storage is not left
                        // locked while data is reloaded from the database.
                        _schedulerStorageLocked = false;

                        Dispatcher.BeginInvoke((Delegate) new System.Action(() =>
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(41905),
                                                          Language.Translate(43033));
                            _viewModel.LoadAppointments(fromDB: true);
                            uiScheduler.Storage.RefreshData();
                        }), Array.Empty<object>());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as inserting and changing: skipped while locked, the remembered
    /// object passes unchecked, Scheduler.delete is required, and a confirmation is asked when the
    /// user's preference requires it. Yes locks and remembers the object; No cancels and forgets
    /// it.
    /// </summary>
    private void SchedulerStorage_AppointmentDeleting(object sender,
                                                      PersistentObjectCancelEventArgs e)
    {
        if (!_schedulerStorageLocked)
        {
            if (e.Cancel == false && e.Object != null)
            {
                if (e.Object is Appointment && e.Object != _lastDelete)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission("Scheduler.delete"))
                    {
                        ShowMessageScheduler(Language.Translate(37153), Language.Translate(37330),
                                             ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        e.Cancel = true;
                        _lastDelete = null;
                        return;
                    }

                    MessageBoxResult messageBoxResult = MessageBoxResult.Yes;

                    if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
                    {
                        messageBoxResult = ShowMessageBoxScheduler(Language.Translate(37384),
                                                                   Language.Translate(37383), MessageBoxButton.YesNo,
                                                                   MessageBoxImage.Question);
                    }

                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        _schedulerStorageLocked = true;
                        _lastDelete = (Appointment) e.Object;
                    }
                    else
                    {
                        e.Cancel = true;
                        _lastDelete = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first object must be _lastDelete. For a recurring appointment it is enough that any
    /// reported object has the same Id as _lastDelete, which covers notifications that report
    /// different objects for the series. _lastDelete is cleared and the lock released for every
    /// non-empty notification, matched or not.
    /// </summary>
    private void SchedulerStorage_AppointmentsDeleted(object sender,
                                                      PersistentObjectsEventArgs e)
    {
        if (e.Objects != null && e.Objects.Count > 0)
        {
            bool ok = e.Objects[0] == _lastDelete;
            if (!ok && ((Appointment) e.Objects[0]).IsRecurring)
            {
                foreach (var item in e.Objects)
                {
                    if (_lastDelete != null && ((Appointment) item).Id == _lastDelete.Id)
                    {
                        ok = true;
                        break;
                    }
                }
            }

            _lastDelete = null;

            if (ok)
            {
                if (_viewModel.AppointmentsDeleted(GetIds(e)))
                {
                    uiScheduler.Storage.RefreshData();
                    UpdateSelectedAppointment();
                }
            }

            _schedulerStorageLocked = false;
        }
    }


    /// <summary>
    /// Returns one id per non-null appointment. Integer ids are kept as they are. Others get
    /// temporary ids from -5 downwards, which are also written to the storage. For example, ids [7,
    /// null, null] give [7, -5, -6]. Temporary ids restart at -5 on every call.
    /// </summary>
    private List<int> GetIds(PersistentObjectsEventArgs e)
    {
        int tempId = -5;
        List<int> list = new List<int>();
        if (e.Objects != null)
        {
            foreach (Appointment item in e.Objects)
            {
                if (item != null)
                {
                    if (item.Id != null && item.Id is int)
                    {
                        list.Add((int) item.Id);
                    }
                    else
                    {
                        uiScheduler.Storage.SetAppointmentId(item, tempId);
                        list.Add((int) item.Id);
                        tempId--;
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Unlike GetIds, every object gets a temporary id, even one that already has a real id: the
    /// first gets -5, the next -6, and so on. The view model later swaps each of them for a real id
    /// through UpdateIdRequest.
    /// </summary>
    private List<int> SetTempIds(PersistentObjectsEventArgs e)
    {
        int tempId = -5;
        List<int> list = new List<int>();
        if (e.Objects != null)
        {
            foreach (Appointment item in e.Objects)
            {
                uiScheduler.Storage.SetAppointmentId(item, tempId);
                list.Add((int) item.Id);
                tempId--;
            }
        }

        return list;
    }

    /// <summary>
    /// Replaces a temporary id with the id the view model assigned. If no appointment holds the
    /// temporary id, nothing changes.
    /// </summary>
    private void _viewModel_UpdateId(object sender,
                                     AppointmentEventArgs e)
    {
        Appointment apt =
            uiScheduler.Storage.AppointmentStorage.GetAppointmentById(e.TempId);
        if (apt != null)
        {
            uiScheduler.Storage.SetAppointmentId(apt, e.NewId);
        }
    }

    /// <summary>
    /// Reselects the first reported object, or falls back to the current or remembered selection
    /// when the notification is empty.
    /// </summary>
    private void UpdateSelectedAppointment(PersistentObjectsEventArgs e)
    {
        if (e.Objects != null && e.Objects.Count > 0)
        {
            UpdateSelectedAppointment((Appointment) e.Objects[0]);
        }
        else
        {
            UpdateSelectedAppointment();
        }
    }

    /// <summary>
    /// Picks the appointment in this order: the given one, looked up again by id in the storage (a
    /// refresh may have replaced the object), then the current selection, then _selectedAppointment
    /// looked up by id. A plain appointment or an occurrence is selected directly. A recurrence
    /// pattern selects its first non-null occurrence. When nothing ends up selected, the selection
    /// is cleared and the label and field are reset.
    /// </summary>
    private void UpdateSelectedAppointment(Appointment apt = null)
    {
        Appointment ori = apt;
        if (apt != null)
        {
            apt = uiScheduler.Storage.AppointmentStorage.GetAppointmentById(apt.Id);
        }
        else if (uiScheduler.SelectedAppointments != null && uiScheduler.SelectedAppointments.Count > 0)
        {
            apt = uiScheduler.SelectedAppointments[0];
        }
        else if (_selectedAppointment != null)
        {
            apt = uiScheduler.Storage.AppointmentStorage.GetAppointmentById(_selectedAppointment.Id);
        }

        bool ok = false;

        if (apt != null)
        {
            if (apt.RecurrenceInfo == null || apt.IsOccurrence)
            {
                uiScheduler.ActiveView.SelectAppointment(apt);

                ok = true;
            }
            else
            {
                Appointment occ = null;
                for (int i = 0; i < apt.RecurrenceInfo.OccurrenceCount; i++)
                {
                    occ = apt.GetOccurrence(i);
                    if (occ != null)
                    {
                        uiScheduler.ActiveView.SelectAppointment(occ);

                        ok = true;
                        break;
                    }
                }
            }
        }
        else if (ori != null && ori.RecurrenceInfo != null)
        {
            Appointment parent = null;

            if (ori.IsOccurrence)
            {
                parent = uiScheduler.Storage.AppointmentStorage.Items.FirstOrDefault(x =>
                                                                                         x.RecurrenceInfo != null &&
                                                                                         x.RecurrenceInfo.Id ==
                                                                                         ori.RecurrenceInfo.Id);
            }
            else
            {
                parent = ori;
            }

            if (parent != null && parent.RecurrenceInfo.OccurrenceCount > ori.RecurrenceIndex)
            {
                parent = parent.GetOccurrence(ori.RecurrenceIndex);
                if (parent != null)
                {
                    uiScheduler.ActiveView.SelectAppointment(parent);

                    ok = true;
                }
            }
        }

        if (!ok)
        {
            uiScheduler.SelectedAppointments.BeginUpdate();
            uiScheduler.SelectedAppointments.Clear();
            uiScheduler.SelectedAppointments.EndUpdate();

            uiScheduler_SelectionChanged(null, null);
        }
    }

    #endregion

    /// <summary>
    /// Closes the waiting dialog on both outcomes; uiPrintButton_Click starts it before calling
    /// this method. Grouping by resource uses the resource map and keeps the default daily template
    /// for unmapped views. Without resource grouping the NoRes map is used, falling back to the
    /// NoRes daily template. For example, Month view without resource grouping uses
    /// MonthlyStyle.schrepx.
    /// </summary>
    private void _viewModel_PrintPreviewRequest(object sender,
                                                EventArgs e)
    {
        if (printingSettings == null)
            return;

        printingSettings.ReportInstance = new XtraSchedulerReport();
        // The template folder is resolved from the process's current directory, not from the
        // executable's location.
        string str =
            Directory.GetCurrentDirectory() + "\\SchedulerReportTemplates\\";
        string reportName = "DailyStyleFitToPage.schrepx";

        if (uiScheduler.GroupType == SchedulerGroupType.Resource)
        {
            if (ViewTypeToReportMapping.ContainsKey(uiScheduler.ActiveViewType))
            {
                reportName = ViewTypeToReportMapping[uiScheduler.ActiveViewType];
            }
        }
        else if (ViewTypeToReportMappingNoRes.ContainsKey(uiScheduler.ActiveViewType))
        {
            reportName = ViewTypeToReportMappingNoRes[uiScheduler.ActiveViewType];
        }
        else
        {
            reportName = "DailyStyleFitToPageNoRes.schrepx";
        }

        str += reportName;
        if (File.Exists(str))
        {
            printingSettings.ReportTemplatePath = str;

            // Prints from the first to the last selected navigator date. With no selection the
            // interval starts and ends at the current time.
            if (uiDateNavigator.SelectedDates.Count > 0)
            {
                uiSchedulerPrintAdapter.TimeInterval =
                    new TimeInterval(uiDateNavigator.SelectedDates[0],
                                     uiDateNavigator.SelectedDates[uiDateNavigator.SelectedDates.Count - 1]);
            }
            else
            {
                uiSchedulerPrintAdapter.TimeInterval =
                    new TimeInterval(DateTime.Now, DateTime.Now);
            }

            new SchedulerReportConfigurator().Configure(printingSettings);

            WaitingDialogTask.Close();

            PrintHelper.ShowPrintPreviewDialog(_window, printingSettings.ReportInstance);
        }
        else
        {
            // A missing template is logged and reported, and no preview opens.
            Log.Write("File " + reportName + " not found.");
            WaitingDialogTask.Close();
            ShowMessageScheduler(Language.Translate(37153), Language.Translate(33404) + reportName + Language.Translate(33405),
                                 ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }


    /// <summary>
    /// Toggles the preferences popup.
    /// </summary>
    private void uiPreferencesButton_Click(object sender,
                                           RoutedEventArgs e)
    {
        if (uiPreferencesPopupMenu.IsPopupOpen)
        {
            uiPreferencesPopupMenu.ClosePopupCommand.Execute(PopupCloseMode.Normal);
        }
        else
        {
            uiPreferencesPopupMenu.OpenPopupCommand.Execute(PopupCloseMode.Normal);
        }
    }

    /// <summary>
    /// Opens the general preferences tool window and then closes the popup. ToolWindow blocks until
    /// the modal window is closed, so the popup is closed only afterwards.
    /// </summary>
    private void uiPreferencesGeneralButton_Click(object sender,
                                                  RoutedEventArgs e)
    {
        WaitingDialogTask.Run();

        ToolWindow("GeneralPreferences");

        if (uiPreferencesPopupMenu.IsPopupOpen)
        {
            uiPreferencesPopupMenu.ClosePopupCommand.Execute(PopupCloseMode.Normal);
        }
    }

    private void uiPreferencesByUserButton_Click(object sender,
                                                 RoutedEventArgs e)
    {
        WaitingDialogTask.Run();

        ToolWindow("UserPreferences");

        if (uiPreferencesPopupMenu.IsPopupOpen)
        {
            uiPreferencesPopupMenu.ClosePopupCommand.Execute(PopupCloseMode.Normal);
        }
    }

    /// <summary>
    /// Does nothing while a storage operation is locked. Otherwise it works like
    /// OpenAppointmentRequest: an unsaved appointment is created from the selection when none is
    /// selected.
    /// </summary>
    private void uiAppointmentButton_Click(object sender,
                                           RoutedEventArgs e)
    {
        if (!_schedulerStorageLocked)
        {
            if (_selectedAppointment == null)
            {
                _selectedAppointment =
                    uiScheduler.Storage.CreateAppointment(AppointmentType.Normal);
                _selectedAppointment.Start = uiScheduler.SelectedInterval.Start;
                _selectedAppointment.End = uiScheduler.SelectedInterval.End;
                _selectedAppointment.ResourceId = uiScheduler.SelectedResource.Id;
            }

            uiScheduler.ShowEditAppointmentForm(_selectedAppointment);
        }
    }

    private void uiGroupFilterPopupMenu_Click(object sender,
                                              RoutedEventArgs e)
    {
        if (uiGroupFilterPopupMenu.IsPopupOpen)
        {
            uiGroupFilterPopupMenu.ClosePopupCommand.Execute(PopupCloseMode.Normal);
        }
        else
        {
            uiGroupFilterPopupMenu.OpenPopupCommand.Execute(PopupCloseMode.Normal);
        }
    }

    /// <summary>
    /// The toggle's Tag holds the group name, or "all", and is passed to the view model as both the
    /// parameter and ExtraData. The popup closes after any click.
    /// </summary>
    private void uiGroupFilterButton_Click(object sender,
                                           RoutedEventArgs e)
    {
        if (sender != null && sender is System.Windows.Controls.Primitives.ToggleButton)
        {
            System.Windows.Controls.Primitives.ToggleButton btn =
                (System.Windows.Controls.Primitives.ToggleButton) sender;
            if (btn.Tag != null && btn.Tag is string)
            {
                _viewModel.FilterResourcesGroups(new CommandParameter(btn.Tag.ToString()) { ExtraData = btn.Tag.ToString() });
            }
        }

        if (uiGroupFilterPopupMenu.IsPopupOpen)
        {
            uiGroupFilterPopupMenu.ClosePopupCommand.Execute(PopupCloseMode.Normal);
        }
    }

    private void uiPrintButton_Click(object sender,
                                     RoutedEventArgs e)
    {
        if (SystemSettings.CurrentUser.CheckActionPermission("Scheduler_printPreview"))
        {
            WaitingDialogTask.Run();

            _viewModel_PrintPreviewRequest(sender, e);
        }
        else
        {
            ShowMessageScheduler(Language.Translate(37153), Language.Translate(37368), ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }

    /// <summary>
    /// Hides the main window instead of closing it, after closing the on-screen keyboard.
    /// </summary>
    private void uiExitButton_Click(object sender,
                                    RoutedEventArgs e)
    {
        VirtualKeyboard.Close();
        Application.Current.MainWindow.Hide();
    }

    /// <summary>
    /// Rebuilds the popup template with an "all" toggle first, then a separator and a toggle for
    /// each group. Each toggle's IsChecked is bound one-way through a converter that compares
    /// SelectedGroupFilter with the toggle's own value, so the checked item follows the view
    /// model's filter. Because the template is built with factories, each opening of the popup gets
    /// fresh buttons.
    /// </summary>
    private void ChangeSpaFilterGroupsMenuRequest(object sender,
                                                  EventArgs e)
    {
        FrameworkElementFactory stackPanel =
            new FrameworkElementFactory(typeof(StackPanel));
        stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);
        stackPanel.SetValue(StackPanel.BackgroundProperty, Brushes.White);

        FrameworkElementFactory button =
            new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
        button.SetValue(ContentControl.ContentProperty, Language.Translate(32862));
        button.SetValue(Border.BorderThicknessProperty, new Thickness(0));
        button.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        button.SetValue(Control.PaddingProperty, new Thickness(10, 2, 0, 5));
        button.SetValue(Control.BackgroundProperty, Brushes.White);
        button.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                          new RoutedEventHandler(uiGroupFilterButton_Click));
        button.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                          new Binding
                          {
                              Path = new PropertyPath(nameof(SchedulerViewModel.SelectedGroupFilter)),
                              Source = _viewModel,
                              Converter = new MatchValueToParameterConveter(),
                              ConverterParameter = "all",
                              Mode = BindingMode.OneWay
                          });
        button.SetValue(FrameworkElement.TagProperty, "all");

        stackPanel.AppendChild(button);

        foreach (string group in _viewModel.SchedulerResourcesGroups)
        {
            stackPanel.AppendChild(new FrameworkElementFactory(typeof(Separator)));
            button = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            button.SetValue(ContentControl.ContentProperty, group);
            button.SetValue(Border.BorderThicknessProperty, new Thickness(0));
            button.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            button.SetValue(Control.PaddingProperty, new Thickness(10, 2, 0, 5));
            button.SetValue(Control.BackgroundProperty, Brushes.White);
            button.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                              new RoutedEventHandler(uiGroupFilterButton_Click));

            button.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                              new Binding
                              {
                                  Path = new PropertyPath(nameof(SchedulerViewModel.SelectedGroupFilter)),
                                  Source = _viewModel,
                                  Converter = new MatchValueToParameterConveter(),
                                  ConverterParameter = group,
                                  Mode = BindingMode.OneWay
                              });
            button.SetValue(FrameworkElement.TagProperty, group);
            stackPanel.AppendChild(button);
        }

        uiGroupFilterPopupMenu.PopupContentTemplate =
            new ControlTemplate { VisualTree = stackPanel };
    }

    /// <summary>
    /// Swaps the whole control content for the preferences view and keeps the scheduler grid in
    /// _scheduler. Both the live storage label and status collections and the snapshots are passed
    /// to that view. The view's OpenPanel is subscribed to the view model's panel request.
    /// </summary>
    private void _viewModel_OpenSchedulerSettingsRequest(object sender,
                                                         EventArgs e)
    {
        WaitingDialogTask.Run();

        _scheduler = (Grid) Content;
        this.Content = new SchedulerPreferences.SchedulerPreferencesXdGcView(_viewModel, this.uiScheduler.Storage.AppointmentStorage.Labels,
                                                                             _labels,
                                                                             this.uiScheduler.Storage.AppointmentStorage.Statuses, _statuses);

        _viewModel.OpenPanelSchedulerSettingsRequest +=
            ((SchedulerPreferences.SchedulerPreferencesXdGcView) Content).OpenPanel;

        WaitingDialogTask.Close();
    }

    /// <summary>
    /// When any work day is set, the check runs before the waiting dialog starts. An end time of
    /// 00:00 is rejected, and so is an end at or before the start: for example, start 09:00 with
    /// end 08:30 is rejected. In both cases the settings view stays open.
    /// </summary>
    private void _viewModel_SaveSchedulerSettingsRequest(object sender,
                                                         EventArgs e)
    {
        SchedulerPreferences.SchedulerPreferencesXdGcView view = Content as SchedulerPreferences.SchedulerPreferencesXdGcView;

        if(view.SchedulerSettings.WorkDays != RalnoRa.Entities.WeekDays.None)
        {
            if (view.SchedulerSettings.WorkTimeEnd.Hours == 0 &&
                view.SchedulerSettings.WorkTimeEnd.Minutes == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905),
                                              Language.Translate(45554));
                return;
            }
            else if (view.SchedulerSettings.WorkTimeEnd <= view.SchedulerSettings.WorkTimeStart)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905),
                                              Language.Translate(45555));
                return;
            }
        }

        WaitingDialogTask.Run(Language.Translate(37061));

        if (view != null)
        {
            // Moving focus away from the focused editor lets a binding that updates on lost focus
            // push its pending value before the settings are read.
            view.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            _viewModel.SetSchedulerSettings(view.SchedulerSettings, view.CrmLink,
                                            view.SchedulerResourcesGroups,
                                            view.ResourcesWithWorkTimeDefined,
                                            view.ResourcesWithWorkDaysDefined.Select(x => x.Resource),
                                            view.Categories, view.Statuses);
            _viewModel.SaveSchedulerSettings();
        }

        // After saving, the preferences view is closed through the exit handler, which saves its
        // layout and restores the scheduler grid.
        _viewModel_ExitSchedulerSettingsRequest(null, null);
        
        WaitingDialogTask.Close();
    }

    /// <summary>
    /// Resets the preferences view's layout when it is the current content; otherwise nothing
    /// happens.
    /// </summary>
    private void _viewModel_ResetViewSchedulerSettingsRequest(object sender,
                                                              EventArgs e)
    {
        SchedulerPreferences.SchedulerPreferencesXdGcView view = Content as SchedulerPreferences.SchedulerPreferencesXdGcView;
        if (view != null)
        {
            view.ResetLayout();
        }
    }

    /// <summary>
    /// Saves the preferences layout when that view is shown, restores the scheduler grid if one was
    /// stored, and switches the ribbon back to the scheduler menu.
    /// </summary>
    private void _viewModel_ExitSchedulerSettingsRequest(object sender,
                                                         EventArgs e)
    {
        SchedulerPreferences.SchedulerPreferencesXdGcView view = Content as SchedulerPreferences.SchedulerPreferencesXdGcView;
        if (view != null)
        {
            view.SaveLayout();
        }

        if (_scheduler != null)
        {
            this.Content = _scheduler;
        }

        _viewModel.ChangeSchedulerRibbon("schedulerMenu");
    }

    /// <summary>
    /// Opens the user preferences tool window. The waiting dialog started here is closed inside
    /// ToolWindow on every branch.
    /// </summary>
    private void _viewModel_OpenSchedulerUserSettingsRequest(object sender,
                                                             EventArgs e)
    {
        WaitingDialogTask.Run();

        ToolWindow("UserPreferences");
    }

    #region External ToolWindow

    /// <summary>
    /// Closes any window left open, then builds a new one for the requested function. Each branch
    /// closes the waiting dialog before ShowDialog, so it does not sit over the modal window. The
    /// call blocks until the window closes, and _toolWindow is set back to null at the end. An
    /// unknown function, or arguments of the wrong type, only close the waiting dialog.
    /// </summary>
    private void ToolWindow(string windowFunction,
                            EventArgs e = null)
    {
        if (_toolWindow != null)
        {
            _toolWindow.Close();
        }

        _toolWindow = new ToolWindow();

        if (windowFunction == "GeneralPreferences")
        {
            if (SystemSettings.CurrentUser.CheckActionPermission("Scheduler_generalPreferences"))
            {
                _toolWindow.Title = Language.Translate(36872);
                _toolWindow.SetIcon("gear");
                _toolWindow.SetContent(new SchedulerPreferences.SchedulerPreferencesXdSpaView(_toolWindow, _viewModel, this.uiScheduler.Storage.AppointmentStorage.Labels,
                                                                                              _labels,
                                                                                              this.uiScheduler.Storage.AppointmentStorage.Statuses, _statuses));

                WaitingDialogTask.Close();

                if (_toolWindow != null)
                {
                    // Settings are saved only when the dialog result is true. The user preferences
                    // branch below saves in the same way.
                    if (_toolWindow.ShowDialog() == true)
                    {
                        _viewModel.SaveSchedulerSettings();
                    }
                }
            }
            else
            {
                WaitingDialogTask.Close();

                ShowMessageScheduler(Language.Translate(37153), Language.Translate(37368),
                                     ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        else if (windowFunction == "UserPreferences")
        {
            if (SystemSettings.CurrentUser.CheckActionPermission("Scheduler_userPreferences"))
            {
                _toolWindow.Title = Language.Translate(33406);
                _toolWindow.SetIcon("gear_user");
                _toolWindow.SetContent(new UserPreferencesView(_toolWindow, _viewModel));

                WaitingDialogTask.Close();

                if (_toolWindow != null)
                {
                    if (_toolWindow.ShowDialog() == true)
                    {
                        _viewModel.SaveUserPreferences();
                        _viewModel.SaveSchedulerUserSettings();
                    }
                }
            }
            else
            {
                WaitingDialogTask.Close();

                ShowMessageScheduler(Language.Translate(37153), Language.Translate(37368),
                                     ViewMessageImage.Warning, (MessageBoxButton) MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        else if (windowFunction == "AppointmentForm" && e is EditAppointmentFormEventArgs)
        {
            Appointment apt = ((EditAppointmentFormEventArgs) e).Appointment;

            _toolWindow.SetIcon("appointments");

            // The AppointmentManager passed to the form view is the object
            // uiScheduler_RecurrenceFormShowing later reads back as the recurrence controller.
            AppointmentManager apManager =
                new AppointmentManager(uiScheduler, apt);

            AppointmentFormViewBase viewBase =
                AppointmentFormViewBase.NewAppointmentFormView(
                                                               _toolWindow,
                                                               _viewModel,
                                                               apManager,
                                                               apt);

            _toolWindow.SetContent(viewBase);

            if (GlobalVars.XDSpa)
            {
                VirtualKeyboard.Open();
            }

            WaitingDialogTask.Close();

            FocusManager.SetFocusedElement(this, this);

            if (_toolWindow != null)
            {
                _toolWindow.ShowDialog();

                // The form's edits may leave the storage locked, so the lock is cleared once the
                // form closes. Then the data is refreshed and the appointment reselected.
                _schedulerStorageLocked = false;
            }

            uiScheduler.Storage.RefreshData();
            UpdateSelectedAppointment();

            uiScheduler.Focus();
        }
        else if (windowFunction == "RemindersForm" && e is ReminderEventArgs)
        {
            ReminderEventArgs rea = (ReminderEventArgs) e;

            _toolWindow.SetIcon("reminders");
            _toolWindow.SetContent(new RemindersFormView(_toolWindow, _viewModel, null, rea));

            WaitingDialogTask.Close();

            FocusManager.SetFocusedElement(this, this);

            if (_toolWindow != null)
            {
                _toolWindow.ShowDialog();
            }

            uiScheduler.Storage.RefreshData();
        }
        else
        {
            WaitingDialogTask.Close();
        }

        _toolWindow = null;
    }

    /// <summary>
    /// Public overload taking an untyped argument, used for windows opened from outside this
    /// control.
    /// </summary>
    public void ToolWindow(string windowFunction,
                           object e)
    {
        if (_toolWindow != null)
        {
            _toolWindow.Close();
        }

        _toolWindow = new ToolWindow();

        // Only "CustomerHistory" with an Entity argument opens a window. Any other input just
        // closes the waiting dialog.
        if (e is Entity)
        {
            if (windowFunction == "CustomerHistory" && e is Entity)
            {
                _toolWindow.Title = Language.Translate(30486);
                _viewModel.CustomerVM.KeyId = ((Entity)e).KeyId;
                _toolWindow.SetIcon("customer");
                _toolWindow.SetContent(new CustomerHistoryView(_toolWindow, uiScheduler, _viewModel, false));
                if (GlobalVars.XDSpa)
                {
                    VirtualKeyboard.Open();
                }

                WaitingDialogTask.Close();

                if (_toolWindow != null)
                {
                    _toolWindow.ShowDialog();
                }
            }
        }
        else
        {
            WaitingDialogTask.Close();
        }

        _toolWindow = null;
    }

    #endregion

    #region WorkingHours & BankDays

    /// <summary>
    /// Replaces the work days with the configured weekday flags, cast straight to DevExpress
    /// WeekDays, so both enums must use the same bit values. It then adds holidays for the year or
    /// years of the last navigator interval. uiScheduler_SetHolyDays clears and rebuilds the same
    /// list again.
    /// </summary>
    private void uiScheduler_SetWorkDays()
    {
        uiScheduler.WorkDays.BeginUpdate();
        uiScheduler.WorkDays.Clear();
        uiScheduler.WorkDays.Add((WeekDays)_viewModel.SchedulerSettings.WorkDays);
        uiScheduler.WorkDays.EndUpdate();

        if (_navigatorInterval.Start.Year == _navigatorInterval.End.Year)
        {
            uiScheduler_SetHolyDays(_navigatorInterval.Start.Year);
        }
        else
        {
            uiScheduler_SetHolyDays(_navigatorInterval.Start.Year, _navigatorInterval.End.Year);
        }
    }

    /// <summary>
    /// A year2 of 0 means the holidays of one year only. Otherwise both years' holidays are added,
    /// for an interval that crosses a year boundary.
    /// </summary>
    private void uiScheduler_SetHolyDays(int year1,
                                         int year2 = 0)
    {
        uiScheduler.WorkDays.BeginUpdate();
        uiScheduler.WorkDays.Clear();
        uiScheduler.WorkDays.Add((WeekDays)_viewModel.SchedulerSettings.WorkDays);
        uiScheduler.WorkDays.AddRange(Holidays.GetAll(year1));
        if (year2 != 0)
            uiScheduler.WorkDays.AddRange(Holidays.GetAll(year2));
        uiScheduler.WorkDays.EndUpdate();
    }

    /// <summary>
    /// Only fetches longer than one day and shorter than 150 days update the holiday years. Single
    /// days and very long ranges leave the current list. The holidays are rebuilt only when the
    /// start or end year changes: a week that spans the end of a year loads the holidays of both
    /// years.
    /// </summary>
    private void SchedulerStorage_FetchAppointments(object sender,
                                                    FetchAppointmentsEventArgs e)
    {
        if (e.Interval.Duration.Days > 1 && e.Interval.Duration.Days < 150)
        {
            if (_navigatorInterval.Start.Year != e.Interval.Start.Year ||
                _navigatorInterval.End.Year != e.Interval.End.Year)
            {
                _navigatorInterval = e.Interval;

                if (_navigatorInterval.Start.Year == _navigatorInterval.End.Year)
                {
                    uiScheduler_SetHolyDays(_navigatorInterval.Start.Year);
                }
                else
                {
                    uiScheduler_SetHolyDays(_navigatorInterval.Start.Year, _navigatorInterval.End.Year);
                }
            }
        }
    }

    /// <summary>
    /// Turns the day of the week into a single bit: Sunday (0) gives 1, Monday 2, Saturday 64. A
    /// day whose bit is missing from the mask gets an empty interval from zero to zero, which marks
    /// no work time. A resource's own work days and hours override the global settings. A resource
    /// id not found in the global list leaves e.WorkTime unchanged.
    /// </summary>
    private void uiScheduler_QueryWorkTime(object sender,
                                           QueryWorkTimeEventArgs e)
    {
        if (_viewModel != null)
        {
            // Math.Pow returns a double, and the cast truncates it to the exact power of two for
            // exponents 0 to 6.
            RalnoRa.Entities.WeekDays day = (RalnoRa.Entities.WeekDays) (int) Math.Pow(2, (int) e.Interval.Start.DayOfWeek);

            if (uiScheduler.Storage.ResourceStorage != null &&
                e.Resource.Id is int)
            {
                var resource =
                    GlobalVars.GlobalListSchedulerResources.FirstOrDefault(x =>
                                                                               x.Id == (int) e.Resource.Id);
                if (resource != null)
                {
                    bool worktime = false;
                    if (resource.HasWorkDays)
                    {
                        if ((day & resource.WorkDays) != day)
                        {
                            e.WorkTime =
                                new TimeOfDayInterval(new System.TimeSpan(),
                                                      new System.TimeSpan());
                            worktime = true;
                        }
                    }
                    else if ((day & _viewModel.SchedulerSettings.WorkDays) != day)
                    {
                        e.WorkTime =
                            new TimeOfDayInterval(new System.TimeSpan(),
                                                  new System.TimeSpan());
                        worktime = true;
                    }

                    if (!worktime)
                    {
                        // Resource hours come from a value with Hour and Minute, global hours from
                        // one with Hours and Minutes; both become a time-of-day offset. For
                        // example, 08:30 gives 8 h + 30 min.
                        if (resource.HasWorkTime)
                        {
                            e.WorkTime =
                                new TimeOfDayInterval(
                                                      System.TimeSpan.FromHours(resource.WorkTimeStart.Hour) +
                                                      System.TimeSpan.FromMinutes(resource.WorkTimeStart.Minute),
                                                      System.TimeSpan.FromHours(resource.WorkTimeEnd.Hour) +
                                                      System.TimeSpan.FromMinutes(resource.WorkTimeEnd.Minute));
                        }
                        else
                        {
                            e.WorkTime =
                                new TimeOfDayInterval(
                                                      System.TimeSpan.FromHours(_viewModel.SchedulerSettings.WorkTimeStart.Hours) + System.TimeSpan.FromMinutes(_viewModel.SchedulerSettings.WorkTimeStart.Minutes),
                                                      System.TimeSpan.FromHours(_viewModel.SchedulerSettings.WorkTimeEnd.Hours) +
                                                      System.TimeSpan.FromMinutes(_viewModel.SchedulerSettings.WorkTimeEnd.Minutes));
                        }
                    }
                }
            }
            else
            {
                if ((day & _viewModel.SchedulerSettings.WorkDays) != day)
                {
                    e.WorkTime =
                        new TimeOfDayInterval(new System.TimeSpan(),
                                              new System.TimeSpan());
                }
                else
                {
                    e.WorkTime =
                        new TimeOfDayInterval(
                                              System.TimeSpan.FromHours(_viewModel.SchedulerSettings.WorkTimeStart.Hours) +
                                              System.TimeSpan.FromMinutes(_viewModel.SchedulerSettings
                                                                                    .WorkTimeStart.Minutes),
                                              System.TimeSpan.FromHours(_viewModel.SchedulerSettings.WorkTimeEnd.Hours) +
                                              System.TimeSpan.FromMinutes(_viewModel.SchedulerSettings
                                                                                    .WorkTimeEnd.Minutes));
                }
            }
        }
    }

    #endregion

    #region Reminders

    private void uiScheduler_ReminderAlert(object sender,
                                           ReminderEventArgs e)
    {
    }

    /// <summary>
    /// Replaces the built-in reminders form. Each alert is dismissed and marked handled with
    /// _dismiss set. If the change handlers cleared _dismiss during Dismiss, which they do when
    /// AppointmentReminderChanged returns true, a message naming the appointment's subject is
    /// shown. Otherwise the flag is reset here, so no dismissal state carries over to the next
    /// alert.
    /// </summary>
    private void uiScheduler_RemindersFormShowing(object sender,
                                                  RemindersFormEventArgs e)
    {
        e.Cancel = true;

        foreach (ReminderAlertNotification item in e.AlertNotifications)
        {
            _dismiss = true;
            item.Reminder.Dismiss();
            item.Handled = true;

            if (!_dismiss)
            {
                ShowMessageBoxScheduler(Language.Translate(33408),
                                        Language.Translate(33407) + item.ActualAppointment.Subject,
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                _dismiss = false;
            }
        }
    }

    /// <summary>
    /// Marks the reminders form's default action as handled.
    /// </summary>
    private void uiScheduler_RemindersFormDefaultAction(object sender,
                                                        RemindersFormDefaultActionEventArgs e)
    {
        e.Handled = true;
    }

    #endregion

    #region Error Display

    /// <summary>
    /// Shows the shared permission warning when the view model requests it.
    /// </summary>
    private void _viewModel_ShowErrorPermissionRequest(object sender,
                                                       EventArgs e)
    {
        ShowMessageScheduler(Language.Translate(37153), Language.Translate(37368),
                             ViewMessageImage.Warning, (MessageBoxButton)MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    /// <summary>
    /// In XDSpa mode a WinUI message box is used, owned by the owner of the host window, with the
    /// given buttons and icon. Otherwise MessageDispatcher shows the message and uses only the
    /// ViewMessageImage, so the buttons and icon are ignored.
    /// </summary>
    private void ShowMessageScheduler(string caption,
                                      string message,
                                      ViewMessageImage viewMessageImage,
                                      MessageBoxButton messageBoxButton,
                                      MessageBoxImage messageBoxImage)
    {
        if (GlobalVars.XDSpa)
        {
            WinUIMessageBox.Show(_window.Owner, message, caption,
                                 messageBoxButton, messageBoxImage);
        }
        else
        {
            MessageDispatcher.ViewMessage(viewMessageImage, caption, message);
        }
    }

    /// <summary>
    /// The open tool window is used as owner when there is one, so the box stays above the modal
    /// dialog. Otherwise the host window is the owner.
    /// </summary>
    private MessageBoxResult ShowMessageBoxScheduler(string caption,
                                                     string message,
                                                     MessageBoxButton messageBoxButton,
                                                     MessageBoxImage messageBoxImage)
    {
        if (_toolWindow != null)
        {
            return MessageBox.Show(_toolWindow, message, caption, messageBoxButton, messageBoxImage);
        }
        else
        {
            return MessageBox.Show(_window, message, caption, messageBoxButton, messageBoxImage);
        }
    }

    #endregion

    /// <summary>
    /// While a tool window is open, refresh requests are queued on it instead of running under the
    /// modal dialog. The Unloaded handler is subscribed only while the window's SchedulerRefresh
    /// list is still empty. RefreshSchedulerOnToolWindowClose then replays every queued entry when
    /// the window unloads. With no window open, the refresh runs at once.
    /// </summary>
    public void ExternalRefresh(SchedulerRefresh schedulerRefresh)
    {
        if (_toolWindow != null)
        {
            if (_toolWindow.SchedulerRefresh.Count == 0)
            {
                _toolWindow.Unloaded += RefreshSchedulerOnToolWindowClose;
            }
            _toolWindow.SetRefreshOnClose(schedulerRefresh);
        }
        else
        {
            RefreshScheduler(schedulerRefresh);
        }
    }

    private void RefreshSchedulerOnToolWindowClose(object sender,
                                                   RoutedEventArgs e)
    {
        // Only a ToolWindow sender is handled. Each queued refresh kind is replayed in order.
        if (sender is ToolWindow _)
        {
            ToolWindow tw = (ToolWindow) sender;
            if (tw.SchedulerRefresh.Count > 0)
            {
                foreach (var item in tw.SchedulerRefresh)
                {
                    RefreshScheduler(item);
                }
            }
        }
    }

    /// <summary>
    /// Appointments and All both reload scheduler data. Users also reloads the current user by id
    /// and replaces the global user and employee number, then raises a UserName change; if the
    /// lookup returns null the user is kept. Clients reloads customers before the data refresh. Any
    /// other value does nothing.
    /// </summary>
    private void RefreshScheduler(SchedulerRefresh schedulerRefresh)
    {
        switch (schedulerRefresh)
        {
            case SchedulerRefresh.Appointments:
            case SchedulerRefresh.All:

                SchedulerViewModel.RefreshData(true);

                break;
            case SchedulerRefresh.Users:

                SchedulerViewModel.RefreshData(true);

                UserBE user = new UserProvider().Get(SystemSettings.CurrentUser.Id);
                if (user != null)
                {
                    GlobalVars.GlobalEmployeeNumber = user.Id;
                    SystemSettings.CurrentUser = user;

                    _viewModel.RaisePropertyChanged(nameof(SchedulerViewModel.UserName));
                }

                break;
            case SchedulerRefresh.Clients:

                _viewModel.LoadCustomers(true);

                SchedulerViewModel.RefreshData(true);

                break;
        }
    }

    #endregion

    /// <summary>
    /// Runs on every single left click, in any mode, so in-place editing stays off. Double clicks
    /// leave the setting as it is.
    /// </summary>
    private void uiScheduler_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount == 1)
        {
            uiScheduler.OptionsCustomization.AllowInplaceEditor = UsedAppointmentType.None;
        }
    }
}

#endregion
