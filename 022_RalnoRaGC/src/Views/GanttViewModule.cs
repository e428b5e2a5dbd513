/*
 * A WinForms user control that shows user tasks in a DevExpress Gantt view, with a resource tree
 * on the left and the scheduler on the right, both bound to tables of the view model's
 * UserTasksDataSet. Every storage edit event first runs the same gate: consultation mode, the
 * department's EditTasks right and an action permission, and some also ask the user to confirm.
 * Once an edit is allowed, the matching "UpdateOrFill…" method writes the table back through its
 * table adapter and broadcasts a refresh through DataOperationsManager. A second storage holds
 * reminder tasks and opens a reminders form for alerts assigned to the current user. Before most
 * batches, the code polls IsUpdateLocked until no other update batch is open.
 */
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.XtraEditors;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Forms;
using DevExpress.XtraScheduler.Native;
using DevExpress.XtraScheduler.UI;
using DevExpress.XtraTreeList.Columns;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using SchedulerViewType = DevExpress.XtraScheduler.SchedulerViewType;
using SchedulerGroupType = DevExpress.XtraScheduler.SchedulerGroupType;

namespace RalnoRa.GC.Views
{
	// Utils here is the core's RalnoRa.Utils (Localization, UserTaskPermission, Utils), not RalnoRa.GC.Utils.
	using Utils = RalnoRa.Utils;
	public class GanttViewModule : UserControl
	{
		/// <summary>
		/// Gantt-view splitter position, restored when the Gantt view becomes active again. Other
		/// views collapse the resource pane to 0.
		/// </summary>
		private int lastSplitContainerControlSplitterPosition;

		private UserTasksViewModel _viewModel;

		/// <summary>
		/// Copy of the labels taken after translation but before UpdateLabels overwrites them with
		/// the configured categories, so it holds the translated defaults.
		/// </summary>
		private AppointmentLabelCollection _originalLabels;

		/// <summary>
		/// Re-entry guard for remindersForm_FormClosed. It is false only while that handler's body
		/// runs, so a close event raised meanwhile does nothing.
		/// </summary>
		private bool _firstTime = true;

		private RemindersForm remindersForm;

		/// <summary>
		/// True from the moment the reminders form is shown until it closes. While set,
		/// EditAppointmentFormShowing edits a copy of the reminder row instead of the plain task.
		/// </summary>
		private bool _editAppointmentFromReminder;

		private IContainer components;

		/// <summary>
		/// _viewModel must be assigned before InitializeComponent, which binds the binding sources
		/// to _viewModel.UserTasksDataSet. TranslateLabels runs before UpdateLabels so that the
		/// snapshot in _originalLabels holds translated defaults rather than configured categories.
		/// </summary>
		public GanttViewModule(UserTasksViewModel viewModel)
		{
			this._viewModel = viewModel;
			this.InitializeComponent();
			SkinManager.EnableFormSkins();
			ThemeManager.ApplicationThemeChanged += this.ThemeManager_ApplicationThemeChanged;
			this.TranslateLabels();
			this.UpdateLabels();
		}

		/// <summary>
		/// Runs once the control loads. It moves the visible start to today and records the
		/// splitter position the designer set.
		/// </summary>
		private void GanttViewModule_Load(object sender, EventArgs e)
		{
			this.InitControlValues();
			this.FillData();
			this.UpdateControls();
		}

		public SchedulerStorage GanttStorage
		{
			get
			{
				return this.schedulerStorage1;
			}
		}

		private int LastSplitContainerControlSplitterPosition
		{
			get
			{
				return this.lastSplitContainerControlSplitterPosition;
			}
			set
			{
				this.lastSplitContainerControlSplitterPosition = value;
			}
		}

		private GanttViewAppointmentDisplayOptions GanttAppointmentDisplayOptions
		{
			get
			{
				return this.schedulerControl1.Views.GanttView.AppointmentDisplayOptions;
			}
		}

		/// <summary>
		/// Makes the scheduler's selection match the view model's SelectedUserTask. If the single
		/// selected appointment already has that id, it is only re-selected in the view. Otherwise
		/// the selection is cleared and the appointment with that id is added, or left empty when
		/// no such appointment exists. Nothing happens when SelectedUserTask is null.
		/// </summary>
		public void RaiseSelectedAppoitment()
		{
			if (this._viewModel.SelectedUserTask != null)
			{
				int num;
				// The id is parsed from its text, so any boxed id type is compared as an int. Id >
				// 0 keeps a task that has no id yet from matching.
				if (this.schedulerControl1.SelectedAppointments.Count == 1 && this.schedulerControl1.SelectedAppointments[0].Id != null && this._viewModel.SelectedUserTask.Id > 0 && int.TryParse(this.schedulerControl1.SelectedAppointments[0].Id.ToString(), out num) && num == this._viewModel.SelectedUserTask.Id)
				{
					this.schedulerControl1.ActiveView.SelectAppointment(this.schedulerControl1.SelectedAppointments[0]);
					return;
				}
				Appointment appointmentById = this.schedulerStorage1.Appointments.GetAppointmentById(this._viewModel.SelectedUserTask.Id);
				this.schedulerControl1.SelectedAppointments.BeginUpdate();
				this.schedulerControl1.SelectedAppointments.Clear();
				if (appointmentById != null)
				{
					this.schedulerControl1.SelectedAppointments.Add(appointmentById);
					this.schedulerControl1.ActiveView.SelectAppointment(appointmentById);
				}
				this.schedulerControl1.SelectedAppointments.EndUpdate();
			}
		}

		/// <summary>
		/// Gives the first 11 storage labels translated names inside one update batch, then
		/// snapshots colour, name and menu caption into a fresh collection. This assumes the
		/// storage has at least 11 labels.
		/// </summary>
		private void TranslateLabels()
		{
			this.schedulerStorage1.Appointments.Labels.BeginUpdate();
			this.schedulerStorage1.Appointments.Labels[0].DisplayName = Utils.Localization.Language.Translate(36998);
			this.schedulerStorage1.Appointments.Labels[1].DisplayName = Utils.Localization.Language.Translate(36999);
			this.schedulerStorage1.Appointments.Labels[2].DisplayName = Utils.Localization.Language.Translate(37000);
			this.schedulerStorage1.Appointments.Labels[3].DisplayName = Utils.Localization.Language.Translate(37001);
			this.schedulerStorage1.Appointments.Labels[4].DisplayName = Utils.Localization.Language.Translate(37002);
			this.schedulerStorage1.Appointments.Labels[5].DisplayName = Utils.Localization.Language.Translate(37003);
			this.schedulerStorage1.Appointments.Labels[6].DisplayName = Utils.Localization.Language.Translate(37004);
			this.schedulerStorage1.Appointments.Labels[7].DisplayName = Utils.Localization.Language.Translate(37005);
			this.schedulerStorage1.Appointments.Labels[8].DisplayName = Utils.Localization.Language.Translate(37006);
			this.schedulerStorage1.Appointments.Labels[9].DisplayName = Utils.Localization.Language.Translate(37007);
			this.schedulerStorage1.Appointments.Labels[10].DisplayName = Utils.Localization.Language.Translate(37008);
			this.schedulerStorage1.Appointments.Labels.EndUpdate();
			this._originalLabels = new AppointmentLabelCollection();
			for (int i = 0; i < 11; i++)
			{
				this._originalLabels.Add(new AppointmentLabel(this.schedulerStorage1.Appointments.Labels[i].Color, this.schedulerStorage1.Appointments.Labels[i].DisplayName, this.schedulerStorage1.Appointments.Labels[i].MenuCaption));
			}
		}

		/// <summary>
		/// Applies the user's category configuration to the 11 labels, but only when exactly 11
		/// categories are configured. Otherwise the translated defaults stay and nothing is saved.
		/// Colours come from HTML strings through ColorTranslator.FromHtml, so "#FF0000" becomes
		/// red. The configuration is saved after the batch closes.
		/// </summary>
		public void UpdateLabels()
		{
			if (this._viewModel.UserTaskConfigurations != null && this._viewModel.UserTaskConfigurations.UserTaskCategories != null && this._viewModel.UserTaskConfigurations.UserTaskCategories.Count == 11)
			{
				// Polls every 100 ms until neither the storage nor its label collection is inside
				// an update batch, so this batch is not nested in one already open.
				while (this.schedulerStorage1.IsUpdateLocked || this.schedulerStorage1.Appointments.Labels.IsUpdateLocked)
				{
					Thread.Sleep(100);
				}
				this.schedulerStorage1.BeginUpdate();
				this.schedulerStorage1.Appointments.Labels.BeginUpdate();
				for (int i = 0; i < 11; i++)
				{
					this.schedulerStorage1.Appointments.Labels[i].Color = ColorTranslator.FromHtml(((SchedulerCrmBE)this._viewModel.UserTaskConfigurations.UserTaskCategories[i]).Color);
					this.schedulerStorage1.Appointments.Labels[i].DisplayName = ((SchedulerCrmBE)this._viewModel.UserTaskConfigurations.UserTaskCategories[i]).DisplayName;
				}
				this.schedulerStorage1.Appointments.Labels.EndUpdate();
				this.schedulerStorage1.EndUpdate();
				this._viewModel.SaveUserTaskConfigurations();
			}
		}

		public AppointmentLabelCollection OriginalLabels
		{
			get
			{
				return this._originalLabels;
			}
			set
			{
				this._originalLabels = value;
			}
		}

		private void FillData()
		{
			// Replaces the fixed start date set by the designer, so the Gantt view opens at the
			// current time.
			this.schedulerControl1.Start = DateTime.Now;
		}

		private void InitControlValues()
		{
			object percentCompleteDisplayType = this.GanttAppointmentDisplayOptions.PercentCompleteDisplayType;
		}

		private void UnsubscribeEvents()
		{
			this.splitContainerControl1.SplitterPositionChanged -= this.splitContainerControl1_SplitterPositionChanged;
		}

		private void SubscribeEvents()
		{
			this.splitContainerControl1.SplitterPositionChanged += this.splitContainerControl1_SplitterPositionChanged;
		}

		/// <summary>
		/// Reads the splitter position with the change handler detached. The finally block
		/// re-attaches the handler even if the read throws.
		/// </summary>
		private void UpdateControls()
		{
			this.UnsubscribeEvents();
			try
			{
				this.LastSplitContainerControlSplitterPosition = this.splitContainerControl1.SplitterPosition;
			}
			finally
			{
				this.SubscribeEvents();
			}
		}

		private void schedulerStorage1_AppointmentsChanged(object sender, PersistentObjectsEventArgs e)
		{
			// Any edit that passes the AppointmentChanging gate is written to the database at
			// once. The save does not update the nav bar's data.
			this.UpdateOrFillTasksTable(false, true);
		}

		/// <summary>
		/// Gate for editing a task. Consultation mode always cancels. Otherwise the edit needs the
		/// department's EditTasks right, when the resource maps to a department, and also the
		/// "UserTasks_Edit" action. When the user's AskDeleteConfirmation preference is on, a
		/// Yes/No prompt follows, and any answer other than Yes cancels.
		/// </summary>
		private void schedulerStorage1_AppointmentChanging(object sender, PersistentObjectCancelEventArgs e)
		{
			if (GlobalVars.ConsultationMode)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(38972), Utils.Localization.Language.Translate(38973));
				return;
			}
			bool flag = true;
			if (e.Object != null)
			{
				// The resource id is converted to int to look up its department. If no department
				// is found, only the action permission below decides.
				int? num = System.Convert.ChangeType(((Appointment)e.Object).ResourceId, typeof(int)) as int?;
				if (num != null)
				{
					UserTaskResource department = this._viewModel.GetDepartment(num.Value);
					if (department != null)
					{
						flag = Utils.Utils.UserTaskHasPermission(department.Id, Utils.UserTaskPermission.EditTasks);
					}
				}
			}
			// Both checks must pass. A department that allows edits does not override a missing
			// action permission.
			flag &= SystemSettings.CurrentUser.CheckActionPermission("UserTasks_Edit");
			if (!flag)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(37153), Utils.Localization.Language.Translate(38994));
				return;
			}
			MessageResult messageResult = MessageResult.Yes;
			if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
			{
				messageResult = MessageDispatcher.Show(Utils.Localization.Language.Translate(38995), Utils.Localization.Language.Translate(38996), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes);
			}
			if (messageResult != MessageResult.Yes)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// The view model is told about the deletion before the tasks table is saved and the
		/// days-planned totals are recalculated.
		/// </summary>
		private void schedulerStorage1_AppointmentsDeleted(object sender, PersistentObjectsEventArgs e)
		{
			this._viewModel.AfterDeleteUserTask();
			this.UpdateOrFillTasksTable(false, true);
		}

		/// <summary>
		/// Same gate as AppointmentChanging, but it checks the "UserTasks_Delete_Task" action and
		/// uses its own warning and prompt texts.
		/// </summary>
		private void schedulerStorage1_AppointmentDeleting(object sender, PersistentObjectCancelEventArgs e)
		{
			if (GlobalVars.ConsultationMode)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(38972), Utils.Localization.Language.Translate(38973));
				return;
			}
			bool flag = true;
			if (e.Object != null)
			{
				int? num = System.Convert.ChangeType(((Appointment)e.Object).ResourceId, typeof(int)) as int?;
				if (num != null)
				{
					UserTaskResource department = this._viewModel.GetDepartment(num.Value);
					if (department != null)
					{
						flag = Utils.Utils.UserTaskHasPermission(department.Id, Utils.UserTaskPermission.EditTasks);
					}
				}
			}
			flag &= SystemSettings.CurrentUser.CheckActionPermission("UserTasks_Delete_Task");
			if (!flag)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(37153), Utils.Localization.Language.Translate(38997));
				return;
			}
			MessageResult messageResult = MessageResult.Yes;
			if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
			{
				messageResult = MessageDispatcher.Show(Utils.Localization.Language.Translate(38998), Utils.Localization.Language.Translate(38999), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes);
			}
			if (messageResult != MessageResult.Yes)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// The tasks table is saved first. Then the first inserted appointment receives the view
		/// model's NextAppointmentId, because CommitIdToDataSource is false on this storage.
		/// </summary>
		private void schedulerStorage1_AppointmentsInserted(object sender, PersistentObjectsEventArgs e)
		{
			this.UpdateOrFillTasksTable(false, true);
			this.schedulerStorage1.SetAppointmentId((Appointment)e.Objects[0], this._viewModel.NextAppointmentId);
		}

		/// <summary>
		/// Same consultation-mode and permission gate as for edits, with the "UserTasks_New_Task"
		/// action. Inserts are never confirmed with a prompt.
		/// </summary>
		private void schedulerStorage1_AppointmentInserting(object sender, PersistentObjectCancelEventArgs e)
		{
			if (GlobalVars.ConsultationMode)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(38972), Utils.Localization.Language.Translate(38973));
				return;
			}
			bool flag = true;
			if (e.Object != null)
			{
				int? num = System.Convert.ChangeType(((Appointment)e.Object).ResourceId, typeof(int)) as int?;
				if (num != null)
				{
					UserTaskResource department = this._viewModel.GetDepartment(num.Value);
					if (department != null)
					{
						flag = Utils.Utils.UserTaskHasPermission(department.Id, Utils.UserTaskPermission.EditTasks);
					}
				}
			}
			flag &= SystemSettings.CurrentUser.CheckActionPermission("UserTasks_New_Task");
			if (!flag)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(37153), Utils.Localization.Language.Translate(39000));
			}
		}

		/// <summary>
		/// Recomputes each resource's "DaysPlanned", the number of days covered by tasks of the
		/// resource ids returned by GetChildResourcesIds. Overlapping tasks are counted only once.
		/// A cursor sweeps from the earliest start to the latest end, as in this trace. Tasks: A
		/// 1–4 Jan, B 3–6 Jan, C 10 Jan 00:00–12:00. A covers 1 Jan: 3 days, cursor 4 Jan. B spans
		/// 4 Jan: 2 days, cursor 6 Jan. No task covers 6 Jan, so the cursor jumps to C at 10 Jan. C
		/// gives 0 days, which counts as 1, cursor 11 Jan. Total 6. Returns true if any resource's
		/// value changed.
		/// </summary>
		public bool CalcDaysPlannedResources()
		{
			bool flag = false;
			// Waits for any open resources batch to close before starting this one.
			while (this.schedulerStorage1.Resources.IsUpdateLocked)
			{
				Thread.Sleep(100);
			}
			List<UserTask> tasks = this._viewModel.Presenter.GetTasks();
			this.schedulerStorage1.Resources.BeginUpdate();
			for (int i = 0; i < this.schedulerStorage1.Resources.Count; i++)
			{
				int id = System.Convert.ToInt32(this.schedulerStorage1.Resources[i].Id);
				List<int> childResourcesIds = this._viewModel.Presenter.GetChildResourcesIds(id);
				IEnumerable<UserTask> enumerable = from x in tasks
				where childResourcesIds.Contains(x.ResourceId)
				select x;
				int num = 0;
				if (enumerable.Count<UserTask>() > 0)
				{
					DateTime startDateGlobal = enumerable.Min((UserTask x) => x.StartTime);
					DateTime t = enumerable.Max((UserTask x) => x.EndTime);
					while (startDateGlobal < t)
					{
						// Picks the first task in list order that starts at the cursor or spans
						// it, not necessarily the one that ends last.
						UserTask userTask = enumerable.FirstOrDefault((UserTask x) => x.StartTime == startDateGlobal || (x.StartTime < startDateGlobal && x.EndTime > startDateGlobal));
						if (userTask != null)
						{
							// The JSON round trip builds a separate copy, so moving its StartTime
							// and EndTime leaves the task from GetTasks unchanged.
							UserTask userTask2 = JsonConvert.DeserializeObject<UserTask>(JsonConvert.SerializeObject(userTask));
							userTask2.StartTime = startDateGlobal;
							// TimeSpan.Days drops partial days, so 2.5 days counts as 2. A span
							// shorter than a day counts as 1, and its end moves one day later so
							// the cursor still moves forward.
							int num2 = (userTask2.EndTime - userTask2.StartTime).Days;
							if (num2 == 0)
							{
								num2 = 1;
								userTask2.EndTime = userTask2.EndTime.AddDays(1.0);
							}
							num += num2;
							startDateGlobal = userTask2.EndTime;
						}
						else
						{
							// Nothing covers the cursor, so jump to the earliest task that starts
							// later. If there is none, jump to the end to stop the sweep.
							userTask = enumerable.Where((UserTask x) => x.StartTime > startDateGlobal).OrderBy((UserTask x) => x.StartTime).FirstOrDefault();
							if (userTask != null)
							{
								UserTask userTask3 = JsonConvert.DeserializeObject<UserTask>(JsonConvert.SerializeObject(userTask));
								startDateGlobal = userTask3.StartTime;
							}
							else
							{
								startDateGlobal = t;
							}
						}
					}
				}
				// The values are compared as text, so a stored value boxed as another type still
				// matches an equal count. Only resources whose value really changed set the flag.
				if (this.schedulerStorage1.Resources[i].CustomFields["DaysPlanned"].ToString() != num.ToString())
				{
					this.schedulerStorage1.Resources[i].CustomFields["DaysPlanned"] = num;
					flag = true;
				}
			}
			// The resources table is saved and the batch committed only when a value changed.
			// Otherwise CancelUpdate closes the batch without applying it.
			if (flag)
			{
				this._viewModel.ResourcesTableAdapter.Update(this._viewModel.UserTasksDataSet.Resources);
				this._viewModel.UserTasksDataSet.Resources.AcceptChanges();
				this.schedulerStorage1.Resources.EndUpdate();
			}
			else
			{
				this.schedulerStorage1.Resources.CancelUpdate();
			}
			return flag;
		}

		/// <summary>
		/// Has two modes. With fill = true, it reloads the tasks table from the database. With fill
		/// = false, it saves pending task edits, recalculates days planned, broadcasts DaysPlanned
		/// or Tasks depending on whether any total changed, and reloads the reminders table. Both
		/// modes can refresh the nav bar, and both restore the list and Gantt selections by id,
		/// where 0 means none.
		/// </summary>
		public void UpdateOrFillTasksTable(bool fill = false, bool updateNavBar = true)
		{
			int num = 0;
			int num2 = 0;
			bool flag = false;
			if (fill)
			{
				if (this._viewModel.SelectedUserTaskInList != null && this._viewModel.SelectedUserTaskInList.Row != null)
				{
					// Both selected ids are captured before Fill replaces the rows they come from.
					num = ((UserTasksDataSet.TasksRow)this._viewModel.SelectedUserTaskInList.Row).Id;
				}
				if (this._viewModel.SelectedUserTaskInGantt != null)
				{
					num2 = this._viewModel.SelectedUserTaskInGantt.Id;
				}
				this._viewModel.TasksTableAdapter.Fill(this._viewModel.UserTasksDataSet.Tasks);
			}
			else
			{
				while (this.schedulerStorage1.IsUpdateLocked || this.schedulerStorage1.Appointments.IsUpdateLocked)
				{
					Thread.Sleep(100);
				}
				this.schedulerStorage1.Appointments.BeginUpdate();
				this._viewModel.TasksTableAdapter.Update(this._viewModel.UserTasksDataSet.Tasks);
				this._viewModel.UserTasksDataSet.Tasks.AcceptChanges();
				// The totals are recalculated inside the appointments batch, after the tasks are
				// saved, so they reflect the data just written.
				flag = this.CalcDaysPlannedResources();
				this.schedulerStorage1.Appointments.EndUpdate();
				if (this._viewModel.SelectedUserTaskInList != null && this._viewModel.SelectedUserTaskInList.Row != null)
				{
					num = ((UserTasksDataSet.TasksRow)this._viewModel.SelectedUserTaskInList.Row).Id;
				}
				if (this._viewModel.SelectedUserTaskInGantt != null)
				{
					num2 = this._viewModel.SelectedUserTaskInGantt.Id;
				}
			}
			if (updateNavBar)
			{
				this._viewModel.UpdateNavBarData();
			}
			if (!fill)
			{
				if (flag)
				{
					DataOperationsManager.OnUpdate(UserTasksRefreshType.DaysPlanned);
				}
				else
				{
					DataOperationsManager.OnUpdate(UserTasksRefreshType.Tasks);
				}
			}
			this._viewModel.ReSetSelectedUserTask(num, num2);
			if (!fill)
			{
				this._viewModel.TasksTableAdapter.FillReminders(this._viewModel.UserTasksDataSet.TasksReminders);
			}
		}

		/// <summary>
		/// Dependency changes, inserts and deletes all save the dependencies table straight away.
		/// </summary>
		private void schedulerStorage1_AppointmentDependenciesChanged(object sender, PersistentObjectsEventArgs e)
		{
			this.UpdateOrFillDependenciesTable(false);
		}

		private void schedulerStorage1_AppointmentDependenciesDeleted(object sender, PersistentObjectsEventArgs e)
		{
			this.UpdateOrFillDependenciesTable(false);
		}

		private void schedulerStorage1_AppointmentDependenciesInserted(object sender, PersistentObjectsEventArgs e)
		{
			this.UpdateOrFillDependenciesTable(false);
		}

		/// <summary>
		/// Permission for a new dependency is taken from the department of its parent task, found
		/// by ParentId in the Tasks table. If no task or department is found, only the
		/// "UserTasks_Edit" action decides. There is no confirmation prompt.
		/// </summary>
		private void schedulerStorage1_AppointmentDependencyInserting(object sender, PersistentObjectCancelEventArgs e)
		{
			if (GlobalVars.ConsultationMode)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(38972), Utils.Localization.Language.Translate(38973));
				return;
			}
			bool flag = true;
			if (e.Object != null)
			{
				AppointmentDependency appointmentDependency = (AppointmentDependency)e.Object;
				int? taskId = System.Convert.ChangeType(appointmentDependency.ParentId, typeof(int)) as int?;
				if (taskId != null)
				{
					UserTask userTask = (UserTask)this._viewModel.UserTasksDataSet.Tasks.FirstOrDefault((UserTasksDataSet.TasksRow x) => x.Id == taskId.Value);
					if (userTask != null)
					{
						UserTaskResource department = this._viewModel.GetDepartment(userTask.ResourceId);
						if (department != null)
						{
							flag = Utils.Utils.UserTaskHasPermission(department.Id, Utils.UserTaskPermission.EditTasks);
						}
					}
				}
			}
			flag &= SystemSettings.CurrentUser.CheckActionPermission("UserTasks_Edit");
			if (!flag)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(37153), Utils.Localization.Language.Translate(38994));
			}
		}

		/// <summary>
		/// Same gate as for inserting a dependency, applied to its deletion.
		/// </summary>
		private void schedulerStorage1_AppointmentDependencyDeleting(object sender, PersistentObjectCancelEventArgs e)
		{
			if (GlobalVars.ConsultationMode)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(38972), Utils.Localization.Language.Translate(38973));
				return;
			}
			bool flag = true;
			if (e.Object != null)
			{
				AppointmentDependency appointmentDependency = (AppointmentDependency)e.Object;
				int? taskId = System.Convert.ChangeType(appointmentDependency.ParentId, typeof(int)) as int?;
				if (taskId != null)
				{
					UserTask userTask = (UserTask)this._viewModel.UserTasksDataSet.Tasks.FirstOrDefault((UserTasksDataSet.TasksRow x) => x.Id == taskId.Value);
					if (userTask != null)
					{
						UserTaskResource department = this._viewModel.GetDepartment(userTask.ResourceId);
						if (department != null)
						{
							flag = Utils.Utils.UserTaskHasPermission(department.Id, Utils.UserTaskPermission.EditTasks);
						}
					}
				}
			}
			flag &= SystemSettings.CurrentUser.CheckActionPermission("UserTasks_Edit");
			if (!flag)
			{
				e.Cancel = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(37153), Utils.Localization.Language.Translate(38994));
			}
		}

		/// <summary>
		/// Setting Handled suppresses the built-in dependency editor only when the user is blocked.
		/// Otherwise the default form opens.
		/// </summary>
		private void schedulerControl1_EditAppointmentDependencyFormShowing(object sender, AppointmentDependencyFormEventArgs e)
		{
			if (GlobalVars.ConsultationMode)
			{
				e.Handled = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(38972), Utils.Localization.Language.Translate(38973));
				return;
			}
			bool flag = true;
			if (e.AppointmentDependency != null)
			{
				int? taskId = System.Convert.ChangeType(e.AppointmentDependency.ParentId, typeof(int)) as int?;
				if (taskId != null)
				{
					UserTask userTask = (UserTask)this._viewModel.UserTasksDataSet.Tasks.FirstOrDefault((UserTasksDataSet.TasksRow x) => x.Id == taskId.Value);
					if (userTask != null)
					{
						UserTaskResource department = this._viewModel.GetDepartment(userTask.ResourceId);
						if (department != null)
						{
							flag = Utils.Utils.UserTaskHasPermission(department.Id, Utils.UserTaskPermission.EditTasks);
						}
					}
				}
			}
			flag &= SystemSettings.CurrentUser.CheckActionPermission("UserTasks_Edit");
			if (!flag)
			{
				e.Handled = true;
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(37153), Utils.Localization.Language.Translate(38994));
			}
		}

		/// <summary>
		/// Trims the context menus to what this module supports: no recurring or all-day items and
		/// no view switching. In the appointment menu, each label entry takes its caption from the
		/// storage label and has its icon repainted in the label's colour, so configured categories
		/// appear.
		/// </summary>
		private void schedulerControl1_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
		{
			if (e.Menu.Id == SchedulerMenuItemId.DefaultMenu)
			{
				e.Menu.RemoveMenuItem(SchedulerMenuItemId.NewRecurringAppointment);
				e.Menu.RemoveMenuItem(SchedulerMenuItemId.NewRecurringEvent);
				e.Menu.RemoveMenuItem(SchedulerMenuItemId.NewAllDayEvent);
				e.Menu.RemoveMenuItem(SchedulerMenuItemId.SwitchViewMenu);
			}
			if (e.Menu.Id == SchedulerMenuItemId.AppointmentMenu)
			{
				e.Menu.RemoveMenuItem(SchedulerMenuItemId.RestoreOccurrence);
				e.Menu.RemoveMenuItem(SchedulerMenuItemId.StatusSubMenu);
				SchedulerPopupMenu popupMenuById = e.Menu.GetPopupMenuById(SchedulerMenuItemId.LabelSubMenu);
				// Label items are matched to storage labels by position, which assumes the submenu
				// has no more items than the storage has labels.
				for (int i = 0; i < popupMenuById.Items.Count; i++)
				{
					popupMenuById.Items[i].Caption = this.schedulerStorage1.Appointments.Labels[i].DisplayName;
					// Paints straight into the menu item's existing image, so no new image is
					// assigned.
					using (Graphics graphics = Graphics.FromImage(popupMenuById.Items[i].Image))
					{
						graphics.Clear(this.schedulerStorage1.Appointments.Labels[i].Color);
					}
				}
				e.Menu.GetMenuItemById(SchedulerMenuItemId.OpenAppointment).Caption = Utils.Localization.Language.Translate(38993);
			}
		}

		private void schedulerStorage2_AppointmentsChanged(object sender, PersistentObjectsEventArgs e)
		{
		}

		/// <summary>
		/// Keeps only the alerts whose task is assigned to the current user. All other alerts are
		/// marked Ignore and Handled. A new reminders form is built for each alert batch that has
		/// at least one match, and _editAppointmentFromReminder is set while it is open.
		/// </summary>
		private void schedulerStorage2_ReminderAlert(object sender, ReminderEventArgs e)
		{
			ReminderAlertNotificationCollection reminderAlertNotificationCollection = new ReminderAlertNotificationCollection();
			foreach (ReminderAlertNotification reminderAlertNotification in e.AlertNotifications)
			{
				if ((int)reminderAlertNotification.ActualAppointment.CustomFields["AssignTo"] == SystemSettings.CurrentUser.Id)
				{
					reminderAlertNotificationCollection.Add(reminderAlertNotification);
				}
				else
				{
					reminderAlertNotification.Ignore = true;
					reminderAlertNotification.Handled = true;
				}
			}
			if (reminderAlertNotificationCollection.Count > 0)
			{
				this.remindersForm = new RemindersForm(this.schedulerControl1);
				this.remindersForm.FormClosed += this.remindersForm_FormClosed;
				this.remindersForm.StartPosition = FormStartPosition.CenterScreen;
				this.remindersForm.Width = 600;
				ReminderEventArgs e2 = new ReminderEventArgs(reminderAlertNotificationCollection);
				this.remindersForm.OnReminderAlert(e2);
				this._editAppointmentFromReminder = true;
			}
		}

		/// <summary>
		/// Saves reminder changes through TasksTableAdapter inside a batch on the reminder storage.
		/// It then reloads the tasks table without a nav-bar refresh, but only if the main storage
		/// is not in a batch; otherwise the reload is skipped. The reminder-edit flag is cleared
		/// afterwards.
		/// </summary>
		private void remindersForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (this._firstTime)
			{
				this._firstTime = false;
				while (this.schedulerStorage2.IsUpdateLocked || this.schedulerStorage2.Appointments.IsUpdateLocked)
				{
					Thread.Sleep(100);
				}
				this.schedulerStorage2.Appointments.BeginUpdate();
				this._viewModel.TasksTableAdapter.Update(this._viewModel.UserTasksDataSet.TasksReminders);
				this._viewModel.UserTasksDataSet.TasksReminders.AcceptChanges();
				this.schedulerStorage2.Appointments.EndUpdate();
				if (!this.schedulerStorage1.IsUpdateLocked && !this.schedulerStorage1.Appointments.IsUpdateLocked)
				{
					this.UpdateOrFillTasksTable(true, false);
				}
				this._editAppointmentFromReminder = false;
				this._firstTime = true;
			}
		}

		/// <summary>
		/// With fill = true, loads the dependencies table; otherwise saves it. Only a save
		/// broadcasts the TaskDependencies refresh.
		/// </summary>
		public void UpdateOrFillDependenciesTable(bool fill = false)
		{
			while (this.schedulerStorage1.IsUpdateLocked || this.schedulerStorage1.AppointmentDependencies.IsUpdateLocked)
			{
				Thread.Sleep(100);
			}
			this.schedulerStorage1.AppointmentDependencies.BeginUpdate();
			if (fill)
			{
				this._viewModel.TaskDependenciesTableAdapter.Fill(this._viewModel.UserTasksDataSet.TaskDependencies);
			}
			else
			{
				this._viewModel.TaskDependenciesTableAdapter.Update(this._viewModel.UserTasksDataSet.TaskDependencies);
			}
			this._viewModel.UserTasksDataSet.TaskDependencies.AcceptChanges();
			this.schedulerStorage1.AppointmentDependencies.EndUpdate();
			if (!fill)
			{
				DataOperationsManager.OnUpdate(UserTasksRefreshType.TaskDependencies);
			}
		}

		/// <summary>
		/// With fill = true, loads the resources table; otherwise saves it. The nav bar is
		/// refreshed in both modes, but only a save broadcasts EmployeeTasks.
		/// </summary>
		public void UpdateOrFillResourcesTable(bool fill = false)
		{
			while (this.schedulerStorage1.IsUpdateLocked || this.schedulerStorage1.Resources.IsUpdateLocked)
			{
				Thread.Sleep(100);
			}
			this.schedulerStorage1.Resources.BeginUpdate();
			if (fill)
			{
				this._viewModel.ResourcesTableAdapter.Fill(this._viewModel.UserTasksDataSet.Resources);
			}
			else
			{
				this._viewModel.ResourcesTableAdapter.Update(this._viewModel.UserTasksDataSet.Resources);
			}
			this._viewModel.UserTasksDataSet.Resources.AcceptChanges();
			this.schedulerStorage1.Resources.EndUpdate();
			this._viewModel.UpdateNavBarData();
			if (!fill)
			{
				DataOperationsManager.OnUpdate(UserTasksRefreshType.EmployeeTasks);
			}
		}

		/// <summary>
		/// Keeps the remembered position in step with the user's drags. It is detached whenever the
		/// code moves the splitter itself.
		/// </summary>
		private void splitContainerControl1_SplitterPositionChanged(object sender, EventArgs e)
		{
			this.LastSplitContainerControlSplitterPosition = this.splitContainerControl1.SplitterPosition;
		}

		/// <summary>
		/// The Gantt view gets the remembered splitter position back, and any other view collapses
		/// the resource pane to 0. The handler is detached during this so that setting 0 does not
		/// overwrite the remembered position.
		/// </summary>
		private void schedulerControl1_ActiveViewChanged(object sender, EventArgs e)
		{
			this.UnsubscribeEvents();
			bool @checked = this.schedulerControl1.ActiveViewType == SchedulerViewType.Gantt;
			try
			{
				this.splitContainerControl1.SplitterPosition = (@checked ? this.LastSplitContainerControlSplitterPosition : 0);
			}
			finally
			{
				this.SubscribeEvents();
			}
		}

		/// <summary>
		/// With exactly one appointment selected, the view model gets the TasksRow behind it.
		/// Otherwise it gets a new UserTask holding the selected time interval and the selected
		/// resource's id, or 0 when no resource is selected.
		/// </summary>
		private void schedulerControl1_SelectionChanged(object sender, EventArgs e)
		{
			if (this.schedulerControl1.SelectedAppointments.Count == 1)
			{
				this._viewModel.SelectedUserTaskInGantt = (UserTasksDataSet.TasksRow)((DataRowView)this.schedulerControl1.SelectedAppointments[0].GetSourceObject(this.schedulerStorage1)).Row;
				return;
			}
			TimeInterval selectedInterval = this.schedulerControl1.SelectedInterval;
			this._viewModel.SelectionUserTaskInGantt = new UserTask
			{
				StartTime = selectedInterval.Start,
				EndTime = selectedInterval.End,
				ResourceId = ((this.schedulerControl1.ActiveView.SelectedResource != DevExpress.XtraScheduler.Internal.Implementations.ResourceBase.Empty) ? System.Convert.ToInt32(this.schedulerControl1.ActiveView.SelectedResource.Id) : 0)
			};
		}

		/// <summary>
		/// Always suppresses the built-in appointment form. An appointment with a positive id is
		/// edited through the view model, and anything else starts a new task. When the edit comes
		/// from the reminders form, a copy of the reminder row is passed as ExtraData, and after
		/// EditUserTask returns its fields are copied back onto the appointment.
		/// </summary>
		private void schedulerControl1_EditAppointmentFormShowing(object sender, AppointmentFormEventArgs e)
		{
			e.Handled = true;
			int appointmentId = 0;
			if (e.Appointment.Id != null)
			{
				appointmentId = (int)e.Appointment.Id;
			}
			if (appointmentId > 0)
			{
				CommandParameter commandParameter = new CommandParameter("selectedTaskReminder");
				UserTasksDataSet.TasksRow tasksRow = null;
				if (this._editAppointmentFromReminder)
				{
					// UserTask.Clone copies the matching reminder row into a new detached row, so
					// the reminder table itself is not changed.
					tasksRow = UserTask.Clone(this._viewModel.UserTasksDataSet.TasksReminders.FirstOrDefault((UserTasksDataSet.TasksRow x) => x.Id == appointmentId), this._viewModel.UserTasksDataSet.TasksReminders.NewTasksRow());
					commandParameter.ExtraData = tasksRow;
				}
				this._viewModel.EditUserTask(commandParameter);
				if (this._editAppointmentFromReminder && tasksRow != null)
				{
					e.Appointment.BeginUpdate();
					e.Appointment.ResourceId = tasksRow.ResourceId;
					e.Appointment.Subject = tasksRow.Subject;
					e.Appointment.Description = tasksRow.Description;
					e.Appointment.Start = tasksRow.StartTime;
					e.Appointment.End = tasksRow.EndTime;
					e.Appointment.AllDay = tasksRow.AllDay;
					e.Appointment.LabelId = tasksRow.Label;
					e.Appointment.Location = tasksRow.Location;
					e.Appointment.PercentComplete = tasksRow.PercentComplete;
					// Custom fields are copied only when the appointment has any, since they exist
					// only through the storage mappings.
					if (e.Appointment.CustomFields != null && e.Appointment.CustomFields.Count > 0)
					{
						e.Appointment.CustomFields["AssignTo"] = tasksRow.AssignTo;
						e.Appointment.CustomFields["FollowUp"] = tasksRow.FollowUp;
						e.Appointment.CustomFields["Priority"] = tasksRow.Priority;
						e.Appointment.CustomFields["CreateUser"] = tasksRow.CreateUser;
						e.Appointment.CustomFields["CreateDate"] = tasksRow.CreateDate;
						e.Appointment.CustomFields["ChangeUser"] = tasksRow.ChangeUser;
						e.Appointment.CustomFields["SyncStamp"] = tasksRow.SyncStamp;
						e.Appointment.CustomFields["HasFiles"] = tasksRow.HasFiles;
						e.Appointment.CustomFields["EstimatedDays"] = tasksRow.EstimatedDays;
					}
					e.Appointment.EndUpdate();
					return;
				}
			}
			else
			{
				this._viewModel.NewUserTask(null);
			}
		}

		/// <summary>
		/// Maps the WPF application theme name to a WinForms skin name, so this control follows the
		/// surrounding theme. Both Office 2013 gray themes map to Office 2010 Silver, and unknown
		/// themes fall back to Office 2010 Blue.
		/// </summary>
		private void ThemeManager_ApplicationThemeChanged(System.Windows.DependencyObject sender, ThemeChangedRoutedEventArgs e)
		{
			switch (ThemeManager.ApplicationThemeName)
			{
			case "Seven":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Seven";
				break;
			case "Office2013LightGray":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2010 Silver";
				break;
			case "Office2013DarkGray":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2010 Silver";
				break;
			case "Office2013":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2013";
				break;
			case "Office2010Silver":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2010 Silver";
				break;
			case "Office2010Blue":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2010 Blue";
				break;
			case "Office2010Black":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2010 Black";
				break;
			case "Office2007Silver":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2007 Silver";
				break;
			case "Office2007Blue":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2007 Blue";
				break;
			case "Office2007Black":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2007 Black";
				break;
			case "MetropolisLight":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Metropolis";
				break;
			case "MetropolisDark":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Metropolis Dark";
				break;
			case "LightGray":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "DevExpress";
				break;
			case "DXStyle":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "DevExpress Style";
				break;
			case "DeepBlue":
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Blue";
				break;
			default:
				this.defaultLookAndFeel1.LookAndFeel.SkinName = "Office 2010 Blue";
				break;
			}
		}

		/// <summary>
		/// Disposing components also disposes the storages, binding sources and look-and-feel
		/// created with that container.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and wiring. The main storage is bound to the tasks, dependencies and
		/// resources tables. The second storage is bound to the reminder tasks and is the only one
		/// with reminders enabled. Both keep CommitIdToDataSource false, so appointment ids are not
		/// written back by the storage. Every view except Gantt is disabled, and UserTasksDataSet
		/// must already exist on _viewModel.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			TimeRuler timeRuler = new TimeRuler();
			TimeRuler timeRuler2 = new TimeRuler();
			this.splitContainerControl1 = new SplitContainerControl();
			this.resourcesTree1 = new ResourcesTree();
			this.colDescription = new ResourceTreeColumn();
			this.schedulerControl1 = new SchedulerControl();
			this.schedulerStorage1 = new SchedulerStorage(this.components);
			this.schedulerStorage2 = new SchedulerStorage(this.components);
			this.taskDependenciesBindingSource = new BindingSource(this.components);
			this.tasksBindingSource = new BindingSource(this.components);
			this.reminderTasksBindingSource = new BindingSource(this.components);
			this.resourcesBindingSource = new BindingSource(this.components);
			this.colDaysPlanned = new ResourceTreeColumn();
			this.colId = new ResourceTreeColumn();
			this.defaultLookAndFeel1 = new DefaultLookAndFeel(this.components);
			((ISupportInitialize)this.splitContainerControl1).BeginInit();
			this.splitContainerControl1.SuspendLayout();
			((ISupportInitialize)this.resourcesTree1).BeginInit();
			((ISupportInitialize)this.schedulerControl1).BeginInit();
			((ISupportInitialize)this.schedulerStorage1).BeginInit();
			((ISupportInitialize)this.schedulerStorage2).BeginInit();
			((ISupportInitialize)this.taskDependenciesBindingSource).BeginInit();
			((ISupportInitialize)this._viewModel.UserTasksDataSet).BeginInit();
			((ISupportInitialize)this.tasksBindingSource).BeginInit();
			((ISupportInitialize)this.reminderTasksBindingSource).BeginInit();
			((ISupportInitialize)this.resourcesBindingSource).BeginInit();
			base.SuspendLayout();
			this.splitContainerControl1.Dock = DockStyle.Fill;
			this.splitContainerControl1.Location = new Point(0, 84);
			this.splitContainerControl1.Name = "splitContainerControl1";
			this.splitContainerControl1.Panel1.Controls.Add(this.resourcesTree1);
			this.splitContainerControl1.Panel1.Text = "Panel1";
			this.splitContainerControl1.Panel2.Controls.Add(this.schedulerControl1);
			this.splitContainerControl1.Panel2.Text = "Panel2";
			this.splitContainerControl1.Size = new Size(788, 306);
			this.splitContainerControl1.SplitterPosition = 223;
			this.splitContainerControl1.TabIndex = 0;
			this.splitContainerControl1.Text = "splitContainerControl1";
			this.splitContainerControl1.SplitterPositionChanged += this.splitContainerControl1_SplitterPositionChanged;
			this.resourcesTree1.Columns.AddRange(new TreeListColumn[]
			{
				this.colDescription,
				this.colDaysPlanned,
				this.colId
			});
			this.resourcesTree1.Dock = DockStyle.Fill;
			this.resourcesTree1.Location = new Point(0, 0);
			this.resourcesTree1.Name = "resourcesTree1";
			this.resourcesTree1.SchedulerControl = this.schedulerControl1;
			this.resourcesTree1.Size = new Size(223, 306);
			this.resourcesTree1.TabIndex = 6;
			this.colDescription.Caption = Utils.Localization.Language.Translate(38918);
			this.colDescription.FieldName = "Description";
			this.colDescription.Name = "colDescription";
			this.colDescription.Visible = true;
			this.colDescription.VisibleIndex = 0;
			this.colDescription.Width = 181;
			this.schedulerControl1.ActiveViewType = DevExpress.XtraScheduler.SchedulerViewType.Gantt;
			this.schedulerControl1.Dock = DockStyle.Fill;
			this.schedulerControl1.GroupType = SchedulerGroupType.Resource;
			this.schedulerControl1.Location = new Point(0, 0);
			this.schedulerControl1.Name = "schedulerControl1";
			this.schedulerControl1.Size = new Size(560, 306);
			this.schedulerControl1.Start = new DateTime(2010, 7, 5, 0, 0, 0, 0);
			this.schedulerControl1.Storage = this.schedulerStorage1;
			this.schedulerControl1.TabIndex = 0;
			this.schedulerControl1.Text = "schedulerControl1";
			timeRuler.TimeZoneId = "RU";
			timeRuler.UseClientTimeZone = false;
			this.schedulerControl1.Views.DayView.TimeRulers.Add(timeRuler);
			this.schedulerControl1.Views.GanttView.CellsAutoHeightOptions.Enabled = true;
			this.schedulerControl1.Views.GanttView.ResourcesPerPage = 9;
			this.schedulerControl1.Views.GanttView.ShowResourceHeaders = false;
			this.schedulerControl1.Views.DayView.Enabled = false;
			this.schedulerControl1.Views.MonthView.Enabled = false;
			this.schedulerControl1.Views.TimelineView.Enabled = false;
			this.schedulerControl1.Views.WeekView.Enabled = false;
			this.schedulerControl1.Views.WorkWeekView.Enabled = false;
			timeRuler2.TimeZoneId = "RU";
			timeRuler2.UseClientTimeZone = false;
			this.schedulerControl1.Views.WorkWeekView.TimeRulers.Add(timeRuler2);
			this.schedulerControl1.ActiveViewChanged += this.schedulerControl1_ActiveViewChanged;
			this.schedulerControl1.EditAppointmentFormShowing += this.schedulerControl1_EditAppointmentFormShowing;
			this.schedulerControl1.SelectionChanged += this.schedulerControl1_SelectionChanged;
			this.schedulerControl1.EditAppointmentDependencyFormShowing += this.schedulerControl1_EditAppointmentDependencyFormShowing;
			this.schedulerControl1.PopupMenuShowing += this.schedulerControl1_PopupMenuShowing;
			this.schedulerControl1.OptionsBehavior.ShowRemindersForm = false;
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("AssignTo", "AssignTo"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("FollowUp", "FollowUp"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("Priority", "Priority"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("CreateUser", "CreateUser"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("CreateDate", "CreateDate"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("ChangeUser", "ChangeUser"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("SyncStamp", "SyncStamp"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("HasFiles", "HasFiles"));
			this.schedulerStorage1.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("EstimatedDays", "EstimatedDays"));
			this.schedulerStorage1.AppointmentDependencies.DataSource = this.taskDependenciesBindingSource;
			this.schedulerStorage1.AppointmentDependencies.Mappings.DependentId = "Dependent";
			this.schedulerStorage1.AppointmentDependencies.Mappings.ParentId = "Parent";
			this.schedulerStorage1.AppointmentDependencies.Mappings.Type = "Type";
			this.schedulerStorage1.Appointments.CommitIdToDataSource = false;
			this.schedulerStorage1.Appointments.DataSource = this.tasksBindingSource;
			this.schedulerStorage1.Appointments.Mappings.AllDay = "AllDay";
			this.schedulerStorage1.Appointments.Mappings.AppointmentId = "Id";
			this.schedulerStorage1.Appointments.Mappings.Description = "Description";
			this.schedulerStorage1.Appointments.Mappings.End = "EndTime";
			this.schedulerStorage1.Appointments.Mappings.Label = "Label";
			this.schedulerStorage1.Appointments.Mappings.Location = "Location";
			this.schedulerStorage1.Appointments.Mappings.PercentComplete = "PercentComplete";
			this.schedulerStorage1.Appointments.Mappings.RecurrenceInfo = "RecurrenceInfo";
			this.schedulerStorage1.Appointments.Mappings.ReminderInfo = "ReminderInfo";
			this.schedulerStorage1.Appointments.Mappings.ResourceId = "ResourceId";
			this.schedulerStorage1.Appointments.Mappings.Start = "StartTime";
			this.schedulerStorage1.Appointments.Mappings.Subject = "Subject";
			this.schedulerStorage1.Appointments.Mappings.Type = "EventType";
			this.schedulerStorage1.Resources.CustomFieldMappings.Add(new ResourceCustomFieldMapping("DaysPlanned", "DaysPlanned"));
			this.schedulerStorage1.Resources.DataSource = this.resourcesBindingSource;
			this.schedulerStorage1.Resources.Mappings.Caption = "Description";
			this.schedulerStorage1.Resources.Mappings.Id = "Id";
			this.schedulerStorage1.Resources.Mappings.ParentId = "ParentId";
			this.schedulerStorage1.AppointmentDependenciesInserted += this.schedulerStorage1_AppointmentDependenciesInserted;
			this.schedulerStorage1.AppointmentDependenciesChanged += this.schedulerStorage1_AppointmentDependenciesChanged;
			this.schedulerStorage1.AppointmentDependenciesDeleted += this.schedulerStorage1_AppointmentDependenciesDeleted;
			this.schedulerStorage1.AppointmentsInserted += this.schedulerStorage1_AppointmentsInserted;
			this.schedulerStorage1.AppointmentInserting += this.schedulerStorage1_AppointmentInserting;
			this.schedulerStorage1.AppointmentsDeleted += this.schedulerStorage1_AppointmentsDeleted;
			this.schedulerStorage1.AppointmentDeleting += this.schedulerStorage1_AppointmentDeleting;
			this.schedulerStorage1.AppointmentsChanged += this.schedulerStorage1_AppointmentsChanged;
			this.schedulerStorage1.AppointmentChanging += this.schedulerStorage1_AppointmentChanging;
			this.schedulerStorage1.AppointmentDependencyInserting += this.schedulerStorage1_AppointmentDependencyInserting;
			this.schedulerStorage1.AppointmentDependencyDeleting += this.schedulerStorage1_AppointmentDependencyDeleting;
			this.schedulerStorage1.EnableReminders = false;
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("AssignTo", "AssignTo"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("FollowUp", "FollowUp"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("Priority", "Priority"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("CreateUser", "CreateUser"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("CreateDate", "CreateDate"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("ChangeUser", "ChangeUser"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("SyncStamp", "SyncStamp"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("HasFiles", "HasFiles"));
			this.schedulerStorage2.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("EstimatedDays", "EstimatedDays"));
			this.schedulerStorage2.AppointmentDependencies.DataSource = this.taskDependenciesBindingSource;
			this.schedulerStorage2.AppointmentDependencies.Mappings.DependentId = "Dependent";
			this.schedulerStorage2.AppointmentDependencies.Mappings.ParentId = "Parent";
			this.schedulerStorage2.AppointmentDependencies.Mappings.Type = "Type";
			this.schedulerStorage2.Appointments.CommitIdToDataSource = false;
			this.schedulerStorage2.Appointments.DataSource = this.reminderTasksBindingSource;
			this.schedulerStorage2.Appointments.Mappings.AllDay = "AllDay";
			this.schedulerStorage2.Appointments.Mappings.AppointmentId = "Id";
			this.schedulerStorage2.Appointments.Mappings.Description = "Description";
			this.schedulerStorage2.Appointments.Mappings.End = "EndTime";
			this.schedulerStorage2.Appointments.Mappings.Label = "Label";
			this.schedulerStorage2.Appointments.Mappings.Location = "Location";
			this.schedulerStorage2.Appointments.Mappings.PercentComplete = "PercentComplete";
			this.schedulerStorage2.Appointments.Mappings.RecurrenceInfo = "RecurrenceInfo";
			this.schedulerStorage2.Appointments.Mappings.ReminderInfo = "ReminderInfo";
			this.schedulerStorage2.Appointments.Mappings.ResourceId = "ResourceId";
			this.schedulerStorage2.Appointments.Mappings.Start = "StartTime";
			this.schedulerStorage2.Appointments.Mappings.Subject = "Subject";
			this.schedulerStorage2.Appointments.Mappings.Type = "EventType";
			this.schedulerStorage2.Resources.CustomFieldMappings.Add(new ResourceCustomFieldMapping("DaysPlanned", "DaysPlanned"));
			this.schedulerStorage2.Resources.DataSource = this.resourcesBindingSource;
			this.schedulerStorage2.Resources.Mappings.Caption = "Description";
			this.schedulerStorage2.Resources.Mappings.Id = "Id";
			this.schedulerStorage2.Resources.Mappings.ParentId = "ParentId";
			this.schedulerStorage2.AppointmentsChanged += this.schedulerStorage2_AppointmentsChanged;
			this.schedulerStorage2.ReminderAlert += this.schedulerStorage2_ReminderAlert;
			this.taskDependenciesBindingSource.DataMember = "UserTaskDependencies";
			this.taskDependenciesBindingSource.DataSource = this._viewModel.UserTasksDataSet;
			this.tasksBindingSource.DataMember = "UserTask";
			this.tasksBindingSource.DataSource = this._viewModel.UserTasksDataSet;
			this.resourcesBindingSource.DataMember = "UserTaskResources";
			this.resourcesBindingSource.DataSource = this._viewModel.UserTasksDataSet;
			this.reminderTasksBindingSource.DataMember = "UserTaskReminders";
			this.reminderTasksBindingSource.DataSource = this._viewModel.UserTasksDataSet;
			this.colDaysPlanned.Caption = Utils.Localization.Language.Translate(38919);
			this.colDaysPlanned.FieldName = "DaysPlanned";
			this.colDaysPlanned.Name = "colDaysPlanned";
			this.colDaysPlanned.Visible = true;
			this.colDaysPlanned.VisibleIndex = 1;
			this.colDaysPlanned.Width = 40;
			this.colId.FieldName = "Id";
			this.colId.Name = "colId";
			this.defaultLookAndFeel1.EnableBonusSkins = true;
			base.AutoScaleMode = AutoScaleMode.Inherit;
			base.Controls.Add(this.splitContainerControl1);
			base.Name = "GanttViewModule";
			base.Size = new Size(788, 390);
			base.Load += this.GanttViewModule_Load;
			((ISupportInitialize)this.splitContainerControl1).EndInit();
			this.splitContainerControl1.ResumeLayout(false);
			((ISupportInitialize)this.resourcesTree1).EndInit();
			((ISupportInitialize)this.schedulerControl1).EndInit();
			((ISupportInitialize)this.schedulerStorage1).EndInit();
			((ISupportInitialize)this.schedulerStorage2).EndInit();
			((ISupportInitialize)this.taskDependenciesBindingSource).EndInit();
			((ISupportInitialize)this._viewModel.UserTasksDataSet).EndInit();
			((ISupportInitialize)this.tasksBindingSource).EndInit();
			((ISupportInitialize)this.reminderTasksBindingSource).EndInit();
			((ISupportInitialize)this.resourcesBindingSource).EndInit();
			base.ResumeLayout(false);
		}

		private SplitContainerControl splitContainerControl1;

		private ResourcesTree resourcesTree1;

		private SchedulerControl schedulerControl1;

		/// <summary>
		/// Main storage behind the Gantt view. Its edit events drive all saving in this control.
		/// </summary>
		private SchedulerStorage schedulerStorage1;

		/// <summary>
		/// Reminder storage. It raises ReminderAlert for the reminder tasks and is not attached to
		/// the scheduler control.
		/// </summary>
		private SchedulerStorage schedulerStorage2;

		private BindingSource taskDependenciesBindingSource;

		private BindingSource tasksBindingSource;

		private BindingSource resourcesBindingSource;

		private BindingSource reminderTasksBindingSource;

		private ResourceTreeColumn colDescription;

		private ResourceTreeColumn colDaysPlanned;

		private ResourceTreeColumn colId;

		/// <summary>
		/// Application-wide WinForms skin, switched by ThemeManager_ApplicationThemeChanged.
		/// </summary>
		private DefaultLookAndFeel defaultLookAndFeel1;
	}
}
