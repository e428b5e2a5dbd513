/*
 * Handlers for the composition (recipe) tab, the margin and price fields, favourites, item
 * duplication, default-warehouse stock settings, attribute wizards and barcode entry of the item
 * editor window. Composition rows live in _listItemComposition, which is saved through
 * ItemProvider and then pushed to dataGridItemComposition with ModifyList after each change. The
 * margin helpers turn text fields into decimals and back, and UpdatePrices derives the net and
 * taxed prices from each margin and the purchase price. Most handlers read _currentItem and act
 * only when it has a KeyId, and most log or swallow exceptions rather than pass them to GTK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Cairo;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.License;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Data.Providers;

namespace XRest
{
    public partial class ItemUI : Gtk.Window
    {
        /// <summary>
        /// Adds a component to the current item's recipe, or updates the quantity of a component
        /// already in the list. Every failure is logged and swallowed, so the user sees no error
        /// for an exception.
        /// </summary>
        protected void OnButtonAddCompositionClicked(XRest.XDctrButtonWT button)
        {
            try
            {
                bool ok = true;

                // One provider instance serves the loop check, the save and the re-read below.
                ItemProvider icProvider = new ItemProvider();

                // A recipe may not contain its own item. This check compares an upper-cased key
                // with the trimmed, upper-cased entry text.
                if (_currentItem.KeyId.ToUpper() == _entryItemCompositionKeyId.Text.Trim().ToUpper())
                {
                    ok = false;
                }
                else
                {
                    // Loads the candidate component's own recipe. If that recipe already contains
                    // the current item, adding it would create a two-item loop. Only this one
                    // level is checked, not deeper chains.
                    List<ItemCompositionBE> _items = icProvider.SelectAllItemComposition(_entryItemCompositionKeyId.Text);

                    if (_items?.Find(x => x.CompositionKeyId.ToUpper() == _currentItem.KeyId.ToUpper()) != null)
                        ok = false;
                }

                // Both rejection cases share message 20490 and stop before the quantity is parsed.
                if (!ok)
                {
                    MessageDG.ShowExclamation(this,
                                              Constant.ApplicationName,
                        Language.Translate(20490));
                    return;
                }

                decimal qty = 0;
                // Key, description and a parsable quantity are all required. If any one is
                // missing, nothing happens and no message is shown.
                if (!string.IsNullOrEmpty(_entryItemCompositionKeyId.Text) &&
                    !string.IsNullOrEmpty(_entryItemCompositionDescription.Text) &&
                    StringUtils.TryGetDecimal(_entryItemCompositionQuantity.Text, out qty) &&
                    _currentItem != null && !string.IsNullOrEmpty(_currentItem.KeyId))
                {

                    // Looks for an existing row for the same parent and component. This match is
                    // case-sensitive on the trimmed key, unlike the upper-cased loop check above.
                    // SingleOrDefault throws if two rows match, and that exception is only logged.
                    ItemCompositionBE newRow = _listItemComposition.SingleOrDefault(x => x.ItemKeyId == _currentItem.KeyId && x.CompositionKeyId == _entryItemCompositionKeyId.Text.Trim());
                    if (newRow != null)
                    {
                        // An existing component is overwritten only after the user confirms.
                        // Answering anything but Yes leaves the row unchanged.
                        if (MessageDG.ShowQuestionYesNo(this,
                                                        Constant.ApplicationName,
                                                        Language.Translate(14186)) != MessageDG.MessageResponse.Yes)
                            return;
                        newRow.Quantity = qty;
                        // Cost is the component's purchase price times the quantity, rounded to 2
                        // places with decimal's default to-even midpoint rule. For example, a
                        // purchase price of 2.50 and a quantity of 3 gives 7.50. An unknown
                        // component gives 0.
                        newRow.CostPrice = Math.Round((_itemControl.Get(_entryItemCompositionKeyId.Text.Trim())?.PurchasePrice ?? 0M) * qty, 2);
                        // The false flag saves the row as an update, not an insert.
                        icProvider.SaveItemComposition(newRow, false);
                        dataGridItemComposition.ModifyList(_listItemComposition);
                        // Clearing the three entries and refocusing the key lets the next
                        // component be typed at once.
                        _entryItemCompositionKeyId.Text = "";
                        _entryItemCompositionDescription.Text = "";
                        _entryItemCompositionQuantity.Text = "";
                        _entryItemCompositionKeyId.GrabFocus();
                        return;
                    }
                    else
                        newRow = new ItemCompositionBE();

                    // A key that matches no item falls through silently, and nothing is added.
                    ItemBE xitem = _itemControl.Get(_entryItemCompositionKeyId.Text.Trim());

                    if (xitem != null)
                    {
                        // Components tracked by batch or serial number are refused for recipes.
                        if (xitem.BatchType != null || xitem.SerialNumberType != null)
                        {
                            MessageDG.ShowExclamation(this,
                                Language.Translate(37797),
                                Language.Translate(45531));
                            return;
                        }

                        newRow.ItemKeyId = _currentItem.KeyId;
                        newRow.CompositionKeyId = _entryItemCompositionKeyId.Text.Trim();
                        newRow.Description = xitem.Description;
                        newRow.Quantity = qty;

                        // The true flag inserts. CostPrice is not set here; it is filled by
                        // CalculateCostPrice below.
                        icProvider.SaveItemComposition(newRow, true);

                        // Re-reads the saved row so the list holds what the provider stored. If
                        // the read returns null, the row is saved but not shown.
                        newRow = icProvider.SelectItemComposition(newRow.ItemKeyId, newRow.CompositionKeyId);

                        if (newRow != null)
                            _listItemComposition.Add(newRow);

                        // The list is replaced by the result of CalculateCostPrice, not edited in
                        // place.
                        if (_listItemComposition.Count > 0)
                        {
                            _listItemComposition = CalculateCostPrice(_listItemComposition);
                        }

                        dataGridItemComposition.ModifyList(_listItemComposition);

                        _entryItemCompositionKeyId.Text = "";
                        _entryItemCompositionDescription.Text = "";
                        _entryItemCompositionQuantity.Text = "";
                        _entryItemCompositionKeyId.GrabFocus();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Removes the selected recipe row after the user confirms. The in-memory list and grid are
        /// updated before the database delete, and an exception from the delete is only logged.
        /// </summary>
        protected void OnButtonRemoveCompositionClicked(XRest.XDctrButtonWT button)
        {
            try
            {
                ItemCompositionBE itemCompositionBE = dataGridItemComposition.GetSelectedDocument();

                // With no selected row, the handler does nothing.
                if (itemCompositionBE == null) return;

                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14164)) != MessageDG.MessageResponse.Yes)
                    return;

                _listItemComposition.Remove(itemCompositionBE);

                dataGridItemComposition.ModifyList(_listItemComposition);

                new ItemProvider().DeleteItemComposition(itemCompositionBE);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// On Return, looks up the typed key and fills in the description. Focus moves to the
        /// quantity entry so the user can type the amount. An unknown key clears the description.
        /// Exceptions are ignored without logging.
        /// </summary>
        protected void OnEntryItemCompositionKeyIdKeyRelease(object o, KeyReleaseEventArgs args)
        {
            try
            {
                if (args.Event.Key == Gdk.Key.Return && !String.IsNullOrEmpty(_entryItemCompositionKeyId.Text))
                {
                    ItemBE xitem = _itemControl.Get(_entryItemCompositionKeyId.Text.Trim());
                    if (xitem != null)
                    {
                        _entryItemCompositionDescription.Text = xitem.Description;
                        _entryItemCompositionQuantity.GrabFocus();
                    }
                    else
                        _entryItemCompositionDescription.Text = "";
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same lookup as the Return handler, but an unknown key leaves the description as it was.
        /// </summary>
        protected void OnEntryItemCompositionKeyIdFocusOut(object o, FocusOutEventArgs args)
        {
            try
            {
                if (!String.IsNullOrEmpty(_entryItemCompositionKeyId.Text))
                {
                    ItemBE xitem = _itemControl.Get(_entryItemCompositionKeyId.Text.Trim());
                    if (xitem != null)
                    {
                        _entryItemCompositionDescription.Text = xitem.Description;
                        _entryItemCompositionQuantity.GrabFocus();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Return in the quantity entry opens the quantity helper form instead of adding the row. A
        /// value returned from that form replaces the quantity text, formatted with the current
        /// culture.
        /// </summary>
        protected void OnEntryItemCompositionQuantityKeyRelease(object o, KeyReleaseEventArgs args)
        {

            if (args.Event.Key == Gdk.Key.Return)
            {
                FTecnicaFacilitadorUI FormFactorTec = new FTecnicaFacilitadorUI(this);
                FormFactorTec.OnReturn += delegate (decimal Value)
                {
                    _entryItemCompositionQuantity.Text = Value.ToString();
                };
            }
        }

        /// <summary>
        /// Button route to the same quantity helper form. The OnReturn delegate writes the returned
        /// value into the quantity entry.
        /// </summary>
        protected void OnBtnOpenFTecnicaFacilitadorClicked(XRest.XDctrButtonWT button)
        {
            FTecnicaFacilitadorUI FormFactorTec = new FTecnicaFacilitadorUI(this);
            FormFactorTec.OnReturn += delegate (decimal Value)
            {
                _entryItemCompositionQuantity.Text = Value.ToString();
            };
        }

        /// <summary>
        /// Prints the recipe of the current item with the RecipeComposition A4 layout. Nothing is
        /// printed for an item without a key or an empty recipe.
        /// </summary>
        protected void OnButtonPrintCompositionClicked(XRest.XDctrButtonWT button)
        {
            if (_currentItem != null && !String.IsNullOrEmpty(_currentItem.KeyId))
            {
                // Report variables: today's date as yyyy-MM-dd, plus the item key and description.
                Dictionary<String, String> dictionary = new Dictionary<String, String>();
                dictionary.Add("DATETIMENOW", DateTime.Now.ToString("yyyy-MM-dd"));
                dictionary.Add("ITEMKEYID", _currentItem.KeyId);
                dictionary.Add("ITEMDESCRIPTION", _currentItem.Description);

                if (_listItemComposition.Count > 0)
                {
                    ReportPrintUI.DinamicReport dinamicReport = new ReportPrintUI.DinamicReport();
                    dinamicReport.A4Rep = ReportInfoBO.GetReportA4Entity(ReportType.RecipeComposition);
                    // The composition list is turned into a table and used as both report data
                    // sources.
                    dinamicReport.DataTable = Collections.ToDataTable(_listItemComposition);
                    dinamicReport.DataTable2 = dinamicReport.DataTable;
                    dinamicReport.ReportVars = dictionary;
                    dinamicReport.DokName = "ItemComposition";
                    dinamicReport.ActionDate = "";
                    ReportPrintUI reportPrint = new ReportPrintUI(this, dinamicReport, true, true, true);
                    // IsInThread is false, so the report is not handed to a worker thread.
                    reportPrint.IsInThread = false;
                    reportPrint.ShowAll();
                }
            }
        }
        /// <summary>
        /// Returns the markup of sale over purchase as a percentage, (sale / purchase − 1) × 100.
        /// For example, purchase 10 and sale 15 give −1 × (1 − 1.5) × 100 = 50. Empty, unparsable
        /// or zero inputs give 0, which also avoids dividing by zero.
        /// </summary>
        decimal GetPercentageMargin(string purchaseValue, string saleValue)
        {
            if (string.IsNullOrEmpty(purchaseValue) || string.IsNullOrEmpty(saleValue))
                return 0;

            decimal purchase = 0m;
            decimal sale = 0m;

            if (!StringUtils.TryGetDecimal(purchaseValue, out purchase) || !StringUtils.TryGetDecimal(saleValue, out sale))
                return 0;

            if (purchase == 0 || sale == 0)
                return 0;

            return (-1 * (1 - (sale / purchase)) * 100);
        }

        /// <summary>
        /// Inverse of GetPercentageMargin: purchase × (1 + percentage / 100). For example, 50 and
        /// 10 give 1.5 × 10 = 15. Empty, unparsable or zero inputs give 0, so a zero margin gives a
        /// net price of 0, not the purchase price.
        /// </summary>
        decimal GetRetailPriceNoTax(string percentageValue, string purchasePriceValue)
        {
            if (string.IsNullOrEmpty(percentageValue) || string.IsNullOrEmpty(purchasePriceValue))
                return 0;

            decimal percentage = 0m;
            decimal value = 0m;

            if (!StringUtils.TryGetDecimal(percentageValue, out percentage) || !StringUtils.TryGetDecimal(purchasePriceValue, out value))
                return 0;

            if (percentage == 0 || value == 0)
                return 0;

            return (1 + (percentage / 100)) * value;
        }

        /// <summary>
        /// Leaving a margin field recalculates all five price pairs, because force is true.
        /// </summary>
        void HandlerPercentageFocusOutEvent(object o, FocusOutEventArgs args)
        {
            UpdatePrices(true);
        }

        /// <summary>
        /// Both Enter keys recalculate all five price pairs.
        /// </summary>
        void HandlerPercentageKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                UpdatePrices(true);
        }

        /// <summary>
        /// Leaving a price field delegates to UpdateMargin.
        /// </summary>
        void HandlerTxtFocusOutEvent(object o, FocusOutEventArgs args)
        {
            UpdateMargin();
        }

        void HandlerTxtKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                UpdateMargin();
        }

        /// <summary>
        /// Recomputes net price and tax-inclusive price for margin levels 1 to 5. A level is
        /// processed when its margin field has focus or force is true. The non-short-circuit |
        /// still gives the same boolean result. Each level is recalculated only when its margin
        /// text differs from the value stored on _currentItem, so an unchanged margin keeps the
        /// typed prices.
        /// </summary>
        void UpdatePrices(bool force)
        {
            decimal taxConvert = 0;

            // The tax rate is the primary plus secondary value for the selected tax code in the
            // configured region. A positive sum is turned from percent into a fraction; for
            // example, 23 becomes 0.23. With no tax selected the rate is 0.
            if (cmbTax.Active > -1)
            {
                taxConvert = _taxCodeProvider.GetPrimaryTaxValue(_taxList[cmbTax.Active].Id, GlobalVars.GlobalXConfigBE.RegionId)
                             + _taxCodeProvider.GetSecondaryTaxValue(_taxList[cmbTax.Active].Id, GlobalVars.GlobalXConfigBE.RegionId);

                if (taxConvert > 0)
                    taxConvert = (taxConvert / 100);
            }
            else
                taxConvert = 0;

            if (txtPercentageMargin1.HasFocus | force)
            {
                try
                {
                    // Compares against the stored MarginRef1, not the previous field text.
                    if (StringUtils.StringToDecimal(txtPercentageMargin1.Text) != _currentItem.MarginRef1)
                    {
                        // The net price is rounded to the currency's item decimal places, away
                        // from zero. The taxed price is computed from that rounded text, not from
                        // the unrounded value. For example, a net price of 15 with a 0.23 rate
                        // gives 15 + 3.45 = 18.45.
                        txtPrice1.Text = Math.Round(GetRetailPriceNoTax(txtPercentageMargin1.Text, txtPurchasePriceNoTax.Text), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                        txtRetailPrice1.Text = Math.Round((StringUtils.StringToDecimal(txtPrice1.Text) + (StringUtils.StringToDecimal(txtPrice1.Text) * taxConvert)), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    }
                }
                catch (Exception)
                {
                    // Any exception in this level resets both of its fields to "0.00" and leaves
                    // the other levels alone.
                    txtPrice1.Text = "0.00";
                    txtRetailPrice1.Text = "0.00";
                }
            }

            if (txtPercentageMargin2.HasFocus | force)
            {
                try
                {
                    // Level 2 follows the same rules as level 1, against MarginRef2.
                    if (StringUtils.StringToDecimal(txtPercentageMargin2.Text) != _currentItem.MarginRef2)
                    {
                        txtPrice2.Text = Math.Round(GetRetailPriceNoTax(txtPercentageMargin2.Text, txtPurchasePriceNoTax.Text), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                        txtRetailPrice2.Text = Math.Round((StringUtils.StringToDecimal(txtPrice2.Text) + (StringUtils.StringToDecimal(txtPrice2.Text) * taxConvert)), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    }
                }
                catch (Exception)
                {
                    txtPrice2.Text = "0.00";
                    txtRetailPrice2.Text = "0.00";
                }
            }

            if (txtPercentageMargin3.HasFocus | force)
            {
                try
                {
                    // Level 3 follows the same rules, against MarginRef3.
                    if (StringUtils.StringToDecimal(txtPercentageMargin3.Text) != _currentItem.MarginRef3)
                    {
                        txtPrice3.Text = Math.Round(GetRetailPriceNoTax(txtPercentageMargin3.Text, txtPurchasePriceNoTax.Text), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                        txtRetailPrice3.Text = Math.Round((StringUtils.StringToDecimal(txtPrice3.Text) + (StringUtils.StringToDecimal(txtPrice3.Text) * taxConvert)), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    }
                }
                catch (Exception)
                {
                    txtPrice3.Text = "0.00";
                    txtRetailPrice3.Text = "0.00";
                }
            }

            if (txtPercentageMargin4.HasFocus | force)
            {
                try
                {
                    // Level 4 follows the same rules, against MarginRef4.
                    if (StringUtils.StringToDecimal(txtPercentageMargin4.Text) != _currentItem.MarginRef4)
                    {
                        txtPrice4.Text = Math.Round(GetRetailPriceNoTax(txtPercentageMargin4.Text, txtPurchasePriceNoTax.Text), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                        txtRetailPrice4.Text = Math.Round((StringUtils.StringToDecimal(txtPrice4.Text) + (StringUtils.StringToDecimal(txtPrice4.Text) * taxConvert)), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    }
                }
                catch (Exception)
                {
                    txtPrice4.Text = "0.00";
                    txtRetailPrice4.Text = "0.00";
                }
            }

            if (txtPercentageMargin5.HasFocus | force)
            {
                try
                {
                    // Level 5 follows the same rules, against MarginRef5.
                    if (StringUtils.StringToDecimal(txtPercentageMargin5.Text) != _currentItem.MarginRef5)
                    {
                        txtPrice5.Text = Math.Round(GetRetailPriceNoTax(txtPercentageMargin5.Text, txtPurchasePriceNoTax.Text), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                        txtRetailPrice5.Text = Math.Round((StringUtils.StringToDecimal(txtPrice5.Text) + (StringUtils.StringToDecimal(txtPrice5.Text) * taxConvert)), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    }
                }
                catch (Exception)
                {
                    txtPrice5.Text = "0.00";
                    txtRetailPrice5.Text = "0.00";
                }
            }
        }

        /// <summary>
        /// Toggles the favourite flag of the current item and saves it.
        /// </summary>
        protected void AddToFavoritesButton_Clicked(XRest.XDctrButtonWT button)
        {
            if (_currentItem != null && !String.IsNullOrEmpty(_currentItem.KeyId))
            {
                // The flag is flipped before the icon is chosen, so a favourite item shows the
                // "remove" icon and any other item shows the "add" icon.
                _currentItem.IsFavorite = !_currentItem.IsFavorite;

                if (_currentItem.IsFavorite)
                {
                    _addToFavoritesButton.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite_remove.png");
                }
                else
                {
                    _addToFavoritesButton.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite.png");
                }

                // Other listeners are notified only when the provider reports success. The object
                // passed is the global dictionary entry for this key, not _currentItem.
                if (new ItemProvider().UpdateFavorite(_currentItem))
                {
                    DataOperationsManager.OnUpdate(GlobalVars.GlobalDictionaryItems[_currentItem.KeyId]);
                }
            }
        }

        /// <summary>
        /// Builds and shows a modal, undecorated dialog that creates or updates a copy of the
        /// current item. The copy is then linked back to the current item as an Allergies
        /// complement. The dialog is pre-filled with a suggested new key, the current description
        /// and RetailPrice1.
        /// </summary>
        void DuplicateWindow(Gtk.Window parent)
        {
            Label title = new Label(Language.Translate(2057));
            SkinUtilsUI.Font.SetLabelFont(title, false, SkinUtilsUI.Font.FontSize.H2);

            Label _lblSugestedKeyId = new Label(Language.Translate(4251));
            _lblSugestedKeyId.WidthRequest = ViewUtils.scale(80);
            _lblSugestedKeyId.Xalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont(_lblSugestedKeyId, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            EntryXD _entrySugestedKeyId = new EntryXD();
            _entrySugestedKeyId.HasFrame = true;
            Label _lblDescription = new Label(Language.Translate(4252));
            _lblDescription.WidthRequest = ViewUtils.scale(80);
            _lblDescription.Xalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont(_lblDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            EntryXD _entryDescription = new EntryXD();
            _entryDescription.HasFrame = true;
            Label _lblPrice = new Label(Language.Translate(4290));
            _lblPrice.WidthRequest = ViewUtils.scale(80);
            _lblPrice.Xalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont(_lblPrice, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            EntryXD _entryPrice = new EntryXD();
            _entryPrice.HasFrame = true;
            _entryPrice.Format = EntryXD.FormatType.Decimal;


            Dialog duplicateWindow = new Dialog();

            duplicateWindow.Modal = true;
            duplicateWindow.Parent = parent;
            duplicateWindow.TransientFor = parent;
            duplicateWindow.Decorated = false;
            duplicateWindow.SetSizeRequest(ViewUtils.scale(320), ViewUtils.scaleHeight(280));

            // Initial focus is the key entry; the keyboard button uses Focus to decide which entry
            // to edit.
            duplicateWindow.Focus = _entrySugestedKeyId;
            _entrySugestedKeyId.Text = _itemControl.GetNewSugestedKeyId();

            _entryDescription.Text = _currentItem.Description;
            // The price is shown rounded to the currency's item decimal places, away from zero.
            _entryPrice.Text = Math.Round(_currentItem.RetailPrice1, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();

            VBox _vbox = new VBox();
            _vbox.SetSizeRequest(ViewUtils.scale(320), ViewUtils.scaleHeight(280));
            _vbox.BorderWidth = (uint)ViewUtils.scaleHeight(10);

            Fixed _fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_fix, ViewUtils.scale(320), ViewUtils.scaleHeight(280));
            _fix.Put(_vbox, 0, 0);
            duplicateWindow.VBox.Add(_fix);

            HBox _hboxButtons = new HBox();

            XDctrButtonWT _btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            _btKeyboard.HeightRequest = ViewUtils.scaleHeight(40);
            _btKeyboard.Clicked += delegate (XDctrButtonWT a)
            {
                // The exact type comparison means only a focused EntryXD, not a subclass, opens
                // the on-screen keyboard.
                if (duplicateWindow.Focus.GetType() == typeof(EntryXD))
                {
                    EntryXD _entry = (EntryXD)duplicateWindow.Focus;
                    new KeyboardWT(duplicateWindow, ref _entry, true);
                }
            };
            XDctrButtonWT _btClose = new XDctrButtonWT(ButtonType.Close);
            _btClose.HeightRequest = ViewUtils.scaleHeight(40);
            XDctrButtonWT _btOK = new XDctrButtonWT(ButtonType.Ok);
            _btOK.HeightRequest = ViewUtils.scaleHeight(40);
            _hboxButtons.PackStart(_btKeyboard, false, false, 5);
            _hboxButtons.PackEnd(_btOK, false, false, 5);
            _hboxButtons.PackEnd(_btClose, false, false, 5);

            _vbox.PackStart(title, true, false, 5);
            HBox _hbox = new HBox();
            _hbox.PackStart(_lblSugestedKeyId, false, false, 0);
            _hbox.PackStart(_entrySugestedKeyId, false, false, 0);
            _vbox.PackStart(_hbox, false, false, 5);
            _hbox = new HBox();
            _hbox.PackStart(_lblDescription, false, false, 0);
            _hbox.PackStart(_entryDescription, false, false, 0);
            _vbox.PackStart(_hbox, false, false, 5);
            _hbox = new HBox();
            _hbox.PackStart(_lblPrice, false, false, 0);
            _hbox.PackStart(_entryPrice, false, false, 0);
            _vbox.PackStart(_hbox, false, false, 5);
            _hbox = new HBox();
            _hbox.PackStart(_lblPrice, false, false, 0);
            _hbox.PackStart(_entryPrice, false, false, 0);
            _vbox.PackStart(_hbox, false, false, 5);
            _vbox.PackStart(_hboxButtons, true, false, 5);

            //eventos dos botões
            _btClose.Clicked += delegate (XDctrButtonWT a)
            {
                ((Gtk.Window)duplicateWindow).Destroy();
            };
            _btOK.Clicked += delegate (XDctrButtonWT a)
            {
                try
                {
                    // An empty key does nothing, and the dialog stays open.
                    if (!string.IsNullOrEmpty(_entrySugestedKeyId.Text))
                    {
                        ItemComplementProvider provider = new ItemComplementProvider();

                        // The duplicate flag and source key are set before the key is compared
                        // with the current one. They stay set even when the same-key check below
                        // returns.
                        _duplicateFlag = true;
                        _duplicateSourceKeyId = _currentItem.KeyId;

                        if (_currentItem != null)
                        {
                            // Using the current item's own key returns without saving or closing
                            // the dialog.
                            if (_entrySugestedKeyId.Text.Equals(_currentItem.KeyId)) return;
                            // If the target key is already an Allergies complement of the current
                            // item, that link is deleted first. The link is saved again after the
                            // item is written.
                            if (_listItemDosages.Exists(x => x.KeyId == _entrySugestedKeyId.Text))
                            {
                                ItemComplementBE itemComplement = new ItemComplementBE();
                                itemComplement.ItemKeyId = _currentItem.KeyId;
                                itemComplement.ComplementKeyId = _entrySugestedKeyId.Text;
                                itemComplement.ComplementType = ComplementType.Allergies;
                                provider.Delete(itemComplement, ComplementType.Allergies);
                            }

                            // The clone drops barcode, short name and barcode type, and takes the
                            // dialog's description and price. An unparsable price is left at 0 by
                            // TryGetDecimal.
                            ItemBE xitem = _currentItem.Clone();
                            xitem.KeyId = _entrySugestedKeyId.Text;
                            xitem.Barcode = "";
                            xitem.ShortName1 = "";
                            xitem.BarcodeType = 0;
                            xitem.Description = _entryDescription.Text;
                            decimal _price = 0;
                            StringUtils.TryGetDecimal(_entryPrice.Text, out _price);
                            xitem.RetailPrice1 = _price;

                            // An existing key is updated from the dialog fields instead of
                            // inserting the clone. Only key, description and price of the existing
                            // item change.
                            if (_itemControl.VerifyItemKeyId(xitem.KeyId)) //já existe item sinaliza para atualização
                            {
                                ItemBE _item = _itemControl.Get(xitem.KeyId);
                                _item.KeyId = _entrySugestedKeyId.Text;
                                _item.Description = _entryDescription.Text;
                                _item.RetailPrice1 = _price;
                                // Only a successful save marks the current item as showing
                                // complements, saves it and stores the link.
                                if (_itemControl.Save(_item, false))
                                {
                                    _currentItem.ShowComplements = true;
                                    _itemControl.Save(_currentItem, false);
                                    DataOperationsManager.OnUpdate(_currentItem);
                                    ItemComplementBE complement = new ItemComplementBE();
                                    complement.ItemKeyId = _currentItem.KeyId;
                                    complement.ComplementKeyId = _item.KeyId;
                                    complement.ComplementType = ComplementType.Allergies;
                                    provider.Save(complement);
                                }
                            }
                            else if (_itemControl.Save(xitem, true)) //novo item sinaliza para inserção
                            {
                                GlobalVars.GlobalListItemBE.Add(xitem);
                                _currentItem.ShowComplements = true;
                                _itemControl.Save(_currentItem, false);
                                ItemComplementBE complement = new ItemComplementBE();
                                complement.ItemKeyId = _currentItem.KeyId;
                                complement.ComplementKeyId = xitem.KeyId;
                                complement.ComplementType = ComplementType.Allergies;
                                provider.Save(complement);
                            }
                            // Reloads the complements of the current item so the grid shows the
                            // new or updated link.
                            _listItemDosages = provider.GetAllComplements(_currentItem, false, ComplementType.Allergies, false);
                            dataGridItemDosages.ModifyList(_listItemDosages);
                        }

                        ((Gtk.Window)duplicateWindow).Destroy();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            };

            duplicateWindow.ShowAll();
        }
        /// <summary>
        /// Reads minimum quantity, restock quantity and location for the item in the terminal's
        /// default warehouse. When no record exists, it returns zeros and an empty location.
        /// </summary>
        public void GetCurrentStockInfo(string itemKeyId, out decimal minimumQuantity, out decimal restockQuantity, out string warehouseLocation)
        {
            ItemStock stockValue = _stockControl.Get(itemKeyId, IniFile.TerminalConfiguration.DefaultWarehouseId);

            if (stockValue != null)
            {
                minimumQuantity = stockValue.MinimumQuantity;
                restockQuantity = stockValue.RestockQuantity;
                warehouseLocation = stockValue.WarehouseLocation;
            }
            else
            {
                minimumQuantity = 0;
                restockQuantity = 0;
                warehouseLocation = "";
            }
        }

        /// <summary>
        /// Writes the three stock settings for the item in the terminal's default warehouse. A
        /// record marked IsNew first gets its key, warehouse and an empty attribute code. Its IsNew
        /// value then selects insert or update in Save.
        /// </summary>
        public void UpdateStock(string itemKeyId, decimal minimumQuantity, decimal restockQuantity, string warehouseLocation)
        {
            ItemStock _stock = _stockControl.Get(itemKeyId, IniFile.TerminalConfiguration.DefaultWarehouseId);
            if (_stock.IsNew)
            {
                _stock.ItemKeyId = itemKeyId;
                _stock.WarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
                _stock.AttributeCode = string.Empty;
            }

            _stock.MinimumQuantity = minimumQuantity;
            _stock.RestockQuantity = restockQuantity;
            _stock.WarehouseLocation = warehouseLocation;

            try
            {
                // Unlike the UI handlers in this class, save errors are logged and then rethrown
                // to the caller.
                _stockControl.Save(_stock, _stock.IsNew, false);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Opens the attribute configuration wizard for an item that is not in use. An item
        /// reported as in use only gets a warning.
        /// </summary>
        private void _btAttributesManager_Click(XDctrButtonWT button)
        {
            if (_currentItem != null && !string.IsNullOrEmpty(_currentItem.KeyId))
            {
                ItemProvider ip = new ItemProvider();

                if (ip.ItemInUse(_currentItem.KeyId))
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(40536));
                }
                else
                {
                    ItemAttributeConfigWizard wizard = new ItemAttributeConfigWizard(this, _currentItem);
                    // Run blocks until the wizard closes. Only Accept replaces the item's
                    // attribute list.
                    int response = wizard.Run();

                    if (response == (int)(ResponseType.Accept))
                    {
                        _currentItem.AttributeInfo.Attributes = wizard.GetSelectedAttributes;
                    }
                    // The attribute panel is rebuilt whatever the response.
                    LoadItemAttributes();
                }
            }
        }

        /// <summary>
        /// Opens the attribute price wizard, only for a saved item that already has attributes. The
        /// price panel is reloaded whatever the response.
        /// </summary>
        private void _btAttributesPricesManager_Click(XDctrButtonWT button)
        {
            if (_currentItem != null && !string.IsNullOrEmpty(_currentItem.KeyId) && _currentItem.AttributeInfo.HasAttributes)
            {

                ItemAttributePriceRulesWizard wizard = new ItemAttributePriceRulesWizard(this, _currentItem);
                int response = wizard.Run();

                if (response == (int)(ResponseType.Accept))
                {
                    // Accepting the price wizard always switches the item to individual (matrix) pricing with
                    // the wizard's prices.
                    _currentItem.AttributeInfo.PriceMode = ItemAttributePriceMode.PriceMatrix;
                    _currentItem.AttributeInfo.AttributePriceInfo.Prices = wizard.GetItemAttributePrices();
                }
                LoadItemAttributesPrices();
            }
        }

        /// <summary>
        /// Rebuilds the attribute panel with one config widget per attribute of the current item.
        /// This happens only while the ItemAttributes licence module is active; otherwise the panel
        /// is left untouched.
        /// </summary>
        private void LoadItemAttributes()
        {

            if (SolroMex.IsModuleActive(LicenseModules.ItemAttributes))
            {
                // The panel is emptied before refilling, so repeated calls do not stack widgets.
                foreach (Gtk.Widget wHboxAttribute in _hboxAttributes.AllChildren)
                {
                    _hboxAttributes.Remove(wHboxAttribute);
                }

                if (_currentItem != null && _currentItem.AttributeInfo != null && !string.IsNullOrEmpty(_currentItem.KeyId) && _currentItem.AttributeInfo.Attributes != null)
                {
                    foreach (ItemAttribute _attrib in _currentItem.AttributeInfo.Attributes)
                    {
                        ItemAttributeConfigObject objAttrib = new ItemAttributeConfigObject(_attrib);
                        // The width of 200 is not passed through ViewUtils.scale, unlike the
                        // dialog sizes above.
                        objAttrib.WidthRequest = 200;
                        _hboxAttributes.PackStart(objAttrib, false, false, 1);
                    }
                }
            }
        }

        /// <summary>
        /// ConnectBefore runs this handler before the entry's default key handling, so the barcode
        /// text is converted before Enter is processed further.
        /// </summary>
        [GLib.ConnectBefore]
        private void TxtBarcode_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            if ((args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return))
            {
                // In alternate barcode mode, the scanned text is mapped back through
                // KeyboardMapper.GetFromAltString. The converted text replaces the entry only when
                // it is non-null and at least 8 characters long; otherwise the typed text is kept.
                if (IniFile.TerminalConfiguration.AltBarcodeMode)
                {
                    string desconverted = KeyboardMapper.GetFromAltString(txtBarcode.Text);
                    if (desconverted != null && desconverted.Length >= 8)
                    {
                        txtBarcode.Text = desconverted;
                    }
                }
            }
        }
    }
}
