/*
 * A modal GTK dialog to list, create, edit and delete country records through TaxCountryProvider.
 * The left side holds four entry fields and the right side holds a grid of the countries the
 * provider returns. Typing an Id looks it up in GlobalVars.GlobalListCountries and fills the other
 * fields. Activating a grid row just writes its Id into the Id entry, which runs that same lookup.
 * Save and Delete re-read the record from the provider by Id, then clear the form, reload the grid
 * and call GlobalVars.LoadTaxes. Closing reloads taxes and notifies terminals before destroying
 * the window.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using Gdk;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Dialog to manage the countries used by the tax configuration
	/// </summary>
	public class XConfigCountryUI : Gtk.Dialog
	{
		/// <summary>
		/// One provider instance serves both the grid's data and every Get, Save and Delete call
		/// made by this dialog.
		/// </summary>
		private TaxCountryProvider _taxCountryProvider = new TaxCountryProvider();
		
		// entry or text view that receives the on-screen keyboard input
		private object currentFocusedObject = null;
		
		private Gtk.Window _parentWindow;
		private Fixed fix;
		private VBox mainVBox;
		private HBox mainHBox;
		private Label labelId;
		private EntryXD txtKeyId;
		private Label labelKeyId;
		private EntryXD txtId;
		private Label labelShortDescription;
		private EntryXD txtShortDescription;
		private Label labelDescription;
		private EntryXD txtDescription;
		private HBox hbox2;
		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonNew;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT buttonSave;
		private Fixed fixed4;
		private VSeparator vsep;
		private DataGridList<XConfigCountryBE> gridList;
		
		/// <summary>
		/// declarating the list for countries
		/// </summary>
		private List<XConfigCountryBE> _listCountries;
		
		/// <summary>
		/// current selected country
		/// </summary>
		private XConfigCountryBE _currentCountry;

		/// <summary>
		/// The grid is built before MyBuild because MyBuild hooks its RowActivated event and packs
		/// it. CleanUp runs last because it touches the entries and the Delete button that MyBuild
		/// creates.
		/// </summary>
		public XConfigCountryUI (Gtk.Window parent)
		{
			_parentWindow = parent;
			this.TransientFor = _parentWindow;
			this.TypeHint = WindowTypeHint.Dialog;
			
			// The grid shows this provider list, while the Id and KeyId lookups search
			// GlobalVars.GlobalListCountries instead.
			_listCountries = _taxCountryProvider.GetAll();
			
			// Create the Grid
			gridList = new DataGridList<XConfigCountryBE>(_listCountries,
			                                                   		new string[] {Language.Translate(14279) + ",Id,right,50", Language.Translate(14280) + ",KeyId,left,80", Language.Translate(14281) + ",ShortDescription,left,80", Language.Translate(14282) + ",Description,left,150"});
			
			this.MyBuild ();
			this.CleanUp ();
		}

		/// <summary>
		/// Construye el dialogo y sus componentes
		/// </summary>
		public void MyBuild ()
		{
			// The same scaled size is given to the dialog, its background Fixed and mainVBox, so
			// all three match.
			int width 	= ViewUtils.scale(750);
			int height	= ViewUtils.scaleHeight(300);			

			///
			///Opciones del dialogo.
			///
			this.Name = "XRest.XConfigCountryUI";
			this.Title = String.Format(Language.Translate(44257));
			// This overrides the Dialog hint set in the constructor, so Utility is the hint that
			// remains.
			this.TypeHint = WindowTypeHint.Utility;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.Modal = true;
			// With no window decorations there is no title bar, so the Close button is the visible
			// way out.
			this.Decorated = false;
			this.BorderWidth = 3;
			this.Resizable = false;
			this.AllowGrow = false;
			this.TransientFor = _parentWindow;
			this.WidthRequest = width;
			this.HeightRequest = height;

			// A window-manager delete goes through the same reload-and-notify path as the Close
			// button.
			this.DeleteEvent += new DeleteEventHandler (this.OnDeleteEvent);
			
			fix = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, width, height);
			this.VBox.Add(fix);
			
			// VBox al que se agregan los componentes
			mainVBox 				= new VBox();
			mainVBox.Spacing 		= 6;
			mainVBox.BorderWidth 	= (uint)ViewUtils.scaleHeight(15);  /// Margenes del Dialogo.
			mainVBox.HeightRequest 	= height;
			mainVBox.WidthRequest	= width;

			mainHBox				= new HBox();
			mainHBox.Spacing		= 6;

			VBox vb				= new VBox();
			vb.Spacing			= 6;

			HBox idContainer 	= new HBox();
			labelId 		= new Label(Language.Translate(14279) + " :");
			SkinUtilsUI.Font.SetLabelFont(labelId);
			SkinUtilsUI.Font.SetLabelFontColor(labelId);
			labelId.WidthRequest = ViewUtils.scale(100);
			labelId.Xalign		= 0.0F;
			idContainer.PackStart(labelId, false, false, 6);
			
			txtId 			= new EntryXD ();
			// The Integer format makes OpenKeyboard offer the numeric keypad for this field, and
			// GetInteger reads it for every lookup.
			txtId.Format 	= EntryXD.FormatType.Integer;
			txtId.FocusInEvent	+= ActivateKeyboard;
			// Changed fires on every keystroke and on every programmatic Text assignment. Typing
			// "3" then "34" runs the lookup for 3 and then for 34.
			txtId.Changed		+= new EventHandler(OnTxtIdTextChanged);
			txtId.WidthRequest		= 50;
			idContainer.PackStart(txtId, false, false, 6);
			
			vb.PackStart(idContainer, false, false, 6);
			
			HBox keyIdContainer 	= new HBox();
			labelKeyId 		= new Label(Language.Translate(14280) + " :");
			labelKeyId.WidthRequest = ViewUtils.scale(100);
			SkinUtilsUI.Font.SetLabelFont(labelKeyId);
			SkinUtilsUI.Font.SetLabelFontColor(labelKeyId);
			labelKeyId.Xalign		= 0.0F;
			keyIdContainer.PackStart(labelKeyId, false, false, 6);
			
			txtKeyId 			= new EntryXD ();
			txtKeyId.Format 	= EntryXD.FormatType.Text;
			txtKeyId.MaxLength 	= 5;
			txtKeyId.WidthRequest		= 70;
			txtKeyId.FocusInEvent	+= ActivateKeyboard;
			// If the user fills KeyId while Id is empty, a match writes the Id, and that lookup
			// then rewrites txtKeyId. Its second Changed event stops early because Id is no longer
			// empty.
			txtKeyId.Changed		+= new EventHandler(OnTxtKeyIdTextChange);
			keyIdContainer.PackStart(txtKeyId, false, false, 6);
			
			vb.PackStart(keyIdContainer, false, false, 6);
			
			HBox shortDescriptionContainer 	= new HBox();
			labelShortDescription 		= new Label(Language.Translate(14281) + " :");
			SkinUtilsUI.Font.SetLabelFont(labelShortDescription);
			SkinUtilsUI.Font.SetLabelFontColor(labelShortDescription);
			labelShortDescription.WidthRequest = ViewUtils.scale(100);
			labelShortDescription.Xalign		= 0.0F;
			shortDescriptionContainer.PackStart(labelShortDescription, false, false, 6);
			
			txtShortDescription 			= new EntryXD ();
			txtShortDescription.Format 	= EntryXD.FormatType.Text;
			// The field lengths are capped at 5 for KeyId, 20 for the short description and 40 for
			// the description.
			txtShortDescription.MaxLength 	= 20;
			txtShortDescription.FocusInEvent	+= ActivateKeyboard;
			txtShortDescription.WidthRequest		= 70;
			shortDescriptionContainer.PackStart(txtShortDescription, false, false, 6);
			
			vb.PackStart(shortDescriptionContainer, false, false, 6);
			
			HBox descriptionContainer 	= new HBox();
			labelDescription 		= new Label(Language.Translate(14282) + " :");
			SkinUtilsUI.Font.SetLabelFont(labelDescription);
			SkinUtilsUI.Font.SetLabelFontColor(labelDescription);
			labelDescription.WidthRequest = ViewUtils.scale(100);
			labelDescription.Xalign		= 0.0F;
			descriptionContainer.PackStart(labelDescription, false, false, 6);
			
			txtDescription 				= new EntryXD ();
			txtDescription.Format 		= EntryXD.FormatType.Text;
			txtDescription.MaxLength	= 40;
			txtDescription.WidthRequest	= 120;
			txtDescription.FocusInEvent	+= ActivateKeyboard;
			
			descriptionContainer.PackStart(txtDescription, false, false, 6);
			
			vb.PackStart(descriptionContainer, false, false, 6);
			
			HBox extraSpace 	= new HBox();
			Fixed fixExtraSpace = new Fixed();
			
			extraSpace.PackStart(fixExtraSpace, true, true, 0);
			
			// Packed with expand and fill, this empty box takes the leftover height and keeps the
			// four fields at the top.
			vb.PackStart(extraSpace, true, true, 6);
			
			hbox2 = new HBox ();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;
			hbox2.WidthRequest = ViewUtils.scale(width - 20);
			
			this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			this.keyboardButton.CanFocus = true;
			this.keyboardButton.Name = "keyboardButton";
			this.keyboardButton.Clicked 	+= OpenKeyboard;
	
			hbox2.Add(this.keyboardButton);
			// Position fixes the button order: keyboard, New, spacer, Delete, Close, Save. Expand
			// and Fill false keep each button at its natural width.
			Box.BoxChild w13 = ((Box.BoxChild)(this.hbox2[this.keyboardButton]));
			w13.Position 	= 0;
			w13.Expand 		= false;
			w13.Fill 		= false;
			
			this.buttonNew = new XDctrButtonWT(ButtonType.New);
			this.buttonNew.HeightRequest = 40;
			this.buttonNew.CanFocus = true;
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Text = Language.Translate(32); //Nuevo
			hbox2.Add(this.buttonNew);
			Box.BoxChild w21 = ((Box.BoxChild)(this.hbox2[this.buttonNew]));
			w21.Position 	= 1;
			w21.Expand 	= false;
			w21.Fill 	= false;
			this.buttonNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonNewClick);

			this.fixed4 = new Fixed ();
			this.fixed4.Name = "fixed4";
			this.fixed4.HasWindow = false;
			
			hbox2.Add (this.fixed4);
			Box.BoxChild w28 = ((Box.BoxChild)(this.hbox2 [this.fixed4]));
			// Only Position is set here, so the spacer keeps the expand and fill that Add gives
			// it. It takes the spare width and pushes Delete, Close and Save to the right.
			w28.Position = 2;
			
			this.buttonDelete = new XDctrButtonWT(ButtonType.Delete);
			this.buttonDelete.HeightRequest = 40;
			// Delete stays disabled until the Id lookup finds an existing country.
			this.buttonDelete.Sensitive = false;
			this.buttonDelete.CanFocus = true;
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClicked);
			hbox2.Add(this.buttonDelete);
			Box.BoxChild w13_2 = ((Box.BoxChild)(this.hbox2[this.buttonDelete]));
			w13_2.Position 	= 3;
			w13_2.Expand 	= false;
			w13_2.Fill 		= false;

			this.buttonClose = new XDctrButtonWT(ButtonType.Close);
			this.buttonClose.HeightRequest = 40;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCloseClicked);
			hbox2.Add(this.buttonClose);
			Box.BoxChild w13_3 = ((Box.BoxChild)(this.hbox2[this.buttonClose]));
			w13_3.Position 	= 4;
			w13_3.Expand 	= false;
			w13_3.Fill 	= false;
			
			this.buttonSave = new XDctrButtonWT(ButtonType.Save);
			this.buttonSave.HeightRequest = 40;
			this.buttonSave.CanFocus = true;
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClicked);
			hbox2.Add(this.buttonSave);
			Box.BoxChild w16 = ((Box.BoxChild)(this.hbox2[this.buttonSave]));
			w16.Position = 5;
			w16.Expand = false;
			w16.Fill = false;
			
			// Vertical Separator
			vsep = new VSeparator();
			
			gridList.RowActivated 	+= OnRowActivated;
			gridList.SetDataGridLines(TreeViewGridLines.Both);
			
			// Only the grid expands, so it absorbs the extra width and the form column keeps its
			// natural size.
			mainHBox.PackStart(vb, false, true, 10);
			mainHBox.PackStart(vsep, false, false, 10);
			mainHBox.PackStart(gridList, true, true, 10);
			
			mainVBox.PackStart(mainHBox, true, true, 6);
			mainVBox.PackStart (hbox2, false, true, 6);
			
			fix.Put (mainVBox, 0, 0);
			this.ShowAll();
		}

		///
		/// Cerrar ventana, al hacer click en x personalizada
		///
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			// Taxes are reloaded and terminals notified before Destroy. The Close button calls
			// this with null args, which are never read here.
			GlobalVars.LoadTaxes();
			TerminalProvider t = new TerminalProvider();
			t.NotifyTerminals_Configuration();
			this.Destroy();
		}
		
		/// <summary>
		/// If the user enter the id, find in the database and fill the data
		/// </summary>
		protected void OnTxtIdTextChanged(object sender, EventArgs e)
		{
			// SingleOrDefault returns null when no country has this Id and throws if more than one
			// does.
			_currentCountry 	= GlobalVars.GlobalListCountries.SingleOrDefault(o => o.Id == txtId.GetInteger());
			
			// If it's an existing country
			if (_currentCountry != null)
			{
				// Setting txtKeyId fires OnTxtKeyIdTextChange, which does nothing here because
				// txtId is not empty.
				this.txtKeyId.Text 				= _currentCountry.KeyId;
				this.txtShortDescription.Text 	= _currentCountry.ShortDescription;
				this.txtDescription.Text 		= _currentCountry.Description;
				this.buttonDelete.Sensitive		= true;				
			}
			// If country not exist
			else
			{
				// Any Id without a match blanks the other three fields. Values typed there before
				// the Id are lost when a new, unknown Id is entered.
				this.txtKeyId.Text 				= "";
				this.txtShortDescription.Text 	= "";
				this.txtDescription.Text 		= "";
				this.buttonDelete.Sensitive		= false;				
			}
		}
		
		/// <summary>
		/// If the user enter the keyId, find in the correct id in the database and fill the data
		/// </summary>
		protected void OnTxtKeyIdTextChange(object sender, EventArgs e)
		{
			// KeyId acts as a second search key only while Id is empty. The comparison is trimmed
			// and upper-cased on both sides, so "ab" matches a stored "AB ".
			if (txtId.Text.Trim() == "")
			{
				XConfigCountryBE t = GlobalVars.GlobalListCountries.SingleOrDefault(o => o.KeyId.Trim().ToUpper() == txtKeyId.Text.Trim().ToUpper());
				if (t != null)
				{
					// Writing the Id fires OnTxtIdTextChanged, which fills the remaining fields
					// and enables Delete.
					this.txtId.Text 	= t.Id.ToString();
				}
			}
		}
		
		/// <summary>
		/// When user selects one row
		/// </summary>
		protected void OnRowActivated (object o, RowActivatedArgs args)
		{
			// These guards stop the handler before GetSelectedDocument when the grid has no rows
			// to select.
			if (gridList.DocumentList == null)
			{
				return;
			}
			else if (gridList.DocumentList.Count == 0)
			{
				return;
			}
			
			_currentCountry 	= gridList.GetSelectedDocument();
			
			if (_currentCountry != null)
			{
				// Only the Id is copied. The rest of the form comes from the global-list lookup
				// that this assignment triggers, not from the grid row itself.
				this.txtId.Text 	= _currentCountry.Id.ToString();
			}
		}
		
		/// <summary>
		/// Fuction for clicking new
		/// </summary>
		protected void OnButtonNewClick (XDctrButtonWT button)
		{
			// New only clears the form. A record is created later by Save, when the provider has
			// no country with the entered Id.
			this.CleanUp();
		}

		/// <summary>
		/// Function to click and save
		/// </summary>
		protected void OnButtonSaveClicked (XDctrButtonWT button)
		{
			// Fields are checked in order: Id, KeyId, short description, description. The first
			// empty one shows its own message and stops the save.
			if (this.txtId.Text.Trim() == "")
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14275));
				return;
			}
			
			if (this.txtKeyId.Text.Trim() == "")
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14276));
				return;
			}
			
			if (this.txtShortDescription.Text.Trim() == "")
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14277));
				return;
			}
			
			if (this.txtDescription.Text.Trim() == "")
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14278));
				return;
			}
			
			// The provider's Get result decides the branch: null means insert, and anything else
			// is the stored record to update.
			_currentCountry 	= null;
			_currentCountry 	= new XConfigCountryBE();
			_currentCountry.Id 	= this.txtId.GetInteger();
			_currentCountry 	= _taxCountryProvider.Get(_currentCountry.Id);
			
			try
			{
				///Creando un nuevo país
				if (_currentCountry == null)
				{
					_currentCountry 						= new XConfigCountryBE ();
					_currentCountry.Id 					= txtId.GetInteger ();
					// KeyId and short description are trimmed and upper-cased, so " ab " is stored
					// as "AB". The description is only trimmed.
					_currentCountry.KeyId 				= txtKeyId.Text.Trim().ToUpper();
					_currentCountry.ShortDescription 	= txtShortDescription.Text.Trim().ToUpper();
					_currentCountry.Description 		= txtDescription.Text.Trim ();
				
					// Save receives true for a new record and false for an edited one.
					this._taxCountryProvider.Save(_currentCountry, true);
				}
				//Editando
				else
				{
					_currentCountry.KeyId 				= txtKeyId.Text.Trim().ToUpper();
					_currentCountry.ShortDescription 	= txtShortDescription.Text.Trim().ToUpper();
					_currentCountry.Description 		= txtDescription.Text.Trim ();
					
					this._taxCountryProvider.Save(_currentCountry, false);
				}
				
				// CleanUp runs before ReloadGrid and LoadTaxes. If Save throws, these are skipped
				// and the typed values stay on screen for another attempt.
				this.CleanUp();
				
				this.ReloadGrid();
				GlobalVars.LoadTaxes();
				
				this.txtId.GrabFocus();
			}
			catch (Exception ex)
			{
				// Any exception from saving or reloading is logged, and one generic error message
				// is shown.
				Log.Write(ex);
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14271));
			}
		}
		
		/// <summary>
		/// Function for deleting
		/// </summary>
		protected void OnButtonDeleteClicked (XDctrButtonWT button)
		{
			_currentCountry 	= null;
			_currentCountry 	= new XConfigCountryBE();
			_currentCountry.Id 	= this.txtId.GetInteger();
			// The record is fetched again from the provider rather than taken from the earlier
			// lookup. If none is found, the click does nothing and shows no message.
			_currentCountry 	= _taxCountryProvider.Get(_currentCountry.Id);
			
			if (_currentCountry != null)
			{
				if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14270)) == MessageDG.MessageResponse.Yes)
				{
					try
					{
						// A failed Delete shows a warning, but the form is still cleared and the
						// grid and taxes are still reloaded below.
						this._taxCountryProvider.Delete(_currentCountry);
					}
					catch (Exception)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14274));
					}
					
					this.CleanUp();
					this.ReloadGrid();
					GlobalVars.LoadTaxes();
				}
			}
		}
		
		/// <summary>
		/// Clicking the close button
		/// </summary>
		protected void OnButtonCloseClicked (XDctrButtonWT button)
		{
			// Close reuses the delete-event handler, so it reloads taxes, notifies terminals and
			// destroys the dialog.
			this.OnDeleteEvent(this, null);
		}

		/// <summary>
		/// Function to clean up the screen
		/// </summary>
		public void CleanUp ()
		{
			// Clearing txtId first fires its Changed lookup. The lines that follow then blank the
			// other fields and disable Delete, whatever that lookup found.
			this.txtId.Text 				= "";
			this.txtKeyId.Text 				= "";
			this.txtDescription.Text 		= "";
			this.txtShortDescription.Text 	= "";
			
			this.buttonDelete.Sensitive 	= false;
			this.txtId.GrabFocus();
		}
		
		/// <summary>
		/// Function to reload to element grid
		/// </summary>
		public void ReloadGrid()
		{
			// A fresh list is read from the provider and handed to the grid through ModifyList.
			_listCountries = new List<XConfigCountryBE>();
			_listCountries = _taxCountryProvider.GetAll();
			gridList.ModifyList(_listCountries);
		}
		
		
		/// <summary>
		/// Enables the keyboard button when an editable field gets the focus
		/// </summary>
		protected void ActivateKeyboard (object sender, Gtk.FocusInEventArgs args)
		{
			// The button is disabled first, so it ends enabled only when the sender is exactly one
			// of the three listed types and holds focus. GetType equality does not match
			// subclasses.
			this.keyboardButton.Sensitive = false;
			
			if (sender.GetType()  == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				// currentFocusedObject is only ever replaced here, never cleared. The keyboard
				// targets the last field that qualified.
				currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
			{
				currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
		}
		
		/// <summary>
		/// Function to open right keyboard
		/// </summary>
		protected void OpenKeyboard (XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (this.currentFocusedObject.GetType() == typeof(EntryXD))
				{
					EntryXD ob = currentFocusedObject as EntryXD;
					// A Text-format entry gets the full keyboard, which receives the entry by ref.
					// Any other format, such as the Integer Id, gets the numeric keypad.
					if (ob.Format == EntryXD.FormatType.Text)
					{
						EntryXD so = currentFocusedObject as EntryXD;
						KeyboardWT currentKeyboard = new KeyboardWT(this, ref so, false);
						this.ShowAll();
					}
					else
					{
						XDctrNumericKeyboardWT kb = new XDctrNumericKeyboardWT(this, "", false, "");
						decimal key = (decimal)kb.Run();
						// The keypad result becomes the entry text. For the Id field, this
						// triggers the country lookup.
						ob.Text = key.ToString();
					}
				}
				else
				{
					if (this.currentFocusedObject.GetType() == typeof(Gtk.TextView))
					{
						Gtk.TextView so = currentFocusedObject as Gtk.TextView;
						// A TextView target gets the full keyboard in its TextView mode, and that
						// keyboard is made modal.
						KeyboardWT currentKeyboard = new KeyboardWT(this, ref so, false, true);
						currentKeyboard.Modal = true;
					}
				}
			}
		}

	}		

}
