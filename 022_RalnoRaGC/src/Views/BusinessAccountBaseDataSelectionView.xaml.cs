/*
 * Runs a dialog window where the user ticks rows in four DevExpress grids, all driven by one view
 * model built from the supplied TreasuryBaseDataObject list. Once the window has loaded, each
 * grid's "Ispicked" column gets a header template. The view model holds a tri-state header value
 * for each grid. Row edits recompute that value from the rows the grid currently shows, and a
 * header change writes the new value to the visible rows while clearing the hidden ones.
 * GetVisibleRows is the shared helper that maps a grid's visible rows back to the matching view
 * model list. OK asks the view model to save, and the window closes with true only when the view
 * model raises RequestDialogResult; Cancel closes it with false.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para BusinessAccountBaseDataSelectionView.xaml
    /// </summary>
    public partial class BusinessAccountBaseDataSelectionView : DXWindow
    {
        /// <summary>
        /// View model created in the constructor and also used as the DataContext. Every handler
        /// below reads and writes selection state through it, and its four lists (TypeData,
        /// AccountData, HeadingsData, CategoriesData) are paired with the grids.
        /// </summary>
        private BusinessAccountBaseDataSelectionViewModel _viewModel;
        /// <summary>
        /// windowType chooses the title and icon. A value of 1 uses translation 34560 and the
        /// customer account-book icon; any other value, such as 0 or 2, uses 34561 and the vendor
        /// icon. The value is also passed on to the view model.
        /// </summary>
        public BusinessAccountBaseDataSelectionView(List<TreasuryBaseDataObject> availableData, int windowType)
        {
            _viewModel = new BusinessAccountBaseDataSelectionViewModel(availableData, windowType);
            
            // DataContext is set before InitializeComponent, so the bindings created there find
            // the view model already in place.
            DataContext = _viewModel;
            if (windowType == 1)
            {
                _viewModel.Title = RalnoRa.Utils.Localization.Language.Translate(34560);
                // DXToolWindow receives this window and a style holding an absolute pack URI to an
                // icon in the RalnoRa.Resources assembly.
                DXToolWindow toolWindow = new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book-customer.png", IconPathType = UriKind.Absolute });
            }
            else
            {
                _viewModel.Title = RalnoRa.Utils.Localization.Language.Translate(34561);
                DXToolWindow toolWindow = new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book-vendor.png", IconPathType = UriKind.Absolute });
            }
            InitializeComponent();

            // The view model closes the window through RequestDialogResult and reports background
            // work through the ProgressBar event.
            _viewModel.RequestDialogResult += RequestDialogResult;

            _viewModel.ProgressBar += ProgressBarAction;

            Loaded += WindowLoaded;
        }
        #region Gestion de Eventos de Formulario

        /// <summary>
        /// Gives the "Ispicked" column of each of the four grids the same settings: a header
        /// template looked up by name in that grid's resources, sorting, filtering, grouping,
        /// moving and resizing allowed, pinned to the left edge, and cell editing turned off. A
        /// grid without that column is skipped. FindResource throws if the named template cannot be
        /// found.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            #region Parameterize DX controls
            #region Grid AccountType Columns

            GridColumn doctype_column = GridBaseDataAccountType.Columns.GetColumnByFieldName("Ispicked");

            if (doctype_column != null)
            {
                // The resource under this key must be a DataTemplate, otherwise the cast throws
                // InvalidCastException.
                doctype_column.HeaderTemplate = (DataTemplate)GridBaseDataAccountType.FindResource("GridBaseDataAccountTypeColumnHeader");
                doctype_column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                doctype_column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                doctype_column.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                doctype_column.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                doctype_column.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                // FixedStyle.Left keeps the column at the left edge while the grid scrolls
                // horizontally.
                doctype_column.Fixed = FixedStyle.Left;
                doctype_column.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
            }

            #endregion

            #region Grid Accounts Columns

            GridColumn listofdoc_column = GridBaseDataAccounts.Columns.GetColumnByFieldName("Ispicked");

            if (listofdoc_column != null)
            {
                listofdoc_column.HeaderTemplate = (DataTemplate)GridBaseDataAccounts.FindResource("GridBaseDataAccountsColumnHeader");
                listofdoc_column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                listofdoc_column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                listofdoc_column.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                listofdoc_column.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                listofdoc_column.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                listofdoc_column.Fixed = FixedStyle.Left;
                listofdoc_column.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
            }

            #endregion

            #region Grid Heading Columns

            GridColumn header_column = GridBaseDataHeadings.Columns.GetColumnByFieldName("Ispicked");

            if (header_column != null)
            {
                header_column.HeaderTemplate = (DataTemplate)GridBaseDataHeadings.FindResource("GridBaseDataHeadingsColumnHeader");
                header_column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                header_column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                header_column.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                header_column.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                header_column.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                header_column.Fixed = FixedStyle.Left;
                header_column.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
            }


            #endregion

            #region Grid Category Columns

            GridColumn category_column = GridBaseDataCategories.Columns.GetColumnByFieldName("Ispicked");

            if (category_column != null)
            {
                category_column.HeaderTemplate = (DataTemplate)GridBaseDataCategories.FindResource("GridBaseDataCategoriesColumnHeader");
                category_column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                category_column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                category_column.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                category_column.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                category_column.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                category_column.Fixed = FixedStyle.Left;
                category_column.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
            }

            #endregion
            #endregion
        }
        /// <summary>
        /// Only asks the view model to save; the window stays open until the view model raises
        /// RequestDialogResult.
        /// </summary>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveBaseData();
        }
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and returns false
            // to the caller. On a window opened any other way, WPF throws
            // InvalidOperationException, which is not caught here.
            DialogResult = false;
        }
        /// <summary>
        /// Closes the window with a true result. Any exception from the assignment, such as the
        /// InvalidOperationException WPF raises when the window was not opened with ShowDialog, is
        /// caught and discarded, and the window stays open.
        /// </summary>
        private void RequestDialogResult(object sender, RequestEventArgsViewModel e)
        {
            try
            {
                DialogResult = true;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns the items of gridList that the grid currently shows, so that rows hidden by
        /// filtering can be told apart. No visible rows gives an empty collection. If the visible
        /// count equals the list length, for example 12 items and 12 visible rows, the whole list
        /// is copied in list order without reading the grid. Otherwise, with 12 items and a filter
        /// leaving 3 rows, the loop reads 3 grid rows and adds each one found in gridList, in grid
        /// order.
        /// </summary>
        private ObservableCollection<TreasuryBaseDataObject> GetVisibleRows(GridControl grid, List<TreasuryBaseDataObject> gridList)
        {
            ObservableCollection<TreasuryBaseDataObject> visibleSales = new ObservableCollection<TreasuryBaseDataObject>();
            if (grid.VisibleRowCount > 0)
            {
                // Equal counts are taken to mean that every item is visible.
                if (grid.VisibleRowCount == gridList.Count())
                {
                    visibleSales = new ObservableCollection<TreasuryBaseDataObject>(gridList);
                }
                else
                {
                    TreasuryBaseDataObject grid_doc = null;

                    TreasuryBaseDataObject sales_doc = null;

                    for (int row_index = 0; row_index < grid.VisibleRowCount; row_index++)
                    {
                        // GetRow is called with each index from 0 up to VisibleRowCount - 1. Any
                        // row that is not a TreasuryBaseDataObject comes back null from the as
                        // cast and is skipped.
                        grid_doc = grid.GetRow(row_index) as TreasuryBaseDataObject;

                        if (grid_doc != null)
                        {
                            // Matches with ==, so which list entry counts as the same row depends
                            // on the equality defined for TreasuryBaseDataObject; the first match
                            // is taken.
                            sales_doc = (from x in gridList where x == grid_doc select x).FirstOrDefault();

                            if (sales_doc != null)
                            {
                                visibleSales.Add(sales_doc);

                            }
                        }
                    }
                }
            }

            return visibleSales;
        }
        /// <summary>
        /// Keeps the headings header value in step with row edits: all visible rows picked gives
        /// true, none gives false, and a mix gives null. For example, 5 visible rows with 2 picked
        /// fall to the last branch and set null. With no visible rows, 0 equals 0, so the header
        /// becomes true. Only edits to the "Ispicked" column trigger this.
        /// </summary>
        private void GridBaseDataHeadings_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if ((e.Column.FieldName != null && e.Column.FieldName == "Ispicked"))
            {
                // CommitEditing pushes the pending cell value into the data item first, so the
                // count below includes the row just edited.
                GridBaseDataHeadings.View.CommitEditing();

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataHeadings, _viewModel.HeadingsData);

                int itemsSelected = 0;

                foreach (TreasuryBaseDataObject item in visibleRows)
                {
                    if (item.Ispicked)
                    {
                        itemsSelected++;
                    }
                }

                if (itemsSelected == visibleRows.Count)
                {
                    // Each assignment is guarded, so the property setter runs only when the value
                    // actually changes.
                    if (_viewModel.GridBaseDataHeadingsGridHeaderIsChecked != true)
                    {
                        _viewModel.GridBaseDataHeadingsGridHeaderIsChecked = true;
                    }
                }
                else if (itemsSelected == 0)
                {
                    if (_viewModel.GridBaseDataHeadingsGridHeaderIsChecked != false)
                    {
                        _viewModel.GridBaseDataHeadingsGridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (_viewModel.GridBaseDataHeadingsGridHeaderIsChecked != null)
                    {
                        _viewModel.GridBaseDataHeadingsGridHeaderIsChecked = null;
                    }
                }
            }
        }
        /// <summary>
        /// Same tri-state rule as the headings handler, applied to GridBaseDataAccounts and
        /// AccountData.
        /// </summary>
        private void GridBaseDataAccounts_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if ((e.Column.FieldName != null && e.Column.FieldName == "Ispicked"))
            {
                GridBaseDataAccounts.View.CommitEditing();

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataAccounts, _viewModel.AccountData);

                int itemsSelected = 0;

                foreach (TreasuryBaseDataObject item in visibleRows)
                {
                    if (item.Ispicked)
                    {
                        itemsSelected++;
                    }
                }

                if (itemsSelected == visibleRows.Count)
                {
                    if (_viewModel.GridBaseDataAccountsGridHeaderIsChecked != true)
                    {
                        _viewModel.GridBaseDataAccountsGridHeaderIsChecked = true;
                    }
                }
                else if (itemsSelected == 0)
                {
                    if (_viewModel.GridBaseDataAccountsGridHeaderIsChecked != false)
                    {
                        _viewModel.GridBaseDataAccountsGridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (_viewModel.GridBaseDataAccountsGridHeaderIsChecked != null)
                    {
                        _viewModel.GridBaseDataAccountsGridHeaderIsChecked = null;
                    }
                }
            }
        }
        /// <summary>
        /// Same tri-state rule as the headings handler, applied to GridBaseDataAccountType and
        /// TypeData.
        /// </summary>
        private void GridBaseDataAccountType_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if ((e.Column.FieldName != null && e.Column.FieldName == "Ispicked"))
            {
                GridBaseDataAccountType.View.CommitEditing();

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataAccountType, _viewModel.TypeData);

                int itemsSelected = 0;

                foreach (TreasuryBaseDataObject item in visibleRows)
                {
                    if (item.Ispicked)
                    {
                        itemsSelected++;
                    }
                }

                if (itemsSelected == visibleRows.Count)
                {
                    if (_viewModel.GridBaseDataAccountTypeGridHeaderIsChecked != true)
                    {
                        _viewModel.GridBaseDataAccountTypeGridHeaderIsChecked = true;
                    }
                }
                else if (itemsSelected == 0)
                {
                    if (_viewModel.GridBaseDataAccountTypeGridHeaderIsChecked != false)
                    {
                        _viewModel.GridBaseDataAccountTypeGridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (_viewModel.GridBaseDataAccountTypeGridHeaderIsChecked != null)
                    {
                        _viewModel.GridBaseDataAccountTypeGridHeaderIsChecked = null;
                    }
                }
            }
        }
        /// <summary>
        /// Same tri-state rule as the headings handler, applied to GridBaseDataCategories and
        /// CategoriesData.
        /// </summary>
        private void GridBaseDataCategories_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if ((e.Column.FieldName != null && e.Column.FieldName == "Ispicked"))
            {
                GridBaseDataCategories.View.CommitEditing();

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataCategories, _viewModel.CategoriesData);

                int itemsSelected = 0;

                foreach (TreasuryBaseDataObject item in visibleRows)
                {
                    if (item.Ispicked)
                    {
                        itemsSelected++;
                    }
                }

                if (itemsSelected == visibleRows.Count)
                {
                    if (_viewModel.GridBaseDataCategoriesGridHeaderIsChecked != true)
                    {
                        _viewModel.GridBaseDataCategoriesGridHeaderIsChecked = true;
                    }
                }
                else if (itemsSelected == 0)
                {
                    if (_viewModel.GridBaseDataCategoriesGridHeaderIsChecked != false)
                    {
                        _viewModel.GridBaseDataCategoriesGridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (_viewModel.GridBaseDataCategoriesGridHeaderIsChecked != null)
                    {
                        _viewModel.GridBaseDataCategoriesGridHeaderIsChecked = null;
                    }
                }
            }
        }
        #region GridBaseDataAccountType

        /// <summary>
        /// Applies the header editor's new value to the account-type rows. It runs only when the
        /// grid has a non-empty items source and the new value is a bool, so a null header value is
        /// ignored. The items source is cast to IList, which throws if it is some other collection
        /// type.
        /// </summary>
        private void GridBaseDataAccountTypeColumnHeader_ValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GridBaseDataAccountType.ItemsSource != null && ((System.Collections.IList)GridBaseDataAccountType.ItemsSource).Count > 0 && e.NewValue is bool)
            {
                _viewModel.GridBaseDataAccountTypeGridHeaderIsChecked = (bool)e.NewValue;

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataAccountType, _viewModel.TypeData);

                // Every row of TypeData is written. Rows the grid shows take the header value, and
                // rows hidden by filtering are set to false. For example, with 8 rows, 3 visible
                // and the header ticked, 3 rows end up picked and 5 cleared.
                foreach (TreasuryBaseDataObject row in _viewModel.TypeData)
                {
                    // Contains scans visibleRows for each row, so the work grows with rows times
                    // visible rows.
                    if (visibleRows.Contains(row))
                    {
                        row.Ispicked = (bool)e.NewValue;
                    }
                    else
                    {
                        row.Ispicked = false;
                    }
                }

                // RefreshData makes the grid re-read its rows, so the changed Ispicked values are
                // shown.
                GridBaseDataAccountType.RefreshData();
            }
        }
        #endregion

        #region GridBaseDataAccounts

        /// <summary>
        /// Same as the account-type header handler, for GridBaseDataAccounts and AccountData.
        /// </summary>
        private void GridBaseDataAccountsColumnHeader_ValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GridBaseDataAccounts.ItemsSource != null && ((System.Collections.IList)GridBaseDataAccounts.ItemsSource).Count > 0 && e.NewValue is bool)
            {
                _viewModel.GridBaseDataAccountsGridHeaderIsChecked = (bool)e.NewValue;

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataAccounts, _viewModel.AccountData);

                foreach (TreasuryBaseDataObject row in _viewModel.AccountData)
                {
                    if (visibleRows.Contains(row))
                    {
                        row.Ispicked = (bool)e.NewValue;
                    }
                    else
                    {
                        row.Ispicked = false;
                    }
                }

                GridBaseDataAccounts.RefreshData();
            }
        }
        #endregion

        #region GridBaseDataHeadings

        /// <summary>
        /// Same as the account-type header handler, for GridBaseDataHeadings and HeadingsData.
        /// </summary>
        private void GridBaseDataHeadingsColumnHeader_ValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GridBaseDataHeadings.ItemsSource != null && ((System.Collections.IList)GridBaseDataHeadings.ItemsSource).Count > 0 && e.NewValue is bool)
            {
                _viewModel.GridBaseDataHeadingsGridHeaderIsChecked = (bool)e.NewValue;

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataHeadings, _viewModel.HeadingsData);

                foreach (TreasuryBaseDataObject row in _viewModel.HeadingsData)
                {
                    if (visibleRows.Contains(row))
                    {
                        row.Ispicked = (bool)e.NewValue;
                    }
                    else
                    {
                        row.Ispicked = false;
                    }
                }

                GridBaseDataHeadings.RefreshData();
            }
        }
        #endregion

        #region GridBaseDataCategories

        /// <summary>
        /// Same as the account-type header handler, for GridBaseDataCategories and CategoriesData.
        /// </summary>
        private void GridBaseDataCategoriesColumnHeader_ValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GridBaseDataCategories.ItemsSource != null && ((System.Collections.IList)GridBaseDataCategories.ItemsSource).Count > 0 && e.NewValue is bool)
            {
                _viewModel.GridBaseDataCategoriesGridHeaderIsChecked = (bool)e.NewValue;

                ObservableCollection<TreasuryBaseDataObject> visibleRows = GetVisibleRows(this.GridBaseDataCategories, _viewModel.CategoriesData);

                foreach (TreasuryBaseDataObject row in _viewModel.CategoriesData)
                {
                    if (visibleRows.Contains(row))
                    {
                        row.Ispicked = (bool)e.NewValue;
                    }
                    else
                    {
                        row.Ispicked = false;
                    }
                }

                GridBaseDataCategories.RefreshData();
            }
        }
        #endregion


        /// <summary>
        /// Handles the view model's ProgressBar event in two modes chosen by the sender. A
        /// BackgroundActionsWorker sender starts the progress display, and a string sender names a
        /// step. The worker branch uses the controls directly, so that event must be raised on the
        /// UI thread. The string branches go through Dispatcher.Invoke, which runs the update
        /// synchronously on the window's thread and so can be reached from a worker thread. Any
        /// other sender type fails the string cast.
        /// </summary>
        private void ProgressBarAction(object sender, EventArgs e)
        {
            if (sender is BackgroundActionsWorker)
            {
                this.ProgressBarPanel.Visibility = Visibility.Visible;

                this.ProgressBar.Value = 0;

                // Maximum equals the worker's ActionCount, so with 4 actions, four
                // "ActionCompleted" messages fill the bar.
                this.ProgressBar.Maximum = ((BackgroundActionsWorker)sender).ActionCount;

                // The grids and both buttons are disabled, so selections cannot change and OK or
                // Cancel cannot be pressed while the work runs.
                this.GridBaseDataAccounts.IsEnabled = false;
                this.GridBaseDataAccountType.IsEnabled = false;
                this.GridBaseDataCategories.IsEnabled = false;
                this.GridBaseDataHeadings.IsEnabled = false;
                this.btOk.IsEnabled = false;
                this.btCancel.IsEnabled = false;
            }
            else
            {
                string message = (string)sender;

                // Messages other than the three below are ignored.
                switch (message)
                {
                    case "ActionStarted":
                        this.Dispatcher.Invoke(() =>
                        {
                            // e must be a BackgroundActionStartedArgs here; with any other type
                            // the as cast yields null and reading Description throws.
                            this.ProgressBarMessage.Content = (e as BackgroundActionStartedArgs).Description;
                        });
                        break;
                    case "ActionCompleted":
                        this.Dispatcher.Invoke(() =>
                        {
                            // Each completed action advances the bar by one step.
                            this.ProgressBar.Value = this.ProgressBar.Value + 1;

                        });
                        break;
                    case "WorkCompleted":
                        this.Dispatcher.Invoke(() =>
                        {
                            // Hides the bar control itself and re-enables the four grids.
                            this.ProgressBar.Visibility = Visibility.Hidden;

                            this.GridBaseDataAccounts.IsEnabled = true;
                            this.GridBaseDataAccountType.IsEnabled = true;
                            this.GridBaseDataCategories.IsEnabled = true;
                            this.GridBaseDataHeadings.IsEnabled = true;
                        });
                        break;
                }
            }
        }
        #endregion
    }
}
