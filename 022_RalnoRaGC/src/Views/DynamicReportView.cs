/*
 * Hosts a dynamic report editor inside a DevExpress dock layout and connects it to a
 * DynamicReportViewModel. The constructor snapshots the layout defined in XAML as default settings
 * before View_Loaded restores any saved layout. It also binds three SQL popup editors two-way to
 * the view model's query texts and subscribes to the view model's map configuration request. Grid
 * cell events write edited types, areas and formats straight onto field and parameter rows. Close
 * marks the hosting dock panel closed, unsubscribes, notifies the view model and raises
 * ViewClosed.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using DevExpress.Xpf.Docking;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Utils;
    using RalnoRa.GC.Views.CustomControls;
    using RalnoRa.Framework;
    using RalnoRa.Utils;

    /// <summary>
    /// Interaction logic for DynamicReportView.xaml
    /// </summary>
    public partial class DynamicReportView : UserControl, IView<DynamicReportViewModel>
    {
        private readonly DynamicReportViewModel _viewModel;
        /// <summary>
        /// Layout captured in the constructor from the XAML-built dock manager; it is exposed as
        /// DefaultSettings and handed to RestoreLayout on every LoadSettings call.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public DynamicReportView(DynamicReportViewModel ViewModel)
        {
            this._viewModel = ViewModel;
            this.InitializeComponent();
            DataContext = _viewModel;

            // Saving here, after InitializeComponent but before Loaded runs LoadSettings, records
            // the untouched designer layout; it is stored as Base64 of the stream bytes together
            // with the panel names and count.
            var memoryStream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(memoryStream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(memoryStream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            // Lets the view model ask the view to open the map configuration dialog; the handler
            // is removed again in Close and in the finalizer.
            ViewModel.ShowMapConfigEvent += this.ShowMapConfig;

            this.Loaded += this.View_Loaded;
            this.SetAvalonTextEditorControl();
        }

        ~DynamicReportView()
        {
            this.ViewModel.ShowMapConfigEvent -= this.ShowMapConfig;
        }

        /// <summary>
        /// Sets up the query, where and others popup editors the same way: default button shown,
        /// localized header, a shared localized title, and popups that open maximized and can be
        /// resized.
        /// </summary>
        private void SetAvalonTextEditorControl()
        {
            this.myEditorDevQuery.ButtonEditControl.AllowDefaultButton = true;
            this.myEditorDevWhere.ButtonEditControl.AllowDefaultButton = true;
            this.myEditorDevOthers.ButtonEditControl.AllowDefaultButton = true;

            this.myEditorDevQuery.PopupHeader = RalnoRa.Utils.Localization.Language.Translate(34742);
            this.myEditorDevWhere.PopupHeader = RalnoRa.Utils.Localization.Language.Translate(34743);
            this.myEditorDevOthers.PopupHeader = RalnoRa.Utils.Localization.Language.Translate(34744);
            this.myEditorDevQuery.PopupTitle = RalnoRa.Utils.Localization.Language.Translate(41317);
            this.myEditorDevWhere.PopupTitle = RalnoRa.Utils.Localization.Language.Translate(41317);
            this.myEditorDevOthers.PopupTitle = RalnoRa.Utils.Localization.Language.Translate(41317);
            this.myEditorDevQuery.OpenMaximized = true;
            this.myEditorDevWhere.OpenMaximized = true;
            this.myEditorDevOthers.OpenMaximized = true;
            this.myEditorDevQuery.AllowPopupResize = true;
            this.myEditorDevWhere.AllowPopupResize = true;
            this.myEditorDevOthers.AllowPopupResize = true;

            // With the PropertyChanged trigger each text change is written to SQLQuery,
            // SQLQueryWhere or SQLQueryOthers at once rather than when the editor loses focus.
            System.Windows.Data.BindingOperations.SetBinding(this.myEditorDevQuery.AvalonTextEditorControl, AvalonTextEditor.DocumentTextProperty, new Binding("SQLQuery") { Source = _viewModel, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            System.Windows.Data.BindingOperations.SetBinding(this.myEditorDevWhere.AvalonTextEditorControl, AvalonTextEditor.DocumentTextProperty, new Binding("SQLQueryWhere") { Source = _viewModel, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            System.Windows.Data.BindingOperations.SetBinding(this.myEditorDevOthers.AvalonTextEditorControl, AvalonTextEditor.DocumentTextProperty, new Binding("SQLQueryOthers") { Source = _viewModel, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            // The SQL highlighting definition is read from the embedded resource once and loaded
            // into the query editor; the using blocks dispose the stream and reader right after
            // loading.
            using (var s = RalnoRa.Resources.ResourceManager.GetStream("SyntaxAvalon.SQL.xshd", "RalnoRa.Resources"))
            using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(s))
            {
                this.myEditorDevQuery.AvalonTextEditorControl.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
            }

            // The where and others editors reuse the highlighting object already loaded, so the
            // resource is not parsed again.
            this.myEditorDevWhere.AvalonTextEditorControl.SyntaxHighlighting = this.myEditorDevQuery.AvalonTextEditorControl.SyntaxHighlighting;
            this.myEditorDevOthers.AvalonTextEditorControl.SyntaxHighlighting = this.myEditorDevQuery.AvalonTextEditorControl.SyntaxHighlighting;
        }

        /// <summary>
        /// Loaded can fire more than once in WPF, for example when the control is re-hosted in the
        /// dock; unsubscribing first keeps column setup, OnViewLoaded and the layout restore from
        /// repeating.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.View_Loaded;

            // Every column except EntityType commits as soon as its value changes; EntityType
            // edits are committed explicitly in TableView_CellValueChanging after EntityLink is
            // cleared.
            foreach (var col in uiReportFieldsList.Columns)
            {
                if(col.FieldName != "EntityType")
                {
                    col.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
                }
            }

            // The view model is notified before the layout is restored; LoadSettings then compares
            // against the default snapshot taken in the constructor.
            this._viewModel.OnViewLoaded();
            this.LoadSettings();
        }

        #region IView

        public DynamicReportViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon => this.MainRibbon;

        public string ViewId { get { return this._viewModel.ViewId; } }

        public void Show() { }

        /// <summary>
        /// Entity must be a DynamicReportData; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void Show(object Entity)
        {
            _viewModel.EditEntity((RalnoRa.GC.Reports.Model.DynamicReportData)Entity);
        }

        public void Close()
        {
            // The cast chain assumes the view sits in a ContentPresenter inside a DocumentPanel;
            // if it does not, the exception is ignored and closing still goes on with the
            // unsubscribe and both notifications.
            try
            {
                ((BaseLayoutItem)((DocumentPanel)((ContentPresenter)this.Parent).Parent)).Closed = true;
            }
            catch { }

            this._viewModel.ShowMapConfigEvent -= this.ShowMapConfig;
            this._viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        /// <summary>
        /// Raises ViewClosed with the view model's ViewId only when a handler is attached.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(this._viewModel.ViewId);
                ViewClosed(this, args);
            }
        }


        #endregion

        #region IView

        ViewModelBase IView.ViewModel
        {
            get { return this._viewModel; }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Report; }
        }

        public IView Iview
        {
            get
            {
                return this;
            }
        }


        public object RootGroup
        {
            get
            {
                return this.uiRootGroup;
            }
        }


        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }


        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public object ExtraFieldsPanel => this.uiLayoutManager.GetItem(RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);

        /// <summary>
        /// Serializes the current dock layout to Base64 and passes it to SaveViewSettings with the
        /// flag false; any exception is discarded, so callers get no sign of failure.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var memoryStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(memoryStream);

                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(memoryStream.ToArray()), false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the layout in the requested mode, All by default, passing the constructor
        /// snapshot along; exceptions are discarded.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception)
            {
            }
        }


        #region IViewConfig

        /// <summary>
        /// This view provides no settings id of its own, and UseViewId is false.
        /// </summary>
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }
        #endregion
        #endregion
        /// <summary>
        /// The chooser starts from the current permission groups; the list is replaced only when
        /// the dialog returns true, and each selected item must be a UserGroupBE for the cast.
        /// </summary>
        private void uiButtonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            UserGroupChooserDialogView chooser = new UserGroupChooserDialogView(_viewModel.Model.PermissionGroups);
            chooser.Owner = System.Windows.Application.Current.MainWindow;
            if (chooser.ShowDialog() == true)
            {
                _viewModel.Model.PermissionGroups = chooser.SelectedGroups.Cast<RalnoRa.Entities.UserGroupBE>().ToList();
            }
        }

        /// <summary>
        /// Acts only on EntityType edits in the fields grid; the row is looked up in Fields by
        /// reference.
        /// </summary>
        private void TableView_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "EntityType" && sender == this.uiReportFieldsListTable)
            {
                var field = _viewModel.Fields.FirstOrDefault(x => x == e.Row);

                // For Document, ServiceOrder or ProductionOrder a DocumentIdentifierView opens; an
                // explicit false result resets EntityType to typeof(DBNull), while true or null
                // keeps the chosen type.
                if (field.EntityType == typeof(RalnoRa.Entities.Document)
                    || field.EntityType == typeof(RalnoRa.Entities.ServiceOrder)
                    || field.EntityType == typeof(RalnoRa.Entities.ProductionOrder)
                )
                {
                    bool? showDialog = new DocumentIdentifierView(field, _viewModel.Fields).ShowDialog();
                    if (showDialog.HasValue && showDialog.Value == false)
                    {
                        field.EntityType = typeof(System.DBNull);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the new cell value onto the row object while the edit is still in progress, so
        /// the model sees it before the grid commits.
        /// </summary>
        private void TableView_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "EntityType")
            {
                if (sender == this.uiReportFieldsListTable)
                {
                    var field = (RalnoRa.GC.Reports.Model.DynamicReportField)e.Row;

                    // Changing the entity type clears EntityLink, and committing right away lets
                    // TableView_CellValueChanged react to the new type.
                    field.EntityType = (System.Type)e.Cell.Value;
                    field.EntityLink = null;

                    this.uiReportFieldsListTable.CommitEditing();
                }
                else
                {
                    // Any other sender is treated as the parameters grid, whose rows are
                    // DynamicReportParameter.
                    var param = (RalnoRa.GC.Reports.Model.DynamicReportParameter)e.Row;
                    param.EntityType = (System.Type)e.Cell.Value;
                }
            }
            else if (e.Column.FieldName == "Area")
            {
                // Area and Formatting edits cast the row to DynamicReportField and set the new
                // value directly.
                var f = (RalnoRa.GC.Reports.Model.DynamicReportField)e.Row;

                f.Area = (PivotFieldArea)e.Cell.Value;
            }
            else if (e.Column.FieldName == "Formatting")
            {
                var f = (RalnoRa.GC.Reports.Model.DynamicReportField)e.Row;

                f.Formatting = (string)e.Cell.Value;
            }
            else if (e.Column.FieldName == "ParameterType")
            {
                // Parameter type changes are committed immediately in the parameters grid.
                this.uiReportParametersList.View.CommitEditing();
            }
        }

        private void uiReportSqlValue_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the parameter editor for the selected parameter; UpdateReportParameter runs only
        /// when DialogResult is true.
        /// </summary>
        private void uiParamButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.uiReportParametersList != null)
            {
                var view = new DynamicReportParameterView((RalnoRa.GC.Reports.Model.DynamicReportParameter)this.uiReportParametersList.SelectedItem);
                view.ShowDialog();
                if (view.DialogResult == true)
                {
                    this._viewModel.UpdateReportParameter(view.ReportParameter);
                }
            }
            else
            {
                // Shows a localized warning when the parameters grid field is null.
                RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41308), RalnoRa.Utils.Localization.Language.Translate(41318));
            }
        }

        private void ShowMapConfig(object sender, EventArgs e)
        {
            GenericDialogView dialog = null;
            var mapConfigView = new MapConfigView(this._viewModel.Model);
            // dialog is declared null first so both lambdas can capture it; they run only from the
            // dialog's buttons, after the assignment, setting DialogResult to true or false.
            dialog = new GenericDialogView(mapConfigView, "", (window) => { dialog.DialogResult = true; }, (window) => { dialog.DialogResult = false; }, null, true, false);
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.ShowDialog();
        }
    }
}
