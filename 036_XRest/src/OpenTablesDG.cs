/*
 * Shows a modal window that lists tables with their totals. By default these are the tables
 * currently in use; after a calendar pick they are the open documents created on that date. The
 * constructor lays out fixed-position buttons, a calendar and a full-size spinner, then starts a
 * worker thread that runs ViewTabel. ViewTabel queries the rows off the GTK thread and marshals
 * grid creation back to the main loop, where the spinner is swapped for the grid. GetOpenTabels is
 * the only query path, and it also stores the raw DataTable in _myDataTable, which the print
 * handler reuses, so printing reflects the last query that ran.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using WTK = Gtk;

namespace XRest
{
	public class OpenTablesDG : WTK.Window
	{
		#region Atributos
		/// <summary>
		/// Holds the last table returned by GetOpenTabels. It is shared between the query and the
		/// print handler and is replaced on every query.
		/// </summary>
		DataTable _myDataTable;
		WTK.Fixed _mainFixed;
		WTK.Image _spinImage;
		/// <summary>
		/// Built once by ViewTabel; later date changes refresh its rows through ModifyList instead
		/// of building a new grid.
		/// </summary>
		DataGridList<TabelStruct> _gridList;
		#endregion
		public OpenTablesDG (WTK.Window parent) : base (WTK.WindowType.Toplevel)
		{
			Decorated = false;
			WidthRequest = ViewUtils.scale(1024);
			HeightRequest = ViewUtils.scaleHeight(768);
			Modal = true;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Utility;
			Title = "  ";
			WindowPosition = WTK.WindowPosition.CenterAlways;
			_mainFixed = new WTK.Fixed ();
			_mainFixed.WidthRequest = ViewUtils.scale(1024);
			_mainFixed.HeightRequest = ViewUtils.scaleHeight(768);
			Add (_mainFixed);
			SkinUtilsUI.Background.SetFixedBackgroundColor (_mainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

			#region Exit Button
			XDctrButtonWT butExit = new XDctrButtonWT (ButtonType.Exit);
			butExit.Clicked += HandleExitButtonClicked;
			butExit.HeightRequest = ViewUtils.scaleHeight(45);
			_mainFixed.Put (butExit, ViewUtils.scale(914), ViewUtils.scaleHeight(690));
			#endregion

			#region Print Button
			XDctrButtonWT butPrint = new XDctrButtonWT (ButtonType.Print);
			butPrint.Clicked += PrintButtonClicked;
			butPrint.HeightRequest = ViewUtils.scaleHeight(45);
			_mainFixed.Put (butPrint, ViewUtils.scale(800), ViewUtils.scaleHeight(690));
			#endregion

			#region Calendar
			XDctrDateCalendarWT calendar = new XDctrDateCalendarWT ();
			calendar.HeightRequest = ViewUtils.scaleHeight(45);
			calendar.Value = Function.GetSessionDateTime();
			calendar.DateChanged += OnCalendarDateChange;
			_mainFixed.Put (calendar, ViewUtils.scale(630), ViewUtils.scaleHeight(690));
			#endregion

			#region Spinner
			try
			{
				_spinImage = new WTK.Image ();
				// The spinner spans the whole scaled 1024x768 area at the origin, so it covers the
				// window until the grid replaces it.
				_spinImage.HeightRequest = ViewUtils.scaleHeight(768);
				_spinImage.WidthRequest = ViewUtils.scale(1024);
				_mainFixed.Put (_spinImage, 0, 0);
				_spinImage.PixbufAnimation = new Gdk.PixbufAnimation (Constant.PathImageControls + "spinner.gif");
				// ViewTabel runs off the GTK thread. Only the grid creation and widget swap are marshalled back, so
				// _gridList stays null until that callback runs.
				new System.Threading.Thread (delegate(object obj) {
					ViewTabel ();
				}).Start ();
			}
			catch(Exception ex)
			{
				Log.Write (ex);
				Console.WriteLine (ex);
			}
			#endregion

			// ToUpper makes the comparison case-insensitive, so a lower-case screen mode value
			// also switches to fullscreen.
			if (IniFile.ScreenMode.ToUpper () == "FULLSCREEN") {
				Fullscreen ();
			}
			ShowAll ();
			Decorated = false;
			// After ShowAll the window is moved to the parent's screen origin, so its top-left
			// corner lines up with the parent's.
			int x, y;
			parent.GdkWindow.GetOrigin (out x, out y);
			Move (x, y);
			Modal = true;
		}

		#region Events
		void OnCalendarDateChange (DateTime date)
		{
			// The default DateTime tells GetOpenTabels to read the live table list, so picking the
			// session day shows current table states rather than documents created that day.
			if (date.Date == Function.GetSessionDateTime().Date) {
				date = new DateTime ();
			}
			List<TabelStruct> tabels = GetOpenTabels (date);

			// The query has already run and replaced _myDataTable at this point, so printing uses
			// the new rows even when the grid is not built yet.
			if (_gridList == null) {
				return;
			}
			if (tabels != null) {
				_gridList.ModifyList (tabels);
			} else {
				_gridList.ModifyList (new List<TabelStruct>());
			}
		}
		protected void PrintButtonClicked (XDctrButtonWT sender)
		{
			// Printing needs rows from the last query; with none, a warning is shown instead.
			if (_myDataTable == null || _myDataTable.Rows.Count <= 0) {
				MessageDG.ShowExclamation (this, Language.Translate (30334), Language.Translate (12236));
				return;
			}
			// Columns are renamed by position to the names the report uses. Both queries return
			// Id, Description, Status and Total in that order, so index 2 (Status) keeps its name.
			_myDataTable.Columns [0].ColumnName = "ID";
			_myDataTable.Columns [1].ColumnName = "DESCRIPTION";
			_myDataTable.Columns [3].ColumnName = "TOTAL";
			// The report date comes from the system clock, independent of the calendar selection.
			string date = DateTime.Now.ToString ("yyyy-MM-dd");
			XCPrintSystem.PrintFunctionREPORTS (IniFile.Terminal, ReportType.MESAS_EN_USO.ToString (), _myDataTable, Language.Translate (30206), date);
		}
		#endregion

		private void ViewTabel()
		{
			try {
				string[] header;
				List<TabelStruct> tabels = GetOpenTabels ();
				// Each header entry is a comma-separated translated caption, TabelStruct property
				// name and alignment, so the Total column is right-aligned.
				header = new string[] {Language.Translate (102)+",Id,left",
										Language.Translate (1102)+",Description,left",
										Language.Translate (10203)+",Total,right"};

				// Creating the grid, removing the spinner, disposing it and putting the grid must
				// happen on the GTK main thread.
				Gtk.Application.Invoke (delegate {
					_gridList = new DataGridList<TabelStruct> (tabels, header);
					_gridList.SetDataGridLines (Gtk.TreeViewGridLines.Both);
					_gridList.SetTextMargin (ViewUtils.scaleHeight(50));
					_gridList.SetTextFont ("Bold "+ViewUtils.scale(15).ToString());
					_gridList.HeightRequest = ViewUtils.scaleHeight(630);
					_gridList.WidthRequest = ViewUtils.scale(974);
					_gridList.SetSortableAndReordenable (true, true);
					_gridList.SetScrollBarPolicy (Gtk.PolicyType.Always, Gtk.PolicyType.Always);
					_mainFixed.Remove (_spinImage);
					_spinImage.Dispose ();
					_mainFixed.Put (_gridList, ViewUtils.scale(30), ViewUtils.scaleHeight(40));
					_mainFixed.ShowAll ();
					ShowAll ();
				});
			} catch (Exception ex) {
				Log.Write (ex);
				Console.WriteLine (ex);
			}
		}

		/// <summary>
		/// The default DateTime argument acts as a sentinel. With it, configured table objects
		/// whose Status is 1, 3 or 4 are read with their own status. With any other date, open
		/// document bodies created on that calendar day are read, using the object id as both Id
		/// and Description and a fixed status of 1.
		/// </summary>
		List<TabelStruct> GetOpenTabels(DateTime date = new DateTime())
		{
			try {
				string STRSQLQUERY;
				if (date != new DateTime ()) {
					STRSQLQUERY = @"SELECT SaleZoneAreaObjectId AS Id,
								  SaleZoneAreaObjectId AS Description,
								  1 AS Status,
								  ifnull(Total,0) as Total
							  FROM DocumentsBodysOpen
							 WHERE DATE(CreationDate) = DATE('" + date.ToString("yyyy-MM-dd") + @"') ";
				} else {
					STRSQLQUERY = @"SELECT Id,
								  Description,
								  Status,
								  ifnull(Total,0) as Total
							  FROM XConfigSaleZonesAreaObjects
							 WHERE Status in (1,3,4);";
				}
				// Assigned before the rows are converted, so a failure during conversion still
				// leaves this new table for printing while the caller gets an empty list.
				_myDataTable = Db.CurrentDatabase.GetDataTable (STRSQLQUERY);
				List<TabelStruct> drawers = new List<TabelStruct> ();
				foreach (DataRow dRow in _myDataTable.Rows) {
					TabelStruct drawer = new TabelStruct ();
					drawer.Id = Convert.ToInt32 (dRow ["Id"]);
					drawer.Description = dRow ["Description"].ToString ();
					drawer.Status = (BoardStatus)Convert.ToInt32 (dRow ["Status"]);
					// Total is rounded to two decimals, so 12.3456 becomes 12.35; null totals were
					// already turned into 0 by ifnull in the SQL.
					drawer.Total = Math.Round(StringUtils.StringToDecimal(dRow ["Total"]), 2);
					drawers.Add (drawer);
				}
				return drawers;
			} catch (Exception ex) {
				Log.Write (ex);
				// Errors are logged and produce an empty list, so this method does not return
				// null.
				return new List<TabelStruct>();
			}
		}
		protected void HandleExitButtonClicked (XDctrButtonWT sender)
		{
			// Destroys the native window first, then releases the managed wrapper.
			Destroy ();
			Dispose ();
		}

		struct TabelStruct
		{
			public int Id {get;set;}
			public string Description {get;set;}
			public BoardStatus Status {get;set;}
			/// <summary>
			/// Derived on each read from the BoardStatus member name; it is not stored.
			/// </summary>
			public string StatusString {
				get { return Status.ToString (); }
			}
			public decimal Total {get;set;}
		}
	}
}
