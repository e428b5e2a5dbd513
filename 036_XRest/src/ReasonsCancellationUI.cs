/*
 * Dialog over the stored cancellation reasons, which are loaded through
 * ReasonsCancellationProvider into a two-column grid, working in one of two modes chosen by
 * showButtons. With showButtons true it is an editor: a row is loaded into the Id and description
 * entries by activation or Edit, Save inserts or updates, Delete removes, and OK saves any pending
 * edit, reloads MainWindow's global list and notifies terminals. With showButtons false the
 * entries and edit buttons are hidden, and OK, enabled once the grid cursor moves, returns the
 * selected row in ReasonBE with an Accept response.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

namespace XRest
{
	public class ReasonsCancellationUI : Dialog
	{
		VBox vboxBase;
		VBox scrollVbox;

		XDctrButtonWT buttonEdit;
		XDctrButtonWT buttonDelete;
		XDctrButtonWT buttonOk;
		XDctrButtonWT buttonSave;
		XDctrButtonWT buttonCancel;
		XDctrButtonWT keyboardButton;

		Label labelId;
		Label labelDescription;
		Entry entryId;
		Entry entryDescription;

		/// <summary>
		/// Latest result of GetAll, refreshed by ReloadGrid after every save or delete.
		/// </summary>
		List<ReasonsCancellationBE> ListReasonsCancellation;
		DataGridList<RalnoRa.Entities.ReasonsCancellationBE> DataGrid;

		/// <summary>
		/// True from the moment a row is loaded into the entries until ActionSave runs. It decides
		/// whether OK in editor mode saves first.
		/// </summary>
		bool EditControl;

		//control internal se la dialog deve mostrar i bottoni o no, utilizzato nel pannello per discordare la visualizzazione dei bottoni
		bool ShowButtons = false;

		Gtk.Window parent;

		/// <summary>
		/// Holds the row picked in selection mode, or the record built from the entries by GetData
		/// in editor mode.
		/// </summary>
		public ReasonsCancellationBE ReasonBE { get; set; }

		public ReasonsCancellationUI(bool showButtons, string title, Window parent, DialogFlags flags,
									 params object[] button_data) : base(title, parent, flags, button_data)
		{
			ShowButtons = showButtons;

			MyBuild();
			DeleteEvent += OnDeleteEvent;
			TransientFor = parent;

			this.parent = parent;

			// ShowAll must come before HideComponents, otherwise it would make the hidden
			// selection-mode widgets visible again.
			ShowAll();
			HideComponents();
		}

		void MyBuild()
		{
			Name = "XRest.ReasonsCancellationDG";
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = Gtk.WindowPosition.CenterOnParent;
			Modal = true;
			Decorated = false;

			this.WidthRequest = ViewUtils.scale(600);
			this.HeightRequest = ViewUtils.scaleHeight(500);
			this.VBox.WidthRequest = ViewUtils.scale(600);
			this.VBox.HeightRequest = ViewUtils.scaleHeight(500);

			HBox hboxButtons = new HBox();
			Fixed fix = new Fixed();

			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(600), ViewUtils.scaleHeight(500));

			VBox.Add(fix);

			vboxBase = new VBox();
			vboxBase.Name = "vboxBase";
			vboxBase.Spacing = 6;
			vboxBase.BorderWidth = (uint) ViewUtils.scaleHeight(15);
			vboxBase.HeightRequest = ViewUtils.scaleHeight(500);
			vboxBase.WidthRequest = ViewUtils.scale(600);

			HBox hbox2 = new HBox();

			labelId = new Label(Language.Translate(12330));
			SkinUtilsUI.Font.SetLabelFont(labelId);
			labelDescription = new Label(Language.Translate(70));
			SkinUtilsUI.Font.SetLabelFont(labelDescription);
			entryId = new Entry();
			entryDescription = new Entry();

			// The Id entry cannot be typed into and is filled only by SetData, so GetData sees
			// either an empty string or a stored Id.
			entryId.Sensitive = false;
			entryId.SetSizeRequest(35, 30);
			entryDescription.HeightRequest = 30;


			keyboardButton = new XDctrButtonWT(ButtonType.Editor);
			keyboardButton.SetSizeRequest(40, 30);

			keyboardButton.Clicked += (a) =>
			{
				new KeyboardWT(this, ref entryDescription, false, true);
			};


			hbox2.PackEnd(keyboardButton, false, false, 0);
			hbox2.PackStart(labelId, false, false, 3);
			hbox2.PackStart(entryId, false, false, 3);
			hbox2.PackStart(labelDescription, false, false, 3);
			hbox2.PackStart(entryDescription, true, true, 3);

			Title = Language.Translate(12297);

			vboxBase.PackStart(hbox2, false, false, 2);

			buttonSave = new XDctrButtonWT(ButtonType.Save);
			buttonSave.HeightRequest = 45;
			buttonSave.CanDefault = true;
			buttonSave.CanFocus = true;
			buttonSave.Name = "buttonSave";

			// The OK button's type differs by mode, but it keeps the same handler, whose branch is
			// decided by ShowButtons.
			if (!ShowButtons)
			{
				buttonOk = new XDctrButtonWT(ButtonType.Ok);
			}
			else
			{
				buttonOk = new XDctrButtonWT(ButtonType.Selection);
			}

			buttonOk.HeightRequest = 45;
			buttonOk.CanFocus = true;
			buttonOk.Name = "buttonOk";
			buttonOk.BorderWidth = 5;

			buttonDelete = new XDctrButtonWT(ButtonType.Delete);
			buttonDelete.CanFocus = true;
			buttonDelete.Name = "buttonDelete";

			buttonEdit = new XDctrButtonWT(ButtonType.Edit);
			buttonEdit.HeightRequest = 45;
			buttonEdit.CanDefault = true;
			buttonEdit.CanFocus = true;
			buttonEdit.Name = "buttonEdit";

			buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
			buttonCancel.HeightRequest = 45;
			buttonCancel.CanDefault = true;
			buttonCancel.CanFocus = true;
			buttonCancel.Name = "buttonCancel";

			scrollVbox = new VBox();

			CreateComponents();

			vboxBase.PackStart(scrollVbox, true, true, 5);

			// In editor mode Cancel is never packed, so leaving goes through OK or the window's
			// delete event.
			if (ShowButtons)
			{
				hboxButtons.PackEnd(buttonSave, false, false, 2);
				hboxButtons.PackEnd(buttonOk, false, false, 2);
				hboxButtons.PackEnd(buttonDelete, false, false, 2);
				hboxButtons.PackEnd(buttonEdit, false, false, 2);

				vboxBase.PackEnd(hboxButtons, false, false, 5);
			}
			else
			{
				// The empty expanding Fixed pushes Cancel and OK to the right end of the row.
				Fixed buttonbox = new Fixed();

				hboxButtons.PackStart(buttonbox, true, true, 6);
				hboxButtons.PackStart(buttonCancel, false, false, 6);
				hboxButtons.PackStart(buttonOk, false, false, 6);

				vboxBase.PackStart(hboxButtons, true, true, 5);
			}

			fix.Put(vboxBase, 0, 0);

			buttonEdit.Clicked += OnButtonEditClicked;
			buttonDelete.Clicked += OnButtonDeleteClicked;
			buttonOk.Clicked += OnButtonOkClicked;
			buttonSave.Clicked += OnButtonSaveClicked;
			buttonCancel.Clicked += OnButtonCancelClicked;
		}

		protected void OnButtonCancelClicked(XDctrButtonWT button)
		{
			Respond(ResponseType.Close);
			this.Destroy();
		}

		protected void OnDeleteEvent(object o, Gtk.DeleteEventArgs args)
		{
			this.Destroy();
		}

		private void CreateComponents()
		{
			// A null result leaves the grid empty instead of failing.
			ListReasonsCancellation = new ReasonsCancellationProvider().GetAll();

			if (ShowButtons)
			{
				// The column specs differ between modes only in their trailing numbers, which
				// widens the description column in selection mode.
				DataGrid = new DataGridList<RalnoRa.Entities.ReasonsCancellationBE>(new List<RalnoRa.Entities.ReasonsCancellationBE>(),
					Language.Translate(12330) + ",Id,Left,80", Language.Translate(70) + ",Description,left,300");
			}
			else
			{
				DataGrid = new DataGridList<RalnoRa.Entities.ReasonsCancellationBE>(new List<RalnoRa.Entities.ReasonsCancellationBE>(),
					Language.Translate(12330) + ",Id,Left,50", Language.Translate(70) + ",Description,left,450");
			}

			DataGrid.WidthRequest = ViewUtils.scale(500);
			DataGrid.HeightRequest = ViewUtils.scaleHeight(350);
			DataGrid.HeadersVisible = true;
			DataGrid.SetTextMargin(30);
			DataGrid.SetTextFont("Sans " + ViewUtils.scaleHeight(10));
			DataGrid.SetScrollBarPolicy(Gtk.PolicyType.Never, Gtk.PolicyType.Always);
			// Enables OK in selection mode as soon as a row gets the cursor, undoing the disabled
			// state set in HideComponents.
			DataGrid.TreeView.CursorChanged += (object sender, EventArgs e) =>
			{
				if (!ShowButtons)
				{
					buttonOk.Sensitive = true;
				}
			};
			DataGrid.RowActivated += DataGrid_RowActivated;

			if (ListReasonsCancellation != null)
				DataGrid.ModifyList(ListReasonsCancellation);

			scrollVbox.PackStart(DataGrid, true, true, 0);

			ShowAll();
		}

		private void HideComponents()
		{
			if (!ShowButtons)
			{
				buttonEdit.Visible = false;
				buttonDelete.Visible = false;
				buttonSave.Visible = false;
				labelId.Visible = false;
				labelDescription.Visible = false;
				entryId.Visible = false;
				entryDescription.Visible = false;
				buttonOk.Sensitive = false;
				keyboardButton.Visible = false;
			}
		}

		private void GetData()
		{
			ReasonBE = new ReasonsCancellationBE();
			// An empty Id entry yields 0, which ActionSave treats as a new record.
			ReasonBE.Id = string.IsNullOrEmpty(entryId.Text) ? 0 : Convert.ToInt32(entryId.Text);
			ReasonBE.Description = entryDescription.Text;
		}

		private void SetData(ReasonsCancellationBE reason)
		{
			if (reason != null)
			{
				// An Id of 0 is shown as empty, so saving it again goes down the insert path.
				entryId.Text = (reason.Id == 0) ? "" : reason.Id.ToString();
				entryDescription.Text = reason.Description;
			}
			else
			{
				entryId.Text = "";
				entryDescription.Text = "";
			}
		}

		private void ReloadGrid()
		{
			// Clears both entries first, so any half-typed edit is discarded on reload.
			SetData(null);

			ListReasonsCancellation = new ReasonsCancellationProvider().GetAll();

			if (ListReasonsCancellation != null)
			{
				DataGrid.ModifyList(ListReasonsCancellation);
			}
		}

		protected void OnButtonSaveClicked(XDctrButtonWT sender)
		{
			ActionSave();
		}

		protected void ActionSave()
		{
			GetData();

			ReasonsCancellationProvider rp = new ReasonsCancellationProvider();

			// Id 0 with a non-blank description inserts. Any Id with a blank description only
			// refocuses the description entry. A non-zero Id with text updates. For example, Id ""
			// with "Late" inserts, while Id 7 with "" writes nothing.
			if (ReasonBE.Id == 0 && !(ReasonBE.Description.Trim() == ""))
			{
				rp.Insert(ReasonBE);
			}
			else if (ReasonBE.Id == 0 && ReasonBE.Description.Trim() == "")
			{
				this.entryDescription.GrabFocus();
			}
			else if (ReasonBE.Id != 0 && ReasonBE.Description.Trim() == "")
			{
				this.entryDescription.GrabFocus();
			}
			else
			{
				rp.Update(ReasonBE);
			}

			// Reloads and clears the entries on every branch, including the blank-description
			// branches where nothing was written.
			ReloadGrid();

			// Reset here so that a later OK only closes, unless another row is loaded first.
			EditControl = false;
		}

		private void DataGrid_RowActivated(object o, RowActivatedArgs args)
		{
			SetData(DataGrid.GetSelectedDocument());
			EditControl = true;
		}

		protected void OnButtonEditClicked(XDctrButtonWT sender)
		{
			SetData(DataGrid.GetSelectedDocument());
			EditControl = true;
		}

		protected void OnButtonDeleteClicked(XDctrButtonWT sender)
		{
			if (DataGrid.GetSelectedDocument() != null)
			{
				ReasonsCancellationProvider rp = new ReasonsCancellationProvider();

				// Deletion goes ahead only when VerifyDocumentsDeleted returns true for the row's
				// Id. Otherwise an info message is shown over the parent window and nothing
				// changes.
				if (rp.VerifyDocumentsDeleted(DataGrid.GetSelectedDocument().Id))
				{
					rp.Delete(DataGrid.GetSelectedDocument());
					ReloadGrid();
				}
				else
				{
					MessageDG.ShowInfo(parent, Constant.ApplicationName, Language.Translate(12287));
				}
			}
		}

		protected void OnButtonOkClicked(XDctrButtonWT sender)
		{
			var terminalProvider = new TerminalProvider();
			// Editor mode always closes, reloads MainWindow's global reason list and notifies
			// terminals of the configuration change. It saves first only when EditControl is set.
			if (ShowButtons && !EditControl)
			{
				Respond(ResponseType.Close);
				MainWindow.LoadGlobalListReasonsCancellation();
				terminalProvider.NotifyTerminals_Configuration();
				OnDeleteEvent(this, null);
			}
			else if(ShowButtons && EditControl)
			{
				ActionSave();
				Respond(ResponseType.Close);
				MainWindow.LoadGlobalListReasonsCancellation();
				terminalProvider.NotifyTerminals_Configuration();
				OnDeleteEvent(this, null);
			}
			else
			{
				// In selection mode, OK with no selected row does nothing and the dialog stays
				// open.
				if (DataGrid.GetSelectedDocument() != null)
				{
					ReasonBE = DataGrid.GetSelectedDocument();
					Respond(ResponseType.Accept);
					OnDeleteEvent(this, null);
				}
			}
		}
	}
}
