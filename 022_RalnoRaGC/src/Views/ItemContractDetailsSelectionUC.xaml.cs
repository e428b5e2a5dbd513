/*
 * Hosts a grid of item contract detail rows with a check box per row and a three-state check box
 * in the IsChecked column header. The grid is backed by an ItemContractDetailsSelectionViewModel
 * built from the passed event args. The view model drives the control through two events: one asks
 * it to press the host dialog's OK button, the other to close any open editor and redraw the grid.
 * Ticking the header checks or unchecks rows, and each row edit recomputes the header as true,
 * false or null. GridHeaderChangedByCode marks a header change made from code so that the header
 * handler skips it once.
 */
#pragma warning disable 1591

namespace RalnoRa.GC.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using RalnoRa.Business;
    using RalnoRa.Entities;
    using RalnoRa.ViewModel;

    public partial class ItemContractDetailsSelectionUC : UserControl
    {
        #region Fields
        /// <summary>
        /// Created in the constructor and used as DataContext; every handler in this control reads
        /// or writes it.
        /// </summary>
        private ItemContractDetailsSelectionViewModel _viewModel;
        private CustomControls.GenericDialogView _dialog;
        #endregion

        #region Constructor
        public ItemContractDetailsSelectionUC(ItemContractDetailsSelectionEventArgs e)
        {
            // The view model is created and assigned as DataContext before InitializeComponent
            // builds the XAML elements.
            this.DataContext = _viewModel = new ItemContractDetailsSelectionViewModel(e);
            InitializeComponent();
            // These four subscriptions are removed again in the Unloaded handler.
            _viewModel.RequestOkButton += _viewModel_requestOkButton;
            _viewModel.RequestGridUpdate += _viewModel_RequestGridUpdate;
            this.Loaded += View_Loaded;
            this.Unloaded += ItemContractDetailsSelectionUC_Unloaded;
        }
        #endregion //Constructor

        #region Methods

        /// <summary>
        /// Detaches every handler attached in the constructor, so after unloading the view model's
        /// requests no longer reach this control.
        /// </summary>
        private void ItemContractDetailsSelectionUC_Unloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.RequestOkButton -= _viewModel_requestOkButton;
            _viewModel.RequestGridUpdate -= _viewModel_RequestGridUpdate;
            this.Loaded -= View_Loaded;
            this.Unloaded -= ItemContractDetailsSelectionUC_Unloaded;
        }
        ~ItemContractDetailsSelectionUC()
        {
        }
        #endregion //Methods

        #region Properties
        /// <summary>
        /// Set by the host. While it is null or has no Ok_button, an OK request from the view model
        /// only moves keyboard focus onward.
        /// </summary>
        public CustomControls.GenericDialogView Dialog
        {
            get
            {
                return _dialog;
            }
            set
            {
                _dialog = value;
            }
        }

        #endregion

        #region Commands
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked first so that the header setup below runs only on the first load.
            this.Loaded -= View_Loaded;
            // The header template is replaced only if an IsChecked column exists and the resource
            // is a DataTemplate; otherwise the default header stays.
            GridColumn col = ItemContractDetailsGrid.Columns.GetColumnByFieldName("IsChecked");

            if (col != null)
            {
                var header = ItemContractDetailsGrid.FindResource("CheckBoxColumnHeader");
                if (header != null && header is DataTemplate)
                {
                    col.HeaderTemplate = (DataTemplate)header;
                }
            }
            // Setting false before true makes the assignment of true a change from false, whatever
            // the value was before.
            _viewModel.GridHeaderIsChecked = false;
            _viewModel.GridHeaderIsChecked = true;
            _viewModel.OnViewLoaded();
        }

        private void _viewModel_requestOkButton(object sender, EventArgs e)
        {
            // The OK action runs only while the dialog has no DialogResult yet, so a request after
            // the dialog has been answered does nothing.
            if (_dialog != null && _dialog.Ok_button != null)
            {
                if (!_dialog.DialogResult.HasValue)
                {
                    _dialog.Ok_button(_dialog);
                }
            }
            else
            {
                Utils.Utils.FocusNext();
            }
        }

        private void _viewModel_RequestGridUpdate(object sender, EventArgs e)
        {
            // Any open cell editor is hidden before the grid reloads its rows and redoes its
            // layout.
            if (ItemContractDetailsGrid.View.ActiveEditor != null)
            {
                ItemContractDetailsGrid.View.HideEditor();
            }
            ItemContractDetailsGrid.RefreshData();
            ItemContractDetailsGrid.UpdateLayout();
        }

        public ItemContractDetailsSelectionEventArgs Args
        {
            get { return _viewModel.Args; }
        }

        /// <summary>
        /// Runs when the header check box changes. TableView_CellValueChanging sets
        /// GridHeaderChangedByCode just before it changes the header, so that change does not
        /// cascade into checking or unchecking rows.
        /// </summary>
        private void CheckBoxColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!_viewModel.GridHeaderChangedByCode)
            {
                // A null value, which is the mixed state, and an empty row list change nothing.
                if (e.NewValue is bool && _viewModel.ItemContractDetails.Count > 0)
                {
                    if ((bool)e.NewValue == true)
                    {
                        // Checking walks visible row handles 0 to VisibleRowCount-1, so rows
                        // hidden by a filter stay as they are. Unchecking below clears every row
                        // in the collection.
                        if (ItemContractDetailsGrid.VisibleRowCount > 0)
                        {
                            for (int i = 0; i < ItemContractDetailsGrid.VisibleRowCount; i++)
                            {
                                var viewModel = ItemContractDetailsGrid.GetRow(i) as ItemContractSalesDocumentDetailHolder;
                                if (viewModel != null)
                                {
                                    viewModel.IsChecked = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var viewModel in _viewModel.ItemContractDetails)
                        {
                            viewModel.IsChecked = false;
                        }
                    }
                }
            }

            // Reset on every call, so a change made from code suppresses exactly the one event it
            // causes.
            _viewModel.GridHeaderChangedByCode = false;
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "IsChecked")
            {
                // Commits the edit first so that the row's IsChecked already holds the new value
                // when the rows are counted.
                ItemContractDetailsGrid.View.CommitEditing();
                int checked_count = 0;
                foreach (var row in _viewModel.ItemContractDetails)
                {
                    if (row.IsChecked)
                    {
                        checked_count++;
                    }
                }
                // Checked rows in the whole collection are compared with the visible row count.
                // With 3 visible rows, 3 checked gives true, 0 gives false and 1 gives null. The
                // flag is set only when the header value actually changes.
                if (checked_count == ItemContractDetailsGrid.VisibleRowCount)
                {
                    if (_viewModel.GridHeaderIsChecked != true)
                    {
                        _viewModel.GridHeaderChangedByCode = true;
                        _viewModel.GridHeaderIsChecked = true;
                    }
                }
                else if (checked_count == 0)
                {
                    if (_viewModel.GridHeaderIsChecked != false)
                    {
                        _viewModel.GridHeaderChangedByCode = true;
                        _viewModel.GridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (_viewModel.GridHeaderIsChecked != null)
                    {
                        _viewModel.GridHeaderChangedByCode = true;
                        _viewModel.GridHeaderIsChecked = null;
                    }
                }
            }
        }
        #endregion

    }
}
#pragma warning restore 1591
