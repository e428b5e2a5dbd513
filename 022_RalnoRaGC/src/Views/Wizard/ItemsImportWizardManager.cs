/*
 * Runs a multi-step wizard that builds a list of item lines, with quantities and prices, to be
 * imported into a document of a given type for one warehouse. The constructor filters the global
 * item list by document type, builds the intro options panel and pairs each bar item with a wizard
 * object in the same order. As the user moves between slides, ProcessSlideResult stores each
 * slide's result in private fields and raises change flags. BarItemRequestNextSlide reads those
 * flags to rebuild the item list, the filter criteria and the final lines only when something
 * changed. The intro checkboxes decide which filter slides are skipped, through _showBarItems,
 * NextSlideIndex and VerifyVisualBarItem.
 */
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Layout.Core; 
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Extends WizardManager by overriding navigation so that slide results feed one another.
    /// BarItems and ObjectsList must stay index-aligned, because navigation indexes ObjectsList
    /// with values that also address bar items and slides.
    /// </summary>
    public class ItemsImportWizardManager : WizardManager
    {
        #region Private Fields

        /// <summary>
        /// Candidate items after VerifyItemType; set once in the constructor and used as the source
        /// for every code-side filter pass.
        /// </summary>
        private List<ItemBE> _allItems = null;
        /// <summary>
        /// Cloned supplier entities shown in the supplier chooser; its Count is compared with the
        /// chosen list to tell whether all suppliers were picked.
        /// </summary>
        private List<Entity> _allSuppliersList = GlobalVars.GlobalListEntity.Where(x => x.IsSuplier).Select(x => x.Clone()).ToList();
        private ItemStockProvider _itemStockProvider = new ItemStockProvider();
        /// <summary>
        /// Created lazily the first time a supplier filter is actually needed, then reused.
        /// </summary>
        private ItemSupplierProvider _itemSupplierProvider = null;
        /// <summary>
        /// Flags that decide which columns the final slide shows; they also drive the visibility of
        /// the quantity and price sections on the intro panel and whether CalcPrice returns prices.
        /// </summary>
        private ItemsQuantityAndPriceWizardSlide.Show _show;

        /// <summary>
        /// Whether each optional filter slide is enabled, keyed by slide KeyId. The intro
        /// checkboxes write these values through the Show*Slide properties.
        /// </summary>
        private Dictionary<string, bool> _showBarItems = new Dictionary<string, bool>
                                                            {
                                                                { "families_chooser", true },
                                                                { "suppliers_chooser", true },
                                                                { "item_attribute_filter", true },
                                                                { "item_advanced_filter", true },
                                                            };
        /// <summary>
        /// The same keys as _showBarItems, kept in slide order, because NextSlideIndex needs the
        /// position of each key to count consecutive skipped slides.
        /// </summary>
        private List<string> _showBarItemsList = new List<string>() { "families_chooser", "suppliers_chooser", "item_attribute_filter", "item_advanced_filter" };
        /// <summary>
        /// Defaults to the first enum member, FixedQuantity, so the fixed quantity editor starts
        /// visible.
        /// </summary>
        private QuantityCalcMode _quantityCalc;
        private decimal _fixedQuantity;
        private int _priceLine;
        private WarehouseBE _warehouse;
        private EDocumentType _docType;
        private bool _hasAttributes = false;
        private FrameworkElement _baseOptionsGui = null;
        private ComboBoxEdit _cbeQuantityCalc = null;
        private Label _lOfQuantity = null;
        private SpinEdit _seFixedQuantity = null;
        private ComboBoxEdit _cbeTablePrice = null;
        #region -- states --

        #region -- SlideFamilies --

        /// <summary>
        /// Start true so the first visit to the quantity-and-price slide computes every line; reset
        /// after each recomputation there.
        /// </summary>
        private bool _quantityChanged = true;
        private bool _priceChanged = true;
        List<ItemGroupBE> _families = new List<ItemGroupBE>();
        #endregion

        #region -- SlideFamilies --

        /// <summary>
        /// True when the family slide reported that all families are chosen; in that case no family
        /// criterion is built.
        /// </summary>
        private bool _allFamilies = true;
        #endregion

        #region -- SlideSuppliers --

        List<Entity> _suppliers = new List<Entity>();
        /// <summary>
        /// Derived in ProcessSlideResult as "chosen count equals full supplier count".
        /// </summary>
        private bool _allSuppliers = true;
        #endregion

        #region -- SlideAttributes --
        /// <summary>
        /// Attribute slide state: include items without attributes, include items with attributes,
        /// and accept every attribute value. All three start true, which means no attribute
        /// filtering.
        /// </summary>
        private bool _withOutAttributes = true;
        private bool _withAttributes = true;
        private bool _allAttributes = true;
        List<ItemAttributeElement> _attributes = new List<ItemAttributeElement>();

        #endregion

        #region -- SlideFilter --

        /// <summary>
        /// Set when suppliers or attributes change; these are filtered in code against _allItems by
        /// ProcessItemsFilterByCode.
        /// </summary>
        bool _filterByCodeChanged = false;
        /// <summary>
        /// Set when families or the advanced filter change; these become a CriteriaOperator applied
        /// to the chooser by ProcessAllFilters.
        /// </summary>
        bool _filterCriteriaChanged = false;
        /// <summary>
        /// Last advanced filter accepted from its slide; null means no advanced filter.
        /// </summary>
        private CriteriaOperator _filter = null;

        #endregion

        #region -- SlideItems --

        /// <summary>
        /// Starts true so the first pass through the quantity slide builds lines from whatever the
        /// item chooser returned.
        /// </summary>
        bool _itemsChanged = true;
        /// <summary>
        /// Items picked on the item chooser slide; ProcessItemsQuantitiesAndPrices turns each one
        /// into one or more import lines.
        /// </summary>
        List<ItemBE> _items = new List<ItemBE>();

        #endregion

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the whole wizard and then opens it with ShowDialog, so all setup must be complete
        /// before the last statement.
        /// </summary>
        public ItemsImportWizardManager(int warehouseId, EDocumentType docType)
        {
            // Assigned first because VerifyItemType, called just below, reads _docType.
            _docType = docType;
            string quantityTitle = "";
            string quantityInfo = "";

            // VerifyItemType also sets _hasAttributes as a side effect, so this filtering must run
            // before any code that tests _hasAttributes.
            _allItems = GlobalVars.GlobalListItemBE.Where(x => VerifyItemType(x)).ToList();

            // With no attribute-bearing items, the attribute slide key is removed from both the
            // flag dictionary and the ordered list, so NextSlideIndex and VerifyVisualBarItem
            // never look for it.
            if (!_hasAttributes)
            {
                _showBarItems.Remove("item_attribute_filter");
                _showBarItemsList.Remove("item_attribute_filter");
            }

            // A missing or non-positive warehouseId falls back to the warehouse with Id 1;
            // BuildExtraGui and CalcQuantity dereference _warehouse without a null check.
            if (warehouseId > 0)
            {
                _warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == warehouseId);
            }

            if (_warehouse == null)
            {
                _warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == 1);
            }

            // Receipts and inventories show only a quantity column and default the fixed quantity
            // to 0. Every other type also shows net and retail prices and defaults to 1.
            if (_docType == EDocumentType.Receipt || _docType == EDocumentType.Inventory)
            {
                _show = ItemsQuantityAndPriceWizardSlide.Show.Quantity;
                quantityTitle = Language.Translate(40801);
                quantityInfo = Language.Translate(40802);

                // Set through the property so _quantityChanged is raised as well.
                FixedQuantity = 0.0m;
            }
            else
            {
                _show = ItemsQuantityAndPriceWizardSlide.Show.Quantity | ItemsQuantityAndPriceWizardSlide.Show.NetPrice | ItemsQuantityAndPriceWizardSlide.Show.RetailPrice;
                quantityTitle = Language.Translate(40803);
                quantityInfo = Language.Translate(40804);

                FixedQuantity = 1.0m;
            }


            // Must run after _show, _warehouse and _hasAttributes are known, since the panel reads
            // all three.
            BuildExtraGui();

            // Bar items are added in slide order; the attribute item is present only when
            // _hasAttributes is true, matching the ObjectsList entries built below.
            BarItems.Add(new WizardBarItem("Intro", Language.Translate(40805)));
            BarItems.Add(new WizardBarItem("families_chooser", Language.Translate(40806), Language.Translate(40807)));
            BarItems.Add(new WizardBarItem("suppliers_chooser", Language.Translate(40808)));
            if (_hasAttributes)
                BarItems.Add(new WizardBarItem("item_attribute_filter", Language.Translate(40809)));
            BarItems.Add(new WizardBarItem("item_advanced_filter", Language.Translate(40810)));
            BarItems.Add(new WizardBarItem("items_chooser", Language.Translate(40811)));
            BarItems.Add(new WizardBarItem("items_quantity_and_price", quantityTitle, quantityInfo));

            #region -- Objects --

            // index walks BarItems in step with ObjectsList so each wizard object gets the bar
            // item at its own position, including when the attribute slide is absent.
            int index = 0;
            ObjectsList.Add(new IntroWizardObject(BarItems[index++], Language.Translate(40812), Language.Translate(40813)) { MessageMargin = new System.Windows.Thickness(5.0, -10.0, 5.0, 5.0) });

            ObjectsList.Add(new FamiliesWizardObject(BarItems[index++]));

            // BarItems[index] is read twice here, for the object and for its caption, and the
            // post-increment on the second read advances index only once.
            ObjectsList.Add(new EntitiesChooserWizardObject(BarItems[index], null) { Entities = _allSuppliersList, ColumnsToShow = new Dictionary<string, int> { { "KeyId", 30 }, { "Name", 0 } }, ShowSearchPanel = true, Caption = BarItems[index++].Title });

            // Keeps ObjectsList aligned with BarItems, which received the attribute item under the
            // same condition.
            if (_hasAttributes)
            {
                ObjectsList.Add(new ItemAttributeFilterWizardObject(BarItems[index++], true));
            }

            ObjectsList.Add(new ItemAdvancedFilterComposerWizardObject(BarItems[index++]));

            ObjectsList.Add(new ItemsChooserWizardObject(BarItems[index++], null) { ColumnsToShow = new Dictionary<string, int> { { "KeyId", 30 }, { "Description", 0 } }, ShowSearchPanel = true, DocumentType = _docType });

            // The last object reuses BarItems[index] without incrementing, since nothing follows
            // it.
            ObjectsList.Add(new ItemsQuantityAndPriceWizardObject(BarItems[index], _show, null) { ShowSearchPanel = true, Caption = BarItems[index].Title });
            #endregion

            // Opened only after BarItems and ObjectsList are filled.
            ShowDialog(Language.Translate(40814), 600, 500, true, true, true);
        }

        /// <summary>
        /// Accepts an item for the wizard. Receipts require stock control, and only product, part,
        /// final product, variable and service types pass. It sets _hasAttributes the first time an
        /// accepted item has attributes.
        /// </summary>
        private bool VerifyItemType(ItemBE item)
        {
            // For receipts, an item without stock control is rejected before its type is checked,
            // so it never sets _hasAttributes.
            if (_docType == EDocumentType.Receipt)
            {
                if (item.StockControl == false)
                    return false;
            }

            switch (item.ItemType)
            {
                case (int)EItemType.Product:
                case (int)EItemType.Part:
                case (int)EItemType.FinalProduct:
                case (int)EItemType.Variable:
                case (int)EItemType.Service:
                    {
                        // Only accepted items count, so attribute-bearing items of other types do
                        // not turn the attribute slide on.
                        if (!_hasAttributes && item.AttributeInfo != null && item.AttributeInfo.HasAttributes)
                        {
                            _hasAttributes = true;
                        }

                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Builds the intro slide's options panel into _baseOptionsGui. It shows the warehouse, the
        /// slide-visibility checkboxes, the quantity mode with an optional fixed amount, and the
        /// price table. SlideLoaded inserts it when the intro slide appears.
        /// </summary>
        private void BuildExtraGui()
        {
            #region -- Show --

            CheckEdit ceFamilyByLines = new CheckEdit()
            {
                Content = Language.Translate(40815),
                Margin = new System.Windows.Thickness(10.0, 5.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(ceFamilyByLines, 0);
            // Two-way binding with the PropertyChanged trigger means each click immediately runs
            // the ShowFamiliesSlide setter, which re-enables or disables the bar items.
            ceFamilyByLines.SetBinding(CheckEdit.IsCheckedProperty, new System.Windows.Data.Binding("ShowFamiliesSlide") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            CheckEdit ceSuppliersByLines = new CheckEdit()
            {
                Content = Language.Translate(40816),
                Margin = new System.Windows.Thickness(10.0, 5.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(ceSuppliersByLines, 2);
            ceSuppliersByLines.SetBinding(CheckEdit.IsCheckedProperty, new System.Windows.Data.Binding("ShowSuppliersSlide") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            CheckEdit ceAttributesByLines = null;
            if (_hasAttributes)
            {
                ceAttributesByLines = new CheckEdit()
                {
                    Content = Language.Translate(40817),
                    Margin = new System.Windows.Thickness(10.0, 5.0, 0.0, 0.0),
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                Grid.SetRow(ceAttributesByLines, 2);
                ceAttributesByLines.SetBinding(CheckEdit.IsCheckedProperty, new System.Windows.Data.Binding("ShowAttributesSlide") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            }

            CheckEdit ceFilterInfo = new CheckEdit()
            {
                Content = Language.Translate(40818),
                Margin = new System.Windows.Thickness(10.0, 5.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(ceFilterInfo, 4);
            ceFilterInfo.SetBinding(CheckEdit.IsCheckedProperty, new System.Windows.Data.Binding("ShowItemFilterSlide") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            #endregion

            #region -- Quantity --

            EnumToComboConverter converter = new EnumToComboConverter();

            // Reuses the grid cell settings for quantities so the spin editor gets the same mask
            // and alignment as quantity columns elsewhere.
            TextEditSettings editSettings = (TextEditSettings)(new CellTemplateAtributeToColumnEditSettings()).Convert(new QuantityCellTemplateAttribute() { HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right });
            HorizontalAlignment numEditorHorzAlign = HorizontalAlignment.Right;
            // The editor's alignment value is cast by number into WPF HorizontalAlignment only
            // when that number is defined there; otherwise the default Right is kept.
            if (Enum.IsDefined(typeof(HorizontalAlignment), (int)editSettings.HorizontalContentAlignment))
            {
                numEditorHorzAlign = (HorizontalAlignment)((int)editSettings.HorizontalContentAlignment);
            }

            _cbeQuantityCalc = new ComboBoxEdit()
            {
                ItemsSource = converter.Convert(typeof(QuantityCalcMode), null, "MatchEnum", null),
                DisplayMember = "Value",
                ValueMember = "Key",
                Width = 115,
                Margin = new System.Windows.Thickness(5.0, 0.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center,
                IsTextEditable = false
            };

            _cbeQuantityCalc.SetBinding(ComboBoxEdit.EditValueProperty, new System.Windows.Data.Binding("QuantityCalc") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            _lOfQuantity = new Label()
            {
                Content = Language.Translate(40826),
                Margin = new System.Windows.Thickness(5.0, 0.0, 5.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };

            // Receipts may use a fixed quantity of zero, while other documents need a strictly
            // positive minimum.
            _seFixedQuantity = new SpinEdit()
            {
                MinValue = _docType == EDocumentType.Receipt ? 0.0m : 0.0000001m,
                Width = 115,
                Mask = editSettings.Mask,
                MaskType = editSettings.MaskType,
                MaskUseAsDisplayFormat = editSettings.MaskUseAsDisplayFormat,
                HorizontalContentAlignment = numEditorHorzAlign,
                VerticalAlignment = VerticalAlignment.Center,
            };
            _seFixedQuantity.SetBinding(SpinEdit.EditValueProperty, new System.Windows.Data.Binding("FixedQuantity") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });


            // Both constructor branches include the Quantity flag, so this section is shown for
            // every document type.
            var visibilityQuantity = _show.HasFlag(ItemsQuantityAndPriceWizardSlide.Show.Quantity) ? Visibility.Visible : Visibility.Collapsed;
            StackPanel spQuantity = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new System.Windows.Thickness(10.0, 5.0, 0.0, 0.0),
            };
            spQuantity.Children.Add(new Label()
            {
                Content = Language.Translate(40819),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            });
            spQuantity.Children.Add(_cbeQuantityCalc);
            spQuantity.Children.Add(_lOfQuantity);
            spQuantity.Children.Add(_seFixedQuantity);
            spQuantity.SetValue(UIElement.VisibilityProperty, visibilityQuantity);


            #endregion

            #region -- Prices --

            TextEditSettings curentcyEd = (TextEditSettings)(new CellTemplateAtributeToColumnEditSettings()).Convert(new AmountCellTemplateAttribute(true) { HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right });
            HorizontalAlignment curentcyEdHorzAlign = HorizontalAlignment.Right;
            if (Enum.IsDefined(typeof(HorizontalAlignment), (int)curentcyEd.HorizontalContentAlignment))
            {
                curentcyEdHorzAlign = (HorizontalAlignment)((int)curentcyEd.HorizontalContentAlignment);
            }

            // Key 0 is the first combo entry and maps to PriceLine 0; the other keys are price
            // table header Ids, in ascending order.
            Dictionary<int, string> priceCategories = new Dictionary<int, string>();
            priceCategories.Add(0, Language.Translate(40820));

            // Each header Id becomes a combo key, so PriceLine holds the chosen header Id that
            // CalcPrice passes to the price lookups.
            foreach (var item in new PriceTableManager().GetAllPriceTableHeadersList(true).OrderBy(x => x.Id))
            {
                priceCategories.Add(item.Id, item.Description);
            }

            _cbeTablePrice = new ComboBoxEdit()
            {
                ItemsSource = priceCategories,
                DisplayMember = "Value",
                ValueMember = "Key",
                Width = 150,
                HorizontalContentAlignment = curentcyEdHorzAlign,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(5.0, 0.0, 0.0, 0.0),
                IsTextEditable = false
            };

            _cbeTablePrice.SetBinding(ComboBoxEdit.EditValueProperty, new System.Windows.Data.Binding("PriceLine") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });


            // The price table section appears only when a price column is shown, which is the case
            // for document types other than receipt and inventory.
            var tableVisibilityPrice = _show.HasFlag(ItemsQuantityAndPriceWizardSlide.Show.NetPrice) || _show.HasFlag(ItemsQuantityAndPriceWizardSlide.Show.RetailPrice) ? Visibility.Visible : Visibility.Collapsed;
            StackPanel spTablePrice = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new System.Windows.Thickness(10.0, 5.0, 0.0, 0.0),

            };
            spTablePrice.Children.Add(new Label()
            {
                Content = Language.Translate(40821),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            });
            spTablePrice.Children.Add(_cbeTablePrice);
            spTablePrice.SetValue(UIElement.VisibilityProperty, tableVisibilityPrice);
            #endregion

            // Children are added top to bottom; separators and labels for the quantity and price
            // sections share their sections' visibility so hidden sections leave no empty headers.
            _baseOptionsGui = new StackPanel();
            (_baseOptionsGui as StackPanel).Children.Add(new Separator() { Margin = new System.Windows.Thickness(0.0, 0.0, 0.0, 10.0) });
            (_baseOptionsGui as StackPanel).Children.Add(new Label()
            {
                Content = Language.Translate(40822),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            });
            (_baseOptionsGui as StackPanel).Children.Add(
                                                            new Label()
                                                            {
                                                                Content = _warehouse.Description,
                                                                FontWeight = FontWeights.DemiBold,
                                                                Margin = new System.Windows.Thickness(10.0, 5.0, 0.0, 0.0),
                                                                VerticalAlignment = VerticalAlignment.Center,
                                                                VerticalContentAlignment = VerticalAlignment.Center
                                                            });
            (_baseOptionsGui as StackPanel).Children.Add(new Separator() { Margin = new System.Windows.Thickness(0.0, 10.0, 0.0, 10.0) });
            (_baseOptionsGui as StackPanel).Children.Add(new Label()
            {
                Content = Language.Translate(40823),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            });
            (_baseOptionsGui as StackPanel).Children.Add(ceFamilyByLines);
            (_baseOptionsGui as StackPanel).Children.Add(ceSuppliersByLines);

            // The attribute checkbox exists only when _hasAttributes is true; otherwise
            // ceAttributesByLines stays null.
            if (_hasAttributes)
                (_baseOptionsGui as StackPanel).Children.Add(ceAttributesByLines);
            (_baseOptionsGui as StackPanel).Children.Add(ceFilterInfo);
            (_baseOptionsGui as StackPanel).Children.Add(new Separator() { Margin = new System.Windows.Thickness(0.0, 10.0, 0.0, 10.0), Visibility = visibilityQuantity });
            (_baseOptionsGui as StackPanel).Children.Add(new Label()
            {
                Content = Language.Translate(40824),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Visibility = visibilityQuantity,
            });
            (_baseOptionsGui as StackPanel).Children.Add(spQuantity);
            (_baseOptionsGui as StackPanel).Children.Add(new Separator() { Margin = new System.Windows.Thickness(0.0, 10.0, 0.0, 10.0), Visibility = tableVisibilityPrice });
            (_baseOptionsGui as StackPanel).Children.Add(new Label()
            {
                Content = Language.Translate(40825),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Visibility = tableVisibilityPrice
            });
            (_baseOptionsGui as StackPanel).Children.Add(spTablePrice);
        }

        #endregion

        #region Overrides

        #region -- User Control Options --

        #region -- Filters --

        /// <summary>
        /// Toggles the families slide; the getter throws if the key was removed, which only the
        /// attribute key ever is.
        /// </summary>
        public bool ShowFamiliesSlide
        {
            get { return _showBarItems["families_chooser"]; }
            set
            {
                if (_showBarItems["families_chooser"] != value)
                {
                    _showBarItems["families_chooser"] = value;
                    // Families feed the criteria filter, so toggling them marks the criteria for
                    // rebuilding on the next visit to the item chooser.
                    _filterCriteriaChanged = true;

                    // A copy is passed because VerifyVisualBarItem removes each key it processes
                    // from the dictionary it gets.
                    VerifyVisualBarItem(_showBarItems.ToDictionary(x => x.Key, y => y.Value));
                }
            }
        }

        public bool ShowSuppliersSlide
        {
            get { return _showBarItems["suppliers_chooser"]; }
            set
            {
                if (_showBarItems["suppliers_chooser"] != value)
                {
                    _showBarItems["suppliers_chooser"] = value;
                    // Suppliers are filtered in code, so this raises the code-filter flag rather
                    // than the criteria flag.
                    _filterByCodeChanged = true;

                    VerifyVisualBarItem(_showBarItems.ToDictionary(x => x.Key, y => y.Value));
                }
            }
        }

        public bool ShowAttributesSlide
        {
            get { return _showBarItems["item_attribute_filter"]; }
            set
            {
                if (_showBarItems["item_attribute_filter"] != value)
                {
                    _showBarItems["item_attribute_filter"] = value;
                    _filterByCodeChanged = true;

                    VerifyVisualBarItem(_showBarItems.ToDictionary(x => x.Key, y => y.Value));
                }
            }
        }

        public bool ShowItemFilterSlide
        {
            get { return _showBarItems["item_advanced_filter"]; }
            set
            {
                if (_showBarItems["item_advanced_filter"] != value)
                {
                    _showBarItems["item_advanced_filter"] = value;
                    _filterCriteriaChanged = true;

                    VerifyVisualBarItem(_showBarItems.ToDictionary(x => x.Key, y => y.Value));
                }
            }
        }

        #endregion
        /// <summary>
        /// Selecting a mode also resizes the mode combo and shows the fixed quantity editor only
        /// for FixedQuantity, so every mode uses the same row width.
        /// </summary>
        public QuantityCalcMode QuantityCalc
        { 
            get { return _quantityCalc; }
            set
            {
                if (_quantityCalc != value)
                {
                    _quantityCalc = value;
                    // The narrow combo width leaves room on the row for the label and spin editor.
                    if (_quantityCalc == QuantityCalcMode.FixedQuantity)
                    {
                        _cbeQuantityCalc.Width = 115;
                        _lOfQuantity.Visibility = Visibility.Visible;
                        _seFixedQuantity.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Other modes read stock values, so the fixed amount editor is collapsed
                        // and the combo widens to fill the row.
                        _cbeQuantityCalc.Width = 250;
                        _lOfQuantity.Visibility = Visibility.Collapsed;
                        _seFixedQuantity.Visibility = Visibility.Collapsed;
                    }

                    // Makes the next visit to the quantity slide recompute quantities on reused
                    // lines.
                    _quantityChanged = true;
                }
            }
        }
        /// <summary>
        /// Bound two-way to the spin editor; any change forces quantities to be recomputed on the
        /// next visit.
        /// </summary>
        public decimal FixedQuantity
        {
            get { return _fixedQuantity; }
            set
            {
                if (_fixedQuantity != value)
                {
                    _fixedQuantity = value; 
                    _quantityChanged = true;
                }
            }
        }
        /// <summary>
        /// Holds the chosen price combo key; 0 is the first entry. Changing it forces prices to be
        /// recomputed on reused lines.
        /// </summary>
        public int PriceLine 
        {
            get { return _priceLine; }
            set
            {
                if(_priceLine != value)
                {
                    _priceLine = value;
                    _priceChanged = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Handles backward navigation to slide index. It validates the current filter slide,
        /// stores its result, and prepares the target slide before the base class switches slides.
        /// </summary>
        public override void BarItemRequestPreviousSlide(int index)
        {
            // Leaving the families, suppliers or attribute slide is blocked when that slide
            // reports it cannot go forward, so an invalid selection cannot be stored.
            switch (Slide.KeyId)
            {
                case "families_chooser":
                case "suppliers_chooser":
                case "item_attribute_filter":
                    {                        
                        if (!Slide.CanNavigateNextSlide())
                            return;
                    }
                    break;
            }

            //Save slide result before change between slides
            ProcessSlideResult();

            //Refresh Slide Data
            var item = SlidesList[index];
            // Clearing LoadDefaults on the supplier or item chooser makes it keep its current
            // selection when shown again instead of reloading.
            switch (item.KeyId)
            {
                case "suppliers_chooser":
                    { (item as EntitiesChooserWizardSlide).LoadDefaults = false; }
                    break;
                case "items_chooser":
                    { (item as ItemsChooserWizardSlide).LoadDefaults = false; }
                    break;
                case "items_quantity_and_price":
                    { getWizardBarItem("items_quantity_and_price").IsEnabled = false; }
                    break;
            }

            
            // The slide result was stored before this call, so the base navigation sees up-to-date
            // change flags.
            base.BarItemRequestPreviousSlide(index);
        }

        /// <summary>
        /// Counts how many consecutive slides, starting at the given key, are switched off in
        /// _showBarItems. For example, families and suppliers off and attributes on gives 1 + 1 + 0
        /// = 2. A key that is not in the list, or a slide that is on, gives 0.
        /// </summary>
        int NextSlideIndex(string actualSlideKeyId)
        {
            int index = _showBarItemsList.FindIndex(x => x == actualSlideKeyId);
            // -1 covers keys such as items_chooser that are never optional, so no skip is added.
            if (index == -1 || _showBarItems[_showBarItemsList[index]] == true)
            {
                return 0;
            }

            // Recurses into the next optional slide, adding one for the current hidden slide.
            if (_showBarItemsList.Count > (index + 1))
            {
                return 1 + NextSlideIndex(_showBarItemsList[index + 1]);
            }
            else
            {
                // The last optional slide is hidden, so it counts as one skipped slide and the
                // chain ends; the next object, items_chooser, is always shown.
                return 1;
            }
        }
        /// <summary>
        /// Works out the next visible slide and delegates to BarItemRequestNextSlide. With the
        /// families slide hidden and the suppliers slide shown, going forward from Intro gives
        /// index 1 + 1 = 2, the supplier chooser.
        /// </summary>
        public override void RequestNextSlide()
        {

            // One past the current object's position in ObjectsList.
            int index = ObjectsList.FindIndex(x => x.KeyId == Slide.KeyId) + 1;


            // Only the intro and the optional filter slides are followed by optional slides;
            // leaving the advanced filter always lands on items_chooser.
            switch (Slide.KeyId)
            {
                case "Intro":
                case "families_chooser":
                case "suppliers_chooser":
                case "item_attribute_filter":
                    {
                        // Skips over the run of hidden slides that begins at the candidate object.
                        index += NextSlideIndex(ObjectsList[index].KeyId);
                    }; break;
            }
            BarItemRequestNextSlide(index);
        }
        /// <summary>
        /// Moves forward to the object at index. It stores the current slide's result, then
        /// refreshes the target's data from the change flags: it rebuilds the item source and
        /// criteria for the item chooser, and the import lines for the quantity-and-price slide.
        /// </summary>
        public override void BarItemRequestNextSlide(int index)
        {
            //Save slide result before change between slides
            ProcessSlideResult();

            IWizardObject wizardObject = ObjectsList[index];

            // Only these targets need data prepared; the other slides load from their own wizard
            // objects.
            switch (wizardObject.KeyId)
            {
                case "suppliers_chooser":
                    {
                        var suppliersSlide = getWizardSlide(wizardObject.KeyId) as EntitiesChooserWizardSlide;
                        if (suppliersSlide != null)
                        {
                            suppliersSlide.LoadDefaults = false;
                        }
                    }
                    break;
                case "items_chooser":
                    {
                        if (wizardObject is ItemsChooserWizardObject)
                        {
                            ItemsChooserWizardObject _wizardObject = (ItemsChooserWizardObject)wizardObject;

                            // Supplier or attribute changes require a new item list, and that also
                            // counts as changed items for the quantity slide.
                            if (_filterByCodeChanged)
                            {
                                _itemsChanged = true;
                                _wizardObject.Items = ProcessItemsFilterByCode();
                            }

                            // Family or advanced filter changes become a new criteria on the
                            // chooser; the item list itself is kept.
                            if (_filterCriteriaChanged)
                            {
                                _wizardObject.FilterCriteria = ProcessAllFilters();
                            }

                            var slideWizard = getWizardSlide(wizardObject.KeyId) as ItemsChooserWizardSlide;
                            if (slideWizard != null)
                            {
                                // The chooser reloads its defaults only when its source or
                                // criteria changed, so an unchanged selection survives returning
                                // to it.
                                slideWizard.LoadDefaults = _filterByCodeChanged || _filterCriteriaChanged;
                            }
                        }
                        // Both filter flags are consumed once the chooser has been updated.
                        _filterByCodeChanged = false;
                        _filterCriteriaChanged = false;
                    }
                    break;
                case "items_quantity_and_price":
                    {
                        // Reached when the item chooser was bypassed after a filter change, for
                        // example by clicking the last bar item directly; the chooser is refreshed
                        // here and its result is taken as the new item selection.
                        if (_filterByCodeChanged || _filterCriteriaChanged)
                        {
                            // Relies on the constructor placing the item chooser immediately
                            // before the quantity-and-price object.
                            if (ObjectsList[index - 1] is ItemsChooserWizardObject)
                            {
                                ItemsChooserWizardObject _wizardObject = (ItemsChooserWizardObject)ObjectsList[index - 1];
                                if (_filterByCodeChanged)
                                {
                                    _wizardObject.Items = ProcessItemsFilterByCode();
                                }

                                if (_filterCriteriaChanged)
                                {
                                    _wizardObject.FilterCriteria = ProcessAllFilters();
                                }

                                var slideWizard = getWizardSlide(_wizardObject.KeyId) as ItemsChooserWizardSlide;
                                if (slideWizard != null)
                                {
                                    slideWizard.LoadDefaults = _filterByCodeChanged || _filterCriteriaChanged;

                                    // Calling SlideLoaded makes the chooser apply its new data so
                                    // its Result reflects the updated source before it is read.
                                    slideWizard.SlideLoaded();
                                    Object result = slideWizard.Result;
                                    if (result != null && result is List<ItemBE>)
                                    {
                                        _items = result as List<ItemBE>;
                                        _itemsChanged = true;
                                    }
                                }
                            }
                        }

                        // Lines are rebuilt only when items, quantity options or price options
                        // changed; the existing lines are passed in so matching lines are reused.
                        if (_itemsChanged || _quantityChanged || _priceChanged)
                        {
                            if (wizardObject is ItemsQuantityAndPriceWizardObject)
                            {
                                ItemsQuantityAndPriceWizardObject _wizardObject = (ItemsQuantityAndPriceWizardObject)wizardObject;
                                _wizardObject.Items = ProcessItemsQuantitiesAndPrices(_wizardObject.Items);
                            }
                        }

                        // All three flags are cleared so returning without changes keeps the
                        // current lines as they are.
                        _quantityChanged = false;
                        _priceChanged = false;
                        _itemsChanged = false;
                    }
                    break;
            }

            // The last object turns off "next" and turns on finishing; going back is allowed from
            // any object except the first.
            bool mostLastSlide = index == ObjectsList.Count - 1;
            NextSlide(index, !mostLastSlide, mostLastSlide, index > 0, ObjectsList[index].KeyId);
        }
        /// <summary>
        /// Stores the current slide's result in the matching fields and raises the change flag that
        /// the result affects. Each list is compared with the stored one through a comma-joined Id
        /// string, so the same Ids in another order, such as "3,5" against "5,3", also count as a
        /// change.
        /// </summary>
        private void ProcessSlideResult()
        {
            switch (Slide.KeyId)
            {
                case "families_chooser":
                    {
                        var result = Slide.Result;
                        if (result != null && result is KeyValuePair<bool, List<ItemGroupBE>>)
                        {
                            KeyValuePair<bool, List<ItemGroupBE>> __result = (KeyValuePair<bool, List<ItemGroupBE>>)result;

                            // The all-families flag in the result's Key is stored only when the
                            // joined Id sequence differs from the stored one.
                            if (string.Join(",", _families.Select(x => x.Id)) != string.Join(",", __result.Value.Select(x => x.Id)))
                            {
                                _allFamilies = __result.Key;
                                _families = __result.Value;

                                _filterCriteriaChanged = true;
                            }
                        }
                    }
                    break;
                case "suppliers_chooser":
                    {
                        var result = Slide.Result;
                        if (result != null && result is List<Entity>)
                        {
                            List<Entity> __result = (List<Entity>)result;

                            if (string.Join(",", _suppliers.Select(x => x.Id)) != string.Join(",", __result.Select(x => x.Id)))
                            {
                                _suppliers = __result;
                                // For example, choosing 12 of 12 suppliers sets _allSuppliers, and
                                // ProcessItemsFilterByCode then skips supplier filtering.
                                _allSuppliers = _suppliers.Count == _allSuppliersList.Count;

                                _filterByCodeChanged = true;
                            }
                        }
                    }
                    break;
                case "item_attribute_filter":
                    {
                        var result = Slide.Result;
                        // The tuple holds, in order, without-attributes, with-attributes and
                        // all-attributes; the Key holds the chosen attribute values.
                        if (result != null && result is KeyValuePair<List<ItemAttributeElement>, Tuple<bool, bool, bool>>)
                        {
                            KeyValuePair<List<ItemAttributeElement>, Tuple<bool, bool, bool>> __result = (KeyValuePair<List<ItemAttributeElement>, Tuple<bool, bool, bool>>)result;

                            if (__result.Value.Item1 != _withOutAttributes)
                            {
                                _withOutAttributes = __result.Value.Item1;
                                _filterByCodeChanged = true;
                            }

                            if (__result.Value.Item2 != _withAttributes)
                            {
                                _withAttributes = __result.Value.Item2;
                                _filterByCodeChanged = true;
                            }

                            // The all-attributes choice raises a change flag, as do the
                            // with/without switches and the picked values.
                            if (__result.Value.Item3 != _allAttributes)
                            {
                                _allAttributes = __result.Value.Item3;
                                _filterByCodeChanged = true;
                            }

                            // Each chosen value is compared as "attributeId_valueId", for example
                            // "4_12". Null entries in the new list are ignored in the comparison
                            // but kept in the stored list.
                            if (string.Join(",", _attributes.Select(x => x.ItemAttributeId.ToString() + "_" + x.ItemAttributeValueId.ToString())) !=
                                string.Join(",", __result.Key.Where(x => x != null).Select(x => x.ItemAttributeId.ToString() + "_" + x.ItemAttributeValueId.ToString())))
                            {
                                _attributes = __result.Key;
                                _filterByCodeChanged = true;
                            }
                        }
                    }
                    break;
                case "item_advanced_filter":
                    {
                        var result = Slide.Result;
                        if (result != null && result is CriteriaOperator)
                        {
                            bool update = false;
                            var __result = (CriteriaOperator)result;
                            // Criteria are compared through their text form; the first non-null
                            // result always counts as a change.
                            if (_filter == null)
                            {
                                update = true;
                            }
                            else if (_filter.ToString() != __result.ToString())
                            {
                                update = true;
                            }

                            if (update)
                            {
                                _filter = __result;
                                _filterCriteriaChanged = true;
                            }
                        }
                    }
                    break;
                case "items_chooser":
                    {
                        var result = Slide.Result;
                        if (result != null && result is List<ItemBE>)
                        {
                            List<ItemBE> _result = (List<ItemBE>)result;

                            // A different item selection forces the quantity-and-price lines to be
                            // rebuilt on the next visit.
                            if (string.Join(",", _items.Select(x => x.Id)) != string.Join(",", _result.Select(x => x.Id)))
                            {
                                _items = _result;
                                _itemsChanged = true;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts the options panel built by BuildExtraGui into the intro slide each time that slide
        /// loads.
        /// </summary>
        public override void SlideLoaded()
        {
            switch (Slide.KeyId)
            {
                case "Intro":
                    {
                        if (Slide is IntroWizardSlide)
                        {
                            (Slide as IntroWizardSlide).SetExtraPanelContent(_baseOptionsGui);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Closing is always allowed, whether or not the cancel button was used.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            return true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Walks the flag dictionary one entry per recursive call, removing each key after handling
        /// it. A slide is enabled in the bar only when its flag is on and getWizardSlide finds it.
        /// Disabling any slide also disables the quantity-and-price bar item.
        /// </summary>
        private void VerifyVisualBarItem(Dictionary<string, bool> items)
        {
            if (items.Count > 0)
            {
                // On a non-empty dictionary this is always an existing entry, so firstPair.Key is
                // valid.
                var firstPair = items.FirstOrDefault();
                WizardBarItem barItem = getWizardBarItem(firstPair.Key);
                if (firstPair.Value && getWizardSlide(firstPair.Key) != null)
                {
                    if (!barItem.IsEnabled)
                    {
                        barItem.IsEnabled = true;
                    }
                }
                else
                {
                    if (barItem.IsEnabled)
                    {
                        barItem.IsEnabled = false;
                        // Turning a filter slide off also disables the final bar item; it is not
                        // re-enabled here when a slide is turned back on.
                        getWizardBarItem("items_quantity_and_price").IsEnabled = false;
                    }
                }

                // Removing the handled key shrinks the dictionary by one per call, so recursion
                // ends after at most four levels.
                items.Remove(firstPair.Key);
                VerifyVisualBarItem(items);
            }
        }

        /// <summary>
        /// Combines the family and advanced filters into one criteria for the item chooser.
        /// Families chosen as 3 and 7 together with filter F give And(Or(ItemGroup.Id = 3,
        /// ItemGroup.Id = 7), F). The result is null when neither applies.
        /// </summary>
        private CriteriaOperator ProcessAllFilters()
        {
            CriteriaOperator completeFilter = null;

            // Families add a criterion only when their slide is switched on and a subset was
            // picked.
            if (_showBarItems["families_chooser"] && !_allFamilies)
            {
                if (_families != null && _families.Count > 0)
                {
                    CriteriaOperator[] operators = new CriteriaOperator[_families.Count];
                    for (int i = 0; i < _families.Count; i++)
                    {
                        operators[i] = new BinaryOperator("ItemGroup.Id", _families[i].Id, BinaryOperatorType.Equal);
                    }

                    // A single-element array still produces a valid Or group, so one family is
                    // handled by this branch as well.
                    completeFilter = new GroupOperator(GroupOperatorType.Or, operators);
                }
                else if (_families.Count == 1)
                {
                    completeFilter = new BinaryOperator("ItemGroup.Id", _families[0].Id, BinaryOperatorType.Equal);
                }
            }

            // The advanced filter counts only while its slide is switched on, even if a filter was
            // stored earlier.
            if (_showBarItems["item_advanced_filter"] && !ReferenceEquals(_filter, null))
            {
                if (ReferenceEquals(completeFilter, null))
                {
                    completeFilter = _filter;
                }
                else
                {
                    // Both filters must hold, so the family group and the advanced filter are
                    // joined with And.
                    completeFilter = new GroupOperator(GroupOperatorType.And, completeFilter, _filter);
                }
            }

            return completeFilter;
        }

        /// <summary>
        /// Filters _allItems in code by attributes and suppliers and returns cloned items for the
        /// item chooser. Each item must pass the attribute check, when one applies, and then the
        /// supplier check. Clones keep the chooser's items separate from the global ones.
        /// </summary>
        private List<ItemBE> ProcessItemsFilterByCode()
        {
            List<ItemBE> result = new List<ItemBE>();

            // Attribute filtering applies only when the attribute slide exists and is on, and it
            // excludes something: unticked items without attributes, unticked items with
            // attributes, or a specific value set.
            bool filterAttributes = _hasAttributes && _showBarItems["item_attribute_filter"] && (!_withOutAttributes || !_withAttributes || (_withAttributes && !_allAttributes));
            bool filterSuppliers = _showBarItems["suppliers_chooser"] && !_allSuppliers;

            HashSet<string> attributes = null;
            // The value set is needed only for items with attributes when not every value is
            // accepted; keys use the same "attributeId_valueId" form as the stored selection.
            if (filterAttributes && _withAttributes && !_allAttributes)
            {
                attributes = new HashSet<string>();
                _attributes.ForEach(x => attributes.Add(x.ItemAttributeId.ToString() + "_" + x.ItemAttributeValueId.ToString()));
            }


            HashSet<string> suppliers = null;
            if (filterSuppliers)
            {
                if (_itemSupplierProvider == null)
                {
                    _itemSupplierProvider = new ItemSupplierProvider();
                }

                // The provider maps the chosen supplier KeyIds to a set of item KeyIds; an item
                // passes only when its KeyId is in that set.
                suppliers = _itemSupplierProvider.GetItemsIdsFromSuppliersIds(_suppliers.Select(x => x.KeyId));
            }


            foreach (ItemBE item in _allItems)
            {
                bool include = true;

                //Check Attributes
                if (filterAttributes)
                {
                    // Under attribute filtering an item starts excluded and must earn inclusion
                    // through one of the rules below.
                    include = false;
                    // Items with attributes pass when with-attributes is ticked and either all
                    // values are accepted or at least one of their values is chosen. For example,
                    // attribute 4 with values 11 and 12 passes for a selection containing "4_12".
                    if (item.AttributeInfo != null && item.AttributeInfo.HasAttributes)
                    {
                        if (_withAttributes)
                        {
                            if (_allAttributes)
                            {
                                include = true;
                            }
                            else
                            {
                                foreach (ItemAttribute itemAttribute in item.AttributeInfo.Attributes)
                                {
                                    foreach (ItemAttributeValue itemAttributeValue in itemAttribute.Values)
                                    {
                                        // The inner break stops at the first matching value, and
                                        // the check after the inner loop ends the outer loop as
                                        // well.
                                        if (attributes.Contains(itemAttribute.Id.ToString() + "_" + itemAttributeValue.Id.ToString()))
                                        {
                                            include = true;
                                            break;
                                        }
                                    }

                                    if (include)
                                    {
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    else if (_withOutAttributes)
                    {
                        include = true;
                    }
                }


                //Check Suppliers
                if (include && filterSuppliers)
                {
                    // The supplier check runs only on items that passed the attribute check.
                    if (!suppliers.Contains(item.KeyId))
                    {
                        include = false;
                    }
                }

                if (include)
                {
                    // The item is cloned so changes made later in the wizard do not affect the
                    // entries in the global list.
                    result.Add(item.Clone());
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the import lines from the chosen items: one line per attribute combination for
        /// items with attributes, and one line for each plain item. A line already in oldList with
        /// the same key is reused through GetItemDetailImport; the others are created with freshly
        /// computed quantity and price.
        /// </summary>
        private List<ItemDetailImport> ProcessItemsQuantitiesAndPrices(List<ItemDetailImport> oldList)
        {
            List<ItemDetailImport> result = new List<ItemDetailImport>();

            if (oldList == null)
            {
                oldList = new List<ItemDetailImport>();
            }

            // Old lines are indexed by KeyId plus AttributeCode; the keys must be unique, because
            // ToDictionary throws on a repeated key.
            Dictionary<string, ItemDetailImport> restoreOld = oldList.ToDictionary(x => x.KeyId + x.AttributeCode, y => y);

            Dictionary<int, HashSet<int>> attributes = null;
            // Groups the chosen values by attribute, for example (4,12), (4,13) and (9,2) become
            // {4: {12, 13}, 9: {2}}; it is built only when specific values limit the combinations.
            if (_hasAttributes && _showBarItems["item_attribute_filter"] && _withAttributes && !_allAttributes)
            {
                attributes = new Dictionary<int, HashSet<int>>();
                _attributes.ForEach(x =>
                {
                    if (attributes.ContainsKey(x.ItemAttributeId))
                    {
                        attributes[x.ItemAttributeId].Add(x.ItemAttributeValueId);
                    }
                    else
                    {
                        attributes.Add(x.ItemAttributeId, new HashSet<int>() { x.ItemAttributeValueId });
                    }
                });
            }


            foreach (ItemBE currenteItem in _items)
            {
                // Items with attributes expand into combinations, and plain items produce a single
                // line.
                if (currenteItem.AttributeInfo != null && currenteItem.AttributeInfo.HasAttributes)
                {
                    List<List<ItemAttributeElement>> combinations = null;
                    // With the attribute slide absent or switched off, every combination of every
                    // item is listed.
                    if (!_hasAttributes || !_showBarItems["item_attribute_filter"])
                    {
                        combinations = currenteItem.AttributeInfo.GenerateAllCombinations(false);
                        if (combinations != null)
                        {
                            foreach (List<ItemAttributeElement> combination in combinations)
                            {
                                string key = currenteItem.KeyId + ItemAttributeElement.GetKey(combination);
                                if (restoreOld.ContainsKey(key))
                                {
                                    result.Add(GetItemDetailImport(restoreOld[key]));
                                }
                                else
                                {
                                    result.Add(CreateItemDetailImport(currenteItem, combination));
                                }
                            }
                        }
                    }
                    else if (_hasAttributes && _showBarItems["item_attribute_filter"] && _withAttributes)
                    {
                        // With specific values chosen, only items that have at least one chosen
                        // attribute get combinations; the others produce no lines.
                        if (_allAttributes)
                        {
                            combinations = currenteItem.AttributeInfo.GenerateAllCombinations(false);
                        }
                        else if (currenteItem.AttributeInfo.Attributes.Exists(x => attributes.ContainsKey(x.Id)))
                        {
                            // Limits the generated combinations to the chosen values for each
                            // attribute in the map.
                            combinations = currenteItem.AttributeInfo.GenerateAllCombinationsWithSpecificValues(attributes);                            
                        }

                        // combinations stays null when the item has none of the chosen attributes,
                        // and then no line is added.
                        if (combinations != null)
                        {
                            foreach (List<ItemAttributeElement> combination in combinations)
                            {
                                string key = currenteItem.KeyId + ItemAttributeElement.GetKey(combination);
                                if (restoreOld.ContainsKey(key))
                                {
                                    result.Add(GetItemDetailImport(restoreOld[key]));
                                }
                                else
                                {
                                    result.Add(CreateItemDetailImport(currenteItem, combination));
                                }
                            }
                        }
                    }
                }
                else if (!_hasAttributes || !_showBarItems["item_attribute_filter"] || _withOutAttributes)
                {
                    // Plain items are kept unless the attribute slide is on with items without
                    // attributes unticked.
                    if (restoreOld.ContainsKey(currenteItem.KeyId))
                    {
                        result.Add(GetItemDetailImport(restoreOld[currenteItem.KeyId]));
                    }
                    else
                    {
                        result.Add(CreateItemDetailImport(currenteItem));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a new line from the item with quantity and prices computed now; attribute is
        /// null for plain items.
        /// </summary>
        private ItemDetailImport CreateItemDetailImport(ItemBE item, List<ItemAttributeElement> attribute = null)
        {
            var price = CalcPrice(item.KeyId, attribute);

            return new ItemDetailImport()
            {
                KeyId = item.KeyId,
                Description = item.Description,
                Attributes = attribute,
                Quantity = CalcQuantity(item.KeyId, attribute),
                NetPrice = price.Item1,
                RetailPrice = price.Item2
            };
        }

        /// <summary>
        /// Reuses an existing line, recalculating quantity only when the quantity options changed
        /// and prices only when the price line changed; otherwise the values already on the line
        /// are kept.
        /// </summary>
        private ItemDetailImport GetItemDetailImport(ItemDetailImport item)
        {
            if (_quantityChanged)
            {
                item.Quantity = CalcQuantity(item.KeyId, item.Attributes);
            }

            if (_priceChanged)
            {
                var price = CalcPrice(item.KeyId, item.Attributes);
                item.NetPrice = price.Item1;
                item.RetailPrice = price.Item2;
            }


            return item;
        }
        /// <summary>
        /// Computes a line's quantity from the selected mode, reading stock for the warehouse and
        /// attribute combination. Negative results become 0, and a mode not listed here also gives
        /// 0.
        /// </summary>
        private decimal CalcQuantity(string itemKeyId, List<ItemAttributeElement> attribute)
        {
            decimal quantity = 0.0m;

            // Each stock mode queries _itemStockProvider for this item, warehouse and combination;
            // only FixedQuantity avoids the lookup.
            switch (_quantityCalc)
            {
                case QuantityCalcMode.FixedQuantity:
                    quantity = _fixedQuantity;
                        break;
                case QuantityCalcMode.ExistingQuantity:
                    {
                        var itemStock = _itemStockProvider.Get(itemKeyId, _warehouse.Id, attribute);
                        quantity = itemStock.AvailableQuantity;
                    }
                    break;
                case QuantityCalcMode.StockSupplierOrderedQuantity:
                    {
                        var itemStock = _itemStockProvider.Get(itemKeyId, _warehouse.Id, attribute);
                        quantity = itemStock.SupplierOrderQuantity;
                    }
                    break;
                case QuantityCalcMode.StockClientOrderedQuantity:
                    {
                        var itemStock = _itemStockProvider.Get(itemKeyId, _warehouse.Id, attribute);
                        quantity = itemStock.CustomerOrderQuantity;
                    }
                    break;
                case QuantityCalcMode.StockSupplierConsignedQuantity:
                    {
                        var itemStock = _itemStockProvider.Get(itemKeyId, _warehouse.Id, attribute);
                        quantity = itemStock.SupplierConsignmentQuantity;
                    }
                    break;
                case QuantityCalcMode.StockClientConsignedQuantity:
                    {
                        var itemStock = _itemStockProvider.Get(itemKeyId, _warehouse.Id, attribute);
                        quantity = itemStock.CustomerConsignmentQuantity;
                    }
                    break;
                case QuantityCalcMode.MimimumStockQuantity:
                    {
                        var itemStock = _itemStockProvider.Get(itemKeyId, _warehouse.Id, attribute);
                        // Tops stock up to the minimum: with minimum 10 and available 3 this gives
                        // 7, while available 14 gives -4, which the final clamp turns into 0.
                        quantity = itemStock.MinimumQuantity - itemStock.AvailableQuantity;
                    }
                    break;
                case QuantityCalcMode.RestockQuantity:
                    {
                        var itemStock = _itemStockProvider.Get(itemKeyId, _warehouse.Id, attribute);
                        quantity = itemStock.RestockQuantity - itemStock.AvailableQuantity;
                    }
                    break;
            }

            // Clamps negative shortfalls to zero so stock already above the target imports as 0.
            return quantity >= 0 ? quantity : 0;
        }
        private Tuple<decimal?, decimal?> CalcPrice(string itemKeyId, List<ItemAttributeElement> attribute)
        {
            // Prices are produced only when the NetPrice column is shown, which the constructor
            // sets for every type except receipt and inventory.
            if (_show.HasFlag(ItemsQuantityAndPriceWizardSlide.Show.NetPrice))
            {
                // Invoices with the first combo entry selected get no prices, leaving both values
                // null.
                if(_docType != EDocumentType.Invoice || _priceLine != 0)
                {
                    decimal? netPrice = 0.0m;
                    decimal? retailPrice = 0.0m;

                    // Both prices stay at zero when the key is missing from the global dictionary
                    // or maps to null.
                    if(GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                    {
                        var item = GlobalVars.GlobalDictionaryItems[itemKeyId];
                        if (item != null)
                        {
                            // Items with attributes are priced per combination through their
                            // attribute price info; plain items use their own price for the line.
                            if (item.AttributeInfo != null && item.AttributeInfo.HasAttributes)
                            {
                                var price = item.AttributeInfo.AttributePriceInfo.GetPrice(_priceLine, attribute);

                                netPrice = price.NetPrice;
                                retailPrice = price.TaxIncludedPrice;
                            }
                            else
                            {
                                netPrice = item.NetPrice(_priceLine);
                                retailPrice = item.RetailPrice(_priceLine);
                            }
                        }
                    }

                    return new Tuple<decimal?, decimal?>(netPrice, retailPrice);
                }
            }

            // Null prices mean "not set", which differs from the zero values returned for an
            // unknown item.
            return new Tuple<decimal?, decimal?>(null, null);
        }
        #endregion

        #region enums
        /// <summary>
        /// Quantity modes offered in the intro combo; each member's display text comes from its
        /// EnumDisplayName attribute, and CalcQuantity maps each member to a stock value or the
        /// fixed amount.
        /// </summary>
        public enum QuantityCalcMode
        {
            [EnumDisplayName(40793)]
            FixedQuantity,
            [EnumDisplayName(40794)]
            ExistingQuantity,
            [EnumDisplayName(40795)]
            StockSupplierOrderedQuantity,
            [EnumDisplayName(40796)]
            StockClientOrderedQuantity,
            [EnumDisplayName(40797)]
            StockSupplierConsignedQuantity,
            [EnumDisplayName(40798)]
            StockClientConsignedQuantity,
            [EnumDisplayName(40799)]
            MimimumStockQuantity,
            [EnumDisplayName(40800)]
            RestockQuantity
        }
        #endregion
    }
}
