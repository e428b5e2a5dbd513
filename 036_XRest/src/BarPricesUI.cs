/*
 * A modal dialog for maintaining bar price records, where each record pairs an Id with a PriceId
 * that must match one of the price table headers loaded at construction. The constructor loads
 * those headers, builds the widgets with MyBuild, then loads every record from BarPricesProvider
 * into a grid placed in hbox5. Activating a row copies its values into the two numeric fields and
 * enables Delete. Save inserts or updates by the typed Id, Delete removes by the typed Id, and
 * both then clear the fields and reload the grid from the provider. Closing refreshes
 * GlobalVars.GlobalListBarPrices from the provider before destroying the window. Focusing either
 * numeric field records that entry and enables the keyboard button, which opens a numeric or full
 * on-screen keyboard for it.
 */
using Gtk;
using System;
using System.Linq;
using System.Drawing.Printing;
using System.Collections.Generic;

using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using static XRest.SkinUtilsUI;

namespace XRest
{
	/// <summary>
	/// Borderless modal window, transient for the parent passed to the constructor.
	/// </summary>
	public class BarPricesUI : Gtk.Window
	{
		#region UI Widgets
		Gtk.VBox vbox2;
		Gtk.HBox hbox2;
		Gtk.VBox vbox3;
		NotebookXD notebook1;
		Gtk.VBox vbox4;
		Gtk.HBox hbox3;
		Gtk.Label labelId;
		XDctrNumbersWT txtId;
		Gtk.Fixed fixed2;
		Gtk.HBox hbox4;
		Gtk.Label labelPrice;
		XDctrNumbersWT txtPrice;
		Gtk.Fixed fixed4;
		Gtk.Label label1;
		Gtk.Fixed fixed3;
		Gtk.HBox hbox5;
		Gtk.HBox hbox1;
		XDctrButtonWT keyboardButton;
		Gtk.Fixed fixed1;
		XDctrButtonWT buttonDelete;
		XDctrButtonWT buttonClose;
		XDctrButtonWT buttonSave;
		#endregion

		#region Widget Data Variables
		Gtk.Window parentWindow;
		/// <summary>
		/// The last entry or text view that reported focus while focused; OpenKeyboard targets it,
		/// and it stays set after focus moves elsewhere.
		/// </summary>
		object currentFocusedObject;
		#endregion

		#region Variables Data Grid
		/// <summary>
		/// The grid shows _listPrices, which ReloadList replaces with a fresh provider read after
		/// each save or delete.
		/// </summary>
		DataGridList<RalnoRa.Entities.BarPricesBE> gridPrices;
		List<RalnoRa.Entities.BarPricesBE> _listPrices;
		BarPricesProvider _pricesControl;
		/// <summary>
		/// Holds the record from the last row activation, or a new empty record when none could be
		/// read.
		/// </summary>
		BarPricesBE _prices;

		PriceTableManager _priceTableManager;
		/// <summary>
		/// Read once in the constructor and never reloaded, so Save checks PriceId only against
		/// headers that existed when the window opened.
		/// </summary>
		List<PriceTable> _priceTableList;

		#endregion
		#region Constructor
		/// <summary>
		/// MyBuild must run before the grid is added, because hbox5 is only created inside MyBuild.
		/// </summary>
		public BarPricesUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
		{
			_priceTableManager = new PriceTableManager();
			_priceTableList = _priceTableManager.GetAllPriceTableHeadersList(false);

			parentWindow = parent;
			this.DeleteEvent += new Gtk.DeleteEventHandler(OnDeleteEvent);
			this.TransientFor = parent;
			// MyBuild sets TypeHint to Utility afterwards, so that value replaces this one.
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			MyBuild ();
			// Decorated is set false again after MyBuild, which also sets it false.
			this.Decorated = false;

			_pricesControl = new BarPricesProvider();
			_listPrices = _pricesControl.GetAll();
			_prices = new BarPricesBE();

			// Each column spec is a comma-separated triple of translated header, BarPricesBE
			// property name and alignment, giving an Id column and a PriceId column.
			gridPrices = new DataGridList<RalnoRa.Entities.BarPricesBE> (
				_listPrices, new string[] {
					Language.Translate(2071) + ",Id,right",
					Language.Translate(6024) + ",PriceId,right"
				}
			);

			gridPrices.RowActivated += new RowActivatedHandler (OnRowActivated);
			gridPrices.SetDataGridLines (Gtk.TreeViewGridLines.Both);
			gridPrices.ShowAll ();

			hbox5.Add (gridPrices);
			hbox5.ShowAll ();

		}

		/// <summary>
		/// Lays out a left column (a one-tab notebook holding the Id and Price rows above a
		/// 150-pixel spacer), the grid container hbox5 to its right, and a bottom row with the
		/// keyboard, Delete, Close and Save buttons. Everything is placed in a 450x325 background
		/// Fixed at offset 10,10.
		/// </summary>
		private void MyBuild()
		{
		//Widgets is Build.

			this.Name = "XRest.BarPricesDG";
			this.Title = Language.Translate (12296);
			this.TypeHint = Gdk.WindowTypeHint.Utility;
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.BorderWidth = ((uint)(6));
			this.Resizable = false;
			this.AllowGrow = false;
			this.Decorated = false;
			this.vbox2 = new Gtk.VBox ();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			this.hbox2 = new Gtk.HBox ();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			this.vbox3 = new Gtk.VBox ();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			this.notebook1 = new NotebookXD ();
			this.notebook1.CanFocus = true;
			this.notebook1.Name = "notebook1";
			this.vbox4 = new Gtk.VBox ();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;
			this.hbox3 = new Gtk.HBox ();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;
		//Container child hbox3.Gtk.Box+BoxChild
			this.labelId = new Gtk.Label ();
			this.labelId.WidthRequest = 70;
			this.labelId.Name = "labelId";
			this.labelId.Xalign = 0F;
			this.labelId.LabelProp = Language.Translate (4251);
			this.hbox3.Add (this.labelId);
			// The indexer returns the packing properties of the child just added; Expand and Fill
			// false keep the label at its requested 70-pixel width.
			Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox3 [this.labelId]));
			w1.Position = 0;
			w1.Expand = false;
			w1.Fill = false;
		//Container child hbox3.Gtk.Box+BoxChild
			this.txtId = new XDctrNumbersWT ();
			this.txtId.WidthRequest = 50;
			this.txtId.Events = Gdk.EventMask.ButtonPressMask;
			this.txtId.Name = "txtId";
			this.txtId.MaxCharacters = 0;
			this.txtId.ShowValidationsIcon = false;
			this.txtId.FontSize = 0;
			this.txtId.Desabled = false;
			this.txtId.AceptNull = false;
			this.txtId.AceptNegativeSignal = false;
			this.txtId.Height = 0;
			this.txtId.Width = 0;
			this.hbox3.Add (this.txtId);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox3 [this.txtId]));
			w2.Position = 1;
		//Container child hbox3.Gtk.Box+BoxChild
			this.fixed2 = new Gtk.Fixed ();
			this.fixed2.Name = "fixed2";
			this.fixed2.HasWindow = false;
			this.hbox3.Add (this.fixed2);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox3 [this.fixed2]));
			w3.Position = 2;
			this.vbox4.Add (this.hbox3);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.vbox4 [this.hbox3]));
			w4.Position = 0;
			w4.Expand = false;
			w4.Fill = false;
			this.hbox4 = new Gtk.HBox ();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
		//Container child hbox4.Gtk.Box+BoxChild
			this.labelPrice = new Gtk.Label ();
			this.labelPrice.WidthRequest = 70;
			this.labelPrice.Name = "labelPrice";
			this.labelPrice.Xalign = 0F;
			this.labelPrice.LabelProp = Language.Translate (4227);
			this.hbox4.Add (this.labelPrice);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox4 [this.labelPrice]));
			w5.Position = 0;
			w5.Expand = false;
			w5.Fill = false;
		//Container child hbox4.Gtk.Box+BoxChild
			this.txtPrice = new XDctrNumbersWT ();
			this.txtPrice.WidthRequest = 50;
			this.txtPrice.Events = Gdk.EventMask.ButtonPressMask;
			this.txtPrice.Name = "txtPrice";
			this.txtPrice.MaxCharacters = 0;
			this.txtPrice.ShowValidationsIcon = false;
			this.txtPrice.FontSize = 0;
			this.txtPrice.Desabled = false;
			this.txtPrice.AceptNull = false;
			this.txtPrice.AceptNegativeSignal = false;
			this.txtPrice.Height = 0;
			this.txtPrice.Width = 0;
			this.hbox4.Add (this.txtPrice);
			Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.hbox4 [this.txtPrice]));
			w6.Position = 1;
		//Container child hbox4.Gtk.Box+BoxChild
			this.fixed4 = new Gtk.Fixed ();
			this.fixed4.Name = "fixed4";
			this.fixed4.HasWindow = false;
			this.hbox4.Add (this.fixed4);
			Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.hbox4 [this.fixed4]));
			w7.Position = 2;
			this.vbox4.Add (this.hbox4);
			Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.vbox4 [this.hbox4]));
			w8.Position = 1;
			w8.Expand = false;
			w8.Fill = false;
			// The Id and Price rows become the notebook's only tab, titled with the same text as
			// the window.
			this.notebook1.AddNewTab(Language.Translate (12296), null, this.vbox4 );
			this.vbox3.Add (this.notebook1);
			Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.vbox3 [this.notebook1]));
			w10.Position = 0;
			w10.Expand = false;
			w10.Fill = false;
		//Container child vbox3.Gtk.Box+BoxChild
			this.fixed3 = new Gtk.Fixed ();
			// Empty Fixed used as a vertical spacer below the notebook.
			this.fixed3.HeightRequest = 150;
			this.fixed3.Name = "fixed3";
			this.fixed3.HasWindow = false;
			this.vbox3.Add (this.fixed3);
			Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.vbox3 [this.fixed3]));
			w11.Position = 1;
			w11.Expand = false;
			w11.Fill = false;
			this.hbox2.Add (this.vbox3);
			Gtk.Box.BoxChild w12 = ((Gtk.Box.BoxChild)(this.hbox2 [this.vbox3]));
			w12.Position = 0;
		//Container child hbox2.Gtk.Box+BoxChild
			this.hbox5 = new Gtk.HBox ();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 6;
			this.hbox2.Add (this.hbox5);
			Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(this.hbox2 [this.hbox5]));
			w13.Position = 1;
			this.vbox2.Add (this.hbox2);
			Gtk.Box.BoxChild w14 = ((Gtk.Box.BoxChild)(this.vbox2 [this.hbox2]));
			w14.Position = 0;
			w14.Expand = false;
			w14.Fill = false;
		//Container child vbox2.Gtk.Box+BoxChild
			this.hbox1 = new Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
		//Container child hbox1.Gtk.Box+BoxChild
			this.keyboardButton = new XDctrButtonWT (ButtonType.ShowKeyboard);
			this.keyboardButton.CanFocus = true;
			this.keyboardButton.Name = "keyboardButton";
			this.hbox1.Add (this.keyboardButton);
			Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.hbox1 [this.keyboardButton]));
			w15.Position = 0;
			w15.Expand = false;
			w15.Fill = false;
		//Container child hbox1.Gtk.Box+BoxChild
			this.fixed1 = new Gtk.Fixed ();
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			this.hbox1.Add (this.fixed1);
			Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.hbox1 [this.fixed1]));
			w16.Position = 1;
		//Container child hbox1.Gtk.Box+BoxChild
			this.buttonDelete = new XDctrButtonWT (ButtonType.Delete);
			this.buttonDelete.WidthRequest = 90;
			this.buttonDelete.HeightRequest = 40;
			// Delete starts disabled; only OnRowActivated enables it, and CleanUp disables it
			// again.
			this.buttonDelete.Sensitive = false;
			this.buttonDelete.CanFocus = true;
			this.buttonDelete.Name = "buttonDelete";
			this.hbox1.Add (this.buttonDelete);
			Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hbox1 [this.buttonDelete]));
			w17.Position = 2;
			w17.Expand = false;
			w17.Fill = false;
		//Container child hbox1.Gtk.Box+BoxChild
			this.buttonClose = new XDctrButtonWT (ButtonType.Close);
			this.buttonClose.WidthRequest = 90;
			this.buttonClose.HeightRequest = 40;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
			this.hbox1.Add (this.buttonClose);
			Gtk.Box.BoxChild w18 = ((Gtk.Box.BoxChild)(this.hbox1 [this.buttonClose]));
			w18.Position = 3;
			w18.Expand = false;
			w18.Fill = false;
		//Container child hbox1.Gtk.Box+BoxChild
			this.buttonSave = new XDctrButtonWT (ButtonType.Save);
			this.buttonSave.WidthRequest = 90;
			this.buttonSave.HeightRequest = 40;
			this.buttonSave.CanFocus = true;
			this.buttonSave.Name = "buttonSave";
			this.hbox1.Add (this.buttonSave);
			Gtk.Box.BoxChild w19 = ((Gtk.Box.BoxChild)(this.hbox1 [this.buttonSave]));
			w19.Position = 4;
			w19.Expand = false;
			w19.Fill = false;
			this.vbox2.Add (this.hbox1);
			Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(this.vbox2 [this.hbox1]));
			w20.Position = 1;
			w20.Expand = false;
			w20.Fill = false;
			this.Resizable = false;
			this.WidthRequest = 450;
			this.HeightRequest = 325;
		//Forze Minimal Size of Form


			this.vbox2.WidthRequest = 415;
		//Set Background on Fixed
			Fixed myFixedBack = new Fixed();
			// The background Fixed matches the window's requested 450x325 size so the colour fills
			// the whole window.
			myFixedBack.WidthRequest = 450;
			myFixedBack.HeightRequest = 325;
			this.Add(myFixedBack);
			Background.SetFixedBackgroundColor (myFixedBack, 450, 325);
			myFixedBack.Put(this.vbox2, 10, 10);


		//Events
			//Set States of Buttons for Keyboard Entry
			keyboardButton.Sensitive = false;
			// The keyboard button starts disabled and is enabled only by ActivateKeyboard when a
			// field gains focus.
			keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
			//Events
			txtId.CurrentEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
			txtPrice.CurrentEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
			//Buttons Actions
			buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClicked);
			buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCloseClicked);
			buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClicked);
		}
		#endregion
		#region Event Handlers

		/// <summary>
		/// Reads the selected record from the grid into _prices. A null selection or any exception
		/// resets _prices to an empty record and clears the fields, so a failed read never leaves
		/// stale values displayed.
		/// </summary>
		protected void OnRowActivated (object o, RowActivatedArgs args)
		{

			try {
				_prices = gridPrices.GetSelectedDocument ();
				if (_prices == null) {
					_prices = new BarPricesBE();
					CleanUp ();
				} else {
					txtId.Text = _prices.Id.ToString();
					txtPrice.Text = _prices.PriceId.ToString ();
					buttonDelete.Sensitive = true;
				}
				
			} catch (Exception) {
				_prices = new BarPricesBE();
				CleanUp ();
			}
		}

		/// <summary>
		/// Clears both fields and disables Delete; _prices itself is not reset here.
		/// </summary>
		public void CleanUp()
		{
			txtId.Text = "";
			txtPrice.Text = "";
			buttonDelete.Sensitive = false;
		}

	/// <summary>
	/// On delete event.
	/// </summary>
	/// <param name='o'>
	/// O.
	/// </param>
	/// <param name='args'>
	/// Arguments.
	/// </param>
	protected void OnDeleteEvent (object o, Gtk.DeleteEventArgs args)
	{
		// Refreshes the shared global list from the provider so saves and deletes made here become
		// visible to the rest of the program; Close also runs this path.
		GlobalVars.GlobalListBarPrices = _pricesControl.GetAll ();
		Destroy ();
	}
	#endregion

		#region Events FOR Keyboard's Use
		/// <summary>
		/// Activates the keyboard button.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		/// <param name='args'>
		/// Arguments.
		/// </param>
		protected void ActivateKeyboard(object sender,Gtk.FocusInEventArgs args)
		{
			// Disabled first so that a sender of any other type leaves the button disabled.
			keyboardButton.Sensitive = false;
			//Activate them when a Gtk.Entry has focus
			if (sender.GetType () == typeof(Gtk.Entry))
			{

				// GetType is compared exactly, so only an instance of exactly Gtk.Entry matches
				// here, not a subclass.
				if((sender as Gtk.Entry).IsFocus)
				{
					currentFocusedObject = sender;
					//Activate ShowKeyboard Button
					keyboardButton.Sensitive = true;
				}

			}

			if (sender.GetType () == typeof(Gtk.TextView))
			{
				if((sender as Gtk.TextView).IsFocus)
				{
					currentFocusedObject = sender;
					//Activate ShowKeyboard Button
					keyboardButton.Sensitive = true;
				}
			}

			if (sender.GetType () == typeof(FormatedEntryWT))
			{
				if((sender as FormatedEntryWT).IsFocus)
				{
					currentFocusedObject = sender;
					//Activate ShowKeyboard Button
					keyboardButton.Sensitive = true;
				}
			}



		}
		/// <summary>
		/// Opens the keyboard button.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		protected  void OpenKeyboard(XDctrButtonWT sender)
		{

			// Does nothing when no field has been focused yet.
			if (currentFocusedObject != null)
			{

				if (currentFocusedObject.GetType () == typeof(Gtk.Entry)) {
					Gtk.Entry currentEntry = currentFocusedObject as Gtk.Entry;
					//Si es un XDctrNumbersEntry, hacerlo flotarme para Numericos
					if (currentEntry.Name.ToString ().Equals ("XDctrNumbersEntry")) {
						XDctrNumericKeyboardWT tmpNumericKeyboard = new XDctrNumericKeyboardWT (this, "", false, "");
						decimal temp = tmpNumericKeyboard.RunDecimal ();
						currentEntry.Text = temp.ToString ();
					}
				else {
					Gtk.Entry argument = currentFocusedObject as Gtk.Entry;
						// The entry is passed by reference to KeyboardWT, and ShowAll runs again
						// afterwards.
						new KeyboardWT (this, ref argument, false, true);
					this.ShowAll ();
				}
				}
				else {
					if (currentFocusedObject.GetType () == typeof(Gtk.TextView)) {
						Gtk.TextView argument = currentFocusedObject as Gtk.TextView;
						// Text views always get the full keyboard, made modal after it is created.
						KeyboardWT myKeyboard = new KeyboardWT (this, ref argument, false, true);
						myKeyboard.Modal = true;
					}
				}
			}

		}
		#endregion
		#region Event Handlers for Buttons
		/// <summary>
		/// Raises the button close clicked event.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		protected  void OnButtonCloseClicked(XDctrButtonWT sender)
		{
			// Reuses the delete-event handler with null args, which that handler never reads.
			OnDeleteEvent (this, null);
		}
		/// <summary>
		/// Raises the button save clicked event.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		protected  void OnButtonSaveClicked(XDctrButtonWT sender)
		{
			// Checks run in order: empty Id gives message 6025, Id below 1 or non-numeric
			// (TryParse yields 0) gives 6026, and a PriceId with no matching price table header
			// gives 6027. An empty Price text parses to 0 and passes only if a header has Id 0.
			int tempId = 0;
			int tempPrice = 0;

			if (txtId.Text.Trim () == "") {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, Language.Translate (6025));
				return;
			}

			int.TryParse (txtId.Text, out tempId);
			int.TryParse (txtPrice.Text, out tempPrice);
			if (tempId < 1) {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, Language.Translate (6026));
				return;
			}

			// Example: with headers Id 1 and 2, Price 3 is rejected and Price 2 is accepted.
			if (_priceTableList.FirstOrDefault (o => o.Id == tempPrice) == null) {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, Language.Translate (6027));
				return;
			}

			// Upsert keyed by Id: if record 5 exists only its PriceId is changed, otherwise a new
			// record with Id 5 is inserted.
			BarPricesBE tempPrices = _pricesControl.Get (tempId);
			if (tempPrices != null) {
				tempPrices.PriceId = tempPrice;
				_pricesControl.Update (tempPrices);
			} else {
				tempPrices = new BarPricesBE();

				tempPrices.Id = tempId;
				tempPrices.PriceId = tempPrice;
				_pricesControl.Insert (tempPrices);
			}
				// Runs only after a successful insert or update, clearing the form and refreshing
				// the grid.
				CleanUp ();
				ReloadList ();

		}

		/// <summary>
		/// Reads every record from the provider again and hands the new list to the grid so it
		/// shows the stored state.
		/// </summary>
		private void ReloadList()
		{
			_listPrices=new List<BarPricesBE>();
			_listPrices = _pricesControl.GetAll ();
			gridPrices.ModifyList (_listPrices);
		}

		/// <summary>
		/// Raises the button delete clicked event.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		protected  void OnButtonDeleteClicked(XDctrButtonWT sender)
		{
			// The Id comes from the text field, not from _prices, so an Id edited after row
			// activation is the one deleted. If no record matches (including unparsable text,
			// which gives 0), nothing is deleted, but the form is still cleared and the grid
			// reloaded.
			int tempId = 0;
			int.TryParse (txtId.Text, out tempId);
			BarPricesBE tempPrices = _pricesControl.Get (tempId);
			if (tempPrices != null) {
				_pricesControl.Delete (tempPrices);
			}
			CleanUp ();
			ReloadList ();
		}



		#endregion
	}
}
