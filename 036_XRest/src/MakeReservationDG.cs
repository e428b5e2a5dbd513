/*
 * Runs a modal form for booking a table. The user gives a date, start and end times from half-hour
 * lists, a customer, a table number, a party size and free-text notes. Build lays out the widgets
 * and wires the buttons. InitializeGUI fills the time and customer lists and hooks the customer
 * combo, so choosing a customer shows that customer's phone. Focusing an entry or the notes view
 * remembers it for the keyboard button. Saving parses every field, checks the times and the
 * parent's reservations for a clash, stores the booking, refreshes the parent's map and closes the
 * form.
 */
using System;
using Gtk;
using RalnoRa.Data;
using System.Collections.Generic;
using System.Linq;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using System.Globalization;
namespace XRest
{
	/// <summary>
	/// Both constructors make the form modal and transient for a TableReservationDG, whose
	/// reservationsList is read for clashes and replaced after a save.
	/// </summary>
	public class MakeReservationDG : Gtk.Window
	{
		private Gtk.VBox vbox4;
		private Gtk.HBox hbox3;
		private Gtk.Label lblTitle;
		private Gtk.VBox vbox1;
		private Gtk.HSeparator hseparator1;
		private Gtk.Table table5;
		private Gtk.Fixed fixed3;
		private Gtk.Fixed fixed4;
		private Gtk.HBox hbox2;
		private Gtk.ComboBox cmbStartHour;
		private Gtk.Label label6;
		private Gtk.ComboBox cmbFinishHour;
		private Gtk.HBox hbox4;
		private Gtk.ComboBox cmbCliente;
		private XDctrButtonWT button3;
		private Gtk.HBox hbox5;
		private Gtk.Entry txtDay;
		private Gtk.Label label3;
		private Gtk.Entry txtMonth;
		private Gtk.Label label7;
		private Gtk.Entry txtYear;
		private Gtk.Label label1;
		private Gtk.Label label2;
		private Gtk.Label label4;
		private Gtk.Label label5;
		private Gtk.Label label8;
		private Gtk.Label label9;
		private Gtk.Entry txtMobile;
		private Gtk.Entry txtNumberOfPersons;
		private Gtk.Entry txtTable;
		private Gtk.Fixed fixed1;
		private Gtk.Fixed fixed2;
		private Gtk.Table table7;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TextView txtObs;
		private Gtk.HBox hbox1;
		private XDctrButtonWT btnSave;
		private XDctrButtonWT btnKeyBoard;
		private Gtk.Fixed fixed7;
		private XDctrButtonWT btnExit;
		private Gtk.Label label10;

		/// <summary>
		/// Holds the existing reservations used by the clash check; after a successful save, its
		/// list is reloaded and ChangeReserveMap is called on it.
		/// </summary>
		TableReservationDG parentWindow;

		/// <summary>
		/// Builds the whole widget tree on a fixed-size background, then wires button clicks and
		/// focus handlers. The window is shown before any handler is attached. TypeHint is set to
		/// Utility here, but the first constructor overrides it afterwards.
		/// </summary>
		protected virtual void Build()
		{
			Name = "XRest.MakeReservationDG";
			Title = string.Format(Language.Translate(10395));
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Resizable = false;

			vbox4 = new Gtk.VBox { Name = "vbox4", Spacing = ViewUtils.scale(6), BorderWidth = 15 };

			hbox3 = new Gtk.HBox { Name = "hbox3", Spacing = ViewUtils.scale(6) };
			lblTitle = new Gtk.Label { Name = "lblTitle", LabelProp = string.Format(Language.Translate(10396)) };
			PackInBox(hbox3, lblTitle, 0, false, false);
			PackInBox(vbox4, hbox3, 0, false, false);

			vbox1 = new Gtk.VBox { Name = "vbox1", Spacing = ViewUtils.scale(6) };
			hseparator1 = new Gtk.HSeparator { Name = "hseparator1" };
			PackInBox(vbox1, hseparator1, 0, false, false);
			PackInBox(vbox4, vbox1, 1, false, false);

			// In table5, column 0 holds the labels and column 1 the inputs. Row 0 is the date, row
			// 1 the hours, row 2 the table number, row 3 a spacer, row 4 the customer, row 5 the
			// phone and row 6 the party size.
			table5 = new Gtk.Table(8, 2, false) { Name = "table5", RowSpacing = 6, ColumnSpacing = 6 };

			fixed3 = new Gtk.Fixed { Name = "fixed3", HeightRequest = ViewUtils.scaleHeight(20), HasWindow = false };
			AttachToTable(table5, fixed3, 3, 1);
			fixed4 = new Gtk.Fixed { Name = "fixed4", HeightRequest = ViewUtils.scaleHeight(20), HasWindow = false };
			AttachToTable(table5, fixed4, 3, 0);

			hbox2 = new Gtk.HBox { Name = "hbox2", Spacing = 6 };
			cmbStartHour = Gtk.ComboBox.NewText();
			cmbStartHour.Name = "cmbStartHour";
			cmbStartHour.WidthRequest = ViewUtils.scale(90);
			PackInBox(hbox2, cmbStartHour, 0, false, false);
			label6 = new Gtk.Label { Name = "label6", WidthRequest = ViewUtils.scale(30), LabelProp = "a" };
			PackInBox(hbox2, label6, 1, false, false);
			cmbFinishHour = Gtk.ComboBox.NewText();
			cmbFinishHour.Name = "cmbFinishHour";
			cmbFinishHour.WidthRequest = ViewUtils.scale(90);
			PackInBox(hbox2, cmbFinishHour, 2, false, false);
			AttachToTable(table5, hbox2, 1, 1);

			hbox4 = new Gtk.HBox { Name = "hbox4", Spacing = 6 };
			cmbCliente = Gtk.ComboBox.NewText();
			cmbCliente.Name = "cmbCliente";
			cmbCliente.WidthRequest = ViewUtils.scale(200);
			PackInBox(hbox4, cmbCliente, 0, false, false);
			button3 = new XDctrButtonWT();
			button3.Name = "button3";
			button3.WidthRequest = ViewUtils.scale(50);
			button3.HeightRequest = ViewUtils.scaleHeight(50);
			button3.CanFocus = true;
			button3.Text = "+";
			PackInBox(hbox4, button3, 1, false, false);
			AttachToTable(table5, hbox4, 4, 1);

			hbox5 = new Gtk.HBox { Name = "hbox5", Spacing = 6 };
			txtDay = CreateEntry("txtDay");
			txtDay.WidthRequest = ViewUtils.scale(30);
			PackInBox(hbox5, txtDay, 0, true, true);
			label3 = new Gtk.Label { Name = "label3", LabelProp = "/" };
			PackInBox(hbox5, label3, 1, false, false);
			txtMonth = CreateEntry("txtMonth");
			txtMonth.WidthRequest = ViewUtils.scale(30);
			PackInBox(hbox5, txtMonth, 2, true, true);
			label7 = new Gtk.Label { Name = "label7", LabelProp = "/" };
			PackInBox(hbox5, label7, 3, false, false);
			txtYear = CreateEntry("txtYear");
			txtYear.WidthRequest = ViewUtils.scale(50);
			PackInBox(hbox5, txtYear, 4, true, true);
			AttachToTable(table5, hbox5, 0, 1);

			label1 = CreateFieldLabel("label1", string.Format(Language.Translate(10397) + ":"));
			AttachToTable(table5, label1, 2, 0);
			label2 = CreateFieldLabel("label2", string.Format(Language.Translate(10398) + ":"));
			AttachToTable(table5, label2, 6, 0);
			label4 = CreateFieldLabel("label4", string.Format(Language.Translate(10151) + ":"));
			AttachToTable(table5, label4, 0, 0);
			label5 = CreateFieldLabel("label5", string.Format(Language.Translate(10152) + ":"));
			AttachToTable(table5, label5, 1, 0);
			label8 = CreateFieldLabel("label8", string.Format(Language.Translate(2502) + ":"));
			AttachToTable(table5, label8, 5, 0);
			label9 = CreateFieldLabel("label9", string.Format(Language.Translate(4235) + ":"));
			AttachToTable(table5, label9, 4, 0);

			txtMobile = CreateEntry("txtMobile");
			// The phone entry is read-only for the user; only the customer combo's Changed handler
			// writes to it.
			txtMobile.Sensitive = false;
			AttachToTable(table5, txtMobile, 5, 1);
			txtNumberOfPersons = CreateEntry("txtNumberOfPersons");
			AttachToTable(table5, txtNumberOfPersons, 6, 1);
			txtTable = CreateEntry("txtTable");
			txtTable.WidthRequest = ViewUtils.scale(320);
			AttachToTable(table5, txtTable, 2, 1);

			// Added and then moved to position 2, so the grid follows the title box and the
			// separator box in vbox4.
			vbox4.Add(table5);
			((Gtk.Box.BoxChild)vbox4[table5]).Position = 2;

			fixed1 = new Gtk.Fixed { Name = "fixed1", HeightRequest = ViewUtils.scaleHeight(20), HasWindow = false };
			PackInBox(vbox4, fixed1, 3, false, false);
			fixed2 = new Gtk.Fixed { Name = "fixed2", HeightRequest = ViewUtils.scaleHeight(10), HasWindow = false };
			PackInBox(vbox4, fixed2, 4, false, false);

			table7 = new Gtk.Table(3, 1, false) { Name = "table7", RowSpacing = 6, ColumnSpacing = 6 };

			GtkScrolledWindow = new Gtk.ScrolledWindow { Name = "GtkScrolledWindow", WidthRequest = ViewUtils.scale(400), ShadowType = Gtk.ShadowType.In };
			txtObs = new Gtk.TextView { Name = "txtObs", CanFocus = true };
			GtkScrolledWindow.Add(txtObs);
			// Only the notes area gets Expand as well as Fill vertically, so it takes any spare
			// height in table7 while the other rows keep their natural size.
			AttachToTable(table7, GtkScrolledWindow, 1, 0, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill);

			hbox1 = new Gtk.HBox { Name = "hbox1", Spacing = 6 };
			btnSave = new XDctrButtonWT(ButtonType.Save);
			btnSave.Name = "btnSave";
			btnSave.WidthRequest = ViewUtils.scale(100);
			btnSave.CanFocus = true;
			fixed7 = new Gtk.Fixed { Name = "fixed7", HasWindow = false };
			btnExit = new XDctrButtonWT(ButtonType.Exit);
			btnExit.Name = "btnExit";
			btnExit.WidthRequest = ViewUtils.scale(75);
			btnExit.HeightRequest = ViewUtils.scaleHeight(50);
			btnExit.CanFocus = true;
			btnKeyBoard = new XDctrButtonWT(ButtonType.Keyboard);
			btnKeyBoard.Name = "btnKeyBoard";
			btnKeyBoard.CanFocus = true;
			// The keyboard button sits on the left, and fixed7 expands to push Exit and Save to
			// the right edge.
			hbox1.PackStart(btnKeyBoard, false, false, 6);
			hbox1.PackStart(fixed7, true, false, 6);
			hbox1.PackStart(btnExit, false, false, 6);
			hbox1.PackStart(btnSave, false, false, 6);
			AttachToTable(table7, hbox1, 2, 0);

			label10 = CreateFieldLabel("label10", string.Format(Language.Translate(827)));
			AttachToTable(table7, label10, 0, 0);

			PackInBox(vbox4, table7, 5, true, true);

			// The background Fixed and the window both request the same scaled 430 by 555 size,
			// and vbox4 is placed at its top-left corner.
			Gtk.Fixed background = new Gtk.Fixed { WidthRequest = ViewUtils.scale(430), HeightRequest = ViewUtils.scaleHeight(555) };
			vbox4.HeightRequest = ViewUtils.scaleHeight(555);
			SkinUtilsUI.Background.SetFixedBackgroundColor(background, ViewUtils.scale(430), ViewUtils.scaleHeight(555));
			background.Put(vbox4, 0, 0);
			Add(background);
			WidthRequest = ViewUtils.scale(430);
			HeightRequest = ViewUtils.scaleHeight(555);
			ShowAll();

			// The "+" button opens the new-customer form, Save runs saveReservation, Exit closes
			// the window and the keyboard button opens an on-screen keyboard.
			button3.Clicked += OnButton3Clicked;
			btnSave.Clicked += OnButton1Clicked;
			btnExit.Clicked += OnButton2Clicked;
			btnKeyBoard.Clicked += HandleClicked;

			// All six entries, txtMobile included, are renamed to one shared name, replacing the
			// names given by CreateEntry. HandleClicked checks this name to choose the numeric
			// keypad, so every entry on this form gets the keypad.
			foreach (Gtk.Entry numberEntry in new Gtk.Entry[] { txtDay, txtMobile, txtMonth, txtNumberOfPersons, txtTable, txtYear })
				numberEntry.Name = "XDctrNumbersEntry";

			// Only these seven widgets update currentFocusedObject; the combo boxes do not.
			txtDay.FocusInEvent += ActivateKeyboard;
			txtMobile.FocusInEvent += ActivateKeyboard;
			txtMonth.FocusInEvent += ActivateKeyboard;
			txtNumberOfPersons.FocusInEvent += ActivateKeyboard;
			txtObs.FocusInEvent += ActivateKeyboard;
			txtTable.FocusInEvent += ActivateKeyboard;
			txtYear.FocusInEvent += ActivateKeyboard;
		}

		private static Gtk.Entry CreateEntry(string name)
		{
			return new Gtk.Entry { Name = name, CanFocus = true, IsEditable = true, InvisibleChar = '●' };
		}

		private static Gtk.Label CreateFieldLabel(string name, string text)
		{
			return new Gtk.Label { Name = name, Xalign = 0f, LabelProp = text };
		}

		/// <summary>
		/// Adds the widget and then sets its packing through BoxChild. Setting Position reorders
		/// the box, so the final order follows the positions passed in rather than the order of the
		/// calls.
		/// </summary>
		private static void PackInBox(Gtk.Box box, Gtk.Widget widget, int position, bool expand, bool fill)
		{
			box.Add(widget);
			Gtk.Box.BoxChild child = (Gtk.Box.BoxChild)box[widget];
			child.Position = position;
			child.Expand = expand;
			child.Fill = fill;
		}

		/// <summary>
		/// Places the widget in exactly one cell, with top as the row and left as the column. It
		/// always fills horizontally; vertical behaviour defaults to Fill.
		/// </summary>
		private static void AttachToTable(Gtk.Table table, Gtk.Widget widget, uint top, uint left, Gtk.AttachOptions yOptions = Gtk.AttachOptions.Fill)
		{
			table.Add(widget);
			Gtk.Table.TableChild child = (Gtk.Table.TableChild)table[widget];
			child.TopAttach = top;
			child.BottomAttach = top + 1;
			child.LeftAttach = left;
			child.RightAttach = left + 1;
			child.XOptions = Gtk.AttachOptions.Fill;
			child.YOptions = yOptions;
		}

		/// <summary>
		/// Build runs before modality and the parent are set, and the Dialog type hint replaces the
		/// Utility hint set inside Build.
		/// </summary>
		public MakeReservationDG(TableReservationDG parentWindow) : 
				base(Gtk.WindowType.Toplevel)
		{
			this.Build();
			Resizable = false;
			this.Modal = true;
			this.parentWindow = parentWindow;
			this.TransientFor = parentWindow;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			InitializeGUI ();
		}
		/// <summary>
		/// Keeps the last focused entry or text view; it is not cleared when focus moves to a
		/// button, so the keyboard button can still write to it.
		/// </summary>
		object currentFocusedObject;
		/// <summary>
		/// The keyboard button is disabled first and re-enabled only when the sender's exact
		/// runtime type matches one of the three checks. A subclass of Gtk.Entry would therefore
		/// not match, and focusing it leaves the button disabled.
		/// </summary>
		protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
		{
			this.btnKeyBoard.Sensitive = false;

			if(sender.GetType() == typeof (Gtk.Entry) && (sender as Gtk.Entry).IsFocus ){
				currentFocusedObject = sender;
				this.btnKeyBoard.Sensitive = true;
			}
			if(sender.GetType() == typeof (Gtk.TextView) && (sender as Gtk.TextView).IsFocus ){
				currentFocusedObject = sender;
				this.btnKeyBoard.Sensitive = true;
			}
			if(sender.GetType() == typeof (FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus ){
				currentFocusedObject = sender;
				this.btnKeyBoard.Sensitive = true;
			}
		}



		/// <summary>
		/// Does nothing until a supported widget has been focused at least once.
		/// </summary>
		private void HandleClicked (XDctrButtonWT button)
		{
			
			if(currentFocusedObject != null){
				if(currentFocusedObject.GetType() == typeof (Gtk.Entry)){
					Gtk.Entry entry = currentFocusedObject as Gtk.Entry;

					
					// The numeric keypad's Run result is cast to decimal, and its string form
					// replaces the entry's text.
					if(entry.Name.ToString().Equals ("XDctrNumbersEntry")){
						XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT  (this, "",false,"" );
						decimal result = (decimal) (numericKeyboard.Run() );
									
						entry.Text = result.ToString();
						return;
					}
					// Entries without the shared name go to the full keyboard, which is given the
					// entry by reference.
					Gtk.Entry t = currentFocusedObject as Gtk.Entry;
					
					KeyboardWT keyboard = new KeyboardWT (this,ref t,false,true);  
					this.ShowAll();
				} else if (currentFocusedObject.GetType() == typeof (Gtk.TextView)){
					Gtk.TextView s = currentFocusedObject as Gtk.TextView;
					KeyboardWT keyboard = new KeyboardWT (this, ref s, false,true) ;
					keyboard.Modal = true;
				}
			}
		}



		/// <summary>
		/// Opens the form preset for one table and time. The given time is inserted at index 0 of
		/// both hour lists and selected, so start and end both begin at that time. For example,
		/// 9:05 becomes "09,05" with a comma separator. Because the lists' own entries are not
		/// zero-padded below ten, this preset appears as an extra entry.
		/// </summary>
		public MakeReservationDG (TableReservationDG parentWindow, int table, DateTime dateTime) : base (Gtk.WindowType.Toplevel)
		{
			this.parentWindow = parentWindow;
			Decorated = false;
			this.Modal = true;
			this.TransientFor = parentWindow;
			this.Build();
			InitializeGUI ();
			this.txtDay.Text = dateTime.Day.ToString();
			this.txtMonth.Text = dateTime.Month.ToString();
			this.txtYear.Text = dateTime.Year.ToString();
			this.cmbStartHour.InsertText(0,dateTime.Hour.ToString("00") + NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + dateTime.Minute.ToString ("00"));
			this.cmbStartHour.Active = 0;
			this.cmbFinishHour.InsertText(0,dateTime.Hour.ToString("00") + NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + dateTime.Minute.ToString ("00"));
			this.cmbFinishHour.Active = 0;
			this.txtTable.Text = table.ToString ();
		}
		/// <summary>
		/// Each change takes the customer id before the first '-' in the combo text and shows that
		/// customer's Phone1. Any exception, including when nothing is selected, shows a translated
		/// fallback text instead.
		/// </summary>
		private void Behavoir(){
			cmbCliente.Changed += (a,b) => {
				try{
					
					txtMobile.Text = new EntityProvider().Get(cmbCliente.ActiveText.Split('-')[0]).Phone1;
				}catch(Exception ){
					txtMobile.Text = (Language.Translate(10400));
					
				}
			};
		}
		/// <summary>
		/// Must run after Build, because it fills widgets that Build creates and hooks the customer
		/// combo.
		/// </summary>
		public void InitializeGUI(){
			this.Behavoir();
			// Even i gives the whole hour i/2, and odd i gives i/2 plus 0.3, shown as minutes. For
			// example, i=2 gives "1,00", i=3 gives "1,30" and i=48 gives "24,00", which becomes
			// "00,00". The final i=49 gives "24,30", which becomes "00,30", for 48 entries from
			// 1:00 to 0:30.
			for(int i = 2 ; i < 50 ; i++){
				String uni = (i/2).ToString ("0.00");
				String dec = (i/2 + 0.3).ToString ("0.00");
				if(uni.Equals ("24" + NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "00")){
					uni = "00" + NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "00";
				}
				if(dec.Equals ("24" + NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "30")){
					dec = "00" + NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "30";
				}
				if(i%2 == 0)
				{
					
					cmbStartHour.AppendText(uni);
					cmbFinishHour.AppendText(uni);
				}
				else{
					
					cmbStartHour.AppendText(dec);
					cmbFinishHour.AppendText(dec);
				}
			}
			SkinUtilsUI.Font.SetLabelFont(lblTitle,true,SkinUtilsUI.Font.FontSize.H2);
			LoadCustomers ();
		}
		/// <summary>
		/// Clear removes the combo's existing cell renderers, so a single new text renderer is
		/// packed. A new one-column ListStore replaces the old model, so reloading after adding a
		/// customer does not duplicate entries. A null result leaves the list empty.
		/// </summary>
		void LoadCustomers(){
			List<Entity> customers = new EntityProvider ().GetAll();
			cmbCliente.Clear();
			Gtk.CellRendererText cell = new Gtk.CellRendererText();
			cmbCliente.PackStart(cell,false);
			cmbCliente.AddAttribute(cell,"text",0);
			ListStore store = new ListStore(typeof(string));
			cmbCliente.Model = store;
			if(customers != null){
				foreach(Entity user in customers)
				{
					// The "id-name" text is later split on the first '-' to recover the customer
					// id.
					cmbCliente.AppendText(user.Id + "-" + user.Name );
				}
			}
		}
		/// <summary>
		/// Parses every field inside one try block. Any failure, such as bad digits, an impossible
		/// date or a missing selection, ends with the same error message and leaves the form open.
		/// </summary>
		private void saveReservation(){
			ReservationProvider reservationProvider = new ReservationProvider();
			try{
				int day = int.Parse(this.txtDay.Text);
				int month = int.Parse (this.txtMonth.Text);
				int year = int.Parse (this.txtYear.Text);
				// An impossible date such as 31/2 makes the DateTime constructor throw, and the
				// general catch handles it.
				DateTime date = new DateTime(year,month,day);
				// Only the time of day matters here, so both hours are placed on the same fixed
				// date, and an end at midnight after a later start falls on the next day. The combo
				// text is split on the first character of the currency decimal separator, the same
				// separator used to build the entries.
				// For example, "13,30" gives hour 13 and minute 30.
				DateTime startDateTime = new DateTime(1990,1,1,int.Parse (cmbStartHour.ActiveText.Split(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator[0])[0]),int.Parse (cmbStartHour.ActiveText.Split(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator[0])[1]),0);
				DateTime endDateTime = new DateTime(1990,1,1,int.Parse (cmbFinishHour.ActiveText.Split(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator[0])[0]),int.Parse (cmbFinishHour.ActiveText.Split(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator[0])[1]),0);
				// Both "00,00" and "00,30" have hour 0, so either one moves a later-starting
				// reservation to the next day.
				if (endDateTime.Hour == 0 && startDateTime.Hour != 0)
					endDateTime = endDateTime.AddDays(1);
				// With no customer selected, ActiveText is null, and the resulting exception goes
				// to the general catch.
				int idClient = int.Parse(cmbCliente.ActiveText.Split('-')[0]);
				int tableNumber = int.Parse (txtTable.Text);
				int numberOfPersons = int.Parse(txtNumberOfPersons.Text);
				string obs = this.txtObs.Buffer.Text;
				// An end equal to the start is accepted; only an end strictly earlier than the
				// start is rejected.
				if(endDateTime < startDateTime)
				{
					MessageDG.ShowError(this, Constant.ApplicationName,Language.Translate(10401));
				}
				else{
					// A clash needs the same table and the same calendar day, compared as
					// dd/MM/yyyy text. The time checks include both ends, so touching slots also
					// clash. For example, with stored hours built as here, an existing 13:00–14:00
					// booking blocks a new 14:00–15:00 one, because 14:00 is at least 13:00 and at
					// most 14:00.
					if(this.parentWindow.reservationsList.Where(item =>  (item.TableNumber == tableNumber ? 
					(item.Date.ToString("dd/MM/yyyy").Equals(date.ToString("dd/MM/yyyy")) ? 
					(startDateTime >= item.StartHour && startDateTime <= item.EndHour) || 
						(endDateTime >= item.StartHour && startDateTime <= item.EndHour) :
				         false) : false) ).Any()){
					    	MessageDG.ShowError(this, Constant.ApplicationName,Language.Translate(10402));

					}
				else{
					// After saving, the parent's whole list is reloaded from the provider rather
					// than appended to, and then its map is redrawn before this form closes.
					ReservationBE reservation = new ReservationBE(date,startDateTime,endDateTime,tableNumber,idClient,numberOfPersons,obs);
					reservationProvider.Save(reservation,true);
					this.parentWindow.reservationsList =reservationProvider.GetAll();
					this.parentWindow.ChangeReserveMap();
					Destroy();
				}
				}
				
			}
			catch(FormatException){

				// Both catch blocks show the same translated message, so the user is not told
				// which field failed.
				MessageDG.ShowError(this, Constant.ApplicationName,Language.Translate(10403));
			}
			catch(Exception){
				MessageDG.ShowError(this, Constant.ApplicationName,Language.Translate(10403));

			}
		}
		/// <summary>
		/// Exit closes the form without saving anything.
		/// </summary>
		protected void OnButton2Clicked (object sender)
		{
			Destroy ();
		}

		protected void OnButton1Clicked (object sender)
		{
			saveReservation ();
		}

		/// <summary>
		/// Opens the customer form and reloads the customer list when its edition-done event fires.
		/// The handler is attached after ShowAll.
		/// </summary>
		protected void OnButton3Clicked (object sender)
		{
			CustomerTempUI newCustomer = new CustomerTempUI (this,false);
			newCustomer.ShowAll ();
			newCustomer.editionDoneEvent +=  delegate(Entity entity) {
			LoadCustomers ();
			};
		}
	}
}
