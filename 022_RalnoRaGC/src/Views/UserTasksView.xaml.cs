/*
 * Hosts the user-task screen: a DevExpress task grid beside a nav bar, a detail panel, a filter
 * panel and a WinForms Gantt module placed in a WindowsFormsHost. The view model drives it almost
 * entirely through events wired in the constructor. The handlers reload Gantt tables, show or
 * collapse panels, build one filter criteria that is applied to both the grid and the Gantt
 * appointment storage, and save or restore the grid layout as Base64 text. _viewState holds a copy
 * of the last applied view state, so RefreshView and RefreshFilterView act only on changes unless
 * the sender is the boolean true, which forces every section to be reapplied. A second refresh
 * path arrives through a static presenter event and is marshalled onto the UI thread.
 */
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.NavBar;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Internal;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Properties;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Utils.Printing;
using RalnoRa.ViewModel;
using static RalnoRa.ViewModel.UserTasksViewModel;
using Column = RalnoRa.Framework.Column;
using Label = System.Windows.Controls.Label;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para UserTasksView.xaml
    /// </summary>
    public partial class UserTasksView : UserControl
    {
        /// <summary>
        /// Static, so it is shared by all instances: each constructor overwrites it, and the static
        /// GanttView property returns whichever module was handed in last.
        /// </summary>
        private static GanttViewModule _ganttViewModule;
        private RalnoRa.ViewModel.UserTasksViewModel _viewModel;
        /// <summary>
        /// Columns the user had grouped by before priority mode ungrouped them; RefreshView
        /// regroups by them when priority mode ends.
        /// </summary>
        private List<GridColumn> _groupedColumns = new List<GridColumn>();
        /// <summary>
        /// Snapshot of the last applied state. Because Gantt, detail and filter start as true, a
        /// first non-initializing call that asks for these sections does not re-show them, while a
        /// call that asks to hide them does.
        /// </summary>
        private UserTaskViewEventArgs _viewState = new UserTaskViewEventArgs() { ShowGantt = true, ShowDetail = true, ShowFilter = true };
        /// <summary>
        /// Reusable criteria for the completed and not-completed flags; RefreshFilterView ORs
        /// together whichever flags are set.
        /// </summary>
        private BinaryOperator _tasksCompletedFilter = new BinaryOperator("PercentComplete", 100, BinaryOperatorType.Equal);
        private BinaryOperator _tasksNotCompletedFilter = new BinaryOperator("PercentComplete", 100, BinaryOperatorType.NotEqual);
        /// <summary>
        /// Delayed means not fully complete and ending before now. DateTime.Now is read once, when
        /// the view is constructed, so this copy compares against that moment; the Gantt branch of
        /// RefreshFilterView builds its own copy with the field End and the current time instead.
        /// </summary>
        private GroupOperator _tasksDelayedFilter = new GroupOperator(GroupOperatorType.And, new CriteriaOperator[] {
            new BinaryOperator("PercentComplete", 100, BinaryOperatorType.NotEqual), new BinaryOperator("EndTime", DateTime.Now, BinaryOperatorType.Less)
        });
        /// <summary>
        /// Template only: RefreshFilterView clones it once for each selected priority and replaces
        /// the right operand, so the 0 here is never applied as a filter value.
        /// </summary>
        private BinaryOperator _tasksPriorityFilter = new BinaryOperator("Priority", 0, BinaryOperatorType.Equal);
        /// <summary>
        /// Value of SelectedView that means the Gantt view is showing.
        /// </summary>
        private string GantViewName = "gantt";

        /// <summary>
        /// The view model and Gantt module must both be non-null, and the module is also stored in
        /// the static field. BuildUserTasksMenu runs only after every handler is attached, and
        /// DataContext is set last.
        /// </summary>
        public UserTasksView(RalnoRa.ViewModel.UserTasksViewModel viewModel, GanttViewModule ganttViewModule)
        {
            _viewModel = viewModel;
            _ganttViewModule = ganttViewModule;
            this.InitializeComponent();

            // Subscribed here so outside refreshes work before the first load. Loaded removes and
            // then re-adds the handler; removing an absent handler does nothing, so a control
            // loaded again after being unloaded still ends up with exactly one subscription.
            // Unloaded drops it, so the static event stops calling into a view that is off screen.
            UserTasksPresenter.OutSideRefreshRequest += RefreshDataFromOutSide;
            Loaded += (s, e) =>
            {
                UserTasksPresenter.OutSideRefreshRequest -= RefreshDataFromOutSide;
                UserTasksPresenter.OutSideRefreshRequest += RefreshDataFromOutSide;
            };
            Unloaded += (s, e) => UserTasksPresenter.OutSideRefreshRequest -= RefreshDataFromOutSide;

            _viewModel.RefreshDataRequest += RefreshData;
            _viewModel.RefreshViewRequest += RefreshView;
            _viewModel.OpenUserTaskRequest += OpenUserTaskRequest;
            _viewModel.ResourceTaskManagerRequest += _viewModel_ResourceTaskManagerRequest;
            _viewModel.GetUserTaskDataRowView += _viewModel_GetUserTaskDataRowView;
            _viewModel.GetUserTasksVisibleDataRequest += _viewModel_GetUserTasksVisibleDataRequest;
            _viewModel.GetGridOriginalSettingsRequest += _viewModel_GetGridOriginalSettingsRequest;
            _viewModel.NewTaskLayoutRequest += viewModel_NewTaskLayoutRequest;
            _viewModel.OpenUserTaskConfigurationsRequest += _viewModel_OpenUserTaskConfigurationsRequestRequest;
            // A lambda cannot be removed with -=, which is why the finalizer clears this member by
            // assigning null instead.
            _viewModel.RefreshSelectedUserTaskInGanttRequest += (s, e) => { if (GanttView is object) GanttView.RaiseSelectedAppoitment(); };

            _viewModel.ManageViewsRequest += viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest += viewModel_SaveActualViewRequest;
            _viewModel.UpdateViewRequest += viewModel_UpdateViewRequest;

            _viewModel.SetGridSettings += _viewModel_SetGridSettings;
            _viewModel.GetLayoutSettings += _viewModel_GetLayoutSettings;
            _viewModel.GetOriginalGridSettings += _viewModel_GetOriginalGridSettings;
            
            _viewModel.BuildUserTasksMenu();

            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Finalizer: detaches the handlers from the view model and from the static presenter
        /// event. It runs only when the garbage collector finalizes the view, not when the control
        /// is unloaded.
        /// </summary>
        ~UserTasksView()
        {
            UserTasksPresenter.OutSideRefreshRequest -= RefreshDataFromOutSide;

            _viewModel.RefreshDataRequest -= RefreshData;
            _viewModel.RefreshViewRequest -= RefreshView;
            _viewModel.OpenUserTaskRequest -= OpenUserTaskRequest;
            _viewModel.ResourceTaskManagerRequest -= _viewModel_ResourceTaskManagerRequest;
            _viewModel.GetUserTaskDataRowView -= _viewModel_GetUserTaskDataRowView;
            _viewModel.GetUserTasksVisibleDataRequest -= _viewModel_GetUserTasksVisibleDataRequest;
            _viewModel.GetGridOriginalSettingsRequest -= _viewModel_GetGridOriginalSettingsRequest;
            _viewModel.NewTaskLayoutRequest -= viewModel_NewTaskLayoutRequest;
            _viewModel.OpenUserTaskConfigurationsRequest -= _viewModel_OpenUserTaskConfigurationsRequestRequest;
            // Assigning null removes every handler on this member, including any that were not
            // added by this view.
            _viewModel.RefreshSelectedUserTaskInGanttRequest = null;

            _viewModel.ManageViewsRequest -= viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest -= viewModel_SaveActualViewRequest;
            _viewModel.UpdateViewRequest -= viewModel_UpdateViewRequest;

            _viewModel.SetGridSettings -= _viewModel_SetGridSettings;
            _viewModel.GetLayoutSettings -= _viewModel_GetLayoutSettings;
            _viewModel.GetOriginalGridSettings -= _viewModel_GetOriginalGridSettings;
        }

        /// <summary>
        /// Must be called before the Gantt area can show anything; the constructor stores the
        /// module but does not place it in uiGanttWinForm.
        /// </summary>
        public void AssingGanttView()
        {
            uiGanttWinForm.Child = _ganttViewModule;
        }

        public static GanttViewModule GanttView
        {
            get
            {
                return _ganttViewModule;
            }
        }

        /// <summary>
        /// Handles in-process refresh requests. The request kind travels in sender, not in e: a
        /// boxed UserTasksRefreshType chooses which Gantt tables to update with fill: false, and a
        /// List&lt;int&gt; of resource ids sets the Gantt resource filter. Any other sender,
        /// including null, is ignored.
        /// </summary>
        private void RefreshData(object sender, EventArgs e)
        {
            if (sender is object)
            {
                if (sender is UserTasksRefreshType refreshType)
                {
                    switch (refreshType)
                    {
                        case UserTasksRefreshType.RefreshNavBar:
                            _viewModel.UpdateNavBarData();
                            break;
                        case UserTasksRefreshType.RefreshTasks:
                            _ganttViewModule.UpdateOrFillTasksTable(fill: false);
                            break;
                        case UserTasksRefreshType.RefreshDependencies:
                            _ganttViewModule.UpdateOrFillDependenciesTable(fill: false);
                            break;
                        case UserTasksRefreshType.RefreshResources:
                            _ganttViewModule.UpdateOrFillResourcesTable(fill: false);
                            break;
                        case UserTasksRefreshType.RefreshAll:
                            _ganttViewModule.UpdateOrFillResourcesTable(fill: false);
                            _ganttViewModule.UpdateOrFillDependenciesTable(fill: false);
                            _ganttViewModule.UpdateOrFillTasksTable(fill: false);
                            break;
                        case UserTasksRefreshType.RefreshResourcesAndTasks:
                            _ganttViewModule.UpdateOrFillResourcesTable(fill: false);
                            _ganttViewModule.UpdateOrFillTasksTable(fill: false);
                            break;
                        case UserTasksRefreshType.RefreshGanttLabels:
                            _ganttViewModule.UpdateLabels();
                            break;
                        // RefreshConfigurations has no work on this path and falls through to
                        // default.
                        case UserTasksRefreshType.RefreshConfigurations:
                        default:
                            break;
                    }
                }
                else if (sender is List<int> taskResources)
                {
                    // An empty list clears the resource filter, so every resource shows.
                    if (taskResources.Count == 0)
                    {
                        _ganttViewModule.GanttStorage.Resources.Filter = null;
                    }
                    else if (taskResources.Count == 1)
                    {
                        // The two-argument BinaryOperator means equality; for the list [3] the
                        // filter text reads roughly [Id] = 3.
                        _ganttViewModule.GanttStorage.Resources.Filter = new BinaryOperator("Id", taskResources[0]).ToString();
                    }
                    else
                    {
                        // Several ids become an OR group: [3, 7] gives roughly [Id] = 3 Or [Id] =
                        // 7.
                        _ganttViewModule.GanttStorage.Resources.Filter = new GroupOperator(GroupOperatorType.Or, taskResources.Select(x => new BinaryOperator("Id", x))).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Raised through a static presenter event, possibly off the UI thread, so every branch
        /// runs through Dispatcher.Invoke. Invoke blocks until the UI thread finishes. Unlike
        /// RefreshData, the tables here are reloaded with fill: true.
        /// </summary>
        private void RefreshDataFromOutSide(object sender, EventArgs e)
        {
            if (sender is object)
            {
                // Only the enum form of sender is handled here; a List<int> sender, which
                // RefreshData uses as a resource filter, is ignored on this path.
                if (sender is UserTasksRefreshType refreshType)
                {
                    switch (refreshType)
                    {
                        case UserTasksRefreshType.RefreshNavBar:
                            // BeginInit and EndInit bracket the nav bar update, and the inner call
                            // runs the RefreshNavBar branch of RefreshData.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                uiNavBarControl.BeginInit();
                                RefreshData(sender, e);
                                uiNavBarControl.EndInit();
                            }));
                            break;
                        case UserTasksRefreshType.RefreshTasks:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // After the tasks are reloaded the reminders are reloaded too, and
                                // the resources are reloaded only when LoadDataTableReminders
                                // returns true.
                                GanttView.UpdateOrFillTasksTable(fill: true);
                                // RELOAD reminders too...
                                if (_viewModel.LoadDataTableReminders())
                                {
                                    // Update reminders icons... on gantt rows (tasks)
                                    _viewModel.LoadDataTableResources();
                                }
                            }));
                            break;
                        case UserTasksRefreshType.RefreshDependencies:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                GanttView.UpdateOrFillDependenciesTable(fill: true);
                            }));
                            break;
                        case UserTasksRefreshType.RefreshResources:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                GanttView.UpdateOrFillResourcesTable(fill: true);
                            }));
                            break;
                        case UserTasksRefreshType.RefreshAll:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                GanttView.UpdateOrFillResourcesTable(fill: true);
                                GanttView.UpdateOrFillDependenciesTable(fill: true);
                                GanttView.UpdateOrFillTasksTable(fill: true);
                            }));
                            break;
                        case UserTasksRefreshType.RefreshResourcesAndTasks:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                GanttView.UpdateOrFillResourcesTable(fill: true);
                                GanttView.UpdateOrFillTasksTable(fill: true);
                            }));
                            break;
                        case UserTasksRefreshType.RefreshGanttLabels:
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // The task configurations are reloaded first, then the Gantt
                                // labels are updated.
                                _viewModel.LoadUserTaskConfigurations();
                                GanttView.UpdateLabels();
                            }));
                            break;
                        // RefreshConfigurations lands here and does nothing.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Opening a task requires at least one resource in the data set. Otherwise a warning is
        /// shown, and its button opens the resource manager so that a resource can be created.
        /// </summary>
        private void OpenUserTaskRequest(object sender, UserTaskEventArgs e)
        {
            if (_viewModel.UserTasksDataSet.Resources.Count > 0)
            {
                // A new task is handed to the digital archive before its window opens.
                if (e.NewTask != null) _viewModel.SetDigitalArchiveUserTask(e.NewTask);
                new UserTaskView(e, _viewModel).Show();
                // Show is not modal, so these two lines run right after the task window opens, not
                // after it closes: the archive goes back to read-only and to the task selected in
                // the grid.
                _viewModel.SetEditableDigitalArchive(false);
                _viewModel.SetDigitalArchiveUserTask(_viewModel.SelectedUserTask);
            }
            else
            {
                var creatResource = new DelegateCommand<CommandParameter>("showResourceView", CreateResourceButton);
                MessageDispatcher.ViewMessage(Language.Translate(38974), Language.Translate(39001), Language.Translate(39002), creatResource, ViewMessageImage.Warning);
            }
        }

        /// <summary>
        /// Callback for the warning's button; opens the resource manager as a modal dialog bound to
        /// this view model.
        /// </summary>
        private void CreateResourceButton(CommandParameter obj)
        {
            UserTaskResourceManagerView _manager = new UserTaskResourceManagerView(new ResourceTaskManagerArgs() { UserTasksViewModel = _viewModel });
            _manager.ShowDialog();
        }

        /// <summary>
        /// Double-click, and Return in the KeyDown handler below, both open the selected task for
        /// editing through the view model.
        /// </summary>
        private void uiTasksGridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewModel.EditUserTask();
        }

        private void uiTasksGridControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _viewModel.EditUserTask();
            }
        }

        /// <summary>
        /// Opens the modal resource manager when the view model requests it, passing on the
        /// arguments the view model supplied.
        /// </summary>
        private void _viewModel_ResourceTaskManagerRequest(object sender, ResourceTaskManagerArgs e)
        {
            UserTaskResourceManagerView _manager = new UserTaskResourceManagerView(e);
            _manager.ShowDialog();
        }

        /// <summary>
        /// Applies a UserTaskViewEventArgs to the layout. A sender of true marks initialization and
        /// forces each section to be reapplied; otherwise a section changes only when e differs
        /// from _viewState. A null e does nothing. The filter part is handed to RefreshFilterView,
        /// which also stores the new snapshot.
        /// </summary>
        private void RefreshView(object sender, UserTaskViewEventArgs e)
        {
            bool initialized = false;
            if (sender is object)
            {
                if (sender is bool senderIsBool) initialized = senderIsBool;
            }

            if (e is object)
            {
                // Hooks the args' own filter event once, so later filter changes on the same args
                // object rerun RefreshFilterView without a full view refresh.
                if (!e.HasRaiseFilterRequestEvent) e.RaiseFilterRequest += RefreshFilterView;

                // The stored nav bar width is applied only when it differs from the current width.
                if (NavBarColumn.ActualWidth != e.NavBarWidth) NavBarColumn.Width = new GridLength(e.NavBarWidth);
                // Gantt is shown when it is newly requested or on initialization.
                if (e.ShowGantt && (!_viewState.ShowGantt || initialized))
                {
                    uiGanttWinForm.Visibility = Visibility.Visible;
                }
                else if (!e.ShowGantt)
                {
                    // Gantt is hidden when it was shown before, on initialization, or when the
                    // selected view is not the Gantt view. A repeated hide request while the Gantt
                    // view is selected leaves visibility alone.
                    if (_viewState.ShowGantt || initialized || e.SelectedView != GantViewName)
                    {
                        uiGanttWinForm.Visibility = Visibility.Collapsed;
                    }
                }
                // Priority mode. On entering it, or on initialization, the user's groupings are
                // remembered in _groupedColumns and removed, then the grid is grouped by Priority,
                // highest first. The selected row is read before the regrouping and set back
                // afterwards.
                if (e.ShowPriority)
                {
                    if (!_viewState.ShowPriority || initialized)
                    {
                        _groupedColumns.Clear();
                        foreach (var column in uiTasksGridControl.Columns)
                        {
                            if (column.IsGrouped)
                            {
                                _groupedColumns.Add(column);
                                uiTasksGridControl.UngroupBy(column);
                            }
                        }
                        GridColumn _priorityColumn = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "Priority");
                        if (_priorityColumn is object)
                        {
                            var _currentRow = uiTasksGridControl.SelectedItem;
                            uiTasksGridControl.GroupBy(_priorityColumn, ColumnSortOrder.Descending);
                            uiTasksGridControl.SelectedItem = _currentRow;
                        }
                    }
                    // In priority mode the group panel is hidden whatever the user setting says.
                    uiTasksTableView.ShowGroupPanel = false;
                }
                else if (!e.ShowPriority)
                {
                    // Outside priority mode the group panel follows the user configuration.
                    if (_viewModel.UserTaskUserConfiguration.ShowGroupPanel)
                        uiTasksTableView.ShowGroupPanel = true;
                    else
                        uiTasksTableView.ShowGroupPanel = false;

                    // On leaving priority mode, or on initialization, the remembered groupings are
                    // restored, the Priority grouping is removed and the previous selection is set
                    // back.
                    if (_viewState.ShowPriority || initialized)
                    {
                        var _currentRow = uiTasksGridControl.SelectedItem;
                        if (_groupedColumns != null && _groupedColumns.Count > 0)
                        {
                            foreach (var column in _groupedColumns)
                            {
                                uiTasksGridControl.GroupBy(column, false);
                            }
                        }
                        GridColumn _priorityColumn = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "Priority");
                        if (_priorityColumn is object) uiTasksGridControl.UngroupBy(_priorityColumn);
                        uiTasksGridControl.SelectedItem = _currentRow;
                    }
                }
                // The stored detail width is applied only when it differs; the panel and its
                // splitter are made visible only if they were hidden in the last state.
                if (e.ShowDetail)
                {
                    if (DetailColumn.ActualWidth != e.DetailWidth)
                    {
                        DetailColumn.Width = new GridLength(e.DetailWidth);
                    }
                    if (!_viewState.ShowDetail)
                    {
                        uiTaskDetail.Visibility = Visibility.Visible;
                        uiTaskDetailSplitter.Visibility = Visibility.Visible;
                    }
                }
                else if (!e.ShowDetail && _viewState.ShowDetail || initialized)
                {
                    uiTaskDetail.Visibility = Visibility.Collapsed;
                    DetailColumn.Width = new GridLength(0);
                    uiTaskDetailSplitter.Visibility = Visibility.Collapsed;
                }
                // Runs last with the same sender, so initialization also forces the filter section
                // to be reapplied.
                RefreshFilterView(sender, e);
            }
        }

        /// <summary>
        /// Shows or hides the filter panel, builds criteria from the filter flags, applies them to
        /// both the grid and the Gantt appointments, and finally saves a clone of e as _viewState.
        /// Also called when the args raise their filter request, and with sender true from
        /// GetLayoutSettings.
        /// </summary>
        private void RefreshFilterView(object sender, UserTaskViewEventArgs e)
        {
            bool initialized = false;
            if (sender is object)
            {
                if (sender is bool senderIsBool) initialized = senderIsBool;
            }

            if (e.ShowFilter)
            {
                if (!_viewState.ShowFilter || initialized)
                {
                    uiTaskFilter.Visibility = Visibility.Visible;
                    uiTaskFilterSplitter.Visibility = Visibility.Visible;
                }
                if (uiTaskFilter.Visibility == Visibility.Visible)
                {
                    // NaN means no saved height, so the row is sized to the panel's rendered
                    // height plus 10.
                    if (e.FilterHeight.Equals(double.NaN))
                    {
                        FilterRow.Height = new GridLength(uiTaskFilter.ActualHeight + 10);
                    }
                    else
                    {
                        FilterRow.Height = new GridLength(e.FilterHeight);
                    }

                }

                // The criteria are rebuilt when the args' filter event has a handler (RefreshView
                // always adds one), when the panel was off in the last state, or on
                // initialization.
                if (e.HasRaiseFilterRequestEvent || !_viewState.ShowFilter || initialized)
                {
                    // The status flags (completed, not completed, delayed) are ORed into one
                    // criteria, the priorities are ORed into another, and the two are ANDed. With
                    // completed set and priorities 1 and 2, the result reads roughly
                    // (PercentComplete = 100) And (Priority = 1 Or Priority = 2).
                    List<CriteriaOperator> generalFilters = new List<CriteriaOperator>();

                    CriteriaOperator prioritiesFilter = null;

                    if (e.FilterTasksCompleted)
                    {
                        generalFilters.Add(_tasksCompletedFilter);
                    }

                    if (e.FilterTasksNotCompleted)
                    {
                        generalFilters.Add(_tasksNotCompletedFilter);
                    }

                    if (e.FilterTasksDelayed)
                    {
                        // In the Gantt view the delayed test is rebuilt using the field End and
                        // the current time.
                        if (e.SelectedView == GantViewName)
                        {
                            generalFilters.Add(new GroupOperator(GroupOperatorType.And, new CriteriaOperator[] {
                                new BinaryOperator("PercentComplete", 100, BinaryOperatorType.NotEqual), new BinaryOperator("End", DateTime.Now, BinaryOperatorType.Less)
                            }));
                        }
                        else
                        {
                            generalFilters.Add(_tasksDelayedFilter);
                        }
                    }

                    // FilterTasksPriority must hold a List<object> of boxed ints; a null or empty
                    // list adds no priority condition.
                    if (e.FilterTasksPriority is object && ((List<Object>)e.FilterTasksPriority).Count > 0)
                    {
                        prioritiesFilter = new GroupOperator(GroupOperatorType.Or, ((List<Object>)e.FilterTasksPriority).Cast<int>().Select(x =>
                        {
                            // Each selected priority gets its own clone of the template, so the
                            // shared field keeps its value.
                            var priorityFilter = _tasksPriorityFilter.Clone();
                            priorityFilter.RightOperand = x;
                            return priorityFilter;
                        }));
                    }

                    CriteriaOperator generalFilter = null;

                    CriteriaOperator finalFilter = null;
                    string ganttFilter = "";
                    // A single status condition is used as it is; two or more are ORed.
                    if (generalFilters.Count > 0)
                    {
                        if (generalFilters.Count == 1)
                        {
                            generalFilter = generalFilters[0];
                        }
                        else
                        {
                            generalFilter = new GroupOperator(GroupOperatorType.Or, generalFilters);
                        }
                    }

                    // Combine skips null operands: with only one side present that side is the
                    // result, and with neither side finalFilter stays null and ganttFilter stays
                    // empty.
                    finalFilter = GroupOperator.Combine(GroupOperatorType.And, generalFilter, prioritiesFilter);
                    if (finalFilter is object) ganttFilter = finalFilter.ToString();

                    // The current Gantt filter text is used to detect a change, and only then are
                    // both controls refiltered, with BeginUpdate and EndUpdate batching the
                    // storage change. The selected task id, or 0 when none is selected, is
                    // captured first and handed to ReSetSelectedUserTask afterwards, so the view
                    // model can reselect that task.
                    if (_ganttViewModule.GanttStorage.Appointments.Filter != ganttFilter)
                    {
                        int _selectedUserTaskTemporalId = _viewModel.SelectedUserTask is object ? _viewModel.SelectedUserTask.Id : 0;

                        uiTasksGridControl.FilterCriteria = finalFilter;
                        GanttView.GanttStorage.Appointments.BeginUpdate();
                        GanttView.GanttStorage.Appointments.Filter = ganttFilter;
                        GanttView.GanttStorage.Appointments.EndUpdate();

                        _viewModel.ReSetSelectedUserTask(_selectedUserTaskTemporalId, _selectedUserTaskTemporalId);

                    }
                    else if (initialized)
                    {
                        // Unchanged filter on initialization: only the grid criteria are
                        // reapplied, and the Gantt storage keeps its filter.
                        int _selectedUserTaskTemporalId = _viewModel.SelectedUserTask is object ? _viewModel.SelectedUserTask.Id : 0;

                        uiTasksGridControl.FilterCriteria = finalFilter;

                        _viewModel.ReSetSelectedUserTask(_selectedUserTaskTemporalId, _selectedUserTaskTemporalId);
                    }

                    // Clears the args' pending-change flag once the criteria have been processed.
                    e.FilterChanged = false;
                }
            }
            else if (!e.ShowFilter && _viewState.ShowFilter || initialized)
            {
                // Filter turned off after being on, or initialization: the panel collapses to
                // height 0 and both the grid filter and the Gantt filter are removed.
                uiTaskFilter.Visibility = Visibility.Collapsed;
                FilterRow.Height = new GridLength(0);
                uiTaskFilterSplitter.Visibility = Visibility.Collapsed;

                uiTasksGridControl.FilterCriteria = null;
                GanttView.GanttStorage.Appointments.BeginUpdate();
                GanttView.GanttStorage.Appointments.Filter = null;
                GanttView.GanttStorage.Appointments.EndUpdate();
            }
            // A clone is stored, so later edits to the view model's state object do not alter the
            // snapshot used by the next comparison. This runs on every path, including when
            // nothing changed.
            _viewState = e.Clone();
        }


        /// <summary>
        /// Handles of the data rows reachable in the current grouping and filtering. Expanded group
        /// rows are skipped because their children appear as visible rows of their own; a collapsed
        /// group row adds every data row beneath it. For example, a collapsed group holding three
        /// tasks adds three handles at its position.
        /// </summary>
        List<int> GetVisibleRowHandles()
        {
            List<int> rowsHandles = new List<int>();

            for (int i = 0; i < uiTasksGridControl.VisibleRowCount; i++)
            {
                int rowHandle = uiTasksGridControl.GetRowHandleByVisibleIndex(i);
                if (uiTasksGridControl.IsGroupRowHandle(rowHandle))
                {
                    if (!uiTasksGridControl.IsGroupRowExpanded(rowHandle))
                    {
                        rowsHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
                    }
                }
                else
                {
                    rowsHandles.Add(rowHandle);
                }
            }

            return rowsHandles;
        }

        /// <summary>
        /// Finds the visible row whose TasksRow Id equals e.Id and returns it through
        /// e.DataRowView; if no row matches, e is left unchanged.
        /// </summary>
        private void _viewModel_GetUserTaskDataRowView(object sender, DataRowViewEventArgs e)
        {
            var handles = GetVisibleRowHandles();
            foreach (var handle in handles)
            {
                var row = uiTasksGridControl.GetRow(handle) as DataRowView;
                if (row is object && row.Row is object && row.Row is UserTasksDataSet.TasksRow && ((UserTasksDataSet.TasksRow)row.Row).Id == e.Id)
                {
                    e.DataRowView = row;
                    return;
                }
            }
        }

        /// <summary>
        /// Publishes the visible tasks, in grid order, to UserTasksVisibleData. Each row is
        /// expected to be a DataRowView over a TasksRow, which is turned into a UserTask by an
        /// explicit cast.
        /// </summary>
        private void _viewModel_GetUserTasksVisibleDataRequest(object sender, EventArgs e)
        {
            List<DataRowView> allRows = new List<DataRowView>();
            var handles = GetVisibleRowHandles();
            foreach (var handle in handles)
            {
                allRows.Add(uiTasksGridControl.GetRow(handle) as DataRowView);
            }
            _viewModel.UserTasksVisibleData = allRows.Select(x => (UserTask)((UserTasksDataSet.TasksRow)x.Row)).ToList();
        }

        /// <summary>
        /// Persists the nav bar width after a splitter drag. A width of 0 is skipped, so a
        /// collapsed column never overwrites the saved width, and an unchanged width causes no
        /// save. Both the local snapshot and the view model's state receive the new value.
        /// </summary>
        private void NavBarColumn_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Mustt have value and different
            if (NavBarColumn.ActualWidth != 0 && _viewState.NavBarWidth != NavBarColumn.ActualWidth)
            {
                _viewModel.ViewState.NavBarWidth = _viewState.NavBarWidth = NavBarColumn.ActualWidth;
                _viewModel.SaveViewState(null, null);
            }
        }

        /// <summary>
        /// Same rule for the detail column width, which RefreshView sets to 0 when the detail panel
        /// is hidden.
        /// </summary>
        private void DetailColumn_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Mustt have value and different
            if (DetailColumn.ActualWidth != 0 && _viewState.DetailWidth != DetailColumn.ActualWidth)
            {
                _viewModel.ViewState.DetailWidth = _viewState.DetailWidth = DetailColumn.ActualWidth;
                _viewModel.SaveViewState(null, null);
            }
        }
        /// <summary>
        /// Same rule for the filter row height; once a height is saved, it replaces the NaN that
        /// otherwise sizes the row from the panel.
        /// </summary>
        private void FilterRow_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Mustt have value and different
            if (FilterRow.ActualHeight != 0 && _viewState.FilterHeight != FilterRow.ActualHeight)
            {
                _viewModel.ViewState.FilterHeight = _viewState.FilterHeight = FilterRow.ActualHeight;
                _viewModel.SaveViewState(null, null);
            }
        }

        /// <summary>
        /// Recursive: nested group rows are descended into, so every data row at any depth under
        /// groupRowHandle is returned, whether or not the inner groups are expanded.
        /// </summary>
        List<int> GetDataRowHandlesInGroup(int groupRowHandle)
        {
            List<int> rowsHandles = new List<int>();

            for (int i = 0; i < uiTasksGridControl.GetChildRowCount(groupRowHandle); i++)
            {
                int rowHandle = uiTasksGridControl.GetChildRowHandle(groupRowHandle, i);
                if (uiTasksGridControl.IsGroupRowHandle(rowHandle))
                {
                    rowsHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
                }
                else
                {
                    rowsHandles.Add(rowHandle);
                }
            }

            return rowsHandles;
        }

        /// <summary>
        /// Base64 grid layout captured once by _viewModel_GetGridOriginalSettingsRequest; it is
        /// null until that runs, and both layout getters return it.
        /// </summary>
        private string _originalGridSettings = null;

        /// <summary>
        /// Runs once, because the handler unsubscribes itself first. It applies the column
        /// templates and gives each column a Name derived from its FieldName, then saves the grid
        /// layout as the original settings, so that snapshot is taken after these changes.
        /// </summary>
        private void _viewModel_GetGridOriginalSettingsRequest(object sender, EventArgs e)
        {
            _viewModel.GetGridOriginalSettingsRequest -= _viewModel_GetGridOriginalSettingsRequest;

            UpdateGridColumnTemplates();
            foreach (GridColumn column in uiTasksGridControl.Columns)
            {
                try
                {
                    // The Name is the FieldName with dots turned into underscores, plus an f_
                    // prefix when it starts with a digit: 2.Name becomes f_2_Name and Owner.Name
                    // becomes Owner_Name. An empty FieldName makes Substring throw, and the catch
                    // leaves that column's Name unchanged.
                    if (int.TryParse(column.FieldName.Substring(0, 1), out _))
                    {
                        column.Name = "f_" + column.FieldName.Replace(".", "_");
                    }
                    else
                    {
                        column.Name = column.FieldName.Replace(".", "_");
                    }
                }
                catch (Exception)
                {

                }
            }

            using (var stream = new MemoryStream())
            {
                uiTasksGridControl.SaveLayoutToStream(stream);
                _originalGridSettings = Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Attaches templates and editor settings from the grid's resources to the columns with
        /// known field names. Each assignment happens only when both the column and the resource
        /// key exist, so a missing column or resource is skipped. Header templates also center the
        /// header content.
        /// </summary>
        void UpdateGridColumnTemplates()
        {
            var resourceDictionary = uiTasksGridControl.Resources;
            if (resourceDictionary is object)
            {
                GridColumn column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "IsCompleted");
                if (column is object)
                {
                    if (resourceDictionary.Contains("IsCompleted_HeaderTemplate"))
                    {
                        column.HeaderTemplate = (DataTemplate)resourceDictionary["IsCompleted_HeaderTemplate"];
                        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                    }
                    if (resourceDictionary.Contains("IsCompleted_CellTemplate"))
                    {
                        column.CellTemplate = (DataTemplate)resourceDictionary["IsCompleted_CellTemplate"];
                    }
                }
                column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "Priority");
                if (column is object)
                {
                    if (resourceDictionary.Contains("Priority_GroupValueTemplate"))
                    {
                        column.GroupValueTemplate = (DataTemplate)resourceDictionary["Priority_GroupValueTemplate"];
                    }
                    if (resourceDictionary.Contains("Priority_HeaderTemplate"))
                    {
                        column.HeaderTemplate = (DataTemplate)resourceDictionary["Priority_HeaderTemplate"];
                        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                    }
                    if (resourceDictionary.Contains("Priority_CellTemplate"))
                    {
                        column.CellTemplate = (DataTemplate)resourceDictionary["Priority_CellTemplate"];
                    }
                }
                column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "HasFiles");
                if (column is object)
                {
                    if (resourceDictionary.Contains("HasFiles_HeaderTemplate"))
                    {
                        column.HeaderTemplate = (DataTemplate)resourceDictionary["HasFiles_HeaderTemplate"];
                        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                    }
                    if (resourceDictionary.Contains("HasFiles_CellTemplate"))
                    {
                        column.CellTemplate = (DataTemplate)resourceDictionary["HasFiles_CellTemplate"];
                    }
                }
                // ResourceId, PercentComplete and AssignTo get editor settings instead of
                // templates, and the casts require the resources to be of those editor-settings
                // types.
                column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "ResourceId");
                if (column is object)
                {
                    if (resourceDictionary.Contains("ResourceId_EditSettings"))
                    {
                        column.EditSettings = (ComboBoxEditSettings)resourceDictionary["ResourceId_EditSettings"];
                    }
                }
                column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "PercentComplete");
                if (column is object)
                {
                    if (resourceDictionary.Contains("PercentComplete_EditSettings"))
                    {
                        column.EditSettings = (ProgressBarEditSettings)resourceDictionary["PercentComplete_EditSettings"];
                    }
                }
                column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "AssignTo");
                if (column is object)
                {
                    if (resourceDictionary.Contains("AssignTo_EditSettings"))
                    {
                        column.EditSettings = (ComboBoxEditSettings)resourceDictionary["AssignTo_EditSettings"];
                    }
                }
                column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "FollowUp");
                if (column is object)
                {
                    if (resourceDictionary.Contains("FollowUp_HeaderTemplate"))
                    {
                        column.HeaderTemplate = (DataTemplate)resourceDictionary["FollowUp_HeaderTemplate"];
                        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                    }
                    if (resourceDictionary.Contains("FollowUp_CellTemplate"))
                    {
                        column.CellTemplate = (DataTemplate)resourceDictionary["FollowUp_CellTemplate"];
                    }
                }
                column = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "Label");
                if (column is object)
                {
                    if (resourceDictionary.Contains("Label_HeaderTemplate"))
                    {
                        column.HeaderTemplate = (DataTemplate)resourceDictionary["Label_HeaderTemplate"];
                        column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                    }
                    if (resourceDictionary.Contains("Label_CellTemplate"))
                    {
                        column.CellTemplate = (DataTemplate)resourceDictionary["Label_CellTemplate"];
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the name of a new print layout. A row holding a label and an entity-type combo
        /// box is inserted into the name dialog, which requires the dialog's Content to be a
        /// StackPanel with at least two children. On OK, the name, project type and layout type are
        /// copied into e and Handled is set; on cancel e is left untouched.
        /// </summary>
        private void viewModel_NewTaskLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            ComboBoxEdit saveTypesComboBoxEdit = new ComboBoxEdit()
            {
                ItemsSource = _viewModel.LayoutEntityTypes,
                ValueMember = "Key",
                DisplayMember = "Value",
                Width = 155,
                Margin = new Thickness(10, 0, 0, 0),
                IsTextEditable = false,
                AutoComplete = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                VerticalContentAlignment = VerticalAlignment.Center
            };

            // OneWayToSource writes the chosen Key into NewLayoutEntityType. Because the binding
            // exists before SelectedIndex is set to 0, the first entry is written right away, even
            // if the user never touches the combo.
            saveTypesComboBoxEdit.SetBinding(BaseEdit.EditValueProperty, new Binding("NewLayoutEntityType") { Source = _viewModel, Mode = BindingMode.OneWayToSource, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            saveTypesComboBoxEdit.SelectedIndex = 0;

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0,0,0,10) };
            panel.Children.Add(new Label
            {
                Content = Language.Translate(38185),
                Width = 85,
                Height = 21,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center
            });
            panel.Children.Add(saveTypesComboBoxEdit);

            LayoutNameRequestView layoutNameRequestView = new LayoutNameRequestView(_viewModel.TaskLayouts);
            ((StackPanel)layoutNameRequestView.Content).Children.Insert(2, panel);

            if (layoutNameRequestView.ShowDialog().GetValueOrDefault())
            {
                e.Handled = true;
                e.Name = layoutNameRequestView.LayoutName;
                e.ProjectType = (LayoutProjectType)layoutNameRequestView.ProjectType;
                e.LayoutType = (LayoutTypes)layoutNameRequestView.LayoutType;
            }
        }

        /// <summary>
        /// Opens the configuration dialog. The categories are cloned, so edits made in the dialog
        /// reach the live list only when accepted. The two settings read beforehand let the code
        /// react only to what changed.
        /// </summary>
        private void _viewModel_OpenUserTaskConfigurationsRequestRequest(object sender, EventArgsWithHandle e)
        {
            var categories = new System.Collections.ObjectModel.ObservableCollection<SchedulerCrmCategoriesBE>(_viewModel.UserTaskConfigurations.UserTaskCategories.Select(x => (SchedulerCrmCategoriesBE)x.Clone()));
            var showProjectsCompleted = _viewModel.UserTaskUserConfiguration.ShowProjectsCompleted;
            var showGrouPanel = _viewModel.UserTaskUserConfiguration.ShowGroupPanel;
            UserTasksConfigurationsView userTasksConfigurationsView = new UserTasksConfigurationsView(_viewModel.UserTaskUserConfiguration, categories, _ganttViewModule.OriginalLabels, _viewModel);
            // GetValueOrDefault(true) treats a null dialog result as accepted.
            if (userTasksConfigurationsView.ShowDialog().GetValueOrDefault(true))
            {
                _viewModel.UserTaskConfigurations.UserTaskCategories = userTasksConfigurationsView.List.ToList();
                _viewModel.SaveUserTaskConfigurations();
                _viewModel.SaveUserTaskUserConfigurations();
                if (showProjectsCompleted != _viewModel.UserTaskUserConfiguration.ShowProjectsCompleted)
                {
                    // A change to whether completed projects show rebuilds the nav bar; if
                    // UpdateNavBarData returns false, the first nav bar item becomes the selected
                    // query.
                    if (!_viewModel.UpdateNavBarData())
                    {
                        _viewModel.SelectedQuery = _viewModel.GetFirstNavBarItem();
                    }
                }
                // The sender is null, so RefreshView applies only the changes against the last
                // snapshot, not a full initialization.
                if (showGrouPanel != _viewModel.UserTaskUserConfiguration.ShowGroupPanel) RefreshView(null, _viewModel.ViewState);
                // Tells the caller whether the categories were changed in the dialog.
                e.Handle = userTasksConfigurationsView.ListCategoriesHaveChanges;
            }
        }

        private void viewModel_ManageViewsRequest(object sender, EventArgs e)
        {
            // Opens the view manager for UserTask views stored under the key
            // UserTask.EntityList.InitialView, then rebuilds the view menu.
            var manageViewsView = new ViewManagerView(_viewModel, typeof(UserTask), typeof(UserTask).Name + ".EntityList.InitialView", true);
            manageViewsView.ShowDialog();

            _viewModel.UpdateViewMenu(true);

        }

        /// <summary>
        /// In priority mode the Priority grouping is removed while the save dialog reads the grid,
        /// so a saved view does not contain it; it is restored afterwards with the previous
        /// selection. BeginInit and EndInit bracket the whole change.
        /// </summary>
        private void viewModel_SaveActualViewRequest(object sender, EventArgs e)
        {
            // INITIALIZE GRID
            object _selectedItem = null;
            GridColumn _priorityColumn = null;
            uiTasksGridControl.BeginInit();
            // Verify if is Template view
            if (_viewModel.ViewState.ShowPriority)
            {
                _selectedItem = uiTasksGridControl.SelectedItem;
                _priorityColumn = uiTasksGridControl.Columns.FirstOrDefault(x => x.FieldName == "Priority");
                if (_priorityColumn is object)
                {
                    uiTasksGridControl.UngroupBy(_priorityColumn);
                }
            }
            var saveAViewChoice = new SaveActualView(_viewModel, _viewModel.ModelType, uiTasksGridControl, typeof(UserTask).Name + ".EntityList.InitialView");
            saveAViewChoice.ShowDialog();
            if (_viewModel.ViewState.ShowPriority && _priorityColumn is object)
            {
                uiTasksGridControl.GroupBy(_priorityColumn, ColumnSortOrder.Descending);
                uiTasksGridControl.SelectedItem = _selectedItem;
            }
            // FINALIZE GRID
            uiTasksGridControl.EndInit();
            _viewModel.UpdateViewMenu(true);
        }

        private void viewModel_UpdateViewRequest(object sender, EventArgs e)
        {
            // Applies the view whose ViewID equals AppliedView; SingleOrDefault requires view ids
            // to be unique, and no match does nothing.
            RalnoRa.GC.Core.Model.LayoutView selectedView = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
            if (selectedView is object)
            {
                GetLayoutSettings(selectedView);
            }
        }

        /// <summary>
        /// Serializes the grid's current layout as Base64 into GridSettings; GetLayoutSettings
        /// reverses this with Convert.FromBase64String and RestoreLayoutFromStream.
        /// </summary>
        private void _viewModel_SetGridSettings(object sender, EventArgs e)
        {
            using (var stream = new MemoryStream())
            {
                uiTasksGridControl.SaveLayoutToStream(stream);
                _viewModel.GridSettings = Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Restores a saved view, in an order that matters. The layout is restored, column
        /// visibility is set (view 0 uses the model's default near-browsable columns), and the
        /// filter panel is forced off. RefreshFilterView is then called with true, which collapses
        /// the panel and clears both filters. Only then is the view's own filter string applied to
        /// the grid and the Gantt storage, the previously selected task reselected and the loading
        /// panel hidden.
        /// </summary>
        private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
        {
            int _selectedUserTaskTemporalId = _viewModel.SelectedUserTask is object ? _viewModel.SelectedUserTask.Id : 0;

            using (var stream = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings)))
            {
                uiTasksGridControl.RestoreLayoutFromStream(stream);
                if (lv.ViewID.Equals("0"))
                {
                    Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Column>(_viewModel.ModelType.GetColumns(BrowsableFlagTypes.NearBrowsable)));
                }
                else
                {
                    Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.ModelType.FullName].VisibleColumns);
                }

                _viewModel.ViewState.ShowFilter = false;
                _viewModel.ViewState.RaisePropertyChanged("ShowFilter");

                RefreshFilterView(true, _viewModel.ViewState);

                // The same filter string goes to both controls; the grid needs it parsed into
                // criteria, while the Gantt storage takes the text directly.
                uiTasksGridControl.FilterCriteria = CriteriaOperator.TryParse(lv.AppliedFilter);

                GanttView.GanttStorage.Appointments.BeginUpdate();
                GanttView.GanttStorage.Appointments.Filter = lv.AppliedFilter;
                GanttView.GanttStorage.Appointments.EndUpdate();
                _viewModel.ReSetSelectedUserTask(_selectedUserTaskTemporalId, _selectedUserTaskTemporalId);
            }
            uiTasksGridControl.ShowLoadingPanel = false;
        }

        /// <summary>
        /// Returns the original layout snapshot, not the current layout, exactly as
        /// _viewModel_GetOriginalGridSettings does.
        /// </summary>
        private string _viewModel_GetLayoutSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        private string _viewModel_GetOriginalGridSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }
    }
}
