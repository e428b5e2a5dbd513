/*
 * Code-behind for a price-table editor that turns the view model's requests into search, dialog
 * and grid actions. The constructor sets the data context before InitializeComponent, so the
 * bindings it creates already see the view model. It then subscribes to the view model's
 * add-items, add-groups, remove-items and refresh events. Add requests open a multi-select search
 * and keep only entities of the expected type. Those entities go straight to the view model with
 * the table's three discounts or, for relative tables, after a modal dialog asks for the
 * discounts. Grid handlers tie column visibility to the kind of table and send price-line changes
 * back to the view model.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Views.CustomControls;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemPriceTableView.xaml
    /// </summary>
    public partial class ItemPriceTableView : UserControl, RalnoRa.Framework.IView<RalnoRa.ViewModel.ItemPriceTableViewModel>
    {
        #region private fields 

        /// <summary>
        /// Every handler and interface member reads this view model, and the constructor
        /// dereferences it at once.
        /// </summary>
        private ItemPriceTableViewModel _viewModel;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public ItemPriceTableView(ItemPriceTableViewModel viewModel)
        {
            this._viewModel = viewModel;
            this.DataContext = _viewModel;

            InitializeComponent();

            // The view model raises these events to ask the view for search and dialog UI that
            // needs the window; the finalizer detaches them.
            _viewModel.AddItemsGridRequest += _viewModel_AddItemsGridRequest;
            _viewModel.AddItemGroupsGridRequest += _viewModel_AddItemGroupsGridRequest;
            _viewModel.RemoveItemsGridRequest += _viewModel_RemoveItemsGridRequest;
            // Commits any pending cell edit so the edited value reaches the bound row when the
            // view model refreshes.
            _viewModel.RefreshData += (s, e) => { gridPriceTableItems.View.CommitEditing(); };
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ItemPriceTableView()
        {
            _viewModel.AddItemsGridRequest -= _viewModel_AddItemsGridRequest;
            _viewModel.AddItemGroupsGridRequest -= _viewModel_AddItemGroupsGridRequest;
            _viewModel.RemoveItemsGridRequest -= _viewModel_RemoveItemsGridRequest;
        }
        #region IView<ItemPriceTableViewModel> Members

        public ItemPriceTableViewModel ViewModel
        {
            get { return this._viewModel; }
        }

        /// <summary>
        /// Exposes the MainRibbon element declared in XAML as an untyped object for the IView
        /// contract.
        /// </summary>
        public object Ribbon { get { return this.MainRibbon; } }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        ViewModelBase RalnoRa.Framework.IView.ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
        }

        public void Show()
        {
            // Passes null to SetPriceTable, which is what Show(object) also does when its argument
            // is not a PriceTable, since the `as` cast yields null.
            _viewModel.SetPriceTable(null);
        }

        public void Show(object Entity)
        {
            _viewModel.SetPriceTable(Entity as PriceTable);
        }

        /// <summary>
        /// Column visibility is bound in code once the grid has loaded. Each column is looked up by
        /// field name and skipped if absent. Price and IsTaxIncludedPrice show only while
        /// IsAbsolutePriceTable is true, and ItemType shows only while IsRelativePriceTable is
        /// true. The binding source is the view model, not the grid row.
        /// </summary>
        private void GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is GridControl)
            {
                GridControl view = sender as GridControl;

                GridColumn priceColumn = view.Columns.GetColumnByFieldName("Price");
                if (priceColumn != null)
                {
                    priceColumn.SetBinding(GridColumn.VisibleProperty,
                        new Binding("IsAbsolutePriceTable") { Source = _viewModel, Mode = BindingMode.OneWay });
                }

                GridColumn taxColumn = view.Columns.GetColumnByFieldName("IsTaxIncludedPrice");
                if (taxColumn != null)
                {
                    taxColumn.SetBinding(GridColumn.VisibleProperty,
                        new Binding("IsAbsolutePriceTable") { Source = _viewModel, Mode = BindingMode.OneWay });
                }

                GridColumn itemTypeColumn = view.Columns.GetColumnByFieldName("ItemType");
                if (itemTypeColumn != null)
                {
                    itemTypeColumn.SetBinding(GridColumn.VisibleProperty,
                        new Binding("IsRelativePriceTable") { Source = _viewModel, Mode = BindingMode.OneWay });
                }
            }
        }

        private void _viewModel_AddItemsGridRequest(object sender, EventArgs e)
        {
            // Searches through the view model's ItemPresenter; a null result or one that is not an
            // IList ends the handler without changes.
            var itemList = Search.FindMultiple<ItemBE>(_viewModel.ItemPresenter, "", false, true) as IList;

            if (itemList == null)
            {
                return;
            }

            var itemBEList = new List<ItemBE>();
            // Drops any entry that is not an ItemBE; if none remain, nothing is added.
            foreach (object item in itemList)
            {
                if (item is ItemBE)
                {
                    itemBEList.Add(item as ItemBE);
                }
            }

            if (itemBEList.Count > 0)
            {
                // For relative tables, a modal dialog is seeded with the table's three discounts.
                // OK adds the items with the discounts the user set and closes the dialog; cancel
                // closes it without adding.
                if (_viewModel.PriceTableType == PriceTableType.Relative)
                {
                    var win = new ItemPriceTableSelectionControl(_viewModel.PriceTableDiscount1,
                        _viewModel.PriceTableDiscount2, 
                        _viewModel.PriceTableDiscount3);

                    GenericDialogView dialogView = new GenericDialogView(win, RalnoRa.Utils.Localization.Language.Translate(44146),
                        dialog =>
                        {
                            _viewModel.AddItems(itemBEList,
                                win.Discount1, win.Discount2, win.Discount3);
                            dialog.Close();
                        },
                        dialog =>
                        {
                            dialog.Close();
                        }, null, true, false);

                    dialogView.ShowDialog();
                }
                else
                {
                    // Any other table type adds the items with the table-level discounts directly,
                    // without asking.
                    _viewModel.AddItems(itemBEList,
                        _viewModel.PriceTableDiscount1, 
                        _viewModel.PriceTableDiscount2, 
                        _viewModel.PriceTableDiscount3);
                }
            }
        }

        private void _viewModel_AddItemGroupsGridRequest(object sender, EventArgs e)
        {
            // Mirrors the items handler, but searches FamiliesPresenter for ItemGroupBE entries
            // and passes them to AddGroups.
            var itemList = Search.FindMultiple<ItemGroupBE>(_viewModel.FamiliesPresenter, "", false, true) as IList;

            if (itemList == null)
            {
                return;
            }

            List<ItemGroupBE> itemBEList = new List<ItemGroupBE>();
            foreach (object item in itemList)
            {
                if (item is ItemGroupBE)
                {
                    itemBEList.Add(item as ItemGroupBE);
                }
            }

            if (itemBEList.Count > 0)
            {
                if (_viewModel.PriceTableType == PriceTableType.Relative)
                {
                    var win = new ItemPriceTableSelectionControl(_viewModel.PriceTableDiscount1,
                        _viewModel.PriceTableDiscount2, 
                        _viewModel.PriceTableDiscount3);

                    GenericDialogView dialogView = new GenericDialogView(win, RalnoRa.Utils.Localization.Language.Translate(44146),
                        dialog =>
                        {
                            _viewModel.AddGroups(itemBEList,
                                win.Discount1, win.Discount2, win.Discount3);
                            dialog.Close();
                        },
                        dialog =>
                        {
                            dialog.Close();
                        }, null, true, false);

                    dialogView.ShowDialog();
                }
                else
                {
                    _viewModel.AddGroups(itemBEList, _viewModel.PriceTableDiscount1,
                        _viewModel.PriceTableDiscount2, 
                        _viewModel.PriceTableDiscount3);
                }
            }
        }

        private void _viewModel_RemoveItemsGridRequest(object sender, EventArgs e)
        {
            // Gathers every selected row as a PriceTableItem and hands the whole list to
            // RemoveItems in one call.
            if (gridPriceTableItems.SelectedItems != null)
            {
                var priceTableItemList = new List<PriceTableItem>();
                foreach (object selectedItem in gridPriceTableItems.SelectedItems)
                {
                    PriceTableItem priceTableItem = selectedItem as PriceTableItem;
                    priceTableItemList.Add(priceTableItem);
                }

                _viewModel.RemoveItems(priceTableItemList);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ApplyMainDiscountsToAll();
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // Only edits to the ItemPriceLineId cell with a non-null new value are handled here.
            // Both the old and new values are unboxed as int.
            if (e != null && e.Cell != null && e.Cell.Property == "ItemPriceLineId" && e.Value != null)
            {
                int oldValue = (int)e.OldValue;
                int value = (int)e.Value;

                if (oldValue != value && e.Row != null && e.Row is PriceTableItem)
                {
                    PriceTableItem priceTableItem = (PriceTableItem)e.Row;
                    _viewModel.UpdatePrice(priceTableItem, value);
                    e.Handled = true;
                    (sender as TableView).CommitEditing();
                }
            }
        }

        private void BeforeShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            // A Price cell can be edited only while its row's ItemPriceLineId is 0. A row with id
            // 5 gets e.Cancel = true, so no editor opens.
            if (e.Column.FieldName == "Price" && e.Row != null && e.Row is PriceTableItem)
            {
                PriceTableItem priceTableItem = (PriceTableItem)e.Row;
                e.Cancel = priceTableItem.ItemPriceLineId != 0;
            }
        }
        #endregion
    }
}
