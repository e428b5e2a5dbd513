/*
 * Builds and drives the stock and Brazilian fiscal parts of the item editing window. The fiscal
 * part nests seven page boxes in a notebook that becomes a single "Fiscal" tab. Those pages are
 * then filled from a Brazilian tax list loaded once. The shipping section and the menu, pizza and
 * contract buttons each attach their own Changed handler to the item type combo and switch only
 * the widgets they touch. Stock text boxes are read from the stock provider for the terminal's
 * default warehouse and are read again whenever the recalculation dialog closes. The left and
 * right buttons step through the local item list, first trying the numeric neighbour of the typed
 * key and then falling back to list position with wrap-around.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Forms;
using XRest.UI_Forms.ColumnsSettings;

namespace XRest
{
    public partial class ItemUI : Window
    {
        /// <summary>
        /// Assigns the seven page VBoxes that the field builders pack into. For example,
        /// AddBRShippingFields packs into the "Outros" page and AddFiscalFieldsBrazil shows the
        /// identification page. Those calls would dereference null fields if they ran before this
        /// method.
        /// </summary>
        private void InitializeFiscalBrazilTab()
        {
            _vboxFiscalBrazilIdentificationTab = new VBox()
            {
                Spacing = 20
            };

            _vboxFiscalBrazilIcmsTab = new VBox()
            {
                Spacing = 20
            };

            _vboxFiscalBrazilPisCofinsTab = new VBox()
            {
                Spacing = 20
            };

            _vboxFiscalBrazilIssTab = new VBox()
            {
                Spacing = 20
            };

            _vboxFiscalBrazilIbsCbsTab = new VBox()
            {
                Spacing = 20
            };

            _vboxFiscalBrazilIsTab = new VBox()
            {
                Spacing = 20
            };

            _vboxFiscalBrazilOthersTab = new VBox()
            {
                Spacing = 20
            };

            // Each page VBox is wrapped in an HBox with expand and fill set, so the page takes the
            // full width of its tab.
            HBox identificationCountainerHbox = new HBox();
            identificationCountainerHbox.PackStart(_vboxFiscalBrazilIdentificationTab, true, true, 0);

            HBox icmsCountainerHbox = new HBox();
            icmsCountainerHbox.PackStart(_vboxFiscalBrazilIcmsTab, true, true, 0);

            HBox pisCofinsCountainerHbox = new HBox();
            pisCofinsCountainerHbox.PackStart(_vboxFiscalBrazilPisCofinsTab, true, true, 0);

            HBox issCountainerHbox = new HBox();
            issCountainerHbox.PackStart(_vboxFiscalBrazilIssTab, true, true, 0);

            HBox ibsCbsCountainerHbox = new HBox();
            ibsCbsCountainerHbox.PackStart(_vboxFiscalBrazilIbsCbsTab, true, true, 0);

            HBox isCountainerHbox = new HBox();
            isCountainerHbox.PackStart(_vboxFiscalBrazilIsTab, true, true, 0);

            HBox othersCountainerHbox = new HBox();
            othersCountainerHbox.PackStart(_vboxFiscalBrazilOthersTab, true, true, 0);

            // The order of the AddNewTab calls fixes the order of the tabs. The whole nested
            // notebook is then added to notebook4 as one tab.
            var notebookBrazil = new NotebookXD();
            notebookBrazil.AddNewTab("Identificação", null, identificationCountainerHbox);
            notebookBrazil.AddNewTab("ICMS", null, icmsCountainerHbox);
            notebookBrazil.AddNewTab("PIS/COFINS", null, pisCofinsCountainerHbox);
            notebookBrazil.AddNewTab("ISS", null, issCountainerHbox);
            notebookBrazil.AddNewTab("IBS/CBS", null, ibsCbsCountainerHbox);
            notebookBrazil.AddNewTab("IS", null, isCountainerHbox);
            notebookBrazil.AddNewTab("Outros", null, othersCountainerHbox);

            notebook4.AddNewTab("Fiscal", null, notebookBrazil);
        }

        /// <summary>
        /// A blank key does nothing. A key that is not in the global item dictionary shows an
        /// information message. Only a known key loads the extra descriptions of type Item and
        /// passes them to the translation editor.
        /// </summary>
        private void BtTranslations_Clicked(XDctrButtonWT button)
        {
            if (!string.IsNullOrWhiteSpace(txtKeyId.Text))
            {
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(txtKeyId.Text))
                {
                    var descriptionVM = new ItemDescriptionViewModel();
                    descriptionVM.Load(txtKeyId.Text, ExtraDescriptionType.Item);
                    new ItemDescriptionUI(descriptionVM);
                }
                else
                    MessageDispatcher.Show(Language.Translate(40680), Constant.ApplicationName, MessageButton.OK, MessageImage.Information);
            }
        }

        /// <summary>
        /// Fills the four stock text boxes for the default warehouse configured for this terminal.
        /// If stock control is on and any attribute of the item controls stock, the rows for every
        /// warehouse and attribute are loaded and grouped by warehouse. The available quantity is
        /// then summed over the default warehouse's group. The minimum quantity, restock quantity
        /// and location are taken from that group's first row. Example: the default warehouse has
        /// rows for attribute A with 5 and attribute B with 3, so txtStock shows 8.000. Without
        /// such attributes, a single row is read with Get.
        /// </summary>
        private void GetAndRaiseStockProperties()
        {
            if (_currentItem.StockControl)
            {
                ItemStock itemStock = null;
                if (_currentItem != null && _currentItem.AttributeInfo != null && _currentItem.AttributeInfo.Attributes != null && _currentItem.AttributeInfo.Attributes.Count(x => x.StockControl) > 0)
                {
                    List<ItemStock> stockList = _stockControl.GetAllForWareHouseAndAttributes(_currentItem.KeyId);

                    // Rows with an empty attribute code are left out of the grouping. Only
                    // per-attribute rows therefore take part in the sum.
                    Dictionary<int, List<ItemStock>> stockDictionary = new Dictionary<int, List<ItemStock>>();

                    foreach (ItemStock itemStockItem in stockList)
                    {
                        if (!String.IsNullOrEmpty(itemStockItem.AttributeCode))
                        {
                            if (!stockDictionary.ContainsKey(itemStockItem.WarehouseId))
                                stockDictionary.Add(itemStockItem.WarehouseId, new List<ItemStock>());
                            stockDictionary[itemStockItem.WarehouseId].Add(itemStockItem);
                        }
                    }

                    // If the default warehouse has no attribute rows, itemStock stays null and the
                    // zero branch below fills the boxes.
                    if (stockDictionary != null && stockDictionary.Count > 0 && stockDictionary.ContainsKey(RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId))
                    {
                        itemStock = new ItemStock();
                        itemStock.AvailableQuantity = stockDictionary[RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId].Sum(x => x.AvailableQuantity);
                        itemStock.MinimumQuantity = stockDictionary[RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId][0].MinimumQuantity;
                        itemStock.RestockQuantity = stockDictionary[RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId][0].RestockQuantity;
                        itemStock.WarehouseLocation = stockDictionary[RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId][0].WarehouseLocation;
                    }
                }
                else
                    itemStock = _stockControl.Get(_currentItem.KeyId, RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId);

                if (itemStock != null)
                {
                    // N3 gives three decimals with group separators in the current culture. For
                    // example, 1234.5 becomes "1,234.500" under en-US.
                    txtStock.Text = itemStock.AvailableQuantity.ToString("N3");
                    txtWarningStock.Text = itemStock.MinimumQuantity.ToString("N3");
                    txtRepositionStock.Text = itemStock.RestockQuantity.ToString("N3");
                    txtStockLocation.Text = itemStock.WarehouseLocation;
                }
                else
                {
                    // Stock control is on but no stock row was found, so zeros are shown. When
                    // stock control is off, the boxes are blanked instead.
                    txtStock.Text = 0m.ToString("N3");
                    txtWarningStock.Text = 0m.ToString("N3");
                    txtRepositionStock.Text = 0m.ToString("N3");
                    txtStockLocation.Text = "";
                }
            }
            else
            {
                txtStock.Text = "";
                txtWarningStock.Text = "";
                txtRepositionStock.Text = "";
                txtStockLocation.Text = "";
            }
        }

        /// <summary>
        /// Runs only for an item that has a key. The button is disabled while the modal
        /// recalculation dialog is open, so a second dialog cannot be started from it.
        /// </summary>
        private void OnButtonRecalculateStockClicked(object sender, EventArgs args)
        {
            if (_currentItem != null && !string.IsNullOrEmpty(_currentItem.KeyId))
            {
                buttonRecalculateItemStock.Sensitive = false;

                ItemInventoryRecalculateUI itemInventoryRecalculateUI = new ItemInventoryRecalculateUI(this, _currentItem)
                {
                    Modal = true,
                    TransientFor = (Window)this
                };
                // This runs however the dialog is closed. It re-reads the stock boxes from the
                // provider, enables the button again and sets reloadFlag.
                itemInventoryRecalculateUI.Destroyed += delegate
                {
                    GetAndRaiseStockProperties();
                    buttonRecalculateItemStock.Sensitive = true;
                    reloadFlag = true;
                };
                itemInventoryRecalculateUI.ShowAll();
            }
        }

        /// <summary>
        /// Active index 2 clears and disables the warning and restock boxes. Any other index
        /// enables them again and reloads both values for the current item through
        /// GetCurrentStockInfo. The warehouse location output is not put in any box.
        /// </summary>
        private void OnComboShowStockWarningChanged(object sender, EventArgs e)
        {
            if (comboShowStockWarning.Active == 2)
            {
                txtWarningStock.Text = "";
                txtWarningStock.Sensitive = false;
                txtRepositionStock.Text = "";
                txtRepositionStock.Sensitive = false;
            }
            else
            {
                txtWarningStock.Sensitive = true;
                txtRepositionStock.Sensitive = true;
                if (_currentItem != null)
                {
                    decimal minStockInDef;
                    decimal maxStockInDef;
                    string warehouseLocationInDef;

                    GetCurrentStockInfo(_currentItem.KeyId, out minStockInDef, out maxStockInDef, out warehouseLocationInDef);
                    txtWarningStock.Text = minStockInDef.ToString("N3");
                    txtRepositionStock.Text = maxStockInDef.ToString("N3");
                    // The return skips the zero defaults below, which apply only when there is no
                    // current item.
                    return;
                }
                txtWarningStock.Text = 0m.ToString("N3");
                txtRepositionStock.Text = 0m.ToString("N3");
            }
        }

        /// <summary>
        /// On a SQLite database the per-warehouse view is not offered, and only an exclamation
        /// message is shown.
        /// </summary>
        private void OnButtonStockByWarehouseClicked(object sender, EventArgs args)
        {
            if (IniFile.DbType == DatabaseType.SQLite)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43454));
                return;
            }

            if (_currentItem == null)
            {
                return;
            }

            ItemStockProvider itemStockProvider = new ItemStockProvider();
            List<ItemStock> itemStockList = itemStockProvider.GetAllForWareHouseAndAttributes(_currentItem.KeyId);
            // A null list shows an error, an empty list shows an information message, and any rows
            // open an 800x600 grid. The grid's columns include the attribute columns of this item.
            if (itemStockList == null)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(40332));
            }
            else if (itemStockList.Count == 0)
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(40333));
            }
            else
            {
                List<XRest.XDctrGridViewColumn.Settings> getColumnsWithAttributes = ItemStockColumnsSettings.GetColumnsWithAttributes(_currentItem);
                QuickListSearchUI<ItemStock> quickListSearchUI = new QuickListSearchUI<ItemStock>(this, itemStockList, QuickSearchTypes.StockWarehouse, 800, 600, getColumnsWithAttributes, null);
                quickListSearchUI.GetSelectedItem();
            }
        }

        private void OnChkStockControlToggled(object sender, EventArgs e)
        {
            // The whole box of stock options follows the check box, so its inner widgets are
            // disabled together when stock control is off.
            hboxStockOptions.Sensitive = chkStockControl.Active;
        }

        /// <summary>
        /// Uses the text typed in the key box rather than _currentItem, so the lookup matches
        /// whatever key is currently entered. The null, empty and filled cases are handled like the
        /// per-warehouse view.
        /// </summary>
        private void OnButtonStockMovementsClicked(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtKeyId.Text))
            {
                return;
            }

            ItemStockProvider itemStockProvider = new ItemStockProvider();
            List<DocumentBodyBE> documentBodyList = itemStockProvider.GetBodiesStockMovements(txtKeyId.Text);
            if (documentBodyList == null)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(40332));
            }
            else if (documentBodyList.Count == 0)
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(40333));
            }
            else
            {
                QuickListSearchUI<DocumentBodyBE> quickListSearchUI = new QuickListSearchUI<DocumentBodyBE>(this, documentBodyList, QuickSearchTypes.StockMovements, 800, 600, null, null);
                quickListSearchUI.GetSelectedItem();
            }
        }

        /// <summary>
        /// Copies the toggle state to ShowComplements on the current item and adds "(ON)" or
        /// "(OFF)" to the translated label. With no current item, neither the item nor the label
        /// changes.
        /// </summary>
        protected void OnButtonShowComplementsClicked(ButtonXD button)
        {
            if (_currentItem != null)
            {
                _currentItem.ShowComplements = button.ToggleValue;
                if (button.ToggleValue)
                {
                    button.Label = Language.Translate(352) + " (ON)";
                }
                else
                {
                    button.Label = Language.Translate(352) + " (OFF)";
                }
            }
        }

        /// <summary>
        /// Opens the group editor as a modal window over this one. Nothing from it is read back
        /// here.
        /// </summary>
        private void OnButtonNewGroupClicked(XDctrButtonWT button)
        {
            ItemGroupUI itemGroupUI = new ItemGroupUI(this);
            itemGroupUI.TransientFor = (Window)this;
            itemGroupUI.Modal = true;
            itemGroupUI.ShowAll();
        }

        /// <summary>
        /// The trimmed barcode text is passed to the provider, and the box is overwritten with
        /// whatever value comes back.
        /// </summary>
        protected void OnButtonGenEAN13Clicked(XDctrButtonWT button)
        {
            ItemBarcodeProvider itemBarcodeProvider = new ItemBarcodeProvider();
            txtBarcode.Text = itemBarcodeProvider.GetEAN13Barcode(txtBarcode.Text.Trim());
        }

        /// <summary>
        /// Moves to the previous item. For a positive numeric key, it looks for the key one lower,
        /// and only if that number is still above zero. Otherwise it finds the current key without
        /// regard to case and steps back one position. It wraps to the last entry when the key is
        /// first in the list or not found. Example: keys "10", "12", "15" with "12" typed: "11" is
        /// missing, "12" is at index 1, so index 0 ("10") loads. With "10" typed, index 0 wraps to
        /// index 2.
        /// </summary>
        protected void HandlerLeftSwitch(XDctrButtonWT button)
        {
            try
            {
                int num = -1;
                if (!string.IsNullOrEmpty(txtKeyId.Text) && StringUtils.StringToIntIgnoreErrors(txtKeyId.Text, 0) > 0)
                {
                    int searchCode = StringUtils.StringToIntIgnoreErrors(txtKeyId.Text, 0) - 1;
                    if (searchCode > 0)
                    {
                        // The match compares strings exactly. A key such as "07" parses to 7, but
                        // its neighbour "6" is only found if it is stored as "6".
                        num = _localItemList.FindIndex((ItemBE o) => o.KeyId == searchCode.ToString());
                    }
                }

                if (num < 0)
                {
                    num = _localItemList.FindIndex((ItemBE x) => string.Equals(x.KeyId, txtKeyId.Text, StringComparison.InvariantCultureIgnoreCase));
                    // num <= 0 covers both a key that was not found (-1) and a key in the first
                    // position.
                    if (num <= 0)
                    {
                        num = _localItemList.Count - 1;
                    }
                    else
                    {
                        num--;
                    }
                }

                // When the list is empty, Count - 1 gives -1, so PopulateItem is not called.
                if (num >= 0)
                {
                    PopulateItem(num);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Moves to the next item in the same way, using the numeric key plus one without a lower
        /// bound check. The positional fallback compares upper-cased keys. A key that is not found
        /// goes to index 0, and the last entry wraps to index 0. num is never negative when
        /// PopulateItem is reached, and any exception is written to the log.
        /// </summary>
        protected void HandlerRightSwitch(XDctrButtonWT button)
        {
            try
            {
                int num = -1;
                if (!string.IsNullOrEmpty(txtKeyId.Text) && StringUtils.StringToIntIgnoreErrors(txtKeyId.Text, 0) > 0)
                {
                    int searchCode = StringUtils.StringToIntIgnoreErrors(txtKeyId.Text, 0) + 1;
                    num = _localItemList.FindIndex((ItemBE o) => o.KeyId == searchCode.ToString());
                }

                if (num < 0)
                {
                    num = _localItemList.FindIndex((ItemBE x) => x.KeyId.ToUpper() == txtKeyId.Text.ToUpper());
                    if (num < 0)
                    {
                        num = 0;
                    }
                    else if (num < _localItemList.Count - 1)
                    {
                        num++;
                    }
                    else
                    {
                        num = 0;
                    }
                }

                PopulateItem(num);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Builds the batch traceability DataTable for the current item and shows it in a 1024x768
        /// report viewer.
        /// </summary>
        private void OnButtonItemBatchStockTraceabilityClicked(XDctrButtonWT sender)
        {
            if (_currentItem != null)
            {
                DataTable dataTable = new ItemBatchProvider(false).ItemBatchTraceabilityReport(_currentItem.KeyId);
                ReportViewUI reportViewUI = new ReportViewUI(this, Language.Translate(39629), dataTable, 1024, 768);
                // Each entry joins a translated header, a field name and an alignment with commas.
                // The array order is the order of the columns.
                string[] columnsProperties = new string[]
                {
                    Language.Translate(10412)+",DocumentIdentifier,left",
                    Language.Translate(39596)+",ItemKeyId,left",
                    Language.Translate(39625)+",ItemDescription,left",
                    Language.Translate(39597)+",ItemBatchKeyId,left",
                    Language.Translate(39598)+",AttributeCode,left",
                    Language.Translate(39599)+",BatchTypeDescription,left",
                    Language.Translate(32191)+",WarehouseDescription,left",
                    Language.Translate(32185)+",StockDate,left",
                    Language.Translate(32189)+",StockFlow,left",
                    Language.Translate(37147)+",StockBehavior,left",
                    Language.Translate(32198)+",EntityKeyId,left",
                    Language.Translate(32199)+",EntityDescription,left",
                    Language.Translate(32200)+",Terminal,left"
                };
                reportViewUI.SetColumnsProperties(columnsProperties);
            }
        }

        /// <summary>
        /// Same flow as the batch report, with the serial number provider. This column list adds
        /// serial description and three identifier columns, and puts the warehouse later.
        /// </summary>
        private void OnButtonItemSerialStockTraceabilityClicked(XDctrButtonWT sender)
        {
            if (_currentItem != null)
            {
                DataTable dataTable = new ItemSerialNumberProvider().ItemSerialNumberTraceabilityReport(_currentItem.KeyId);
                ReportViewUI reportViewUI = new ReportViewUI(this, Language.Translate(39624), dataTable, 1024, 768);
                string[] columnsProperties = new string[]
                {
                    Language.Translate(10412)+",DocumentIdentifier,left",
                    Language.Translate(39596)+",ItemKeyId,left",
                    Language.Translate(39625)+",ItemDescription,left",
                    Language.Translate(39598)+",AttributeCode,left",
                    Language.Translate(39622)+",SerialNumberDescription,left",
                    Language.Translate(39597)+",BatchKeyId,left",
                    Language.Translate(39529)+",BatchTypeDescription,left",
                    Language.Translate(39619)+",Identifier1,left",
                    Language.Translate(39620)+",Identifier2,left",
                    Language.Translate(39621)+",Identifier3,left",
                    Language.Translate(32185)+",StockDate,left",
                    Language.Translate(32189)+",StockFlow,left",
                    Language.Translate(37147)+",StockBehavior,left",
                    Language.Translate(32191)+",WarehouseDescription,left",
                    Language.Translate(32198)+",EntityKeyId,left",
                    Language.Translate(32199)+",EntityDescription,left",
                    Language.Translate(32200)+",Terminal,left"
                };
                reportViewUI.SetColumnsProperties(columnsProperties);
            }
        }

        /// <summary>
        /// Creates the menu button and an ItemProvider on a clone of the current database. Both are
        /// captured by the click handler and reused on every click. A click with a key verifies
        /// that the key exists before opening the menu configuration dialog. A key that does not
        /// exist shows an information message on parentWindow. Exceptions are logged.
        /// </summary>
        private void AddButtonMenu()
        {
            var db = Db.CurrentDatabase.Clone();
            ItemProvider prov = new ItemProvider(db);
            var btnMenu = new XDctrButtonWT();
            btnMenu.Text = Language.Translate(4187);
            btnMenu.Clicked += delegate (XDctrButtonWT sender) {
                try {
                    if (!string.IsNullOrEmpty(txtKeyId.Text)) {
                        if (prov.VerifyItemKeyId(txtKeyId.Text)) {
                            // The dialog is created with DestroyWithParent and is not kept in a
                            // variable.
                            MenuConfigDG menuConfigDG = new MenuConfigDG(txtKeyId.Text, Language.Translate(1041), this, DialogFlags.DestroyWithParent);

                        } else {
                            MessageDG.ShowInfo(parentWindow, Constant.ApplicationName, Language.Translate(11001));
                        }
                    }
                } catch (Exception ex) {
                    Log.Write(ex);
                }
            };

            // This handler is added to cmbItemType.Changed, which the pizza, contract and freight
            // setups also subscribe to. Each handler only shows or hides its own widgets. The menu
            // type packs the button; the two other listed types take it out and enable
            // chkFollowItem.
            cmbItemType.Changed += delegate (object sender, EventArgs e) {
                // Matching compares ActiveText with translated strings, so the combo entries must
                // carry the same translations.
                if (((ComboBoxXD)sender).ActiveText.Equals(Language.Translate(4194))) {
                    hbox5.PackEnd(btnMenu);
                    btnMenu.Show();
                } else if (((ComboBoxXD)sender).ActiveText.Equals(Language.Translate(4193)) || ((ComboBoxXD)sender).ActiveText.Equals(Language.Translate(14075))) {
                    hbox5.Remove(btnMenu);
                    chkFollowItem.Sensitive = true;
                } else {
                    hbox5.Remove(btnMenu);
                    // For all other types, the follow-item check box is cleared as well as
                    // disabled.
                    chkFollowItem.Active = false;
                    chkFollowItem.Sensitive = false;
                }

            };
        }

        /// <summary>
        /// Same pattern as the menu button. Clicking is refused unless the running program is
        /// XDRest or XBarMobile. A click with a verified key opens the modal pizza configuration.
        /// </summary>
        private void AddButtonPizza()
        {
            var db = Db.CurrentDatabase.Clone();
            ItemProvider prov = new ItemProvider(db);
            var btnPizza = new XDctrButtonWT();
            btnPizza.Text = "Pizza";
            btnPizza.Clicked += (XDctrButtonWT sender) => {
                if ((SolroMex.XDProgram != XDProg.XDRest) && (SolroMex.XDProgram != XDProg.XBarMobile)) {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14124));
                    return;
                }
                if (!string.IsNullOrEmpty(txtKeyId.Text)) {
                    if (prov.VerifyItemKeyId(txtKeyId.Text)) {
                        new XConfigPizzaUI(this, txtKeyId.Text) { Modal = true }.Show();
                    } else {
                        MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(11001));

                    }
                }
            };
            cmbItemType.Changed += delegate (object sender, EventArgs e) {
                // This handler compares against the literal "Pizza" rather than a translated
                // string.
                if (((ComboBoxXD)sender).ActiveText.Equals("Pizza")) {
                    hbox5.PackEnd(btnPizza);
                    btnPizza.Show();
                } else {
                    hbox5.Remove(btnPizza);
                }
            };
        }

        /// <summary>
        /// Loads the full Brazilian tax list into _fiscalTaxesBrazilList once, before any builder
        /// runs. The call order sets the packing order where builders share a page. The shipping
        /// builder comes last, and its Changed handler refers to frames created by the earlier
        /// builders.
        /// </summary>
        private void AddFiscalFieldsBrazil()
        {
            _fiscalTaxesBrazilList = _fiscalTaxesBrazilProvider.GetAll();

            AddNcmFields();
            AddCestFields();
            AddCfopFields();
            AddIcmsFields();
            AddBenefCodeFields();
            AddIcmsRelatedFields();
            AddPisFields();
            AddCofinsFields();
            AddISSFields();
            AddIbsCbsFields();
            AddIsFields();
            AddBRShippingFields(); 

            // Only the identification page gets ShowAll here.
            _vboxFiscalBrazilIdentificationTab.ShowAll();
        }

        /// <summary>
        /// Builds the freight mode frame on the "Outros" page. The three radio buttons share one
        /// group, and "Por conta do emitente" is selected by default. On load, the frame is enabled
        /// only when the item type equals translated text 14428. On load, only the freight box
        /// depends on the item type. The other fiscal frames change only when the combo changes.
        /// Any exception is logged with a "[BR]" prefix.
        /// </summary>
        private void AddBRShippingFields()
        {
            try
            {
                modFreteHBox = new HBox();

                Frame frameModFrete = new Frame("Frete");
                Label lbModFrete = new Label("Modalidade do Frete:");
                radioModFrete0 = new RadioButton(null, "Por conta do emitente");
                // Passing the previous button joins the new one to the same group, so only one of
                // the three can be active at a time.
                radioModFrete1 = new RadioButton(radioModFrete0, "Por conta do destinatário");
                radioModFrete2 = new RadioButton(radioModFrete1, "Por conta de terceiros");

                labelNcmTableExpiration = new Label();

                HBox containerHBox = new HBox();
                radioModFrete0.Active = true;

                labelNcmTableExpiration.Xalign = 0;
                labelNcmTableExpiration.SetPadding(3, 0);

                containerHBox.PackStart(lbModFrete, false, false, 3);
                containerHBox.PackStart(radioModFrete0, false, false, 3);
                containerHBox.PackStart(radioModFrete1, false, false, 3);
                containerHBox.PackStart(radioModFrete2, false, false, 3);

                VBox holderVBox = new VBox();
                holderVBox.PackStart(containerHBox, false, false, 5);

                frameModFrete.Add(holderVBox);
                frameModFrete.WidthRequest = BrazilFiscalFrameWidth;
                modFreteHBox.PackStart(frameModFrete, false, false, 0);

                _vboxFiscalBrazilOthersTab.PackStart(modFreteHBox, false, false, 0);
                if (cmbItemType.ActiveText.Equals(Language.Translate(14428)))
                {
                    modFreteHBox.Sensitive = true;
                }
                else
                {
                    modFreteHBox.Sensitive = false;
                }

                // For the 14428 type, this enables freight and the ICMS frame but disables the
                // ICMS combo and the benefit code, NCM, CEST, PIS and COFINS frames. Any other
                // type enables all of them again.
                cmbItemType.Changed += delegate (object sender, EventArgs e)
                {
                    if (cmbItemType.ActiveText.Equals(Language.Translate(14428)))
                    {
                        modFreteHBox.Sensitive = true;
                        frameBenefCode.Sensitive = false;
                        frameIcms.Sensitive = true;
                        cmbICMS.Sensitive = false;
                        frameNCM.Sensitive = false;
                        frameCest.Sensitive = false;
                        framePis.Sensitive = false;
                        frameCofins.Sensitive = false;
                    }
                    else
                    {
                        modFreteHBox.Sensitive = false;
                        frameBenefCode.Sensitive = true;
                        frameIcms.Sensitive = true;
                        cmbICMS.Sensitive = true;
                        frameNCM.Sensitive = true;
                        frameCest.Sensitive = true;
                        framePis.Sensitive = true;
                        frameCofins.Sensitive = true;
                    }
                };
            }
            catch (Exception ex)
            {
                Log.Write("[BR]: Erro ao carregar campos de portes. ERRO: " + ex);
            }
        }

        /// <summary>
        /// Same pattern as the pizza button. The click is refused unless the ItemContract license
        /// module is active. The button is packed only for type 39985 and only while that module is
        /// active.
        /// </summary>
        private void AddButtonItemContract()
        {
            var db = Db.CurrentDatabase.Clone();
            ItemProvider prov = new ItemProvider(db);
            var btnContract = new XDctrButtonWT();
            btnContract.Text = "Contrato";
            btnContract.Clicked += (XDctrButtonWT sender) => {
                if (!SolroMex.IsModuleActive(LicenseModules.ItemContract)) {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43455));
                    return;
                }

                if (!string.IsNullOrEmpty(txtKeyId.Text))
                {
                    // If the current item has no key yet, the typed key is trimmed and upper-cased
                    // before the dialog gets the item. For example, " ab12 " becomes "AB12".
                    if (_currentItem.KeyId == null)
                    {
                        _currentItem.KeyId = txtKeyId.Text.Trim().ToUpper();
                    }
                    new XConfigItemContractUI(this, _currentItem) { Modal = true }.Show();
                }
            };
            cmbItemType.Changed += delegate (object sender, EventArgs e) {
                if (((ComboBoxXD)sender).ActiveText.Equals(Language.Translate(39985)) && SolroMex.IsModuleActive(LicenseModules.ItemContract))
                {
                    hbox5.PackEnd(btnContract);
                    btnContract.Show();
                }
                else
                {
                    hbox5.Remove(btnContract);
                }
            };
        }
    }
}
