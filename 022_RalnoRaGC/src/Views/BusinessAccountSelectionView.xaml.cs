/*
 * Code-behind for a dialog that lists ledger entries from a BusinessAccountTransferViewModel
 * supplied by the caller, which shares the instance rather than creating it here. The window icon
 * depends on whether the view model represents an amount transfer. The view model can close the
 * window with a true result by raising RequestDialogResult, and Cancel closes it with false. The
 * IsChecked column has a three-state header checkbox. Setting the header applies the value to the
 * rows that pass the grid's filter and unchecks all the others. Editing a row checkbox recomputes
 * the header from the visible rows. GetVisibleRows maps the grid's visible rows back to items of
 * LedgersToDeposit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BusinessAccountSelectionView.xaml
    /// </summary>
    public partial class BusinessAccountSelectionView : DevExpress.Xpf.Core.DXWindow
    {
        private BusinessAccountTransferViewModel _viewModel;

        public BusinessAccountSelectionView(BusinessAccountTransferViewModel vm)
        {
            _viewModel = vm;
            this.DataContext = _viewModel;

            var businessAccountRole = RalnoRa.Utils.GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == vm.BusinessAccountSource);
            if (_viewModel.IsAmountTransfer)
            {
                DXToolWindow tw = new DXToolWindow(this, new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/check-banknote.png",
                    IconPathType = UriKind.Absolute
                });
            }
            else
            {
                DXToolWindow tw = new DXToolWindow(this, new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/query-export.png",
                    IconPathType = UriKind.Absolute
                });
            }

            // The subscription is made before the window is shown, so any later request from the
            // view model closes this dialog with a true result.
            _viewModel.RequestDialogResult += new EventHandler<RalnoRa.Utils.RequestEventArgsViewModel>(this.RequestDialogResult);
            InitializeComponent();
            // Column settings are applied in Loaded, after the grid columns from the XAML exist.
            this.Loaded += WindowLoaded;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // The lookup returns null when no column is bound to IsChecked, and then nothing is
            // configured.
            var columnWithHeader = GridLedgerToDeposit.Columns.GetColumnByFieldName("IsChecked");
            if (columnWithHeader != null)
            {
                // The header template is expected to hold the header checkbox that raises
                // GridLedgerToDepositColumnHeader_ValueChanged.
                columnWithHeader.HeaderTemplate = (DataTemplate)GridLedgerToDeposit.FindResource("GridLedgerToDepositColumnHeader");
                columnWithHeader.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                // The checkbox column is pinned left and cannot be sorted, filtered, grouped,
                // moved or resized, but its cells remain editable.
                columnWithHeader.Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                columnWithHeader.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
            }

            var columnWithHeader1 = GridLedgerToDeposit.Columns.GetColumnByFieldName("IsChecked");
            if (columnWithHeader1 != null)
            {
                columnWithHeader1.HeaderTemplate = (DataTemplate)GridLedgerToDeposit.FindResource("GridLedgerToDepositColumnHeader");
                columnWithHeader1.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader1.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader1.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader1.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader1.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                columnWithHeader1.Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                columnWithHeader1.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
            }
        }

        private void RequestDialogResult(object sender, RalnoRa.Utils.RequestEventArgsViewModel e)
        {
            this.DialogResult = true;
        }

        private void GridLedgerToDepositColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // The header is ignored when the grid has no items or the new value is not a bool, so
            // a null (indeterminate) header changes no rows.
            if (GridLedgerToDeposit.ItemsSource != null && ((System.Collections.IList)GridLedgerToDeposit.ItemsSource).Count > 0 && e.NewValue is bool)
            {
                _viewModel.setNewHeaderIsChecked((bool)e.NewValue);
                ObservableCollection<BusinessAccountLedgerWithWindowParameters> visibleRows = GetVisibleRows(GridLedgerToDeposit, _viewModel.LedgersToDeposit);
                // Rows hidden by a filter are set to false rather than left as they were, so a
                // header check never leaves hidden rows selected.
                foreach (var i in _viewModel.LedgersToDeposit)
                {
                    if (visibleRows.Contains(i))
                    {
                        i.IsChecked = (bool)e.NewValue;
                    }
                    else
                    {
                        i.IsChecked = false;
                    }
                }
                // The grid is refreshed so it shows the IsChecked values written directly to the
                // items.
                GridLedgerToDeposit.RefreshData();
            }
        }

        private void GridOldLedgerDocuments_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName != null && e.Column.FieldName == "IsChecked")
            {
                // The pending edit is committed first so the item being edited already holds its
                // new IsChecked value when the rows are counted.
                GridLedgerToDeposit.View.CommitEditing();
                ObservableCollection<BusinessAccountLedgerWithWindowParameters> visibleRows = GetVisibleRows(GridLedgerToDeposit, _viewModel.LedgersToDeposit);
                int visibleRowCheckCount = 0;
                foreach (var i in visibleRows)
                {
                    if (i.IsChecked)
                        visibleRowCheckCount++;
                }

                // With 5 visible rows, 5 checked sets the header to true, 0 sets false, and 2 sets
                // null (indeterminate). With no visible rows, both counts are 0, so the header
                // becomes true.
                if (visibleRowCheckCount == visibleRows.Count)
                {
                    // Each branch assigns only when the header differs from the target value.
                    if (_viewModel.GridLedgerToDepositGridHeaderIsChecked != true)
                        _viewModel.GridLedgerToDepositGridHeaderIsChecked = true;
                }
                else if (visibleRowCheckCount == 0)
                {
                    if (_viewModel.GridLedgerToDepositGridHeaderIsChecked != false)
                        _viewModel.GridLedgerToDepositGridHeaderIsChecked = false;
                }
                else if (_viewModel.GridLedgerToDepositGridHeaderIsChecked != null)
                {
                    _viewModel.GridLedgerToDepositGridHeaderIsChecked = null;
                }
            }
        }

        /// <summary>
        /// Returns the LedgersToDeposit items that the grid currently shows, in grid order. When
        /// the visible count equals the list size, every item is treated as visible and the whole
        /// list is copied. Otherwise each visible row index from 0 up to VisibleRowCount is read
        /// with GetRow, rows that are not ledger items are skipped, and a row is kept only if an
        /// equal item (by ==) is in the list. With no visible rows, an empty collection is
        /// returned.
        /// </summary>
        private ObservableCollection<BusinessAccountLedgerWithWindowParameters> GetVisibleRows(GridControl grid, List<BusinessAccountLedgerWithWindowParameters> gridList)
        {
            ObservableCollection<BusinessAccountLedgerWithWindowParameters> retObservableCollection = new ObservableCollection<BusinessAccountLedgerWithWindowParameters>();
            if (grid.VisibleRowCount > 0)
            {
                if (grid.VisibleRowCount != gridList.Count)
                {
                    BusinessAccountLedgerWithWindowParameters grid_doc = null;
                    BusinessAccountLedgerWithWindowParameters si_doc = null;
                    for (int i = 0; i < grid.VisibleRowCount; i++)
                    {
                        grid_doc = grid.GetRow(i) as BusinessAccountLedgerWithWindowParameters;
                        if (grid_doc != null)
                        {
                            si_doc = gridList.FirstOrDefault(x => x == grid_doc);
                            if (si_doc != null)
                            {
                                retObservableCollection.Add(si_doc);
                            }
                        }
                    }
                }
                else
                {
                    retObservableCollection = new ObservableCollection<BusinessAccountLedgerWithWindowParameters>(gridList);
                }
            }
            return retObservableCollection;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Cancel, this handler does not set DialogResult; in this file the window
            // closes with true only through the view model's RequestDialogResult event.
            _viewModel.Ok_Click();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
