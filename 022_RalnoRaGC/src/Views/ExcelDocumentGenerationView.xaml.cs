/*
 * Connects an ExcelDocumentGenerationViewModel to the DevExpress grid GridExcelDocumentGeneration
 * and answers the view model's request events. Depending on the event, it opens dialogs, refreshes
 * or filters the grid, or reports the rows that are currently visible. At run time it builds
 * templates for the "ImportDocument" column: a header check box bound to GridHeaderIsChecked and
 * one check box per row bound to that row's ImportDocument. Two EditValueChanged handlers keep the
 * header and the rows in step, and both are guarded by the view model's
 * CheckBoxValueIsChangedByCode flag. Column layout is saved after each column update and on Close,
 * and events from a background worker drive a progress panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using System.Collections.Generic;
using RalnoRa.Business;
using System.Windows.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Utils;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    public partial class ExcelDocumentGenerationView : UserControl, IView<ExcelDocumentGenerationViewModel>
    {
        // ==================== dati ====================
        private ExcelDocumentGenerationViewModel _viewModel;
        /// <summary>
        /// Stored as fields so every header and cell template built by UpdateColumnsRequest
        /// attaches the same delegate instances; they are created in the constructor, before Loaded
        /// builds the first templates.
        /// </summary>
        private DevExpress.Xpf.Editors.EditValueChangedEventHandler _editValueChangedGridHeaderEventRequest;
        private DevExpress.Xpf.Editors.EditValueChangedEventHandler _editValueGridColumnEventRequest;
        /// <summary>
        /// Set true only when the header handler itself puts the header into the null (mixed) state
        /// because some visible rows are invalid. The next change that makes the header true then
        /// clears every row instead of selecting again.
        /// </summary>
        private bool _checkHeaderNullTrue = false;
        // ==============================================


        public ExcelDocumentGenerationView(ExcelDocumentGenerationViewModel viewModel)
        {
            _viewModel = viewModel;

            // DataContext is assigned before InitializeComponent, so bindings declared in XAML
            // resolve against the view model as soon as their elements are created.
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
            _viewModel.UpdateGridRequest += UpdateGridRequest;
            _viewModel.SetFilterNoValideToGridRequest += _viewModel_SetFilterNoValideToGridRequest;
            // These delegates must exist before Window_Loaded calls UpdateColumnsRequest, which
            // passes them to FrameworkElementFactory.AddHandler.
            _editValueChangedGridHeaderEventRequest = new DevExpress.Xpf.Editors.EditValueChangedEventHandler(EditValueChangedGridHeaderEventRequest);
            _editValueGridColumnEventRequest = new DevExpress.Xpf.Editors.EditValueChangedEventHandler(EditValueGridColumnEventRequest);
            _viewModel.ShowSwiftImportRequest += _viewModel_ShowSwiftImportRequest;

            // Loaded and Unloaded take turns: the first load does the column setup, and later
            // loads only reattach the link handler through Window_ReLoaded.
            Loaded += Window_Loaded;
            Unloaded += Window_UnLoaded;
        }

        /// <summary>
        /// Detaches the view-model handlers added in the constructor. Removing the method from each
        /// stored editor delegate leaves that field null.
        /// </summary>
        ~ExcelDocumentGenerationView()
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
            _viewModel.UpdateGridRequest -= UpdateGridRequest;

            _viewModel.SetFilterNoValideToGridRequest -= _viewModel_SetFilterNoValideToGridRequest;

            _editValueChangedGridHeaderEventRequest -= EditValueChangedGridHeaderEventRequest;
            _editValueGridColumnEventRequest -= EditValueGridColumnEventRequest;
        }

        // Metodo per la gestione dell'evento Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so the initial column setup runs only on the first load.
            Loaded -= Window_Loaded;

            // Null arguments are fine because UpdateColumnsRequest reads neither of them.
            UpdateColumnsRequest(null, null);

            // The LinkDataClick subscription is held only while the view is loaded.
            // Window_UnLoaded removes it and Window_ReLoaded adds it back.
            RequestNavigate.LinkDataClick += EditSaleDocument;
        }

        private void Window_UnLoaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= Window_UnLoaded;

            RequestNavigate.LinkDataClick -= EditSaleDocument;
            // Arms the reload handler, which adds the link handler again and re-arms this one, so
            // unload and reload keep alternating.
            Loaded += Window_ReLoaded;
        }

        private void Window_ReLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= Window_ReLoaded;
            RequestNavigate.LinkDataClick += EditSaleDocument;
            Unloaded += Window_UnLoaded;
        }

        /*Collegamento: cliccandolo apre il documento di vendita */
        private void EditSaleDocument(object sender, RequestNavigateLinkDataEventArgs e)
        {
            // The event arguments are ignored; the view model decides which sale document to open.
            _viewModel.EditSaleDocument();
        }

        #region Quick filters

        /*Funzione per Apri Mappatura dei filtri rapidi*/
        void QuickFilterRequest(object sender, ExcelDocumentGenerationViewModel.EventArgsWithHandle e)
        {
            var mappingView = new FastFilterView(GridExcelDocumentGeneration, _viewModel.ModelType, _viewModel.GetColumnsToFilter());
            // GetValueOrDefault(true) counts a null dialog result as accepted. A false result
            // leaves e.Handle as it was.
            if (mappingView.ShowDialog().GetValueOrDefault(true))
                e.Handle = true;
        }

        #endregion

        #region Filter manager
        /*Funzione per Apri Gestione Filtri*/
        void ManageFiltersRequest(object sender, ExcelDocumentGenerationViewModel.EventArgsWithHandle e)
        {
            var view = new FilterManagerView(_viewModel, false, null);
            if (view.ShowDialog().GetValueOrDefault(true))
                e.Handle = true;
        }

        /*Salvataggio Filtro Corrente*/
        void viewModel_SaveActualFilterRequest(object sender, EventArgs e)
        {
            // Passes the grid's current filter so the manager dialog can save it; unlike
            // ManageFiltersRequest, the dialog result is not reported back.
            var view = new FilterManagerView(_viewModel, false, _viewModel.GridFilter);
            view.ShowDialog();
        }
        #endregion

        #region Column chooser

        void ColumnChooserViewRequest(object sender, ColumnChooserViewModelArgs e)
        {
            // The view shows itself as a dialog while it is built; e.Handle is read after it closes.
            var columnChooserView = new ColumnChooserView(e);

            // After the dialog closes, the chooser's column list reaches the view model only if
            // the dialog set e.Handle.
            if (e.Handle)
                _viewModel.UpdateColumns(e.ViewModel.Columns);
        }

        /// <summary>
        /// Runs on first load and whenever the view model asks, so each column update replaces the
        /// selection column's templates and rebinds column visibility.
        /// </summary>
        void UpdateColumnsRequest(object sender, EventArgs e)
        {
            var columnAllowedToEdit = GridExcelDocumentGeneration.Columns.GetColumnByFieldName("ImportDocument");
            if (columnAllowedToEdit is not null)
            {
                // Fresh templates are built on each call. Both attach the stored handler delegates
                // for header and row check boxes.
                columnAllowedToEdit.HeaderTemplate = IsCheckedGridHeaderDataTemplate();
                columnAllowedToEdit.CellTemplate = IsCheckedDataTemplate();
                // Sorting, filtering, grouping, moving and resizing are disabled, and the column
                // is pinned to the left, so the selection column keeps one fixed place.
                columnAllowedToEdit.AllowSorting = DefaultBoolean.False;
                columnAllowedToEdit.AllowColumnFiltering = DefaultBoolean.False;
                columnAllowedToEdit.AllowGrouping = DefaultBoolean.False;
                columnAllowedToEdit.AllowMoving = DefaultBoolean.False;
                columnAllowedToEdit.AllowResizing = DefaultBoolean.False;
                columnAllowedToEdit.Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;

                // Editing follows the view model's AllowEditColumn through BoolToDefaultBoolean.
                // ProgressBarAction sets that flag to false when background work starts, which
                // locks the check boxes.
                BindingOperations.SetBinding(columnAllowedToEdit, DevExpress.Xpf.Grid.ColumnBase.AllowEditingProperty, new Binding
                {
                    Path = new System.Windows.PropertyPath("AllowEditColumn"),
                    Converter = new BoolToDefaultBoolean(),
                    Source = _viewModel,
                    Mode = BindingMode.OneWay
                });
            }

            // A single one-way binding on ColumnProcessVisible drives the visibility of the three
            // columns below. Any column the grid lacks is skipped.
            var visibleDocumentBinding = new Binding("ColumnProcessVisible")
            {
                Source = _viewModel,
                Mode = BindingMode.OneWay,
            };

            var documentColumnField = GridExcelDocumentGeneration.Columns.GetColumnByFieldName("Document");
            if (documentColumnField is not null)
                BindingOperations.SetBinding(documentColumnField, BaseColumn.VisibleProperty, visibleDocumentBinding);

            documentColumnField = GridExcelDocumentGeneration.Columns.GetColumnByFieldName("Document.TotalAmount");
            if (documentColumnField is not null)
                BindingOperations.SetBinding(documentColumnField, BaseColumn.VisibleProperty, visibleDocumentBinding);

            documentColumnField = GridExcelDocumentGeneration.Columns.GetColumnByFieldName("Validate");
            if (documentColumnField is not null)
                BindingOperations.SetBinding(documentColumnField, BaseColumn.VisibleProperty, visibleDocumentBinding);

            // The resulting layout is saved each time, so column changes are kept.
            SaveColumnsSettings();
        }
        #endregion
        void UpdateGridRequest(object sender, EventArgs e)
        {
            GridExcelDocumentGeneration.RefreshData();
        }

        void _viewModel_SetFilterNoValideToGridRequest(object sender, EventArgs e)
        {
            // This exact string is compared in TableView_CustomFilterDisplayText, so the two
            // literals must stay identical.
            GridExcelDocumentGeneration.FilterString = "[IsValid] = False";
        }

        void _viewModel_ShowSwiftImportRequest(object sender, ExcelDocumentGenerationViewModel.ExcelDocumentImportRequestEventArgs e)
        {
            var view = new SwiftImportMappingView(_viewModel, true);
            view.ShowDialog();
            // HasValue is false when the dialog closed without a result; the nullable result
            // itself is passed along as well.
            e.HasValue = view.DialogResult.HasValue;
            e.DialogResult = view.DialogResult;
        }

        #region IViewe

        public ExcelDocumentGenerationViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// DataContext is reassigned before the view becomes visible.
        /// </summary>
        public void Show()
        {
            DataContext = _viewModel;
            Visibility = Visibility.Visible;
        }

        public void Show(object Entity)
        {
        }

        /// <summary>
        /// Column settings are saved first, while the grid still holds its columns.
        /// </summary>
        public void Close()
        {
            SaveColumnsSettings();


            // The as-cast yields null when the parent is not a DocumentPanel. The resulting
            // exception, like any other raised here, is swallowed, so closing continues.
            try
            {
                (Parent as DevExpress.Xpf.Docking.DocumentPanel).Closed = true;
            }
            catch (Exception)
            {
            }

            // The view model is told of the close before ViewClosed listeners receive the ViewId.
            ViewModel.OnViewClosed();
            if (ViewClosed != null)
            {
                ViewClosedEventArgs eventArgs = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, eventArgs);
            }
        }

        public WindowTypes Type
        {
            get
            {
                // Always returns the default WindowTypes value.
                return default(WindowTypes);
            }
        }
        #endregion

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Takes a snapshot of every grid column: field name, visibility, visible index and
        /// ActualWidth (the rendered width). The list goes to the view model for storage.
        /// </summary>
        private void SaveColumnsSettings()
        {
            List<Framework.ColumnSetting> columnsSetting = new List<Framework.ColumnSetting>();
            foreach (var column in GridExcelDocumentGeneration.Columns)
            {
                columnsSetting.Add(new Framework.ColumnSetting()
                {
                    FieldName = column.FieldName,
                    Visible = column.Visible,
                    VisibleIndex = column.VisibleIndex,
                    Width = column.ActualWidth
                });
            }
            _viewModel.SaveColumnsSettings(columnsSetting);
        }

        /// <summary>
        /// Handles header check box changes. Changes made by code, including this method's own
        /// EditValue assignments, return at the guard because the flag is still true then. Example:
        /// 5 visible rows, 2 invalid. A click checks the 3 valid rows and sets the header to null
        /// with _checkHeaderNullTrue. The next click makes the header true, so the first branch
        /// forces it to false and clears all rows.
        /// </summary>
        void EditValueChangedGridHeaderEventRequest(object? sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

            // Verifica se il cambiamento del valore del controllo è causato da codice
            if (_viewModel.CheckBoxValueIsChangedByCode) return;

            // Imposta il controllo su 'causa codice true'
            _viewModel.CheckBoxValueIsChangedByCode = true;

            // When the header has just been reset, this stops the second block from checking the
            // rows again in the same call.
            bool headerReset = false;

            // The reset applies only when code put the header into null and the header then became
            // true, which is what a click on the mixed header does here.
            if (_checkHeaderNullTrue == true)
            {
                if (_viewModel.GridHeaderIsChecked == true)
                {
                    if (sender is DevExpress.Xpf.Editors.CheckEdit editor)
                    {
                        _checkHeaderNullTrue = false;
                        editor.EditValue = false;

                        // Fa il check libero su tutte le righe
                        foreach (BulkDocumentGenerationSettingsHelper rig in _viewModel.ImportedDocumentsList)
                        {
                            rig.ImportDocument = false;
                        }

                        headerReset = true;
                    }
                }
            }

            // Verifica se il valore attuale del checkbox dell'intestazione della griglia è settato
            if (!headerReset && _viewModel.GridHeaderIsChecked != null)
            {
                // Checking applies only to the rows visible under the grid filter. Unchecking in
                // the else branch below uses the full list.
                List<BulkDocumentGenerationSettingsHelper> ImportedDocumentsList = _viewModel.VisibleImportedDocumentsList;
                // Verifica se c'è la lista dei documenti importati
                if (ImportedDocumentsList != null)
                {
                    // Verifica che il valore attuale del checkbox sull'intestazione della griglia è settato su checked
                    if (_viewModel.GridHeaderIsChecked == true)
                    {
                        bool trovato = false;
                        // Fa il check sulle righe valide
                        foreach (BulkDocumentGenerationSettingsHelper rig in ImportedDocumentsList)
                        {
                            // Invalid rows are never checked here; finding one marks the header as
                            // mixed below.
                            if (rig.IsValid)
                                rig.ImportDocument = true;
                            else
                                trovato = true;
                        }

                        // Se ha Trovato righe non valide
                        if (trovato == true)
                        {
                            // Chiama l'evento di settare IsNull sul CheckBox che intercetta questo evento tramite Handlers
                            if (sender is DevExpress.Xpf.Editors.CheckEdit editor)
                            {
                                _checkHeaderNullTrue = true;
                                // This assignment raises EditValueChanged again, and the guard
                                // absorbs it because CheckBoxValueIsChangedByCode is still true.
                                editor.EditValue = null;
                            }
                        }
                    }
                    else
                    {
                        // Fa il check libero su tutte le righe
                        foreach (BulkDocumentGenerationSettingsHelper rig in _viewModel.ImportedDocumentsList)
                        {
                            rig.ImportDocument = false;
                        }
                    }
                }
            }


            // Setting the list to null and back changes the property value twice. A setter that
            // notifies only on a different value still reports both changes, so the grid re-reads
            // the rows.
            var rigItems = _viewModel.ImportedDocumentsList;
            _viewModel.ImportedDocumentsList = null;
            _viewModel.ImportedDocumentsList = rigItems;

            // Imposta il controllo su 'causa codice false'
            _viewModel.CheckBoxValueIsChangedByCode = false;

        }

        /// <summary>
        /// Handles row check box changes made by the user. Editors whose Tag is not a row helper
        /// are ignored before the guard flag is set.
        /// </summary>
        void EditValueGridColumnEventRequest(object? sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Verifica se il cambiamento del valore del controllo NON è causato da codice
            if (_viewModel.CheckBoxValueIsChangedByCode == false)
                if (e.Source is DevExpress.Xpf.Editors.CheckEdit editor)
                {
                    if (editor.Tag == null) return;

                    if (editor.Tag is not BulkDocumentGenerationSettingsHelper rig) return;

                    // Imposta il controllo su 'causa codice true'
                    _viewModel.CheckBoxValueIsChangedByCode = true;

                    // Re-reads the IsEnabled binding when the editor's enabled state no longer
                    // matches the row's IsValid.
                    if (editor.IsEnabled != rig.IsValid)
                        (editor.GetBindingExpression(UIElement.IsEnabledProperty))?.UpdateTarget();

                    CheckEditUpdate();

                    // Imposta il controllo su 'causa codice false'
                    _viewModel.CheckBoxValueIsChangedByCode = false;
                }
        }

        /// <summary>
        /// Recomputes the header from the visible rows. No checked rows gives false, a count equal
        /// to the full list count gives true, and anything else gives null. Example: 10 rows with
        /// no filter and 4 checked gives null; 10 checked gives true. With a filter showing 6 rows,
        /// all 6 checked still gives null because 6 differs from 10.
        /// </summary>
        private void CheckEditUpdate()
        {
            int Quante = 0;
            foreach (BulkDocumentGenerationSettingsHelper rig in _viewModel.VisibleImportedDocumentsList)
            {
                if (rig.ImportDocument == true) Quante++;
            }

            if (Quante == 0)
            {
                // Values are assigned only when they differ, so unchanged states do not re-raise
                // notifications.
                if (_viewModel.GridHeaderIsChecked != false)
                {
                    _viewModel.GridHeaderIsChecked = false;
                }
            }
            else
            {
                if (Quante == _viewModel.ImportedDocumentsList.Count)
                {
                    if (_viewModel.GridHeaderIsChecked != true)
                    {
                        _viewModel.GridHeaderIsChecked = true;
                    }
                }
                else
                {
                    _viewModel.GridHeaderIsChecked = null;
                }
            }


        }

        private void GridExcelDocumentGeneration_FilterChanged(object sender, RoutedEventArgs e)
        {
            // Runs only when a filter hides rows. The header is then assigned false and then true
            // in succession; when the filter shows every row, nothing is assigned.
            if (GridExcelDocumentGeneration.VisibleRowCount != _viewModel.ImportedDocumentsList.Count)
            {
                _viewModel.GridHeaderIsChecked = false;
                _viewModel.GridHeaderIsChecked = true;
            }

        }

        void RefreshGridData(object sender, EventArgs e)
        {
            GridExcelDocumentGeneration.RefreshData();
        }

        #region Progress bar
        /// <summary>
        /// The sender selects the branch. A BackgroundActionsWorker starts the run, and a string
        /// names a later phase; string values with no matching case are ignored. Example:
        /// ActionCount 3 sets the maximum to 3, and each "ActionCompleted" moves the bar one step.
        /// </summary>
        void ProgressBarAction(object sender, EventArgs e)
        {
            var worker = sender as BackgroundActionsWorker;
            if (worker != null)
            {
                ProgressPanel.Visibility = Visibility.Visible;
                ProgressBar.Value = 0;
                ProgressBar.Maximum = worker.ActionCount;

                // Pending cell edits are committed first, so the last check box change reaches its
                // row before editing is turned off.
                GridExcelDocumentGeneration.View.CommitEditing();
                _viewModel.AllowEditColumn = false;
            }
            else
            {
                // A non-string sender throws at this cast. A null sender matches no case.
                var str = (string)sender;
                switch (str)
                {
                    case "ActionStarted":
                        // The phase updates run through Dispatcher.Invoke, so they reach the UI
                        // thread even when raised from another thread; the worker branch above
                        // touches the controls directly.
                        Dispatcher.Invoke(() =>
                        {
                            ProgressMessage.Content = (e as BackgroundActionStartedArgs)?.Description;
                        });
                        break;
                    case "ActionCompleted":
                        Dispatcher.Invoke(() =>
                        {
                            GridExcelDocumentGeneration.RefreshData();
                            ProgressBar.Value++;
                        });
                        break;
                    case "WorkCompleted":
                        Dispatcher.Invoke(() =>
                        {
                            ProgressPanel.Visibility = Visibility.Collapsed;
                        });
                        break;
                }
            }
        }

        private void uiCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancels the background save through the view model; the progress panel hides when
            // the worker reports "WorkCompleted".
            _viewModel.CancelWorkerSaveExcelDocuments();
        }
        #endregion

        void _viewModel_PrintLayoutOptsRequest(object? sender, PrintLayoutOptsRequestEventArgs e)
        {
            new PrintingOptionsView(e).ShowDialog();
        }


        /// <summary>
        /// Returns an empty list when no rows are visible. When every row is visible, it returns
        /// the view model's own list instance. Otherwise it collects the grid row at each handle
        /// from 0 to VisibleRowCount - 1, keeping only those that Find locates in the view model's
        /// list with ==.
        /// </summary>
        void GetVisibleRowsRequest(object sender, ExcelDocumentGenerationViewModel.GetVisibleRows e)
        {
            List<BulkDocumentGenerationSettingsHelper> visibleImportedDocumentsList = new List<BulkDocumentGenerationSettingsHelper>();

            if (GridExcelDocumentGeneration.VisibleRowCount > 0)
            {
                if (GridExcelDocumentGeneration.VisibleRowCount == _viewModel.ImportedDocumentsList.Count)
                {
                    visibleImportedDocumentsList = _viewModel.ImportedDocumentsList;
                }
                else
                {
                    for (int rigaAttuale = 0; rigaAttuale < GridExcelDocumentGeneration.VisibleRowCount; rigaAttuale++)
                    {
                        BulkDocumentGenerationSettingsHelper grid_BulkDocumentHelper = GridExcelDocumentGeneration.GetRow(rigaAttuale) as BulkDocumentGenerationSettingsHelper;

                        BulkDocumentGenerationSettingsHelper HelperSetting = _viewModel.ImportedDocumentsList.Find(x => x == grid_BulkDocumentHelper);

                        if (HelperSetting is not null)
                            visibleImportedDocumentsList.Add(HelperSetting);
                    }
                }
            }

            e.VisibleImportedDocumentsList = visibleImportedDocumentsList;
        }

        private void TableView_CustomFilterDisplayText(object sender, CustomFilterDisplayTextEventArgs e)
        {
            // Shows translated text in place of the raw expression, only for the exact filter set
            // by _viewModel_SetFilterNoValideToGridRequest.
            if (GridExcelDocumentGeneration.FilterString == "[IsValid] = False")
            {
                e.Value = RalnoRa.Utils.Localization.Language.Translate(44050);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the header check box. IsThreeState is false, so a click does not produce the
        /// mixed state, but the two-way binding to the nullable GridHeaderIsChecked still lets code
        /// set null. IsReadOnlyColumn controls whether it can be edited.
        /// </summary>
        private System.Windows.DataTemplate IsCheckedGridHeaderDataTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(DevExpress.Xpf.Editors.CheckEdit));

            factory.SetValue(CheckBox.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            factory.SetValue(DevExpress.Xpf.Editors.CheckEdit.IsThreeStateProperty, false);

            factory.SetBinding(CheckEdit.IsCheckedProperty, new Binding()
            {
                Path = new PropertyPath("GridHeaderIsChecked"),
                Source = _viewModel,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            factory.SetBinding(DevExpress.Xpf.Editors.BaseEdit.IsReadOnlyProperty, new Binding()
            {
                Path = new PropertyPath("IsReadOnlyColumn"),
                Source = _viewModel,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            // The stored delegate attaches EditValueChangedGridHeaderEventRequest to each header
            // editor created from this template.
            factory.AddHandler(DevExpress.Xpf.Editors.CheckEdit.EditValueChangedEvent, _editValueChangedGridHeaderEventRequest);

            var datatemplate = new System.Windows.DataTemplate();
            datatemplate.VisualTree = factory;

            return datatemplate;
        }

        /// <summary>
        /// Builds the row check box. Its bindings go through RowData.Row, the row object in the
        /// cell's context. Tag carries that row to EditValueGridColumnEventRequest, and IsEnabled
        /// follows IsValid, so invalid rows cannot be checked by a click.
        /// </summary>
        private System.Windows.DataTemplate IsCheckedDataTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(DevExpress.Xpf.Editors.CheckEdit));

            factory.SetValue(CheckEdit.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            factory.SetValue(DevExpress.Xpf.Editors.CheckEdit.IsThreeStateProperty, false);

            factory.SetBinding(CheckEdit.TagProperty, new Binding()
            {
                Path = new PropertyPath("RowData.Row"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            // This two-way binding writes the user's click into the row's ImportDocument before
            // the change handler recomputes the header.
            factory.SetBinding(CheckEdit.IsCheckedProperty, new Binding()
            {
                Path = new PropertyPath("RowData.Row.ImportDocument"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            factory.SetBinding(DevExpress.Xpf.Editors.CheckEdit.IsEnabledProperty, new Binding()
            {
                Path = new PropertyPath("RowData.Row.IsValid"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            factory.AddHandler(DevExpress.Xpf.Editors.CheckEdit.EditValueChangedEvent, _editValueGridColumnEventRequest);

            var datatemplate = new System.Windows.DataTemplate();
            datatemplate.VisualTree = factory;

            return datatemplate;
        }
    }
}
