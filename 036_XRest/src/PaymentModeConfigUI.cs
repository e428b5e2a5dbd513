/*
 * A modal window that lists stored payment modes in a grid and lets the user create, edit and
 * delete them using a description entry and a days entry. The constructor calls Build to create
 * the widgets, then loads every payment mode from PaymentModeProvider into a DataGridList and
 * connects the handlers. Activating a row copies that record into currentPayment and the entries.
 * Save then either updates that record or, when currentPayment is null, inserts a new one and
 * reloads the grid. After a save or a delete dialog, the handler resets currentPayment to null and
 * clears and disables the entries. A keyboard button opens an on-screen keyboard for the entry
 * that most recently gained focus.
 */
using System;
using System.Collections.Generic;
using Entities = RalnoRa.Entities;
using Data = RalnoRa.Data;
using Utils = RalnoRa.Utils;
using Gtk;
using Pango;

namespace XRest
{	
	
	public class PaymentModeConfigUI : Gtk.Window
	{
		/// <summary>
		/// Builds the widget tree. vbox4 stacks hbox1 (the form column vbox3 beside hbox5, which
		/// later receives the grid) above hbox2, the button row. vbox4 is then placed at 0,0 on a
		/// Fixed that becomes the window's single child. Only the new, delete, close and save
		/// handlers are attached here; the constructor attaches the grid, entry and keyboard
		/// handlers after Build returns.
		/// </summary>
		protected virtual void Build ()
		{
			this.Name = "XRest.PaymentModeConfigDG";
			this.Title = string.Format(Utils.Localization.Language.Translate(44011));
			this.TypeHint = global::Gdk.WindowTypeHint.Utility;
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Decorated = false;
			this.vbox4 = new global::Gtk.VBox ();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;
			this.hbox1 = new global::Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.vbox3 = new global::Gtk.VBox ();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			this.hbox4 = new global::Gtk.HBox ();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			this.label2 = new global::Gtk.Label ();
			this.label2.WidthRequest = 100;
			this.label2.Name = "label2";
			this.label2.Xalign = 0F;
			this.label2.Text = Utils.Localization.Language.Translate(4153);
			SkinUtilsUI.Font.SetLabelFont (this.label2, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			this.hbox4.Add (this.label2);
			// Expand and Fill set to false keep the label at its 100-pixel requested width. The
			// entry at Position 1 keeps the default packing from Add, so it takes the remaining
			// horizontal space.
			global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.hbox4 [this.label2]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.txtDescription = new global::Gtk.Entry ();
			this.txtDescription.CanFocus = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.IsEditable = true;
			this.txtDescription.InvisibleChar = '●';
			this.hbox4.Add (this.txtDescription);
			global::Gtk.Box.BoxChild w4 = ((global::Gtk.Box.BoxChild)(this.hbox4 [this.txtDescription]));
			w4.Position = 1;
			this.vbox3.Add (this.hbox4);
			global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox4]));
			w5.Position = 0;
			w5.Expand = false;
			w5.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox7 = new global::Gtk.HBox ();
			this.hbox7.Name = "hbox7";
			this.hbox7.Spacing = 6;
			this.label3 = new global::Gtk.Label ();
			this.label3.WidthRequest = 100;
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.Text = Utils.Localization.Language.Translate(10338);
			SkinUtilsUI.Font.SetLabelFont (this.label3, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			this.hbox7.Add (this.label3);
			global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.hbox7 [this.label3]));
			w7.Position = 0;
			w7.Expand = false;
			w7.Fill = false;
			// Container child hbox7.Gtk.Box+BoxChild
			this.txtDays = new global::Gtk.Entry ();
			this.txtDays.WidthRequest = 50;
			this.txtDays.CanFocus = true;
			this.txtDays.Name = "txtDays";
			this.txtDays.IsEditable = true;
			this.txtDays.InvisibleChar = '●';
			this.hbox7.Add (this.txtDays);
			global::Gtk.Box.BoxChild w8 = ((global::Gtk.Box.BoxChild)(this.hbox7 [this.txtDays]));
			w8.Position = 1;
			this.vbox3.Add (this.hbox7);
			global::Gtk.Box.BoxChild w9 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox7]));
			w9.Position = 1;
			w9.Expand = false;
			w9.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox8 = new global::Gtk.HBox ();
			this.hbox8.Name = "hbox8";
			this.hbox8.Spacing = 6;
			this.label4 = new global::Gtk.Label ();
			this.label4.WidthRequest = 60;
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.hbox8.Add (this.label4);
			global::Gtk.Box.BoxChild w11 = ((global::Gtk.Box.BoxChild)(this.hbox8 [this.label4]));
			w11.Position = 0;
			w11.Expand = false;
			w11.Fill = false;
			this.vbox3.Add (this.hbox8);
			global::Gtk.Box.BoxChild w12 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox8]));
			w12.Position = 2;
			w12.Expand = false;
			w12.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.fixed3 = new global::Gtk.Fixed ();
			this.fixed3.HeightRequest = 30;
			this.fixed3.Name = "fixed3";
			this.fixed3.HasWindow = false;
			this.vbox3.Add (this.fixed3);
			global::Gtk.Box.BoxChild w13 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.fixed3]));
			w13.Position = 3;
			w13.Expand = false;
			w13.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.fixed1 = new global::Gtk.Fixed ();
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			this.vbox3.Add (this.fixed1);
			global::Gtk.Box.BoxChild w14 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.fixed1]));
			w14.Position = 4;
			w14.Expand = false;
			w14.Fill = false;
			this.hbox1.Add (this.vbox3);
			global::Gtk.Box.BoxChild w15 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.vbox3]));
			w15.Position = 0;
			w15.Expand = false;
			w15.Fill = false;
			// Container child hbox1.Gtk.Box+BoxChild
			this.hbox5 = new global::Gtk.HBox ();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 6;
			// Container child hbox5.Gtk.Box+BoxChild
			this.hbox6 = new global::Gtk.HBox ();
			this.hbox6.Name = "hbox6";
			this.hbox6.Spacing = 6;
			this.hbox5.Add (this.hbox6);
			global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(this.hbox5 [this.hbox6]));
			w16.Position = 0;
			this.hbox1.Add (this.hbox5);
			global::Gtk.Box.BoxChild w17 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.hbox5]));
			w17.Position = 1;
			this.vbox4.Add (this.hbox1);
			global::Gtk.Box.BoxChild w18 = ((global::Gtk.Box.BoxChild)(this.vbox4 [this.hbox1]));
			w18.Position = 0;
			w18.Expand = false;
			w18.Fill = false;
			// A padding of 10 adds ten pixels above and below the form-and-grid row inside vbox4.
			w18.Padding = ((uint)(10));
			// Container child vbox4.Gtk.Box+BoxChild
			this.hbox2 = new global::Gtk.HBox ();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			// Container child hbox2.Gtk.Box+BoxChild
			this.keyboardButton = new XDctrButtonWT ((Utils.ButtonType)(8));
			this.keyboardButton.CanFocus = true;
			this.keyboardButton.Name = "keyboardButton";
			this.hbox2.Add (this.keyboardButton);
			global::Gtk.Box.BoxChild w19 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.keyboardButton]));
			w19.Position = 0;
			w19.Expand = false;
			w19.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.buttonNew = new XDctrButtonWT ((Utils.ButtonType)(2));
			this.buttonNew.HeightRequest = 40;
			this.buttonNew.CanFocus = true;
			this.buttonNew.Name = "buttonNew";
			this.hbox2.Add (this.buttonNew);
			global::Gtk.Box.BoxChild w20 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.buttonNew]));
			w20.Position = 1;
			w20.Expand = false;
			w20.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.fixed4 = new global::Gtk.Fixed ();
			this.fixed4.Name = "fixed4";
			this.fixed4.HasWindow = false;
			this.hbox2.Add (this.fixed4);
			global::Gtk.Box.BoxChild w21 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.fixed4]));
			w21.Position = 2;
			// Container child hbox2.Gtk.Box+BoxChild
			this.buttonDelete = new XDctrButtonWT ((Utils.ButtonType)(4));
			this.buttonDelete.HeightRequest = 40;
			this.buttonDelete.Sensitive = false;
			this.buttonDelete.CanFocus = true;
			this.buttonDelete.Name = "buttonDelete";
			this.hbox2.Add (this.buttonDelete);
			global::Gtk.Box.BoxChild w22 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.buttonDelete]));
			w22.Position = 3;
			w22.Expand = false;
			w22.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.buttonClose = new XDctrButtonWT ((Utils.ButtonType)(6));
			this.buttonClose.HeightRequest = 40;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
			this.hbox2.Add (this.buttonClose);
			global::Gtk.Box.BoxChild w23 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.buttonClose]));
			w23.Position = 4;
			w23.Expand = false;
			w23.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.buttonSave = new XDctrButtonWT ((Utils.ButtonType)(3));
			this.buttonSave.HeightRequest = 40;
			this.buttonSave.CanFocus = true;
			this.buttonSave.Name = "buttonSave";
			this.hbox2.Add (this.buttonSave);
			global::Gtk.Box.BoxChild w24 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.buttonSave]));
			w24.Position = 5;
			w24.Expand = false;
			w24.Fill = false;
			this.vbox4.Add (this.hbox2);
			global::Gtk.Box.BoxChild w25 = ((global::Gtk.Box.BoxChild)(this.vbox4 [this.hbox2]));
			w25.Position = 1;
			w25.Expand = false;
			w25.Fill = false;
			this.vbox4.BorderWidth = ((uint)(15));
			// The background Fixed is sized 620 by 300, matching the DefaultWidth and
			// DefaultHeight set just below.
			global::Gtk.Fixed w26 = new global::Gtk.Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (w26, 620, 300);
			w26.Put (this.vbox4, 0, 0);
			this.Add (w26);
			this.DefaultWidth = 620;
			this.DefaultHeight = 300;
			this.Show ();
			// These handlers use the XDctrButtonWT delegate, which passes only the sender and no
			// event arguments.
			buttonNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (this.OnButtonNewClicked);
			buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (this.OnButtonDeleteClicked);
			buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (this.OnButtonCloseClicked);
			buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (this.OnButtonSaveClicked);
		}
		
		private global::Gtk.VBox vbox4;
		
		private global::Gtk.HBox hbox1;
		
		private global::Gtk.VBox vbox3;
		
		private global::Gtk.HBox hbox4;
		
		private global::Gtk.Label label2;
		
		private global::Gtk.Entry txtDescription;
		
		private global::Gtk.HBox hbox7;
		
		private global::Gtk.Label label3;
		
		private global::Gtk.Entry txtDays;
		
		private global::Gtk.HBox hbox8;
		
		private global::Gtk.Label label4;
		
		private global::Gtk.Fixed fixed3;
		
		private global::Gtk.Fixed fixed1;
		
		private global::Gtk.HBox hbox5;
		
		private global::Gtk.HBox hbox6;
		
		private global::Gtk.HBox hbox2;
		
		private XDctrButtonWT keyboardButton;
		
		private XDctrButtonWT buttonNew;
		
		private global::Gtk.Fixed fixed4;
		
		private XDctrButtonWT buttonDelete;
		
		private XDctrButtonWT buttonClose;
		
		private XDctrButtonWT buttonSave;
		
		private Gtk.Window parentWindow;
		private DataGridList<Entities.PaymentModeBE> dataGrid;
		/// <summary>
		/// Loaded once in the constructor and handed to the grid. After an insert, the grid
		/// receives a fresh list through ModifyList, and this field is not updated.
		/// </summary>
		private List<Entities.PaymentModeBE> paymentModeList;
		/// <summary>
		/// The record being edited. A null value means the entries describe a new payment mode, so
		/// Save inserts instead of updating.
		/// </summary>
		private Entities.PaymentModeBE currentPayment;
		private Data.PaymentModeProvider paymentModeProvider;
		/// <summary>
		/// The widget whose focus-in last enabled the keyboard button; it keeps that value after
		/// focus moves on to the keyboard button itself.
		/// </summary>
		private object currentFocusedObject;
		
		/// <summary>
		/// Build must run first because it creates hbox5, txtDays, txtDescription and the buttons
		/// that the following lines use.
		/// </summary>
		public PaymentModeConfigUI (Gtk.Window parent) : base (Gtk.WindowType.Toplevel)
		{
			this.Parent = parent;
			this.parentWindow = parent;
			this.Modal = true;
			this.TransientFor= parent;
			this.TypeHint=Gdk.WindowTypeHint.Dialog;
			this.Build ();
			
			DeleteEvent += new DeleteEventHandler (OnDeleteEvent);
			
			// Get all payment modes
			paymentModeProvider = new Data.PaymentModeProvider ();
			paymentModeList = paymentModeProvider.GetAll();
			
			// Each column string joins, with commas, a translated header, the PaymentModeBE
			// property name (Id, Description or IncrementDays) and the word left.
			dataGrid = new DataGridList<Entities.PaymentModeBE>(paymentModeList, 
			                                                    new string[] {Utils.Localization.Language.Translate(13012)+",Id,left", Utils.Localization.Language.Translate(70)+",Description,left", Utils.Localization.Language.Translate(10338)+",IncrementDays,left"});
			dataGrid.SetSizeRequest(300, 200);
			dataGrid.RowActivated += new Gtk.RowActivatedHandler(this.OnRowActivated);
			dataGrid.SetDataGridLines(Gtk.TreeViewGridLines.Both);
			dataGrid.SetSortableAndReordenable (true, true);
			dataGrid.ShowAll();		
			this.hbox5.Add(dataGrid);
			// Xalign 1 right-aligns the digits. Every text insertion into txtDays passes through
			// OnlyNumbers.
			txtDays.Xalign=1;
			this.txtDays.TextInserted += new Gtk.TextInsertedHandler (this.OnlyNumbers);
			
			// disable Entrys
			this.EnableEntrys(false);
			
			// This title replaces the one Build assigned, because it is set afterwards.
			this.Title = Utils.Localization.Language.Translate(5046);
			this.keyboardButton.Sensitive= false;
			keyboardButton.Clicked += this.OpenKeyboard;
			this.txtDays.FocusInEvent += new FocusInEventHandler(this.ActivateKeyboard);
			this.txtDescription.FocusInEvent += new FocusInEventHandler(this.ActivateKeyboard);
			this.ShowAll ();
		}
		
		/// <summary>
		/// args is never read, which is why the close button can pass null.
		/// </summary>
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			Destroy();
		}

		protected void OnButtonCloseClicked (object sender)
		{
			OnDeleteEvent(this, null);
		}
		
		/// <summary>
		/// Clears the entries first, so nothing from a previously selected row remains. A record
		/// with Id 1, or no selection, leaves the entries empty and disabled and the delete button
		/// off. currentPayment is still assigned in that case, but with the description cleared,
		/// Save stops at the empty-description message.
		/// </summary>
		protected void OnRowActivated (object o, EventArgs args)
		{
			this.ClearEntrys();
			currentPayment = dataGrid.GetSelectedDocument ();
			if (currentPayment != null && currentPayment.Id != 1) {
				EnableEntrys (true);
				this.txtDescription.Text = currentPayment.Description;
				this.txtDays.Text = currentPayment.IncrementDays.ToString();
				
				this.buttonDelete.Sensitive = true;
			} else {
				// Disable Entry
				EnableEntrys (false);
				this.buttonDelete.Sensitive = false;
			}

		}
		
		/// <summary>
		/// Needs a record other than Id 1 and a Yes answer before anything is deleted. The row is
		/// removed from the grid's list only when Delete returns true, but ReConnectData refreshes
		/// the grid either way.
		/// </summary>
		protected void OnButtonDeleteClicked (object sender)
		{
			try
			{
				if (currentPayment != null && currentPayment.Id != 1 && MessageDG.ShowQuestionYesNo(this, Utils.Constant.ApplicationName, Utils.Localization.Language.Translate(5049)+"?") == MessageDG.MessageResponse.Yes)
				{
					if(paymentModeProvider.Delete(currentPayment))
					{
						dataGrid.DocumentList.Remove (currentPayment);
					}
					dataGrid.ReConnectData();
				}
				// This reset runs whatever the dialog answer was, so even a No returns the form to
				// its idle, disabled state.
				this.buttonDelete.Sensitive=false;
				currentPayment=null;
				this.ClearEntrys();
				this.EnableEntrys(false);
			}
				catch (Exception ex)
			{
				Utils.Log.Write (ex);
			}
		}
		
		/// <summary>
		/// Setting currentPayment to null switches the next Save into insert mode.
		/// </summary>
		protected void OnButtonNewClicked (object sender)
		{
			// Disabled delete button
			this.buttonDelete.Sensitive = false;
			currentPayment = null;
			ClearEntrys ();
			EnableEntrys (true);
		}
		
		/// <summary>
		/// Both branches reject an empty description before saving. The edit branch calls Save with
		/// false and redraws the grid. The insert branch calls Save with true and reloads the whole
		/// list from the provider, so the new row appears. An exception is logged and swallowed,
		/// which skips the reset at the end.
		/// </summary>
		protected void OnButtonSaveClicked (object sender)
		{
			try
			{
				if(currentPayment != null){ // Editing
					if (String.IsNullOrEmpty (this.txtDescription.Text)) {
						MessageDG.ShowExclamation (this, Utils.Constant.ApplicationName, Utils.Localization.Language.Translate(5050)+"!");
						return;
					}
					
					int days;
					// TryParse leaves days at 0 when the text is not an integer. For example, "12"
					// gives 12, while "" or "1.5" gives 0.
					int.TryParse(txtDays.Text, out days);
					this.currentPayment.Description = this.txtDescription.Text.Trim();
					this.currentPayment.IncrementDays = days;
					this.paymentModeProvider.Save(currentPayment, false);
					this.dataGrid.ReConnectData();
				}else{// New Payment                                                            
					// The record is created before validation, so the empty-description path sets
					// it back to null to keep the form in insert mode.
					currentPayment = new Entities.PaymentModeBE();	
					
					if (String.IsNullOrEmpty (this.txtDescription.Text)) {
						currentPayment = null;
						MessageDG.ShowExclamation (this, Utils.Constant.ApplicationName, Utils.Localization.Language.Translate(5050)+"!");
						return;
					}
					
					int days;
					int.TryParse(txtDays.Text, out days);
					this.currentPayment.Description = this.txtDescription.Text.Trim();
					this.currentPayment.IncrementDays = days;
					this.paymentModeProvider.Save(currentPayment, true);
					// The grid's list is replaced with a fresh provider list, not appended to, so
					// it matches whatever the provider now holds.
					this.dataGrid.ModifyList(paymentModeProvider.GetAll());
					this.dataGrid.ReConnectData();
				}
				// Reached only after a successful save, leaving the form ready for the next row
				// activation or New.
				this.buttonDelete.Sensitive = false;
				currentPayment = null;
				this.ClearEntrys ();
				this.EnableEntrys (false);
				
			}				
			catch (Exception ex)
			{
				Utils.Log.Write (ex);
			}
			
		}
		
		/// <summary>
		/// Toggles only the two entries; callers set the delete button themselves.
		/// </summary>
		private void EnableEntrys (bool enable)
		{
			this.txtDescription.Sensitive = enable;
			this.txtDays.Sensitive = enable;		
		}
		
		private void ClearEntrys ()
		{
			this.txtDescription.Text ="";
			this.txtDays.Text = "";
		}
		
		/// <summary>
		/// Inspects one character of the entry, at its current cursor Position, after each
		/// insertion. A character other than a digit, '.' or ',' is selected and deleted. Any
		/// exception is swallowed, so a failed read leaves the text as it was.
		/// </summary>
		private void OnlyNumbers (object o, TextInsertedArgs args)
		{
			try{
				int i = ((Entry)o).Position;
				char c;
				// If the read string is not exactly one character, TryParse leaves c as '\0',
				// which is below '0' and so falls into the delete branch.
				char.TryParse (((Entry)o).GetChars(i,i+1)[0].ToString() , out c);
				// A second '.' is also removed when IndexOf and LastIndexOf of '.' differ. For
				// example, in "1.5." they are 1 and 3.
				if(c < '0' || c > '9')
				{
					if(c != '.' && c != ',')
					{
						((Entry)o).SelectRegion(i, i+1);
						((Entry)o).DeleteSelection();
					}
				}
				//verify if have more than one "." or "-"
				if(c=='.' && ((Entry)o).Text.LastIndexOf(".") != ((Entry)o).Text.IndexOf(".") || c=='-' && ((Entry)o).Text.LastIndexOf("-") != 0 )
				{
					((Entry)o).SelectRegion(i, i+1);
					((Entry)o).DeleteSelection();
				}
			}
			catch(Exception){}
		}
		
		/// <summary>
		/// Each focus-in first disables the keyboard button. It then re-enables the button and
		/// records the sender only if the sender's exact type, compared with GetType so subclasses
		/// don't match, is Entry, TextView or FormatedEntryWT, and the sender has focus. Here only
		/// txtDays and txtDescription are hooked, and both are plain Entry widgets.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			
			this.keyboardButton.Sensitive = false;
			if((sender.GetType() == typeof(Entry)) && ((sender as Entry).IsFocus))
			{
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if((sender.GetType()== typeof(TextView)) && ((sender as TextView).IsFocus))
			{	
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if((sender.GetType()== typeof(FormatedEntryWT)) && ((sender as FormatedEntryWT).IsFocus))
			{	
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
		}
		
		/// <summary>
		/// Acts according to the exact type of the last focused widget. An Entry opens a keyboard;
		/// a TextView opens KeyboardWT as modal; any other type, including FormatedEntryWT, does
		/// nothing.
		/// </summary>
		protected void OpenKeyboard(object sender)
		{
			if(this.currentFocusedObject != null)
			{
				if(this.currentFocusedObject.GetType()== typeof(Entry))
					{
						Entry entry_aux = this.currentFocusedObject as Entry;
						decimal val;
						Gtk.Entry entryTemp;
						// Only an Entry named "XDctrNumbersEntry" gets the numeric keyboard, whose
						// Run result is cast to decimal and written back as text. The two entries
						// here are named txtDays and txtDescription, so they always take the
						// KeyboardWT branch.
						if(entry_aux.Name.ToString().Equals("XDctrNumbersEntry"))
						{
							XDctrNumericKeyboardWT keyboarddialog= new XDctrNumericKeyboardWT  (this, "", false, "");
							val=(decimal)keyboarddialog.Run ();
							entry_aux.Text=val.ToString();
							return;
						}else{
							// A local variable is needed because a ref argument must be a
							// variable, not a cast expression. ShowAll afterwards shows this
							// window again.
							entryTemp=(this.currentFocusedObject as Entry);
							new KeyboardWT((Gtk.Window)this,ref entryTemp,false,true);
							this.ShowAll();
							return;
						}
					} else {

						if(this.currentFocusedObject.GetType()== typeof(TextView))
						{
							// The TextView branch mirrors the Entry one, passing a local by ref
							// for the same reason, but it calls no ShowAll afterwards.
							TextView textViewAux = (this.currentFocusedObject as TextView);
							(new KeyboardWT((Gtk.Window)this, ref textViewAux,false,true)).Modal = true;
						}
						return;
					}
			}
		}
		
	}
}
