/*
 * Shows a modal editor for load/unload places: a grid listing every record sits beside a form,
 * with buttons to create, save and delete records. The constructor loads all records from
 * LoadUnloadAddressProvider, then MyBuild builds the widgets and binds the list to the grid.
 * Activating a row copies that record into the form and stores it in currentLoadUnloadPlace; Save
 * and Delete act on that field. When the field is null, Save inserts a new record instead of
 * updating one. After a save or delete the form is cleared and disabled. The keyboard button is
 * enabled when a text field gains focus, and it opens an on-screen keyboard for the field
 * remembered in currentFocusedObject.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Linq;

namespace XRest
{
	public class LoadUnloadPlaceUI : Window
	{
		/*********************************** ATRIBUTOS ************************************/


		private Window parentWindow;
		/// <summary>
		/// Bound to loadUnloadPlaceList in MyBuild. Save later hands it a fresh GetAll result,
		/// while Delete removes the record from its DocumentList.
		/// </summary>
		private DataGridList<LoadUnloadPlaceBE> dataGrid;
		/// <summary>
		/// Filled once in the constructor before MyBuild runs, because MyBuild passes it to the
		/// grid.
		/// </summary>
		private List<LoadUnloadPlaceBE> loadUnloadPlaceList;

		/// <summary>
		/// The record being edited. Null puts the form in "new" mode, so Save inserts.
		/// OnRowActivated sets it, and New, Save and Delete clear it.
		/// </summary>
		private LoadUnloadPlaceBE currentLoadUnloadPlace;

		/// <summary>
		/// Maps a country code to its display name. The combo box items are the values in
		/// enumeration order, so combo index i maps back to ElementAt(i).Key on save.
		/// </summary>
		private Dictionary<string, string> countryDic;

		/// <summary>
		/// The last Entry or TextView that gained focus. It is not cleared when focus moves away,
		/// so OpenKeyboard still targets it.
		/// </summary>
		private object currentFocusedObject;

		#region Widgets
		private global::Gtk.Label lbId;
		private global::Gtk.Entry txtID;
		private global::Gtk.Label lbDescription;
		private global::Gtk.ScrolledWindow GtkScrolledWindow;
		private global::Gtk.TextView textviewPlace;
		private global::Gtk.Label lbCity;
		private global::Gtk.Label lbPostalcode;
		private global::Gtk.Label lbCountry;
		private global::Gtk.Entry txtCity;
		private global::Gtk.Entry txtPostalCode;
		private global::Gtk.ComboBox cbCountry;

		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonNew;
		private global::Gtk.Fixed fixed4;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT buttonSave;

		#endregion


		/*********************************** CONSTRUTORES **********************************/
		public LoadUnloadPlaceUI(Window parent) : 
				base(global::Gtk.WindowType.Toplevel)
		{
			//Atribuiçao à classe
			this.Parent = parent;
			parentWindow = parent;

			this.Modal = true;
			this.TransientFor = parent;
			// MyBuild runs after this and sets TypeHint to Toolbar, so Toolbar is the hint in
			// effect.
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			// Must come before MyBuild, which gives this list to the grid.
			loadUnloadPlaceList = new LoadUnloadAddressProvider().GetAll();

			// Creates every widget field, so all lines below that touch widgets depend on this
			// call.
			MyBuild();

			DeleteEvent += new DeleteEventHandler(OnDeleteEvent);

			txtID.Xalign = 1;

			// The form stays disabled until a row is activated or New is pressed.
			EnableEntrys(false);

			// Only ActivateKeyboard enables this button, when a text field gets focus.
			keyboardButton.Sensitive = false;

			keyboardButton.Clicked += OpenKeyboard;
			// txtID gets no handler because MyBuild makes it insensitive.
			textviewPlace.FocusInEvent += ActivateKeyboard;
			txtCity.FocusInEvent += ActivateKeyboard;
			txtPostalCode.FocusInEvent += ActivateKeyboard;

            //Traducao dos textos
            lbId.LabelProp = Language.Translate(12330);
			
			lbDescription.LabelProp = Language.Translate(2504);
			// Replaces the placeholder title that MyBuild set.
			this.Title = Language.Translate(5054);
			lbCity.LabelProp = Language.Translate(4305);
			lbPostalcode.LabelProp = Language.Translate(104);
			lbCountry.LabelProp = Language.Translate(4261);

			this.ShowAll();
		}



		/*********************************** EVENTOS ***********************************/


		private void MyBuild ()
		{   
			//Properties
			this.SetSizeRequest(800, 350);
			this.Name = "XRest.LoadUnloadPlaceDG";
			this.Title = string.Format("Cargas/Descargas");
			this.TypeHint = global::Gdk.WindowTypeHint.Toolbar;
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Decorated = false;

			//Vbox4
			global::Gtk.VBox vbox4 = new global::Gtk.VBox();
			vbox4.Name = "vbox4";
			vbox4.Spacing = 6;
			vbox4.BorderWidth = ((uint)(10));
			vbox4.SetSizeRequest(800, 350);

			global::Gtk.HBox vboxContent = new global::Gtk.HBox();
			vbox4.PackStart(vboxContent, true, true, 5);


            //Labels and entries section
            global::Gtk.VBox vboxEntrys = new global::Gtk.VBox();

			//Gtk.HBox hboxPlace
			global::Gtk.HBox hboxPlace = new global::Gtk.HBox();


			//Gtk.Label lbId
			this.lbId = new global::Gtk.Label();
			this.lbId.WidthRequest = 80;
			this.lbId.Name = "lbId";
			this.lbId.Xalign = ((float)(0));
			this.lbId.LabelProp = string.Format("ID :");
			SkinUtilsUI.Font.SetLabelFont(this.lbId);
			SkinUtilsUI.Font.SetLabelFontColor(this.lbId, "");
			hboxPlace.PackStart(this.lbId, false, false, 5);

			//global::Gtk.Entry txtID
			this.txtID = new global::Gtk.Entry();
			this.txtID.WidthRequest = 80;
			this.txtID.Sensitive = false;
			this.txtID.CanFocus = true;
			this.txtID.Name = "txtID";
			this.txtID.IsEditable = true;
			this.txtID.InvisibleChar = '●';
			hboxPlace.PackStart(this.txtID, false, false, 5);

            // hboxPlace is reused: once a row is packed, the variable gets a fresh HBox for the
            // next label/field pair.
            vboxEntrys.PackStart(hboxPlace, false, false, 5);

            //Gtk.HBox hboxPlace
            hboxPlace = new global::Gtk.HBox();


			//Gtk.Label lbDescription
			this.lbDescription = new global::Gtk.Label();
			this.lbDescription.WidthRequest = 80;
			this.lbDescription.Name = "lbDescription";
			this.lbDescription.Xalign = ((float)(0));
			this.lbDescription.LabelProp = string.Format("Morada :");
			SkinUtilsUI.Font.SetLabelFont(this.lbDescription);
			SkinUtilsUI.Font.SetLabelFontColor(this.lbDescription, "");
			hboxPlace.PackStart(this.lbDescription, false, false, 5);

			//Gtk.ScrolledWindow GtkScrolledWindow
			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;

			//Gtk.TextView textviewPlace
			this.textviewPlace = new global::Gtk.TextView();
			this.textviewPlace.WidthRequest = 250;
			this.textviewPlace.HeightRequest = 50;
			this.textviewPlace.CanFocus = true;
			this.textviewPlace.Name = "textviewPlace";
			this.textviewPlace.AcceptsTab = false;
			this.GtkScrolledWindow.Add(this.textviewPlace);
			hboxPlace.PackStart(this.GtkScrolledWindow, true, false, 5);

            vboxEntrys.PackStart(hboxPlace, false, false, 5);

            //Gtk.HBox hboxPlace
            hboxPlace = new global::Gtk.HBox();


			//Gtk.Label lbCity
			this.lbCity = new global::Gtk.Label("Cidade");
			SkinUtilsUI.Font.SetLabelFont(this.lbCity);
			lbCity.WidthRequest = 80;
			lbCity.Name = "lbCity";
			lbCity.Xalign = ((float)(0));
			hboxPlace.PackStart(lbCity, false, false, 5);

			//global::Gtk.Entry txtCity
			this.txtCity = new global::Gtk.Entry();
			this.txtCity.Xalign = 0;
			hboxPlace.PackStart(this.txtCity, false, false, 5);

            vboxEntrys.PackStart(hboxPlace, false, false, 5);

            //Gtk.HBox hboxPlace
            hboxPlace = new global::Gtk.HBox();


			//Gtk.Label lbPostalcode
			this.lbPostalcode = new global::Gtk.Label("Cod. Postal");
			SkinUtilsUI.Font.SetLabelFont(this.lbPostalcode);
			lbPostalcode.WidthRequest = 80;
			lbPostalcode.Name = "lbPostalcode";
			lbPostalcode.Xalign = ((float)(0));
			hboxPlace.PackStart(lbPostalcode, false, false, 5);

			//global::Gtk.Entry txtPostalCode
			this.txtPostalCode = new global::Gtk.Entry();
			this.txtPostalCode.Xalign = 0;
			hboxPlace.PackStart(this.txtPostalCode, false, false, 5);

            vboxEntrys.PackStart(hboxPlace, false, false, 0);

            //Gtk.HBox hboxPlace
            hboxPlace = new global::Gtk.HBox();


			//Gtk.Label lbCountry
			this.lbCountry = new global::Gtk.Label("Pais");
			SkinUtilsUI.Font.SetLabelFont(this.lbCountry);
			lbCountry.WidthRequest = 80;
			lbCountry.Name = "lbCountry";
			lbCountry.Xalign = ((float)(0));
			hboxPlace.PackStart(lbCountry, false, false, 5);

			// Loaded here so the combo box and the save path share one dictionary and its order.
			countryDic = Localization.GetISO31661Alpha2();
			var arrayCountry = new string[countryDic.Count];
			int count2 = 0;
			foreach (var kvp in countryDic)
			{
				// Copies values in dictionary order. The same order is read back by ElementAt on
				// save. For example, if Active is 3, Country becomes the key of the fourth entry.
				arrayCountry[count2] = kvp.Value;
				count2++;
			}
			this.cbCountry = new global::Gtk.ComboBox(arrayCountry);
			// Starts at the default country position; ClearEntrys resets to the same index.
			this.cbCountry.Active = Localization.GetCountryPosition();
			hboxPlace.PackStart(this.cbCountry, false, false, 5);

            vboxEntrys.PackStart(hboxPlace, false, false, 5);

            vboxContent.PackStart(vboxEntrys, false, false, 5);


            //DataGrid Section
            string[] dataGridArgs = new string[] {Language.Translate(12330).ToString () + ",Id,left",
                                                  Language.Translate(2504).ToString () + ",Description,left",
                                                  Language.Translate(4305).ToString () + ",City,left",
                                                  Language.Translate(104).ToString () + ",PostalCode,left",
                                                  Language.Translate(4261).ToString () + ",Country,left"};

			// Each dataGridArgs entry joins a translated header, a LoadUnloadPlaceBE property name
			// and an alignment with commas. Row activation drives all editing.
			dataGrid = new DataGridList<LoadUnloadPlaceBE>(loadUnloadPlaceList, dataGridArgs);
			dataGrid.RowActivated += OnRowActivated;
			dataGrid.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
			dataGrid.SetDataGridLines(Gtk.TreeViewGridLines.Both);
			dataGrid.SetSortableAndReordenable(true, true);
			dataGrid.SetColumnsResizable(true);
			dataGrid.ShowAll();
			vboxContent.PackStart(dataGrid, true, true, 5);

            global::Gtk.HBox hboxButtons = new global::Gtk.HBox();

			//Botões
			keyboardButton = new XDctrButtonWT(ButtonType.OpenKeyboard);
			this.keyboardButton.CanFocus = true;
			this.keyboardButton.Name = "keyboardButton";
			hboxButtons.PackStart(this.keyboardButton, false, false, 5);

			buttonNew = new XDctrButtonWT(ButtonType.New);
			this.buttonNew.HeightRequest = 40;
			this.buttonNew.CanFocus = true;
			this.buttonNew.Name = "buttonNew";
			hboxButtons.PackStart(this.buttonNew, false, false, 5);

			buttonSave = new XDctrButtonWT(ButtonType.Save);
			this.buttonSave.HeightRequest = 40;
			this.buttonSave.CanFocus = true;
			this.buttonSave.Name = "buttonSave";
            // PackEnd fills from the right edge, so Save ends up rightmost, with Close and then
            // Delete to its left.
            hboxButtons.PackEnd (this.buttonSave, false, false, 5);

			buttonClose = new XDctrButtonWT(ButtonType.Close);
			this.buttonClose.HeightRequest = 40;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
            hboxButtons.PackEnd (this.buttonClose, false, false, 5);

			buttonDelete = new XDctrButtonWT(ButtonType.Del);
			this.buttonDelete.HeightRequest = 40;
			// Enabled only once OnRowActivated loads an existing record.
			this.buttonDelete.Sensitive = false;
			this.buttonDelete.CanFocus = true;
			this.buttonDelete.Name = "buttonDelete";

            hboxButtons.PackEnd (this.buttonDelete, false, false, 5);

			vbox4.PackEnd(hboxButtons, false, false, 5);

			//Add para o fixed
			var fixed4 = new global::Gtk.Fixed();
			this.Add(fixed4);
			// The background uses the same 800x350 size as the window and vbox4.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixed4, 800, 350);
			fixed4.Put(vbox4, 0, 0);

			//Eventos dos botoes
			this.buttonNew.Clicked += OnButtonNewClicked;
			this.buttonDelete.Clicked += OnButtonDeleteClicked;
			this.buttonClose.Clicked += OnButtonCloseClicked;
			this.buttonSave.Clicked += OnButtonSaveClicked;

		}

		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			// Both the window's close request and the Close button end here.
			Destroy();
		}

		/// <summary>
		/// Closes the window
		/// </summary>
		/// <param name="sender">Sender.</param>
		protected void OnButtonCloseClicked(XDctrButtonWT sender)
		{
			// Passes null args, which OnDeleteEvent never reads.
			OnDeleteEvent(this, null);
		}

		protected void OnRowActivated(object o, EventArgs args)
		{
			// Clears first so nothing from the previous record lingers. If no row is selected, the
			// form ends up empty and disabled.
			ClearEntrys();

			currentLoadUnloadPlace = dataGrid.GetSelectedDocument();

			if (currentLoadUnloadPlace != null)
			{
				EnableEntrys(true);

				textviewPlace.Buffer.Text = currentLoadUnloadPlace.Description;
				txtID.Text = currentLoadUnloadPlace.Id.ToString();
				txtCity.Text = currentLoadUnloadPlace.City;
				txtPostalCode.Text = currentLoadUnloadPlace.PostalCode;
				// Converts the stored country code back to a combo index. This is the reverse of
				// the ElementAt lookup used on save.
				cbCountry.Active = Localization.GetCountryIndex(currentLoadUnloadPlace.Country);

				buttonDelete.Sensitive = true;
			}
			else
			{
				EnableEntrys(false);
			}
		}

		protected void OnButtonDeleteClicked(XDctrButtonWT sender)
		{
			try
			{
				// Short-circuits, so the question only appears when a record is loaded. The reset
				// below runs whatever the answer, so answering No also deselects and clears the
				// form.
				if (currentLoadUnloadPlace != null && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14164)) == MessageDG.MessageResponse.Yes)
				{
					// The delete is stored first, then removed from the grid's own list and
					// redrawn. If the provider throws, the grid is left unchanged and the reset
					// lines are skipped.
					new LoadUnloadAddressProvider().Delete(currentLoadUnloadPlace);
					dataGrid.DocumentList.Remove(currentLoadUnloadPlace);
					dataGrid.ReConnectData();
				}

				buttonDelete.Sensitive = false;
				currentLoadUnloadPlace = null;
				ClearEntrys();
				EnableEntrys(false);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		protected void OnButtonNewClicked(XDctrButtonWT sender)
		{
			buttonDelete.Sensitive = false;
			// Null switches Save into insert mode. Delete is disabled because nothing stored is
			// selected.
			currentLoadUnloadPlace = null;
			ClearEntrys();
			EnableEntrys(true);
		}

		protected void OnButtonSaveClicked(XDctrButtonWT sender)
		{
			LoadUnloadAddressProvider loadUnloadProvider = new LoadUnloadAddressProvider();

			try
			{
				// Update branch: changes the loaded record object itself and stores it.
				if (currentLoadUnloadPlace != null)
				{
					// Description is the only required field. The method returns without clearing,
					// so the user can complete the form.
					if (string.IsNullOrEmpty(textviewPlace.Buffer.Text))
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10494));
						return;
					}

					currentLoadUnloadPlace.Description = textviewPlace.Buffer.Text;
					currentLoadUnloadPlace.City = txtCity.Text;
					currentLoadUnloadPlace.PostalCode = txtPostalCode.Text;
					currentLoadUnloadPlace.Country = countryDic.ElementAt(cbCountry.Active).Key;

					// Passes false here and true for a new record. The Id is never read from
					// txtID, so the record keeps its own.
					loadUnloadProvider.Save(currentLoadUnloadPlace, false);
					// Reloads the full list from the provider, so the grid shows stored data,
					// including ids given to new records.
					dataGrid.ModifyList(loadUnloadProvider.GetAll());
					dataGrid.ReConnectData();
				}
				else
				{
					if (string.IsNullOrEmpty(textviewPlace.Buffer.Text))
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10494));
						return;
					}

					// The Id is left unset on the new object; txtID is not read.
					LoadUnloadPlaceBE newLoadUnloadPlace = new LoadUnloadPlaceBE();

					newLoadUnloadPlace.Description = textviewPlace.Buffer.Text;
					newLoadUnloadPlace.City = txtCity.Text;
					newLoadUnloadPlace.PostalCode = txtPostalCode.Text;
					newLoadUnloadPlace.Country = countryDic.ElementAt(cbCountry.Active).Key;

					loadUnloadProvider.Save(newLoadUnloadPlace, true);
					dataGrid.ModifyList(loadUnloadProvider.GetAll());
					dataGrid.ReConnectData();
				}

				// The shared reset after either branch. An exception skips it, leaving the form as
				// it was, and the catch only logs.
				buttonDelete.Sensitive = false;
				currentLoadUnloadPlace = null;
				ClearEntrys();
				EnableEntrys(false);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}


		/*********************************** MÉTODOS **********************************/

		private void EnableEntrys(bool enable)
		{
			// txtID is not toggled; it stays insensitive from MyBuild, so the Id is display-only.
			textviewPlace.Sensitive = enable;
			txtCity.Sensitive = enable;
			txtPostalCode.Sensitive = enable;
			cbCountry.Sensitive = enable;
		}

		/// <summary>
		/// Clears all fields
		/// </summary>
		private void ClearEntrys()
		{
			textviewPlace.Buffer.Text = "";
			txtID.Text = "";
			txtPostalCode.Text = "";
			txtCity.Text = "";
			// Resets the country to the default position instead of leaving it empty.
			cbCountry.Active = Localization.GetCountryPosition();
		}


		protected void ActivateKeyboard (object sender, FocusInEventArgs args)
		{
            // Disabled first, then re-enabled only if the sender matches one of the checks below.
            // GetType() == typeof compares exact types, so a subclass matches only when it is
            // listed itself.
            keyboardButton.Sensitive = false;
			if (sender.GetType () == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus) {
				currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
			}
			if (sender.GetType () == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus) {
				currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
			}
			if (sender.GetType () == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus) {
				currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
			}
		}
        protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType () == typeof(Gtk.Entry)) {
					Gtk.Entry currentEntry = currentFocusedObject as Gtk.Entry;
					// An Entry with this name gets the numeric keyboard, and the returned value,
					// cast to decimal, is written to Text. Every other Entry gets the text
					// keyboard.
					if (currentEntry.Name.ToString ().Equals ("XDctrNumbersEntry")) {
						var myNumericKeyboard = new XDctrNumericKeyboardWT (this, "", false, "");
						decimal result = (decimal)myNumericKeyboard.Run ();

						currentEntry.Text = result.ToString ();
					} else {
						Gtk.Entry currentEntry2 = currentFocusedObject as Gtk.Entry;
						// The Entry is passed by ref to KeyboardWT. ShowAll runs afterwards on
						// this window.
						var myKeyboard = new KeyboardWT (this, ref currentEntry2, false, true);
						this.ShowAll ();
					}
				} else if (currentFocusedObject.GetType () == typeof(Gtk.TextView)) {
					Gtk.TextView currentTextview = currentFocusedObject as Gtk.TextView;
					// The TextView follows the same path as an Entry, but the keyboard window is
					// made modal.
					var myKeyboard = new KeyboardWT (this, ref currentTextview, false, true);
					myKeyboard.Modal = true;
				}
			}
		}
	}
}
