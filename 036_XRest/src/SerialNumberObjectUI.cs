/*
 * A GTK widget for entering or picking the serial number of one item. It has up to three
 * identifier entries, and the serial number type decides which of them appear. Pressing Enter in
 * an entry, or leaving it, looks the typed identifier up through ItemSerialNumberProvider and then
 * either copies the found serial, rejects it with a warning based on stock, or turns the typed
 * text into a new serial with a fresh Guid. The search button picks from a list instead, and a
 * batch change resets the serial. Every path writes into the same ItemSerialNumber it was given
 * and ends in RaiseProperties, which copies that object back into the labels and entries.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class SerialNumberObjectUI : BinContainer
    {
        /// <summary>
        /// The shared model, changed in place, so whoever passed it in sees every selection without
        /// a return value.
        /// </summary>
        private ItemSerialNumber _itemSerialNumber;
        private Window _parentWindow;
        /// <summary>
        /// Item read from the global dictionary; its StockControl flag decides whether lookups and
        /// the search list take available quantity into account.
        /// </summary>
        private ItemBE _item;
        /// <summary>
        /// Supplies StockFlow, which selects the stock rule used when a typed identifier is found.
        /// </summary>
        private XConfigDocumentsTypesBE _documentType;

        /// <summary>
        /// Replacing the model also refreshes the labels and entries from it.
        /// </summary>
        public ItemSerialNumber GetItemSerialNumber
        {
            get { return _itemSerialNumber; }
            set { _itemSerialNumber = value; RaiseProperties(); }
        }

        Label _lbSerialTypeDescription1;
        Label _lbSerialTypeDescription2;
        Label _lbSerialTypeDescription3;

        EntryXD _entrySerialNumber1;
        EntryXD _entrySerialNumber2;
        EntryXD _entrySerialNumber3;

        XDctrButtonWT _btSearch;

        public SerialNumberObjectUI(Window parentWindow, string name, ItemSerialNumber itemSerialNumber, XConfigDocumentsTypesBE documentType)
        {
            _parentWindow = parentWindow;
            _itemSerialNumber = itemSerialNumber;
            _documentType = documentType;
            // An unknown ItemKeyId falls back to a new ItemBE, so later StockControl checks always
            // have an object to read.
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemSerialNumber.ItemKeyId))
            {
                GlobalVars.GlobalDictionaryItems.TryGetValue(itemSerialNumber.ItemKeyId, out _item);
            }
            else
            {
                _item = new ItemBE();
            }

            this.Name = "SerialNumberObjectUI." + name;

            _lbSerialTypeDescription1 = new Label();
            _lbSerialTypeDescription1.Xalign = 0.0F;
            _lbSerialTypeDescription1.WidthRequest = ViewUtils.scale(100);
            _lbSerialTypeDescription2 = new Label();
            _lbSerialTypeDescription2.Xalign = 0.0F;
            _lbSerialTypeDescription2.WidthRequest = ViewUtils.scale(100);
            _lbSerialTypeDescription3 = new Label();
            _lbSerialTypeDescription3.Xalign = 0.0F;
            _lbSerialTypeDescription3.WidthRequest = ViewUtils.scale(100);

            // The entries are named name_1, name_2 and name_3 so that Keyboard_EnterEvent can
            // recover the identifier slot from the name.
            _entrySerialNumber1 = new EntryXD() { HasFrame = true, MaxLength = 255 };
            _entrySerialNumber1.KeyReleaseEvent += new KeyReleaseEventHandler(_entrySerialNumber1_KeyReleaseEvent);
            _entrySerialNumber1.FocusOutEvent += _entrySerialNumber1_FocusOutEvent;
            _entrySerialNumber1.Name = name + "_1";


            _entrySerialNumber2 = new EntryXD() { HasFrame = true, MaxLength = 255 };
            _entrySerialNumber2.KeyReleaseEvent += new KeyReleaseEventHandler(_entrySerialNumber2_KeyReleaseEvent);
            _entrySerialNumber2.FocusOutEvent += _entrySerialNumber2_FocusOutEvent;
            _entrySerialNumber2.Name = name + "_2";

            _entrySerialNumber3 = new EntryXD() { HasFrame = true, MaxLength = 255 };
            _entrySerialNumber3.FocusOutEvent += _entrySerialNumber3_FocusOutEvent;
            _entrySerialNumber3.KeyReleaseEvent += new KeyReleaseEventHandler(_entrySerialNumber3_KeyReleaseEvent);
            _entrySerialNumber3.Name = name + "_3";

            _btSearch = new XDctrButtonWT(ButtonType.Search);
            _btSearch.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(_btSearch_Clicked);

            //Contenedor principal....
            HBox hbox = new HBox(false, 3);

            HBox hboxDescription1 = new HBox(false, 3);
            HBox hboxDescription2 = new HBox(false, 3);
            VBox vboxCenter = new VBox(false, 3);

            // Row 1 is always shown. Rows 2 and 3 are always built but packed only when the type
            // uses them, so hidden entries still exist and still supply their text when a new
            // serial is created.
            hboxDescription1.PackStart(_lbSerialTypeDescription1, false, false, 0);
            hboxDescription1.PackStart(_entrySerialNumber1, true, true, 0);
            vboxCenter.PackStart(hboxDescription1, true, true, 0);

            // A new box replaces the one created earlier; the earlier box is never packed.
            hboxDescription2 = new HBox(false, 3);
            hboxDescription2.PackStart(_lbSerialTypeDescription2, false, false, 0);
            hboxDescription2.PackStart(_entrySerialNumber2, true, true, 0);
            if (_itemSerialNumber.SerialNumberType.UseIdentifier2)
            {
                vboxCenter.PackStart(hboxDescription2, true, true, 0);
            }

            hboxDescription2 = new HBox(false, 3);
            hboxDescription2.PackStart(_lbSerialTypeDescription3, false, false, 0);
            hboxDescription2.PackStart(_entrySerialNumber3, true, true, 0);
            if (_itemSerialNumber.SerialNumberType.UseIdentifier3)
            {
                vboxCenter.PackStart(hboxDescription2, true, true, 0);
            }

            hbox.PackStart(vboxCenter, true, true, 0);

            VBox vboxBtn = new VBox(false, 3);
            vboxBtn.PackStart(_btSearch, true, false, 0);

            hbox.PackStart(vboxBtn, false, true, 0);

            this.Add(hbox);
            // Fills the labels and entries once every widget exists, because RaiseProperties
            // writes to all six of them.
            RaiseProperties();
        }

        private void _entrySerialNumber3_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            SetSerialNumber(_entrySerialNumber3.Text, 3);
        }

        private void _entrySerialNumber3_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Return and the keypad Enter key both commit the text; other keys only edit it.
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                SetSerialNumber(_entrySerialNumber3.Text, 3);
            }
        }

        private void _entrySerialNumber2_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            SetSerialNumber(_entrySerialNumber2.Text, 2);
        }

        private void _entrySerialNumber2_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                SetSerialNumber(_entrySerialNumber2.Text, 2);
            }
        }

        private void _entrySerialNumber1_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            SetSerialNumber(_entrySerialNumber1.Text, 1);
        }

        private void _entrySerialNumber1_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                SetSerialNumber(_entrySerialNumber1.Text, 1);
            }
        }

        /// <summary>
        /// The slot number comes from the text after the first underscore in the entry name. For
        /// example, "serial_2" splits into "serial" and "2", which gives slot 2. A name with no
        /// underscore keeps slot 1, and text that does not parse sets it to 0 through TryParse.
        /// </summary>
        public void Keyboard_EnterEvent(EntryXD entry)
        {
            int identification = 1;
            var n = entry.Name.Split('_');
            if (n.Length > 1)
            {
                int.TryParse(n[1], out identification);
            }
            SetSerialNumber(entry.Text, identification);
        }

        /// <summary>
        /// Busca si el número de serie existe, sino existe hay que generuar uno nuevo
        /// y setearlo pasaEn _itemSerialNumber.IsNew
        /// </summary>
        private void SetSerialNumber(string identifier, Int32 identification)
        {
            // Empty text does nothing, so leaving a blank entry keeps the current serial.
            if (!string.IsNullOrEmpty(identifier))
            {
                ItemSerialNumberProvider provider = new ItemSerialNumberProvider();

                // The lookup is narrowed by the slot and by the model's item, attribute, batch and
                // warehouse, so the same text may match in one batch and not in another.
                ItemSerialNumber serial = provider.Get(identifier, identification, _itemSerialNumber.ItemKeyId, _itemSerialNumber.AttributeCode, _itemSerialNumber.BatchGuid, _itemSerialNumber.WarehouseId);
                if (serial != null)
                {
                    // On an outgoing document a stock-controlled serial with no available quantity
                    // is refused. On an incoming one, a serial that is already in stock is
                    // refused. For example, AvailableQuantity 0 fails the outgoing check and 1
                    // fails the incoming check.
                    if (_item.StockControl && _documentType.StockFlow == (int)StockFlow.outgoing && serial.AvailableQuantity <= 0)
                    {
                        MessageDG.ShowExclamation(this._parentWindow, "", Language.Translate(39677).ToString());
                        //no hacemos nada...
                    }
                    else if (_item.StockControl && _documentType.StockFlow == (int)StockFlow.ingoing && serial.AvailableQuantity >= 1)
                    {
                        MessageDG.ShowExclamation(this._parentWindow, "", Language.Translate(39678).ToString());
                    }
                    else
                    {
                        _itemSerialNumber.Identifier1 = serial.Identifier1;
                        _itemSerialNumber.Identifier2 = serial.Identifier2;
                        _itemSerialNumber.Identifier3 = serial.Identifier3;
                        _itemSerialNumber.Guid = serial.Guid;
                        _itemSerialNumber.IsNew = false;
                    }
                    // Runs even after a refusal: the unchanged model is written back into the
                    // entries, which replaces the typed text with the previous values.
                    RaiseProperties();
                }
                else
                {
                    // Nothing was found, so all three entries, not just the edited one, become the
                    // identifiers of a new serial marked IsNew with a fresh Guid.
                    _itemSerialNumber.Identifier1 = _entrySerialNumber1.Text;
                    _itemSerialNumber.Identifier2 = _entrySerialNumber2.Text;
                    _itemSerialNumber.Identifier3 = _entrySerialNumber3.Text;
                    _itemSerialNumber.Guid = Guid.NewGuid();
                    _itemSerialNumber.IsNew = true;
                    RaiseProperties();
                }
            }
        }


        private void _btSearch_Clicked(XDctrButtonWT button)
        {
            ItemSerialNumberProvider serialNumberProvider = new ItemSerialNumberProvider();
            List<ItemSerialNumber> serials = new List<ItemSerialNumber>();
            //si el item controla stock y si es una salida entonces filtramos los items que esten disponibles
            if (_item.StockControl && _itemSerialNumber.SerialNumberType.MovementType == ItemMovementType.Output)
            {
                var availableSerials = serialNumberProvider.GetAll(
                _itemSerialNumber.ItemKeyId,
                _itemSerialNumber.AttributeCode,
                _itemSerialNumber.BatchGuid,
                _itemSerialNumber.WarehouseId).FindAll(x => x.AvailableQuantity > 0);
                // FindAll already returns a List, so ToList only makes a copy of it.
                serials = availableSerials.ToList();
            }
            else
            {
                serials = serialNumberProvider.GetAll(
                _itemSerialNumber.ItemKeyId,
                _itemSerialNumber.AttributeCode,
                _itemSerialNumber.BatchGuid,
                _itemSerialNumber.WarehouseId);
            }

            // An 800 by 600 picker over the candidate list; GetSelectedItem yields the chosen
            // serial.
            QuickListSearchUI<ItemSerialNumber> objQuickview = new QuickListSearchUI<ItemSerialNumber>(this._parentWindow, serials, QuickSearchTypes.ItemSerialNumber, 800, 600, null, null);
            ItemSerialNumber selectedItem = objQuickview.GetSelectedItem();

            // When no item comes back the model stays as it was, and the refresh below only
            // re-syncs the entries with it.
            if (selectedItem != null)
            {
                _itemSerialNumber.Guid = selectedItem.Guid;
                _itemSerialNumber.Identifier1 = selectedItem.Identifier1;
                _itemSerialNumber.Identifier2 = selectedItem.Identifier2;
                _itemSerialNumber.Identifier3 = selectedItem.Identifier3;
                _itemSerialNumber.IsNew = false;
            }

            RaiseProperties();
        }


        /// <summary>
        /// Reacts only when the body's batch differs from the model's. It then clears all
        /// identifiers and starts a new serial bound to the new batch, because a serial found under
        /// the old batch no longer matches the lookups, which are narrowed by batch.
        /// </summary>
        public void OnBatchChangedHandler(DocumentBodyBE body)
        {
            if (_itemSerialNumber.BatchGuid != body.ItemBatch.Guid)
            {
                _itemSerialNumber.Guid = Guid.NewGuid();
                _itemSerialNumber.Identifier1 = string.Empty;
                _itemSerialNumber.Identifier2 = string.Empty;
                _itemSerialNumber.Identifier3 = string.Empty;
                _itemSerialNumber.BatchGuid = body.ItemBatch.Guid;
                _itemSerialNumber.IsNew = true;
                RaiseProperties();
            }

        }

        private void RaiseProperties()
        {
            // Without a model or serial type there are no captions to show, so the widgets are
            // left untouched.
            if (_itemSerialNumber != null && _itemSerialNumber.SerialNumberType != null)
            {
                _lbSerialTypeDescription1.LabelProp = _itemSerialNumber.SerialNumberType.Identifier1;
                // Null identifiers are shown as empty text, since the entry text cannot take null.
                _entrySerialNumber1.Text = _itemSerialNumber.Identifier1 ?? string.Empty;

                _lbSerialTypeDescription2.LabelProp = _itemSerialNumber.SerialNumberType.Identifier2;
                _entrySerialNumber2.Text = _itemSerialNumber.Identifier2 ?? string.Empty;

                _lbSerialTypeDescription3.LabelProp = _itemSerialNumber.SerialNumberType.Identifier3;
                _entrySerialNumber3.Text = _itemSerialNumber.Identifier3 ?? string.Empty;

            }

        }
    }

}
