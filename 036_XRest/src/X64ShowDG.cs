/*
 * Shows the stored X64 connection records in a grid inside an undecorated, modal window centered
 * over its parent. It lets the operator clear the whole table, delete one record or mark one
 * record as logged out. The constructor builds the widgets, wires the handlers and loads the rows
 * once through BuildDataGrid before ShowAll. Row selection drives the buttons: delete and logout
 * start insensitive, and OnDataGridCursorChangedHandler enables them. Each action catches its own
 * exceptions and writes the message to Log.
 */
using System;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest {
	public class X64ShowDG : Window {
		Gtk.VBox vbox;
		HButtonBox hButtonBox;
		DataGridList<RalnoRa.Entities.X64ConnectionBE> dataGridList;
		Fixed backGroudFixed;
		XDctrButtonWT logoutBt;
		XDctrButtonWT deleteLineBt;

		public X64ShowDG(Window parent) : base(WindowType.Toplevel) {
			Modal = true;
			Parent = parent;
			Decorated = false;
			TypeHint = Gdk.WindowTypeHint.Dock;
			TransientFor = parent;
			WindowPosition = WindowPosition.CenterAlways;
			DefaultWidth = 400;
			DefaultHeight = 300;

			vbox = new Gtk.VBox();
			hButtonBox = new HButtonBox();

			Label title = new Label(Language.Translate(12353));//title
			SkinUtilsUI.Font.SetLabelFont(title, true, SkinUtilsUI.Font.FontSize.H1);
			XDctrButtonWT cleanBt = new XDctrButtonWT(ButtonType.Clean);
			cleanBt.Text = Language.Translate(10751);//Limpar
			cleanBt.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(45));
			cleanBt.Clicked += delegate {
				Clean();
			};

			logoutBt = new XDctrButtonWT(ButtonType.Back);
			logoutBt.Text = Language.Translate(12351);
			logoutBt.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(45));
			// Stays disabled until the cursor handler sees a selected row whose IsLogged is true.
			logoutBt.Sensitive = false;
			logoutBt.Clicked += LogoutUser;
			deleteLineBt = new XDctrButtonWT(ButtonType.Delete);
			deleteLineBt.Text = Language.Translate(12103);
			deleteLineBt.SetSizeRequest(ViewUtils.scale(105), ViewUtils.scaleHeight(45));
			deleteLineBt.Sensitive = false;
			deleteLineBt.Clicked += OnDeleteLineClicked;
			XDctrButtonWT closeBt = new XDctrButtonWT(ButtonType.Cancel);
			closeBt.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(45));
			closeBt.Clicked += delegate {
				Destroy();
			};

			hButtonBox.Add(cleanBt);
			hButtonBox.Add(deleteLineBt);
			hButtonBox.Add(logoutBt);
			hButtonBox.Add(closeBt);

			// Each column spec joins four values with commas: the translated header, the
			// X64ConnectionBE field, the alignment and the scaled width. The grid starts from an
			// empty list that BuildDataGrid replaces.
			dataGridList = new DataGridList<RalnoRa.Entities.X64ConnectionBE>(new System.Collections.Generic.List<RalnoRa.Entities.X64ConnectionBE>(),
				new string[]
					{
						Language.Translate(10531)+",IDX64,left,"+ViewUtils.scale(100).ToString(),
						Language.Translate(10325)+",IDSalesMan,left,"+ViewUtils.scale(100).ToString(),
						Language.Translate(103)+",Name,left,"+ViewUtils.scale(160).ToString(),
						Language.Translate(12352)+",Logged,right,"+ViewUtils.scale(100).ToString()
					});
			dataGridList.WidthRequest = ViewUtils.scale(470);
			dataGridList.HeightRequest = ViewUtils.scaleHeight(280);
			dataGridList.TreeView.CursorChanged += OnDataGridCursorChangedHandler;
			vbox.PackStart(title, false, false, 10);
			vbox.PackStart(dataGridList, true, true, 10);
			vbox.PackStart(hButtonBox, false, false, 5);
			vbox.BorderWidth = 10;

			backGroudFixed = new Fixed();
			// The 500 by 444 scaled background leaves room around the 470-wide grid and the
			// 10-pixel vbox border on each side.
			SkinUtilsUI.Background.SetFixedBackgroundColor(backGroudFixed, ViewUtils.scale(500), ViewUtils.scaleHeight(444));
			backGroudFixed.Add(vbox);
			Add(backGroudFixed);

			BuildDataGrid();

			ShowAll();
		}

		/// <summary>
		/// Build  datagrid.
		/// </summary>
		private void BuildDataGrid() {
			try {
				// If loading fails, the message is logged and the grid keeps the empty list passed
				// in the constructor.
				var list = new X64ConnectionProvider().GetAll();

				dataGridList.ModifyList(list);
			} catch (Exception e) {

				Log.Write(e.Message);
			}
		}

		/// <summary>
		/// Clean database
		/// </summary>
		private void Clean() {
			try {
				// Nothing changes unless the operator answers Yes.
				if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(12353)) == MessageDG.MessageResponse.Yes) {
					var list = new System.Collections.Generic.List<RalnoRa.Entities.X64ConnectionBE>();

					// The grid is emptied first, and then every row of the X64Conections table is
					// removed. An exception from either step is logged and reported to the
					// operator in an info dialog.
					dataGridList.ModifyList(list);

					string sqlCommand = "Delete From X64Conections;";
					Db.CurrentDatabase.ExecuteCommand(sqlCommand);
				}
			} catch (Exception e) {

				Log.Write(e.Message);

				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(12358));
			}
		}

		/// <summary>
		/// Enables the delete line button when a row is selected, and the logout button when its user is logged in.
		/// </summary>
		void OnDataGridCursorChangedHandler(object sender, EventArgs e) {
			try {
				// If this line throws, the exception is logged before deleteLineBt is reached, so
				// both buttons keep their previous state.
				if (dataGridList.GetSelectedDocument().IsLogged) {
					logoutBt.Sensitive = true;
				} else {
					logoutBt.Sensitive = false;
				}
				deleteLineBt.Sensitive = true;
			} catch (Exception ex) {

				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Logs out the user of the selected line.
		/// </summary>
		void LogoutUser(object sender) {
			try {
				var x64 = dataGridList.GetSelectedDocument();

				// Clears the flag on the selected entity. The selection is then read again and
				// passed to the provider's Update, and ReConnectData refreshes the grid so the
				// Logged column shows the change.
				x64.IsLogged = false;
				RalnoRa.Entities.X64ConnectionBE modifiedX64 = dataGridList.GetSelectedDocument();

				new X64ConnectionProvider().Update(modifiedX64);

				dataGridList.ReConnectData();
			} catch (Exception ex) {

				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Deletes the selected line.
		/// </summary>
		void OnDeleteLineClicked(object sender) {
			try {
				var x64 = dataGridList.GetSelectedDocument();

				// The record is deleted through the provider before it is removed from
				// DocumentList, so if Delete throws, the row stays in the grid. ReConnectData then
				// refreshes the grid.
				new X64ConnectionProvider().Delete(x64);
				dataGridList.DocumentList.Remove(x64);

				dataGridList.ReConnectData();
			} catch (Exception ex) {

				Log.Write(ex.Message);
			}
		}
	}
}
