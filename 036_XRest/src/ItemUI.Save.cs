/*
 * Validates the item form and saves it. A chain of checks runs first, and each one shows a
 * translated warning and returns. Form values are then copied into _currentItem: numeric text is
 * parsed, prices are converted to the base currency and rounded, and short names are cut to 20
 * characters. A unit of sale that doesn't exist yet is created midway, so the item's unit id can
 * be found by description. A few checks come after that point, and after data is copied from a
 * duplicate source. An item whose Id is above zero is updated and any other is inserted. The
 * GlobalVars item list and display settings are then refreshed, the form is cleared for the next
 * item, and the local item list is reloaded.
 */
#pragma warning disable 109

using System;
using System.Linq;
using System.Windows.Forms;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Data.Providers;

namespace XRest
{
	public partial class ItemUI : Gtk.Window
	{
		#region Methods
        #region Events

        /// <summary>
        /// Handles the save button; sender isn't read. Each rejection below shows a warning through
        /// MessageDG and returns. Any field already copied into _currentItem by then stays on it.
        /// </summary>
        protected void OnButtonSaveClicked(XDctrButtonWT sender)
        {
            // Offline mode ends the handler silently: no message, no save and no reload of the
            // local item list.
            if (GlobalVars.IsOffline)
            {
                return;
            }

            // This provider serves only the barcode ownership check further down.
            ItemBarcodeProvider itemBarcodeProvider = new ItemBarcodeProvider();

            // A blank key id is rejected first. The same message is used again when the prefixed
            // key grows past 25 characters.
            if (string.IsNullOrWhiteSpace(txtKeyId.Text))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4196));
                return;
            }

            // Rejects a blank description or one that is exactly one character long. Padded text
            // is caught by the trimmed check below: " a " has length 3 and passes here, but it
            // trims to 1 and is stopped there.
            if (string.IsNullOrWhiteSpace(txtDescription.Text) || txtDescription.Text.Length == 1)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(32345));
                return;
            }

            // An Active value of 0 or below counts as no group chosen, so the first tree entry
            // can't be saved as a group. The value that passes here becomes GroupId later.
            if (_tree.Active <= 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4198));
                return;
            }

            // Unlike the group tree, index 0 is a real tax here; only -1, meaning nothing
            // selected, is rejected. The same index later picks the entry from _taxList.
            if (cmbTax.Active < 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4199));
                return;
            }

            // Only empty unit text is refused. Text that matches no unit yet is accepted, because
            // the block further down creates that unit.
            if (cmbUnitOfSale.ActiveText == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4200));
                return;
            }

            if (string.IsNullOrEmpty(txtDescription.Text) || txtDescription.Text.Trim().Length < 2)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(39494));
                return;
            }



            // Barcode cleaning and the ownership check run only for non-blank text. A blank
            // barcode is stored trimmed, as an empty value.
            if (txtBarcode.Text.Trim() != "")
            {
                // Quote, acute accent, backtick and underscore all become hyphens, so AB'12_3
                // turns into AB-12-3. The cleaned text is written back to the box, so the barcode
                // that is stored is the one that was checked.
                txtBarcode.Text = txtBarcode.Text.Replace("'", "-").Replace("´", "-").Replace("`", "-").Replace("_", "-");

                ItemBE ib = itemBarcodeProvider.GetItemWithBarcode(txtBarcode.Text);

                if (ib != null)
                {
                    // A barcode already held by a different item stops the save, and the message
                    // names that item's key and description. Key ids are compared ignoring case,
                    // so the item's own barcode passes.
                    if (!ib.KeyId.ToUpper().Equals(txtKeyId.Text.ToUpper()))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4201) + "\n " + ib.KeyId + "  -  " + ib.Description);
                        return;
                    }
                }
            }

            ResetDuplicateItemChanges();

            bool unitExist = false;
            // The typed unit counts as existing only when a unit has exactly that name, as the
            // lookup below finds it; otherwise it is created.
            foreach (ItemUnitBE unit in _unitList)
            {
                if (unit.Description == cmbUnitOfSale.ActiveText)
                {
                    unitExist = true;
                }
            }

            if (!unitExist)
            {
                ItemUnitBE iu = new ItemUnitBE();

                if (_unitList.Count != 0)
                {
                    // The new id is one above the highest existing id, whatever the list order.
                    // Ids 1, 2 and 5 give 6, and an empty list starts at 1.
                    iu.Id = _unitList.OrderBy(o => o.Id).Last().Id + 1;
                }
                else
                {
                    iu.Id = 1;
                }
                iu.Description = cmbUnitOfSale.ActiveText;
                // The short name (three characters at most) is the unit's text as far as it goes.
                iu.ShortName = iu.Description.Length > 3 ? iu.Description.Substring(0, 3) : iu.Description;

                // The unit is stored with the insert flag before the remaining item checks run,
                // and before anything is written for the item itself.
                _unitControl.Save(iu, true);
                // Reloading refreshes both unit combos before selecting the new unit at its position
                // in the reloaded list.
                LoadUnits();
                LoadCapacityUnits();
                cmbUnitOfSale.Active = _unitList.FindIndex(o => o.Id == iu.Id);
            }

            // A null _currentItem means a fresh form. The Id of the item made here is what the
            // prefix rule and the later update-or-insert branch read.
            if (_currentItem == null)
                _currentItem = new ItemBE();

            // The ini prefix applies only to items not yet stored, meaning Id 0 or less. A stored
            // item keeps its typed key, trimmed and upper-cased, even if a prefix is configured.
            if (IniFile.ItemsPrefix.Trim() != "" && _currentItem.Id <= 0)
            {
                // Verificar se já existe o prefixo antes de o inserir.
                if (!txtKeyId.Text.Trim().ToUpper().StartsWith(IniFile.ItemsPrefix))
                {
                    // With prefix AB, a typed x1 gives ABX1. A key that already starts with the
                    // prefix, such as ABX1, is kept without a second prefix.
                    _currentItem.KeyId = IniFile.ItemsPrefix.Trim().ToUpper() + txtKeyId.Text.Trim().ToUpper();

                    // The 25-character cap is checked only on a key that has just been prefixed.
                    // The rejection reuses the empty-key message.
                    if (_currentItem.KeyId.Length > 25)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4196));
                        return;
                    }
                }
                else
                {
                    _currentItem.KeyId = txtKeyId.Text.Trim().ToUpper();
                }
            }
            else
            {
                _currentItem.KeyId = txtKeyId.Text.Trim().ToUpper();
            }

            _currentItem.Barcode = txtBarcode.Text.Trim();
            _currentItem.Description = txtDescription.Text.Trim();
            // ItemType stores the combo's index and is compared below with ItemType enum values
            // cast to int, so the combo rows must follow the enum order.
            _currentItem.ItemType = cmbItemType.Active;

            // When oldType is 3 or 8 and the new type is neither Complement nor ComplementScreen,
            // the change is refused if any NORMAL entry in the global complements list uses this
            // key. The type is put back to oldType before the warning is shown.
            if (this.oldType == 3 || this.oldType == 8)
            {
                if (_currentItem.ItemType != (int)ItemType.Complement && _currentItem.ItemType != (int)ItemType.ComplementScreen)
                {
                    if (GlobalVars.GlobalListItemsComplements.Exists(p => p.ComplementKeyId == _currentItem.KeyId && p.ComplementType == ComplementType.NORMAL))
                    {
                        _currentItem.ItemType = this.oldType;
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46336));
                        return;
                    }
                }
            }

            // These settings are stored as raw combo indexes and checkbox states, so their meaning
            // depends on the order of the combo rows.
            _currentItem.BarcodeType = cmbBarcodeType.Active;
            _currentItem.MinimumStockWarning = comboShowStockWarning.Active;
            _currentItem.NegativeStockPermission = comboAllowNegativeStock.Active;
            _currentItem.Discontinued = checkButtonDiscontinued.Active;
            _currentItem.RequiresQuantity = checkButtonRequiresQuantity.Active;
            _currentItem.QuantityFromBalance = checkButtonQuantityFromBalance.Active;

            // Any dosage or ration row forces ShowComplements on, whatever the toggle says;
            // otherwise the toggle decides. The button label is updated in both cases, so the form
            // shows which branch was taken.
            if (dataGridItemDosages.DocumentList.Count > 0 || dataGridItemRations.DocumentList.Count > 0)
            {
                _currentItem.ShowComplements = true;
                btnShowComplements.Label = Language.Translate(352) + " (ON)";
            }
            else
            {
                _currentItem.ShowComplements = btnShowComplements.ToggleValue;
                btnShowComplements.Label = Language.Translate(352) + " (OFF)";
            }

            _currentItem.ServiceTxAuto = chkServiceTax.Active;
            _currentItem.AskingPrice = checkButtonAskingPrice.Active;
            _currentItem.NotMinConsumption = chkNotMinConsumption.Active;
            _currentItem.IsSchedulerResource = chkIsResource.Active;
            _currentItem.Capacity = this.entryCapacity.GetDecimal();

            // Brazil fiscal settings are filled in before the item is saved. A false result ends
            // the save without a message from this method.
            if (GlobalVars.GlobalIsBrazil && !SaveBrazilFiscalSettings())
            {
                return;
            }

            // Copiar Menu aqui para que já fique Guardado com Save
            if (!string.IsNullOrEmpty(_duplicateSourceKeyId) && _currentItem.ItemType == (int)ItemType.Menu)
            {
                // The copies target _currentItem.KeyId, so they must come after the prefix has
                // been applied. A non-empty _duplicateSourceKeyId marks a form filled from another
                // item. A menu is copied only when the new item is of Menu type; complements and
                // compositions are copied for any type.
                _itemControl.CopyMenu(_duplicateSourceKeyId, _currentItem.KeyId);
            }

            // Copiar Complementos aqui para que já fique Guardado com Save
            if (!string.IsNullOrEmpty(_duplicateSourceKeyId))
            {
                _itemControl.CopyComplements(_duplicateSourceKeyId, _currentItem.KeyId);
            }

            // Copiar Composições aqui para que já fique Guardado com Save
            if (!string.IsNullOrEmpty(_duplicateSourceKeyId))
            {
                _itemControl.CopyCompositions(_duplicateSourceKeyId, _currentItem.KeyId);
            }

            // Each price level shares one try block. An empty box stores zero. Other text is
            // parsed, converted from the displayed currency to the base currency, and rounded to
            // the item decimal places with halves going away from zero, so 1.005 at 2 places
            // becomes 1.01 rather than 1.00. A parse failure in either box reports the level
            // number and returns.
            try
            {
                if (txtRetailPrice1.Text.Trim() == "")
                {
                    _currentItem.RetailPrice1 = decimal.Zero;
                }
                else
                {
                    _currentItem.RetailPrice1 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtRetailPrice1.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }

                if (txtPrice1.Text.Trim() == "")
                {
                    _currentItem.NetPrice1 = decimal.Zero;
                }
                else
                {
                    _currentItem.NetPrice1 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtPrice1.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }
            }
            catch (Exception)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4202) + " 1.");
                return;
            }

            // Levels 2 to 5 repeat the level 1 rule with their own boxes. The first bad value
            // stops the handler, so later levels are never parsed.
            try
            {
                if (txtRetailPrice2.Text.Trim() == "")
                {
                    _currentItem.RetailPrice2 = decimal.Zero;
                }
                else
                {
                    _currentItem.RetailPrice2 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtRetailPrice2.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }

                if (txtPrice2.Text.Trim() == "")
                {
                    _currentItem.NetPrice2 = decimal.Zero;
                }
                else
                {
                    _currentItem.NetPrice2 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtPrice2.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }
            }
            catch (Exception)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4202) + " 2.");
                return;
            }

            try
            {
                if (txtRetailPrice3.Text.Trim() == "")
                {
                    _currentItem.RetailPrice3 = decimal.Zero;
                }
                else
                {
                    _currentItem.RetailPrice3 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtRetailPrice3.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }

                if (txtPrice3.Text.Trim() == "")
                {
                    _currentItem.NetPrice3 = decimal.Zero;
                }
                else
                {
                    _currentItem.NetPrice3 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtPrice3.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }
            }
            catch (Exception)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4202) + " 3.");
                return;
            }

            try
            {
                if (txtRetailPrice4.Text.Trim() == "")
                {
                    _currentItem.RetailPrice4 = decimal.Zero;
                }
                else
                {
                    _currentItem.RetailPrice4 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtRetailPrice4.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }

                if (txtPrice4.Text.Trim() == "")
                {
                    _currentItem.NetPrice4 = decimal.Zero;
                }
                else
                {
                    _currentItem.NetPrice4 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtPrice4.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }
            }
            catch (Exception)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4202) + " 4.");
                return;
            }

            try
            {
                if (txtRetailPrice5.Text.Trim() == "")
                {
                    _currentItem.RetailPrice5 = decimal.Zero;
                }
                else
                {
                    _currentItem.RetailPrice5 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtRetailPrice5.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }

                if (txtPrice5.Text.Trim() == "")
                {
                    _currentItem.NetPrice5 = decimal.Zero;
                }
                else
                {
                    _currentItem.NetPrice5 = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtPrice5.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }
            }
            catch (Exception)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4202) + " 5.");
                return;
            }

            // Purchase prices with and without tax follow the same parse, convert and round rule.
            // An empty box gives zero here as well.
            try
            {
                if (txtPurchasePrice.Text.Trim() == "")
                {
                    _currentItem.PurchasePrice = decimal.Zero;
                }
                else
                {
                    _currentItem.PurchasePrice = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtPurchasePrice.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }

                if (txtPurchasePriceNoTax.Text.Trim() == "")
                {
                    _currentItem.PurchaseNetPrice = decimal.Zero;
                }
                else
                {
                    _currentItem.PurchaseNetPrice = Math.Round(GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(StringUtils.StringToDecimal(txtPurchasePriceNoTax.Text.Trim())), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                }
            }
            catch (Exception)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4202) + " 5.");
                return;
            }

            // GroupId takes the tree's Active value, which was already checked to be above zero.
            _currentItem.GroupId = _tree.Active;

            // Units are looked up by exact description, as the existence check above created any
            // that was missing. No capacity unit chosen (none was stored when the form opened)
            // leaves the item without one.
            if (_unitList.Count != 0)
            {
                _currentItem.UnitOfSale = _unitList.FirstOrDefault(a => a.Description == cmbUnitOfSale.ActiveText).Id;
                _currentItem.CapacityUnit = _unitList.FirstOrDefault(x => x.Description == cmbCapacityUnit.ActiveText)?.Id ?? 0;
            }

            // All five tax slots get the same tax: the _taxList entry at the chosen combo index.
            // The list order must therefore match the combo rows.
            _currentItem.Tax1 = _taxList[cmbTax.Active].Id;
            _currentItem.Tax2 = _taxList[cmbTax.Active].Id;
            _currentItem.Tax3 = _taxList[cmbTax.Active].Id;
            _currentItem.Tax4 = _taxList[cmbTax.Active].Id;
            _currentItem.Tax5 = _taxList[cmbTax.Active].Id;

            if (_currentItem.ItemType == (int)ItemType.TaxFreeSurety) //Caução
            {
                // if the tax is VAT the exemption code must be zero (valor 0 e codigo de isenção M99)
                XConfigTaxesBE taxe = new TaxCodeProvider().GetPrimaryTax(_currentItem.Tax1, GlobalVars.GlobalXConfigBE.RegionId);

                // The check reads only Tax1, which equals the other four slots because all of them
                // come from one combo. The title is translated but the message body is fixed text.
                if (taxe.Tax != 0.0m || taxe.ExemptionKeyId != "M99")
                {
                    MessageDG.ShowExclamation(this, Language.Translate(37797), "A taxa associada ao artigo do tipo 'Caução Tax Free' deverá ser isenta e ter o Motivos de Isenção M99.");
                    return;
                }
            }

            try
            {
                // Convert.ToInt32 throws on empty or non-integer text such as 2.5. The catch then
                // stores 0, so a blank print order is saved as 0.
                _currentItem.OrdersPrintingOrder = Convert.ToInt32(txtPrintOrder.Text);
            }
            catch (Exception)
            {
                _currentItem.OrdersPrintingOrder = 0;
            }

            try
            {
                int printerId = 0;

                // Text that fails TryParse leaves ProductionPrinter as it was. The range check
                // then keeps only 1 to 20: "25" or "0" gives 0, while "abc" keeps a previous
                // printer that was in range.
                if (int.TryParse(txtProductionPrinter.Text, out printerId))
                {
                    _currentItem.ProductionPrinter = printerId;
                }

                if (_currentItem.ProductionPrinter < 1 || _currentItem.ProductionPrinter > 20)
                {
                    _currentItem.ProductionPrinter = 0;
                }

            }
            catch (Exception)
            {
                _currentItem.ProductionPrinter = 0;
            }

            _currentItem.ReplacementReportsIncluded = chkReplacementItem.Active;
            // GroupOnKitchen is stored as the inverse of the checkbox, so a ticked box saves
            // false.
            _currentItem.GroupOnKitchen = !chkGroupOnOrders.Active;

            _currentItem.VisibleOnFamiX = comboVisibleOnFamiX.Active;
            _currentItem.VisibleOnAutoPLU = comboVisibleOnAutoPLU.Active;
            _currentItem.VisibleOnDelivery = comboVisibleOnDelivery.Active;
            // VisibleOnFamiN is a bool that is true only for the combo's first row. The
            // neighbouring visibility fields store the combo index itself.
            _currentItem.VisibleOnFamiN = comboVisibleOnFamiN.Active == 0;
            _currentItem.VisibleOnMobile = comboVisibleOnMobile.Active;
            _currentItem.AvailableOnline = comboVisibleOnOnlineShop.Active;
            _currentItem.OnDigitalMenu = comboVisibleOnDigitalMenu.Active;
            _currentItem.GroupOnOrders = checkButtonGroup.Active;
            _currentItem.GroupOnAccount = checkButtonGroupOnAccount.Active;
            _currentItem.LocalPrinting = chkPrintLocalPrinter.Active;

            _currentItem.FollowItem = chkFollowItem.Active;

            // Checkbuttons 1 to 20 map one-to-one onto Printer1 to Printer20, the same range the
            // production printer number is held to.
            _currentItem.Printer1 = checkbutton1.Active;
            _currentItem.Printer2 = checkbutton2.Active;
            _currentItem.Printer3 = checkbutton3.Active;
            _currentItem.Printer4 = checkbutton4.Active;
            _currentItem.Printer5 = checkbutton5.Active;
            _currentItem.Printer6 = checkbutton6.Active;
            _currentItem.Printer7 = checkbutton7.Active;
            _currentItem.Printer8 = checkbutton8.Active;
            _currentItem.Printer9 = checkbutton9.Active;
            _currentItem.Printer10 = checkbutton10.Active;
            _currentItem.Printer11 = checkbutton11.Active;
            _currentItem.Printer12 = checkbutton12.Active;
            _currentItem.Printer13 = checkbutton13.Active;
            _currentItem.Printer14 = checkbutton14.Active;
            _currentItem.Printer15 = checkbutton15.Active;
            _currentItem.Printer16 = checkbutton16.Active;
            _currentItem.Printer17 = checkbutton17.Active;
            _currentItem.Printer18 = checkbutton18.Active;
            _currentItem.Printer19 = checkbutton19.Active;
            _currentItem.Printer20 = checkbutton20.Active;

            SaveExtraFields(_currentItem);

            try
            {
                // Only whole numbers are accepted: 12.5 or an empty box throws, and 0 is stored.
                // The decimal fields below fall back to 0 the same way when StringToDecimal
                // throws.
                _currentItem.Calories = Convert.ToInt32(txtCalories.Text);
            }
            catch (Exception)
            {
                _currentItem.Calories = 0;
            }

            try
            {
                _currentItem.KerbWeight = StringUtils.StringToDecimal(txtKerbWeight.Text);
            }
            catch (Exception)
            {
                _currentItem.KerbWeight = 0;
            }

            try
            {
                // A result of -1 from GetIntiger is stored as 0, the same as a thrown exception.
                _currentItem.PLU = txtPLU.GetIntiger();

                if (_currentItem.PLU == -1)
                {
                    _currentItem.PLU = 0;
                }
            }
            catch (Exception)
            {
                _currentItem.PLU = 0;
            }

            try
            {
                _currentItem.Proteins = StringUtils.StringToDecimal(txtProteins.Text.Trim());
            }
            catch (Exception)
            {
                _currentItem.Proteins = 0;
            }

            try
            {
                _currentItem.Fats = StringUtils.StringToDecimal(txtFats.Text.Trim());
            }
            catch (Exception)
            {
                _currentItem.Fats = 0;
            }

            try
            {
                _currentItem.CarbonHydrates = StringUtils.StringToDecimal(txtCarbonHydrates.Text.Trim());
            }
            catch (Exception)
            {
                _currentItem.CarbonHydrates = 0;
            }

            try
            {
                _currentItem.PreparationTime = StringUtils.StringToDecimal(txtPreparationTime.Text.Trim());
            }
            catch (Exception)
            {
                _currentItem.PreparationTime = 0;
            }

            _currentItem.Image = txtImage.Text.Trim();
            _currentItem.Video = txtVideo.Text.Trim();
            _currentItem.ShortName1 = txtShortName1.Text;

            // A blank ShortName1 is taken from the trimmed description, cut to 20 characters, so
            // "Grilled chicken with rice" (25 characters) gives "Grilled chicken with". A typed
            // name is cut to 20 characters but not trimmed.
            if (string.IsNullOrWhiteSpace(_currentItem.ShortName1))
            {
                if (txtDescription.Text.Trim().Length > 20)
                {
                    _currentItem.ShortName1 = txtDescription.Text.Trim().Substring(0, 20);
                }
                else
                {
                    _currentItem.ShortName1 = txtDescription.Text.Trim();
                }
            }
            else if (_currentItem.ShortName1.Length > 20)
            {
                _currentItem.ShortName1 = _currentItem.ShortName1.Substring(0, 20);
            }

            // ShortName2 to ShortName5 are copied untrimmed and cut to 20 characters further down,
            // after the availability flags are set.
            _currentItem.ShortName2 = txtShortName2.Text;
            _currentItem.ShortName3 = txtShortName3.Text;
            _currentItem.ShortName4 = txtShortName4.Text;
            _currentItem.ShortName5 = txtShortName5.Text;

            // Availability is a bit mask with 1, 2 and 4 added per ticked box. Dine in plus online
            // shop stores 5, all three store 7, and no box stores 0.
            int intAvailability = 0;

            // Dine in
            if (checkBoxAvailability1.Active)
            {
                intAvailability++;
            }

            // Dine out
            if (checkBoxAvailability2.Active)
            {
                intAvailability += 2;
            }

            // online shop
            if (checkBoxAvailability3.Active)
            {
                intAvailability += 4;
            }

            _currentItem.RestrictedAvailability = intAvailability;
            _currentItem.ReplacementItem = txtReplacementItem.Text;

            if (_currentItem.ShortName2.Length > 20)
                _currentItem.ShortName2 = _currentItem.ShortName2.Substring(0, 20);
            if (_currentItem.ShortName3.Length > 20)
                _currentItem.ShortName3 = _currentItem.ShortName3.Substring(0, 20);
            if (_currentItem.ShortName4.Length > 20)
                _currentItem.ShortName4 = _currentItem.ShortName4.Substring(0, 20);
            if (_currentItem.ShortName5.Length > 20)
                _currentItem.ShortName5 = _currentItem.ShortName5.Substring(0, 20);

            // StockControl must be set before the bundle check below reads it.
            _currentItem.StockControl = chkStockControl.Active;
            _currentItem.StockType = comboStockType.Active;
            _currentItem.ExtraDescription = this.txtObs.Buffer.Text;

            // A stock-controlled COMPOSTO_BOM of BUNDLE kind is refused. CompositeType isn't
            // assigned in this method, so the check sees the value the item already carried.
            if (_currentItem.StockControl && _currentItem.ItemType == (int)ItemType.COMPOSTO_BOM && _currentItem.CompositeType == CompositeType.BUNDLE)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(40086));
                return;
            }

            try
            {
                // Stock text that can't be parsed is stored as 0 and doesn't stop the save.
                _currentItem.CurrentStock = StringUtils.StringToDecimal(txtStock.Text);
            }
            catch (Exception)
            {
                _currentItem.CurrentStock = 0;
            }

            try
            {
                // The production warehouse is stored as the combo index, not as a warehouse record
                // id.
                _currentItem.ProductionWarehouse = cmbWarehouses.Active;
            }
            catch (Exception)
            {
                _currentItem.ProductionWarehouse = 0;
            }

            try
            {
                // Commission and SaleComission hold the same parsed value, and a parse failure
                // zeroes both.
                _currentItem.Commission = StringUtils.StringToDecimal(txtSaleComission.Text.Trim());

                _currentItem.SaleComission = _currentItem.Commission;
            }
            catch (Exception)
            {
                _currentItem.SaleComission = 0.0m;
                _currentItem.Commission = 0.0m;
            }

            try
            {
                // MaxDiscount is read from txtMaxComission; text that can't be parsed gives 0.
                _currentItem.MaxDiscount = StringUtils.StringToDecimal(txtMaxComission.Text.Trim());
            }
            catch (Exception)
            {
                _currentItem.MaxDiscount = 0.0m;
            }

            // Only an empty box gives 0 here. Any other text is trimmed and converted directly.
            if (!string.IsNullOrEmpty(txtMaxQuantityFractionated.Text))
                _currentItem.MaxQuantityFractionated = Convert.ToInt32(txtMaxQuantityFractionated.Text.Trim());
            else
                _currentItem.MaxQuantityFractionated = 0;

            // Row 0 of the alternative tax combo means none. Row n maps to GlobalListTaxes[n - 1],
            // so row 3 gives the tax at index 2.
            if (cmbAlternativeTax.Active > 0)
            {
                var tax = GlobalVars.GlobalListTaxes[cmbAlternativeTax.Active - 1];
                _currentItem.AlternativeTaxId = tax.Id;
            }
            else
            {
                _currentItem.AlternativeTaxId = 0;
            }



            // Batch types use the same one-row offset, with row 0 meaning none. A type whose
            // MovementType is SAIDA needs stock control on the item, otherwise the save stops.
            if (_cmbBatch.Active > 0)
            {
                if (_batchList[_cmbBatch.Active - 1].MovementType == ItemMovementType.SAIDA && !_currentItem.StockControl)
                {
                    MessageDG.ShowExclamation(this, "", Language.Translate(39693));
                    return;
                }

                _currentItem.BatchType = _batchList[_cmbBatch.Active - 1];
            }
            else
            {
                _currentItem.BatchType = null;
            }

            // Serial number types follow the batch rule, with the same offset, the same SAIDA
            // condition and their own message.
            if (_cmbSerialNumber.Active > 0)
            {
                if (_serialTypeNumberList[_cmbSerialNumber.Active - 1].MovementType == ItemMovementType.SAIDA && !_currentItem.StockControl)
                {
                    MessageDG.ShowExclamation(this, "", Language.Translate(39694));
                    return;
                }

                _currentItem.SerialNumberType = _serialTypeNumberList[_cmbSerialNumber.Active - 1];
            }
            else
            {
                _currentItem.SerialNumberType = null;
            }

            try
            {
                // An Id above zero means a stored item, which is updated. Any other item goes to
                // the insert branch.
                if (_currentItem.Id > 0)
                {
                    // An item with a factsheet attachment may carry neither a batch type nor a
                    // serial number type.
                    if (_itemControl.IsFactsheetAttachment(_currentItem.KeyId))
                    {
                        if (_currentItem.BatchType != null)
                        {
                            MessageDG.ShowExclamation(this, Language.Translate(39590), Language.Translate(45530));
                            return;
                        }

                        if (_currentItem.SerialNumberType != null)
                        {
                            MessageDG.ShowExclamation(this, Language.Translate(39590), Language.Translate(45529));
                            return;
                        }
                    }

                    if (SolroMex.ClientCountryCode == 351 ||
                        SolroMex.ClientCountryCode == 244) // Portugal or Angola
                    {
                        // For an item already in use, a change of description or of type needs a
                        // yes. Answering no restores the stored value, and the save goes on with
                        // the remaining fields.
                        if (_itemControl.ItemInUse(_currentItem.KeyId))
                        {
                            ItemBE originalItem;

                            // The cached copy in the global dictionary is used first; the database
                            // is read only when the key isn't cached. A null result skips both
                            // questions.
                            if (!GlobalVars.GlobalDictionaryItems.TryGetValue(_currentItem.KeyId, out originalItem))
                            {
                                originalItem = _itemControl.Get(_currentItem.KeyId);
                            }


                            if (originalItem != null)
                            {
                                if (originalItem.Description != _currentItem.Description && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(43488)) == MessageDG.MessageResponse.No)
                                {
                                    _currentItem.Description = originalItem.Description;
                                }

                                if (originalItem.ItemType != _currentItem.ItemType && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(43489)) == MessageDG.MessageResponse.No)
                                {
                                    _currentItem.ItemType = originalItem.ItemType;
                                }
                            }


                        }
                    }

                    // The false argument selects the update path of DataOperationsManager.Save;
                    // the insert call below passes true.
                    DataOperationsManager.Save(_itemControl, _currentItem, false);

                    // Brazil tax data is saved through its own provider after the item row, in
                    // both branches, and only when TaxesBrazil is set.
                    if (SolroMex.ClientCountryCode == 55) // Brazil
                    {
                        // save brasil item fiscal
                        if (_currentItem.TaxesBrazil != null)
                        {
                            new ItemTaxesBrazilProvider().InsertOrUpdateTaxesBrazil(_currentItem.TaxesBrazil);
                        }
                    }

                    // When pizza items can be updated from this item, the user may open
                    // PizzaPriceUpdateUI. The dialog receives both the saved item and
                    // itemBeforeUpdate.
                    if (_itemControl.CanUpdatePizzaItems(_currentItem))
                    {
                        if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(20551)) == MessageDG.MessageResponse.Yes)
                        {
                            PizzaPriceUpdateUI dg = new PizzaPriceUpdateUI(this, _currentItem, itemBeforeUpdate);
                            dg.Run();
                        }
                    }

                    UpdateMenuItem(_currentItem);

                    // Only the first cached item whose key matches, ignoring case and surrounding
                    // spaces, is replaced with a clone, so the cache doesn't share the object the
                    // form holds. A key missing from the list leaves the list unchanged.
                    for (int i = 0; i < GlobalVars.GlobalListItemBE.Count; i++)
                    {
                        if (GlobalVars.GlobalListItemBE[i].KeyId.Trim().ToUpper() == _currentItem.KeyId.Trim().ToUpper())
                        {
                            GlobalVars.GlobalListItemBE[i] = _currentItem.Clone();
                            break;
                        }
                    }
                }
                else
                {
                    // A COMPOSTO_BOM item can't be created from this form; only items already
                    // stored reach the update path.
                    if (_currentItem.ItemType == (int)RalnoRa.Utils.ItemType.COMPOSTO_BOM)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43491));
                        return;
                    }

                    DataOperationsManager.Save(_itemControl, _currentItem, true);

                    if (SolroMex.ClientCountryCode == 55) // Brazil
                    {
                        // save brasil item fiscal
                        if (_currentItem.TaxesBrazil != null)
                        {
                            new ItemTaxesBrazilProvider().InsertOrUpdateTaxesBrazil(_currentItem.TaxesBrazil);
                        }
                    }
                }

                try
                {
                    // A failed stock update only warns. The item is already saved, and the handler
                    // goes on to the display settings and the reset.
                    UpdateStock(_currentItem.KeyId, txtWarningStock.GetDecimal(), txtRepositionStock.GetDecimal(), txtStockLocation.Text);
                }
                catch (Exception)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20529));
                }

                // gravar os settings alterados para este artigo
                if (_itemSettings != null && _itemSettings.SettingsHasChanged)
                {
                    // The display settings for the saved key copy every value from the editor's
                    // current display setting.
                    _itemDisplaySettings = new ItemDisplaySettings(_currentItem.KeyId) {
                        Text = _itemSettings.GetDisplaySetting().Text,
                        Font = _itemSettings.GetDisplaySetting().Font,
                        FontColor = _itemSettings.GetDisplaySetting().FontColor,
                        FontPosition = _itemSettings.GetDisplaySetting().FontPosition,
                        ImagePath = _itemSettings.GetDisplaySetting().ImagePath,
                        ImagePosition = _itemSettings.GetDisplaySetting().ImagePosition,
                        BackgroudImagePath = _itemSettings.GetDisplaySetting().BackgroudImagePath };

                    // A key already in the global dictionary is saved as an update and any other
                    // key as an insert. The dictionary gets a clone only when the provider's Save
                    // returns true, so a failed write leaves the cache as it was.
                    if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(_currentItem.KeyId))
                    {
                        if (new ConfigProvider().Save(_itemDisplaySettings, false))
                        {
                            GlobalVars.GlobalItemDisplaySettings[_currentItem.KeyId] = _itemDisplaySettings.Clone();
                        }
                    }
                    else if (new ConfigProvider().Save(_itemDisplaySettings, true))
                    {
                        GlobalVars.GlobalItemDisplaySettings.Add(_currentItem.KeyId, _itemDisplaySettings.Clone());
                    }
                }


                // Only a save that throws nothing reaches this reset. reloadFlag is raised, the
                // form is cleared, a fresh ItemBE replaces the saved one, and the key box gets the
                // next suggested key.
                reloadFlag = true;
                CleanUp();
                _currentItem = new ItemBE();
                txtKeyId.Text = _itemControl.GetNewSugestedKeyId();

                if (txtKeyId.CanFocus)
                {
                    txtKeyId.GrabFocus();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the save steps is logged and reported with a generic error.
                // The form keeps its data, so the user can try again.
                Log.Write(ex);
                MessageDG.ShowError(Constant.ApplicationName, Language.Translate(4203));
            }

            // The local list is reloaded after a success or a caught error. It is not reloaded
            // after any early return, including the returns inside the try block.
            ReloadLocalItemList();
        }

        #endregion
        #endregion
	}
}
