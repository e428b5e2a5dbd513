/*
 * Edits price rows for one item, one row per combination of its price-asking attribute values,
 * inside an OK/Cancel form. The constructor loads the attributes and the item's existing attribute
 * prices into a list of dynamic dictionaries. The grid widget shows that list, and Apply and
 * Remove change it in place. Six net entries and six tax-included entries are kept in step through
 * the item's primary tax rate, and RaiseProperties writes the fields back to the widgets.
 * Selecting a grid row switches to edit mode and New returns to add mode. GetItemAttributePrices
 * builds the result from fields only, so it does not depend on the widgets still existing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using SkinUtilsUI = XRest.SkinUtilsUI;
using Mono.Data.Sqlite;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using ViewUtils = RalnoRa.Utils.ViewUtils;
using GlobalVars = RalnoRa.Utils.GlobalVars;
using Newtonsoft.Json;
using System.Dynamic;
using Calculate = RalnoRa.Utils.Calculate;

namespace XRest
{
    /// <summary>
    /// Dialog that edits the attribute price table of one item. State moves from the entry widgets
    /// into the price fields and then into _priceConfigs. It flows back out through RaiseProperties
    /// and the grid.
    /// </summary>
    public class ItemAttributePriceRulesWizard : CommonFormUI
    {

        /// <summary>
        /// Item being edited. Its tax code is used for the tax rate, its attributes fill the
        /// combos, and its attribute prices fill the initial rows.
        /// </summary>
        private ItemBE _item;

        /// <summary>
        /// True while the form is adding a new row. False after a grid row is activated, which
        /// makes Apply replace that row instead of appending.
        /// </summary>
        private bool _isNew = true;

        /// <summary>
        /// Row currently loaded for editing, held by reference so Apply and Remove can find it in
        /// _priceConfigs. It is null in add mode.
        /// </summary>
        private ExpandoObject _selectedPriceConfig;

        /// <summary>
        /// Tells whether stored Price1..PurchasePrice values are tax-included (true) or net
        /// (false). This class only ever assigns true, so the tax-included branches are the ones
        /// taken.
        /// </summary>
        private bool _taxIncludedPrices = true;

        /// <summary>
        /// Rate from the item's primary tax, used for every net/tax-included conversion in the
        /// form. It stays 0 when no primary tax is found.
        /// </summary>
        private decimal _currentItemTax = 0;

        /// <summary>
        /// Net values of the five sale prices and the purchase price. They mirror the net entry row
        /// and are rewritten into it by RaiseProperties.
        /// </summary>
        private decimal _netPrice1;
        private decimal _netPrice2;
        private decimal _netPrice3;
        private decimal _netPrice4;
        private decimal _netPrice5;
        private decimal _purchaseNetPrice;
        
        /// <summary>
        /// Tax-included counterparts of the net fields above. They mirror the second entry row.
        /// </summary>
        private decimal _taxIncludedPrice1;
        private decimal _taxIncludedPrice2;
        private decimal _taxIncludedPrice3;
        private decimal _taxIncludedPrice4;
        private decimal _taxIncludedPrice5;
        private decimal _purchaseTaxIncludedPrice;

        /// <summary>
        /// Clones of the item's attributes that ask for a price. Each has a placeholder value at
        /// index 0, and SelectedValueId records the current combo choice.
        /// </summary>
        private List<ItemAttribute> _itemAttributes;
        /// <summary>
        /// Rows of the table. Each dictionary holds Price1..Price5, PurchasePrice,
        /// ItemAttributesKey and one key per attribute name holding the chosen display value or
        /// null. The same list is handed to the grid.
        /// </summary>
        private List<ExpandoObject> _priceConfigs;
        /// <summary>
        /// Attribute/value pairs collected by the last Apply call.
        /// </summary>
        private List<ItemAttributeElement> _itemAttributesResult = null;

        /// <summary>
        /// Net price entries. Each is named with a string containing "NetPrice", which
        /// Keyboard_OnEnterKeyPress uses to tell them from the tax-included row.
        /// </summary>
        private EntryXD _txtNetPrice1;
        private EntryXD _txtNetPrice2;
        private EntryXD _txtNetPrice3;
        private EntryXD _txtNetPrice4;
        private EntryXD _txtNetPrice5;
        private EntryXD _txtPurchaseNetPrice;
        
        /// <summary>
        /// Tax-included price entries. They are given no Name, so they fall into the non-net branch
        /// of Keyboard_OnEnterKeyPress.
        /// </summary>
        private EntryXD _txtTaxIncludedPrice1;
        private EntryXD _txtTaxIncludedPrice2;
        private EntryXD _txtTaxIncludedPrice3;
        private EntryXD _txtTaxIncludedPrice4;
        private EntryXD _txtTaxIncludedPrice5;
        private EntryXD _txtPurchaseTaxIncludedPrice;

        /// <summary>
        /// Grid listing _priceConfigs. Activating one of its rows loads that row into the editors.
        /// </summary>
        private ItemAttributePricesGridWidget _grid;

        /// <summary>
        /// Row of attribute combos. Each combo is named by its attribute Id so it can be found
        /// again with WidgetUtil.GetElementByName.
        /// </summary>
        private HBox _hboxAttribute;

        public ItemAttributePriceRulesWizard(Window parent, ItemBE item) : base(parent, 800, 600, Language.Translate(39712), Language.Translate(39712))
        {
            _item = item;

            _itemAttributes = new List<ItemAttribute>();
            _priceConfigs = new List<ExpandoObject>();

            // The provider works on a clone of the current database connection. It is used only
            // for the primary-tax lookup that follows.
            var taxCodeProvider = new TaxCodeProvider(Db.CurrentDatabase.Clone());

            var selectedTax = taxCodeProvider.GetPrimaryTax(_item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
            if (selectedTax != null)
            {
                _currentItemTax = selectedTax.Tax;
            }

            // Only attributes flagged AskPrice take part. With none, no combos are built and every
            // row has only price and key columns.
            if (_item.AttributeInfo.HasAttributes)
            {
                foreach(var itemAttribute in _item.AttributeInfo.Attributes)
                {
                    if (itemAttribute.AskPrice)
                    {
                        // The clone receives a placeholder as its first value. This makes combo
                        // index 0 mean "no value chosen" and shifts real values to index 1 onward.
                        // The placeholder is created without an Id.
                        var cloneItemAttribute = itemAttribute.Clone();
                        cloneItemAttribute.Values.Insert(0, new ItemAttributeValue { Value = Language.Translate(39655) });
                        _itemAttributes.Add(cloneItemAttribute);
                    }
                }
            }

            if (_item.AttributeInfo.AttributePriceInfo.HasPrices)
            {
                foreach(var attributePrice in _item.AttributeInfo.AttributePriceInfo.Prices)
                {
                    // ExpandoObject is used through IDictionary so that keys can be attribute
                    // names known only at runtime. The grid reads these dynamic rows.
                    IDictionary<string, object> priceConfig = new ExpandoObject();
                    List<ItemAttributeElement> itemAttributeElements = ItemAttributeElement.FromKey(attributePrice.AttributesKey);

                    // Stored prices are taken as tax-included, which matches _taxIncludedPrices
                    // being true.
                    priceConfig.Add("Price1", attributePrice.Price1.TaxIncludedPrice);
                    priceConfig.Add("Price2", attributePrice.Price2.TaxIncludedPrice);
                    priceConfig.Add("Price3", attributePrice.Price3.TaxIncludedPrice);
                    priceConfig.Add("Price4", attributePrice.Price4.TaxIncludedPrice);
                    priceConfig.Add("Price5", attributePrice.Price5.TaxIncludedPrice);
                    priceConfig.Add("PurchasePrice", attributePrice.PurchasePrice.TaxIncludedPrice);
                    priceConfig.Add("ItemAttributesKey", attributePrice.AttributesKey);

                    // Fills one column per attribute. A matching element writes the value's
                    // display text, and a non-matching one adds null only if the key is absent, so
                    // a later match overwrites an earlier null. Example: attributes Size and Color
                    // with key elements [Color=Red] give Size=null and Color=Red. The ContainsKey
                    // checks avoid a duplicate-key exception from Add when several elements are
                    // visited. An empty key adds no attribute columns at all.
                    foreach (var configAttribute in _itemAttributes)
                    {
                        foreach (var itemAttributeElement in itemAttributeElements)
                        {
                            if (itemAttributeElement.AttributeName.Equals(configAttribute.Name))
                            {
                                // The value is looked up by Id in the cloned list. If it is not
                                // found, the column keeps whatever it already had, or stays
                                // missing.
                                var itemAttributeValue = configAttribute.Values.FirstOrDefault(x => x.Id == itemAttributeElement.ItemAttributeValueId);

                                if (itemAttributeValue != null)
                                {
                                    if (!priceConfig.ContainsKey(configAttribute.Name))
                                    {
                                        priceConfig.Add(configAttribute.Name, itemAttributeValue.Value);
                                    }
                                    else
                                    {
                                        priceConfig[configAttribute.Name] = itemAttributeValue.Value;
                                    }
                                }
                            }
                            else
                            {
                                if (!priceConfig.ContainsKey(configAttribute.Name))
                                {
                                    priceConfig.Add(configAttribute.Name, null);
                                }
                            }
                        }
                    }

                    _priceConfigs.Add((ExpandoObject)priceConfig);
                }
            }

            // Order matters here. MyBuild creates the combos and entries, and RaiseProperties
            // writes into them, so it must run after MyBuild.
            Initialize(FormType.OkCancelForm, true);

            MyBuild();

            RaiseProperties();
        }

        /// <summary>
        /// Builds the layout from top to bottom: the attribute combos, a header row of price
        /// labels, the net row, the tax-included row, the action buttons, and the grid, which takes
        /// all remaining space.
        /// </summary>
        private void MyBuild()
        {
            var mainForm = new VBox();

            _hboxAttribute = new HBox();

            foreach (ItemAttribute itemAttribute in _itemAttributes)
            {
                var label = new Label(itemAttribute.Name) { Xalign = 0, WidthRequest = ViewUtils.scale(150) };
                SkinUtilsUI.Font.SetLabelFont(label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                // Combo items follow the order of itemAttribute.Values. Because of that, a combo
                // index is also an index into Values, and CmbAttribute_Changed relies on this.
                var combo = new ComboBox(itemAttribute.Values.Select(x => x.Value).ToArray());
                // The attribute Id is stored as the combo name. CmbAttribute_Changed parses it
                // back, and RaiseProperties and _grid_RowActivated use it to find the combo.
                combo.Name = itemAttribute.Id.ToString();
                combo.Active = 0;
                combo.WidthRequest = ViewUtils.scale(150);
                combo.Changed += CmbAttribute_Changed;

                var vbox = new VBox();
                vbox.PackStart(label, false, false, 5);
                vbox.PackStart(combo, false, false, 5);
                _hboxAttribute.PackStart(vbox, false, false, 5);
            }

            mainForm.PackStart(_hboxAttribute, false, false, 5);

            var lblBasePrice = new Label(Language.Translate(33608)) { Xalign = 0, WidthRequest = ViewUtils.scale(100) };
            var lblTaxIncludedPrice = new Label(Language.Translate(33609)) { Xalign = 0, WidthRequest = ViewUtils.scale(100) };
            // These labels head the six price columns. The blank Fixed in the header row lines
            // them up above the entries, past the row-title labels.
            var lblSalePrice = new Label(Language.Translate(33613)) { WidthRequest = ViewUtils.scale(100), Xalign = 0 };
            var lblChainPrice = new Label(Language.Translate(33614)) { WidthRequest = ViewUtils.scale(100), Xalign = 0 };
            var lblEspecialPrice = new Label(Language.Translate(33615)) { WidthRequest = ViewUtils.scale(100), Xalign = 0 };
            var lblItemPrice = new Label(Language.Translate(33616)) { WidthRequest = ViewUtils.scale(100), Xalign = 0 };
            var lblAtacPrice = new Label(Language.Translate(33617)) { WidthRequest = ViewUtils.scale(100), Xalign = 0 };
            var lblPurchasePrice = new Label(Language.Translate(33612)) { WidthRequest = ViewUtils.scale(100), Xalign = 0 };

            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblBasePrice, lblTaxIncludedPrice, lblSalePrice, lblChainPrice, lblEspecialPrice, lblItemPrice, lblAtacPrice, lblPurchasePrice }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            // All six net entries share the same two handlers. Every handler reads the whole row,
            // so it makes no difference which entry raised the event.
            _txtNetPrice1 = new EntryXD();
            _txtNetPrice1.Name = "_txtNetPrice1";
            _txtNetPrice1.Format = EntryXD.FormatType.Decimal;
            _txtNetPrice1.HasFrame = true;
            _txtNetPrice1.WidthRequest = ViewUtils.scale(100);
            _txtNetPrice1.FocusOutEvent += _txtNetPrice_FocusOutEvent;
            _txtNetPrice1.KeyReleaseEvent += _txtNetPrice_KeyReleaseEvent;

            _txtNetPrice2 = new EntryXD();
            _txtNetPrice2.Name = "_txtNetPrice2";
            _txtNetPrice2.Format = EntryXD.FormatType.Decimal;
            _txtNetPrice2.HasFrame = true;
            _txtNetPrice2.WidthRequest = ViewUtils.scale(100);
            _txtNetPrice2.FocusOutEvent += _txtNetPrice_FocusOutEvent;
            _txtNetPrice2.KeyReleaseEvent += _txtNetPrice_KeyReleaseEvent;

            _txtNetPrice3 = new EntryXD();
            _txtNetPrice3.Name = "_txtNetPrice3";
            _txtNetPrice3.Format = EntryXD.FormatType.Decimal;
            _txtNetPrice3.HasFrame = true;
            _txtNetPrice3.WidthRequest = ViewUtils.scale(100);
            _txtNetPrice3.FocusOutEvent += _txtNetPrice_FocusOutEvent;
            _txtNetPrice3.KeyReleaseEvent += _txtNetPrice_KeyReleaseEvent;

            _txtNetPrice4 = new EntryXD();
            _txtNetPrice4.Name = "_txtNetPrice4";
            _txtNetPrice4.Format = EntryXD.FormatType.Decimal;
            _txtNetPrice4.HasFrame = true;
            _txtNetPrice4.WidthRequest = ViewUtils.scale(100);
            _txtNetPrice4.FocusOutEvent += _txtNetPrice_FocusOutEvent;
            _txtNetPrice4.KeyReleaseEvent += _txtNetPrice_KeyReleaseEvent;

            _txtNetPrice5 = new EntryXD();
            _txtNetPrice5.Name = "_txtNetPrice5";
            _txtNetPrice5.Format = EntryXD.FormatType.Decimal;
            _txtNetPrice5.HasFrame = true;
            _txtNetPrice5.WidthRequest = ViewUtils.scale(100);
            _txtNetPrice5.FocusOutEvent += _txtNetPrice_FocusOutEvent;
            _txtNetPrice5.KeyReleaseEvent += _txtNetPrice_KeyReleaseEvent;

            _txtPurchaseNetPrice = new EntryXD();
            _txtPurchaseNetPrice.Name = "_txtPurchaseNetPrice";
            _txtPurchaseNetPrice.Format = EntryXD.FormatType.Decimal;
            _txtPurchaseNetPrice.HasFrame = true;
            _txtPurchaseNetPrice.WidthRequest = ViewUtils.scale(100);
            _txtPurchaseNetPrice.FocusOutEvent += _txtNetPrice_FocusOutEvent;
            _txtPurchaseNetPrice.KeyReleaseEvent += _txtNetPrice_KeyReleaseEvent;

            // The tax-included entries use the mirror handlers, which recalculate the net row from
            // these values.
            _txtTaxIncludedPrice1 = new EntryXD();
            _txtTaxIncludedPrice1.Format = EntryXD.FormatType.Decimal;
            _txtTaxIncludedPrice1.HasFrame = true;
            _txtTaxIncludedPrice1.WidthRequest = ViewUtils.scale(100);
            _txtTaxIncludedPrice1.FocusOutEvent += _txtTaxIncludedPrice_FocusOutEvent;
            _txtTaxIncludedPrice1.KeyReleaseEvent += _txtTaxIncludedPrice_KeyReleaseEvent;

            _txtTaxIncludedPrice2 = new EntryXD();
            _txtTaxIncludedPrice2.Format = EntryXD.FormatType.Decimal;
            _txtTaxIncludedPrice2.HasFrame = true;
            _txtTaxIncludedPrice2.WidthRequest = ViewUtils.scale(100);
            _txtTaxIncludedPrice2.FocusOutEvent += _txtTaxIncludedPrice_FocusOutEvent;
            _txtTaxIncludedPrice2.KeyReleaseEvent += _txtTaxIncludedPrice_KeyReleaseEvent;

            _txtTaxIncludedPrice3 = new EntryXD();
            _txtTaxIncludedPrice3.Format = EntryXD.FormatType.Decimal;
            _txtTaxIncludedPrice3.HasFrame = true;
            _txtTaxIncludedPrice3.WidthRequest = ViewUtils.scale(100);
            _txtTaxIncludedPrice3.FocusOutEvent += _txtTaxIncludedPrice_FocusOutEvent;
            _txtTaxIncludedPrice3.KeyReleaseEvent += _txtTaxIncludedPrice_KeyReleaseEvent;

            _txtTaxIncludedPrice4 = new EntryXD();
            _txtTaxIncludedPrice4.Format = EntryXD.FormatType.Decimal;
            _txtTaxIncludedPrice4.HasFrame = true;
            _txtTaxIncludedPrice4.WidthRequest = ViewUtils.scale(100);
            _txtTaxIncludedPrice4.FocusOutEvent += _txtTaxIncludedPrice_FocusOutEvent;
            _txtTaxIncludedPrice4.KeyReleaseEvent += _txtTaxIncludedPrice_KeyReleaseEvent;

            _txtTaxIncludedPrice5 = new EntryXD();
            _txtTaxIncludedPrice5.Format = EntryXD.FormatType.Decimal;
            _txtTaxIncludedPrice5.HasFrame = true;
            _txtTaxIncludedPrice5.WidthRequest = ViewUtils.scale(100);
            _txtTaxIncludedPrice5.FocusOutEvent += _txtTaxIncludedPrice_FocusOutEvent;
            _txtTaxIncludedPrice5.KeyReleaseEvent += _txtTaxIncludedPrice_KeyReleaseEvent;

            _txtPurchaseTaxIncludedPrice = new EntryXD();
            _txtPurchaseTaxIncludedPrice.Format = EntryXD.FormatType.Decimal;
            _txtPurchaseTaxIncludedPrice.HasFrame = true;
            _txtPurchaseTaxIncludedPrice.WidthRequest = ViewUtils.scale(100);
            _txtPurchaseTaxIncludedPrice.FocusOutEvent += _txtTaxIncludedPrice_FocusOutEvent;
            _txtPurchaseTaxIncludedPrice.KeyReleaseEvent += _txtTaxIncludedPrice_KeyReleaseEvent;

            var hbox = new HBox();
            // The placeholder matches the 100-unit width of the row-title labels below, so each
            // header sits above its entry.
            hbox.PackStart(new Fixed { WidthRequest = ViewUtils.scale(100) }, false, false, 5);
            hbox.PackStart(lblSalePrice, false, false, 5);
            hbox.PackStart(lblChainPrice, false, false, 5);
            hbox.PackStart(lblEspecialPrice, false, false, 5);
            hbox.PackStart(lblItemPrice, false, false, 5);
            hbox.PackStart(lblAtacPrice, false, false, 5);
            hbox.PackStart(lblPurchasePrice, false, false, 5);

            mainForm.PackStart(hbox, false, false, 5);

            hbox = new HBox();
            hbox.PackStart(lblBasePrice, false, false, 5);
            hbox.PackStart(_txtNetPrice1, false, false, 5);
            hbox.PackStart(_txtNetPrice2, false, false, 5);
            hbox.PackStart(_txtNetPrice3, false, false, 5);
            hbox.PackStart(_txtNetPrice4, false, false, 5);
            hbox.PackStart(_txtNetPrice5, false, false, 5);
            hbox.PackStart(_txtPurchaseNetPrice, false, false, 5);

            mainForm.PackStart(hbox, false, false, 5);

            hbox = new HBox();
            hbox.PackStart(lblTaxIncludedPrice, false, false, 5);
            hbox.PackStart(_txtTaxIncludedPrice1, false, false, 5);
            hbox.PackStart(_txtTaxIncludedPrice2, false, false, 5);
            hbox.PackStart(_txtTaxIncludedPrice3, false, false, 5);
            hbox.PackStart(_txtTaxIncludedPrice4, false, false, 5);
            hbox.PackStart(_txtTaxIncludedPrice5, false, false, 5);
            hbox.PackStart(_txtPurchaseTaxIncludedPrice, false, false, 5);

            mainForm.PackStart(hbox, false, false, 5);

            var applyButton = new XDctrButtonWT();
            applyButton.Text = Language.Translate(20112);
            applyButton.Clicked += ApplyButton_Clicked;

            var cleanbutton = new XDctrButtonWT();
            cleanbutton.Text = Language.Translate(30);
            cleanbutton.Clicked += Cleanbutton_Clicked;

            var deleteButton = new XDctrButtonWT();
            deleteButton.Text = Language.Translate(12103);
            deleteButton.Clicked += DeleteButton_Clicked;

            var hboxButtonBar = new HBox();
            // PackEnd places the first-packed widget at the far right. On screen the order is
            // therefore apply, clean, delete from left to right.
            hboxButtonBar.PackEnd(deleteButton, false, false, 5);
            hboxButtonBar.PackEnd(cleanbutton, false, false, 5);
            hboxButtonBar.PackEnd(applyButton, false, false, 5);

            mainForm.PackStart(hboxButtonBar, false, false, 5);

            // The grid gets the same _priceConfigs list and tax rate. Later changes are pushed to
            // it through RaiseGridProperties.
            _grid = new ItemAttributePricesGridWidget(_itemAttributes, _priceConfigs, _currentItemTax);
            _grid.RowActivated += _grid_RowActivated;

            mainForm.PackStart(_grid, true, true, 5);

            Content.Add(mainForm);

            base.ShowAll();
        }

        /// <summary>
        /// Deletes the row loaded from the grid. It does nothing when no row is selected.
        /// </summary>
        private void DeleteButton_Clicked(XDctrButtonWT button)
        {
            Remove();
        }

        /// <summary>
        /// Loads the activated row into the editors and switches to edit mode. Indexes at or beyond
        /// the list size are ignored.
        /// </summary>
        private void _grid_RowActivated(int line, TreeViewColumn column)
        {
            if (_priceConfigs.Count > line)
            {
                _selectedPriceConfig = _priceConfigs[line];

                _isNew = false;

                IDictionary<string, object> priceInfo = _selectedPriceConfig;

                // Stored prices are read according to the storage mode, and the other set is
                // derived with the item's tax rate. The unboxing casts need the dictionary to hold
                // boxed decimals, which both the constructor and Apply store.
                if (_taxIncludedPrices)
                {
                    _taxIncludedPrice1 = (decimal)priceInfo["Price1"];
                    _taxIncludedPrice2 = (decimal)priceInfo["Price2"];
                    _taxIncludedPrice3 = (decimal)priceInfo["Price3"];
                    _taxIncludedPrice4 = (decimal)priceInfo["Price4"];
                    _taxIncludedPrice5 = (decimal)priceInfo["Price5"];
                    _purchaseTaxIncludedPrice = (decimal)priceInfo["PurchasePrice"];

                    _netPrice1 = Calculate.CalculateNetPrice(_taxIncludedPrice1, _currentItemTax);
                    _netPrice2 = Calculate.CalculateNetPrice(_taxIncludedPrice2, _currentItemTax);
                    _netPrice3 = Calculate.CalculateNetPrice(_taxIncludedPrice3, _currentItemTax);
                    _netPrice4 = Calculate.CalculateNetPrice(_taxIncludedPrice4, _currentItemTax);
                    _netPrice5 = Calculate.CalculateNetPrice(_taxIncludedPrice5, _currentItemTax);
                    _purchaseNetPrice = Calculate.CalculateNetPrice(_purchaseTaxIncludedPrice, _currentItemTax);
                }
                else
                {
                    _netPrice1 = (decimal)priceInfo["Price1"];
                    _netPrice2 = (decimal)priceInfo["Price2"];
                    _netPrice3 = (decimal)priceInfo["Price3"];
                    _netPrice4 = (decimal)priceInfo["Price4"];
                    _netPrice5 = (decimal)priceInfo["Price5"];
                    _purchaseNetPrice = (decimal)priceInfo["PurchasePrice"];

                    _taxIncludedPrice1 = Calculate.CalculateTaxIncludedPrice(_netPrice1, _currentItemTax);
                    _taxIncludedPrice2 = Calculate.CalculateTaxIncludedPrice(_netPrice2, _currentItemTax);
                    _taxIncludedPrice3 = Calculate.CalculateTaxIncludedPrice(_netPrice3, _currentItemTax);
                    _taxIncludedPrice4 = Calculate.CalculateTaxIncludedPrice(_netPrice4, _currentItemTax);
                    _taxIncludedPrice5 = Calculate.CalculateTaxIncludedPrice(_netPrice5, _currentItemTax);
                    _purchaseTaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(_purchaseNetPrice, _currentItemTax);
                }

                // All selections are cleared first, so an attribute not named in the row's key
                // ends up on the placeholder.
                foreach (ItemAttribute itemAttribute in _itemAttributes)
                {
                    itemAttribute.SelectedValueId = 0;
                }

                if (priceInfo.ContainsKey("ItemAttributesKey"))
                {
                    string key = (string)priceInfo["ItemAttributesKey"];

                    if (!string.IsNullOrEmpty(key))
                    {
                        List<ItemAttributeElement> itemAttributeElements = ItemAttributeElement.FromKey(key);

                        foreach (var itemAttributeElement in itemAttributeElements)
                        {
                            // Here the match is by attribute Id, while the constructor matched by
                            // name. Elements for attributes that do not ask for a price are
                            // skipped.
                            ItemAttribute itemAttribute = _itemAttributes.FirstOrDefault(x => x.Id == itemAttributeElement.ItemAttributeId);

                            if (itemAttribute != null)
                            {
                                ComboBox cbo = (ComboBox)WidgetUtil.GetElementByName(_hboxAttribute, itemAttribute.Id.ToString());
                                // Setting Active can raise CmbAttribute_Changed, which writes its
                                // own SelectedValueId. The assignment on the next line comes
                                // afterwards, so the id from the key is the one kept.
                                cbo.Active = itemAttributeElement.ItemAttributeValueId;
                                itemAttribute.SelectedValueId = itemAttributeElement.ItemAttributeValueId;
                            }
                        }
                    }
                }

                // RaiseProperties recalculates each combo position from SelectedValueId and
                // refreshes all twelve entries.
                RaiseProperties();
            }
        }

        /// <summary>
        /// Stores the value id at the chosen index for the combo's attribute. The attribute is
        /// found by parsing the combo name. An Active of -1 or an index past the values list
        /// changes nothing. A name that does not parse leaves the id at 0, which matches no
        /// attribute unless one has Id 0.
        /// </summary>
        private void CmbAttribute_Changed(object sender, EventArgs e)
        {
            int itemAttributeId = 0;
            int active = (sender as ComboBox).Active;
            int.TryParse((sender as ComboBox).Name, out itemAttributeId);

            foreach(var itemAtrribute in _itemAttributes)
            {
                if (itemAtrribute.Id == itemAttributeId && active >= 0 && active < itemAtrribute.Values.Count)
                {
                    itemAtrribute.SelectedValueId = itemAtrribute.Values[active].Id;
                }
            }
        }

        private void _txtNetPrice_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Recalculation happens only for the two key codes checked here. Other keys leave the
            // fields untouched until focus leaves the entry.
            if ((int)args.Event.Key == 65293 || (int)args.Event.Key == 65421)
            {
                _netPrice1 = _txtNetPrice1.GetDecimal();
                _netPrice2 = _txtNetPrice2.GetDecimal();
                _netPrice3 = _txtNetPrice3.GetDecimal();
                _netPrice4 = _txtNetPrice4.GetDecimal();
                _netPrice5 = _txtNetPrice5.GetDecimal();
                _purchaseNetPrice = _txtPurchaseNetPrice.GetDecimal();

                CalculateTaxIncludedPrices();
            }
        }

        /// <summary>
        /// When focus leaves a net entry, the whole net row is read and the tax-included row is
        /// recalculated. An edit therefore sticks even without pressing a key.
        /// </summary>
        private void _txtNetPrice_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            _netPrice1 = _txtNetPrice1.GetDecimal();
            _netPrice2 = _txtNetPrice2.GetDecimal();
            _netPrice3 = _txtNetPrice3.GetDecimal();
            _netPrice4 = _txtNetPrice4.GetDecimal();
            _netPrice5 = _txtNetPrice5.GetDecimal();
            _purchaseNetPrice = _txtPurchaseNetPrice.GetDecimal();

            CalculateTaxIncludedPrices();
        }

        /// <summary>
        /// Mirror of the net key handler: reads the tax-included row and derives the net prices.
        /// </summary>
        private void _txtTaxIncludedPrice_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if ((int)args.Event.Key == 65293 || (int)args.Event.Key == 65421)
            {
                _taxIncludedPrice1 = _txtTaxIncludedPrice1.GetDecimal();
                _taxIncludedPrice2 = _txtTaxIncludedPrice2.GetDecimal();
                _taxIncludedPrice3 = _txtTaxIncludedPrice3.GetDecimal();
                _taxIncludedPrice4 = _txtTaxIncludedPrice4.GetDecimal();
                _taxIncludedPrice5 = _txtTaxIncludedPrice5.GetDecimal();
                _purchaseTaxIncludedPrice = _txtPurchaseTaxIncludedPrice.GetDecimal();

                CalculateNetPrices();
            }
        }

        private void _txtTaxIncludedPrice_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            _taxIncludedPrice1 = _txtTaxIncludedPrice1.GetDecimal();
            _taxIncludedPrice2 = _txtTaxIncludedPrice2.GetDecimal();
            _taxIncludedPrice3 = _txtTaxIncludedPrice3.GetDecimal();
            _taxIncludedPrice4 = _txtTaxIncludedPrice4.GetDecimal();
            _taxIncludedPrice5 = _txtTaxIncludedPrice5.GetDecimal();
            _purchaseTaxIncludedPrice = _txtPurchaseTaxIncludedPrice.GetDecimal();

            CalculateNetPrices();
        }

        /// <summary>
        /// Only a focused widget whose type is exactly EntryXD is handled. A name containing
        /// "NetPrice" selects the net path; any other EntryXD, including the unnamed tax-included
        /// entries, takes the tax-included path.
        /// </summary>
        public override void Keyboard_OnEnterKeyPress()
        {
            if (Focus != null && Focus.GetType() == typeof(EntryXD))
            {
                if (Focus.Name.Contains("NetPrice"))
                {
                    _netPrice1 = _txtNetPrice1.GetDecimal();
                    _netPrice2 = _txtNetPrice2.GetDecimal();
                    _netPrice3 = _txtNetPrice3.GetDecimal();
                    _netPrice4 = _txtNetPrice4.GetDecimal();
                    _netPrice5 = _txtNetPrice5.GetDecimal();
                    _purchaseNetPrice = _txtPurchaseNetPrice.GetDecimal();

                    CalculateTaxIncludedPrices();
                }
                else
                {
                    _taxIncludedPrice1 = _txtTaxIncludedPrice1.GetDecimal();
                    _taxIncludedPrice2 = _txtTaxIncludedPrice2.GetDecimal();
                    _taxIncludedPrice3 = _txtTaxIncludedPrice3.GetDecimal();
                    _taxIncludedPrice4 = _txtTaxIncludedPrice4.GetDecimal();
                    _taxIncludedPrice5 = _txtTaxIncludedPrice5.GetDecimal();
                    _purchaseTaxIncludedPrice = _txtPurchaseTaxIncludedPrice.GetDecimal();

                    CalculateNetPrices();
                }
            }
        }

        /// <summary>
        /// Reads the net values straight from the entries rather than from the fields. It then
        /// rewrites every entry through RaiseProperties, which also reformats what was typed.
        /// </summary>
        private void CalculateTaxIncludedPrices()
        {
            _taxIncludedPrice1 = Calculate.CalculateTaxIncludedPrice(_txtNetPrice1.GetDecimal(), _currentItemTax);
            _taxIncludedPrice2 = Calculate.CalculateTaxIncludedPrice(_txtNetPrice2.GetDecimal(), _currentItemTax);
            _taxIncludedPrice3 = Calculate.CalculateTaxIncludedPrice(_txtNetPrice3.GetDecimal(), _currentItemTax);
            _taxIncludedPrice4 = Calculate.CalculateTaxIncludedPrice(_txtNetPrice4.GetDecimal(), _currentItemTax);
            _taxIncludedPrice5 = Calculate.CalculateTaxIncludedPrice(_txtNetPrice5.GetDecimal(), _currentItemTax);
            _purchaseTaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(_txtPurchaseNetPrice.GetDecimal(), _currentItemTax);

            RaiseProperties();
        }

        /// <summary>
        /// Mirror of CalculateTaxIncludedPrices: derives net prices from the tax-included entries
        /// and redisplays everything.
        /// </summary>
        private void CalculateNetPrices()
        {
            _netPrice1 = Calculate.CalculateNetPrice(_txtTaxIncludedPrice1.GetDecimal(), _currentItemTax);
            _netPrice2 = Calculate.CalculateNetPrice(_txtTaxIncludedPrice2.GetDecimal(), _currentItemTax);
            _netPrice3 = Calculate.CalculateNetPrice(_txtTaxIncludedPrice3.GetDecimal(), _currentItemTax);
            _netPrice4 = Calculate.CalculateNetPrice(_txtTaxIncludedPrice4.GetDecimal(), _currentItemTax);
            _netPrice5 = Calculate.CalculateNetPrice(_txtTaxIncludedPrice5.GetDecimal(), _currentItemTax);
            _purchaseNetPrice = Calculate.CalculateNetPrice(_txtPurchaseTaxIncludedPrice.GetDecimal(), _currentItemTax);

            RaiseProperties();
        }

        /// <summary>
        /// Clears the editors and returns to add mode without changing any row.
        /// </summary>
        private void Cleanbutton_Clicked(XDctrButtonWT button)
        {
            New();
        }

        /// <summary>
        /// Takes both rows exactly as displayed, with no recalculation, so the values stored are
        /// the ones last shown.
        /// </summary>
        private void ApplyButton_Clicked(XDctrButtonWT button)
        {
            _netPrice1 = _txtNetPrice1.GetDecimal();
            _netPrice2 = _txtNetPrice2.GetDecimal();
            _netPrice3 = _txtNetPrice3.GetDecimal();
            _netPrice4 = _txtNetPrice4.GetDecimal();
            _netPrice5 = _txtNetPrice5.GetDecimal();
            _purchaseNetPrice = _txtPurchaseNetPrice.GetDecimal();

            _taxIncludedPrice1 = _txtTaxIncludedPrice1.GetDecimal();
            _taxIncludedPrice2 = _txtTaxIncludedPrice2.GetDecimal();
            _taxIncludedPrice3 = _txtTaxIncludedPrice3.GetDecimal();
            _taxIncludedPrice4 = _txtTaxIncludedPrice4.GetDecimal();
            _taxIncludedPrice5 = _txtTaxIncludedPrice5.GetDecimal();
            _purchaseTaxIncludedPrice = _txtPurchaseTaxIncludedPrice.GetDecimal();

            Apply();
        }

        /// <summary>
        /// Turns the current selections and prices into a row. In add mode it appends the row and
        /// in edit mode it replaces the selected one. Each validation failure shows a message and
        /// returns, leaving the form as it is. After success it refreshes the grid and resets to
        /// add mode.
        /// </summary>
        public void Apply()
        {
            List<ItemAttributeElement> itemAttributeElements = new List<ItemAttributeElement>();

            foreach (var itemAttribute in _itemAttributes)
            {
                // Attributes left at SelectedValueId 0 are left out of the combination entirely.
                if (itemAttribute.SelectedValueId != 0)
                {
                    itemAttributeElements.Add(new ItemAttributeElement
                    {
                        ItemAttributeId = itemAttribute.Id,
                        ItemAttributeValueId = itemAttribute.SelectedValueId
                    });
                }
            }

            _itemAttributesResult = itemAttributeElements;

            // At least one attribute value must be chosen; a row without any attribute is
            // rejected.
            if (_itemAttributesResult.Count(x => x.ItemAttributeValueId != 0) == 0)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42241));
                return;
            }

            // At least one of the five sale prices must be positive. The purchase price does not
            // count: all sale prices at 0 with a purchase price of 5 is still rejected.
            if (_netPrice1 <= 0 && _netPrice2 <= 0 && _netPrice3 <= 0 && _netPrice4 <= 0 && _netPrice5 <= 0)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42242));
                return;
            }

            IDictionary<string, object> priceConfig = new ExpandoObject();

            // Add mode first rejects a combination whose key already exists in another row. The
            // message chosen depends on whether the combination has one attribute or several.
            if (_isNew)
            {
                string key = ItemAttributeElement.GetKey(_itemAttributesResult);

                if (!string.IsNullOrEmpty(key))
                {
                    bool found = false;

                    foreach(IDictionary<string, object> itemPriceConfig in _priceConfigs)
                    {
                        if (itemPriceConfig.ContainsKey("ItemAttributesKey"))
                        {
                            if (itemPriceConfig["ItemAttributesKey"] != null && itemPriceConfig["ItemAttributesKey"].ToString() == key)
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (found)
                    {
                        if (_itemAttributesResult.Count == 1)
                        {
                            MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42243));
                        }
                        else
                        {
                            MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42244));
                        }

                        return;
                    }
                }

                // Builds the attribute columns with the same match-or-null rule as the
                // constructor, so new rows have the same shape as the loaded ones.
                foreach (var itemAttribute in _itemAttributes)
                {
                    foreach (var itemAttributeElement in _itemAttributesResult)
                    {
                        if (itemAttributeElement.AttributeName.Equals(itemAttribute.Name))
                        {
                            var itemAttributeValue = itemAttribute.Values.FirstOrDefault(x => x.Id == itemAttributeElement.ItemAttributeValueId);

                            if (itemAttributeValue != null)
                            {
                                if (!priceConfig.ContainsKey(itemAttribute.Name))
                                {
                                    priceConfig.Add(itemAttribute.Name, itemAttributeValue.Value);
                                }
                                else
                                {
                                    priceConfig[itemAttribute.Name] = itemAttributeValue.Value;
                                }
                            }
                        }
                        else
                        {
                            if (!priceConfig.ContainsKey(itemAttribute.Name))
                            {
                                priceConfig.Add(itemAttribute.Name, null);
                            }
                        }
                    }
                }

                // Stores prices in the same mode that the constructor and GetItemAttributePrices
                // read them.
                if (_taxIncludedPrices)
                {
                    priceConfig.Add("Price1", _taxIncludedPrice1);
                    priceConfig.Add("Price2", _taxIncludedPrice2);
                    priceConfig.Add("Price3", _taxIncludedPrice3);
                    priceConfig.Add("Price4", _taxIncludedPrice4);
                    priceConfig.Add("Price5", _taxIncludedPrice5);
                    priceConfig.Add("PurchasePrice", _purchaseTaxIncludedPrice);
                }
                else
                {
                    priceConfig.Add("Price1", _netPrice1);
                    priceConfig.Add("Price2", _netPrice2);
                    priceConfig.Add("Price3", _netPrice3);
                    priceConfig.Add("Price4", _netPrice4);
                    priceConfig.Add("Price5", _netPrice5);
                    priceConfig.Add("PurchasePrice", _purchaseNetPrice);
                }

                priceConfig.Add("ItemAttributesKey", key);

                // Adds the row unless IsDuplicate finds an identical row. That check compares
                // against the selected row and returns false when none is selected.
                if (!IsDuplicate())
                {
                    _priceConfigs.Add((ExpandoObject)priceConfig);
                }
                else
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42245));
                    return;
                }
            }
            else
            {
                // Edit mode builds a fresh dictionary through indexer assignment, which adds
                // missing keys. It then swaps the new dictionary into the position of the selected
                // row.
                if (_taxIncludedPrices)
                {
                    priceConfig["Price1"] = _taxIncludedPrice1;
                    priceConfig["Price2"] = _taxIncludedPrice2;
                    priceConfig["Price3"] = _taxIncludedPrice3;
                    priceConfig["Price4"] = _taxIncludedPrice4;
                    priceConfig["Price5"] = _taxIncludedPrice5;
                    priceConfig["PurchasePrice"] = _purchaseTaxIncludedPrice;
                }
                else
                {
                    priceConfig["Price1"] = _netPrice1;
                    priceConfig["Price2"] = _netPrice2;
                    priceConfig["Price3"] = _netPrice3;
                    priceConfig["Price4"] = _netPrice4;
                    priceConfig["PurchasePrice"] = _purchaseNetPrice;
                }

                priceConfig["ItemAttributesKey"] = ItemAttributeElement.GetKey(_itemAttributesResult);

                foreach (var itemAttribute in _itemAttributes)
                {
                    foreach (var itemAttributeElement in _itemAttributesResult)
                    {
                        if (itemAttributeElement.AttributeName.Equals(itemAttribute.Name))
                        {
                            var itemAttributeValue = itemAttribute.Values.FirstOrDefault(x => x.Id == itemAttributeElement.ItemAttributeValueId);

                            if (itemAttributeValue != null)
                            {
                                if (!priceConfig.ContainsKey(itemAttribute.Name))
                                {
                                    priceConfig.Add(itemAttribute.Name, itemAttributeValue.Value);
                                }
                                else
                                {
                                    priceConfig[itemAttribute.Name] = itemAttributeValue.Value;
                                }
                            }
                        }
                        else
                        {
                            if (!priceConfig.ContainsKey(itemAttribute.Name))
                            {
                                priceConfig.Add(itemAttribute.Name, null);
                            }
                        }
                    }
                }

                // The selected row is found by reference. The grid refresh below shows the
                // replacement.
                if (_selectedPriceConfig != null)
                {
                    _priceConfigs[_priceConfigs.IndexOf(_selectedPriceConfig)] = (ExpandoObject)priceConfig;
                }
            }

            // The grid is refreshed before New runs, so it shows the updated list while the
            // editors are cleared.
            _grid.RaiseGridProperties(_priceConfigs);

            New();
        }

        /// <summary>
        /// Removes the selected row by reference, resets the editors, and then refreshes the grid.
        /// </summary>
        public void Remove()
        {
            if (_selectedPriceConfig != null)
            {
                _priceConfigs.Remove(_selectedPriceConfig);
                New();
                _grid.RaiseGridProperties(_priceConfigs);
            }
        }

        /// <summary>
        /// Treats two rows as equal when their JSON serializations match exactly. This covers every
        /// key, prices included.
        /// </summary>
        private bool IsDuplicate()
        {
            if (_selectedPriceConfig != null)
            {
                string json = JsonConvert.SerializeObject(_selectedPriceConfig);
                
                foreach(var priceConfig in _priceConfigs)
                {
                    if (json == JsonConvert.SerializeObject(priceConfig))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns to add mode: clears the selected row, all twelve prices and every attribute
        /// selection, then redisplays.
        /// </summary>
        public void New()
        {
            _isNew = true;
            _selectedPriceConfig = null;

            _netPrice1 = 0.0m;
            _netPrice2 = 0.0m;
            _netPrice3 = 0.0m;
            _netPrice4 = 0.0m;
            _netPrice5 = 0.0m;
            _purchaseNetPrice = 0.0m;

            _taxIncludedPrice1 = 0.0m;
            _taxIncludedPrice2 = 0.0m;
            _taxIncludedPrice3 = 0.0m;
            _taxIncludedPrice4 = 0.0m;
            _taxIncludedPrice5 = 0.0m;
            _purchaseTaxIncludedPrice = 0.0m;

            foreach (var itemAttribute in _itemAttributes)
            {
                itemAttribute.SelectedValueId = 0;
            }

            RaiseProperties();
        }

        /// <summary>
        /// Pushes state into the widgets. Each combo is positioned on its attribute's selected
        /// value, and each entry gets its field formatted with the current currency mask.
        /// </summary>
        private void RaiseProperties()
        {
            foreach (ItemAttribute itemAttribute in _itemAttributes)
            {
                ComboBox cbo = (ComboBox)WidgetUtil.GetElementByName(_hboxAttribute, itemAttribute.Id.ToString());
                // IndexOf returns -1 when no value has the selected id, and index 0 is the
                // placeholder. Both cases select index 0, so an unknown or cleared selection shows
                // the placeholder.
                int index = itemAttribute.Values.IndexOf(itemAttribute.Values.FirstOrDefault(x => x.Id == itemAttribute.SelectedValueId));
                cbo.Active = index > 0 ? index : 0;
            }

            // The mask from the current currency is inserted into a composite format string, so
            // every entry uses the same numeric display.
            _txtNetPrice1.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _netPrice1);
            _txtNetPrice2.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _netPrice2);
            _txtNetPrice3.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _netPrice3);
            _txtNetPrice4.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _netPrice4);
            _txtNetPrice5.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _netPrice5);
            _txtPurchaseNetPrice.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _purchaseNetPrice);

            _txtTaxIncludedPrice1.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _taxIncludedPrice1);
            _txtTaxIncludedPrice2.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _taxIncludedPrice2);
            _txtTaxIncludedPrice3.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _taxIncludedPrice3);
            _txtTaxIncludedPrice4.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _taxIncludedPrice4);
            _txtTaxIncludedPrice5.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _taxIncludedPrice5);
            _txtPurchaseTaxIncludedPrice.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _purchaseTaxIncludedPrice);
        }

        /// <summary>
        /// Both buttons close and destroy the form after setting the response.
        /// GetItemAttributePrices uses no widgets, so it can still be called afterwards.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            Respond(ResponseType.Accept);
            Destroy();
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            Respond(ResponseType.Cancel);
            Destroy();
        }

        /// <summary>
        /// Converts every row into an ItemAttributePrices keyed by its ItemAttributesKey. Each
        /// stored price fills one side of a Price, and the other side is derived with the primary
        /// tax rate, which is looked up again here.
        /// </summary>
        public List<ItemAttributePrices> GetItemAttributePrices()
        {
            List<ItemAttributePrices> itemAttributePrices = new List<ItemAttributePrices>();
            decimal taxRate = 0.0m;
            
            TaxCodeProvider taxCodeProvider = new TaxCodeProvider();

            var selectedTax = taxCodeProvider.GetPrimaryTax(_item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
            // If no primary tax is found, the rate stays 0, as in the constructor.
            if (selectedTax != null)
            {
                taxRate = selectedTax.Tax;
            }

            {

                // Empties the item's own attribute price list. The rebuilt entries are placed only
                // in the returned list.
                _item.AttributeInfo.AttributePriceInfo.Prices.Clear();

                foreach (IDictionary<string, object> priceConfig in _priceConfigs)
                {
                    // These unboxing casts need the values to be boxed decimals. Both the
                    // constructor and Apply store them that way.
                    decimal price1 = (decimal)priceConfig["Price1"];
                    decimal price2 = (decimal)priceConfig["Price2"];
                    decimal price3 = (decimal)priceConfig["Price3"];
                    decimal price4 = (decimal)priceConfig["Price4"];
                    decimal price5 = (decimal)priceConfig["Price5"];
                    decimal purchasePrice = (decimal)priceConfig["PurchasePrice"];

                    ItemAttributePrices itemAttributePrice = new ItemAttributePrices((string)priceConfig["ItemAttributesKey"]);

                    // Stored values are treated as tax-included here, and net prices are derived
                    // from them, matching how Apply stored them.
                    if (_taxIncludedPrices)
                    {
                        itemAttributePrice.Price1 = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = price1, NetPrice = Calculate.CalculateNetPrice(price1, taxRate) };
                        itemAttributePrice.Price2 = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = price2, NetPrice = Calculate.CalculateNetPrice(price2, taxRate) };
                        itemAttributePrice.Price3 = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = price3, NetPrice = Calculate.CalculateNetPrice(price3, taxRate) };
                        itemAttributePrice.Price4 = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = price4, NetPrice = Calculate.CalculateNetPrice(price4, taxRate) };
                        itemAttributePrice.Price5 = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = price5, NetPrice = Calculate.CalculateNetPrice(price5, taxRate) };
                        itemAttributePrice.PurchasePrice = new RalnoRa.Entities.CommonStructures.Price { TaxIncludedPrice = purchasePrice, NetPrice = Calculate.CalculateNetPrice(purchasePrice, taxRate) };
                    }
                    else
                    {
                        // Net storage mode: the stored values are net and the tax-included side is
                        // derived from them.
                        itemAttributePrice.Price1 = new RalnoRa.Entities.CommonStructures.Price { NetPrice = price1, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(price1, taxRate) };
                        itemAttributePrice.Price2 = new RalnoRa.Entities.CommonStructures.Price { NetPrice = price2, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(price2, taxRate) };
                        itemAttributePrice.Price3 = new RalnoRa.Entities.CommonStructures.Price { NetPrice = price3, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(price3, taxRate) };
                        itemAttributePrice.Price4 = new RalnoRa.Entities.CommonStructures.Price { NetPrice = price4, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(price4, taxRate) };
                        itemAttributePrice.Price5 = new RalnoRa.Entities.CommonStructures.Price { NetPrice = price5, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(price5, taxRate) };
                        itemAttributePrice.PurchasePrice = new RalnoRa.Entities.CommonStructures.Price { NetPrice = purchasePrice, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(purchasePrice, taxRate) };
                    }
                    
                    itemAttributePrices.Add(itemAttributePrice);
                }
            }

            return itemAttributePrices;
        }
    }
}
