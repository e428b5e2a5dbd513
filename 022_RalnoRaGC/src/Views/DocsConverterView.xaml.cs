/*
 * Hosts a document-conversion screen with two DevExpress grids: GridDocs lists document headers
 * and GridDetails lists the lines of each header, both fed by DocsConverterViewModel. The
 * constructor subscribes to four view-model events. The first Loaded event then configures the
 * columns once, binding their editing and visibility to view-model flags. Checkbox edits at three
 * levels (the header column checkbox, a document row, a detail line) all go through GridEvents,
 * which keeps line, document and tri-state header checks consistent with the rows the filter
 * leaves visible. Progress events from background work drive a progress panel, partly through the
 * dispatcher.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DocsConverterView.xaml
    /// </summary>
    public partial class DocsConverterView : UserControl, IView<DocsConverterViewModel>
    {
        #region Variables

        private DocsConverterViewModel _viewModel;

        /// <summary>
        /// Reentrancy guard for GridEvents. While it is true, nested calls return false and do
        /// nothing, so grid events raised by the handlers' own IsChecked changes and RefreshData
        /// are not processed again.
        /// </summary>
        private bool _inEvent = false;

        #endregion

        #region Constructor e Destructor
        /// <summary>
        /// The view model is stored before InitializeComponent, and its four events are subscribed
        /// here. Every event the view model raises afterwards reaches this instance until the
        /// finalizer detaches them.
        /// </summary>
        public DocsConverterView(DocsConverterViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();

            _viewModel.ForceCommitEditing += ForceCommitEditing;
            _viewModel.ProgressBar += ProgressBarAction;
            _viewModel.QuickFilterRequest += QuickFilterRequest;
            _viewModel.ManageFiltersRequest += ManageFiltersRequest;

            Loaded += Window_Loaded;
        }
        
        /// <summary>
        /// Detaches exactly the four handlers attached in the constructor.
        /// </summary>
        ~DocsConverterView()
        {
            _viewModel.ForceCommitEditing -= ForceCommitEditing;
            _viewModel.ProgressBar -= ProgressBarAction;
            _viewModel.QuickFilterRequest -= QuickFilterRequest;
            _viewModel.ManageFiltersRequest -= ManageFiltersRequest;
        }
        #endregion

        #region Eventos Janela

        /// <summary>
        /// Unsubscribes itself first, so the column setup below runs only on the first Loaded even
        /// if the control is loaded again. Columns are looked up by field name and most are skipped
        /// when absent. The Doc.Tag column is used without a check, so the grid must define it.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.Window_Loaded;

            GridColumn checkColumn = GridDocs.Columns.GetColumnByFieldName("IsChecked");
            if (checkColumn != null)
            {
                // The header checkbox template is taken from GridDocs resources, and its
                // ValueChanged is handled by CheckBoxColumnHeader_ValueChanged. Sorting,
                // filtering, grouping, moving and resizing are turned off and the column is pinned
                // left.
                checkColumn.HeaderTemplate = (DataTemplate)GridDocs.FindResource("CheckBoxColumnHeader");
                checkColumn.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                checkColumn.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                checkColumn.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                checkColumn.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                checkColumn.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                checkColumn.Fixed = FixedStyle.Left;
                // AllowEditing is a DefaultBoolean, so the view model's bool flag goes through
                // BoolToDefaultBoolean. The OneWay binding lets the view model enable or disable
                // the check column at any time.
                BindingOperations.SetBinding(checkColumn, ColumnBase.AllowEditingProperty, new Binding
                {
                    Path = new PropertyPath("AllowEditIsChecked"),
                    Converter = new BoolToDefaultBoolean(),
                    Source = _viewModel,
                    Mode = BindingMode.OneWay
                });
            }

            GridColumn colDocName = GridDocs.Columns.GetColumnByFieldName("Doc.Tag");
            // The column's Tag carries an EntityLinkCellTemplateAttribute naming the key, model
            // type, series and number fields, next to the cell_document_link cell template.
            colDocName.Tag = new EntityLinkCellTemplateAttribute("Doc.DocumentKeyId", DocTypeField.MODEL_TYPE, "Doc.Series", "Doc.Number");
            colDocName.CellTemplate = (DataTemplate)GridDocs.FindResource("cell_document_link");

            GridColumn colValidate = GridDocs.Columns.GetColumnByFieldName("Validate");
            if (colValidate != null)
            {
                // The visibility of the Validate column follows ShowValidateColumn on the view
                // model.
                BindingOperations.SetBinding(colValidate, BaseColumn.VisibleProperty, new Binding
                {
                    Path = new PropertyPath("ShowValidateColumn"),
                    Source = _viewModel,
                    Mode = BindingMode.OneWay
                });
            }

            GridColumn secCheckColumn = GridDetails.Columns.GetColumnByFieldName("IsChecked");
            if (secCheckColumn != null)
            {
                secCheckColumn.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                secCheckColumn.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                secCheckColumn.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                secCheckColumn.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                secCheckColumn.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                secCheckColumn.Fixed = FixedStyle.Left;
                BindingOperations.SetBinding(secCheckColumn, ColumnBase.AllowEditingProperty, new Binding
                {
                    Path = new PropertyPath("AllowEditDetailIsChecked"),
                    Converter = new BoolToDefaultBoolean(),
                    Source = _viewModel,
                    Mode = BindingMode.OneWay
                });
            }

            GridColumn colUnitPrice = GridDetails.Columns.GetColumnByFieldName("UnitPrice");
            if (colUnitPrice != null)
            {
                BindingOperations.SetBinding(colUnitPrice, ColumnBase.AllowEditingProperty, new Binding
                {
                    Path = new PropertyPath("AllowEditUnitPrice"),
                    Converter = new BoolToDefaultBoolean(),
                    Source = _viewModel,
                    Mode = BindingMode.OneWay
                });
                // A price that passes UnitPrice_Validate also auto-checks its line through
                // GridEvents.
                colUnitPrice.Validate += UnitPrice_Validate;
            }

            GridColumn colQuantity = GridDetails.Columns.GetColumnByFieldName("Quantity");
            if (colQuantity != null)
            {
                BindingOperations.SetBinding(colQuantity, ColumnBase.AllowEditingProperty, new Binding
                {
                    Path = new PropertyPath("AllowEditQuantity"),
                    Converter = new BoolToDefaultBoolean(),
                    Source = _viewModel,
                    Mode = BindingMode.OneWay
                });
                // A quantity that passes Quantity_Validate also auto-checks its line.
                colQuantity.Validate += Quantity_Validate;
            }

            GridColumn colReferences = GridDetails.Columns.GetColumnByFieldName("DetailReferences");
            if (colReferences != null)
            {
                BindingOperations.SetBinding(colReferences, BaseColumn.VisibleProperty, new Binding
                {
                    Path = new PropertyPath("ShowReferenceColumn"),
                    Source = _viewModel,
                    Mode = BindingMode.OneWay
                });
                // The template for this GridDetails column is looked up in GridDocs resources.
                colReferences.CellTemplate = (DataTemplate)GridDocs.FindResource("ReferenceList");
            }
        }

        #endregion

        #region IView<> Members

        /// <summary>
        /// Raised by Close with the view model's ViewId.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public DocsConverterViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public object Ribbon
        {
            get { return MainRibbon;}
        }

        public String ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show()
        {
            // From here on, XAML bindings that use the DataContext resolve against the view model.
            DataContext = _viewModel;
            Visibility = System.Windows.Visibility.Visible;
        }

        public void Show (Object Entity)
        {
        }

        /// <summary>
        /// If the parent is not a DocumentPanel, the cast throws and the exception is swallowed, so
        /// the view model is still notified and ViewClosed is still raised.
        /// </summary>
        public void Close()
        {
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {
            }
            _viewModel.OnViewClosed();

            if (ViewClosed != null)
            {
                ViewClosedEventArgs viewClosedEventArgs = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, viewClosedEventArgs);
            }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Sale; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }
        #endregion

        #region ViewModel Events
        /// <summary>
        /// Moves focus to GridDocs, taking it away from any open cell editor, when the view model
        /// asks for pending edits to be finished.
        /// </summary>
        private void ForceCommitEditing(object sender, EventArgs e)
        {
            GridDocs.Focus();
        }

        /// <summary>
        /// Opens the quick filter modally over GridDocs. GetValueOrDefault(true) makes a true or a
        /// null dialog result set Handle, and only an explicit false leaves it unset.
        /// </summary>
        private void QuickFilterRequest(object sender, DocsConverterViewModel.EventArgsWithHandle e)
        {
            FastFilterView fastFilter = new FastFilterView(GridDocs, _viewModel.ModelType, _viewModel.GetColumnsToFilter());
            bool? returnResult = fastFilter.ShowDialog();

            if (returnResult.GetValueOrDefault(true))
            {
                e.Handle = true;
            }
        }

        private void ManageFiltersRequest(object sender, DocsConverterViewModel.EventArgsWithHandle e)
        {
            // Opens the filter manager modally and applies the same true/null-versus-false rule to
            // Handle as QuickFilterRequest.
            FilterManagerView filterManager = new FilterManagerView(_viewModel, false, null);
            bool? returnResult = filterManager.ShowDialog();

            if (returnResult.GetValueOrDefault(true))
            {
                e.Handle = true;
            }
        }
        #endregion

        #region Grid Docs Events
        /// <summary>
        /// Returns the documents currently visible in GridDocs. An empty grid gives an empty
        /// collection. When the visible count equals DocsInGrid.Count, the whole list is copied
        /// with no per-row check. Otherwise each visible row handle from 0 up to VisibleRowCount-1
        /// is read and matched by reference against DocsInGrid. For example, with 10 documents and
        /// a filter showing 3, the loop reads 3 rows. Rows that are not DocHeaderToConvert are
        /// skipped.
        /// </summary>
        private ObservableCollection<DocHeaderToConvert> GetVisibleRows()
        {
            ObservableCollection<DocHeaderToConvert> docList = new ObservableCollection<DocHeaderToConvert>();

            if (GridDocs.VisibleRowCount > 0)
            {
                if (GridDocs.VisibleRowCount == _viewModel.DocsInGrid.Count)
                {
                    docList = new ObservableCollection<DocHeaderToConvert>(_viewModel.DocsInGrid);
                }
                else
                {
                    DocHeaderToConvert gridDoc = null;
                    DocHeaderToConvert docToConvert = null;
                    for (int i = 0; i < GridDocs.VisibleRowCount; i++)
                    {
                        gridDoc = GridDocs.GetRow(i) as DocHeaderToConvert;

                        if (gridDoc != null)
                        {
                            docToConvert = _viewModel.DocsInGrid.FirstOrDefault(x => x == gridDoc);

                            if (docToConvert != null)
                            {
                                docList.Add(docToConvert);
                            }
                        }
                    }
                }
            }

            return docList;
        }

        /// <summary>
        /// On new data, reruns the document-level IsChecked evaluation, so the header checkbox
        /// matches the new rows.
        /// </summary>
        private void GridDocs_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            e.Handled = GridEvents("GridDocs_CellValueChanged", "IsChecked");
        }

        private void CheckBoxColumnHeader_ValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            e.Handled = GridEvents("CheckBoxColumnHeader_ValueChanged", e.NewValue);
        }

        private void GridDocs_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            e.Handled = GridEvents("GridDocs_CellValueChanged", e.Column.FieldName);
        }

        private void GridDetails_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // The whole event args object is passed on, so GridDetailsCellValueChanged can read
            // both the column and the row.
            e.Handled = GridEvents("GridDetails_CellValueChanged", e);
        }

        /// <summary>
        /// For detail lines, the view model decides per field whether an editor may open. Rows of
        /// other types are left alone.
        /// </summary>
        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            if (e.Row is SalesDocumentDetail)
            {
                e.Cancel = !_viewModel.CanEditField(e.Column.FieldName, (SalesDocumentDetail)e.Row);
            }
        }

        /// <summary>
        /// Any editor shown on a detail line becomes read-only when the view model says the line
        /// cannot be checked or unchecked. Editable editors get their text selected, so typing
        /// replaces the value.
        /// </summary>
        private void GridDetails_ShownEditor(object sender, EditorEventArgs e)
        {
            if (e.Row is SalesDocumentDetail)
            {
                e.Editor.IsReadOnly = !_viewModel.CanCheckUncheckLine((SalesDocumentDetail)e.Row);

                if (e != null && e.Editor != null && !e.Editor.IsReadOnly)
                {
                    e.Editor.SelectAll();
                }
            }
        }

        /// <summary>
        /// The value is turned into a string and parsed with decimal.TryParse in the current
        /// culture. Zero and positive numbers pass, while negative or non-numeric input fails. For
        /// example, 12.5 is valid and -1 is not. Only a valid value goes on to GridEvents, where it
        /// checks the line if it was unchecked.
        /// </summary>
        private void UnitPrice_Validate(object sender, GridCellValidationEventArgs e)
        {
            decimal val = -1;
            if (decimal.TryParse(Convert.ToString(e.Value), out val) && val >= 0)
            {
                e.IsValid = true;
            }
            else
            {
                e.IsValid = false;
            }

            if (e.IsValid)
            {
                GridEvents("GridDetails_CellValueChanged", e);
            }
        }

        private void Quantity_Validate(object sender, GridCellValidationEventArgs e)
        {
            // Starts invalid, so any path that does not reach the range check rejects the value.
            e.IsValid = false;

            // The details grid is the column's parent. Its master row handle locates the owning
            // document in GridDocs. The view model receives both list indexes and both rows, and
            // returns the upper limit for this line.
            GridControl gridDetails = (GridControl)((GridColumn)e.Column).Parent;
            int masterRowHandle = gridDetails.GetMasterRowHandle();
            DocHeaderToConvert doc = (DocHeaderToConvert)GridDocs.GetRow(masterRowHandle);
            decimal maxValue = _viewModel.GetQuantity(GridDocs.GetListIndexByRowHandle(masterRowHandle), doc, gridDetails.GetListIndexByRowHandle(e.RowHandle), (SalesDocumentDetail)e.Row);


            decimal val = -1;
            // Valid only when 0 < value <= maxValue. A maxValue of zero or less rejects every
            // input. For example, with maxValue 5, the value 5 passes while 6 and 0 fail.
            if (decimal.TryParse(Convert.ToString(e.Value), out val) && val > 0 && maxValue > 0 && val <= maxValue)
            {
                e.IsValid = true;
            }

            if (e.IsValid)
            {
                GridEvents("GridDetails_CellValueChanged", e);
            }
        }

        /// <summary>
        /// Unchecks every document the new filter hides, so hidden documents never stay selected.
        /// It then recomputes the header state. That call goes straight to
        /// GridDocsCellValueChanged, bypassing the _inEvent guard and RefreshData. When nothing is
        /// visible, only the header is cleared and the documents keep their checks.
        /// </summary>
        private void GridDocs_FilterChanged(object sender, RoutedEventArgs e)
        {
            ObservableCollection<DocHeaderToConvert> docList = GetVisibleRows();

            if (docList.Count > 0)
            {
                for (int i = 0; i < _viewModel.DocsInGrid.Count; i++)
                {
                    if (!(docList.Contains(_viewModel.DocsInGrid[i])))
                    {
                        _viewModel.DocsInGrid[i].IsChecked = false;
                    }
                }

                GridDocsCellValueChanged("IsChecked");
            }
            else
            {
                _viewModel.GridHeaderIsChecked = false;
            }
        }

        /// <summary>
        /// The sender's type says what happened. A BackgroundActionsWorker resets the bar and sets
        /// its maximum to the worker's ActionCount. A string sender names a stage. ActionStarted
        /// and ActionCompleted update controls through Dispatcher.Invoke, while WorkStarted and the
        /// worker branch touch controls directly and so must be raised on the UI thread.
        /// </summary>
        private void ProgressBarAction(object sender, EventArgs e)
        {
            if (sender is BackgroundActionsWorker)
            {
                ProgressMessage.Content = "";
                ProgressPanel.Visibility = Visibility.Visible;
                ProgressBar.Value = 0;
                ProgressBar.Maximum = (double)((BackgroundActionsWorker)sender).ActionCount;
            }
            else if (sender is string)
            {
                string msg = (string)sender;

                if (msg == "ActionStarted" && e is BackgroundActionStartedArgs)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        BackgroundActionStartedArgs args = (BackgroundActionStartedArgs)e;

                        if (String.IsNullOrEmpty(args.Description))
                        {
                            ProgressMessage.Content = string.Empty;
                            return;
                        }

                        // Builds the message as the description, then a translated string, then
                        // the action count. An empty description clears the message instead.
                        ProgressMessage.Content = args.Description + Language.Translate(33507) + args.ActionCount;
                    }));
                }
                else if (msg == "ActionCompleted")
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Each completed action advances the bar by one toward the maximum set
                        // when the work started.
                        ProgressBar.Value++;
                    }));
                }
                else if (msg == "WorkStarted" && e is BackgroundActionStartedArgs)
                {
                    ProgressMessage.Content = ((BackgroundActionStartedArgs)e).Description;
                    ProgressPanel.Visibility = Visibility.Visible;
                }
                else if (msg == "WorkCompleted")
                {

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ProgressPanel.Visibility = Visibility.Collapsed;
                    }));
                }
            }
        }

        /// <summary>
        /// Single entry point for check-state changes, routed by event name. A nested call while
        /// one is running returns false at once. When the handler reports a change, a header
        /// checkbox change with a bool value copies that bool to ItemTimeTypeChecked, and every
        /// other case calls UnSetItemTimeTypeChecked. The grid is refreshed on each non-nested
        /// call. The result becomes e.Handled for the grid events.
        /// </summary>
        private bool GridEvents(string evt, object value = null)
        {
            if (!_inEvent)
            {
                _inEvent = true;

                bool hasItemTimeTypeChecked = false;

                switch (evt)
                {
                    case "CheckBoxColumnHeader_ValueChanged":
                        hasItemTimeTypeChecked = CheckBoxColumnHeaderValueChanged(value);
                        break;
                    case "GridDocs_CellValueChanged":
                        hasItemTimeTypeChecked = GridDocsCellValueChanged(value);
                        break;
                    case "GridDetails_CellValueChanged":
                        hasItemTimeTypeChecked = GridDetailsCellValueChanged(value);
                        break;
                }

                if (hasItemTimeTypeChecked)
                {
                    if (evt == "CheckBoxColumnHeader_ValueChanged" &&
                        value is bool)
                    {
                        _viewModel.ItemTimeTypeChecked = (bool)value;
                    }
                    else
                    {
                        _viewModel.UnSetItemTimeTypeChecked();
                    }
                }

                GridDocs.RefreshData();
                _inEvent = false;
                return hasItemTimeTypeChecked;
            }

            return false;
        }

        private bool CheckBoxColumnHeaderValueChanged(object value)
        {
            // Acts only when ItemsSource holds at least one item and the new value is a bool. A
            // null (indeterminate) value returns false and changes nothing.
            if (GridDocs.ItemsSource != null && ((System.Collections.IList)GridDocs.ItemsSource).Count > 0 && value is bool)
            {
                ObservableCollection<DocHeaderToConvert> docList = GetVisibleRows();

                // Visible documents take the header's value and hidden ones are unchecked.
                // Checking the header therefore selects only what the filter shows.
                foreach (var doc in _viewModel.DocsInGrid)
                {
                    if (docList.Contains(doc))
                    {
                        doc.IsChecked = (bool)value;
                    }
                    else
                    {
                        doc.IsChecked = false;
                    }
                }

                return true;
            }

            return false;
        }

        private bool GridDocsCellValueChanged(object value)
        {
            // Reacts only to the IsChecked field. The pending edit is committed first, so the
            // count below already includes the value just clicked.
            if (value != null && value.ToString() == "IsChecked")
            {
                GridDocs.View.CommitEditing();

                ObservableCollection<DocHeaderToConvert> docList = GetVisibleRows();

                int cod = 0;

                foreach (var item in docList)
                {
                    if (item.IsChecked == true)
                    {
                        cod++;
                    }
                }

                // The tri-state header follows the count of checked visible documents: all checked
                // gives true, none gives false, and a mix gives null. For example, 1 of 3 checked
                // sets null. An empty visible list counts as all checked (0 == 0), so the header
                // becomes true. Each assignment is skipped when the header already holds that
                // value.
                if (cod == docList.Count)
                {
                    if (_viewModel.GridHeaderIsChecked != true)
                    {
                        _viewModel.GridHeaderIsChecked = true;
                    }
                }
                else if (cod == 0)
                {
                    if (_viewModel.GridHeaderIsChecked != false)
                    {
                        _viewModel.GridHeaderIsChecked = false;
                    }
                }
                else if (_viewModel.GridHeaderIsChecked != null)
                {
                    _viewModel.GridHeaderIsChecked = null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles two inputs. An IsChecked cell change on a detail line commits the edit. A passed
        /// price or quantity validation checks the line if it was unchecked. A line that was
        /// already checked counts as no change and returns false.
        /// </summary>
        private bool GridDetailsCellValueChanged(object value)
        {
            bool isChanged = false;
            SalesDocumentDetail docDetail = null;

            if (value is CellValueChangedEventArgs)
            {
                CellValueChangedEventArgs args = (CellValueChangedEventArgs)value;

                if (args.Column.FieldName == "IsChecked" && args.Row is SalesDocumentDetail)
                {
                    args.Source.CommitEditing();
                    docDetail = (SalesDocumentDetail)args.Row;

                    isChanged = true;
                }
            }
            else if (value is GridCellValidationEventArgs)
            {
                GridCellValidationEventArgs args = (GridCellValidationEventArgs)value;

                if (args.Row is SalesDocumentDetail)
                {
                    docDetail = (SalesDocumentDetail)args.Row;

                    if (docDetail.IsChecked == false)
                    {
                        docDetail.IsChecked = true;
                        isChanged = true;
                    }
                }
            }

            if (isChanged && docDetail != null)
            {
                bool hasItemTimeTypeChecked = false;
                // Finds the owning document by matching Document.Guid to the line's DocumentGuid.
                // The result is used without a null check, so the line must belong to a document
                // in DocsInGrid.
                DocHeaderToConvert gridDoc = _viewModel.DocsInGrid.FirstOrDefault(x => x.Document.Guid == docDetail.DocumentGuid);

                int cod = 0;

                foreach (var item in gridDoc.Document.Details)
                {
                    if (item.IsChecked == true)
                    {
                        cod++;
                    }
                }

                // The document follows its lines the same way the header follows documents. All
                // lines checked gives true and no lines gives false, and both then recompute the
                // header. A mix gives null for both the document and the header. For example, 2 of
                // 4 lines checked sets both to null. If the document was already null, nothing is
                // set and false is returned.
                if (cod == gridDoc.Document.Details.Count)
                {
                    if (gridDoc.IsChecked != true)
                    {
                        gridDoc.SetIsChecked = true;
                    }

                    hasItemTimeTypeChecked = GridDocsCellValueChanged("IsChecked");
                }
                else if (cod == 0)
                {
                    if (gridDoc.IsChecked != false)
                    {
                        gridDoc.SetIsChecked = false;
                    }

                    hasItemTimeTypeChecked = GridDocsCellValueChanged("IsChecked");
                }
                else if (gridDoc.IsChecked != null)
                {
                    gridDoc.SetIsChecked = null;
                    _viewModel.GridHeaderIsChecked = null;

                    hasItemTimeTypeChecked = true;
                }

                return hasItemTimeTypeChecked;
            }

            return false;
        }
        #endregion
    }
}
