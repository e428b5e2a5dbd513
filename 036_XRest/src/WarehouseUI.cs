/*
 * Shows a modal, undecorated GTK dialog that edits one warehouse record: its description and three
 * stock flags. The constructor builds the widgets and loads the record through WarehouseProvider.
 * If no record is found, it creates and saves a default one. CleanUp then copies the record into
 * the widgets before the window is shown. OK copies the widgets back, saves, reloads
 * GlobalVars.GlobalListWarehouses and notifies DataOperationsManager, while Cancel closes without
 * saving. Focusing the description entry enables the keyboard button, which opens a text or
 * numeric on-screen keyboard for the remembered widget.
 */
using System;
using System.Windows.Forms;

using Gdk;
using Gtk;

using FontDescription = Pango.FontDescription;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest {
	public class WarehouseUI : Gtk.Window {
		private int _formWidth = 300;
		private int _formHeight = 280;
		public Gtk.Window _parent;

		private Gtk.VBox mainVbox;
		private int _warehouseId;
		private Gtk.CheckButton checkBoxAllowWarningMinStock;
		private Gtk.CheckButton checkBoxAllowNegativeStock;
		private Gtk.CheckButton checkBoxShowNegativeStockWarning;
		
		private EntryXD entryWarehouseDescription;
		private XDctrButtonWT buttonKeyboard;
		private XDctrButtonWT buttonOk;
		private XDctrButtonWT buttonCancel;
		private object currentFocusedObject;
		private WarehouseProvider provider;
		private WarehouseBE _currentWarehouse;

		public WarehouseUI (Gtk.Window parentWindow, int warehouseId) : 
				base (Gtk.WindowType.Toplevel)
		{
			_parent = parentWindow;
			this.TransientFor = parentWindow;
			this.Modal = true;
			this.TypeHint = WindowTypeHint.Dialog;

			// Any id of zero or below falls back to 1, so an id of -5 opens warehouse 1.
			if (warehouseId <= 0) warehouseId = 1;
			_warehouseId = warehouseId; 

			// The widgets must exist before CleanUp writes into them, so building comes before
			// loading and filling.
			MyBuild ();

			provider = new WarehouseProvider ();
			_currentWarehouse = provider.Get(_warehouseId);
			// With no stored record, a default is created with the translated text plus the id as
			// description (id 3 gives that text followed by " 3"), negative stock allowed and both
			// warnings off. It is saved at once, and the global list is reloaded so the rest of
			// the program sees it.
			if (_currentWarehouse == null) {
				_currentWarehouse = new WarehouseBE ();
				_currentWarehouse.Id = _warehouseId;
				_currentWarehouse.Description = Language.Translate(31984) + " " + _warehouseId.ToString();

				_currentWarehouse.AllowNegativeStock = true;
				_currentWarehouse.AllowWarningMinStock = false;
				_currentWarehouse.ShowNegativeStockWarning = false;

				provider.Save(_currentWarehouse, true);
				DataOperationsManager.OnCreate(_currentWarehouse);
				GlobalVars.GlobalListWarehouses = provider.GetAll();
			}

			// Fills the widgets from the loaded or newly created record.
			CleanUp ();

			this.ShowAll ();
		}

		public void MyBuild () {
			this.Name = "WarehouseUI";
			this.Title = Language.Translate(20383);
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.BorderWidth = 3;
            this.Decorated = false;
			this.WidthRequest = ViewUtils.scale (_formWidth);
			this.HeightRequest = ViewUtils.scaleHeight (_formHeight);
			this.AllowGrow = false;

			/* Background */
			Gtk.Fixed back = new Gtk.Fixed ();
			// The background Fixed gets the same scaled size as the window. mainVbox is then
			// placed at a 10-unit offset, and 20 is subtracted from its size to leave a 10-unit
			// margin on every side.
			SkinUtilsUI.Background.SetFixedBackgroundColor (back, ViewUtils.scale (_formWidth), ViewUtils.scaleHeight (_formHeight));
			this.Add (back);

			mainVbox = new Gtk.VBox ();
			mainVbox.WidthRequest = ViewUtils.scale (_formWidth) - ViewUtils.scale (20);
			mainVbox.HeightRequest = ViewUtils.scaleHeight (_formHeight) - ViewUtils.scaleHeight (20);
			back.Put (mainVbox, ViewUtils.scale (10), ViewUtils.scaleHeight (10));

			/* Header Title */ 
			Gtk.HBox headerTitleBox = new Gtk.HBox ();
            Gtk.Label labelTitleHeader = new Gtk.Label();
			labelTitleHeader.LabelProp = Language.Translate(20383);
			labelTitleHeader.Xalign = 0;
			labelTitleHeader.ModifyFont (FontDescription.FromString ("Sans Bold " + ViewUtils.scale (14)));
			SkinUtilsUI.Font.SetLabelFontColor (labelTitleHeader, "");

			headerTitleBox.PackStart (labelTitleHeader, false, false, 6);
			mainVbox.PackStart (headerTitleBox, false, true, 6);

			/* Warehouse Description */ 
			Gtk.HBox descriptionBox = new Gtk.HBox ();
			Gtk.Label labelWarehouseDescription = new Gtk.Label (Language.Translate(301));
			labelWarehouseDescription.WidthRequest = ViewUtils.scale (80);
			labelWarehouseDescription.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (labelWarehouseDescription);
			SkinUtilsUI.Font.SetLabelFontColor (labelWarehouseDescription, "");
			descriptionBox.PackStart (labelWarehouseDescription, false, false, 6);
			
			entryWarehouseDescription = new EntryXD();
			entryWarehouseDescription.MaxLength = 120;
			// Focusing the entry goes through ActivateKeyboard, which remembers it as the target
			// of the keyboard button.
			entryWarehouseDescription.FocusInEvent += ActivateKeyboard;
			descriptionBox.PackStart (entryWarehouseDescription, false, false, 6);

			mainVbox.PackStart(descriptionBox, false, true, 6);

			/* Allow warning minstock */ 
			Gtk.HBox warnignMinStockBox = new Gtk.HBox ();
			checkBoxAllowWarningMinStock = new Gtk.CheckButton(Language.Translate(20520));
			// The check button's first child is cast to Gtk.Label so its text can be styled like
			// the other labels. The same pattern repeats for the next two check buttons.
			SkinUtilsUI.Font.SetLabelFont ((Gtk.Label)checkBoxAllowWarningMinStock.Children [0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Gtk.Label)checkBoxAllowWarningMinStock.Children [0], "");
			warnignMinStockBox.PackStart(checkBoxAllowWarningMinStock, false, false, 6);
			mainVbox.PackStart(warnignMinStockBox, false, false, 6);

			/* Allow negative stock */ 
			Gtk.HBox allowNegativeStockBox = new Gtk.HBox ();
			checkBoxAllowNegativeStock = new Gtk.CheckButton(Language.Translate(20521));
			SkinUtilsUI.Font.SetLabelFont ((Gtk.Label)checkBoxAllowNegativeStock.Children [0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Gtk.Label)checkBoxAllowNegativeStock.Children [0], "");
			allowNegativeStockBox.PackStart(checkBoxAllowNegativeStock, false, false , 6);
			mainVbox.PackStart(allowNegativeStockBox, false, false, 6);

			/* Show negative stock warning */ 
			Gtk.HBox showNegativeStockWarning = new Gtk.HBox ();
			checkBoxShowNegativeStockWarning = new Gtk.CheckButton(Language.Translate(20522));
			SkinUtilsUI.Font.SetLabelFont ((Gtk.Label)checkBoxShowNegativeStockWarning.Children [0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Gtk.Label)checkBoxShowNegativeStockWarning.Children [0], "");
			showNegativeStockWarning.PackStart(checkBoxShowNegativeStockWarning, false, false, 6);
			mainVbox.PackStart(showNegativeStockWarning, false, false, 6);

			/* Fixed */
			mainVbox.PackStart (new Gtk.Fixed (), true, true, 6);

			/* Buttons */
			Gtk.HBox buttonsBox = new Gtk.HBox ();

			buttonKeyboard = new XDctrButtonWT (ButtonType.WT020_Button_keyboard);
			buttonKeyboard.HeightRequest = 45;
			buttonKeyboard.Clicked += OpenKeyboard;

			buttonsBox.PackStart (buttonKeyboard, false, false, 6);
			// This expanding spacer pushes Cancel and OK to the right, leaving the keyboard button
			// on the left.
			buttonsBox.PackStart (new Gtk.Fixed (), true, false, 6);

			buttonCancel = new XDctrButtonWT (ButtonType.WT008_DialogButtonClose);
			buttonCancel.HeightRequest = ViewUtils.scaleHeight (50);
			buttonCancel.ButtonClicked += OnButtonCancelClicked;
			
			buttonsBox.PackStart (buttonCancel, false, false, 6);


			buttonOk = new XDctrButtonWT (ButtonType.WT1_DialogButtonOk);
			buttonOk.HeightRequest = ViewUtils.scaleHeight (50);
			buttonOk.ButtonClicked += OnButtonOkClicked;
			
			buttonsBox.PackStart (buttonOk, false, false, 6);

			mainVbox.PackStart (buttonsBox, false, false, 6);
		}
		
		/// <summary>
		/// Returns without touching the widgets when no record is held. Otherwise it overwrites
		/// anything typed or toggled with the record's stored values.
		/// </summary>
		public void CleanUp () {
			if (_currentWarehouse == null)
				return;

			entryWarehouseDescription.Text = _currentWarehouse.Description;
			checkBoxAllowWarningMinStock.Active = _currentWarehouse.AllowWarningMinStock;
			checkBoxAllowNegativeStock.Active = _currentWarehouse.AllowNegativeStock;
			checkBoxShowNegativeStockWarning.Active = _currentWarehouse.ShowNegativeStockWarning;
		}

		/// <summary>
		/// Closes without writing anything back, so widget edits are lost and the stored record
		/// stays as it was.
		/// </summary>
		protected void OnButtonCancelClicked (object sender, System.EventArgs args) {
			this.Destroy();
		}

		/// <summary>
		/// Writes into the same object loaded in the constructor, so its Id is kept. It saves
		/// before reloading the global list and notifying DataOperationsManager, so both see the
		/// new values. Only then does it close the window.
		/// </summary>
		protected void OnButtonOkClicked (object sender, System.EventArgs args) {
			_currentWarehouse.Description = entryWarehouseDescription.Text;
			_currentWarehouse.AllowWarningMinStock = checkBoxAllowWarningMinStock.Active;
			_currentWarehouse.AllowNegativeStock = checkBoxAllowNegativeStock.Active;
			_currentWarehouse.ShowNegativeStockWarning = checkBoxShowNegativeStockWarning.Active;

			provider.Save (_currentWarehouse, false);
			GlobalVars.GlobalListWarehouses = provider.GetAll ();
			DataOperationsManager.OnUpdate (_currentWarehouse);
			this.Destroy();
		}

		/* Activate keyboard for each entry */
		protected void ActivateKeyboard(object sender, FocusInEventArgs args){
            buttonKeyboard.Sensitive = false;
            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }
            if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }
            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }
        }

        /// <summary>
        /// Does nothing until some widget has been remembered. A text-format EntryXD gets
        /// KeyboardWT with the entry passed by reference. Any other EntryXD format gets a numeric
        /// keyboard. A TextView gets a modal KeyboardWT. Other types, including FormatedEntryWT,
        /// open nothing here.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            /* Open Keyboard */
            if (currentFocusedObject == null)
                return;

            if (currentFocusedObject.GetType() == typeof(EntryXD))
            {
                EntryXD entXD = (currentFocusedObject as EntryXD);
                if (entXD.Format == EntryXD.FormatType.Text)
                {
                    var entryReference = (currentFocusedObject as EntryXD);
                    new KeyboardWT(this, ref entryReference, false);
                    // Calls ShowAll on the dialog again after the text keyboard is created.
                    this.ShowAll();
                }
                else
                {
                    XDctrNumericKeyboardWT skeyboard = new XDctrNumericKeyboardWT(this, "", false, "");

                    // The numeric keyboard's Run result is unboxed as decimal, and its default
                    // ToString form replaces the entry text. A result of 12.5 therefore becomes
                    // "12.5" under the current culture.
                    decimal value = (decimal)skeyboard.Run();

                    entXD.Text = value.ToString();
                }
            }
            else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
            {
                var entryReference = (currentFocusedObject as Gtk.TextView);
                new KeyboardWT(this, ref entryReference, false, true).Modal = true;
            }
        }
    }
}
