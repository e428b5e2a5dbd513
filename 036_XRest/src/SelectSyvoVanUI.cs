/*
 * Shows a modal window listing the terminal's reports, skipping hidden ones and any whose
 * Parameters contain "FCONTA". OK raises ReportSelected with the selected report's Id as a string
 * and then closes the window. Cancel or closing the window destroys both this window and the
 * parent passed to the constructor. If anything fails while OK is handled, an error message is
 * shown and the window stays open.
 */
using System;
using Gtk;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Linq;
using RalnoRa;

namespace XRest
{
	public class SelectSyvoVanUI : Gtk.Window
	{
		/// <summary>
		/// Subscribers receive the report Id already converted to a string.
		/// </summary>
		public delegate void OnReportSelected(string id);
		public event OnReportSelected ReportSelected;

		/// <summary>
		/// Used as the owner of the error dialog and destroyed together with this window on cancel
		/// or close.
		/// </summary>
		private Gtk.Window _parentWindow;

		/// <summary>
		/// Scaled once when the object is created and reused for the window, the background and
		/// vbox4.
		/// </summary>
		private int windowWidth = ViewUtils.scale(500);
		private int windowHeight = ViewUtils.scaleHeight(400);

		DataGridList<ReportBE> reportsDataGridList;

		private Gtk.VBox vbox4;
		private Gtk.HBox hbox3;
		private XDctrButtonWT btnOK;
		private XDctrButtonWT btnCancel;

        public SelectSyvoVanUI(Gtk.Window window) : 
                base(WindowType.Toplevel)
        {
            this.Name = "XRest.SelectSyvoVanUI";
            this.WindowPosition = WindowPosition.CenterAlways;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Decorated = false;
            this.Parent = window;

            _parentWindow = window;
            this.TransientFor = _parentWindow;
            this.Modal = true;

            MyBuild();

            this.DeleteEvent += OnDeleteEvent;
        }

		private void MyBuild()
		{
			this.WidthRequest = windowWidth;
			this.HeightRequest = windowHeight;

			var _fixed1 = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(_fixed1, windowWidth, windowHeight);
			this.Add(_fixed1);

			vbox4 = new Gtk.VBox(false, 6);
			vbox4.Name = "vbox4";
			vbox4.WidthRequest = windowWidth;
			vbox4.HeightRequest = windowHeight;
			vbox4.BorderWidth = ((global::System.UInt32)(10));
			_fixed1.Put(vbox4, 0, 0);

			// The grid starts empty and is filled below only when the query returns at least one
			// report.
			reportsDataGridList = new DataGridList<RalnoRa.Entities.ReportBE>(
                new List<RalnoRa.Entities.ReportBE>(),
                new string[] { "Id,Id", Language.Translate(103) + ",Name" });

			reportsDataGridList.SetTextMargin(40);
			reportsDataGridList.SetTextFont("Bold 15");

			this.vbox4.PackStart(reportsDataGridList, true, true, 0);

			// ReportBE entries must be Visible and have no "FCONTA" in Parameters to be listed.
			var listReports = new ReportProvider().GetAll(IniFile.Terminal).Where(o => o.Visible && !o.Parameters.Contains("FCONTA")
													).ToList<ReportBE>();

			// With no reports, the grid stays empty and pressing OK ends in the error path.
			if (listReports != null && listReports.Count > 0) {
				reportsDataGridList.ModifyList (listReports);
			}

			hbox3 = new Gtk.HBox();
			hbox3.Name = "hbox3";
			hbox3.Spacing = 6;
			hbox3.HeightRequest = ViewUtils.scale (40);
			vbox4.PackStart(hbox3, false, false, 0);

			hbox3.PackStart (new Fixed (), true, true, 0);

			btnOK = new XDctrButtonWT (ButtonType.Ok);
			btnOK.CanFocus = true;
			btnOK.Name = "button1980";
			hbox3.PackEnd (btnOK, false, false, 0);

			btnCancel = new XDctrButtonWT (ButtonType.Exit);
			btnCancel.CanFocus = true;
			btnCancel.Name = "button1981";
			hbox3.PackEnd (btnCancel, false, false, 0);


			this.ShowAll();

            // Click handlers are attached after ShowAll, once the whole layout exists.
            btnOK.Clicked += OnButtonOkClicked;
		    btnCancel.Clicked += OnButtonCancelClicked;
	   }
		
		#region Events
		/// <summary>
		/// Also destroys the parent window, so cancelling closes the caller's window as well.
		/// </summary>
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			this.Destroy ();
			_parentWindow.Destroy ();
		}

		/// <summary>
		/// Any exception is caught, including the NullReferenceException raised when ReportSelected
		/// has no subscribers, so this window then stays open.
		/// </summary>
		protected void OnButtonOkClicked(object sender)
		{
            try
            {
                this.ReportSelected(reportsDataGridList.GetSelectedDocument().Id.ToString());
                this.Destroy();
            }
            catch (Exception)
            {
                MessageDG.ShowError(_parentWindow, Constant.ApplicationName, Language.Translate(12020));
            }
        }

		protected void OnButtonCancelClicked(object sender)
		{
			// Passes nulls because OnDeleteEvent never reads its arguments.
			OnDeleteEvent (null, null);
		}
		#endregion


	}
}
