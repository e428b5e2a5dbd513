/*
 * A modal GTK dialog lists, adds, edits and deletes tax types, each a key of up to 8 characters
 * and a description of up to 20. The constructor loads every tax type from TaxTypeProvider into
 * the grid, builds the layout and clears the form. Typing a key looks it up in the GlobalVars tax
 * cache and fills in its description. Activating a grid row copies its key into the key field,
 * which starts that same lookup. Save and Delete go through the provider, then clear the form,
 * reload the grid and refresh the global cache. Closing reloads taxes and notifies terminals
 * before the dialog is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace XRest
{
	public class XConfigTaxTypeUI: Dialog
	{
		#region private vars		
		/// <summary>
		/// The last text widget that gained focus through ActivateKeyboard; OpenKeyboard sends
		/// input to it and does nothing while it is null.
		/// </summary>
		object currentFocusedObject;
		Window _parentWindow;
		Fixed fix;
		VBox mainVBox;
		HBox mainHBox;
		HBox hbox2;
		XDctrButtonWT keyboardButton;
		XDctrButtonWT buttonNew;
		XDctrButtonWT buttonDelete;
		XDctrButtonWT buttonClose;
		XDctrButtonWT buttonSave;
		Fixed fixed4;
		VSeparator vsep;
		DataGridList<XConfigTaxTypeBE> gridList;
		Label labelKeyId;
		EntryXD txtKeyId;
		Label labelDescription;
		EntryXD txtDescription;
		private List<XConfigTaxTypeBE> _list;
		/// <summary>
		/// Reassigned by the key lookup, row activation, Save and Delete, so it keeps no state from
		/// one action to the next.
		/// </summary>
		XConfigTaxTypeBE _currentTax;

		TaxTypeProvider _taxTypeProvider = new TaxTypeProvider();
		#endregion

		/// <summary>
		/// The list must be loaded and gridList created before MyBuild runs, because MyBuild wires
		/// and packs gridList; CleanUp runs last because it needs the entries to exist.
		/// </summary>
		public XConfigTaxTypeUI(Window parent)
		{
			//Get the main form
			_parentWindow = parent;

			//Initialize the screen
			TransientFor = _parentWindow;
			// MyBuild later sets TypeHint to Utility, which replaces this value.
			TypeHint = Gdk.WindowTypeHint.Dialog;

			//Load field list
			_list = _taxTypeProvider.GetAll();

			//Build form
			gridList = new DataGridList<XConfigTaxTypeBE>(_list, new string[] {
				Language.Translate(14264) + ",KeyId,right,80",
				Language.Translate(70) + ",Description,left,150"				
			});

			MyBuild();
			CleanUp();
		}

		#region Build
		public void MyBuild()
		{
			// These scaled sizes are passed to the background and to mainVBox so that both fill
			// the dialog.
			int dialogX = ViewUtils.scale(750);
			int dialogY = ViewUtils.scaleHeight(300);

			Name = "XRest.XConfigTaxTypeUI";
			Title = string.Format("TaxTypeUI");
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = WindowPosition.CenterAlways;
			Modal = true;
			// Without decorations there is no title-bar close button, so the Close button, which
			// runs OnDeleteEvent, is how the dialog is left.
			Decorated = false;
			BorderWidth = 3;
			Resizable = false;
			AllowGrow = false;
			TransientFor = _parentWindow;

			WidthRequest = dialogX;
			HeightRequest = dialogY;

			DeleteEvent += new DeleteEventHandler (OnDeleteEvent);

			fix = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, dialogX, dialogY);
			this.VBox.Add (fix);

			//
			//Content
			//
			mainVBox = new VBox();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.HeightRequest = dialogY;
			mainVBox.WidthRequest = dialogX;
			
			mainHBox = new HBox();
			mainHBox.Spacing = 6;

			VBox vbox2 = new VBox();
			vbox2.Spacing = 6;

			//keyId
			HBox hbox51 = new HBox();

			labelKeyId = new Label(Language.Translate(14264) + " :");
			labelKeyId.WidthRequest = ViewUtils.scale(100);
			SkinUtilsUI.Font.SetLabelFont(labelKeyId);
			SkinUtilsUI.Font.SetLabelFontColor(labelKeyId);
			labelKeyId.Xalign = 0;
			hbox51.PackStart (labelKeyId, false, false, 6);

			txtKeyId = new EntryXD ();
			txtKeyId.Format = EntryXD.FormatType.Text;
			txtKeyId.MaxLength = 8;
			txtKeyId.WidthRequest = 70;
			// Focusing the entry enables the keyboard button and records this entry as the
			// on-screen keyboard's target.
			txtKeyId.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
			// Every edit of the key runs the lookup again, so typing an existing key fills in its
			// description.
			txtKeyId.Changed += OnTxtKeyIdTextChange;
			hbox51.PackStart (txtKeyId, false, false, 6);

			vbox2.PackStart (hbox51,false, false, 6);

			//Description
			HBox hbox21 = new HBox();
			labelDescription = new Label(Language.Translate(70) + " :");
			SkinUtilsUI.Font.SetLabelFont(labelDescription);
			SkinUtilsUI.Font.SetLabelFontColor(labelDescription);
			labelDescription.WidthRequest = ViewUtils.scale(100);
			labelDescription.Xalign = 0;
			hbox21.PackStart (labelDescription, false, false, 6);
			
			txtDescription = new EntryXD();
			txtDescription.Format = EntryXD.FormatType.Text;
			txtDescription.MaxLength = 20;
			txtDescription.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
			hbox21.PackStart (txtDescription, false, false, 6);
			vbox2.PackStart (hbox21, false, false, 6);
			
			HBox hbox4 = new HBox();
			
			//Empty space
			Fixed fixed5 = new Fixed();
			hbox4.PackStart (fixed5, true, true,0);
			vbox2.PackStart (hbox4,true, true, 6);
			
			//Buttons row
			hbox2 = new HBox();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;
			hbox2.WidthRequest = ViewUtils.scale(dialogX - 20);
			
			//Keyboard Button
			keyboardButton = new XDctrButtonWT(ButtonType.ShowKeyboard);
			keyboardButton.CanFocus = true;
			keyboardButton.Name = "keyboardButton";
			keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
			hbox2.Add (keyboardButton);
			// Box child properties are set after Add: Position fixes the left-to-right order, and
			// Expand/Fill false keep each button at its natural size.
			global::Gtk.Box.BoxChild w23 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.keyboardButton]));
			w23.Position = 0;
			w23.Expand = false;
			w23.Fill = false;
			
			//buttonNew
			buttonNew = new XDctrButtonWT(ButtonType.New);
			buttonNew.HeightRequest = 40;
			buttonNew.CanFocus = true;
			buttonNew.Name = "buttonNew";
			buttonNew.Text = Language.Translate(32);
			hbox2.Add (buttonNew);
			Gtk.Box.BoxChild w24 = ((Gtk.Box.BoxChild)(this.hbox2 [this.buttonNew]));
			w24.Position = 1;
			w24.Expand = false;
			w24.Fill = false;
			buttonNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonNewClick);
			
			//fixed4
			fixed4 = new Fixed();
			fixed4.Name = "fixed4";
			fixed4.HasWindow = false;
			hbox2.Add (fixed4);
			Gtk.Box.BoxChild W = (Gtk.Box.BoxChild)(this.hbox2 [this.fixed4]);
			// fixed4 keeps the default packing that Add gives it, so it takes up spare width and
			// pushes Delete, Close and Save to the right.
			W.Position = 2;
			
			//buttonDelete
			buttonDelete = new XDctrButtonWT(ButtonType.Delete);
			buttonDelete.HeightRequest = 40;
			// Delete starts disabled; only a key lookup that finds a match enables it.
			buttonDelete.Sensitive = false;
			buttonDelete.CanFocus = true;
			buttonDelete.Name = "buttonDelete";
			buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClicked);
			hbox2.Add (buttonDelete);
			Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.hbox2 [this.buttonDelete]));
			w26.Position = 3;
			w26.Expand = false;
			w26.Fill = false;
			
			//buttonClose						
			buttonClose = new XDctrButtonWT(ButtonType.Close);
			buttonClose.HeightRequest = 40;
			buttonClose.CanFocus = true;
			buttonClose.Name = "buttonClose";
			buttonClose.Clicked += OnButtonCloseClicked;
			hbox2.Add (buttonClose);
			Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.hbox2 [this.buttonClose]));
			w27.Position = 4;
			w27.Expand = false;
			w27.Fill = false;
			
			//Save
			buttonSave = new XDctrButtonWT(ButtonType.Save);
			buttonSave.HeightRequest = 40;
			buttonSave.CanFocus = true;
			buttonSave.Name = "buttonSave";
			buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (OnButtonSaveClicked);
			hbox2.Add (buttonSave);
			Gtk.Box.BoxChild w28 = ((Gtk.Box.BoxChild)(this.hbox2 [this.buttonSave]));
			w28.Position = 5;
			w28.Expand = false;
			w28.Fill = false;
			
			
			vsep = new VSeparator();
			
			// Activating a row copies its key into txtKeyId, whose Changed handler then loads the
			// description.
			gridList.RowActivated += new RowActivatedHandler(OnRowActivated);
			gridList.SetDataGridLines(TreeViewGridLines.Both);
			
			mainHBox.PackStart(vbox2, false, true, 10);
			mainHBox.PackStart(vsep, false, false, 10);
			mainHBox.PackStart(gridList, true, true, 10);
			
			mainVBox.PackStart(mainHBox, true, true, 6);
			mainVBox.PackStart(hbox2, false, true, 6);						
			fix.Put (mainVBox, 0, 0);
			ShowAll();
		}
		#endregion
		
		#region Events

		/// <summary>
		/// Focus goes back to the key field so the next key can be typed straight away.
		/// </summary>
		public void CleanUp()
		{
			txtKeyId.Text   = "";
			txtDescription.Text = "";
			buttonDelete.Sensitive = false;
			this.txtKeyId.GrabFocus ();
			
		}
		
		public void ReloadGrid()
		{
			// ModifyList redraws the grid from the list just fetched from the provider.
			_list = new List<XConfigTaxTypeBE>();
			_list = _taxTypeProvider.GetAll();
			gridList.ModifyList(_list);
		}
		
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
           // Closing refreshes the GlobalVars taxes and notifies terminals on every call, whether
           // or not anything changed, then destroys the dialog.
           GlobalVars.LoadTaxes();
		   TerminalProvider _temp=new TerminalProvider();
		   _temp.NotifyTerminals_Configuration();
			this.Destroy ();
		}

		protected void OnTxtKeyIdTextChange ( object sender,EventArgs e)
		{
			// A case-insensitive match against the GlobalVars cache rather than the provider, so
			// "vat" finds "VAT". When nothing matches, only the description is cleared; Delete
			// keeps whatever sensitivity it already had.
			_currentTax = GlobalVars.GlobalListTaxesTypes.FirstOrDefault (o => o.KeyId.ToUpper() == this.txtKeyId.Text.ToUpper());
			if (_currentTax != null) 
			{
				txtDescription.Text = _currentTax.Description;
				buttonDelete.Sensitive = true;
			} 
			else 
			{
				txtDescription.Text = "";
			}
			
		}

		protected void OnRowActivated (object o, RowActivatedArgs args)
		{
			// With an empty or missing grid list there is no row to read, so activation is
			// ignored.
			if (gridList.DocumentList == null) return;
			if (gridList.DocumentList.Count == 0) return;
			_currentTax = (XConfigTaxTypeBE)gridList.GetSelectedDocument();
			if (_currentTax != null) //We are updating
			{
				txtKeyId.Text  = _currentTax.KeyId;
				
			}
		}

		protected void OnButtonNewClick (XDctrButtonWT button)
		{
			CleanUp();
			this.txtKeyId.GrabFocus();
		}
		
		protected void OnButtonSaveClicked (XDctrButtonWT button)
		{
			
			// Both fields are required, and a value made only of whitespace counts as empty.
			if (this.txtKeyId.Text.Trim() == "")
			{
				MessageDG.ShowExclamation (this,Constant.ApplicationName,Language.Translate(14260));
				return;
			}
			
			if (this.txtDescription.Text.Trim () == "")
			{
				MessageDG.ShowExclamation(this ,Constant.ApplicationName,Language.Translate(14269));	
				return;
			}	

			_currentTax = new XConfigTaxTypeBE();
			_currentTax.KeyId = this.txtKeyId.Text;
		
			// The provider is queried with the key as typed, while a new record stores the key in
			// uppercase. A null result means the key is new and Save receives true; otherwise the
			// existing record gets the new description and Save receives false.
			_currentTax =  _taxTypeProvider.Get(_currentTax.KeyId);

			try
			{
				if (_currentTax == null)
				{
					_currentTax = new XConfigTaxTypeBE();
					_currentTax.KeyId = this.txtKeyId.Text.ToUpper();
					_currentTax.Description =this.txtDescription.Text;
				
					_taxTypeProvider.Save(_currentTax,true);
				}
				else
				{
					_currentTax.Description =this.txtDescription.Text;
					_taxTypeProvider.Save(_currentTax,false);
				}
				// This runs only after a successful save. GlobalVars.LoadTaxes is called because
				// the key lookup reads GlobalVars.GlobalListTaxesTypes, not the provider.
				CleanUp();
				ReloadGrid();
				GlobalVars.LoadTaxes();
				this.txtKeyId.GrabFocus ();
			}
			catch(Exception ex)
			{
				// On failure the exception is logged and an error is shown, and the form is left
				// filled so the user can retry.
				Log.Write(ex);
				MessageDG.ShowError(this ,Constant.ApplicationName,Language.Translate(14271));
				return;
			}
		}
		
		protected void OnButtonDeleteClicked (XDctrButtonWT button)
		{
			_currentTax = new XConfigTaxTypeBE();
			// Delete looks up the uppercased key; if it is not found, nothing happens and no
			// message appears.
			_currentTax.KeyId = this.txtKeyId.Text.ToUpper();
			
			_currentTax =  _taxTypeProvider.Get(_currentTax.KeyId);
			if (_currentTax != null)
			{
				if (MessageDG.ShowQuestionYesNo(this,Constant.ApplicationName,Language.Translate(14270)) == MessageDG.MessageResponse.Yes)
				{	
					try
					{
						// If the delete throws, an exclamation is shown, but the form is still
						// cleared, the grid reloaded and the cache refreshed.
						_taxTypeProvider.Delete(_currentTax);
					}
					catch(Exception)
					{
						MessageDG.ShowExclamation (this, Constant.ApplicationName,Language.Translate(14272));
					};
					CleanUp();
					ReloadGrid();
					GlobalVars.LoadTaxes();
				}	
			}
		}
		
		protected void OnButtonCloseClicked ( XDctrButtonWT button)
		{
			// Close reuses the window-delete path; passing null arguments works because
			// OnDeleteEvent never reads them.
			OnDeleteEvent(this,null);
		}
		
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// The button is disabled first and re-enabled only for a focused EntryXD, TextView or
			// FormatedEntryWT. The check compares exact types, so subclasses of these do not
			// count.
			this.keyboardButton.Sensitive = false;
			if ( sender.GetType() == typeof(EntryXD ) && (sender as EntryXD).IsFocus)
			{
				currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}

			if ( sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
			{
				currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}	

			if ( sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
		}
		
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(EntryXD))
				{
					EntryXD entry = currentFocusedObject as EntryXD;
					// A text-format entry gets the full KeyboardWT, bound to the entry by
					// reference. Other formats open the numeric keyboard, whose Run result is cast
					// to decimal and written back as text.
					if (entry.Format == EntryXD.FormatType.Text)
					{
						EntryXD entryKeyboard = currentFocusedObject as EntryXD;
						new KeyboardWT(this,ref entryKeyboard,false);
						ShowAll();
					}
					else
					{
						XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this,"",false);
						decimal nbr = (decimal)keyboard.Run();
						entry.Text = nbr.ToString();
						
					}
				}
				
				if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
				{
					TextView textView = currentFocusedObject as TextView;
					// A TextView also gets a KeyboardWT, which is then made modal.
					KeyboardWT _keyboard = new KeyboardWT(this,ref textView,false,true);
					_keyboard.Modal = true;
				}
			}
		}
		#endregion

	}
}
