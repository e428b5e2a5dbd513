/*
 * Lets the user browse tax-update tasks, add, edit or delete them, and pick one pending task.
 * Tasks come from AppTaskProvider, sorted newest execution date first. By default only future
 * tasks that are not yet executed are listed; the checkbox switches to the full list. New and edit
 * open child windows and reload the list when those windows are destroyed. The window closes
 * itself on Ok or Exit, leaving LastTask set to the picked task or Canceled set to true.
 */
using RalnoRa.Utils;
using Gtk;
using System;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Data;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class AppTaskUI : Window
	{
		private Gtk.Window _parentWindow;
		private Fixed fix;
		private VBox mainVBox;
		private Label labelTitle;
		/// <summary>
		/// Grid rows come from DocumentList; LoadList rewrites that list and calls ReConnectData to
		/// refresh the display.
		/// </summary>
		private DataGridList<UpdateItemsTaxesTask> dataGridList;
		private CheckButton chkShowAllTasks;
		private XDctrButtonWT buttonNew;
		private XDctrButtonWT buttonEdit;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonOk;
		private XDctrButtonWT buttonExit;
		private AppTaskProvider _appTaskProvider;

		private int formWidth = ViewUtils.scale(600);
		private int formHeight = ViewUtils.scaleHeight(400);

		public bool Canceled = false;
		public UpdateItemsTaxesTask LastTask;

		public AppTaskUI(Window parent) : base(WindowType.Toplevel)
		{
			_parentWindow = parent;
			_appTaskProvider = new AppTaskProvider();
			MyBuild();
		}

		public void MyBuild()
		{
			this.Name = "XRest.AppTaskUI";
			this.Title = Language.Translate(43371);
			this.TypeHint = Gdk.WindowTypeHint.Utility;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.Modal = true;
			this.Decorated = false;
			this.BorderWidth = 3;
			this.Resizable = false;
			this.AllowGrow = false;
			this.TransientFor = _parentWindow;
			SetSizeRequest(formWidth, formHeight);

			fix = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
			Add(fix);

			mainVBox = new VBox();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)(ViewUtils.scaleHeight(15));
			mainVBox.HeightRequest = formHeight;
			mainVBox.WidthRequest = formWidth;

			labelTitle = new Label(Language.Translate(43371));
			SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(labelTitle, false, true, 6);

			List<string> gridColumns = new List<string>();
			gridColumns.Add(Language.Translate(70) + ",Description,left,150");
			gridColumns.Add(Language.Translate(38827) + ",ExecutionDateHolder,left,150");
			gridColumns.Add(Language.Translate(40001) + ",StatusHolder,left,100");
			gridColumns.Add(Language.Translate(43374) + ",NotifyHolder,left,30");

			dataGridList = new DataGridList<UpdateItemsTaxesTask>(new List<UpdateItemsTaxesTask>(), gridColumns.ToArray());
			dataGridList.MultiSelect = false;
			mainVBox.PackStart((Widget)dataGridList, true, true, 6);
			LoadList();

			chkShowAllTasks = new CheckButton(Language.Translate(43377));
			chkShowAllTasks.Toggled += OnCheckShowAllToggle;
			// Children[0] is the check button's label, cast so the font colour helper can be
			// applied to it.
			SkinUtilsUI.Font.SetLabelFontColor((Label)chkShowAllTasks.Children[0]);
			mainVBox.PackStart(chkShowAllTasks, false, false, 6);

			HBox buttonsContainer = new HBox();

			buttonNew = new XDctrButtonWT(ButtonType.New);
			buttonNew.Clicked += OnButtonNewClicked;
			buttonsContainer.PackStart(buttonNew, false, false, 6);

			buttonEdit = new XDctrButtonWT(ButtonType.Edit);
			buttonEdit.Clicked += OnButtonEditClicked;
			buttonsContainer.PackStart(buttonEdit, false, false, 6);

			buttonsContainer.PackStart(new Fixed(), true, false, 6);

			buttonDelete = new XDctrButtonWT(ButtonType.Delete);
			buttonDelete.Clicked += OnButtonDelete;
			buttonsContainer.PackStart(buttonDelete, false, false, 6);

			buttonExit = new XDctrButtonWT(ButtonType.Exit);
			buttonExit.Clicked += OnButtonExitClicked;
			buttonsContainer.PackStart(buttonExit, false, false, 6);

			buttonOk = new XDctrButtonWT(ButtonType.Ok);
			buttonOk.Clicked += OnButtonOkClicked;
			buttonsContainer.PackStart(buttonOk, false, false, 6);

			mainVBox.PackStart(buttonsContainer, false, false, 6);

			fix.Put(mainVBox, 0, 0);
		}

		private void OnCheckShowAllToggle(object sender, EventArgs e)
		{
			if (chkShowAllTasks.Active)
			{
				LoadList(true);
			}
			else
			{
				LoadList(false);
			}
		}

		public void LoadList(bool showAll = false)
		{
			try
			{
				// The list is cleared before the query, so if loading throws, DocumentList is left
				// empty or only partly filled.
				dataGridList.DocumentList.Clear();
				// For example, a not-executed task due yesterday and an executed task due tomorrow
				// are both left out unless showAll is true.
				var orderedList = _appTaskProvider.GetUpdateItemsTaxesTasks().OrderByDescending(o => o.ExecutionDate).ToList();

				for (int i = 0; i < orderedList.Count; i++)
				{
					// Only shows pending tasks or if present if the show all checkbox is active
					if ((orderedList[i].ExecutionDate >= DateTime.Now && orderedList[i].Status == AppTaskStatus.NotExecuted) || showAll)
						dataGridList.DocumentList.Add(orderedList[i]);
				}
				dataGridList.ReConnectData();
			}
			catch (Exception)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(43378));
			}
		}

		public void GridSelect(Guid guid)
		{
			// A linear search selects the first row whose TaskGuid matches and scrolls to it; with
			// no match the selection is left as it was.
			for (int i = 0; i < dataGridList.DocumentList.Count; i++)
				if (dataGridList.DocumentList[i].TaskGuid == guid)
				{
					dataGridList.SelectedRow = i;
					dataGridList.EnsureSelectionVisible();
					break;
				}
		}

		private void OnButtonOkClicked(XDctrButtonWT button)
		{
			LastTask = dataGridList.GetSelectedDocument();
			// Only a not-executed task may be returned. Anything else clears LastTask, so a
			// rejected row is never handed back, and the window stays open.
			if (LastTask == null || LastTask.Status != AppTaskStatus.NotExecuted)
			{
				LastTask = null;
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43380));
			}
			else if (LastTask != null)
			{
				this.Destroy();
			}
		}

		private void OnButtonExitClicked(XDctrButtonWT button)
		{
			// Setting Canceled lets the opener tell Exit apart from a window closed after a valid
			// pick.
			Canceled = true;
			LastTask = null;
			this.Destroy();
		}

		private void OnButtonDelete(XDctrButtonWT button)
		{
			UpdateItemsTaxesTask selected = dataGridList.GetSelectedDocument();
            if (selected == null) { return; }

			MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(43386));
			if (response == MessageDG.MessageResponse.No) return;

			try
			{
				// The task is deleted before its temporary tax codes. If the first call throws,
				// the second is skipped, and the error is logged and shown.
				_appTaskProvider.Delete(selected.TaskGuid.ToString());
				new ItemTempTaxCodesProvider().DeleteAllFromTask(selected.TaskGuid);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(43388));
			}

			// The reload keeps the current checkbox filter and runs whether or not the delete
			// succeeded.
			LoadList(chkShowAllTasks.Active);
		}

		private void OnButtonNewClicked(XDctrButtonWT button)
		{
			UpdateItemsTaxesTaskUI newTaskDlg = new UpdateItemsTaxesTaskUI(this);
			// The list is reloaded and the new row selected only when the new-task window closes
			// without being canceled; the row is found by the Guid that window reports.
			newTaskDlg.Destroyed += (object sender, EventArgs e) =>
			{
				UpdateItemsTaxesTaskUI sen = sender as UpdateItemsTaxesTaskUI;
				if (sen != null && !sen.Canceled)
				{
					LoadList(chkShowAllTasks.Active);
					this.GridSelect(sen.LastGuid);
				}
			};
			newTaskDlg.ShowAll();
		}

		private void OnButtonEditClicked(XDctrButtonWT button)
		{
			UpdateItemsTaxesTask task = dataGridList.GetSelectedDocument();
            if (task == null) { return; }

			// The third argument is true only for tasks that are not yet executed.
			EditItemsTaxesTaskUI newTaskDlg = new EditItemsTaxesTaskUI(this, task, task.Status == AppTaskStatus.NotExecuted);
			newTaskDlg.Destroyed += (object a, EventArgs b) =>
			{
				// The list is reloaded on every close of the edit window, whether or not anything
				// changed.
				LoadList(chkShowAllTasks.Active);
			};
			newTaskDlg.ShowAll();
		}
	}
}
