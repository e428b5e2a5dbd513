/*
 * Form that shows the pizza configuration rows tied to an item, recalculates their prices after
 * the item's price has changed, and saves them. Build creates the two selector combos first and
 * only then builds the table, because the initial calculation reads their selections. Each row
 * keeps a hidden BasePrice, and every recalculation starts from it: it either scales BasePrice by
 * how the item's retail price at the chosen level moved or replaces it with that retail price
 * outright. Changing either combo recalculates the grid, and OK writes each row's Price and
 * ItemDescription back through ItemProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gdk;
using Gtk;
using Application = Gtk.Application;
using TreeIter = Gtk.TreeIter;
using TreePath = Gtk.TreePath;
using TreeModel = Gtk.TreeModel;
using TreeView = Gtk.TreeView;
using Action = System.Action;

namespace XRest
{
    public class PizzaPriceUpdateUI : CommonFormUI
    {
        private XDctrListView _grid;
        private ComboBoxXD _cmbPriceRange;
        private ComboBoxXD _cmbModeCalculation;
        private readonly ItemBE _currentItem;
        private readonly ItemBE _itemBeforeUpdate;

        /// <summary>
        /// The items must be assigned before Build, since building the table reads _currentItem;
        /// itemBeforeUpdate supplies the reference prices for proportional mode.
        /// </summary>
        public PizzaPriceUpdateUI(Gtk.Window parentForm, ItemBE currentItem, ItemBE itemBeforeUpdate)
            : base(parentForm, 800, 600, string.Empty, Language.Translate(32372))
        {
            Initialize(FormType.OkCancelForm, true);
            this._currentItem = currentItem;
            this._itemBeforeUpdate = itemBeforeUpdate;
            this.Build();
        }

        public void Build()
        {
            var priceRangeOptions = new[]
            {
                Language.Translate(10761) + " 1",
                Language.Translate(10761) + " 2",
                Language.Translate(10761) + " 3",
                Language.Translate(10761) + " 4",
                Language.Translate(10761) + " 5"
            };

            var calculationModeOptions = new[] { Language.Translate(47478), Language.Translate(47479) };

            // The combos are created before BuildRelatedPizzaPriceTable runs because
            // ApplyCalculationToTable reads their Active indexes.
            _cmbPriceRange = CreateComboBox(priceRangeOptions, 125, OnPriceRangeChanged);
            _cmbModeCalculation = CreateComboBox(calculationModeOptions, 150, OnModeCalculationChanged);

            var labelPriceRange = CreateLabel(Language.Translate(4161));
            var labelModeCalculation = CreateLabel(Language.Translate(47477));

            var header = new HBox();
            header.PackStart(labelPriceRange, false, true, 5);
            header.PackStart(_cmbPriceRange, false, true, 5);
            header.PackStart(labelModeCalculation, false, true, 5);
            header.PackStart(_cmbModeCalculation, false, true, 5);
            this.Content.PackStart(header, false, true, 5);

            var dataTable = this.BuildRelatedPizzaPriceTable();
            this._grid = new XDctrListView(dataTable)
            {
                Sortable = false,
                FontSize = ViewUtils.scaleHeight(12),
                ShowLineColor = true,
                GrideLines = TreeViewGridLines.None
            };

            if (dataTable != null)
            {
                this._grid.SetColumnsProperties(GetColumns());
                // One flag per column; only index 5, the Price entry in GetColumns, can be edited,
                // and it is the same column the keyboard writes to.
                this._grid.EditableColumns = new[] { false, false, false, false, false, true, false };
                this._grid.SetColumnsVisibility("BasePrice", false);
            }

            this._grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            this.Content.PackStart(this._grid, true, true, 5);
            this.ShowAll();
        }

        private Label CreateLabel(string text)
        {
            var label = new Label(text);
            SkinUtilsUI.Font.SetLabelFontColor(label, "white");
            return label;
        }

        /// <summary>
        /// Active is set in the initializer before the handler is attached, so the initial
        /// selection does not trigger a refresh.
        /// </summary>
        private ComboBoxXD CreateComboBox(string[] content, int widthRequest, EventHandler onChanged)
        {
            var combo = new ComboBoxXD(content)
            {
                Active = 0,
                HasEntry = false,
                WidthRequest = ViewUtils.scale(widthRequest)
            };

            if (onChanged != null)
            {
                combo.Changed += onChanged;
            }

            return combo;
        }

        /// <summary>
        /// Returns null when there is no item, and returns a null or empty result unchanged.
        /// Otherwise it adds BasePrice if needed, seeds it from Price where it is null or zero, and
        /// runs the initial calculation.
        /// </summary>
        private DataTable BuildRelatedPizzaPriceTable()
        {
            if (this._currentItem == null)
            {
                return null;
            }

            var dataProvider = new ItemProvider();
            var relatedItems = dataProvider.GetRelatedPizza(this._currentItem.KeyId);

            if (relatedItems == null || relatedItems.Rows.Count == 0)
            {
                return relatedItems;
            }

            if (!relatedItems.Columns.Contains("BasePrice"))
            {
                relatedItems.Columns.Add("BasePrice", typeof(decimal));
            }

            foreach (DataRow row in relatedItems.Rows)
            {
                row["ItemDescription"] = this._currentItem.Description;
                // Seeding BasePrice only when it is empty or zero keeps any stored base, so
                // recalculations start from the configured price rather than from an already
                // scaled one.
                if (row["BasePrice"] == DBNull.Value || Convert.ToDecimal(row["BasePrice"]) == decimal.Zero)
                {
                    row["BasePrice"] = row.GetValueOrFallback<decimal>("Price");
                }
            }

            this.ApplyCalculationToTable(relatedItems);
            return relatedItems;
        }

        /// <summary>
        /// Each entry is "header,column,alignment" for SetColumnsProperties.
        /// </summary>
        private static string[] GetColumns()
        {
            var columns = new List<string>
            {
                "Pizza,KeyId,left",
                Language.Translate(70) + ",Description,left",
                "Id,Id,left",
                Language.Translate(14043) + ",ItemKeyId,left",
                Language.Translate(70) + ",ItemDescription,left",
                Language.Translate(12324) + ",Price,right"
            };

            return columns.ToArray();
        }
        
        /// <summary>
        /// After a yes answer, each row's Id selects the configuration to update, and price and
        /// description are written by two separate calls per row. If any call throws, the error is
        /// shown and the form stays open; rows already written are not undone here.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(2116))
                == MessageDG.MessageResponse.Yes)
            {
                try
                {
                    var itemProvider = new ItemProvider();

                    // Reads the grid ONCE for everything
                    var dataTable = this._grid.GetDataTable();

                    if (dataTable != null)
                    {
                        for (var i = 0; i < dataTable.Rows.Count; i++)
                        {
                            var configId = Convert.ToInt32(dataTable.Rows[i]["Id"].ToString());
                            var updatedPrice = StringUtils.StringToDecimal(dataTable.Rows[i]["Price"].ToString());
                            var updatedDescription = dataTable.Rows[i]["ItemDescription"].ToString();

                            itemProvider.UpdatePizzaConfigItemPrice(configId, updatedPrice);
                            itemProvider.UpdatePizzaConfigItemDescription(configId, updatedDescription);
                        }
                    }

                    this.Destroy();
                }
                catch (Exception ex)
                {
                    MessageDG.ShowError(this,string.Empty, ex.Message);
                }
            }
        }

        public override void FormButtonKeyboard_Clicked(XDctrButtonWT button)
        {
            // Acts only when a row is selected and focus is in an entry or the grid itself.
            if (_grid == null || _grid.SelectedRow < 0) return;

            var focus = Focus;
            if (!(focus is Entry || focus is TreeView))
                return;

            var form = new EmployeeKeyboardWT(Language.Translate(61), this);
            // The typed value goes straight into column 5 (Price) of the selected row.
            form.OnOKClickedEvent += (value) =>
            {
                var price = Convert.ToDecimal(value);
                _grid.SetValue(_grid.SelectedRow, 5, price);
            };
        }

        /// <summary>
        /// Combo index 0 to 4 maps to retail price level 1 to 5.
        /// </summary>
        private decimal GetSelectedRetailPrice(ItemBE currentItem)
        {
            return currentItem.RetailPrice(this._cmbPriceRange.Active + 1);
        }

        /// <summary>
        /// Scales the configured pizza price by the ratio of the item's new to old retail price at
        /// the selected level. The result is rounded to the currency's item decimal places, with
        /// midpoints rounded away from zero. For example, old 10.00, new 12.00 and configured 8.00
        /// give 12.00 × 8.00 / 10.00 = 9.60. A zero old price returns zero instead of dividing.
        /// </summary>
        private decimal CalculateProporcionalPrice(ItemBE currentItem, ItemBE itemBeforeUpdate, decimal configuredPizzaPrice)
        {
            var currentRetailPrice = GetSelectedRetailPrice(currentItem);
            var referenceRetailPrice = GetSelectedRetailPrice(itemBeforeUpdate);

            if (referenceRetailPrice == decimal.Zero)
            {
                return decimal.Zero;
            }

            var proportionalPrice = (currentRetailPrice * configuredPizzaPrice) / referenceRetailPrice;
            return Math.Round(proportionalPrice,
                GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
        }

        private void ApplyCalculationToTable(DataTable dt)
        {
            // Index 0 selects proportional mode. Any other index, or a null combo (the comparison
            // is then false), gives every row the item's current retail price.
            var useProportional = this._cmbModeCalculation?.Active == 0;
            var currentRetailPrice = this.GetSelectedRetailPrice(this._currentItem);

            foreach (DataRow row in dt.Rows)
            {
                row["ItemDescription"] = this._currentItem.Description;
                var basePrice = row.GetValueOrFallback<decimal>("BasePrice");
                row["Price"] = useProportional
                    ? this.CalculateProporcionalPrice(this._currentItem, this._itemBeforeUpdate, basePrice)
                    : currentRetailPrice;
            }
        }

        /// <summary>
        /// Recomputes Price from BasePrice, so manual edits in the Price column are overwritten
        /// whenever a combo changes, and switching back and forth does not compound the scaling.
        /// </summary>
        private void RefreshGridPrices()
        {
            if (this._grid == null)
            {
                return;
            }

            var dataTable = this._grid.GetDataTable();
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return;
            }

            this.ApplyCalculationToTable(dataTable);
            this._grid.ModifyDataTable(dataTable);
        }

        private void OnPriceRangeChanged(object sender, EventArgs e)
        {
            this.RefreshGridPrices();
        }

        private void OnModeCalculationChanged(object sender, EventArgs e)
        {
            this.RefreshGridPrices();
        }

    }
}
