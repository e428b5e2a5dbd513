/*
 * WPF user control that lists a remittance's bank receipts in a grid and acts on requests raised
 * by its view model: refreshing the grid, showing print options, opening the export dialog, and
 * showing or cancelling a waiting dialog. The constructor records the XAML layout as a fallback
 * before anything else. The Loaded handler then configures the selection column, runs the view
 * model's load step, selects the first bank account and restores the saved layout. A check box in
 * the column header and the per-row check boxes are kept in step through one re-entrancy-guarded
 * dispatcher, and each change recalculates the remittance total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Data;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using Entities = RalnoRa.Entities;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Reports;
using RalnoRa.GC.HtmlEngine;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Ribbon;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BankRemittanceView.xaml
    /// </summary>
    public partial class BankRemittanceView : System.Windows.Controls.UserControl, IView<BankRemittanceViewModel>, IViewConfig
    {
        
        #region Miembros Privados

        private BankRemittanceViewModel _viewModel;

        /// <summary>
        /// Obtiene el viewModel asociado a esta vista
        /// </summary>
        public BankRemittanceViewModel ViewModel
        {
            get { return _viewModel; }
        }


        /// <summary>
        /// Layout captured from XAML at construction and handed to RestoreLayout as the fallback.
        /// </summary>
        EntityModelSettings _defaultSettings;
        /// <summary>
        /// Source returned by the waiting dialog; it is cancelled when the view model asks for the
        /// waiting dialog to close.
        /// </summary>
        private CancellationTokenSource _cancel;
        /// <summary>
        /// Set while GridEvents is dispatching, so nested grid events are ignored.
        /// </summary>
        private bool _inEvent;
        #endregion Miembros Privados

        /// <summary>
        /// Constructor de la vista de remesas bancarias
        /// </summary>
        /// <param name="viewModel"></param>
        public BankRemittanceView(BankRemittanceViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            // This is captured before LoadSettings applies any saved layout, so it is the layout
            // defined in XAML; it is kept as Base64 text.
            MemoryStream tempStream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(tempStream);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(tempStream.ToArray()),
                uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.DataContext = _viewModel;

            // Subscripciones a eventos
            this.Loaded += View_Loaded;

            // Suscripción a los eventos 
            _viewModel.RefreshListRequest += this._viewModel_RefreshListRequest;
            _viewModel.PrintLayoutOptsRequest += this._viewModel_PrintLayoutOptsRequest;

            // Evento para mostrar el diálogo de exportación
            _viewModel.ShowExportDialogRequest += this._viewModel_ShowExportDialogRequest;


            // Diálogo de espera;
            _viewModel.ShowExportWaitingDialog += new EventHandler<EventArgs>(_viewModel_ShowExportWaitingDialog);
            // Closing the waiting dialog goes through the token source kept in _cancel.
            _viewModel.CloseExportWaitingDialog += new EventHandler<EventArgs>(_viewModel_CloseExportDialogRequest);

        }
        ~BankRemittanceView()
        {
            if (_viewModel == null) return;
            _viewModel.RefreshListRequest -= this._viewModel_RefreshListRequest;
            _viewModel.PrintLayoutOptsRequest -= this._viewModel_PrintLayoutOptsRequest;
            _viewModel.ShowExportDialogRequest -= this._viewModel_ShowExportDialogRequest;
            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            _viewModel.ShowExportWaitingDialog -= new EventHandler<EventArgs>(_viewModel_ShowExportWaitingDialog);
            _viewModel.CloseExportWaitingDialog -= new EventHandler<EventArgs>(_viewModel_CloseExportDialogRequest);
        }

        void _viewModel_RefreshListRequest(object sender, EventArgs e)
        {
            // Redraws the grid from its bound data when the view model asks.
            RemittanceGrid.RefreshData();
        }

        void _viewModel_ShowExportWaitingDialog(object sender, EventArgs e)
        {
            // Keeps the returned source so that a later close request can cancel it.
            _cancel= Utils.WaitingDialog.WaitingDialog.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(38436),true,null);
        }
        void _viewModel_CloseExportDialogRequest(object sender, EventArgs e)
        {
            // A close request that arrives before any waiting dialog has been shown does nothing.
            if (_cancel != null)
                _cancel.Cancel();
        }

        private void _viewModel_ShowExportDialogRequest(object sender, EventArgs e)
        {
            // Shown modally; the dialog writes its choices and the Export flag into the shared
            // view model.
            BankRemittanceExportDialog _wnd = new BankRemittanceExportDialog(this._viewModel);
            _wnd.ShowDialog();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed at once, so this setup runs only the first time the control loads.
            this.Loaded -= View_Loaded;

            GridControl ctrRemittanceGrid = RemittanceGrid;

            // Configuro propiedades de la columna de selección
            GridColumn column = ctrRemittanceGrid.Columns.GetColumnByFieldName("IsChecked");
            // The selection column is configured only if the grid defines an IsChecked column;
            // sorting, filtering, grouping, moving and resizing are switched off for it.
            if (column != null)
            {
                column.HeaderTemplate = (DataTemplate)ctrRemittanceGrid.FindResource("CheckBoxColumnHeader");
                column.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                column.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                column.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                column.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                column.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                column.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

                // Whether rows can be ticked follows the view model's AllowEditColumn, converted
                // to DefaultBoolean; OneWay means the column never writes the value back.
                BindingOperations.SetBinding(column, ColumnBase.AllowEditingProperty,
                       new Binding()
                       {
                           Path = new PropertyPath("AllowEditColumn"),
                           Converter = new BoolToDefaultBoolean(),
                           Source = this._viewModel,
                           Mode = BindingMode.OneWay
                       });
            }

            _viewModel.OnViewLoaded();

            // The bank account list is inspected only after the view model's load step has run; a
            // null or empty list leaves the selector unset.
            if (_viewModel.BankAccountList != null && _viewModel.BankAccountList.Count > 0)
            {
                // Seleccionamos el primer item
                uiBankAccountValue.SelectedIndex = 0;
            }
            // Layout is restored last, after the column has been configured.
            LoadSettings(LoadSettingsMode.All);
        }


        /// <summary>
        /// Evento que se lanza para mostrar el dialogo de opciones de impresión
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _viewModel_PrintLayoutOptsRequest(object sender, RalnoRa.Utils.PrintLayoutOptsRequestEventArgs e)
        {
            // Hides the send-email check box whenever controls are supplied.
            if (e.Controls != null)
                e.Controls.HideSendEmailCheck = true;

            // Mostrar las opciones de impresión
            var _dialog = new PrintingOptionsView(e);
            _dialog.ShowDialog();

            PrintingOptionsView _v = new PrintingOptionsView(e);
        }

        #region "ILeasesView Members"

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get { return this._viewModel.ViewId; }
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        public void Show(object Entity)
        {

        }

        public void Close()
        {
            try
            {
                // The panel is marked closed only when this control sits in a ContentPresenter
                // whose parent is a DocumentPanel. Any exception here is ignored, so the
                // notifications below still run.
                ContentPresenter cp = this.Parent as ContentPresenter;
                if (cp != null)
                {
                    DocumentPanel dp = cp.Parent as DocumentPanel;
                    if (dp != null)
                        dp.Closed = true;
                }
            }
            catch (Exception ex)
            {

            }
            // The view model is told before the ViewClosed listeners, which receive its ViewId.
            this._viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs vcea = new ViewClosedEventArgs(this._viewModel.ViewId);
                ViewClosed(this, vcea);
            }
        }

        #endregion "ILeasesView Members"

        #region "IView Members"

        public RalnoRa.Utils.WindowTypes Type
        {
            get
            {
                return RalnoRa.Utils.WindowTypes.Sale;
            }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Serialises the current dock layout to Base64 and passes it along with the view model,
        /// UseViewId and GetSettingsId; any exception is swallowed.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream tempStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(tempStream);

                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel,
                        Convert.ToBase64String(tempStream.ToArray()),
                        UseViewId,
                        GetSettingsId());
            }
            catch (Exception ex)
            {

            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Passes the XAML layout captured by the constructor as the fallback;
                // LoadSettingsMode.All is used when no mode is given.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, UseViewId, GetSettingsId());
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// This empty id and a UseViewId of false are passed with every save and restore of this
        /// view.
        /// </summary>
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        #endregion "IView Members"

        private void CheckBoxColumnHeader_ValueChanged(object sender,
               DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            e.Handled = GridEvents("CheckBoxColumnHeader_ValueChanged", e.NewValue);
        }

        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            e.Handled = GridEvents("TableView_CellValueChanged", e.Column.FieldName);
        }

        /// <summary>
        /// Routes both grid events through one guard. While one event is being processed, a nested
        /// call returns false without doing any work, so changes made by a handler are not handled
        /// again. The grid is refreshed after every dispatch, and the handler's result becomes the
        /// event's Handled value.
        /// </summary>
        private bool GridEvents(string evt, object value = null)
        {
            if (!_inEvent)
            {
                _inEvent = true;
                bool __result = false;
                switch (evt)
                {
                    case "CheckBoxColumnHeader_ValueChanged":
                        __result = CheckBoxColumnHeaderValueChanged(value);
                        break;
                    case "TableView_CellValueChanged":
                        __result = TableViewCellValueChanged(value);
                        break;
                }
                RemittanceGrid.RefreshData();
                _inEvent = false;
                return __result;
            }
            return false;
        }

        private bool CheckBoxColumnHeaderValueChanged(object value)
        {
            bool? __value = (bool?)value;
            // Only a bool value acts; a null header value, which is the indeterminate state,
            // returns false and changes nothing.
            if (RemittanceGrid.ItemsSource != null && value is bool)
            {
                // Unticking everything keeps receipts that were already exported in an exported
                // remittance checked. For example, with two receipts, one of them exported before,
                // unticking the header leaves that one true and the other false.
                foreach (Entities.BankReceipt br in _viewModel.ListBankReceipt)
                {
                    if (_viewModel.ListBankReceipt.Contains(br))
                        if (__value == false && _viewModel.BankRemittance.Exported && _viewModel.IsOriginalReceiptExported(br))
                            br.IsChecked = true;
                        else
                            br.IsChecked = (bool)value;
                    else
                        br.IsChecked = false;
                }
                // The total is recalculated from the new row states.
                _viewModel.CalcTotalRemittance();
                return true;
            }
            return false;
        }

        private bool TableViewCellValueChanged(object value)
        {
            if (value != null && value.ToString() == "IsChecked")
            {
                // The header follows the rows: with 3 receipts, 3 ticked gives true, 0 gives false
                // and 2 gives null, which shows as indeterminate. An empty list matches the first
                // case, since a count of 0 equals a Count of 0.
                uint checkedCount = 0;
                // Commits the pending edit so that the row's new IsChecked value is counted.
                RemittanceGrid.View.CommitEditing();

                // Verificamos todos los datos del Grid
                foreach (Entities.BankReceipt br in _viewModel.ListBankReceipt)
                    if (br.IsChecked)
                        checkedCount++;

                // Si el total seleccionado es igual a la cantidad todas las filas de la grid
                // entonces seleccionamos el header, de lo contrario, dejamso en estado indeterminado el header
                if (checkedCount == _viewModel.ListBankReceipt.Count)
                {
                    // A null header counts as unticked here, so it becomes true; each branch
                    // assigns only when the value differs.
                    if (!_viewModel.GridHeaderIsChecked.GetValueOrDefault())
                        _viewModel.GridHeaderIsChecked = true;
                }
                else if (checkedCount == 0)
                {
                    if (_viewModel.GridHeaderIsChecked != false)
                        _viewModel.GridHeaderIsChecked = false;
                }
                else
                {
                    if (_viewModel.GridHeaderIsChecked != null)
                        _viewModel.GridHeaderIsChecked = null;
                }

                // Calculamos y actualizamos los valores del total 
                _viewModel.CalcTotalRemittance();
                return true;
            }
            return false;
        }

        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            GridControl Grid;
            Grid = (sender as TableView).Grid;

            // Changing the tick of an already exported, checked receipt in an exported remittance
            // needs confirmation; answering No cancels the editor, so the value stays as it is.
            if (e.Column == Grid.Columns["IsChecked"] && _viewModel.BankRemittance.Exported && _viewModel.SelectedBankReceipt.IsChecked && _viewModel.IsOriginalReceiptExported(_viewModel.SelectedBankReceipt))
            {

                // Confirmación de la actualización de datos
                if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(43738), RalnoRa.Utils.Localization.Language.Translate(41905), MessageButton.YesNo, MessageImage.Warning) == MessageResult.No)
                {
                    e.Cancel = true;
                }
                else
                {
                    e.Cancel = false;
                }
            }
        }
    }
}
