/*
 * A modal GTK dialog for listing, creating, editing and deleting tax codes. The constructor loads
 * every code from a TaxCodeProvider into a grid, builds the layout, then clears the form. Typing
 * an id looks it up in GlobalVars.GlobalListTaxesCodes and fills in the description. Activating a
 * grid row writes its id into that field, which triggers the same lookup. Save and delete go
 * through the provider, reload the grid and refresh the global list so later lookups see the
 * change; closing refreshes the list again and notifies terminals before the window is destroyed.
 */
using System;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using System.Collections.Generic;

namespace XRest
{
	public class XConfigTaxCodeUI : Gtk.Dialog
	{
		/// <summary>
		/// The last focused entry or text view, set by ActivateKeyboard and read by OpenKeyboard;
		/// it stays null until one of them gains focus.
		/// </summary>
		private object currentFocusedObject;

		private Gtk.Window _parentWindow;
		private Gtk.Fixed fix;
		
	    private TaxCodeProvider _taxCodeProvider = new TaxCodeProvider();

		#region Window Controls
		private VBox mainVBox;
		private HBox mainHBox;
		
		private Label labelKeyId;
		private EntryXD txtId;
		private Label labelDescription;
		private EntryXD txtDescription;

		private HBox hbox2;
		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonNew;
		
		private Fixed fixed4;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT buttonSave;
		private VSeparator vsep;
		private DataGridList<XConfigTaxCodeBE> gridList;
		#endregion

		/// <summary>
		/// Data source of the grid, replaced on every ReloadGrid.
		/// </summary>
		private List<XConfigTaxCodeBE> _listTaxes;
		/// <summary>
		/// Reassigned by id lookups, row activation, save and delete; each handler sets it again
		/// before use.
		/// </summary>
		private XConfigTaxCodeBE _currentTax;


		public XConfigTaxCodeUI(Gtk.Window parent)
		{
			_parentWindow = parent;
			TransientFor = _parentWindow;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			_listTaxes = _taxCodeProvider.GetAll();

			// Each column spec joins a translated header with the bound property, its alignment
			// and its width: Id is right-aligned at 80, Description left-aligned at 150.
			gridList = new DataGridList<XConfigTaxCodeBE>(_listTaxes,
					Language.Translate(14264)+",Id,right,80",
			       	Language.Translate(70)+",Description,left,150");

			// MyBuild must run before CleanUp, because CleanUp uses txtId, txtDescription and
			// buttonDelete, which only exist after MyBuild.
			MyBuild();
			CleanUp();
		}

		public void MyBuild()
		{
			// These scaled sizes are applied to the dialog, the background Fixed and mainVBox
			// alike, so all three match.
			int width = ViewUtils.scale(750);
			int height = ViewUtils.scaleHeight(300);
			
			Name = "XRest.XConfigTaxCodeUI";
			Title = string.Format("TaxCodeUI");
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = WindowPosition.CenterAlways;
			Modal = true;
			Decorated = false;
			BorderWidth = 3;
			Resizable = false;
			AllowGrow = false;
			
			TransientFor = _parentWindow;
			WidthRequest = width;
			HeightRequest = height;
				
			DeleteEvent += new DeleteEventHandler(OnDeleteEvent);
			
			fix = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, width, height);
			// Content sits inside a Fixed at 0,0, which does not size its children, so mainVBox
			// gets explicit width and height requests.
			this.VBox.Add(fix);
			
			mainVBox = new VBox();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.HeightRequest = height;
			mainVBox.WidthRequest = width;
			
			mainHBox = new HBox();
			mainHBox.Spacing = 6;
			
			VBox vbox3 = new VBox();
			vbox3.Spacing = 6;
			
			HBox hbox4 = new HBox();
			
			labelKeyId = new Gtk.Label(Language.Translate(14264) + " :");
			labelKeyId.WidthRequest = ViewUtils.scale(100);
			SkinUtilsUI.Font.SetLabelFont(labelKeyId);
			SkinUtilsUI.Font.SetLabelFontColor(labelKeyId, "");
			labelKeyId.Xalign = 0;
			hbox4.PackStart (labelKeyId, false, false, 6);
			
			txtId = new EntryXD ();
			txtId.Format = EntryXD.FormatType.Integer;
			txtId.WidthRequest = 70;
			txtId.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
			// Runs the lookup on every edit, so each keystroke refreshes the description.
			txtId.Changed += new EventHandler(OnTxtKeyIdTextChange);
			hbox4.PackStart (txtId, false, false, 6);
			vbox3.PackStart (hbox4, false, false, 6);
			
			HBox hbox5 = new HBox();
			
			labelDescription = new Gtk.Label(Language.Translate(70) + " :");
			SkinUtilsUI.Font.SetLabelFont(labelDescription);
			SkinUtilsUI.Font.SetLabelFontColor(labelDescription, "");
			labelDescription.WidthRequest = ViewUtils.scale(100);
			labelDescription.Xalign = 0;
			hbox5.PackStart (labelDescription, false, false, 6);
			
			txtDescription = new EntryXD ();
			txtDescription.Format = EntryXD.FormatType.Text;
			txtDescription.MaxLength = 20;
			txtDescription.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
			hbox5.PackStart (txtDescription, false, false, 6);
			vbox3.PackStart (hbox5, false, false, 6);
			
			HBox hbox10 = new HBox();
			Fixed fixed3 = new Fixed();
			hbox10.PackStart (fixed3, true, true, 0);
			vbox3.PackStart (hbox10, true, true, 6);
			
			
			// button box - inferior part
			hbox2 = new HBox();
			this.hbox2.Name = "hbox2";
			hbox2.Spacing = 6;
			hbox2.WidthRequest = ViewUtils.scale(width - 20);
			
			this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			this.keyboardButton.CanFocus = true;
			this.keyboardButton.Name = "keyboardButton";
			this.keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
			
			this.hbox2.Add (this.keyboardButton);
			// Box packing properties can only be set after Add; Position orders the buttons left
			// to right from 0 to 5, with fixed4 at 2 as a spacer between New and Delete.
			Box.BoxChild w2 = ((Box.BoxChild)(this.hbox2 [this.keyboardButton]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			
			this.buttonNew = new XDctrButtonWT(ButtonType.New);
			this.buttonNew.HeightRequest = 40;
			this.buttonNew.CanFocus = true;
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Text = Language.Translate(32);
			
			this.hbox2.Add (this.buttonNew);
			Box.BoxChild w3 = ((Box.BoxChild)(this.hbox2 [this.buttonNew]));
			w3.Position = 1;
			w3.Expand = false;
			w3.Fill = false;
			this.buttonNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonNewClick);
			
			this.fixed4 = new Gtk.Fixed();
			this.fixed4.Name = "fixed4";
			this.fixed4.HasWindow = false;
			
			this.hbox2.Add (this.fixed4);
			((Box.BoxChild)(this.hbox2 [this.fixed4])).Position = 2;
			
			this.buttonDelete = new XDctrButtonWT(ButtonType.Remove);
			this.buttonDelete.HeightRequest = 40;
			// Stays disabled until an id lookup finds an existing code.
			this.buttonDelete.Sensitive = false;
			this.buttonDelete.CanFocus = true;
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClicked);
			
			this.hbox2.Add (this.buttonDelete);
			Box.BoxChild w4 = ((Box.BoxChild)(this.hbox2 [this.buttonDelete]));
			w4.Position = 3;
			w4.Expand = false;
			w4.Fill = false;
			
			this.buttonClose = new XDctrButtonWT(ButtonType.Close);
			this.buttonClose.HeightRequest = 40;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCloseClicked);
			
			this.hbox2.Add (this.buttonClose);
			Box.BoxChild w5 = ((Box.BoxChild)(this.hbox2 [this.buttonClose]));
			w5.Position = 4;
			w5.Expand = false;
			w5.Fill = false;
			
			this.buttonSave = new XDctrButtonWT(ButtonType.Accept);
			this.buttonSave.HeightRequest = 40;
			this.buttonSave.CanFocus = true;
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClicked);
			
			this.hbox2.Add (this.buttonSave);
			Box.BoxChild w6 = ((Box.BoxChild)(this.hbox2 [this.buttonSave]));
			w6.Position = 5;
			w6.Expand = false;
			w6.Fill = false;
			
			vsep = new VSeparator();
			
			gridList.RowActivated += new Gtk.RowActivatedHandler(OnRowActivated);
			gridList.SetDataGridLines(TreeViewGridLines.Both);
			
			mainHBox.PackStart (vbox3, false, true, 10);
			mainHBox.PackStart (vsep, false, false, 10);
			mainHBox.PackStart (gridList, true, true, 10);
			mainVBox.PackStart (mainHBox, true, true, 6);
			mainVBox.PackStart (this.hbox2, false, true, 6);

			fix.Put(mainVBox, 0,0);

			this.ShowAll();
		}
		
		#region Event_Controls
		/// <summary>
		/// Shared by the window's delete event and the Close button. The latter passes null args,
		/// which are never read.
		/// </summary>
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			GlobalVars.LoadTaxes();
			//-> notify terminals
			TerminalProvider terminalProvider = new TerminalProvider();
			terminalProvider.NotifyTerminals_Configuration();
			
			this.Destroy();
		}
		
		protected void OnTxtKeyIdTextChange (object sender, EventArgs e)
		{
			int currentTaxCodeId = txtId.GetInteger();
		    // SingleOrDefault throws if two global entries share the id. A code that is not found
		    // only clears the description. Delete keeps whatever state it had, but
		    // OnButtonDeleteClicked checks the provider again before deleting.
		    _currentTax = GlobalVars.GlobalListTaxesCodes.SingleOrDefault(o => o.Id == currentTaxCodeId);
		    if (_currentTax != null)
		    {
		        txtDescription.Text = _currentTax.Description;
		        this.buttonDelete.Sensitive = true;
		    }
		    else
		    {
		        txtDescription.Text = "";
		    }
		}
		
		protected void OnRowActivated (object o, RowActivatedArgs args)
		{
			// Without rows there is no selection to read.
			if (gridList.DocumentList == null)
				return;
			
			if (gridList.DocumentList.Count == 0)
				return;
			
			_currentTax = gridList.GetSelectedDocument();
			
			if (_currentTax != null)
			{
				// Setting the text fires Changed, so OnTxtKeyIdTextChange fills the description
				// and enables Delete.
				txtId.Text = _currentTax.Id.ToString();
			}
		}
		
		protected void OnButtonNewClick (XDctrButtonWT button)
		{
			CleanUp();
			this.txtId.GrabFocus();
		}
		
		protected void OnButtonSaveClicked (XDctrButtonWT button)
		{
			// validate empty
			if (txtId.Text.Trim() == "")
			{
				XRest.MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14260));
				return;
			}
			
			if (txtDescription.Text.Trim() == "")
			{
				XRest.MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14269));
				return;
			}
			
			// Only the Id of this new object is used, to call Get; the result replaces it and is
			// null when no code with that id is stored.
			_currentTax = null;
			_currentTax = new XConfigTaxCodeBE();
			_currentTax.Id = txtId.GetInteger();
			
			_currentTax = _taxCodeProvider.Get(_currentTax.Id);
				
			// validate if exist
			try 
			{
				// A missing code is inserted (second Save argument true), while an existing one
				// only has its description updated (false).
				if (_currentTax == null)
				{
					_currentTax = new XConfigTaxCodeBE();
					_currentTax.Id = txtId.GetInteger();
					_currentTax.Description = txtDescription.Text;
					_taxCodeProvider.Save(_currentTax,true);
				}
				else
				{	
					_currentTax.Description = txtDescription.Text;
					_taxCodeProvider.Save(_currentTax,false);
				}
					
				// After a successful save, the form is cleared and the grid reloaded from the
				// provider. The global list is refreshed so that later typed lookups find the new
				// or changed code.
				CleanUp();
				ReloadGrid();
				
				GlobalVars.LoadTaxes();
				
				txtId.GrabFocus();
				
			} catch(Exception ex) {
			   	// On failure, the error is logged and a message shown, and the form keeps its
			   	// values so the user can retry.
			   	Log.Write(ex);
			   	XRest.MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14271));
			}
		}
		
		protected void OnButtonDeleteClicked (XDctrButtonWT button)
		{
			_currentTax = new XConfigTaxCodeBE();
			_currentTax.Id = txtId.GetInteger();
			
			// The provider is the authority here, not the global list; if nothing is stored under
			// the id, no confirmation is asked.
			_currentTax = _taxCodeProvider.Get(_currentTax.Id);
			
			if (_currentTax == null)
				return;
			
			if (XRest.MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14270))
				!= MessageDG.MessageResponse.Yes)
				return;
			
			try 
			{
				_taxCodeProvider.Delete(_currentTax);
			}
			catch (Exception)
			{
				// The exception is not logged, and the steps below still run, so the form is
				// cleared and the grid reloaded even when the delete failed.
				XRest.MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14272));
			}
			
			CleanUp();
			ReloadGrid();
			GlobalVars.LoadTaxes();
		}
		
		protected void OnButtonCloseClicked (XDctrButtonWT button)
		{
			// Reuses the delete-event path so that closing by button also refreshes taxes and
			// notifies terminals.
			OnDeleteEvent(this, null);
		}
		#endregion

		#region Actions
		/// <summary>
		/// Resets the form to the new-entry state: both fields empty, Delete disabled, and focus on
		/// the id field. Clearing txtId also fires its Changed handler.
		/// </summary>
		public void CleanUp()
		{
			this.txtId.Text = "";
			this.txtDescription.Text = "";
			
			this.buttonDelete.Sensitive = false;
			
			this.txtId.GrabFocus();
		}

		public void ReloadGrid()
		{
			_listTaxes = new List<XConfigTaxCodeBE>();
			_listTaxes = _taxCodeProvider.GetAll();
			
			// Hands the freshly read list to the grid, replacing its rows.
			gridList.ModifyList(_listTaxes);
		}
		
		/// <summary>
		/// Disables the keyboard button first, then enables it only when the sender is exactly one
		/// of the three listed types and has focus. The GetType equality check means subclasses do
		/// not match.
		/// </summary>
		protected void ActivateKeyboard (object sender,Gtk.FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;
			
			if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			
			if (sender.GetType() == typeof(Gtk.TextView) && (sender as TextView).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
				
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}
		
		/// <summary>
		/// Picks a keyboard by the focused control: a Text-format EntryXD gets the full keyboard,
		/// which receives the entry by reference. Other EntryXD formats, such as the Integer id
		/// field, get the numeric keyboard, whose result is written back as a decimal string.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject == null)
				return;
			
			if (currentFocusedObject.GetType() == typeof(EntryXD))
			{
				EntryXD myentry = currentFocusedObject as EntryXD;
				
				if (myentry.Format == EntryXD.FormatType.Text)
				{
					EntryXD enbx = currentFocusedObject as EntryXD;
					KeyboardWT win = new KeyboardWT(this, ref enbx, false);
					
					// Re-shows the dialog's widgets once the on-screen keyboard has been created.
					this.ShowAll();
				}
				else
				{
					XDctrNumericKeyboardWT kbd = new XDctrNumericKeyboardWT(this,"",false,"");
					decimal newvalue = (decimal)kbd.Run();
					myentry.Text = newvalue.ToString();
				}
			}
			else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
			{
				TextView txttV = currentFocusedObject as TextView;
				// The text view variant passes an extra true flag to KeyboardWT and marks the
				// keyboard modal.
				KeyboardWT kw = new KeyboardWT(this, ref txttV, false, true);
				kw.Modal = true;
			}
		}
		#endregion
	}
}
