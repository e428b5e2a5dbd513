/*
 * Shows and drives a label-printing screen whose main part is a grid of print lines, with the data
 * and rules kept in a PrintLabelsViewModel. The view model asks for UI work by raising events:
 * filters, layout options, attribute selection, grid refresh and a progress dialog for item price
 * changes. The view handles each one with a dialog or a grid call. Grid handlers keep each line's
 * tick, the three-state header tick box and the view model's VisiblePrintItems list in step with
 * each other. They also check cell values and fill in stock quantities and copy counts.
 * Radio-button handlers show or hide the option groups for each print criterion.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel.Composition;
using DevExpress.Utils;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Filtering;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.GC.Core;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.GC.Utils;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using System.Threading;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PrintLabelsView.xaml
    /// </summary>
    public partial class PrintLabelsView : UserControl, IView<PrintLabelsViewModel>
    {
        /// <summary>
        /// The view model passed to the constructor, and the target of every binding and event
        /// subscription in this view.
        /// </summary>
        private PrintLabelsViewModel _viewModel = null;

        /// <summary>
        /// Creates a new instance of PrintLabelsView
        /// </summary>
        /// <param name="viewModel">The PrintLabelsView's ViewModel</param>
        public PrintLabelsView(PrintLabelsViewModel viewModel)
        {
            _viewModel = viewModel;
            // DataContext is set after InitializeComponent, so XAML bindings resolve against the
            // view model once the tree exists.
            this.InitializeComponent();

            this.DataContext = _viewModel;

            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            // Each view-model request event is paired with a handler that opens a dialog or acts
            // on the grid, and the finalizer detaches the same set.
            _viewModel.QuickFilterRequest += QuickFilterRequest;
            _viewModel.ManageFiltersRequest += ManageFiltersRequest;
            _viewModel.NewLineAddedRequest += NewLineAddedRequest;
            _viewModel.PrintLayoutOptsRequest += _viewModel_PrintLayoutOptsRequest;
            _viewModel.RefreshListRequest += _viewModel_RefreshListRequest;
            _viewModel.ShowItemPriceChangesProgressDialog += _viewModel_ShowItemPriceChangesProgressDialog;
            _viewModel.SelectItemAttributeRequest += _viewModel_SelectItemAttributeRequest;
            GridListPrintItems.Loaded += GridListPrintItems_Loaded;
        }

        ~PrintLabelsView()
        {
            // Detaches the handlers the constructor attached, in the same order.
            _viewModel.QuickFilterRequest -= QuickFilterRequest;
            _viewModel.ManageFiltersRequest -= ManageFiltersRequest;            
            _viewModel.NewLineAddedRequest -= NewLineAddedRequest;
            _viewModel.PrintLayoutOptsRequest -= _viewModel_PrintLayoutOptsRequest;
            _viewModel.RefreshListRequest -= _viewModel_RefreshListRequest;
            _viewModel.ShowItemPriceChangesProgressDialog -= _viewModel_ShowItemPriceChangesProgressDialog;
            _viewModel.SelectItemAttributeRequest -= _viewModel_SelectItemAttributeRequest;
            GridListPrintItems.Loaded -= GridListPrintItems_Loaded;
        }

        /// <summary>
        /// Runs an ItemPriceChangesProgressDialog on its own STA thread so it can stay modal while
        /// the raiser keeps working. Closing is done through a CancellationTokenSource handed back
        /// in e.CancellationToken.
        /// </summary>
        private void _viewModel_ShowItemPriceChangesProgressDialog(object sender, ItemPriceProgressEventArgs e)
        {
            // A scheduler with a single STA thread, which WPF windows need. The dialog is created
            // on it and runs its message loop there.
            StaTaskScheduler _sta = new StaTaskScheduler(1);
            Task _task = null;
            ItemPriceChangesProgressDialog _dialog = null;
            bool cancelled = false;

            // Runs on the STA thread. It builds the dialog, hooks the progress events while the
            // dialog is open and unhooks them once ShowDialog returns.
            Action show = () =>
            {
                _dialog = new ItemPriceChangesProgressDialog(e);
                // If cancellation was requested before the dialog existed, the handlers are never
                // attached and the dialog is never shown.
                if (e.CancellationToken.IsCancellationRequested)
                    return;
                _viewModel.ReportProgressRequest += _dialog.ViewModel_ProgressChanged;
                _viewModel.SetProgressMaximum += _dialog.ViewModel_SetProgressMaximum;
                // The cancelled flag covers a close that came after the dialog was built but
                // before it was shown. In that case ShowDialog is skipped.
                if (!cancelled)
                    _dialog.ShowDialog();

                _viewModel.ReportProgressRequest -= _dialog.ViewModel_ProgressChanged;
                _viewModel.SetProgressMaximum -= _dialog.ViewModel_SetProgressMaximum;
            };

            // Registered on the cancellation token, so it runs when the raiser cancels the source
            // it got back through e.CancellationToken.
            Action close = () =>
            {
                cancelled = true;
                if (_dialog != null)
                {                    
                    // Close is sent to the dialog's own dispatcher, because the dialog belongs to
                    // the STA thread and not to the thread that cancels.
                    _dialog.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _dialog.Close();
                    }));
                }
                else
                {
                    // With no dialog yet, a task that has already finished gets a continuation
                    // that disposes it.
                    if(_task != null && _task.IsCompleted)
                    {
                        _task.ContinueWith(t => t.Dispose());
                    }
                }
            };

            // Continuation on the show task: if the task faulted, it shows a translated prefix
            // plus the exception message and writes the exception to the log.
            Action<Task> handleExceptions = (task) =>
            {
                if (task.Exception != null)
                {
                    MessageDispatcher.Show($"{RalnoRa.Utils.Localization.Language.Translate(44135)} {task.Exception.Message}");
                    Log.Write(task.Exception);
                }
            };

            CancellationTokenSource _cancellationSource = new CancellationTokenSource();
            // Registering close before the source is handed out means any later Cancel call closes
            // or stops the dialog.
            _cancellationSource.Token.Register(close);
            e.CancellationToken = _cancellationSource;

            _task = new Task(show);
            // The continuation is attached before Start so it sees the task's final state whatever
            // the timing.
            _task.ContinueWith(handleExceptions);
            _task.Start(_sta);

            // Blocks the calling thread for 100 milliseconds after starting the task, before
            // control goes back to the code that raised the event.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Sets up columns once the control is loaded: the tick-box column gets a header template
        /// and fixed behaviour, and the item key column gets a search button.
        /// </summary>
        private void Window_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            GridColumn _column = GridListPrintItems.Columns.GetColumnByFieldName("IsChecked");
            if (_column != null)
            {
                // The tick-box column takes its header from the CheckBoxColumnHeader resource,
                // whose value change is handled by CheckBoxColumnHeader_ValueChanged. Sorting,
                // filtering, grouping, moving and resizing are switched off for it.
                _column.HeaderTemplate = (DataTemplate)GridListPrintItems.FindResource("CheckBoxColumnHeader");
                _column.AllowSorting = DefaultBoolean.False;
                _column.AllowColumnFiltering = DefaultBoolean.False;
                _column.AllowGrouping = DefaultBoolean.False;
                _column.AllowMoving = DefaultBoolean.False;
                _column.AllowResizing = DefaultBoolean.False;
                _column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

                // Whether the tick column can be edited follows the view model's AllowEditColumn,
                // turned into a DefaultBoolean by the converter. The binding is one-way, so the
                // grid never writes back.
                BindingOperations.SetBinding
                (_column, GridColumn.AllowEditingProperty,
                    new Binding
                    {
                        Path = new PropertyPath("AllowEditColumn"),
                        Converter = new BoolToDefaultBoolean(),
                        Source = _viewModel,
                        Mode = System.Windows.Data.BindingMode.OneWay
                    }
                );
            }

            // A search button, captioned with a translated text, that runs btInfo_Click to look up
            // an item and put its key in the cell.
            ButtonInfo _info = new ButtonInfo();
            _info.GlyphKind = GlyphKind.Search;
            _info.Content = RalnoRa.Utils.Localization.Language.Translate(34053);
            _info.Click += btInfo_Click;

            ButtonEditSettings _buttonEdit = new ButtonEditSettings();
            // The default button is turned off and the list cleared, so the search button is the
            // only button in the ItemKeyId editor.
            _buttonEdit.AllowDefaultButton = false;
            _buttonEdit.Buttons.Clear();
            _buttonEdit.Buttons.Add(_info);
            GridListPrintItems.Columns.GetColumnByFieldName("ItemKeyId").EditSettings = _buttonEdit;

            foreach (GridColumn grid_Column in GridListPrintItems.Columns)
            {
                // Removing before adding keeps exactly one CellValueValidate subscription per
                // column, even if Loaded fires more than once.
                grid_Column.Validate -= CellValueValidate;
                grid_Column.Validate += CellValueValidate;
            }
        }

        /// <summary>
        /// Opens the quick filter dialog on this grid. If ShowDialog returns true, or null, which
        /// GetValueOrDefault(true) counts as true, the request is marked handled.
        /// </summary>
        private void QuickFilterRequest(object sender, EventArgsWithHandle e)
        {
            FastFilterView _view = new FastFilterView(this.GridListPrintItems, _viewModel.ModelType, _viewModel.GetColumnsToFilter());
            bool result = _view.ShowDialog().GetValueOrDefault(true);
            if(result)
            {
                e.Handle = true;
            }
        }

        /// <summary>
        /// Same pattern as QuickFilterRequest, but opens the filter manager for the view model. A
        /// null dialog result also counts as handled.
        /// </summary>
        private void ManageFiltersRequest(object sender, EventArgsWithHandle e)
        {
            FilterManagerView _filterManager = new FilterManagerView(_viewModel, false);
            bool result = _filterManager.ShowDialog().GetValueOrDefault(true);
            if (result)
            {
                e.Handle = true;
            }
        }

        private void NewLineAddedRequest(object sender, System.EventArgs e)
        {
            var _view = (TableView)this.GridListPrintItems.View;
            // Moves focus to the last row so the line the view model just added becomes current.
            this.GridListPrintItems.View.MoveLastRow();
        }

        /// <summary>
        /// Hides the job header and the print, e-mail and PDF options before showing the printing
        /// options dialog, which works on the same event args.
        /// </summary>
        private void _viewModel_PrintLayoutOptsRequest(object sender, RalnoRa.Utils.PrintLayoutOptsRequestEventArgs e)
        {
            e.Controls.ShowJobHeader = false;
            e.Controls.HidePrintCheck = true;
            e.Controls.HideSendEmailCheck = true;
            e.Controls.HidePdfCheck = true;

            PrintingOptionsView printingView = new PrintingOptionsView(e);
            printingView.ShowDialog();
        }

        private void _viewModel_RefreshListRequest(object sender, System.EventArgs e)
        {
            // Asks the grid to read its rows again from the bound list.
            GridListPrintItems.RefreshData();
        }

        /// <summary>
        /// For the "none" criterion, collapses every criteria-specific group, the alternative
        /// barcode and copy-count sections, and the scheduling and promo groups.
        /// </summary>
        private void OptionNoneCriteria_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            SeparatorCriteria.Visibility = System.Windows.Visibility.Collapsed;
            GroupDocumentsDetails.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemsCreatedIntervalDates.Visibility = System.Windows.Visibility.Collapsed;

            SeparatorIncludeAlternativeBarCodes.Visibility = System.Windows.Visibility.Collapsed;
            LabelNumberPrintLabels.Visibility = System.Windows.Visibility.Collapsed;
            GroupSelectedNumberPrints.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPriceSchedulings.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPromos.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemTaxChangeSchedulings.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Documents criterion: shows the document details group and the copy-count options but
        /// hides the warehouse box. The print-number radio button gets a translated caption.
        /// </summary>
        private void OptionDocumentsDetails_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            SeparatorCriteria.Visibility = System.Windows.Visibility.Visible;
            GroupDocumentsDetails.Visibility = System.Windows.Visibility.Visible;
            GroupItemsCreatedIntervalDates.Visibility = System.Windows.Visibility.Collapsed;

            SeparatorIncludeAlternativeBarCodes.Visibility = System.Windows.Visibility.Visible;
            LabelNumberPrintLabels.Visibility = System.Windows.Visibility.Visible;
            GroupSelectedNumberPrints.Visibility = System.Windows.Visibility.Visible;
            CB_Warehouse.Visibility = System.Windows.Visibility.Collapsed;
            PrintNumber_RB.Content = RalnoRa.Utils.Localization.Language.Translate(33636);
            GroupItemPriceSchedulings.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPromos.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemTaxChangeSchedulings.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Creation-date criterion: like the documents option but with the date interval group and
        /// the warehouse box shown, and a different radio caption.
        /// </summary>
        private void OptionItemsCreatedIntervalDates_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            SeparatorCriteria.Visibility = System.Windows.Visibility.Visible;
            GroupItemsCreatedIntervalDates.Visibility = System.Windows.Visibility.Visible;
            GroupDocumentsDetails.Visibility = System.Windows.Visibility.Collapsed;

            SeparatorIncludeAlternativeBarCodes.Visibility = System.Windows.Visibility.Visible;
            LabelNumberPrintLabels.Visibility = System.Windows.Visibility.Visible;
            GroupSelectedNumberPrints.Visibility = System.Windows.Visibility.Visible;
            CB_Warehouse.Visibility = System.Windows.Visibility.Visible;
            PrintNumber_RB.Content = RalnoRa.Utils.Localization.Language.Translate(33637);
            GroupItemPriceSchedulings.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPromos.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemTaxChangeSchedulings.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A fixed copy count turns on its number box and turns off the warehouse choice.
        /// PrintNumber_RB_Checked does the reverse.
        /// </summary>
        private void FixedPrintNumber_RB_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            FixedPrintNumber.IsEnabled = true;
            CB_Warehouse.IsEnabled = false;
        }

        private void PrintNumber_RB_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            FixedPrintNumber.IsEnabled = false;
            CB_Warehouse.IsEnabled = true;
        }

        /// <summary>
        /// Re-entrancy guard for GridEvents, true while one grid handler is running.
        /// </summary>
        bool _inEvent = false;

        private void CheckBoxColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // The header tick's new value is passed on. Handled is true only if the header value
            // was a bool and the lines were updated.
            e.Handled = GridEvents("CheckBoxColumnHeader_ValueChanged", e.NewValue);
        }

        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {            
            // Only the column's field name is passed on. TableViewCellValueChanged acts only when
            // it is IsChecked.
            e.Handled = GridEvents("TableView_CellValueChanged", e.Column.FieldName);
        }

        /// <summary>
        /// Sends the named grid event to its worker and refreshes the grid afterwards. While a
        /// worker is running, any further call returns false and does nothing, so changes made
        /// inside one handler do not start another.
        /// </summary>
        private bool GridEvents(string evt, object value = null)
        {
            if (!_inEvent)
            {
                _inEvent = true;
                bool _handled = false;

                switch(evt)
                {
                    case "CheckBoxColumnHeader_ValueChanged":
                        _handled = CheckBoxColumnHeaderValueChanged(value);
                        break;
                    case "TableView_CellValueChanged":
                        _handled = TableViewCellValueChanged(value);
                        break;
                }
                
                // The refresh runs for either event name, even when the worker did nothing, and it
                // runs before the guard is released.
                GridListPrintItems.RefreshData();
                _inEvent = false;
                return _handled;
            }
            else
            {
                return false;
            }            
        }

        /// <summary>
        /// Applies a header tick change to the lines. Visible lines take the header value and
        /// hidden lines are always unchecked. Checking the header leaves lines with NumCopies 0
        /// unchecked. Example: visible lines with 2 and 0 copies plus one hidden line, header set
        /// to true, gives true, false, false.
        /// </summary>
        private bool CheckBoxColumnHeaderValueChanged(object value)
        {
            bool? _valueChanged = (bool?)value;
            // A null header value is the mixed state. It is not a bool, so nothing changes and
            // false is returned.
            if (GridListPrintItems.ItemsSource != null && value is bool)
            {
                foreach (LinePrintItem _printItem in _viewModel.ListPrintItems)
                {
                    if (_viewModel.VisiblePrintItems.Contains(_printItem))
                    {
                        if (_valueChanged == true && _printItem.NumCopies == 0)
                        {
                            _printItem.IsChecked = false;
                        }
                        else
                        {
                            _printItem.IsChecked = (bool)value;
                        }
                    }
                    else
                    {
                        _printItem.IsChecked = false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works out the header's three states from the visible lines: all checked gives true, none
        /// gives false, anything else gives null. Example: 3 visible lines with 2 checked sets
        /// null. An empty visible list counts as all checked, because 0 equals 0.
        /// </summary>
        private bool TableViewCellValueChanged(object value)
        {
            if (value != null && value.ToString() == "IsChecked")
            {
                // The pending cell edit is committed first, so the changed line's IsChecked is
                // already updated when the count runs.
                GridListPrintItems.View.CommitEditing();

                List<LinePrintItem> _visibleItems = _viewModel.VisiblePrintItems;
                int visibleSelectedCount = 0;

                foreach (LinePrintItem lineitem in _visibleItems)
                {
                    if (lineitem.IsChecked)
                    {
                        visibleSelectedCount++;
                    }
                }

                if (visibleSelectedCount == _visibleItems.Count)
                {
                    // The header is only set when its value actually changes, which avoids extra
                    // change notifications.
                    if (_viewModel.GridHeaderIsChecked != true)
                    {
                        _viewModel.GridHeaderIsChecked = true;
                    }
                }
                else if (visibleSelectedCount == 0)
                {
                    if (_viewModel.GridHeaderIsChecked != false)
                    {
                        _viewModel.GridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (_viewModel.GridHeaderIsChecked != null)
                    {
                        _viewModel.GridHeaderIsChecked = null;
                    }

                }

                return true;
            }            

            return false;
        }

        /// <summary>
        /// Opens the attribute selection dialog on the event args. The dialog passes its result
        /// back through e.
        /// </summary>
        private void _viewModel_SelectItemAttributeRequest(object sender, SelectItemAttributeEventArgs e)
        {
            SelectItemAttributeView view = new SelectItemAttributeView(e);
            view.ShowDialog();
        }

        /// <summary>
        /// Binds the Layout column to a combo box over the view model's Layouts, showing each
        /// entry's Name. Batch and serial number columns are shown or hidden by view-model flags.
        /// Each column is looked up by field name and skipped if it is not there.
        /// </summary>
        private void GridListPrintItems_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            GridColumn grid_Column;

            grid_Column = GridListPrintItems.Columns.FirstOrDefault(x => x.FieldName == "Layout");

            if (grid_Column != null)
            {
                grid_Column.EditSettings = new ComboBoxEditSettings()
                {
                    DisplayMember = "Name"
                };
                grid_Column.EditSettings.SetBinding(LookUpEditSettingsBase.ItemsSourceProperty, new Binding("Layouts") { Source = _viewModel, Mode = BindingMode.OneWay });

            }

            grid_Column = GridListPrintItems.Columns.FirstOrDefault(x => x.FieldName == "ItemBatch.KeyId");

            if (grid_Column != null)
            {                
                grid_Column.SetBinding(GridColumn.VisibleProperty, new Binding("ColumnsBatchesVisible") { Source = _viewModel, Mode = BindingMode.OneWay });
            }

            grid_Column = GridListPrintItems.Columns.FirstOrDefault(x => x.FieldName == "ItemSerialNumber.Identifier1");

            if (grid_Column != null)
            {
                grid_Column.SetBinding(GridColumn.VisibleProperty, new Binding("ColumnsSerialNumberVisible") { Source = _viewModel, Mode = BindingMode.OneWay });
            }
        }

        #region IView<PrintLabelsViewModel> Members

        /// <summary>
        /// The IView's ViewModel
        /// </summary>
        public PrintLabelsViewModel ViewModel
        {
            get { return _viewModel; }
        }
        #endregion

        #region IView Members

        /// <summary>
        /// Event raised when the View is closed
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Returns the View's Ribbon
        /// </summary>
        public object Ribbon
        {
            get { return MainRibbon; }
        }

        /// <summary>
        /// Returns the Id of the View
        /// </summary>
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// Show the View
        /// </summary>
        public void Show()
        {
            // DataContext is set again before the view is made visible.
            this.DataContext = _viewModel;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Show the View
        /// </summary>
        /// <param name="Entity">A BaseEntity to display</param>
        public void Show(object Entity)
        {
        }

        /// <summary>
        /// Close the current View
        /// </summary>
        public void Close()
        {
            // Close the View
            try
            {
                // When the view sits in a ContentPresenter inside a DevExpress DocumentPanel, the
                // panel is marked closed. Any exception from this is swallowed so the closing
                // steps below still run.
                if (this.Parent is ContentPresenter)
                {
                    if ((this.Parent as ContentPresenter).Parent is DevExpress.Xpf.Docking.DocumentPanel)
                    {
                        ((this.Parent as ContentPresenter).Parent as DevExpress.Xpf.Docking.DocumentPanel).Closed = true;
                    }
                }
            }
            catch (Exception)
            {
                //just ignore
            }

            // Settings are saved and the view model is told the view closed before the ViewClosed
            // event is raised with the view's id.
            _viewModel.SaveSettings();
            _viewModel.OnViewClosed();

            if (ViewClosed != null)
            {
                // Raise the ViewClosed-event
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        /// <summary>
        /// Returns the type of the view. (main, wizard, master or detailview)
        /// </summary>
        public WindowTypes Type
        {
            // This view always reports itself as the Report window type.
            get { return WindowTypes.Report; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region  GridListPrintItems control methods
        /// <summary>
        /// Keyboard handling for the grid. Ctrl+Delete removes the selected line. Enter moves to
        /// the next editable column, filling in an empty item key by search or finishing the row
        /// when no editable column remains.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool _handled = false;

            // Removes from ListPrintItems directly, and only when a line is selected.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (_viewModel.SelectedPrintItem != null)
                {
                    _viewModel.ListPrintItems.Remove(_viewModel.SelectedPrintItem);
                }
            }
            else if (e.Key == Key.Return && GridListPrintItems.View.ActiveEditor != null)
            {
                GridColumn _currentColumn = GridListPrintItems.CurrentColumn as GridColumn;
                // An empty key with Enter opens the item search. Whether or not an item is picked,
                // the key press is consumed so focus stays in the key cell. A key that is not
                // empty falls through to the move-to-next-column step.
                if (_currentColumn.FieldName == "ItemKeyId") // Key.Enter and EditControl is ItemKeyId
                {
                    object _editValue = null;
                    _editValue = GridListPrintItems.View.ActiveEditor.EditValue;

                    if (_editValue == null || (string)_editValue == "")
                    {
                        ItemBE _item;
                        if (_viewModel.FindItem(out _item))
                        {
                            GridListPrintItems.View.ActiveEditor.EditValue = _item.KeyId;
                            GridListPrintItems.RefreshRow(GridListPrintItems.View.FocusedRowHandle);
                            e.Handled = true;
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }

                    _handled = e.Handled;
                }
                else if (_currentColumn.FieldName == "Layout")
                {
                    // In the Layout column, Enter first closes an open combo box popup, then moves
                    // on like any other column.
                    if(GridListPrintItems.View.ActiveEditor != null)
                    {
                        ComboBoxEdit _combobox = GridListPrintItems.View.ActiveEditor as ComboBoxEdit;

                        if(_combobox != null)
                        {
                            if (_combobox.IsPopupOpen)
                                _combobox.ClosePopup();
                        }
                    }
                }

                if (!_handled)
                {
                    var _columnTo = _viewModel.GetNextEditableColumn(_currentColumn.FieldName);
                    var _view = GridListPrintItems.View as TableView;

                    // No editable column after this one means the row is done. If its key does not
                    // name an existing item, focus goes back to ItemKeyId for correction.
                    if (_columnTo == null)
                    {
                        if (_viewModel.ExistItem(_viewModel.SelectedPrintItem.ItemKeyId) == false)
                        {
                            GridListPrintItems.CurrentColumn = GridListPrintItems.Columns["ItemKeyId"];
                            _view.ShowEditor();
                            e.Handled = true;
                            return;
                        }

                        // On the last column, a positive editor value checks the line and anything
                        // else unchecks it. Example: "3" checks it and "0" unchecks it.
                        if (Convert.ToInt32(GridListPrintItems.View.ActiveEditor.EditValue) > 0)
                        {
                            _viewModel.SelectedPrintItem.IsChecked = true;
                        }
                        else
                        {
                            _viewModel.SelectedPrintItem.IsChecked = false;
                        }
                        // The visible list is rebuilt from the grid's filtered rows before the header
                        // state is worked out again.
                        GridPrintItems_FilterChanged(GridListPrintItems, null);
                        _viewModel.RefreshGridHeaderIsChecked();
                        // Clearing the current column takes focus out of the row once it is done.
                        GridListPrintItems.CurrentColumn = null;
                        return;
                    }
                    else
                    {
                        // Otherwise the next editable column becomes current and its editor opens,
                        // and the key press is consumed.
                        GridListPrintItems.CurrentColumn = GridListPrintItems.Columns[_columnTo.FieldName];
                        _view.ShowEditor();
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (e.Key == Key.Return)
            {
                // Enter without an open editor only moves to the next editable column, if there is
                // one. The key press is not marked handled.
                GridColumn _currentColumn = GridListPrintItems.CurrentColumn as GridColumn;
                if (_currentColumn != null)
                {
                    var _columnTo = _viewModel.GetNextEditableColumn(_currentColumn.FieldName);
                    var _view = GridListPrintItems.View as TableView;
                    if (_columnTo != null)
                    {
                        GridListPrintItems.CurrentColumn = GridListPrintItems.Columns[_columnTo.FieldName];
                        _view.ShowEditor();
                    }
                }
            }
        }

        /// <summary>
        /// A row with an empty item key is not kept: its edit is cancelled, and any exception from
        /// the cancel is swallowed.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if (string.IsNullOrEmpty(_viewModel.SelectedPrintItem.ItemKeyId))
            {
                try { this.GridListPrintItems.View.CancelRowEdit(); }
                catch (Exception) { /*anti-crash*/ }
            }
        }

        /// <summary>
        /// Checks each edited cell by column. A null value is always invalid. Some valid cases also
        /// fill in other fields on the selected line, and any exception is shown as a message
        /// instead of failing the edit.
        /// </summary>
        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            if(e.Value == null)
            {
                e.IsValid = false;
                return;
            }

            try
            {
                switch (e.Column.FieldName)
                {
                    case "IsChecked":
                        bool _checked = (bool)e.Value;
                        // A line can be ticked only when it has an item key and at least one copy.
                        // Unticking is always allowed.
                        if (_checked && string.IsNullOrEmpty(_viewModel.SelectedPrintItem.ItemKeyId))
                        {
                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(33638); 
                            e.IsValid = false;
                        }
                        else if(_checked && _viewModel.SelectedPrintItem.NumCopies == 0)
                        {
                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(33639);
                            e.IsValid = false;
                        }
                        else
                        {
                            e.IsValid = true;
                        }
                        break;

                    case "ItemKeyId":
                        // An empty key passes without any change. A known key not yet in the list
                        // is accepted. A key already present is accepted only if the user answers
                        // Yes, and an unknown key is rejected.
                        if (e.Value != null && (string)e.Value != "")
                        {
                            string _itemKeyId = (string)e.Value;
                            if (_viewModel.ExistItem(_itemKeyId))
                            {
                                if (!_viewModel.AlreadyExistInPrintLines(_itemKeyId))
                                {
                                    // With warehouse-quantity criteria and no fixed copy count,
                                    // the quantity becomes the stock in the chosen warehouse and
                                    // the copy count follows it. Example: 12 in stock gives 12
                                    // copies, and -3 gives 0. Convert.ToInt32 rounds halves to
                                    // even, so 2.5 gives 2.
                                    if (!_viewModel.IsFixedNumberPrint && _viewModel.SelectedCriteria == PrintLabelsCriteria.WarehouseQuantity)
                                    {
                                        _viewModel.SelectedPrintItem.Quantity = _viewModel.GetQuantityStockbyWarehouse(_itemKeyId, _viewModel.SelectedWarehouse);
                                        if (_viewModel.SelectedPrintItem.Quantity >= 0)
                                        {
                                            _viewModel.SelectedPrintItem.NumCopies = Convert.ToInt32(_viewModel.SelectedPrintItem.Quantity);
                                        }
                                        else
                                        {
                                            _viewModel.SelectedPrintItem.NumCopies = 0;
                                        }
                                        e.IsValid = true;
                                    }
                                    else
                                    {
                                        e.IsValid = true;
                                    }

                                    // Alternative barcodes are added only for a newly accepted
                                    // key, not for a repeated one confirmed with Yes.
                                    if (_viewModel.IncludeAlternativeBarCodes)
                                        _viewModel.AddAlternativeBarcode(_itemKeyId);
                                    break;
                                }

                                // The key is already on a print line. The user is asked with a
                                // translated yes/no question. Yes fills quantities as above and No
                                // rejects the value with an error.
                                if (MessageDispatcher.Show($"{RalnoRa.Utils.Localization.Language.Translate(33640, new string[] { _itemKeyId })}",
                                    $"{RalnoRa.Utils.Localization.Language.Translate(33641)}",
                                    RalnoRa.Framework.MessageButton.YesNo,
                                    RalnoRa.Framework.MessageImage.Question) == RalnoRa.Framework.MessageResult.Yes)
                                {
                                    if (!_viewModel.IsFixedNumberPrint && _viewModel.SelectedCriteria == PrintLabelsCriteria.WarehouseQuantity)
                                    {
                                        _viewModel.SelectedPrintItem.Quantity = _viewModel.GetQuantityStockbyWarehouse(_itemKeyId, _viewModel.SelectedWarehouse);
                                        if (_viewModel.SelectedPrintItem.Quantity >= 0)
                                        {
                                            _viewModel.SelectedPrintItem.NumCopies = Convert.ToInt32(_viewModel.SelectedPrintItem.Quantity);
                                        }
                                        else
                                        {
                                            _viewModel.SelectedPrintItem.NumCopies = 0;
                                        }
                                        e.IsValid = true;
                                    }
                                    else
                                    {
                                        e.IsValid = true;
                                    }
                                    break;
                                }
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(33642);
                                e.IsValid = false;
                            }
                            else
                            {
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(33644);
                                e.IsValid = false;

                            }
                        }
                        break;

                    case "Quantity":
                        decimal _quantity;
                        // A value that does not parse leaves the quantity at 0, which passes. A
                        // negative value is written to the line before being marked invalid.
                        decimal.TryParse(e.Value.ToString(), out _quantity);
                        if (_quantity >= 0)
                        {
                            e.IsValid = true;
                        }
                        else
                        {
                            _viewModel.SelectedPrintItem.Quantity = _quantity;
                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(33645);
                            e.IsValid = false;
                        }
                        break;

                    case "NumCopies":
                        int _copies;
                        // A copy count that does not parse becomes 0 and unchecks the line. Any
                        // positive count checks it, and the header state is worked out again.
                        // Negative counts are written to the line, then rejected.
                        int.TryParse(e.Value.ToString(), out _copies);
                        if(_copies >= 0)
                        {
                            if(_copies > 0)
                            {
                                _viewModel.SelectedPrintItem.IsChecked = true;
                            }
                            else
                            {
                                _viewModel.SelectedPrintItem.IsChecked = false;
                            }

                            _viewModel.RefreshGridHeaderIsChecked();
                            e.IsValid = true;
                        }
                        else
                        {
                            _viewModel.SelectedPrintItem.NumCopies = _copies;
                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(33646);
                            e.IsValid = false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(ex.Message);
            }
        }

        /// <summary>
        /// The search button in the key cell. When an item is picked, it opens the editor if none
        /// is active, puts the item's key in it and refreshes the focused row.
        /// </summary>
        private void btInfo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ItemBE _item;
            if (_viewModel.FindItem(out _item))
            {
                TableView _view = GridListPrintItems.View as TableView;

                if (_view.ActiveEditor == null)
                {                    
                    _view.ShowEditor();
                }

                _view.ActiveEditor.EditValue = _item.KeyId;
                GridListPrintItems.RefreshRow(GridListPrintItems.View.FocusedRowHandle);
            }
        }

        /// <summary>
        /// Rebuilds VisiblePrintItems from the grid rows after filtering. If every line is visible,
        /// a new list is built from all lines. Otherwise the existing list is cleared and refilled
        /// from the visible rows, in grid order.
        /// </summary>
        private void GridPrintItems_FilterChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GridListPrintItems.VisibleRowCount > 0)
            {
                if (GridListPrintItems.VisibleRowCount == _viewModel.ListPrintItems.Count)
                {
                    _viewModel.VisiblePrintItems = new List<LinePrintItem>(_viewModel.ListPrintItems);
                }
                else
                {
                    _viewModel.VisiblePrintItems.Clear();
                    LinePrintItem grid_Item = null;
                    LinePrintItem _item = null;

                    for (int i = 0; i < GridListPrintItems.VisibleRowCount; i++)
                    {

                        grid_Item = GridListPrintItems.GetRow(i) as LinePrintItem;

                        if (grid_Item != null)
                        {
                            // Only grid rows that match an entry of ListPrintItems by == are
                            // added, so rows not in the list are left out.
                            _item = _viewModel.ListPrintItems.FirstOrDefault(x => x == grid_Item);

                            if (_item != null)
                            {
                                _viewModel.VisiblePrintItems.Add(_item);
                            }
                        }
                    }
                }
            }
            else
            {
                // With no visible rows, the list is emptied in place.
                _viewModel.VisiblePrintItems.Clear();
            }
        }

        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            GridControl _gridControl = (sender as TableView).Grid;
            // The item key can be edited only on new lines. For saved lines, opening the editor in
            // that column is cancelled.
            if (e.Column == _gridControl.Columns["ItemKeyId"] && ((e.Row as LinePrintItem).IsNew == false))
            {
                e.Cancel = true;
            }
        }

        #endregion

        /// <summary>
        /// Price scheduling option: hides every other group and shows only the item price
        /// scheduling group.
        /// </summary>
        private void OptionItemsTempPrices_Checked(object sender, RoutedEventArgs e)
        {
            SeparatorCriteria.Visibility = System.Windows.Visibility.Collapsed;
            GroupDocumentsDetails.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemsCreatedIntervalDates.Visibility = System.Windows.Visibility.Collapsed;

            SeparatorIncludeAlternativeBarCodes.Visibility = System.Windows.Visibility.Collapsed;
            LabelNumberPrintLabels.Visibility = System.Windows.Visibility.Collapsed;
            GroupSelectedNumberPrints.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPriceSchedulings.Visibility = System.Windows.Visibility.Visible;
            GroupItemPromos.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemTaxChangeSchedulings.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Tax change option: same as the other scheduling options, with only the tax change
        /// scheduling group shown.
        /// </summary>
        private void OptionItemsTaxChange_Checked(object sender, RoutedEventArgs e)
        {
            SeparatorCriteria.Visibility = System.Windows.Visibility.Collapsed;
            GroupDocumentsDetails.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemsCreatedIntervalDates.Visibility = System.Windows.Visibility.Collapsed;

            SeparatorIncludeAlternativeBarCodes.Visibility = System.Windows.Visibility.Collapsed;
            LabelNumberPrintLabels.Visibility = System.Windows.Visibility.Collapsed;
            GroupSelectedNumberPrints.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPriceSchedulings.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPromos.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemTaxChangeSchedulings.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Promotion option: hides every other group and shows only the item promotions group.
        /// </summary>
        private void OptionItemsPromo_Checked(object sender, RoutedEventArgs e)
        {
            SeparatorCriteria.Visibility = System.Windows.Visibility.Collapsed;
            GroupDocumentsDetails.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemsCreatedIntervalDates.Visibility = System.Windows.Visibility.Collapsed;

            SeparatorIncludeAlternativeBarCodes.Visibility = System.Windows.Visibility.Collapsed;
            LabelNumberPrintLabels.Visibility = System.Windows.Visibility.Collapsed;
            GroupSelectedNumberPrints.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPriceSchedulings.Visibility = System.Windows.Visibility.Collapsed;
            GroupItemPromos.Visibility = System.Windows.Visibility.Visible;
            GroupItemTaxChangeSchedulings.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
