/*
 * Shows a modal reservation board: a calendar picks a day, and a grid of ten table columns by
 * half-hour rows marks which slots hold reservations. The constructor builds the widgets, then
 * calls SetupDate, Initialize and Behavoir in that order. SetupDate loads every reservation into
 * reservationsList and keeps a cloned snapshot in initialReservations. Initialize builds the grid
 * cells and its header strips, and Behavoir wires the calendar and buttons. ChangeReserveMap
 * redraws the grid for the selected day whenever the date changes or an entry is removed. The exit
 * button compares the working list with the snapshot and may roll changes back in the database
 * before it tears the window down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Gdk;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static XRest.Comparators;

namespace XRest
{    
	/// <summary>
	/// Shared state: reservationsList is the working set that the map and list dialog read,
	/// initialReservations is the snapshot taken at load, and reservationsMap holds the grid cells
	/// indexed as [table number, half-hour slot].
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class TableReservationDG : Gtk.Window
	{
		private Gtk.Fixed mainFixed;
		private Gtk.VBox vbox1;
		private Gtk.HBox hbox1;
		private Gtk.HBox hBoxCalendar;
		private Gtk.Calendar mainCalendar;
		private Gtk.VBox vbox2;
		private Gtk.Table table1;
		private XDctrButtonWT button1;
		private XDctrButtonWT btnMakeReservation;
		private XDctrButtonWT btnListReservation;
		private Gtk.HBox hbox2;
		private Gtk.Label lblDate;
		private Gtk.HBox hbox4;
		private Gtk.VBox vbox3;
		private Gtk.HBox hbox3;
		private Gtk.VBox vbox5;
		private Gtk.Fixed fixed1;
		private Gtk.ScrolledWindow scrolledwindow2;
		private Gtk.Table table4;
		private Gtk.VBox vbox4;
		private Gtk.ScrolledWindow scrolledwindow3;
		private Gtk.Table table3;
		private Gtk.ScrolledWindow ScroolBarLarge2;
		private Gtk.Table tblMap;
		/// <summary>
		/// Filled by SetupDate from ReservationProvider.GetAll, so it holds every day's
		/// reservations, not only the selected one. The delete button in ShowInfoDlg removes
		/// entries from it.
		/// </summary>
		public List<ReservationBE> reservationsList;
		/// <summary>
		/// Each entry is the Clone() of a loaded reservation. The exit handler compares this
		/// snapshot against reservationsList with ReservationBEComparer to find what changed during
		/// the session.
		/// </summary>
		public List<ReservationBE> initialReservations;
		/// <summary>
		/// Created in SetupDate and rewritten by ChangeReserveMap with the number of reservations
		/// on the selected day.
		/// </summary>
		Label lblReservesForToday;
		/// <summary>
		/// Allocated 11 by 50 in PopulateMaps, but only x 1..10 and y 2..49 are filled; column 0
		/// and rows 0 and 1 stay null. Slot y covers minutes y*30 up to y*30+30 of the day, so y=2
		/// is 01:00 and y=49 is 24:30.
		/// </summary>
		PositionHolderEventBox[,] reservationsMap;
		/// <summary>
		/// Backing container for tblMap inside ScroolBarLarge2's viewport. PopulateMaps reaches it
		/// through Children[0].Children[0] rather than through this field.
		/// </summary>
		private Fixed fxd = new Fixed();

		/// <summary>
		/// Loaded once in the constructor at the scaled 105 by 30 cell size and exposed publicly.
		/// </summary>
		public Pixbuf FreeImagePixbuf;
		public Pixbuf FullImagePixbuf;

		/// <summary>
		/// Layout has two rows. The top row holds the calendar, the button column and the day-count
		/// labels. The bottom row holds the time column (table4 in scrolledwindow2), the
		/// table-number header (table3 in scrolledwindow3) and the map itself (tblMap in
		/// ScroolBarLarge2).
		/// </summary>
		public TableReservationDG(Gtk.Window mainWindow) : 
			base(Gtk.WindowType.Toplevel)
		{

			this.SetPosition(WindowPosition.Center);
			mainFixed = new Fixed();
			mainFixed.WidthRequest = ViewUtils.scale(1024);
			mainFixed.HeightRequest = ViewUtils.scaleHeight(768);
			this.WidthRequest = ViewUtils.scale(1024);
			this.HeightRequest = ViewUtils.scaleHeight(768);
			this.Name = "XRest.TableReservationDG";
			this.Title = string.Format(Language.Translate( 10404));
			this.WindowPosition = Gtk.WindowPosition.Center;
			this.Resizable = false;
			this.AllowGrow = false;
			this.Decorated = false;
			vbox1 = new Gtk.VBox();
			vbox1.WidthRequest = ViewUtils.scale(1024);
			vbox1.HeightRequest = ViewUtils.scaleHeight(768);
			vbox1.Name = "vbox1";
			vbox1.Spacing = 6;
			vbox1.BorderWidth = ((uint)(10));
			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.hBoxCalendar = new Gtk.HBox();
			this.hBoxCalendar.Name = "hBoxCalendar";
			this.hBoxCalendar.Spacing = 6;
			this.hBoxCalendar.BorderWidth = ((uint)(5));

			Gtk.Fixed fixedCal = new Gtk.Fixed();
			fixedCal.WidthRequest = ViewUtils.scale(217);
			fixedCal.HeightRequest = ViewUtils.scaleHeight(167);
			// Container child hBoxCalendar.Gtk.Box+BoxChild
			this.mainCalendar = new Gtk.Calendar();
			this.mainCalendar.CanFocus = true;
			this.mainCalendar.Name = "mainCalendar";
			this.mainCalendar.DisplayOptions = ((Gtk.CalendarDisplayOptions)(35));
			this.mainCalendar.WidthRequest = ViewUtils.scale(205);
			this.mainCalendar.HeightRequest = ViewUtils.scaleHeight(155);
			fixedCal.Put(mainCalendar, ViewUtils.scale(5), ViewUtils.scaleHeight(5));
			this.hBoxCalendar.Add (fixedCal);
			Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hBoxCalendar[this.mainCalendar]));
			w17.Position = 0;
			w17.Expand = false;
			w17.Fill = false;
			this.hbox1.Add (this.hBoxCalendar);
			Gtk.Box.BoxChild w18 = ((Gtk.Box.BoxChild)(this.hbox1[this.hBoxCalendar]));
			w18.Position = 0;
			w18.Expand = false;
			w18.Fill = false;

			// Container child hbox1.Gtk.Box+BoxChild
			this.vbox2 = new Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;

			// Container child vbox2.Gtk.Box+BoxChild
			this.table1 = new Gtk.Table(((uint)(3)), ((uint)(1)), false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = ((uint)(6));
			this.table1.ColumnSpacing = ((uint)(6));
			// Container child table1.Gtk.Table+TableChild
			this.button1 = SkinUtilsUI.Button.GenerateSkinButton();
			this.button1.WidthRequest = ViewUtils.scale(200);
			this.button1.HeightRequest = ViewUtils.scaleHeight(40);
			this.button1.CanFocus = true;
			this.button1.Name = "button1";
			this.button1.Text = string.Format(Language.Translate( 10405).ToUpper());
			this.button1.Sensitive = true;
			this.button1.Clicked += HandleButton1handleClicked;
			this.table1.Add (this.button1);
			Gtk.Table.TableChild w19 = ((Gtk.Table.TableChild)(this.table1[this.button1]));
			w19.XOptions = ((Gtk.AttachOptions)(4));
			w19.YOptions = ((Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.btnMakeReservation = SkinUtilsUI.Button.GenerateSkinButton();
			this.btnMakeReservation.HeightRequest = ViewUtils.scaleHeight(40);
			this.btnMakeReservation.CanFocus = true;
			this.btnMakeReservation.Name = "button2";
			this.btnMakeReservation.Text = string.Format(Language.Translate( 10406).ToUpper());
			this.table1.Add (this.btnMakeReservation);
			Gtk.Table.TableChild w20 = ((Gtk.Table.TableChild)(this.table1[this.btnMakeReservation]));
			w20.TopAttach = ((uint)(2));
			w20.BottomAttach = ((uint)(3));
			w20.XOptions = ((Gtk.AttachOptions)(4));
			w20.YOptions = ((Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.btnListReservation = SkinUtilsUI.Button.GenerateSkinButton();
			this.btnListReservation.HeightRequest = ViewUtils.scaleHeight(40);
			this.btnListReservation.CanFocus = true;
			this.btnListReservation.Name = "button3";
			this.btnListReservation.Sensitive = true;
			this.btnListReservation.Text = string.Format(Language.Translate( 10407).ToUpper());
			this.table1.Add (this.btnListReservation);
			Gtk.Table.TableChild w21 = ((Gtk.Table.TableChild)(this.table1[this.btnListReservation]));
			w21.TopAttach = ((uint)(1));
			w21.BottomAttach = ((uint)(2));
			w21.XOptions = ((Gtk.AttachOptions)(4));
			w21.YOptions = ((Gtk.AttachOptions)(4));
			// Spacer above the button table; this is why table1 is then placed at box position 1.
			this.vbox2.Add (new Gtk.Fixed(){HeightRequest=10});
			this.vbox2.Add(this.table1);
			Gtk.Box.BoxChild w22 = ((Gtk.Box.BoxChild)(this.vbox2[this.table1]));
			w22.Position = 1;
			w22.Expand = false;
			w22.Fill = false;

			// Container child vbox2.Gtk.Box+BoxChild
			this.hbox2 = new Gtk.HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;

			// Container child hbox2.Gtk.Box+BoxChild
			this.lblDate = new Gtk.Label();
			this.lblDate.Name = "lblDate";
			this.lblDate.LabelProp = string.Format( Language.Translate( 10408));
			this.hbox2.Add (this.lblDate);
			Gtk.Box.BoxChild w23 = ((Gtk.Box.BoxChild)(this.hbox2[this.lblDate]));
			w23.Position = 0;
			w23.Expand = false;
			w23.Fill = false;
			this.vbox2.Add (this.hbox2);
			Gtk.Box.BoxChild w24 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox2]));
			w24.Position = 2;
			w24.Expand = false;
			w24.Fill = false;
			this.hbox1.Add (this.vbox2);
			Gtk.Box.BoxChild w25 = ((Gtk.Box.BoxChild)(this.hbox1[this.vbox2]));
			w25.Position = 1;
			w25.Expand = false;
			w25.Fill = false;

			// Container child hbox1.Gtk.Box+BoxChild
			this.hbox4 = new Gtk.HBox();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			this.hbox1.Add (this.hbox4);
			Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.hbox1[this.hbox4]));
			w26.Position = 2;
			this.vbox1.Add (this.hbox1);
			Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox1]));
			w27.Position = 0;
			w27.Expand = false;
			w27.Fill = false;

			// Container child vbox1.Gtk.Box+BoxChild
			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;

			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox3 = new Gtk.HBox();
			this.hbox3.WidthRequest = ViewUtils.scale(600);
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;

			this.vbox5 = new Gtk.VBox();
			this.vbox5.Name = "vbox5";
			this.vbox5.Spacing = 6;
			
			// Container child vbox5.Gtk.Box+BoxChild
			this.fixed1 = new Gtk.Fixed();
			this.fixed1.WidthRequest = ViewUtils.scale(50);
			this.fixed1.HeightRequest = ViewUtils.scaleHeight(27);
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			this.vbox5.Add (this.fixed1);
			Gtk.Box.BoxChild w28 = ((Gtk.Box.BoxChild)(this.vbox5[this.fixed1]));
			w28.Position = 0;
			w28.Expand = false;
			w28.Fill = false;
			// Container child vbox5.Gtk.Box+BoxChild
			this.scrolledwindow2 = new Gtk.ScrolledWindow();
			this.scrolledwindow2.WidthRequest = ViewUtils.scale(50);
			this.scrolledwindow2.CanFocus = true;
			this.scrolledwindow2.Name = "scrolledwindow2";

			// Container child GtkScrolledWindow.Gtk.Container+ContainerChild
			Gtk.Viewport w1 = new Gtk.Viewport();
			w1.ShadowType = ((Gtk.ShadowType)(0));

			// Container child GtkViewport.Gtk.Container+ContainerChild
			Gtk.Fixed fixped = new Fixed();
			// The background is far taller than the visible area, so the time labels can scroll
			// vertically in step with the map.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixped, ViewUtils.scale(50), ViewUtils.scaleHeight(1719), false);
			this.table4 = new Gtk.Table(((uint)(3)), ((uint)(3)), false);
			this.table4.Name = "table4";
			fixped.WidthRequest = ViewUtils.scale(50);
			fixped.HeightRequest = ViewUtils.scaleHeight(1715);
			fixped.Put(table4, ViewUtils.scale(10), 0);
			w1.Add (fixped);
			this.scrolledwindow2.Add (w1);
			// Initialize later overrides this height with a scaled 100.
			this.scrolledwindow2.HeightRequest = ViewUtils.scaleHeight(300);
			this.vbox5.Add (this.scrolledwindow2);
			Gtk.Box.BoxChild w32 = ((Gtk.Box.BoxChild)(this.vbox5[this.scrolledwindow2]));
			w32.Position = 1;
			// Container child vbox5.Gtk.Box+BoxChild
			Gtk.Fixed fixed3 = new Gtk.Fixed();
			fixed3.WidthRequest = ViewUtils.scale(50);
			fixed3.HeightRequest = ViewUtils.scaleHeight(37);
			fixed3.Name = "fixed3";
			fixed3.HasWindow = false;
			this.vbox5.Add (fixed3);
			Gtk.Box.BoxChild w34 = ((Gtk.Box.BoxChild)(this.vbox5[fixed3]));
			w34.Position = 2;
			w34.Expand = false;
			w34.Fill = false;
			this.hbox3.Add (this.vbox5);
			Gtk.Box.BoxChild w35 = ((Gtk.Box.BoxChild)(this.hbox3[this.vbox5]));
			w35.Position = 0;
			
			this.vbox4 = new Gtk.VBox();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;
			
			// Container child vbox4.Gtk.Box+BoxChild
			this.scrolledwindow3 = new Gtk.ScrolledWindow();
			this.scrolledwindow3.HeightRequest = ViewUtils.scaleHeight(50);
			this.scrolledwindow3.CanFocus = true;
			this.scrolledwindow3.Name = "scrolledwindow3";

			// Container child GtkScrolledWindow.Gtk.Container+ContainerChild
			Gtk.Viewport w36 = new Gtk.Viewport();
			w36.ShadowType = ((Gtk.ShadowType)(0));
			// Container child GtkViewport.Gtk.Container+ContainerChild
			this.table3 = new Gtk.Table(((uint)(1)), ((uint)(2)), true);
			this.table3.Name = "table3";

			Gtk.Fixed fixed5 = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixed5, ViewUtils.scale(1210), ViewUtils.scaleHeight(30), false);
			this.table3.Name = "table3";
			fixed5.WidthRequest = ViewUtils.scale(1100);
			fixed5.HeightRequest = ViewUtils.scaleHeight(50);
			fixed5.Put(table3, 0, 0);
			w36.Add (fixed5);
			this.scrolledwindow3.Add (w36);
			this.vbox4.Add (this.scrolledwindow3);
			Gtk.Box.BoxChild w39 = ((Gtk.Box.BoxChild)(this.vbox4[this.scrolledwindow3]));
			w39.Position = 0;

			// Container child vbox4.Gtk.Box+BoxChild
			this.ScroolBarLarge2 = new Gtk.ScrolledWindow();
			this.ScroolBarLarge2.WidthRequest = ViewUtils.scale(700);
			this.ScroolBarLarge2.HeightRequest = ViewUtils.scaleHeight(550);
			this.ScroolBarLarge2.CanFocus = true;
			this.ScroolBarLarge2.Name = "ScroolBarLarge2";
			
			// Container child ScroolBarLarge2.Gtk.Container+ContainerChild
			Gtk.Viewport w37 = new Gtk.Viewport();
			w37.ShadowType = ((Gtk.ShadowType)(0));
			// Container child GtkViewport1.Gtk.Container+ContainerChild
			tblMap = new Gtk.Table(((uint)(3)), ((uint)(3)), true);
			// The map's backing area uses the same 1715 height as the time column background.
			// Initialize copies ScroolBarLarge2's scroll offsets onto the two strips, so these
			// extents decide how well the strips track the map.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, ViewUtils.scale(1100), ViewUtils.scaleHeight(1715), SkinUtilsUI.LoadedSkin.SkinBox.ForegroundColor, false);
			this.tblMap.Name = "tblMap";
			fxd.Put(tblMap, 0, 0);
			w37.Add (fxd);
			this.ScroolBarLarge2.Add (w37);
			this.vbox4.Add (this.ScroolBarLarge2);
			Gtk.Box.BoxChild w42 = ((Gtk.Box.BoxChild)(this.vbox4[this.ScroolBarLarge2]));
			w42.Position = 1;
			this.hbox3.Add (this.vbox4);
			Gtk.Box.BoxChild w43 = ((Gtk.Box.BoxChild)(this.hbox3[this.vbox4]));
			w43.Position = 1;
			this.vbox3.Add (this.hbox3);
			Gtk.Box.BoxChild w44 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox3]));
			w44.Position = 0;
			this.vbox1.Add (this.vbox3);
			Gtk.Box.BoxChild w45 = ((Gtk.Box.BoxChild)(this.vbox1[this.vbox3]));
			w45.Position = 1;

			// Both images come from files; a missing or unreadable file makes the Pixbuf
			// constructor in LoadPixbuf throw and aborts construction.
			FreeImagePixbuf = LoadPixbuf(Constant.PathImageReserves + "free.png", ViewUtils.scale(105), ViewUtils.scaleHeight(30));
			FullImagePixbuf = LoadPixbuf(Constant.PathImageReserves + "reserved.png", ViewUtils.scale(105), ViewUtils.scaleHeight(30));

			//Show Main UI
			SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			mainFixed.Put(vbox1, 0, 0);
			this.Add(mainFixed);
			// This ShowAll only covers widgets present now; the exit button, labels and map cells
			// added later by SetupDate and Initialize are not included in this call.
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}
			this.DefaultWidth = ViewUtils.scale(1024);
			this.DefaultHeight = ViewUtils.scaleHeight(844);
			// Makes the board a modal dialog kept above the calling window.
			this.Modal = true;
			this.Parent = mainWindow;
			this.TransientFor = mainWindow;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;

			//Fullscreen or Not
			if(IniFile.ScreenMode.Trim().ToUpper()=="FULLSCREEN"){
				this.Fullscreen();
			}

			//Setup me
			SetupDate();
			Initialize();
			Behavoir();
		}
		
		/// <summary>
		/// Subscribes the handlers; calling it again would add each handler a second time.
		/// </summary>
		public void Behavoir()
		{
			mainCalendar.DaySelected += HandleMainCalendarDaySelected;
			btnListReservation.Clicked += HandleBtnListReservationClicked;
			btnMakeReservation.Clicked += HandleBtnMakeReservationClicked;
		}
		
		public Calendar getMainCalendar(){
			return mainCalendar;
		}
		
		/// <summary>
		/// Exceptions from the redraw are discarded here, so a failing day switch leaves the grid
		/// however far the redraw got.
		/// </summary>
		private void HandleMainCalendarDaySelected (object sender, EventArgs e)
		{
			try{
				ChangeReserveMap(); 
			}catch(Exception){}
		}
		
		/// <summary>
		/// Opens a separate modal window listing every reservation in reservationsList, for all
		/// days. Each column spec is "header,PropertyName", with an optional third part for
		/// alignment. The dialog only views the data; its close button destroys the window and
		/// writes nothing back.
		/// </summary>
		private void HandleBtnListReservationClicked (object sender)
		{
			Gtk.Window dlg = new Gtk.Window("");
			dlg.Title = Language.Translate(10409);
			dlg.WindowPosition = WindowPosition.CenterAlways;
			dlg.WidthRequest = ViewUtils.scale(780);
			dlg.HeightRequest = ViewUtils.scaleHeight(530);
			dlg.Decorated = false;
			dlg.Resizable = false;
			dlg.Modal = true;
			dlg.Parent = this;
			dlg.TransientFor = this;
			dlg.TypeHint = Gdk.WindowTypeHint.Dialog;
			Gtk.VBox vbox = new Gtk.VBox();
			// This local hides the fxd field; the map container is not touched here.
			Fixed fxd = new Fixed();       
			fxd.WidthRequest = ViewUtils.scale(780);
			fxd.HeightRequest = ViewUtils.scaleHeight(550);
			SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, ViewUtils.scale(780), ViewUtils.scaleHeight(530));
			vbox.WidthRequest = ViewUtils.scale(780);
			vbox.HeightRequest = ViewUtils.scale(530);
			vbox.BorderWidth = 15;
			XDctrListFilter<ReservationBE> reservationList = new XDctrListFilter<ReservationBE> (dlg, reservationsList, new string[] { "Id,Id"
																									, Language.Translate( 10355)+",StartHourDate"
					              																	, Language.Translate(10371)+",StartHourHour"
					              																	, Language.Translate(10372)+",EndHourHour"
																									, Language.Translate(10397)+",TableNumber,right"
																									, Language.Translate(10398)+",NumberOfPersons,right"
					              																	, Language.Translate(4236)+",Customer,right"
																									, Language.Translate( 103)+",CustomerName"
																									, Language.Translate( 827)+",Observations" }, 10, new string[]{ "CustomerName"} );
			reservationList.WidthRequest = ViewUtils.scale(750);
			reservationList.HeightRequest = ViewUtils.scaleHeight(450);
			vbox.PackStart (reservationList, false, false, 2);

			Gtk.HBox hboxX = new Gtk.HBox();
			XDctrButtonWT btnOkX = new XDctrButtonWT(ButtonType.Regular);
			btnOkX.HeightRequest = ViewUtils.scaleHeight(45);
			btnOkX.Clicked += (sender1) => { dlg.Destroy();};

			Gtk.Fixed lblEmpty = new Fixed();
			lblEmpty.WidthRequest = ViewUtils.scale(690);

			hboxX.PackStart(lblEmpty);
			hboxX.PackStart(btnOkX, false, false, 2);
			vbox.PackStart (hboxX, false, false, 2);
			
			fxd.Put (vbox,0,0);
			dlg.Add (fxd);
			dlg.ShowAll ();
		}
		
		/// <summary>
		/// Setting Date selects that day in the widget, which raises DaySelected, so the map
		/// redraws through the handler wired in Behavoir.
		/// </summary>
		private void HandleButton1handleClicked (object sender)
		{
			mainCalendar.Date = System.DateTime.Now;
		}
		
		/// <summary>
		/// Matches days by comparing "dd/MM/yyyy" strings, so the time of day is ignored: a
		/// reservation at 20:00 matches a calendar date at midnight on the same day.
		/// </summary>
		public void ChangeReserveMap(){
			DateTime selectedDate = mainCalendar.Date;
			var reservations = reservationsList.Where(item => (item.Date.ToString("dd/MM/yyyy")).Equals(selectedDate.ToString("dd/MM/yyyy"))).ToList();
			// Every cell is reset first so marks from the previously shown day do not remain
			// before the new day's reservations are drawn.
			GenerateEmptyMap();
			if(reservations.Count > 0){
				GenerateReservesMap(reservations);
			}
			// The count covers all of the day's reservations, including those with a table outside
			// 1..10 or times outside the grid, which GenerateReservesMap does not draw.
			lblReservesForToday.Text = (reservations.Count).ToString();
		}
		
		/// <summary>
		/// Converts each reservation to slot indexes. The start slot is minutes since midnight
		/// divided by 30, and the length is the whole duration in minutes divided by 30, truncated.
		/// For example, 19:45 to 21:00 gives 1185/30 = 39 and 75/30 = 2, so slots 39 and 40 are
		/// marked, which is 19:30 to 20:30. Only tables 1..10 are drawn.
		/// </summary>
		public void GenerateReservesMap(List<ReservationBE> reservations)
		{
			DateTime selectedDate = new DateTime(mainCalendar.Year,mainCalendar.Month + 1, mainCalendar.Day);
			foreach(var item in reservations){
				if(item.TableNumber >= 1 && item.TableNumber <= 10) {
					int etapaInicial = ((item.StartHour.Hour * 60) + item.StartHour.Minute ) /30;
					int etapasTempo = (int)(item.EndHour - item.StartHour).TotalMinutes / 30;
					// A duration under 30 minutes truncates to 0, so it is widened to one slot. A
					// negative duration stays negative and marks nothing.
					if(etapasTempo == 0){
						etapasTempo = 1;
					}
					// Clamped to the cells PopulateMaps created: slots before 2 (before 01:00) and
					// from 50 onward are skipped.
					for(int j = Math.Max(etapaInicial, 2); j < etapaInicial+etapasTempo && j < 50; j ++ ) {
						PositionHolderEventBox eventBox = (PositionHolderEventBox)reservationsMap[item.TableNumber,j];
						eventBox.ReservationBE = item;
						eventBox.State = PositionHolderEventBox.PositionHolderEventBoxState.FULL;
						eventBox.State = PositionHolderEventBox.PositionHolderEventBoxState.FULL;
					}
				}
			}
		}
		
		/// <summary>
		/// Covers exactly the range PopulateMaps filled. Touching any other index would reach a
		/// null cell.
		/// </summary>
		public void GenerateEmptyMap(){
			for (int x = 1; x <= 10; x++) {
				for (int y = 2; y < 50; y++) {
					PositionHolderEventBox eventBox = reservationsMap[x,y];
					eventBox.State = PositionHolderEventBox.PositionHolderEventBoxState.EMPTY;
					eventBox.State = PositionHolderEventBox.PositionHolderEventBoxState.EMPTY;
				}
			}
		}
		
		/// <summary>
		/// Builds an undecorated popup centred on this window that shows the customer and
		/// reservation details. It reads selectedItem.CustomerObject, so that object must be set.
		/// </summary>
		public void ShowInfoDlg(ReservationBE selectedItem){

			int width = 400;
			int height = 300;

			Gtk.Window dlg = new Gtk.Window(Gtk.WindowType.Popup);
			dlg.Modal = true;
			dlg.TypeHint = Gdk.WindowTypeHint.Dialog;
			dlg.TransientFor = this;
			dlg.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			dlg.WidthRequest = ViewUtils.scale(width);
			dlg.HeightRequest = ViewUtils.scaleHeight(height);
			dlg.Decorated = false;
			
			Gtk.Fixed fxdBg = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fxdBg, ViewUtils.scale(width), ViewUtils.scaleHeight(height));
			Gtk.VBox vbox = new Gtk.VBox();
			vbox.WidthRequest = ViewUtils.scale(width - 20);
			vbox.HeightRequest = ViewUtils.scaleHeight(height - 20);
			Label lblTitle = new Label(Language.Translate(40759));
			lblTitle.Xalign = 0.5f;
			SkinUtilsUI.Font.SetLabelFont(lblTitle, true, SkinUtilsUI.Font.FontSize.H1);

		    Gtk.HBox hbox1 = new HBox();
			Label lblA = new Label(Language.Translate(103));
			SkinUtilsUI.Font.SetLabelFont(lblA, true, SkinUtilsUI.Font.FontSize.H4);
			hbox1.PackStart(lblA, false, false, 5);
			Label lblB = new Label(selectedItem.CustomerObject.Name);
			SkinUtilsUI.Font.SetLabelFont(lblB, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			lblB.Xalign = 1;
			hbox1.PackEnd(lblB, true, true, 5);

			Gtk.HBox hbox2 = new HBox();
			Label lblA1 = new Label(Language.Translate(2502));
			SkinUtilsUI.Font.SetLabelFont(lblA1, true, SkinUtilsUI.Font.FontSize.H4);
			hbox2.PackStart(lblA1, false, false, 5);
			Label lblB2 = new Label(selectedItem.CustomerObject.Phone1);
			SkinUtilsUI.Font.SetLabelFont(lblB2, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			lblB2.Xalign = 1;
			hbox2.PackEnd(lblB2, true, true, 5);

			Gtk.HBox hbox3 = new HBox();
			Label lblA2 = new Label(Language.Translate(4235));
			SkinUtilsUI.Font.SetLabelFont(lblA2, true, SkinUtilsUI.Font.FontSize.H4);
			hbox3.PackStart(lblA2, false, false, 5);
			Label lblB3 = new Label(selectedItem.CustomerObject.Name);
			SkinUtilsUI.Font.SetLabelFont(lblB3, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			lblB3.Xalign = 1;
			hbox3.PackEnd(lblB3, true, true, 5);

			Gtk.HBox hbox4 = new HBox();
			Label lblA3 = new Label(Language.Translate(337));
			SkinUtilsUI.Font.SetLabelFont(lblA3, true, SkinUtilsUI.Font.FontSize.H4);
			hbox4.PackStart(lblA3, false, false, 5);
			Label lblB4 = new Label(selectedItem.NumberOfPersons.ToString() ?? "");
			SkinUtilsUI.Font.SetLabelFont(lblB4, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			lblB4.Xalign = 1;
			hbox4.PackEnd(lblB4, true, true, 5);

			Gtk.HBox hbox5 = new HBox();
			Label lblA4 = new Label(Language.Translate(827));
			SkinUtilsUI.Font.SetLabelFont(lblA4, true, SkinUtilsUI.Font.FontSize.H4);
			// The observation label and its value both reserve a scaled 100 pixels of height and
			// wrap. Packed with expand and fill, this row takes the spare vertical space of the
			// dialog.
			lblA4.HeightRequest = ViewUtils.scaleHeight(100);
			lblA4.LineWrap = true;
			lblA4.Xalign = 0;
			lblA4.Yalign = 0;
			hbox5.PackStart(lblA4, false, false, 5);
			Label lblB5 = new Label(selectedItem.Observations);
			SkinUtilsUI.Font.SetLabelFont(lblB5, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			lblB5.HeightRequest = ViewUtils.scaleHeight(100);
			lblB5.LineWrap = true;
			lblB5.Xalign = 1;
			lblB5.Yalign = 0;
			hbox5.PackEnd(lblB5, true, true, 5);

			vbox.PackStart(lblTitle, false, false, 5);
			vbox.PackStart (hbox1, false, false, 5);
			vbox.PackStart (hbox2, false, false, 5);
			vbox.PackStart (hbox3, false, false, 5);
			vbox.PackStart (hbox4, false, false, 5);
			vbox.PackStart (hbox5, true, true, 5);

			// The OK button only closes the dialog. The other button deletes the reservation at
			// once, both from the working list (matched by Id) and through ReservationProvider,
			// then closes and redraws the current day.
			XDctrButtonWT btnOK = SkinUtilsUI.Button.GenerateSkinButton(ButtonType.Regular);
			btnOK.WidthRequest = 120;
			XDctrButtonWT btnCancel = new XDctrButtonWT();
			btnCancel.Text = Language.Translate(12103);
			btnCancel.WidthRequest = 120;
			btnOK.Clicked += (sender) => { dlg.Destroy();};
			btnCancel.Clicked += delegate(XDctrButtonWT sender) {
				// Because the entry is gone from reservationsList but still in
				// initialReservations, the exit handler's rollback branch would save it again if
				// that branch is taken.
				reservationsList.RemoveAll(o => o.Id == selectedItem.Id);
				ReservationProvider reservationProvider = new ReservationProvider();
				reservationProvider.Delete(selectedItem);
				dlg.Destroy();
				ChangeReserveMap();
			};

			Gtk.HBox buttonsbox = new HBox();
			buttonsbox.PackEnd(btnOK,false,false,5);
			buttonsbox.PackEnd(btnCancel,false,false,5);
			vbox.PackEnd(buttonsbox, false, false, 5);
			fxdBg.Put(vbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));
			dlg.Add (fxdBg);
			dlg.ShowAll ();
		}
		
		/*
		 * Setup Current Data
		 */ 
		public void SetupDate()
		{
			// The provider instance is captured by the exit handler below and reused there for
			// deletes and saves.
			ReservationProvider reservationProvider = new ReservationProvider();
			lblDate.Text = "";
			
			XDctrButtonWT BtnS = new XDctrButtonWT();
			BtnS.Image = new Gdk.Pixbuf(Constant.PathImageExchangeTable+"arrow_exit.png",ViewUtils.scale(36),ViewUtils.scaleHeight(27)) ;
			BtnS.HeightRequest = ViewUtils.scale(50);
			BtnS.WidthRequest = ViewUtils.scale(100);
			// Exit logic. The Except call yields entries in the working list that the comparer
			// finds absent from the snapshot. If there are any, a first Yes/No question is asked.
			// Answering No leads to a second question. No on the second question returns and keeps
			// the window open. Yes deletes those entries and saves again any snapshot entries
			// missing from the working list, which also restores removed reservations. With no
			// such entries, or Yes on the first question, the handler goes straight to teardown.
			BtnS.Clicked += delegate(XDctrButtonWT sender) {

				List<ReservationBE> newReservationList = reservationsList.Except(initialReservations, new ReservationBEComparer()).ToList();
				if(newReservationList != null && newReservationList.Count > 0){
					if((MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(393))) == MessageDG.MessageResponse.No){
						if((MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(33859))) == MessageDG.MessageResponse.No){
							return;
						}else{
							if(newReservationList != null && newReservationList.Count > 0){
								foreach (var item in newReservationList) {
									reservationProvider.Delete(item);
								}
							}

							newReservationList = initialReservations.Except(reservationsList, new ReservationBEComparer()).ToList();
							if(newReservationList != null && newReservationList.Count > 0){
								foreach (var item in newReservationList) {
									reservationProvider.Save(item, true);
								}
							}
						}
					}
				}
				// Walks the whole 11 by 50 array; the null check skips the column and rows that
				// PopulateMaps never filled.
				for (int x = 0; x < 11; x++) {
					for (int y = 0; y < 50; y++) {
						if(reservationsMap[x,y] != null){
							reservationsMap[x,y].Dispose();
							reservationsMap[x,y].Destroy();
						}
					}
				}
				this.Destroy();
				System.GC.Collect();
			};
			// Placed directly on mainFixed at fixed scaled coordinates, on top of the box layout
			// rather than inside it.
			mainFixed.Put(BtnS, ViewUtils.scale(900), ViewUtils.scaleHeight(130));

			// The placeholder text is replaced by ChangeReserveMap during Initialize.
			lblReservesForToday = new Label("7");
			Label labelPrefix = new Label(Language.Translate(10410) + " ");
			Label labelPosfix = new Label(Language.Translate(10411));

			SkinUtilsUI.Font.SetLabelsFont(new Label[] { labelPrefix, labelPosfix }, true, SkinUtilsUI.Font.FontSize.H2);
			lblReservesForToday.ModifyFont(Pango.FontDescription.FromString("Bold " + ViewUtils.scale(60)));
			SkinUtilsUI.Font.SetLabelFontColor(lblReservesForToday);
			
			hbox4.PackStart(labelPrefix);
			hbox4.PackStart(lblReservesForToday);
			hbox4.PackStart(labelPosfix);

			// Loads all reservations at once. The snapshot receives each item's Clone() result
			// rather than the live object.
			reservationsList = reservationProvider.GetAll();
			initialReservations = new List<ReservationBE>();
			reservationsList.ForEach(item => initialReservations.Add(item.Clone()));
		}

		/// <summary>
		/// Replaces the map table with a new one holding 10 by 48 cells. Cell [x,y] is attached at
		/// column x-1 and row y-2, so [1,2] is the top-left cell. The table starts at 1 by 1 and
		/// grows as cells are attached. The removal path assumes the ScrolledWindow, Viewport,
		/// Fixed nesting built in the constructor; any other structure makes the casts throw.
		/// </summary>
		private void PopulateMaps() {
			this.reservationsMap = new PositionHolderEventBox[11,50];
			((Gtk.Fixed)((Gtk.Viewport)this.ScroolBarLarge2.Children[0]).Children[0]).Remove(this.tblMap);
			this.tblMap.Destroy();
			Gtk.Table table = new Gtk.Table(((uint)(1)), ((uint)(1)), true);
			for(int x = 1; x <= 10; x++) {
				for(int y = 2; y < 50; y++) {
					PositionHolderEventBox eventBox = new PositionHolderEventBox(this, PositionHolderEventBox.PositionHolderEventBoxState.EMPTY, x, y);
					reservationsMap[x,y] = eventBox;
					table.Attach (eventBox, (uint)(x-1), (uint)((x-1)+1), (uint)(y-2), (uint)((y-2)+1));
				}
			}
			this.tblMap = table;
			((Gtk.Fixed)((Gtk.Viewport)this.ScroolBarLarge2.Children[0]).Children[0]).Add((Gtk.Widget)tblMap);
			
		}

		public void Initialize() 
		{
			PopulateMaps();
			this.ChangeReserveMap();
			// Only the map shows scrollbars. The time and header strips never do; they are moved
			// by the adjustment handlers below.
			this.ScroolBarLarge2.SetPolicy(PolicyType.Always, PolicyType.Always);
			this.scrolledwindow3.SetPolicy(PolicyType.Never, PolicyType.Never);
			this.scrolledwindow2.SetPolicy(PolicyType.Never, PolicyType.Never);
			this.scrolledwindow3.WidthRequest = ViewUtils.scale(100);
			this.ScroolBarLarge2.WidthRequest = ViewUtils.scale(100);
			this.scrolledwindow2.WidthRequest = (0);
			this.scrolledwindow2.HeightRequest = ViewUtils.scaleHeight(100);
			this.ScroolBarLarge2.WidthRequest = ViewUtils.scale(950);
			this.ScroolBarLarge2.Name = "ScroolBarLarge2";
			// Builds the time labels with integer division. Even i gives the hour, so i=4 gives
			// "2.00h". Odd i adds 0.30, so i=3 gives "1.30h". The checks turn the final "24.00h"
			// (i=48) and "24.30h" (i=49) into "00.00h" and "00.30h". The decimal separator follows
			// the current culture.
			for (int i=2; i<50; i++){
				string textToShowAlm = ((i/2).ToString("0.00")) + "h";
				string textToShowPm = ((i/2 + 0.30).ToString("0.00")) + "h";
				if(textToShowAlm.Equals("24" + System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator +"00h")) {
					textToShowAlm = "00" + System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "00h";
				}
				if(textToShowPm.Equals("24" + System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "30h")){
					textToShowPm = "00" + System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "30h";
				}
				Label lbl;
				if(i % 2 == 0){
					lbl = new Label(textToShowAlm);
				}
				else{
					lbl = new Label(textToShowPm);
				}
				lbl.HeightRequest = ViewUtils.scaleHeight(35);
				lbl.ModifyFont(Pango.FontDescription.FromString("Bold " + ViewUtils.scale(10)));
				lbl.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255,255,255));
				lbl.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
				lbl.Xalign = 0;
				// Label i goes in row i-1, so the first label (01:00) lands in row 1. A blank
				// filler of scaled height 100 follows in row 49.
				this.table4.Attach (lbl, (uint)(0), (uint)((0)+1), (uint)(i-1), (uint)((i-1)+1));
			}
			Fixed fx = new Fixed();
			fx.HeightRequest = ViewUtils.scaleHeight(100);
			this.table4.Attach (fx, (uint)(0), (uint)((0)+1), (uint)(49), (uint)(50));

			
			this.scrolledwindow3.HeightRequest = ViewUtils.scaleHeight(50);
			this.table3.HeightRequest = ViewUtils.scaleHeight(30);
			this.table3.Homogeneous = true;

			// Column headers 1 to 10 with the same scaled width of 110, followed by a blank column
			// of that width.
			for (int i=1; i<=10; i++){
				Label lbl = new Label(i.ToString());
				lbl.ModifyFont(Pango.FontDescription.FromString("Bold " + ViewUtils.scale(13)));
				lbl.WidthRequest = ViewUtils.scale(110);
				lbl.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255,255,255));
				lbl.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
				this.table3.Attach (lbl, (uint)(i-1), (uint)((i-1)+1), (uint)(0), (uint)((0)+1));
			}
			Label lbl1 = new Label("            ");
			lbl1.WidthRequest = ViewUtils.scale(110);
			this.table3.Attach (lbl1, (uint)(10), (uint)((10)+1), (uint)(0), (uint)((0)+1));

			// Copies the map's horizontal offset to the header strip and its vertical offset to
			// the time column, so both strips follow the map when it scrolls.
			ScroolBarLarge2.Hadjustment.ValueChanged += delegate(object sender, EventArgs args) {
				scrolledwindow3.Hadjustment.Value = ScroolBarLarge2.Hadjustment.Value;
			};
			ScroolBarLarge2.Vadjustment.ValueChanged += delegate(object sender, EventArgs args) {
				scrolledwindow2.Vadjustment.Value = ScroolBarLarge2.Vadjustment.Value;
			};
			this.ScroolBarLarge2.Add((Gtk.Widget)tblMap);
		}

		
		/// <summary>
		/// Refuses when GlobalVars.IsOffline is set. Otherwise it opens the booking dialog with
		/// this window and the selected calendar date.
		/// </summary>
		protected void HandleBtnMakeReservationClicked (object sender)
		{
			if(GlobalVars.IsOffline) {
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(38595));
				return;
			}
			
			MakeReservationDG dlg = new MakeReservationDG(this, 1, this.mainCalendar.Date);
			dlg.ShowAll();
			
		}
		
		/// <summary>
		/// Scales the image to exactly width by height with bilinear filtering, without keeping the
		/// aspect ratio.
		/// </summary>
		private Pixbuf LoadPixbuf(string imageUri, int width, int height)
		{
			Pixbuf p1 = new Pixbuf(imageUri);
			return p1.ScaleSimple(width, height,Gdk.InterpType.Bilinear);
		}
	}
}
