/*
 * Code-behind that connects a DevExpress grid of covenant agreements to its view model. The
 * constructor subscribes to view model events that ask the view to open filter, column chooser and
 * print dialogs, report the rows the grid currently shows, refresh the grid and drive a progress
 * panel during background work. The Loaded and Unloaded handlers swap with each other, so the
 * navigation link handler and the shared MainWindowViewModel reference are attached while the
 * control is loaded and cleared when it unloads. Column layout is read from the grid and handed to
 * the view model after column setup and on close.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Docking;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Views
{
    public partial class CovenantsAgreementDebitView : UserControl, IView<CovenantsAgreementDebitViewModel>
    {
        #region Variables
        private CovenantsAgreementDebitViewModel _viewModel;
        private EditValueChangedEventHandler _editValueChangedGridHeaderEventRequest;
        private EditValueChangedEventHandler _editValueGridColumnEventRequest;

        private bool _checkHeaderNullTrue;
        #endregion

        #region Constructor
        public CovenantsAgreementDebitView(CovenantsAgreementDebitViewModel viewModel)
        {
            _viewModel = viewModel;
            // DataContext is assigned before InitializeComponent, so the bindings that the XAML
            // builds already resolve against the view model.
            DataContext = _viewModel;
            InitializeComponent();
            _viewModel.RefreshData += RefreshGridData;
            _viewModel.ProgressBar += ProgressBarAction;
            _viewModel.PrintLayoutOptsRequest += _viewModel_PrintLayoutOptsRequest;
            _viewModel.QuickFilterRequest += QuickFilterRequest;
            _viewModel.ManageFiltersRequest += ManageFiltersRequest;
            _viewModel.GetVisibleRowsRequest += GetVisibleRowsRequest;
            _viewModel.SaveActualFilterRequest += viewModel_SaveActualFilterRequest;
            _viewModel.ColumnChooserViewRequest += ColumnChooserViewRequest;
            _viewModel.UpdateColumnsRequest += UpdateColumnsRequest;
            _viewModel.SetFilterNoValideToGridRequest += _viewModel_SetFilterNoValideToGridRequest;

            Loaded += Window_Loaded;
            Unloaded += Window_UnLoaded;
        }

        /// <summary>
        /// Detaches each of the ten handlers the constructor attached, in the same order.
        /// </summary>
        ~CovenantsAgreementDebitView()
        {
            _viewModel.RefreshData -= RefreshGridData;
            _viewModel.ProgressBar -= ProgressBarAction;
            _viewModel.PrintLayoutOptsRequest -= _viewModel_PrintLayoutOptsRequest;
            _viewModel.QuickFilterRequest -= QuickFilterRequest;
            _viewModel.ManageFiltersRequest -= ManageFiltersRequest;
            _viewModel.GetVisibleRowsRequest -= GetVisibleRowsRequest;
            _viewModel.SaveActualFilterRequest -= viewModel_SaveActualFilterRequest;
            _viewModel.ColumnChooserViewRequest -= ColumnChooserViewRequest;
            _viewModel.UpdateColumnsRequest -= UpdateColumnsRequest;
            _viewModel.SetFilterNoValideToGridRequest -= _viewModel_SetFilterNoValideToGridRequest;
        }
        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load removes this handler, so later loads go to Window_ReLoaded and skip
            // the column setup and the startup list check.
            Loaded -= Window_Loaded;
            // Nulls are passed because UpdateColumnsRequest reads neither sender nor args.
            UpdateColumnsRequest(null, null);
            _viewModel.VerifyListAtStartUp();
            RequestNavigate.LinkDataClick += EditSaleDocument;
            MainWindowViewModel.CovenantsAgreementDebitVM = _viewModel;
        }

        private void Window_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Swaps handlers: from now on a load runs Window_ReLoaded, which re-subscribes this
            // handler, giving the cycle Loaded, Unloaded, ReLoaded, Unloaded and so on.
            Unloaded -= Window_UnLoaded;
            Loaded += Window_ReLoaded;
            MainWindowViewModel.CovenantsAgreementDebitVM = null;
            RequestNavigate.LinkDataClick -= EditSaleDocument;
        }

        private void Window_ReLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= Window_ReLoaded;
            Unloaded += Window_UnLoaded;
            RequestNavigate.LinkDataClick += EditSaleDocument;
            MainWindowViewModel.CovenantsAgreementDebitVM = _viewModel;
        }

        /// <summary>
        /// The link event data is ignored; the view model decides which sale document to edit.
        /// </summary>
        private void EditSaleDocument(object sender, RequestNavigateLinkDataEventArgs e)
        {
            _viewModel.EditSaleDocument();
        }

        private void QuickFilterRequest(object sender, CovenantsAgreementDebitViewModel.EventArgsWithHandle e)
        {
            var cfv = new FastFilterView(GridCovenantAgreements, _viewModel.ModelType, _viewModel.GetColumnsToFilter());
            // A null dialog result counts as accepted through ?? true, so e.Handle is set unless
            // the dialog returns false.
            if (cfv.ShowDialog() ?? true)
            {
                e.Handle = true;
            }
        }

        private void ManageFiltersRequest(object sender, CovenantsAgreementDebitViewModel.EventArgsWithHandle e)
        {
            // A null filter opens the manager for choosing among filters, while the save request
            // passes the current GridFilter to be stored.
            var mfv = new FilterManagerView(_viewModel, false, null);
            if (mfv.ShowDialog() ?? true)
            {
                e.Handle = true;
            }
        }

        private void viewModel_SaveActualFilterRequest(object sender, EventArgs e)
        {
            FilterManagerView fmv = new FilterManagerView(_viewModel, false, _viewModel.GridFilter);
            fmv.ShowDialog();
        }

        private void ColumnChooserViewRequest(object sender, ColumnChooserViewModelArgs e)
        {
            // No ShowDialog is called here, and e.Handle is read as soon as the constructor
            // returns; when it is set, the column list in e.ViewModel is pushed to the view model.
            var ccv = new ColumnChooserView(e);
            if (e.Handle)
            {
                _viewModel.UpdateColumns(e.ViewModel.Columns);
            }
        }

        /// <summary>
        /// Configura as colunas do datagrid
        /// </summary>
        private void UpdateColumnsRequest(object sender, EventArgs e)
        {
            // Makes the IsChecked column a fixed left selection column with a header checkbox, and
            // blocks sorting, filtering, grouping, moving and resizing.
            GridColumn col = GridCovenantAgreements.Columns.GetColumnByFieldName("IsChecked");
            if (col != null)
            {
                col.Header = "";
                col.ShowCheckBoxInHeader = true;
                col.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                col.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                col.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                col.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                col.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                col.Fixed = FixedStyle.Left;

                // Editing follows the view model's AllowEditColumn through the converter, so when
                // ProgressBarAction sets that flag to false the checkboxes lock during processing.
                BindingOperations.SetBinding(col, ColumnBase.AllowEditingProperty,
                    new Binding
                    {
                        Path = new PropertyPath("AllowEditColumn"),
                        Converter = new BoolToDefaultBoolean(),
                        Source = _viewModel,
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });
            }
            // One binding description is reused for three columns, so ColumnProcessVisible shows
            // or hides Document, Document.TotalAmount and Validate together; a column missing from
            // the grid is skipped by its null check.
            Binding b = new Binding("ColumnProcessVisible")
            {
                Source = _viewModel,
                Mode = BindingMode.OneWay
            };
            col = GridCovenantAgreements.Columns.GetColumnByFieldName("Document");
            if (col != null)
            {
                BindingOperations.SetBinding(col, BaseColumn.VisibleProperty, b);
            }
            col = GridCovenantAgreements.Columns.GetColumnByFieldName("Document.TotalAmount");
            if (col != null)
            {
                BindingOperations.SetBinding(col, BaseColumn.VisibleProperty, b);
            }
            col = GridCovenantAgreements.Columns.GetColumnByFieldName("Validate");
            if (col != null)
            {
                BindingOperations.SetBinding(col, BaseColumn.VisibleProperty, b);
            }


            // Stores the layout as it stands after setup.
            SaveColumnsSettings();
        }

        private void _viewModel_SetFilterNoValideToGridRequest(object sender, EventArgs e)
        {
            // TableView_CustomFilterDisplayText compares against this exact string, so both places
            // must change together.
            GridCovenantAgreements.FilterString = "[IsValid] = False";
        }

        #endregion

        #region IView<CovenantsAgreementDebitViewModel> Members

        public CovenantsAgreementDebitViewModel ViewModel => _viewModel;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon => MainRibbon;

        public string ViewId => _viewModel.ViewId;

        public void Show()
        {
            DataContext = _viewModel;
            this.Visibility = Visibility.Visible;
        }

        public void Show(object Entity)
        {
        }

        public void Close()
        {
            // Columns are saved before the panel closes, while the grid still reports its layout.
            SaveColumnsSettings();
            try
            {
                // Any exception while marking the panel closed is ignored, so OnViewClosed and
                // ViewClosed still run.
                if (Parent is DocumentPanel documentPanel)
                    documentPanel.Closed = true;
            }
            catch (Exception ex)
            {
            }
            _viewModel.OnViewClosed();
            if (ViewClosed != null)
            {
                // Subscribers identify the closed view by the view model's ViewId.
                ViewClosedEventArgs args = new ViewClosedEventArgs(ViewId);
                ViewClosed(this, args);
            }
        }

        public WindowTypes Type => WindowTypes.Entity;

        ViewModelBase IView.ViewModel => _viewModel;

        #endregion
        private void SaveColumnsSettings()
        {
            List<ColumnSetting> list = new List<ColumnSetting>();
            foreach (var col in GridCovenantAgreements.Columns)
            {
                // Hidden columns are kept with Visible false, and ActualWidth records the rendered
                // width rather than the declared one.
                list.Add(new ColumnSetting() { FieldName = col.FieldName, Visible = col.Visible, VisibleIndex = col.VisibleIndex, Width = col.ActualWidth });
            }
            _viewModel.SaveColumnsSettings(list);
        }

        private void GridCovenantAgreements_FilterChanged(object sender, RoutedEventArgs e)
        {
            // Runs only while the filter hides rows. With 50 agreements and a filter leaving 12,
            // the counts differ and the view model is updated; clearing the filter back to 50
            // skips the call.
            if (GridCovenantAgreements.VisibleRowCount != _viewModel.CovenantAgreements.Count)
            {
                _viewModel.UpdateSelectedFieldIfValid();
            }
        }

        /// <summary>
        /// Recarrega os dados da Grid
        /// </summary>
        private void RefreshGridData(object sender, EventArgs e)
        {
            // Focus leaves the grid's current cell before RefreshData re-reads the bound rows.
            GridCovenantAgreements.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            GridCovenantAgreements.RefreshData();
        }

        private void ProgressBarAction(object sender, EventArgs e)
        {
            // The sender tells the phase: a BackgroundActionsWorker starts the run, and any other
            // sender is cast to a string tag, which throws if it is neither.
            BackgroundActionsWorker worker = sender as BackgroundActionsWorker;
            if (worker != null)
            {
                ProgressPanel.Visibility = Visibility.Visible;
                ProgressBar.Value = 0;
                // Each "ActionCompleted" adds one, so with ActionCount 4 the bar ends full at 4 of
                // 4.
                ProgressBar.Maximum = worker.ActionCount;

                //finalizando edição da celula(valores alterados pelo utilizador em tela antes de precionar [Gerar])
                GridCovenantAgreements.View.CommitEditing();

                //Evita que Possa atualizar os dados na tela durante a execução do processamento.
                _viewModel.AllowEditColumn = false;
            }
            else
            {
                string arg = (string)sender;
                if (arg == "ActionStarted")
                {
                    // Dispatcher.Invoke runs the update synchronously on the control's thread, so
                    // these notifications can be raised from another thread.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Expects the args of an "ActionStarted" call to be
                        // BackgroundActionStartedArgs; other args give null and throw here.
                        ProgressMessage.Content = (e as BackgroundActionStartedArgs).Description;
                    })
                    );
                }

                if (arg == "ActionCompleted")
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Refreshes after each action, so rows changed by that action show before
                        // the next one starts.
                        GridCovenantAgreements.RefreshData();
                        ProgressBar.Value += 1;
                    })
                    );
                }

                if (arg == "WorkCompleted")
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Hidden keeps the panel's layout space, so the grid does not shift when
                        // the panel goes away.
                        ProgressPanel.Visibility = Visibility.Hidden;
                    })
                    );
                }
            }
        }

        private void uiCancel_Click(object sender, RoutedEventArgs e)
        {
            // Asks the view model to cancel the background save that the progress panel reports.
            _viewModel.CancelWorkerSaveCovenants();
        }

        // Evento que salva o estado da flag ao marcar ou desmarcar
        private void CheckCovenantAgreementsAtStartUpFlagChanged(object sender, RoutedEventArgs e)
        {
            // The view model reads and stores the flag itself; the event args are not passed on.
            _viewModel.CheckCovenantAgreementsAtStartUpFlagChanged();
        }

        private void _viewModel_PrintLayoutOptsRequest(object sender, PrintLayoutOptsRequestEventArgs e)
        {
            // The print options dialog is modal and edits the request args in place.
            new PrintingOptionsView(e).ShowDialog();
        }

        private void GetVisibleRowsRequest(Object sender, CovenantsAgreementDebitViewModel.GetVisibleRows e)
        {
            List<CovenantsAgreement> lista = new List<CovenantsAgreement>();

            if (GridCovenantAgreements.VisibleRowCount > 0)
            {
                // When no row is filtered out, the view model's own list instance is returned, so
                // a change to e.VisibleCovenantAgreements also changes the view model's
                // collection.
                if (GridCovenantAgreements.VisibleRowCount == _viewModel.CovenantAgreements.Count)
                {
                    lista = _viewModel.CovenantAgreements;
                }
                else
                {
                    // Otherwise rows are collected in grid order. With 12 of 50 shown, up to 12
                    // entries are added; rows that are not a CovenantsAgreement, or have no match
                    // in the view model's list, are left out.
                    for (int i = 0; i < GridCovenantAgreements.VisibleRowCount; i++)
                    {
                        CovenantsAgreement grid_ca = GridCovenantAgreements.GetRow(i) as CovenantsAgreement;
                        CovenantsAgreement vm_ca = _viewModel.CovenantAgreements.Find(x => x == grid_ca);
                        if (vm_ca != null)
                        {
                            lista.Add(vm_ca);
                        }
                    }
                }
            }

            // When no rows are visible, an empty list is returned rather than null.
            e.VisibleCovenantAgreements = lista;
        }

        private void TableView_CustomFilterDisplayText(Object sender, CustomFilterDisplayTextEventArgs e)
        {
            if (GridCovenantAgreements.FilterString == "[IsValid] = False")
            {
                // For the invalid-only filter, a translated message replaces the raw filter text
                // in the filter panel; any other filter keeps the default text.
                e.Value = RalnoRa.Utils.Localization.Language.Translate(43780);
                e.Handled = true;
            }
        }
    }
}
