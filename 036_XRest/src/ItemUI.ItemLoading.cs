/*
 * Loads an item into the item editing window and keeps the window's buttons in step with what was
 * loaded. A key typed into the key box, or chosen by index from the local list, goes to
 * PopulateItem(string). That method tries a fixed chain of lookups and then, on the GTK main loop,
 * copies the found item's fields into the widgets. It then fills the complement, ration, dosage,
 * eco-tax and composition tabs and the margin boxes. The shared _currentItem and the
 * _isLoadingItem flag link these steps. CleanUp runs before each load, and the flag is cleared at
 * the end of every path through the queued delegate.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Gtk;
using Gdk;
using RalnoRa.Utils;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using Autofac;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class ItemUI : Gtk.Window
    {
        protected void OnTxtKeyIdChanged(object sender, System.EventArgs e)
        {
            // The form is cleared first on every key change, so widgets never keep values from the
            // previous item while the new key is typed.
            CleanUp();
            // An empty or whitespace-only key turns off every editing action listed below and
            // leaves _currentItem as it was.
            if (txtKeyId.Text.Trim() == "")
            {
                buttonSave.Sensitive = false;
                buttonDelete.Sensitive = false;
                buttonDuplicate.Sensitive = false;
                btnAddComplement.Sensitive = false;
                btnAddFamily.Sensitive = false;
                btnCopyComplement.Sensitive = false;
                btnShowComplements.Sensitive = false;
                btnRemoveComplement.Sensitive = false;
                btnAddDosage.Sensitive = false;
                btnRemoveDosage.Sensitive = false;
                btnAddEcoTax.Sensitive = false;
                btnRemoveEcoTax.Sensitive = false;
                btnEditEcoTax.Sensitive = false;
                return;
            }

            // Makes sure later code and the save buttons always have an item object to work with,
            // even before any lookup has run.
            if (_currentItem == null)
            {
                _currentItem = new ItemBE();
            }
            // In offline mode nothing is enabled here. Online, Save is always enabled, but Delete
            // and Duplicate need an item that already has a stored Id (greater than zero).
            if (!GlobalVars.IsOffline)
            {
                if (_currentItem.Id > 0)
                {
                    buttonDelete.Sensitive = true;
                    buttonDuplicate.Sensitive = true;
                }
                buttonSave.Sensitive = true;
            }
        }

        /// <summary>
        /// Loads the entry at itemIndex of _localItemList by putting its key in the key box and
        /// then running the key-based load.
        /// </summary>
        private void PopulateItem(int itemIndex)
        {
            CleanUp();
            txtKeyId.Text = _localItemList[itemIndex].KeyId;
            if (txtKeyId.Text.Trim() != "")
            {
                // A reserved key only shows an information message; the load still goes ahead.
                if (ItemBE.Reserved.ReservedItems.Contains(txtKeyId.Text.Trim()))
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(14214).Replace("|BR|", "\n"));
                }

                // The key-based load is queued on the GTK main loop rather than called directly,
                // so it runs after the current handler has returned.
                Gtk.Application.Invoke(delegate
                {
                    PopulateItem(txtKeyId.Text);
                });
            }
        }

        /// <summary>
        /// Resolves itemKeyId to an item and fills the whole form from it. The real work is queued
        /// with Gtk.Application.Invoke, and _isLoadingItem is cleared only when that delegate
        /// reaches one of its ends.
        /// </summary>
        public void PopulateItem(string itemKeyId)
        {
            var itemUsersProvider = new ItemComplementProvider();

            var localKeyId = itemKeyId;

            // If another load is marked as running, this call waits 500 ms before checking the key
            // box.
            if (_isLoadingItem)
            {
                Thread.Sleep(500);
            }
            else
            {
                _isLoadingItem = true;
            }
            // The request is dropped when the box is empty, holds only "=", or no longer holds the
            // exact key this call was made for. This way a queued request for an older key does
            // not load over a newer one. The flag is cleared on this path too.
            if ((txtKeyId.Text.Trim() == "") || (txtKeyId.Text.Trim() == "=") || (txtKeyId.Text != localKeyId))
            {
                _isLoadingItem = false;
                return;
            }

            Gtk.Application.Invoke(delegate
            {
                _currentItem = new ItemBE();
                // First lookup is the trimmed key exactly as typed.
                _currentItem = _itemControl.Get(txtKeyId.Text.Trim());

                /*
                 *  Attempt to add the configured prefix to the item key id and check if exists
                 */
                if ((_currentItem == null) && (IniFile.ItemsPrefix.Trim() != "") && (!txtKeyId.Text.StartsWith(IniFile.ItemsPrefix.Trim())))
                {
                    // When a prefix is configured and the typed key does not already start with
                    // it, the key box is rewritten to the upper-cased prefix plus the upper-cased
                    // key. For example, prefix "ab" and typed "12" give "AB12", and that text is
                    // looked up.
                    txtKeyId.Text = IniFile.ItemsPrefix.Trim().ToUpper() + txtKeyId.Text.Trim().ToUpper();
                    _currentItem = _itemControl.Get(txtKeyId.Text);
                }

                /*
                 *  Can't find item with the code typed, check the alternative barcode table
                 */
                if (_currentItem == null)
                {
                    // Third lookup passes true to Get. A match here is reported with message 6013,
                    // showing the matched key and description, and then discarded. The form
                    // therefore never edits a different item under the typed key.
                    _currentItem = _itemControl.Get(txtKeyId.Text, true);

                    /*
                     *  Can't find in alternative barcodes table, search for barcodes
                     */
                    if (_currentItem == null)
                    {
                        // Last lookup goes through GetAlternativeBarcodes. A match is likewise
                        // only reported, with message 6014, and then set back to null.
                        _currentItem = _itemControl.GetAlternativeBarcodes(txtKeyId.Text);
                        if (_currentItem != null)
                        {
                            MessageDG.ShowExclamation(this, Constant.ApplicationName,
                                                      Language.Translate(6014) + "\n" + _currentItem.KeyId + " - " +
                                                      _currentItem.Description);
                            _currentItem = null;
                        }
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName,
                                                  Language.Translate(6013) + "\n" + _currentItem.KeyId + " - " +
                                                  _currentItem.Description);
                        _currentItem = null;
                    }

                }

                // Nothing usable was found, so a blank item is kept and focus moves to the
                // description. This way a new item can be entered under the typed key. This path
                // returns before the snapshot, display settings and favourite icon below are set.
                if (_currentItem == null)
                {
                    _currentItem = new ItemBE();

                    if (txtDescription.CanFocus)
                    {
                        txtDescription.GrabFocus();
                    }

                    _isLoadingItem = false;
                    return;
                }

                // Only items with a stored Id fill the form. An item returned with Id zero or less
                // falls to the else branch and is treated as a new item.
                if (_currentItem.Id > 0)
                {
                    // Brazilian tax data is fetched only when the client country code is 55 and
                    // the item has a key.
                    if (SolroMex.ClientCountryCode == 55 && _currentItem.KeyId != null)
                    {
                        _currentItem.TaxesBrazil = new ItemTaxesBrazilProvider().Get(_currentItem.KeyId);
                    }

                    // Delete and Duplicate follow the offline state, so they stay off when working
                    // offline even for a stored item.
                    buttonDelete.Sensitive = !GlobalVars.IsOffline;
                    buttonDuplicate.Sensitive = !GlobalVars.IsOffline;
                    txtBarcode.Text = _currentItem.Barcode;
                    txtDescription.Text = _currentItem.Description;
                    checkButtonDiscontinued.Active = _currentItem.Discontinued;
                    checkButtonRequiresQuantity.Active = _currentItem.RequiresQuantity;
                    checkButtonQuantityFromBalance.Active = _currentItem.QuantityFromBalance;
                    btnShowComplements.ToggleValue = _currentItem.ShowComplements;
                    // The label shows the toggle state by adding " (ON)" or " (OFF)" to translated
                    // text 352.
                    if (btnShowComplements.ToggleValue)
                    {
                        btnShowComplements.Label = Language.Translate(352) + " (ON)";
                    }
                    else
                    {
                        btnShowComplements.Label = Language.Translate(352) + " (OFF)";
                    }
                    chkServiceTax.Active = _currentItem.ServiceTxAuto;
                    checkButtonAskingPrice.Active = _currentItem.AskingPrice;
                    chkNotMinConsumption.Active = _currentItem.NotMinConsumption;
                    // Ticked only when the global scheduler resource list exists and holds an
                    // entry whose KeyId equals the item's SchedulerResource.
                    chkIsResource.Active = (GlobalVars.GlobalListSchedulerResources != null && GlobalVars.GlobalListSchedulerResources.Any(x => x.KeyId == _currentItem.SchedulerResource));
                    entryCapacity.Text = _currentItem.Capacity.ToString("0.000");

                    // Every price is stored in the base currency. It is converted to the active
                    // currency, then rounded to that currency's item decimal places with halves
                    // rounded away from zero. For example, 2.345 at two places shows 2.35, where
                    // the default banker's rounding would give 2.34.
                    txtRetailPrice1.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.RetailPrice1), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtRetailPrice2.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.RetailPrice2), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtRetailPrice3.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.RetailPrice3), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtRetailPrice4.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.RetailPrice4), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtRetailPrice5.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.RetailPrice5), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtPurchasePrice.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.PurchasePrice), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtPrice1.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.NetPrice1), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtPrice2.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.NetPrice2), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtPrice3.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.NetPrice3), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtPrice4.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.NetPrice4), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtPrice5.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.NetPrice5), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    txtPurchasePriceNoTax.Text = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_currentItem.PurchaseNetPrice), GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero).ToString();
                    // Margins are worked out from the net purchase and net sale price boxes just
                    // filled, so this call must come after them.
                    UpdateMargin();
                    cmbItemType.Active = _currentItem.ItemType;
                    // oldType records the type as loaded, separate from whatever the combo is
                    // later changed to.
                    oldType = _currentItem.ItemType;
                    cmbBarcodeType.Active = _currentItem.BarcodeType;

                    // Stored values outside 0..2 are shown as index 2. For example, 7 or -1 both
                    // select index 2.
                    if (_currentItem.MinimumStockWarning > 2 || _currentItem.MinimumStockWarning < 0)
                    {
                        comboShowStockWarning.Active = 2; //Set this to not configured
                    }
                    else
                    {
                        comboShowStockWarning.Active = _currentItem.MinimumStockWarning;
                    }

                    // Stored values outside 0..2 fall back to index 1. For example, a stored 5
                    // shows as index 1.
                    if (_currentItem.NegativeStockPermission > 2 || _currentItem.NegativeStockPermission < 0)
                    {
                        comboAllowNegativeStock.Active = 1;
                    }
                    else
                    {
                        comboAllowNegativeStock.Active = _currentItem.NegativeStockPermission;
                    }

                    // The group tree is set only when it has nodes. Any failure while selecting
                    // the group shows message 4195 and is logged, and the load continues.
                    try
                    {
                        if (_tree.Nodes.Count > 0)
                        {
                            _tree.Active = _currentItem.GroupId;
                        }
                    }
                    catch (System.Exception x)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName,
                                                  Language.Translate(4195));
                        Log.Write(x);
                    }

                    var unitBE = new ItemUnitBE();

                    // Picks the first unit whose Id matches the unit of sale. If none matches, the
                    // combo keeps its current selection.
                    for (int i = 0; i < _unitList.Count; i++)
                    {
                        if (_unitList[i].Id == _currentItem.UnitOfSale)
                        {
                            cmbUnitOfSale.Active = i;
                            break;
                        }
                    }

                    // Same first-match search for the capacity unit, over the same unit list.
                    for (int i = 0; i < _unitList.Count; i++)
                    {
                        if (_unitList[i].Id == _currentItem.CapacityUnit)
                        {
                            cmbCapacityUnit.Active = i;
                            break;
                        }
                    }

                    // FindIndex returns -1 when no tax matches, which leaves the GTK combo with no
                    // active entry.
                    cmbTax.Active = _taxList.FindIndex(o => o.Id == _currentItem.Tax1);

                    var warehouse = new WarehouseBE();
                    // This loop has no break, so if several warehouses share the Id, the last one
                    // is selected. If none matches, the combo is left as it was.
                    for (int i = 0; i < _warehouseList.Count; i++)
                    {
                        if (_warehouseList[i].Id == _currentItem.ProductionWarehouse)
                        {
                            cmbWarehouses.Active = i;
                        }
                    }

                    txtPrintOrder.Text = _currentItem.OrdersPrintingOrder.ToString();
                    // Only printer numbers 1 to 20 are shown. Any other value, including 0, leaves
                    // the box empty.
                    if (_currentItem.ProductionPrinter < 1 || _currentItem.ProductionPrinter > 20)
                    {
                        txtProductionPrinter.Text = "";
                    }
                    else
                    {
                        txtProductionPrinter.Text = _currentItem.ProductionPrinter.ToString();
                    }
                    chkReplacementItem.Active = _currentItem.ReplacementReportsIncluded;
                    // The widget holds the inverse of GroupOnKitchen: an item grouped on kitchen
                    // shows this box unticked.
                    chkGroupOnOrders.Active = !_currentItem.GroupOnKitchen;
                    checkButtonGroup.Active = _currentItem.GroupOnOrders;
                    checkButtonGroupOnAccount.Active = _currentItem.GroupOnAccount;
                    chkPrintLocalPrinter.Active = _currentItem.LocalPrinting;
                    comboVisibleOnFamiX.Active = _currentItem.VisibleOnFamiX;
                    comboVisibleOnAutoPLU.Active = _currentItem.VisibleOnAutoPLU;
                    comboVisibleOnDelivery.Active = _currentItem.VisibleOnDelivery;
                    // This flag is a bool mapped onto combo indexes: true selects index 0, false
                    // selects index 1.
                    comboVisibleOnFamiN.Active = _currentItem.VisibleOnFamiN ? 0 : 1;
                    comboVisibleOnMobile.Active = _currentItem.VisibleOnMobile;
                    comboVisibleOnOnlineShop.Active = _currentItem.AvailableOnline;
                    comboVisibleOnDigitalMenu.Active = _currentItem.OnDigitalMenu;
                    // Follow-item is shown only for Service and SupplierService items. For every
                    // other type it is shown unticked, whatever is stored.
                    if (_currentItem.ItemType == (int)ItemBE.ItemTypes.Service || _currentItem.ItemType == (int)ItemBE.ItemTypes.SupplierService)
                    {
                        chkFollowItem.Active = _currentItem.FollowItem;
                    }
                    else
                    {
                        chkFollowItem.Active = false;
                    }

                    // One check box per production printer, Printer1 to Printer20 in order.
                    checkbutton1.Active = _currentItem.Printer1;
                    checkbutton2.Active = _currentItem.Printer2;
                    checkbutton3.Active = _currentItem.Printer3;
                    checkbutton4.Active = _currentItem.Printer4;
                    checkbutton5.Active = _currentItem.Printer5;
                    checkbutton6.Active = _currentItem.Printer6;
                    checkbutton7.Active = _currentItem.Printer7;
                    checkbutton8.Active = _currentItem.Printer8;
                    checkbutton9.Active = _currentItem.Printer9;
                    checkbutton10.Active = _currentItem.Printer10;
                    checkbutton11.Active = _currentItem.Printer11;
                    checkbutton12.Active = _currentItem.Printer12;
                    checkbutton13.Active = _currentItem.Printer13;
                    checkbutton14.Active = _currentItem.Printer14;
                    checkbutton15.Active = _currentItem.Printer15;
                    checkbutton16.Active = _currentItem.Printer16;
                    checkbutton17.Active = _currentItem.Printer17;
                    checkbutton18.Active = _currentItem.Printer18;
                    checkbutton19.Active = _currentItem.Printer19;
                    checkbutton20.Active = _currentItem.Printer20;
                    txtCalories.Text = _currentItem.Calories.ToString();
                    txtProteins.Text = _currentItem.Proteins.ToString();
                    txtFats.Text = _currentItem.Fats.ToString();
                    txtCarbonHydrates.Text = _currentItem.CarbonHydrates.ToString();
                    txtPreparationTime.Text = _currentItem.PreparationTime.ToString("0.00");
                    txtKerbWeight.Text = _currentItem.KerbWeight.ToString("0.000");
                    txtPLU.Text = _currentItem.PLU.ToString();
                    txtImage.Text = _currentItem.Image;
                    txtVideo.Text = _currentItem.Video;
                    txtShortName1.Text = _currentItem.ShortName1;
                    txtShortName2.Text = _currentItem.ShortName2;
                    txtShortName3.Text = _currentItem.ShortName3;
                    txtShortName4.Text = _currentItem.ShortName4;
                    txtShortName5.Text = _currentItem.ShortName5;
                    // These three boxes are ticked when the item is unavailable to orders,
                    // invoices and deliveries respectively.
                    checkBoxAvailability1.Active =
                        _currentItem.IsUnavailableTo(EDocumentType.Order);
                    checkBoxAvailability2.Active =
                        _currentItem.IsUnavailableTo(EDocumentType.Invoice);
                    checkBoxAvailability3.Active =
                        _currentItem.IsUnavailableTo(EDocumentType.Delivery);
                    txtShortName5.Text = _currentItem.ShortName5;
                    txtShortName5.Text = _currentItem.ShortName5;
                    chkStockControl.Active = _currentItem.StockControl;
                    comboStockType.Active = _currentItem.StockType;
                    txtStock.Text = string.Format("N3", "0");
                    // Stock properties are read after the stock control flag and stock type have
                    // been set.
                    GetAndRaiseStockProperties();
                    txtReplacementItem.Text = _currentItem.ReplacementItem;
                    txtSaleComission.Text = _currentItem.Commission.ToString();
                    txtMaxComission.Text = _currentItem.MaxDiscount.ToString();
                    txtObs.Buffer.Text = _currentItem.ExtraDescription;

                    entryCapacity.Text = _currentItem.Capacity.ToString("0.000");
                    txtMaxQuantityFractionated.Text = _currentItem.MaxQuantityFractionated.ToString("0");

                    // The Brazilian fiscal fields are filled only when the global Brazil flag is
                    // set. This is a separate check from the country code test above.
                    if (GlobalVars.GlobalIsBrazil)
                    {
                        PopulateBrazilFiscalFields();
                    }

                    if (_batchList != null && _batchList.Count > 0 && _currentItem.BatchType != null)
                    {
                        // Combo index 0 stands for no batch type, so a list match at index i is
                        // shown at i + 1. A missing match gives FindIndex -1, plus 1, which is 0,
                        // the same as having no batch type.
                        _cmbBatch.Active = _batchList.FindIndex(x => x.Id == _currentItem.BatchType.Id) + 1;
                    }
                    else { _cmbBatch.Active = 0; }

                    if (_serialTypeNumberList != null && _serialTypeNumberList.Count > 0 && _currentItem.SerialNumberType != null)
                    {
                        // Uses the same offset of one as the batch combo. For example, a serial
                        // number type found at list index 2 selects combo entry 3.
                        _cmbSerialNumber.Active = _serialTypeNumberList.FindIndex(x => x.Id == _currentItem.SerialNumberType.Id) + 1;
                    }
                    else { _cmbSerialNumber.Active = 0; }

                    LoadExtraFields();

                    #region Image

                    try
                    {
                        // The preview is loaded only when the item names an image and the file at
                        // ImageTag exists on disk. It is scaled to 120 by 120 without keeping its
                        // aspect ratio. Any error here is only logged.
                        if (_currentItem.Image != null && _currentItem.Image.Trim() != "")
                        {
                            txtImage.Text = _currentItem.Image.Trim();
                            if (System.IO.File.Exists(_currentItem.ImageTag))
                            {
                                var pixBuf = new Pixbuf(_currentItem.ImageTag, 120, 120, false);
                                imageItem.Pixbuf = pixBuf;
                            }
                        }

                    }
                    catch (System.Exception x)
                    {
                        Log.Write(x);
                    }

                    #endregion

                    #region Video

                    if (_currentItem.Video != null)
                    {
                        txtVideo.Text = _currentItem.Video.Trim();
                    }

                    #endregion

                    UpdatePrice(false);

                    // Family items load in read-only form: Save, Delete and Duplicate are all
                    // switched off after the fields are filled.
                    if (_currentItem.ItemType == (int)ItemBE.ItemTypes.Family)
                    {
                        buttonDelete.Sensitive = false;
                        buttonDuplicate.Sensitive = false;
                        buttonSave.Sensitive = false;
                    }

                    // The tab adjustments read the item type, so they run after the item is fully
                    // loaded.
                    SetIncrementalItemsFields();

                    // Combo entry 0 is the no-alternative-tax choice, so a match at list position
                    // i selects i + 1. With no alternative tax, or no match, the combo is not
                    // changed here.
                    if (_currentItem.AlternativeTaxId > 0)
                    {
                        for (int i = 0; i < GlobalVars.GlobalListTaxes.Count; i++)
                        {
                            if (GlobalVars.GlobalListTaxes[i].Id == _currentItem.AlternativeTaxId)
                            {
                                cmbAlternativeTax.Active = i + 1;
                                break;
                            }
                        }
                    }

                    // Batch and serial number data load if either licence module is active.
                    if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ItemBatchEnabled) || SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ItemSerialNumbersEnabled))
                    {
                        LoadItemBatchAndSerialNumbers();
                    }

                    if (RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ItemAttributesEnabled))
                    {
                        LoadItemAttributes();
                        LoadItemAttributesPrices();
                    }
                }
                else
                {
                    // A found item without a stored Id is replaced by a new item that keeps only
                    // the upper-cased key. Delete and Duplicate are then off because there is
                    // nothing stored to act on.
                    CleanUp();
                    _currentItem = new ItemBE();
                    _currentItem.KeyId = txtKeyId.Text.Trim().ToUpper();
                    buttonDelete.Sensitive = false;
                    buttonDuplicate.Sensitive = false;
                }

                // Keeps a copy of the key, description and five retail prices as they stand after
                // loading. Only these seven fields are copied into it.
                itemBeforeUpdate = new ItemBE();
                itemBeforeUpdate.KeyId = _currentItem.KeyId;
                itemBeforeUpdate.Description = _currentItem.Description;
                itemBeforeUpdate.RetailPrice1 = _currentItem.RetailPrice1;
                itemBeforeUpdate.RetailPrice2 = _currentItem.RetailPrice2;
                itemBeforeUpdate.RetailPrice3 = _currentItem.RetailPrice3;
                itemBeforeUpdate.RetailPrice4 = _currentItem.RetailPrice4;
                itemBeforeUpdate.RetailPrice5 = _currentItem.RetailPrice5;

                //Add the display settings to screen
                _itemDisplaySettings = new ItemDisplaySettings(_currentItem.KeyId);

                // The Get call reports whether display settings were found for the key. If none
                // exist, defaults are built from the short name or the description, depending on
                // the terminal setting.
                var configProvider = new ConfigProvider();
                if (configProvider.Get(_itemDisplaySettings))
                {
                    _itemSettings.SetDisplaySettings(_itemDisplaySettings);
                }
                else
                {
                    if ((RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc != null) && (IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription))
                    {
                        _itemSettings.SetDisplaySettings(typeof(ItemDisplaySettings), _currentItem.ShortName1);
                    }
                    else
                    {
                        _itemSettings.SetDisplaySettings(typeof(ItemDisplaySettings), _currentItem.Description);
                    }
                }

                // An item already marked as favourite shows the remove icon; any other item shows
                // the add icon.
                if (_currentItem.IsFavorite)
                {
                    _addToFavoritesButton.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite_remove.png");
                }
                else
                {
                    _addToFavoritesButton.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite.png");
                }

                // Clears the loading flag at the normal end of the queued delegate, matching the
                // early-return paths above.
                _isLoadingItem = false;
            });
        }

        /// <summary>
        /// Refreshes every item-dependent tab for the current item type. Each tab method below
        /// switches its own buttons and reloads its own list.
        /// </summary>
        private void SetIncrementalItemsFields()
        {
            AdjustRationTab();
            AdjustComplementTab();
            AdjustDosageTab();
            AdjustEcoTaxTab();
            AdjustCompositionTab();
        }

        /// <summary>
        /// Composition is loaded for every type except Service. The grid is changed only when the
        /// item has at least one component, so an empty list leaves it untouched here.
        /// </summary>
        private void AdjustCompositionTab()
        {
            if (_currentItem.ItemType != (int)ItemBE.ItemTypes.Service)
            {
                _listItemComposition = new ItemProvider().SelectAllItemComposition(_currentItem.KeyId);

                if (_listItemComposition.Count > 0)
                {
                    _listItemComposition = CalculateCostPrice(_listItemComposition);

                    dataGridItemComposition.ModifyList(_listItemComposition);
                }
            }
        }

        /// <summary>
        /// Sets each component's cost to its quantity times the purchase price of the item with the
        /// same key in the global item list, rounded to two places. A component missing from that
        /// list costs zero. The quantity is rounded only after the cost is computed, so the cost
        /// uses the full quantity. For example, quantity 0.3333 at price 3 gives cost 1.00 (0.9999
        /// rounded) and shows quantity 0.33. The same list is changed in place and returned.
        /// </summary>
        private List<ItemCompositionBE> CalculateCostPrice(List<ItemCompositionBE> itemComposition)
        {
            foreach (ItemCompositionBE item in itemComposition)
            {
                decimal itemPurchasePrice = GlobalVars.GlobalListItemBE.
                    Find(x => x.KeyId == item.CompositionKeyId)?.PurchasePrice ?? decimal.Zero;

                item.CostPrice = Math.Round((item.Quantity * itemPurchasePrice), 2);
                item.Quantity = Math.Round(item.Quantity, 2);
            }

            return itemComposition;
        }

        /// <summary>
        /// Rations can be edited for every item type except NormalProduction,
        /// NormalPurchaseProduction and Service. For those three the buttons are turned off and no
        /// rations are loaded.
        /// </summary>
        private void AdjustRationTab()
        {
            bool showFields = _currentItem.ItemType != (int)ItemBE.ItemTypes.NormalProduction
                              && _currentItem.ItemType !=
                              (int)ItemBE.ItemTypes.NormalPurchaseProduction
                              && _currentItem.ItemType != (int)ItemBE.ItemTypes.Service;

            btnAddRation.Sensitive = showFields;
            btnRemoveRation.Sensitive = showFields;

            if (showFields)
            {
                // A null result leaves the rations grid unchanged.
                _listItemRations = new ItemComplementProvider().GetAllComplements(_currentItem, false, ComplementType.Rations, false);
                if (_listItemRations != null)
                {
                    dataGridItemRations.ModifyList(_listItemRations);
                }
            }
        }

        /// <summary>
        /// Eco-tax editing is open to every type except Service. The list is reloaded by key, and a
        /// null result leaves the grid as it was.
        /// </summary>
        private void AdjustEcoTaxTab()
        {
            bool showFields = _currentItem.ItemType != (int)ItemBE.ItemTypes.Service;

            btnAddEcoTax.Sensitive = showFields;
            btnRemoveEcoTax.Sensitive = showFields;
            btnEditEcoTax.Sensitive = showFields;

            if (showFields)
            {
                _listItemEcoTax = new ItemComplementProvider().GetAll(_currentItem.KeyId, ComplementType.EcoTax);
                if (_listItemEcoTax != null)
                {
                    dataGridItemEcoTax.ModifyList(_listItemEcoTax);
                }
            }
        }

        /// <summary>
        /// Dosages follow the same rule as eco-tax: everything but Service can edit them, including
        /// creating a new dosage.
        /// </summary>
        private void AdjustDosageTab()
        {
            bool showFields = _currentItem.ItemType != (int)ItemBE.ItemTypes.Service;

            btnAddDosage.Sensitive = showFields;
            btnRemoveDosage.Sensitive = showFields;
            btnNewDosage.Sensitive = showFields;

            if (showFields)
            {
                _listItemDosages = new ItemComplementProvider().GetAllComplements(_currentItem, false, ComplementType.Dosages, false);
                if (_listItemDosages != null)
                {
                    dataGridItemDosages.ModifyList(_listItemDosages);
                }
            }
        }

        /// <summary>
        /// Complements are open to every type except Service. The show-complements toggle and the
        /// family and copy actions are switched together with add and remove.
        /// </summary>
        private void AdjustComplementTab()
        {
            bool showFields = _currentItem.ItemType != (int)ItemBE.ItemTypes.Service;

            btnAddComplement.Sensitive = showFields;
            btnAddFamily.Sensitive = showFields;
            btnCopyComplement.Sensitive = showFields;
            btnRemoveComplement.Sensitive = showFields;
            btnShowComplements.Sensitive = showFields;

            if (showFields)
            {
                _listItemComplements = new ItemComplementProvider().GetAllComplements(_currentItem, false, ComplementType.Complements, false);
                if (_listItemComplements != null)
                {
                    dataGridItemComplements.ModifyList(_listItemComplements);
                }
            }
        }

        #region Margin

        /// <summary>
        /// Recomputes the five percentage margins from the net purchase price box and each net sale
        /// price box, shown to two decimals.
        /// </summary>
        public void UpdateMargin()
        {
            try
            {
                txtPercentageMargin1.Text = GetPercentageMargin(txtPurchasePriceNoTax.Text, txtPrice1.Text).ToString("0.00");
                txtPercentageMargin2.Text = GetPercentageMargin(txtPurchasePriceNoTax.Text, txtPrice2.Text).ToString("0.00");
                txtPercentageMargin3.Text = GetPercentageMargin(txtPurchasePriceNoTax.Text, txtPrice3.Text).ToString("0.00");
                txtPercentageMargin4.Text = GetPercentageMargin(txtPurchasePriceNoTax.Text, txtPrice4.Text).ToString("0.00");
                txtPercentageMargin5.Text = GetPercentageMargin(txtPurchasePriceNoTax.Text, txtPrice5.Text).ToString("0.00");
            }
            catch (System.Exception)
            {
                txtPurchasePriceNoTax.Text = "0.00";
                txtPercentageMargin1.Text = "0.00";
                txtPercentageMargin2.Text = "0.00";
                txtPercentageMargin3.Text = "0.00";
                txtPercentageMargin4.Text = "0.00";
                txtPercentageMargin5.Text = "0.00";
            }
        }

        #endregion
    }
}
