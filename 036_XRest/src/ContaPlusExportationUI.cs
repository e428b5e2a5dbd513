/*
 * A modal, undecorated dialog that asks for a start date, an end date and a checkbox, then runs an
 * export of the documents between those dates through ContaPlusExportationManager. The constructor
 * builds the whole layout and wires both buttons. The process handler reads the calendars and the
 * checkbox only when it is clicked. Success or failure is reported in a message box, and the
 * dialog stays open either way. Cancel simply destroys the window.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest {
	public class ContaPlusExportationUI : Gtk.Window {
		
		#region Attributes
		/// <summary>
		/// Scaled size shared by the window request, the background fill and the main VBox, so all
		/// three cover the same area.
		/// </summary>
		int width = ViewUtils.scale(300);
		int height = ViewUtils.scaleHeight(225);
		
		Fixed _MainFixed;
		XDctrDateCalendarWT _DCBInicialDate;
		XDctrDateCalendarWT _DCBFinalDate;
		XDctrButtonWT BtProcess;
		XDctrButtonWT BtCancel;
		CheckButton chkIgnorePreviousExports;
		#endregion
		
		#region Constructors
		public ContaPlusExportationUI (Window parent) : base (WindowType.Toplevel) {
			WindowPosition = WindowPosition.CenterAlways;
			Decorated = false;
			AllowGrow = false;
			WidthRequest = width;
			HeightRequest = height;
			Modal = true;
			TransientFor = parent;
			// Modal plus TransientFor keeps the dialog above the parent window and blocks input to
			// the application's other windows while it is open.
			TypeHint = Gdk.WindowTypeHint.Dialog;
			
			_MainFixed = new Fixed();
			Add(_MainFixed);
			SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, width, height);
			
			//------------Principal VBox
			VBox vbMain = new VBox(false, ViewUtils.scaleHeight(15));
			vbMain.BorderWidth = (uint)ViewUtils.scaleHeight(10);
			vbMain.WidthRequest = width;
			vbMain.HeightRequest = height;
			// The main VBox sits at the origin of the Fixed and has the window's size, so the box
			// layout fills the undecorated window.
			_MainFixed.Put(vbMain, 0, 0);

			//---------------Secondary VBox
			HBox hblayout = new HBox (false, 6);
			vbMain.PackStart (hblayout, true, true, 0);

			VBox vbLayout = new VBox (false, 6);
			hblayout.PackStart (vbLayout, true, true, 0);

			// Fecha
			HBox hbDate = new HBox (false, 6);
			vbLayout.PackStart (hbDate, true, true, 10);
			Label lbDateInicial = new Label (Language.Translate (10369));
			lbDateInicial.Xalign = 0;
			lbDateInicial.WidthRequest = 90;
			SkinUtilsUI.Font.SetLabelFont (lbDateInicial);
			hbDate.PackStart (lbDateInicial, false, false, 0);
			_DCBInicialDate = new XDctrDateCalendarWT ();
			// Both calendars start at DateTime.Now, so an untouched dialog submits a range whose
			// two ends are the same value.
			_DCBInicialDate.Value = DateTime.Now;
			_DCBInicialDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
			hbDate.PackStart (_DCBInicialDate, true, true, 0);

			// Fecha
			HBox hbOutputDate = new HBox (false, 6);
			vbLayout.PackStart (hbOutputDate, true, true, 0);
			Label lbDateFinal = new Label (Language.Translate (10370));
			lbDateFinal.Xalign = 0;
			lbDateFinal.WidthRequest = 90;
			SkinUtilsUI.Font.SetLabelFont (lbDateFinal);
			hbOutputDate.PackStart (lbDateFinal, false, false, 0);
			_DCBFinalDate = new XDctrDateCalendarWT ();
			_DCBFinalDate.Value = DateTime.Now;
			_DCBFinalDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
			hbOutputDate.PackStart (_DCBFinalDate, true, true, 0);

			// Ignore Previous Exports
			HBox hbBottom = new HBox (false, 6);
			// Starts unchecked; its Active state is passed unchanged as the third argument of
			// ExportAllDocumentsBetween.
			this.chkIgnorePreviousExports = new CheckButton("Incluir Previamente Exportados");
			hbBottom.PackStart (this.chkIgnorePreviousExports, true, true, 0);
			vbMain.PackStart (hbBottom, false, false, 0);

			//--------------Buttons
			HBox hbButtons = new HBox (false, 6);
			vbMain.PackStart (hbButtons, false, false, 0);

			// An empty, expanding Fixed takes up the spare width, so the two buttons are pushed to
			// the right edge.
			hbButtons.PackStart (new Fixed (), true, true, 0);

			BtProcess = new XDctrButtonWT ();
			BtProcess.HeightRequest = ViewUtils.scaleHeight (40);
			BtProcess.WidthRequest = ViewUtils.scale (90);
			BtProcess.Text = Language.Translate (10368);
			BtProcess.Clicked += HandleBtProcessClicked;
			hbButtons.PackStart (BtProcess, false, false, 0);

			BtCancel = new XDctrButtonWT (ButtonType.Cancel);
			BtCancel.HeightRequest = ViewUtils.scaleHeight (40);
			BtCancel.WidthRequest = ViewUtils.scale (120);
			BtCancel.Clicked += HandleBtCancelClicked;
			hbButtons.PackStart (BtCancel, false, false, 0);

			ShowAll();
		}
		#endregion

		#region Buttons Events
		
		/// <summary>
		/// Handles the bt process clicked.
		/// </summary>
		/// <param name="button">Button.</param>
		void HandleBtProcessClicked (XDctrButtonWT button)
		{
			// The license load, the export and the success message share one try. An exception
			// from any of them is logged and shown as the failure message instead of reaching GTK.
			try{
				RalnoRa.Utils.SolroMex.Load(RalnoRa.Utils.Constant.PathLicense + "xd.lic", RalnoRa.Utils.SolroMex.XDProgram);
				
				RalnoRa.Business.ContaPlusExportationManager clsContaPlusExportationManager = new RalnoRa.Business.ContaPlusExportationManager();
				// The dates go to the manager exactly as read. This handler does not check that
				// the start is not after the end.
				clsContaPlusExportationManager.ExportAllDocumentsBetween(this._DCBInicialDate.Value, this._DCBFinalDate.Value, chkIgnorePreviousExports.Active);

				MessageDG.ShowSuccess( this , RalnoRa.Utils.Constant.ApplicationName, Language.Translate(13069));
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(13070));
			}
		}
		
		/// <summary>
		/// Handles the bt cancel clicked.
		/// </summary>
		/// <param name="button">Button.</param>
		void HandleBtCancelClicked (XDctrButtonWT button)
		{
			// Closes the dialog without exporting anything.
			this.Destroy();
		}
		#endregion
	}
}
