/*
 * Shows a modal dialog for managing the barcodes of one item. It lists them in a grid and edits
 * one record at a time through the form. Typing or picking a code starts a lookup on a background
 * thread. The thread reads the record through ItemBarcodeProvider and hands the result back to the
 * GTK thread with Application.Invoke, which fills the form only if the entry still holds that
 * code. Saving and deleting write through the same provider, then reload the grid and reset the
 * form. Per-item attribute combos map their list positions to attribute value ids, both when a
 * record is shown and when it is saved.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Threading;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Window = Gtk.Window;
using WindowType = Gtk.WindowType;

namespace XRest
{
    /// <summary>
    /// Toplevel window that acts as a dialog over the parent; the parent is shown again when the
    /// dialog is destroyed. All widget state is built in MyBuild, so that call must come before any
    /// field below is touched.
    /// </summary>
    public class ItemBarcodeUI : Window
    {
        /// <summary>
        /// Window handed to the constructor; OnDeleteEvent shows it again after this dialog is
        /// destroyed.
        /// </summary>
        Window parentWindow = null;

        //Items and Barcodes
        private ItemBE _currentItem = null;
        /// <summary>
        /// Record last loaded by a lookup. It feeds the delete button and the price restored when
        /// "use item price" is cleared. CleanUp does not reset it, but CleanUp disables the delete
        /// button until the next lookup finds a record.
        /// </summary>
        private ItemBarcodeBE _currentItemBarcode = null;
        /// <summary>
        /// Provider used for every barcode read, lookup, save and delete. It is called both from
        /// the UI thread and from the lookup thread.
        /// </summary>
        private ItemBarcodeProvider _itemBarcodeControl;
        /// <summary>
        /// Gives the primary tax percentage used to derive the net price when saving.
        /// </summary>
        private RalnoRa.Data.TaxCodeProvider _taxCodeProvider;
        /// <summary>
        /// Barcodes of the current item as last read from the provider; it is reloaded after each
        /// save and delete and pushed into the grid.
        /// </summary>
        private List<ItemBarcodeBE> _listItemBarcode;
        /// <summary>
        /// Grid of the item's barcodes; activating a row loads that row's code into the form.
        /// </summary>
        private DataGridList<ItemBarcodeBE> _gridItems;

        #region Variables de Control

        /// <summary>
        /// Thread of the most recent lookup. Older threads are not stopped or joined; their results
        /// are dropped by the code check in LoadBarcodeItem.
        /// </summary>
        Thread threadSearch;
        /// <summary>
        /// Entry or text view that last took focus; OpenKeyboard writes into it.
        /// </summary>
        object currentFocusedObject = null;

        #endregion

        private Label lblKeyId;
        private Label lbItemDescription;
        private ComboBox cmbCodBarType;
        private XDctrTextWT entryCodBar;
        private XDctrTextWT entryDescription;
        private XDctrNumbersWT entryQuantity;
        private XDctrNumbersWT entryRetailPrice;
        private CheckButton checkUseItemPrice;
        private XDctrButtonWT buttonNew;
        private XDctrButtonWT buttonDelete;
        private XDctrButtonWT buttonSave;
        private NotebookXD notebook2;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonClose;
        /// <summary>
        /// Holds one label and combo row per attribute; the combos are found again by name through
        /// WidgetUtil.GetElementByName.
        /// </summary>
        private VBox _attributeVBox;
        /// <summary>
        /// Maps attribute id to a map from combo position to attribute value id. Position 0 is the
        /// inserted empty option. For example, values Red (id 7) and Blue (id 9) become positions 1
        /// and 2, so {0→empty id, 1→7, 2→9}. Saving reads the map forward and loading reads it
        /// backward.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> _attributeIds = new Dictionary<int, Dictionary<int, int>>();

        /// <summary>
        /// Sets up the dialog for one item. _currentItem is set before MyBuild because MyBuild
        /// reads its attributes to build the attribute combos. The combo entries are appended in a
        /// fixed order, and that order is the BarcodeType index stored with each record. The grid
        /// starts empty in MyBuild and is filled here once the provider exists.
        /// </summary>
        public ItemBarcodeUI(Window parent, ItemBE curItem) : base(WindowType.Toplevel)
        {
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            _currentItem = curItem;

            MyBuild();

            parentWindow = parent;

            //Close window
            this.DeleteEvent += new Gtk.DeleteEventHandler(OnDeleteEvent);

            // Both numeric fields take decimals; quantity and price text are later parsed with
            // StringUtils.TryGetDecimal.
            entryQuantity.FormatationType = XDctrNumbersWT.FormatType.Decimal;
            entryRetailPrice.FormatationType = XDctrNumbersWT.FormatType.Decimal;

            cmbCodBarType.AppendText(Language.Translate(4061));
            cmbCodBarType.AppendText(Language.Translate(4189));
            cmbCodBarType.AppendText(Language.Translate(4190));
            cmbCodBarType.AppendText(Language.Translate(14415));
            // Hooked after the four entries are added, so filling the combo does not run the type
            // handler.
            cmbCodBarType.Changed += new EventHandler(OnCmbBarTypeChanged);

            // Both labels use markup; the description is escaped so characters such as '<' or '&'
            // in it do not break the markup.
            lblKeyId.LabelProp = "<b>" + _currentItem.KeyId + "</b>";
            lbItemDescription.LabelProp = "<b>" + GLib.Markup.EscapeText(_currentItem.Description) + "</b>";

            _currentItemBarcode = new ItemBarcodeBE();
            _itemBarcodeControl = new ItemBarcodeProvider();
            _taxCodeProvider = new RalnoRa.Data.TaxCodeProvider();
            _listItemBarcode = _itemBarcodeControl.GetAll(_currentItem.KeyId);
            _gridItems.ModifyList(_listItemBarcode);

            ActivateKeyboardEvents();
            // Queues the default form state. Because CleanUp goes through Application.Invoke, it
            // runs after the constructor returns.
            CleanUp();
        }

        /// <summary>
        /// Adapts the form to the chosen barcode type. It first restores the general state: price
        /// editable only when item price is off, quantity 1.000. The switch then locks fields per
        /// type. Types 1 and 3 have no own price, so price is blanked and both price controls are
        /// disabled. Type 2 clears and disables quantity. Type 0 and no selection (-1) keep the
        /// general state.
        /// </summary>
        protected void OnCmbBarTypeChanged(object sender, EventArgs e)
        {
            entryRetailPrice.Sensitive = !checkUseItemPrice.Active;
            entryQuantity.Sensitive = true;
            checkUseItemPrice.Sensitive = true;

            // When item price is on, the price shown is refreshed from the item's first retail
            // price in two-decimal format.
            if (checkUseItemPrice.Active)
            {
                entryRetailPrice.Text = _currentItem.RetailPrice1.ToString("N2");
            }

            // Set before the switch so that type 2 can still blank it afterwards.
            entryQuantity.Text = "1.000";
            switch (cmbCodBarType.Active) 
            {
                default: break;

                case 1://Product Barcode
                case 3://ANVISA
                    entryRetailPrice.Text = "";
                    entryRetailPrice.Sensitive = false;
                    checkUseItemPrice.Sensitive = false;
                    break;
                case 2://Weight
                    entryQuantity.Text = "";
                    entryQuantity.Sensitive = false;
                    break;
            }
        }

        /// <summary>
        /// Builds the whole widget tree in code. The layout is a fixed 800×600 undecorated window
        /// containing a header row with the item code and description, a tab with the edit form and
        /// attribute combos, the New/Delete/Save buttons, a tab with the barcode grid, and a
        /// keyboard and close row. Click handlers are attached only after everything is shown.
        /// </summary>
        private void MyBuild()
        {
            this.Name = "XRest.ItemsBarcodesDG";
            this.Title = Language.Translate(43774);
            this.TypeHint = WindowTypeHint.Utility;
            this.WindowPosition = WindowPosition.CenterAlways;

            this.Modal = true;
            this.Resizable = false;
            this.AllowGrow = false;
            this.Decorated = false;

            //Frontend size 
            this.WidthRequest = 800;
            this.HeightRequest = 600;

            var vbox1 = new VBox();
            vbox1.BorderWidth = 15;
            vbox1.WidthRequest = 800;
            vbox1.HeightRequest = 600;

            // The vertical box is placed at 0,0 inside a Fixed container so the skin's background
            // colour can cover the full 800×600 area.
            Fixed fixedBackground = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, 800, 600);
            fixedBackground.Put(vbox1, 0, 0);
            this.Add(fixedBackground);




            lblKeyId = new Label();
            lblKeyId.WidthRequest = 100;
            lblKeyId.Name = "lblKeyId";
            lblKeyId.Xalign = 0;
            lblKeyId.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(lblKeyId);
            SkinUtilsUI.Font.SetLabelFontColor(lblKeyId, "");

            lbItemDescription = new Label();
            lbItemDescription.WidthRequest = 100;
            lbItemDescription.Xalign = 0;
            lbItemDescription.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(lbItemDescription);
            SkinUtilsUI.Font.SetLabelFontColor(lbItemDescription, "");

            var lbCodigo = new Gtk.Label();
            lbCodigo.WidthRequest = 80;
            lbCodigo.Xalign = 0;
            lbCodigo.LabelProp = Language.Translate(4251) + " :";
            SkinUtilsUI.Font.SetLabelFont(lbCodigo);
            SkinUtilsUI.Font.SetLabelFontColor(lbCodigo, "");
            
            var lbDescricao = new Gtk.Label();
            lbDescricao.WidthRequest = 80;
            lbDescricao.Xalign = 0;
            lbDescricao.LabelProp = Language.Translate(4252) + ":";
            SkinUtilsUI.Font.SetLabelFont(lbDescricao);
            SkinUtilsUI.Font.SetLabelFontColor(lbDescricao, "");

            var brow = new Gtk.HBox();

            brow.PackStart(lbCodigo, false, false, 5);
            brow.PackStart(lblKeyId, false, false, 5);
            brow.PackStart(lbDescricao, false, false, 5);
            brow.PackStart(lbItemDescription, false, false, 5);
            vbox1.PackStart(brow, false, false, 5);

            #region ##### PRIMEIRA ABA #####

            NotebookXD notebook = new NotebookXD();
            notebook.Name = "notebook1";

            Label lbCodBar = new Label();
            lbCodBar.WidthRequest = 100;
            lbCodBar.Xalign = 0;
            lbCodBar.LabelProp = string.Format(Language.Translate(4161));

            Label lbBarcodeType = new Label();
            lbBarcodeType.WidthRequest = 100;
            lbBarcodeType.Xalign = 0;
            lbBarcodeType.LabelProp = string.Format(Language.Translate(4039));//Barcode Type

            Label lbDescription = new Label();
            lbDescription.WidthRequest = 100;
            lbDescription.Xalign = 0;
            lbDescription.LabelProp = string.Format(Language.Translate(4066));//Description

            Label lbQuantity = new Label();
            lbQuantity.WidthRequest = 100;
            lbQuantity.Xalign = 0;
            lbQuantity.LabelProp = string.Format(Language.Translate(10302));//Quantity

            Label lbRetailPrice = new Label();
            lbRetailPrice.WidthRequest = 100;
            lbRetailPrice.Xalign = 0;
            lbRetailPrice.LabelProp = string.Format(Language.Translate(12325));

            // A text combo, so AppendText in the constructor can fill it with the translated type
            // names.
            cmbCodBarType = ComboBox.NewText();
            cmbCodBarType.WidthRequest = 120;

            entryCodBar = new XDctrTextWT();
            // Every change to the code text starts a new lookup; see OnEntryCodBarXDctrTextChange.
            entryCodBar.XDctrTextChange += new XDctrTextWT.TextChangeEventHandler(OnEntryCodBarXDctrTextChange);
            // Key release is used for the Enter handling of alternate barcode input; see
            // EntryCodBar_KeyReleaseEvent.
            entryCodBar.KeyReleaseEvent += EntryCodBar_KeyReleaseEvent;

            entryDescription = new XDctrTextWT();
            // Limits the barcode description to 20 characters.
            entryDescription.MaxCharacters = 20;

            entryQuantity = new XDctrNumbersWT();
            // Changing the quantity recomputes the shown price while item price is in use.
            entryQuantity.XDctrTextChange += new XDctrNumbersWT.TextChangeEventHandler(OnEntryQuantityXDctrTextChange);

            entryRetailPrice = new XDctrNumbersWT();

            checkUseItemPrice = new CheckButton(Language.Translate(14461));
            checkUseItemPrice.Toggled += new EventHandler(OnCheckUseItemPrice);

            HBox hbox = new HBox();

            var vbox = new VBox();
            var hbox1 = new HBox();
            hbox1.PackStart(lbRetailPrice, false, false, 5);
            hbox1.PackStart(entryCodBar, false, false, 5);
            hbox1.PackStart(lbBarcodeType, false, false, 5);
            hbox1.PackStart(cmbCodBarType, false, false, 5);

            vbox.PackStart(hbox1, false, false, 5);

            hbox1 = new HBox();
            hbox1.PackStart(lbDescription, false, false, 5);
            hbox1.PackStart(entryDescription, false, false, 5);
            hbox1.PackStart(lbQuantity, false, false, 5);
            hbox1.PackStart(entryQuantity, false, false, 5);

            vbox.PackStart(hbox1, false, false, 5);

            hbox1 = new HBox();
            hbox1.PackStart(lbCodBar, false, false, 5);
            hbox1.PackStart(entryRetailPrice, false, false, 5);
            hbox1.PackStart(checkUseItemPrice, false, false, 5);
            vbox.PackStart(hbox1, false, false, 5);

            hbox.PackStart(vbox, false, false, 5);

            _attributeVBox = new VBox();

            // Attribute combos are built only for items whose AttributeInfo reports attributes;
            // otherwise the attribute box is created but never packed.
            if (_currentItem.AttributeInfo != null && _currentItem.AttributeInfo.HasAttributes)
            {
                //Put one empty option on each attribute
                var attributes = new List<ItemAttribute>();
                foreach (var attribute in _currentItem.AttributeInfo.Attributes)
                {
                    // The value list is cloned before the empty option is inserted, so the item's
                    // own attribute lists keep their original positions.
                    var newAttribute = attribute.Clone();
                    newAttribute.Values.Insert(0, new ItemAttributeValue
                    {
                        Value = Language.Translate(39655)
                    });

                    attributes.Add(newAttribute);

                    //Save the registers in order to realize the join and recover the attribute value identifier
                    string[] attributesValues = new string[newAttribute.Values.Count];
                    var attributeIds = new Dictionary<int, int>();

                    for (int i = 0; i < newAttribute.Values.Count; i++)
                    {
                        attributeIds.Add(i, newAttribute.Values[i].Id);
                        attributesValues[i] = newAttribute.Values[i].Value;
                    }

                    // Dictionary.Add throws if two attributes share an id, so attribute ids must
                    // be unique within the item.
                    _attributeIds.Add(newAttribute.Id, attributeIds);

                    var label = new Label(newAttribute.Name);
                    label.Xalign = 0;
                    label.WidthRequest = 60;

                    var comboBox = new ComboBox(attributesValues);
                    // The combo is named after the attribute id. That is the name CleanUp,
                    // LoadBarcodeItem and OnButtonSaveClicked use to find it again.
                    comboBox.Name = newAttribute.Id.ToString();
                    // Starts on the empty option, which means "no value" and is left out of the
                    // saved attribute key.
                    comboBox.Active = 0;
                    comboBox.WidthRequest = 100;

                    var headBox = new HBox();
                    headBox.PackStart(label, false, false, 5);
                    headBox.PackStart(comboBox, false, false, 5);

                    _attributeVBox.PackStart(headBox, false, false, 5);
                }

                hbox.PackStart(new VSeparator(), false, true, 0);
                hbox.PackStart(_attributeVBox, true, false, 5);
            }

            notebook.AddNewTab(Language.Translate(4114), null, hbox);
            #endregion


            vbox1.PackStart(notebook, false, false, 5);

            var hbox2 = new HBox();
            buttonNew = new XDctrButtonWT(RalnoRa.Utils.ButtonType.New);
            buttonNew.Name = "buttonNew";
            buttonDelete = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Delete);
            buttonDelete.Name = "buttonDelete";
            buttonSave = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
            buttonSave.Name = "buttonSave";

            hbox2.PackEnd(buttonNew, false, false, 5);
            hbox2.PackEnd(buttonDelete, false, false, 5);
            hbox2.PackEnd(buttonSave, false, false, 5);

            vbox1.PackStart(hbox2, false, false, 5);

            #region #### SEGUNDA ABA ####

            notebook2 = new NotebookXD();
            notebook2.Name = "notebook2";

            VBox vbox2 = new VBox();
            // Each column string joins a translated header with a field name, an alignment and a
            // width, separated by commas.
            string[] colunas = { Language.Translate(4151) + ",Barcode,left,160" /*Codigo*/,
                Language.Translate(4039) + ",BarcodeTypeDescription,left,130"/*Barcode Tpe*/,
                Language.Translate(4066) + ",Description,left,160"/*Description*/ ,
                Language.Translate(10302) + ",QuantityDescription,right,80"/*Quantity*/,
                Language.Translate(931) + ",RetailPriceDescription,right,80"/*RetailPrice*/ };
            // The grid starts with an empty list; the constructor fills it once the provider has
            // read the item's barcodes.
            _gridItems = new DataGridList<ItemBarcodeBE>(new List<ItemBarcodeBE>(), colunas);
            _gridItems.RowActivated += new RowActivatedHandler(OnRowActivated);

            vbox2.PackStart(_gridItems, true, true, 5);

            notebook2.AddNewTab(Language.Translate(14419), null, vbox2);

            #endregion

            vbox1.PackStart(notebook2, true, true, 5);


            #region Teclado e Fechar



            keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.VirtualKeyboard);
            keyboardButton.Name = "keyboardButton";


            buttonClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
            buttonClose.CanFocus = true;
            buttonClose.Name = "buttonClose";

            var hbox3 = new HBox();
            hbox3.PackStart(keyboardButton, false, false, 5);
            hbox3.PackEnd(buttonClose, false, false, 5);


            vbox1.PackStart(hbox3, false, false, 5);

            #endregion

            // ShowAll on the child makes every packed widget visible before the window itself is
            // shown.
            if (Child != null)
            {
                Child.ShowAll();
            }

            this.Show();

            buttonNew.Clicked += OnButtonNewClicked;
            buttonDelete.Clicked += OnButtonDeleteClicked;
            buttonSave.Clicked += OnButtonSaveClicked;
            buttonClose.Clicked += OnButtonCloseClicked;
        }

        /// <summary>
        /// With item price on, the price shows the item's first retail price and is locked. With it
        /// off, the price comes back to the loaded record's price, or to the item's price when no
        /// record is held, and becomes editable.
        /// </summary>
        protected void OnCheckUseItemPrice(object sender, EventArgs e)
        {
            if (checkUseItemPrice.Active)
            {
                entryRetailPrice.Text = _currentItem.RetailPrice1.ToString("N2");
                entryRetailPrice.Sensitive = false;

                return;
            }

            if (_currentItemBarcode != null)
            {
                entryRetailPrice.Text = _currentItemBarcode.RetailPrice.ToString("N2");
            }
            else
            {
                entryRetailPrice.Text = _currentItem.RetailPrice1.ToString("N2");
            }

            entryRetailPrice.Sensitive = true;
        }

        /// <summary>
        /// Loads the selected grid row into the form. Changing the entry text starts the lookup
        /// through the text-change event. If the entry already holds that code, no change event
        /// would fire, so the handler is called directly to reload the record.
        /// </summary>
        protected void OnRowActivated(object o, RowActivatedArgs args)
        {
            var option = _gridItems.GetSelectedDocument();
            if (option != null)
            {
                if (entryCodBar.Text != option.Barcode)
                {
                    entryCodBar.Text = option.Barcode;
                }
                else
                {
                    OnEntryCodBarXDctrTextChange(null, null);
                }
            }
        }

        /// <summary>
        /// Shared close path for the window manager's delete and for the close button, which passes
        /// null args. The args are not read. The dialog is destroyed and the parent is shown again.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            this.Destroy();
            parentWindow.ShowAll();
        }

        /// <summary>
        /// Resets the form, then looks up the trimmed code on a new thread. The code is captured
        /// before the thread starts, so the thread never reads the widget. CleanUp is queued before
        /// the thread begins, which puts it ahead of the lookup's own queued update.
        /// </summary>
        protected void OnEntryCodBarXDctrTextChange(object sender, EventArgs e)
        {
            CleanUp();

            string code = entryCodBar.Text.Trim();
            threadSearch = new Thread(() =>
            {
                LoadBarcodeItem(code);
            });

            threadSearch.Start();
        }

        /// <summary>
        /// Restores the form's defaults: type 0, item price on, quantity 1.000, delete disabled,
        /// and every attribute combo on its empty option. It may be called from any thread because
        /// the work goes through Application.Invoke.
        /// </summary>
        public void CleanUp()
        {
            Gtk.Application.Invoke(delegate
            {
                // Item price is switched on before the type is set to 0. The type handler then
                // sees it on and keeps the price locked.
                checkUseItemPrice.Active = true;
                cmbCodBarType.Active = 0;
                entryDescription.Text = "";
                entryQuantity.Text = "1.000";
                entryRetailPrice.Text = _currentItem.RetailPrice1.ToString("N2");
                entryRetailPrice.Sensitive = false;
                buttonDelete.Sensitive = false;
                checkUseItemPrice.Active = true;

                if (_currentItem.AttributeInfo != null && _currentItem.AttributeInfo.HasAttributes)
                {
                    foreach (var attribute in _currentItem.AttributeInfo.Attributes)
                    {
                        // Each attribute combo is found by the attribute id it was named with and
                        // is set back to its empty option at position 0.
                        Widget element = WidgetUtil.GetElementByName(_attributeVBox, attribute.Id.ToString());
                        if (element != null && element.GetType().Equals(typeof(ComboBox)))
                        {
                            (element as ComboBox).Active = 0;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Public entry point that looks up whatever code the entry holds right now, on the calling
        /// thread.
        /// </summary>
        public void LoadBarcodeItem()
        {
            LoadBarcodeItem(entryCodBar.Text.Trim());
        }

        /// <summary>
        /// Reads the barcode record for the current item and code, then applies it on the UI
        /// thread. An empty code or a missing record leads to a reset instead. The provider call
        /// runs on the caller's thread, which is the lookup thread when started from the
        /// text-change handler.
        /// </summary>
        private void LoadBarcodeItem(string code)
        {
            ItemBarcodeBE itemBarcode;

            if (code != "")
            {
                itemBarcode = _itemBarcodeControl.Get(_currentItem.KeyId, code);
                if (itemBarcode != null)
                {
                    Gtk.Application.Invoke(delegate
                    {
                        // Only the lookup for the code now in the entry is applied.
                        if (entryCodBar.Text.Trim() != code)
                        {
                            return;
                        }

                        // Assigned before the check box is set, because toggling it runs
                        // OnCheckUseItemPrice, which reads this record's price.
                        _currentItemBarcode = itemBarcode;

                        // The type is set first because its Changed handler resets quantity and
                        // price. The record's own values written on the next lines then take
                        // effect.
                        cmbCodBarType.Active = itemBarcode.BarcodeType;
                        checkUseItemPrice.Active = itemBarcode.UseItemPrice;
                        entryDescription.Text = itemBarcode.Description;
                        entryQuantity.Text = itemBarcode.Quantity.ToString("N3");
                        entryRetailPrice.Text = itemBarcode.RetailPrice.ToString("N2");
                        // The price stays locked when the record uses item price, or when the type
                        // handler disabled the check box (types 1 and 3).
                        entryRetailPrice.Sensitive = !itemBarcode.UseItemPrice && checkUseItemPrice.Sensitive;
                        // Delete is enabled only while a found record is shown; CleanUp turns it
                        // off again.
                        buttonDelete.Sensitive = true;

                        if (_currentItem.AttributeInfo != null && _currentItem.AttributeInfo.HasAttributes &&
                            !string.IsNullOrEmpty(itemBarcode.ItemAttributeCode))
                        {
                            //For each of the item's attributes
                            foreach (var attributeElement in ItemAttributeElement.FromKey(itemBarcode.ItemAttributeCode))
                            {
                                //Get the index of the option that was chosen on the real list
                                int listPosition = 0;
                                // Converts a stored value id back to its combo position. For
                                // example, with the map {1→7, 2→9}, value id 9 selects position 2.
                                // An unknown attribute or value leaves position 0, the empty
                                // option.
                                if (_attributeIds.ContainsKey(attributeElement.ItemAttributeId) &&
                                    _attributeIds[attributeElement.ItemAttributeId].ContainsValue(attributeElement.ItemAttributeValueId))
                                {
                                    listPosition = _attributeIds[attributeElement.ItemAttributeId].FirstOrDefault(x => x.Value == attributeElement.ItemAttributeValueId).Key;
                                }

                                //Recover the element on the VBox in order to update the value
                                var attribute = _currentItem.AttributeInfo.Attributes.FirstOrDefault(x => x.Id == attributeElement.ItemAttributeId);
                                if (attribute != null)
                                {
                                    Widget element = WidgetUtil.GetElementByName(_attributeVBox, attribute.Id.ToString());
                                    if (element != null && element.GetType().Equals(typeof(ComboBox)))
                                    {
                                        (element as ComboBox).Active = listPosition;
                                    }
                                }
                            }
                        }
                    });

                    return;
                }

                // No record for this code: reset the form, but only if the entry still holds the
                // code.
                CleanUpIfCurrent(code);
                return;
            }

            CleanUpIfCurrent(code);

        }

        /// <summary>
        /// Queues CleanUp on the UI thread only while the entry still holds the given code, so a
        /// slow lookup for an old code cannot wipe the form for a newer one.
        /// </summary>
        private void CleanUpIfCurrent(string code)
        {
            Gtk.Application.Invoke(delegate
            {
                if (entryCodBar.Text.Trim() == code)
                {
                    CleanUp();
                }
            });
        }

        #region Controle de Botões
        /// <summary>
        /// Reuses the delete-event path so the parent is shown again.
        /// </summary>
        protected void OnButtonCloseClicked(XDctrButtonWT sender)
        {
            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Clearing the code fires the text-change lookup with an empty code, which resets the form
        /// for a new entry.
        /// </summary>
        protected void OnButtonNewClicked(XDctrButtonWT sender)
        {
            entryCodBar.Text = "";

            if (entryCodBar.CanFocus)
            {
                entryCodBar.GrabFocus();
            }
        }

        /// <summary>
        /// Saves the form as a barcode record of the current item. A code already held by another
        /// item is refused with a message. A code held by this item updates the existing record;
        /// otherwise a new record is inserted. Empty fields are filled with defaults first.
        /// Afterwards the grid is reloaded and the code entry is cleared, which resets the form
        /// through the text-change lookup.
        /// </summary>
        protected void OnButtonSaveClicked(XDctrButtonWT sender)
        {
            bool saveNew = true;

            //Verifica se o codigo foi digitado. Caso verdadeiro grava registros.( Editar )
            if (entryCodBar.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(5068));
                return;
            }

            // Finds the item that currently owns this barcode, if any. Item keys are compared
            // case-insensitively, so "abc" and "ABC" count as the same item.
            var itemCurrent = _itemBarcodeControl.GetItemWithBarcode(entryCodBar.Text.Trim());

            if (itemCurrent != null)
            {
                if (itemCurrent.KeyId.ToUpper().Equals(_currentItem.KeyId.ToUpper()))
                {
                    saveNew = false;
                }
                else
                {
                    MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(5069) + "\n " + itemCurrent.KeyId + "  -  " + itemCurrent.Description);
                    return;
                }
            }

            if (entryDescription.Text.Trim() == "")
            {
                // An empty description falls back to the item's first short name.
                entryDescription.Text = _currentItem.ShortName1;
            }

            if (entryQuantity.Text.Trim() == "")
            {
                entryQuantity.Text = "1.000";
            }

            // When item price is used, the record's own price is stored as 0.00 instead of the
            // price shown in the form.
            if (entryRetailPrice.Text.Trim() == "" || checkUseItemPrice.Active)
            {
                entryRetailPrice.Text = "0.00";
            }

            if (cmbCodBarType.Active < 0)
            {
                cmbCodBarType.Active = 0;
            }

            ItemBarcodeBE barcodeItem = new ItemBarcodeBE();

            if (itemCurrent != null)
            {
                // The item's barcode record with this code is updated, so its id is reused (itemCurrent
                // is the item, whose Id is not a barcode record's). A new record gets id 0.
                barcodeItem.id = _itemBarcodeControl.Get(_currentItem.KeyId, entryCodBar.Text.Trim())?.id ?? 0;
            }
            else
            {
                barcodeItem.id = 0;
            }

            // This variable receives the parsed quantity and is then reused for the parsed price.
            decimal quantity = 0;
            barcodeItem.ItemKeyId = _currentItem.KeyId;
            barcodeItem.Barcode = entryCodBar.Text;
            barcodeItem.UseItemPrice = checkUseItemPrice.Active;

            if (cmbCodBarType.Active < 0)
            {
                barcodeItem.BarcodeType = 0;
            }
            else
            {
                barcodeItem.BarcodeType = cmbCodBarType.Active;
            }

            barcodeItem.Description = entryDescription.Text;
            // Quantity text that does not parse is saved as 1.
            if (StringUtils.TryGetDecimal(entryQuantity.Text, out quantity))
            {
                barcodeItem.Quantity = quantity;
            }
            else
            {
                barcodeItem.Quantity = 1;
            }

            // Price text that does not parse is saved as the item's first retail price.
            if (StringUtils.TryGetDecimal(entryRetailPrice.Text, out quantity))
            {
                barcodeItem.RetailPrice = quantity;
            }
            else
            {
                barcodeItem.RetailPrice = _currentItem.RetailPrice1;
            }
            // Net price strips the primary tax from the gross price. For example, 12.30 with a tax
            // percentage of 23 gives 12.30 / 1.23 = 10.00, rounded to the currency's decimal places
            // with midpoints away from zero.
            barcodeItem.NetPrice = barcodeItem.RetailPrice / (1 + _taxCodeProvider.GetPrimaryTaxValue(_currentItem.Tax1, GlobalVars.GlobalXConfigBE.RegionId) / 100);
            // Rounds the net price to the active currency's decimal places, with midpoints rounded
            // away from zero.
            barcodeItem.NetPrice = Math.Round(barcodeItem.NetPrice, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

            barcodeItem.ItemAttributeCode = string.Empty;

            //Here we are also savin the attribute information used for the item
            List<ItemAttributeElement> attributeElements = new List<ItemAttributeElement>();
            if (_currentItem.AttributeInfo != null && _currentItem.AttributeInfo.HasAttributes)
            {
                // Builds the attribute key from the chosen combo positions. Each chosen position
                // is turned into its value id through _attributeIds. For example, position 2 with
                // the map {1→7, 2→9} stores value id 9. Combos left on the empty option at
                // position 0 are skipped.
                foreach (var attribute in _currentItem.AttributeInfo.Attributes)
                {
                    Widget element = WidgetUtil.GetElementByName(_attributeVBox, attribute.Id.ToString());
                    if (element != null && element.GetType().Equals(typeof(ComboBox)))
                    {
                        var value = (element as ComboBox).Active;

                        //Exclude the first option
                        if (value != 0)
                        {
                            //See the attribute value identifier according to list position
                            if (_attributeIds.ContainsKey(attribute.Id) &&
                                _attributeIds[attribute.Id].ContainsKey(value))
                            {
                                value = _attributeIds[attribute.Id][value];
                            }

                            attributeElements.Add(new ItemAttributeElement
                            {
                                ItemAttributeId = attribute.Id,
                                ItemAttributeValueId = value
                            });
                        }
                    }
                }

                // The attribute code stays empty when no attribute has a chosen value.
                if (attributeElements != null && attributeElements.Count > 0)
                {
                    //Produce key with selected values
                    barcodeItem.ItemAttributeCode = ItemAttributeElement.GetKey(attributeElements);
                }
            }

            // The second argument tells the provider whether to insert or update. It is false only
            // when this item already owns the code.
            _itemBarcodeControl.Save(barcodeItem, saveNew);

            _listItemBarcode = _itemBarcodeControl.GetAll(_currentItem.KeyId);
            _gridItems.ModifyList(_listItemBarcode);

            // Clearing the code starts an empty lookup, which resets the form for the next entry.
            entryCodBar.Text = "";
            if (entryCodBar.CanFocus)
            {
                entryCodBar.GrabFocus();
            }
        }

        /// <summary>
        /// While item price is in use, the shown price follows the quantity. For example, quantity
        /// 6 with an item price of 1.50 shows 9.00. Quantity text that does not parse leaves the
        /// price unchanged.
        /// </summary>
        protected void OnEntryQuantityXDctrTextChange(object sender, EventArgs e)
        {
            if (checkUseItemPrice.Active)
            {
                Decimal quantity = (decimal)0.00;
                if (StringUtils.TryGetDecimal(entryQuantity.Text, out quantity))
                {
                    entryRetailPrice.Text = (quantity * _currentItem.RetailPrice1).ToString("N2");
                }
            }
        }

        /// <summary>
        /// Deletes the record from the last lookup, reloads the grid and resets the form. The
        /// delete button is enabled only after a found record is loaded.
        /// </summary>
        protected void OnButtonDeleteClicked(XDctrButtonWT sender)
        {
            if (_currentItemBarcode != null)
            {
                _itemBarcodeControl.Delete(_currentItemBarcode);
                _listItemBarcode = _itemBarcodeControl.GetAll(_currentItem.KeyId);
                _gridItems.ModifyList(_listItemBarcode);
                CleanUp();
                if (entryCodBar.CanFocus)
                {
                    entryCodBar.GetFocus();
                }
            }
        }
        #endregion

        #region Controle do Teclado Touch

        /// <summary>
        /// The keyboard button starts disabled. It becomes usable once one of the four inner
        /// entries takes focus.
        /// </summary>
        private void ActivateKeyboardEvents()
        {
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
            entryCodBar.CurrentEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            entryDescription.CurrentEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            entryQuantity.CurrentEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            entryRetailPrice.CurrentEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
        }

        /// <summary>
        /// Enables the keyboard button and remembers the sender only for an exact Entry, TextView
        /// or FormatedEntryWT that holds focus. Exact type checks are used, so subclasses of these
        /// types do not match. Any other sender leaves the button disabled.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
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
        /// Opens an on-screen keyboard for the remembered widget. An Entry named
        /// "XDctrNumbersEntry" gets the numeric keyboard, and its result is written back as a
        /// decimal string. Other entries and text views get the text keyboard, which is given the
        /// widget by reference.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Gtk.Entry))
                {
                    Gtk.Entry entryResult = (currentFocusedObject as Gtk.Entry);
                    if (entryResult.Name.ToString().Equals("XDctrNumbersEntry"))
                    {
                        XDctrNumericKeyboardWT numKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                        decimal newValue = (decimal)numKeyboard.Run();
                        entryResult.Text = newValue.ToString();
                    }
                    else
                    {
                        KeyboardWT tecladoForm = new KeyboardWT(this, ref entryResult, false, true);
                        ShowAll();
                    }
                }
                else
                {
                    if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
                    {
                        Gtk.TextView textResult = (currentFocusedObject as Gtk.TextView);
                        KeyboardWT tecladoForm = new KeyboardWT(this, ref textResult, false, true);
                        tecladoForm.Modal = true;
                    }
                }
            }
        }
        #endregion
        
        /// <summary>
        /// On Enter or keypad Enter, with alternate barcode mode set in the terminal configuration,
        /// the entry text is converted through KeyboardMapper.GetFromAltString. The result replaces
        /// the text only if it is at least 8 characters long. Replacing the text starts a new
        /// lookup through the text-change event.
        /// </summary>
        private void EntryCodBar_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if ((args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter))
            {
                if (IniFile.TerminalConfiguration.AltBarcodeMode)
                {
                    var barcode = KeyboardMapper.GetFromAltString(entryCodBar.Text);

                    if (!string.IsNullOrEmpty(barcode) && barcode.Length >= 8)
                    {
                        entryCodBar.Text = barcode;
                    }
                }
            }
        }
    }
}
