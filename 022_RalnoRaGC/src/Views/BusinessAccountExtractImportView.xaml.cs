/*
 * Code-behind for a dialog window that shows two grids of ledger movement rows, an old list and a
 * new list, where the view model does the data work. The user can check rows, run view-model
 * actions that move rows between the lists, paste clipboard text and open a configuration dialog.
 * The view model calls back into the window through request events and two progress events. Each
 * grid's "IsChecked" column has a header value kept in step with the visible rows, and the
 * progress handlers lock the grid and buttons from a worker's start until "WorkCompleted".
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using System;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Editors.Settings;
using System.Windows.Controls;
using RalnoRa.Utils;

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Views
{
    public partial class BusinessAccountExtractImportView : DXWindow
    {

        /// <summary>
        /// Created once per window in the constructor; its OldMovements and NewMovements lists are
        /// the row objects the grid handlers below match against.
        /// </summary>
        private BusinessAccountExtractImportViewModel _viewModel = null;
        /// <summary>
        /// The business account number is passed straight to the view model and read back through
        /// BusinessAccountId when the configuration dialog is opened.
        /// </summary>
        public BusinessAccountExtractImportView(int businessAccount)
        {
            var tw = new DXToolWindow(this, new DXToolWindowStyle() { 
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document-import.png", 
                IconPathType = UriKind.Absolute 
            });

            _viewModel = new BusinessAccountExtractImportViewModel(businessAccount);
            // DataContext is set before InitializeComponent so the XAML bindings find the view
            // model when they are first evaluated.
            this.DataContext = _viewModel;

            InitializeComponent();

            // All subscriptions are made before initalizeImport runs, so any request or progress
            // event the view model raises while starting the import reaches this window.
            _viewModel.RequestClipboard += RequestClipboard;
            _viewModel.RequestGridRefreshData += RequestGridRefreshData;
            _viewModel.RequestDialogResult += RequestDialogResult;
            _viewModel.RequestNewModelConfigView += RequestNewModelConfigView;
            _viewModel.ProgressBarNewMovements += ProgressBarNewMovementsAction;
            _viewModel.ProgressBarOldMovements += ProgressBarOldMovementsAction;

            this.Loaded += WindowLoaded;

            _viewModel.initalizeImport();
        }

        /// <summary>
        /// Runs once the window has loaded and gives each grid's "IsChecked" column a header
        /// template taken from that grid's resources. A grid without such a column is left as it
        /// is. The column is pinned left and cannot be sorted, filtered, grouped, moved or resized,
        /// but stays editable so each row's box can still be toggled.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            GridColumn headerOldMovConciliate = this.GridOldLedgerDocuments.Columns.GetColumnByFieldName("IsChecked");

            if (headerOldMovConciliate != null)
            {
                headerOldMovConciliate.HeaderTemplate = (DataTemplate)this.GridOldLedgerDocuments.FindResource("GridOldLedgerDocumentsColumnHeader");
                headerOldMovConciliate.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                headerOldMovConciliate.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                headerOldMovConciliate.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                headerOldMovConciliate.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                headerOldMovConciliate.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                headerOldMovConciliate.Fixed = FixedStyle.Left;
                headerOldMovConciliate.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
            }

            GridColumn headerNewMovConciliate = this.GridNewLedgerDocuments.Columns.GetColumnByFieldName("IsChecked");

            if (headerNewMovConciliate != null)
            {
                headerNewMovConciliate.HeaderTemplate = (DataTemplate)this.GridNewLedgerDocuments.FindResource("GridNewLedgerDocumentsColumnHeader");
                headerNewMovConciliate.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                headerNewMovConciliate.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                headerNewMovConciliate.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                headerNewMovConciliate.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                headerNewMovConciliate.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                headerNewMovConciliate.Fixed = FixedStyle.Left;
                headerNewMovConciliate.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Ok_Click();
        }

        /// <summary>
        /// In WPF, setting DialogResult on a window opened with ShowDialog closes it and returns
        /// false to the caller.
        /// </summary>
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Hides and disables this window while the configuration dialog for the same business
        /// account is open. Only when that dialog returns true does the view model reload its
        /// config details and update the import data. In every case the window is re-enabled and
        /// shown again through ShowDialog, which blocks until it closes.
        /// </summary>
        private void NewModelConfigWindow()
        {
            BusinessAccountExtractImportConfigView configViewModel = new BusinessAccountExtractImportConfigView(_viewModel.BusinessAccountId);

            this.Hide();
            this.IsEnabled = false;

            if (configViewModel.ShowDialog() == true)
            {
                this.IsEnabled = true;
                _viewModel.LoadConfigDetails();
                _viewModel.UpdateDataImport();
            }

            this.IsEnabled = true;
            this.ShowDialog();
        }
        /// <summary>
        /// Reacts only when the grid has at least one item and the new header value is a bool. A
        /// null (mixed) header value is ignored. The value is stored in the view model, then
        /// applied only to rows the grid currently shows. Every row hidden by a filter is
        /// unchecked, so a filtered "check all" never selects unseen rows. For example, with 10
        /// rows and a filter showing 3, checking the header leaves those 3 checked and the other 7
        /// unchecked. RefreshData redraws the grid because IsChecked was changed on the items
        /// directly.
        /// </summary>
        private void GridOldLedgerDocumentsColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (this.GridOldLedgerDocuments.ItemsSource != null && ((System.Collections.IList)this.GridOldLedgerDocuments.ItemsSource).Count > 0 && e.NewValue is Boolean)
            {
                _viewModel.setOldHeaderIsChecked((bool)e.NewValue);

                var gridList = GetVisibleRows(GridOldLedgerDocuments, _viewModel.OldMovements);

                foreach (var doc in _viewModel.OldMovements)
                {
                    if (gridList.Contains(doc))
                    {
                        doc.IsChecked = (bool)e.NewValue;
                    }
                    else
                    {
                        doc.IsChecked = false;
                    }
                }

                GridOldLedgerDocuments.RefreshData();
            }

        }

        /// <summary>
        /// Returns the items of gridList that the grid currently shows, in the grid's visible
        /// order, and returns an empty collection when nothing is visible. When the visible count
        /// equals the list count, the whole list is copied without checking each row. Otherwise
        /// each visible row is fetched with GetRow and kept only if found in gridList with ==. That
        /// lookup is a linear scan, so the cost grows with visible rows times list size. For
        /// example, with a list of 5 and a filter leaving 2, the loop runs twice and returns those
        /// 2.
        /// </summary>
        private ObservableCollection<BusinessAccountLedgerWithWindowParameters> GetVisibleRows(GridControl grid, List<BusinessAccountLedgerWithWindowParameters> gridList)
        {
            var newList = new ObservableCollection<BusinessAccountLedgerWithWindowParameters>();

            if (grid.VisibleRowCount > 0)
            {
                if (grid.VisibleRowCount == gridList.Count)
                {
                    newList = new ObservableCollection<BusinessAccountLedgerWithWindowParameters>(gridList);
                }
                else
                {
                    BusinessAccountLedgerWithWindowParameters grid_doc = null;
                    BusinessAccountLedgerWithWindowParameters doc = null;
                    for (int i = 0; i < grid.VisibleRowCount; i++)
                    {
                        grid_doc = grid.GetRow(i) as BusinessAccountLedgerWithWindowParameters;
                        if (grid_doc != null)
                        {
                            doc = gridList.FirstOrDefault(x => x == grid_doc);

                            if (doc != null)
                            {
                                newList.Add(doc);
                            }
                        }
                    }
                }
            }

            return newList;
        }

        /// <summary>
        /// Handles edits to a row's "IsChecked" cell in the old grid. CommitEditing writes the
        /// edited value to the row object first, so the count below includes the row that just
        /// changed.
        /// </summary>
        private void GridOldLedgerDocuments_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            //IsChecked
            if (e.Column.FieldName != null && e.Column.FieldName == "IsChecked")
            {
                //ACEPTA EL EVENTO INMEDIATAMENTE
                GridOldLedgerDocuments.View.CommitEditing();

                // Only visible rows count, matching how the header handler applies its value.
                var gridList = GetVisibleRows(GridOldLedgerDocuments, _viewModel.OldMovements);

                int numChecked = 0;

                foreach (var m in gridList)
                {
                    if (m.IsChecked) numChecked++;
                }

                // The header becomes true when all visible rows are checked, false when none are,
                // and null (mixed) otherwise. Each assignment is skipped if the header already
                // holds that value. For example, 2 of 4 visible checked gives null. With no
                // visible rows, 0 equals 0, so the true branch is taken.
                if (numChecked == gridList.Count)
                {
                    if (_viewModel.GridOldLedgerDocumentsGridHeaderIsChecked != true)
                        _viewModel.GridOldLedgerDocumentsGridHeaderIsChecked = true;
                }
                else if (numChecked == 0)
                {
                    if (_viewModel.GridOldLedgerDocumentsGridHeaderIsChecked != false)
                        _viewModel.GridOldLedgerDocumentsGridHeaderIsChecked = false;
                }
                else if (_viewModel.GridOldLedgerDocumentsGridHeaderIsChecked != null)
                {
                    _viewModel.GridOldLedgerDocumentsGridHeaderIsChecked = null;
                }
            }
        }

        /// <summary>
        /// Same rule as the old-grid header handler: the value is stored through
        /// setNewHeaderIsChecked and applied to visible rows of NewMovements, while hidden rows are
        /// unchecked.
        /// </summary>
        private void GridNewLedgerDocumentsColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (this.GridNewLedgerDocuments.ItemsSource != null && ((System.Collections.IList)this.GridNewLedgerDocuments.ItemsSource).Count > 0 && e.NewValue is Boolean)
            {
                _viewModel.setNewHeaderIsChecked((bool)e.NewValue);

                var gridList = GetVisibleRows(GridNewLedgerDocuments, _viewModel.NewMovements);

                foreach (var doc in _viewModel.NewMovements)
                {
                    if (gridList.Contains(doc))
                    {
                        doc.IsChecked = (bool)e.NewValue;
                    }
                    else
                    {
                        doc.IsChecked = false;
                    }
                }

                GridNewLedgerDocuments.RefreshData();
            }
        }
        /// <summary>
        /// Mirrors the old-grid cell handler for NewMovements and
        /// GridNewLedgerDocumentsGridHeaderIsChecked, with the same true, false or null outcome.
        /// </summary>
        private void GridNewLedgerDocuments_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            //IsChecked
            if (e.Column.FieldName != null && e.Column.FieldName == "IsChecked")
            {
                //ACEPTA EL EVENTO INMEDIATAMENTE
                GridNewLedgerDocuments.View.CommitEditing();

                var gridList = GetVisibleRows(GridNewLedgerDocuments, _viewModel.NewMovements);

                int numChecked = 0;

                foreach (var m in gridList)
                {
                    if (m.IsChecked) numChecked++;
                }

                if (numChecked == gridList.Count)
                {
                    if (_viewModel.GridNewLedgerDocumentsGridHeaderIsChecked != true)
                        _viewModel.GridNewLedgerDocumentsGridHeaderIsChecked = true;
                }
                else if (numChecked == 0)
                {
                    if (_viewModel.GridNewLedgerDocumentsGridHeaderIsChecked != false)
                        _viewModel.GridNewLedgerDocumentsGridHeaderIsChecked = false;
                }
                else if (_viewModel.GridNewLedgerDocumentsGridHeaderIsChecked != null)
                {
                    _viewModel.GridNewLedgerDocumentsGridHeaderIsChecked = null;
                }
            }
        }

        /// <summary>
        /// Both grids are refreshed after the view model call so each shows the current state of
        /// its list.
        /// </summary>
        private void btToNewMovements_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ToNewMovements();
            GridOldLedgerDocuments.RefreshData();
            GridNewLedgerDocuments.RefreshData();
        }

        private void btToOldMovements_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ToOldMovements();
            GridOldLedgerDocuments.RefreshData();
            GridNewLedgerDocuments.RefreshData();
        }

        /// <summary>
        /// Opens the configuration dialog, then reloads config details and runs ExtractImport
        /// whatever the dialog returned. When it returned true, LoadConfigDetails has already run
        /// once inside NewModelConfigWindow along with UpdateDataImport.
        /// </summary>
        private void btModelConfig_Click(object sender, RoutedEventArgs e)
        {
            NewModelConfigWindow();

            _viewModel.LoadConfigDetails();
            _viewModel.ExtractImport();
            GridOldLedgerDocuments.RefreshData();
            GridNewLedgerDocuments.RefreshData();
        }

        private void PasteAction_Click(object sender, RoutedEventArgs e)
        {
            // The text is read here on the UI thread and passed whole to the view model, which
            // does any parsing.
            string clipText = Clipboard.GetText();
            _viewModel.PasteAction(clipText);
            GridOldLedgerDocuments.RefreshData();
            GridNewLedgerDocuments.RefreshData();
        }

        /// <summary>
        /// Answers the view model's request for clipboard contents by reading the text and handing
        /// it back through ClipboardUpdate, then marks the request handled.
        /// </summary>
        private void RequestClipboard(object sender, RequestEventArgsViewModel e)
        {
			string clipText = Clipboard.GetText();
			_viewModel.ClipboardUpdate(clipText);

            e.Handled = true;
        }

        private void RequestGridRefreshData(object sender, RequestEventArgsViewModel e)
        {
            GridOldLedgerDocuments.RefreshData();
            GridNewLedgerDocuments.RefreshData();

            e.Handled = true;
        }


        /// <summary>
        /// Setting DialogResult to true closes a window shown with ShowDialog. Any exception from
        /// that assignment, such as WPF's InvalidOperationException when the window was not opened
        /// as a dialog, is swallowed.
        /// </summary>
        private void RequestDialogResult(object sender, RequestEventArgsViewModel e)
        {
            try
            {
                DialogResult = true;
            }
            catch (Exception)
            {
                    
            }
        }

        /// <summary>
        /// Lets the view model open the configuration dialog through the same path as the window's
        /// own button, but without the extra reload and ExtractImport that the button click adds.
        /// </summary>
        private void RequestNewModelConfigView(object sender, RequestEventArgsViewModel e)
        {
            NewModelConfigWindow();

            e.Handled = true;
        }

        /// <summary>
        /// Progress handler for the old grid, which branches on the sender. A
        /// BackgroundActionsWorker sender starts a run. This branch touches controls directly, so
        /// it must be raised on the UI thread. It shows the panel, resets the bar to 0 with
        /// ActionCount as its maximum, and disables the grid and the OK, Cancel and config buttons.
        /// For example, an ActionCount of 4 gives a maximum of 4, reached after four
        /// "ActionCompleted" calls.
        /// </summary>
        private void ProgressBarOldMovementsAction(object sender, EventArgs e)
        {
            if (sender is BackgroundActionsWorker)
            {
                ProgressBarOldMovementsPanel.Visibility = System.Windows.Visibility.Visible;
                this.ProgressBarOldMovements.Value = 0;
                this.ProgressBarOldMovements.Maximum = ((BackgroundActionsWorker)sender).ActionCount;

                GridOldLedgerDocuments.IsEnabled = false;
                btOk.IsEnabled = false;
                btCancel.IsEnabled = false;
                btModelConfig.IsEnabled = false;
            }
            else if ((String)sender == "ActionStarted")
            {
                // Dispatcher.Invoke runs the update on the UI thread and waits for it, so the
                // raising thread pauses until the description is shown. The event args must be a
                // BackgroundActionStartedArgs here.
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        BackgroundActionArgs ea = e as BackgroundActionStartedArgs;

                        ProgressMessageOldMovements.Content = ((BackgroundActionStartedArgs)ea).Description;
                    }
                )); //closing brack for Invoke
            }

            else if ((String)sender == "ActionCompleted")
            {
                // Each completed action refreshes the grid and advances the bar by exactly one
                // step.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    GridOldLedgerDocuments.RefreshData();
                    ProgressBarOldMovements.Value += 1;
                }
                ));
            }
            else if ((String)sender == "WorkCompleted")
            {
                // The OK, Cancel and config buttons are shared with the new-grid progress handler,
                // so whichever side reports "WorkCompleted" re-enables them.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // The panel, this grid and the buttons are restored when the work completes.
                    ProgressBarOldMovementsPanel.Visibility = System.Windows.Visibility.Collapsed;
                    GridOldLedgerDocuments.IsEnabled = true;
                    btOk.IsEnabled = true;
                    btCancel.IsEnabled = true;
                    btModelConfig.IsEnabled = true;
                }
                )); //closing brack for Invoke
            }
        }

        /// <summary>
        /// Mirrors the old-grid progress handler for the new grid: a worker sender starts the run
        /// with the same steps, and the string senders show the description, step the bar or
        /// restore the controls.
        /// </summary>
        private void ProgressBarNewMovementsAction(object sender, EventArgs e)
        {
            if (sender is BackgroundActionsWorker)
            {
                ProgressBarNewMovementsPanel.Visibility = System.Windows.Visibility.Visible;
                this.ProgressBarNewMovements.Value = 0;
                this.ProgressBarNewMovements.Maximum = ((BackgroundActionsWorker)sender).ActionCount;

                GridNewLedgerDocuments.IsEnabled = false;
                btOk.IsEnabled = false;
                btCancel.IsEnabled = false;
                btModelConfig.IsEnabled = false;
            }
            else if ((String)sender == "ActionStarted")
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    BackgroundActionArgs ea = e as BackgroundActionStartedArgs;

                    ProgressMessageNewMovements.Content = ((BackgroundActionStartedArgs)ea).Description;
                }
                )); //closing brack for Invoke
            }

            else if ((String)sender == "ActionCompleted")
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    GridNewLedgerDocuments.RefreshData();
                    ProgressBarNewMovements.Value += 1;
                }
                ));
            }
            else if ((String)sender == "WorkCompleted")
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // Only this grid and the panel belong to the new side; the buttons re-enabled
                    // below are the same ones the old-grid handler disables.
                    ProgressBarNewMovementsPanel.Visibility = System.Windows.Visibility.Collapsed;
                    GridNewLedgerDocuments.IsEnabled = true;
                    btOk.IsEnabled = true;
                    btCancel.IsEnabled = true;
                    btModelConfig.IsEnabled = true;
                }
                )); //closing brack for Invoke
            }
        }
    }
}
