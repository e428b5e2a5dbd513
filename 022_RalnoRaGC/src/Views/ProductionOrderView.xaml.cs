/*
 * Code-behind for a production order screen built on DevExpress grids, docking and editors, tied
 * to a ProductionOrderViewModel given to the constructor. The constructor snapshots the XAML
 * layout as default settings and subscribes to view-model events that refresh grids, focus the
 * composite grid, open an item-attribute dialog or forward composite info to MainWindowViewModel.
 * On first load it rebuilds the editors of two detail grids, the composite items and the wasted
 * items, hooks cell validation, and restores the saved layout. Key handlers on both grids then
 * drive Enter/Tab entry column by column: they validate the cell, push its value into the view
 * model and move to the next editable column or to the next detail row. The finalizer removes the
 * subscriptions that the constructor added.
 */
using DevExpress.Xpf.Editors.Settings;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;
using System.Linq;
 
namespace RalnoRa.GC.Views
{
    public partial class ProductionOrderView : UserControl, IView<ProductionOrderViewModel>
    {
        /// <summary>
        /// Assigned in the constructor together with _viewModel and set to the same instance; the
        /// other members of this class read _viewModel.
        /// </summary>
        private ProductionOrderViewModel viewModel;
        /// <summary>
        /// Wired in the constructor to MainWindowViewModel.RequestItemCompositeInfo, so raising it
        /// here reaches the main window handler with this view as sender.
        /// </summary>
        public event EventHandler<ItemCompositeInfoEventArgs> RequestItemCompositeInfo;
        /// <summary>
        /// Layout captured straight after InitializeComponent, before any saved layout is applied;
        /// LoadSettings passes it to RestoreLayout through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        private ProductionOrderViewModel _viewModel;
 
        /// <summary>
        /// Removes the handlers that the constructor attached to the view model and to
        /// RequestItemCompositeInfo; it does nothing when _viewModel was never assigned.
        /// </summary>
        ~ProductionOrderView()
        {
            if (_viewModel == null) return;
            RequestItemCompositeInfo -= MainWindowViewModel.RequestItemCompositeInfo;
            _viewModel.RaiseCompositeDetailsSelection -= _viewModelRaiseCompositeDetailsSelection;
            _viewModel.RaiseCompositeDetailsGridFocus -= _viewModelRaiseCompositeDetailsGridFocus;
            _viewModel.RaiseIssuedDocsGridUpdate -= _viewModelRaiseIssuedDocsGridUpdate;
            _viewModel.RaiseNeDocsGridUpdate -= _viewModelRaiseNeDocsGridUpdate;
            _viewModel.RequestItemAttributes -= _viewModel_RequestItemAttributes;
        }
 
        /// <summary>
        /// The order here matters: InitializeComponent must run first so uiLayoutManager exists,
        /// and the layout snapshot is taken before View_Loaded calls LoadSettings and changes the
        /// panels.
        /// </summary>
        public ProductionOrderView(ProductionOrderViewModel viewModel)
        {
            this.InitializeComponent();
            RequestItemCompositeInfo += MainWindowViewModel.RequestItemCompositeInfo;
            this.viewModel = viewModel;
            // The layout goes to an in-memory stream and then to a Base64 string, together with
            // the panel names and panel count, so that EntityModelSettings can hold the untouched
            // XAML layout as a value.
            System.IO.MemoryStream MemStm = new System.IO.MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(MemStm);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(MemStm.ToArray()), RalnoRa.GC.Utils.Extensions.GetPanelsName(uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(uiLayoutManager));
            _viewModel = viewModel;
            // Each subscription below is matched by a removal in the finalizer; a handler added
            // here must be removed there as well.
            _viewModel.RaiseCompositeDetailsSelection += _viewModelRaiseCompositeDetailsSelection;
            _viewModel.RaiseCompositeDetailsGridFocus += _viewModelRaiseCompositeDetailsGridFocus;
            _viewModel.RaiseIssuedDocsGridUpdate += _viewModelRaiseIssuedDocsGridUpdate;
            _viewModel.RaiseNeDocsGridUpdate += _viewModelRaiseNeDocsGridUpdate;
            _viewModel.RequestItemAttributes += _viewModel_RequestItemAttributes;
            // Editor setup and layout restore wait for Loaded, because the grid columns and
            // docking panels are only ready once the control is loaded.
            this.Loaded += View_Loaded;
        }
 
        /// <summary>
        /// Opens the attribute selection dialog modally with the view model's event args, so the
        /// view model's call blocks until the dialog closes and can read its choices back from the
        /// same args object.
        /// </summary>
        private void _viewModel_RequestItemAttributes(object sender, SelectItemAttributeEventArgs e)
        {
            var selectAttribute = new SelectItemAttributeView(e);
            selectAttribute.ShowDialog();
        }
 
        /// <summary>
        /// RefreshData reloads rows from the bound source, and UpdateLayout forces a WPF layout
        /// pass so the refreshed rows show at once.
        /// </summary>
        private void _viewModelRaiseIssuedDocsGridUpdate(object sender, EventArgs e)
        {
            uiIssuedDocList.RefreshData();
            uiIssuedDocList.UpdateLayout();
        }
 
        private void _viewModelRaiseNeDocsGridUpdate(object sender, EventArgs e)
        {
            uiNeDocList.RefreshData();
            uiNeDocList.UpdateLayout();
        }
 
        /// <summary>
        /// Raised by the view model when keyboard focus must return to the composite items grid.
        /// </summary>
        private void _viewModelRaiseCompositeDetailsGridFocus(object sender, EventArgs e)
        {
            CompositeItemsListGrid.Focus();
        }
 
        /// <summary>
        /// Replaces the editors of the composite items grid: ItemKeyId gets a search-only button
        /// editor, Quantity an editable calculator, TotalQuantity a read-only calculator, and the
        /// last column gets a delete button. With classInitialize true it also attaches
        /// CellValueValidate to every column; View_Loaded makes that call once, and a second call
        /// with true would attach the handler twice.
        /// </summary>
        private void SetBindingsGridCompositeItems(bool classInitialize = false)
        {
            // Ajustar la columna ItemKeyId
            if (this.CompositeItemsListGrid.Columns != null)
            {
                var column = CompositeItemsListGrid.Columns.GetColumnByFieldName("ItemKeyId");
                if (column != null)
                {
                    // The search button is the only button on the ItemKeyId editor, because the
                    // default button is turned off and the list cleared; clicking it runs
                    // btItemKeyId_Click.
                    var searchButton = new DevExpress.Xpf.Editors.ButtonInfo
                    {
                        GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search
                    };
                    searchButton.Click += btItemKeyId_Click;
 
                    var buttonSettings = new ButtonEditSettings();
                    buttonSettings.AllowDefaultButton = false;
                    buttonSettings.Buttons.Clear();
                    buttonSettings.Buttons.Add(searchButton);
                    column.EditSettings = buttonSettings;
                }
 
                column = null;
                column = this.CompositeItemsListGrid.Columns.GetColumnByFieldName("Quantity");
                if (column != null)
                {
                    // A new calculator editor takes the place of the column's existing text
                    // editor, and its mask type, mask and display-format flag are copied over so
                    // that values look the same.
                    var names = new CalcEditSettings() { IsTextEditable = true };
                    if (column.EditSettings is TextEditSettings)
                    {
                        var stts = (TextEditSettings)column.EditSettings;
                        names.MaskType = stts.MaskType;
                        names.Mask = stts.Mask;
                        names.MaskUseAsDisplayFormat = stts.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = names;
                }
 
                column = null;
                column = this.CompositeItemsListGrid.Columns.GetColumnByFieldName("TotalQuantity");
                if (column != null)
                {
                    // The same calculator swap is used here with text entry turned off, so
                    // TotalQuantity shows its masked value but cannot be typed into through this
                    // editor.
                    var names = new CalcEditSettings() { IsTextEditable = false };
                    if (column.EditSettings is TextEditSettings)
                    {
                        var stts = (TextEditSettings)column.EditSettings;
                        names.MaskType = stts.MaskType;
                        names.Mask = stts.Mask;
                        names.MaskUseAsDisplayFormat = stts.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = names;
                }
 
                column = null;
                // The delete button goes on whichever column is last in the Columns collection. If
                // that column already holds a calculator, for example TotalQuantity after the step
                // above, the button is added to that calculator and text entry is turned back on.
                if (CompositeItemsListGrid.Columns.Count > 0)
                {
                    column = CompositeItemsListGrid.Columns[CompositeItemsListGrid.Columns.Count - 1];
                    if (column != null)
                    {
                        var removeButton = new DevExpress.Xpf.Editors.ButtonInfo();
                        removeButton.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                        removeButton.Content = "Delete";
                        removeButton.Click += btInfo_DeleteDetail;
 
                        if (column.EditSettings != null && column.EditSettings is CalcEditSettings)
                        {
                            // CalcEditSettings derives from ButtonEditSettings in DevExpress, so
                            // this cast keeps the calculator and only appends the button to it.
                            var buttonSettings = (ButtonEditSettings)(column.EditSettings as CalcEditSettings);
                            buttonSettings.AllowDefaultButton = false;
                            buttonSettings.IsTextEditable = true;
                            buttonSettings.Buttons.Add(removeButton);
                        }
                        else
                        {
                            // A column that holds no calculator loses its previous editor here,
                            // and a plain button editor carrying only the delete button replaces
                            // it.
                            var buttonSettings = new ButtonEditSettings();
                            buttonSettings.AllowDefaultButton = false;
                            buttonSettings.IsTextEditable = true;
                            buttonSettings.Buttons.Add(removeButton);
                            column.EditSettings = buttonSettings;
                        }
                    }
                }
                // Attaching validation is kept apart from the editor setup, so the editors can be
                // rebuilt with false and no handler gets added a second time.
                if (classInitialize)
                {
                    // Se le asigan las validaciones en cada columna
                    foreach (DevExpress.Xpf.Grid.GridColumn col in CompositeItemsListGrid.Columns)
                    {
                        col.Validate += CellValueValidate;
                    }
                }
            }
        }
 
        /// <summary>
        /// Mirrors SetBindingsGridCompositeItems for the wasted items grid: the search button calls
        /// btWastedItemKeyId_Click, the delete button calls btInfo_DeleteWastedDetail, and each
        /// column is validated by CellValueValidateWastedItemsGrid.
        /// </summary>
        private void SetBindingsGridCompositeWastedItems(bool classInitialize = false)
        {
            // Ajustar la columna ItemKeyId
            if (this.CompositeItemsWastedListGrid.Columns != null)
            {
                var column = CompositeItemsWastedListGrid.Columns.GetColumnByFieldName("ItemKeyId");
                if (column != null)
                {
                    var searchButton = new DevExpress.Xpf.Editors.ButtonInfo
                    {
                        GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search
                    };
                    searchButton.Click += btWastedItemKeyId_Click;
 
                    var buttonSettings = new ButtonEditSettings();
                    buttonSettings.AllowDefaultButton = false;
                    buttonSettings.Buttons.Clear();
                    buttonSettings.Buttons.Add(searchButton);
                    column.EditSettings = buttonSettings;
                }
 
                column = null;
                column = this.CompositeItemsWastedListGrid.Columns.GetColumnByFieldName("Quantity");
                if (column != null)
                {
                    var names = new CalcEditSettings() { IsTextEditable = true };
                    if (column.EditSettings is TextEditSettings)
                    {
                        var stts = (TextEditSettings)column.EditSettings;
                        names.MaskType = stts.MaskType;
                        names.Mask = stts.Mask;
                        names.MaskUseAsDisplayFormat = stts.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = names;
                }
 
                column = null;
                column = this.CompositeItemsWastedListGrid.Columns.GetColumnByFieldName("TotalQuantity");
                if (column != null)
                {
                    var names = new CalcEditSettings() { IsTextEditable = false };
                    if (column.EditSettings is TextEditSettings)
                    {
                        var stts = (TextEditSettings)column.EditSettings;
                        names.MaskType = stts.MaskType;
                        names.Mask = stts.Mask;
                        names.MaskUseAsDisplayFormat = stts.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = names;
                }
 
                column = null;
                if (CompositeItemsWastedListGrid.Columns.Count > 0)
                {
                    column = CompositeItemsWastedListGrid.Columns[CompositeItemsWastedListGrid.Columns.Count - 1];
                    if (column != null)
                    {
                        var removeButton = new DevExpress.Xpf.Editors.ButtonInfo();
                        removeButton.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                        // In this grid the delete button caption comes from the localization
                        // table, not from a fixed literal.
                        removeButton.Content = RalnoRa.Utils.Localization.Language.Translate(30642);
                        removeButton.Click += btInfo_DeleteWastedDetail;
 
                        if (column.EditSettings != null && column.EditSettings is CalcEditSettings)
                        {
                            var buttonSettings = (ButtonEditSettings)(column.EditSettings as CalcEditSettings);
                            buttonSettings.AllowDefaultButton = false;
                            buttonSettings.IsTextEditable = true;
                            buttonSettings.Buttons.Add(removeButton);
                        }
                        else
                        {
                            var buttonSettings = new ButtonEditSettings();
                            buttonSettings.AllowDefaultButton = false;
                            buttonSettings.IsTextEditable = true;
                            buttonSettings.Buttons.Add(removeButton);
                            column.EditSettings = buttonSettings;
                        }
                    }
                }
                if (classInitialize)
                {
                    // Se le asigan las validaciones en cada columna
                    foreach (DevExpress.Xpf.Grid.GridColumn col in CompositeItemsWastedListGrid.Columns)
                    {
                        col.Validate += CellValueValidateWastedItemsGrid;
                    }
                }
            }
        }
 
        /// <summary>
        /// The view model deletes its currently selected detail, not the row on which the button
        /// was clicked, so this depends on the grid having moved selection to that row already.
        /// </summary>
        private void btInfo_DeleteDetail(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteSelectedDetail();
        }
        private void btInfo_DeleteWastedDetail(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteSelectedWastedDetail();
        }
 
        /// <summary>
        /// Validates a cell of the composite items grid. The column is read from
        /// CompositeItemsListGrid.CurrentColumn, not from the sender. ItemKeyId checks run in order
        /// (empty, unknown in GlobalDictionaryItems, equal to the order's own item, then a rule
        /// that depends on the production state), and the first failure sets the message.
        /// Quantities must be positive. The handler always marks the event handled, so its result
        /// stands.
        /// </summary>
        private void CellValueValidate(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            DevExpress.Xpf.Grid.GridColumn col = (DevExpress.Xpf.Grid.GridColumn)CompositeItemsListGrid.CurrentColumn;
            bool valid = true;
 
            if (col.FieldName == "ItemKeyId")
            {
                // Values are looked up in GlobalDictionaryItems exactly as typed; the Enter/Tab
                // handler uppercases the key before it calls validation.
                var itemKeyId = (string)e.Value;
                if (string.IsNullOrEmpty(itemKeyId))
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39748); // El código no puede estar vacío
                }
                else if (!GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39818); // No existe un stock con ese código;
                }
                else if (itemKeyId == _viewModel.ItemKeyId)
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39819); // El artículo no puede ser igual al código compuesto principal
                }
                else if (_viewModel.ProductionOrder.ProductionState == ProductionState.Standby)
                {
                    // In Standby the order rejects items with stock control, and also keys whose
                    // dictionary entry is null; in this state the finished-composite rule further
                    // down does not apply.
                    var item = GlobalVars.GlobalDictionaryItems[itemKeyId];
                    if (item == null || item.StockControl)
                    {
                        valid = false;
                        e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39820); // No se puede emitir un articulos con control de stock.
                    }
                }
                else
                {
                    // Outside Standby any item passes here except a composite whose CompositeType
                    // is None, which gets the message noted on the next line.
                    var item = GlobalVars.GlobalDictionaryItems[itemKeyId];
                    if (item.ItemType == (int)ItemType.Composite && item.CompositeType == CompositeType.None)
                    {
                        valid = false;
                        e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(44288); // No se puede emitir un artículo de tipo terminado.
                    }
                }
            }
 
            // A null quantity passes, so an empty cell is not flagged; a value of 0 or -1 is
            // rejected and 0.5 is accepted.
            if (col.FieldName == "Quantity" || col.FieldName == "TotalQuantity")
            {
                if (e.Value != null && (decimal)e.Value <= 0)
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(10009); // El valor debe ser mayor que 0
                }
            }
            // valid holds the last check that failed; ErrorContent carries the message of that
            // same failure.
            e.IsValid = valid;
            e.Handled = true;
        }
 
        /// <summary>
        /// Same flow as CellValueValidate for the wasted items grid, except that it has no
        /// state-dependent stock-control branch. Every item that is known and different from the
        /// order's item goes on to the finished-composite test.
        /// </summary>
        private void CellValueValidateWastedItemsGrid(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            DevExpress.Xpf.Grid.GridColumn col = (DevExpress.Xpf.Grid.GridColumn)CompositeItemsWastedListGrid.CurrentColumn;
            bool valid = true;
 
            if (col.FieldName == "ItemKeyId")
            {
                var itemKeyId = (string)e.Value;
                if (string.IsNullOrEmpty(itemKeyId))
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39748); // El código no puede estar vacío
                }
                else if (!GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39818); // No existe un stock con ese código;
                }
                else if (itemKeyId == _viewModel.ItemKeyId)
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(39821); // El artículo no puede ser igual al artículo principal de la orden de producción
                }
                else
                {
                    var item = GlobalVars.GlobalDictionaryItems[itemKeyId];
                    if (item.ItemType == (int)ItemType.Composite && item.CompositeType == CompositeType.None)
                    {
                        valid = false;
                        e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(44288); // No se puede emitir un artículo de tipo terminado.
                    }
                }
            }
            
            if (col.FieldName == "Quantity" || col.FieldName == "TotalQuantity")
            {
                if (e.Value != null && (decimal)e.Value <= 0)
                {
                    valid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(10009); // El valor debe ser mayor que 0
                }
            }
            e.IsValid = valid;
            e.Handled = true;
        }
        
        /// <summary>
        /// Search-button handler for ItemKeyId in the composite grid. It opens the cell editor
        /// first so the chosen key can be written into it, asks the view model to find an item, and
        /// on success sets the selected detail's key and unit price, then redraws the focused row.
        /// </summary>
        private void btItemKeyId_Click(object sender, RoutedEventArgs e)
        {
            ItemBE item;
            // The View is cast to TableView without a check; the grid is expected to use a table
            // view.
            var tv = this.CompositeItemsListGrid.View as DevExpress.Xpf.Grid.TableView;
            if (tv.ActiveEditor == null)
            {
                tv.ShowEditor();
            }
            if (_viewModel.FindItem(out item))
            {
                try
                {
                    _viewModel.ProductionOrderDetailSelected.ItemKeyId = item.KeyId;
                    // For composite details the unit price starts from the item's
                    // AverageCostPrice; the wasted-item handler below sets only the key.
                    _viewModel.ProductionOrderDetailSelected.ItemUnitPrice = item.AverageCostPrice;
                    if (tv.ActiveEditor != null) 
                        tv.ActiveEditor.EditValue = item.KeyId;
                    // RefreshRow redraws the focused row so that the key and price set on the
                    // detail object appear without leaving the row.
                    CompositeItemsListGrid.RefreshRow(CompositeItemsListGrid.View.FocusedRowHandle);
                }
                catch (Exception ex)
                {
                    // Any exception raised while the chosen item is applied goes to an error
                    // message box, and the row keeps whatever values it had reached.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33860), ex.Message);
                }
            }
        }
 
        /// <summary>
        /// Wasted-items version of btItemKeyId_Click; FindItem gets the grid name as an extra
        /// argument, and only ItemKeyId is set on ProductionOrderWastedDetailSelected.
        /// </summary>
        private void btWastedItemKeyId_Click(object sender, RoutedEventArgs e)
        {
            ItemBE item;
            var tv = this.CompositeItemsWastedListGrid.View as DevExpress.Xpf.Grid.TableView;
            if (tv.ActiveEditor == null)
            {
                tv.ShowEditor();
            }
            if (_viewModel.FindItem(out item, "", "CompositeItemsWastedListGrid"))
            {
                try
                {
                    _viewModel.ProductionOrderWastedDetailSelected.ItemKeyId = item.KeyId;
                    if (tv.ActiveEditor != null)
                        tv.ActiveEditor.EditValue = item.KeyId;
                    CompositeItemsWastedListGrid.RefreshRow(CompositeItemsWastedListGrid.View.FocusedRowHandle);
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33860), ex.Message);
                }
            }
        }
 
        /// <summary>
        /// Runs once: the handler unsubscribes itself first, because WPF can raise Loaded again
        /// when the control is re-added to the visual tree, and running again would rebuild editors
        /// and restore the layout twice.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= View_Loaded;
            // Editors and validation are set up before the view model's load logic and the layout
            // restore, so the restored columns keep the replaced editors.
            SetBindingsGridCompositeItems(true);
            SetBindingsGridCompositeWastedItems(true);
            _viewModel.OnViewLoaded();
            LoadSettings();
            // OriginQuantity and ReferencedQuantity are unbound columns; declaring them Decimal
            // lets the grid accept the decimal values that uiNeDocList_CustomUnboundColumnData
            // returns.
            var unboundColumn = uiNeDocList.Columns.GetColumnByFieldName("OriginQuantity");
            if (unboundColumn != null)
            {
                unboundColumn.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
            }
            unboundColumn = uiNeDocList.Columns.GetColumnByFieldName("ReferencedQuantity");
            unboundColumn.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
        }
        #region IView<ProductionOrderViewModel> Members
 
        /// <summary>
        /// The members in this region satisfy IView&lt;ProductionOrderViewModel&gt;, so the
        /// framework can reach the layout manager, ribbon, root group, settings and view model
        /// through the interface.
        /// </summary>
        public IView Iview { get { return this; } }
 
        public object RootGroup { get { return this.uiRootGroup; } }
 
        public EntityModelSettings DefaultSettings { get { return _defaultSettings; } }
 
        /// <summary>
        /// Looks up the docking item registered under ExtraFieldsPanelName in uiLayoutManager,
        /// returned as an object.
        /// </summary>
        public object ExtraFieldsPanel
        {
            get { return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(this.uiLayoutManager, Utils.Utils.ExtraFieldsPanelName); }
        }
        public bool AllowIncludeReports
        {
            get { return true; }
        }
 
        public object DockLayoutManager { get { return uiLayoutManager; } }
        public ViewModelBase ViewModelBase { get { return _viewModel; } }
 
        /// <summary>
        /// Restores the saved layout for this view model by loadMode, with the layout captured in
        /// the constructor as the fallback. Any exception is swallowed, so a failed restore leaves
        /// the current layout and raises no error.
        /// </summary>
        public void LoadSettings(RalnoRa.Framework.LoadSettingsMode loadMode = RalnoRa.Framework.LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, DefaultSettings);
            }
            catch (Exception)
            {}
        }
        public string GetSettingsId() { return string.Empty; }
        public bool UseViewId { get { return false; } }
        /// <summary>
        /// Serializes the current docking layout to a Base64 string and stores it with the view
        /// model; like LoadSettings it ignores every exception.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                System.IO.MemoryStream MemStm = new System.IO.MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(MemStm);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(MemStm.ToArray()));
            }
            catch (Exception) { }
        }
 
        public ProductionOrderViewModel ViewModel { get { return _viewModel; } }
        public object Ribbon { get { return this.MainRibbon; } }
        public string ViewId { get { return _viewModel.ViewId; } }
 
        public WindowTypes Type { get { return WindowTypes.Sale; } }
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }
 
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
 
        /// <summary>
        /// Closing runs in three steps: the view model's presenter is detached from
        /// SubscriberManager, the view model runs its close logic, and then ViewClosed is raised
        /// with the view's id.
        /// </summary>
        public void Close()
        {
            RalnoRa.Framework.SubscriberManager.Detach(_viewModel.Presenter);
            _viewModel.OnViewClosed();
            OnViewClosed();
        }
 
        /// <summary>
        /// Listeners get the view model's ViewId; with no subscribers nothing is raised.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var eventArgs = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, eventArgs);
            }
        }
 
 
        /// <summary>
        /// Show with no argument starts a new production order in the view model; Show(Entity)
        /// loads the given one through SetProductionOrder.
        /// </summary>
        public void Show()
        {
            this._viewModel.NewEntity();
        }
        public void Show(object Entity)
        {
            _viewModel.SetProductionOrder(Entity);
        }
 
        #endregion
 
        private void OrderUpCompositeDetail_Click(object sender, RoutedEventArgs e)
        {
        }
 
        private void OrderDownCompositeDetail_Click(object sender, RoutedEventArgs e)
        {
        }
 
        /// <summary>
        /// Keyboard entry for the composite items grid. Ctrl+Delete removes the current detail, or
        /// cancels the pending row edit on the row handle compared below. Enter and Tab validate
        /// the current cell, store its value in the view model and move to the next editable
        /// column. When a branch leaves e.Handled false, the grid's own Enter/Tab navigation also
        /// runs.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var column = (DevExpress.Xpf.Grid.GridColumn)CompositeItemsListGrid.CurrentColumn;
            var grid = CompositeItemsListGrid;
            var gridName = grid.Name;
 
            // CanEditField is checked first, so a locked column only moves the cursor onward and
            // deletes nothing.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (!_viewModel.CanEditField(gridName, column.FieldName))
                {
                    SelectNextValidCell(column, grid, _viewModel.CompositeItemsListColumns);
                    e.Handled = true;
                    return;
                }
                // When the focused handle equals this fixed value, the view cancels the row edit
                // in the grid and does not ask the view model to delete a detail.
                if (CompositeItemsListGrid.View.FocusedRowHandle == -2147483647)
                {
                    CompositeItemsListGrid.View.CancelRowEdit();
                }
                else
                {
                    _viewModel.DeleteSelectedDetail();
                }
            }
 
            if ((e.Key == Key.Return || e.Key == Key.Tab))
            {
                if (!_viewModel.CanEditField(gridName, column.FieldName))
                {
                    SelectNextValidCell(column, grid, _viewModel.CompositeItemsListColumns);
                    e.Handled = true;
                    return;
                }
                // The editor is opened before any value is read, so that ActiveEditor.EditValue
                // holds the text the user is typing rather than only the committed cell value.
                if (CompositeItemsListGrid.View.ActiveEditor == null)
                {
                    CompositeItemsListGrid.View.ShowEditor();
                }
                if (column.FieldName == "ItemKeyId")
                {
                    object value = null;
                    string itemKeyId = string.Empty;
                    if (CompositeItemsListGrid.View.ActiveEditor != null)
                    {
                        value = CompositeItemsListGrid.View.ActiveEditor.EditValue;
                    }
                    else
                    {
                        value = CompositeItemsListGrid.CurrentCellValue;
                    }
                    // An empty key opens the item search instead of moving on. A selected item is
                    // written into the editor and validated, and only when validation passes is it
                    // assigned to the current detail.
                    if (value == null || (string)value == "")
                    {
                        ItemBE item;
                        // The result is used only if the search reports success and a cell editor
                        // is still open to receive the key.
                        if (_viewModel.FindItem(out item) && CompositeItemsListGrid.View.ActiveEditor != null) //Se hace el llamado al schearch, luego se procesa el resultado.
                        {
                            try
                            {
                                // A successful search with a null item is turned into an
                                // exception, so it ends in the same error message as other
                                // failures below.
                                if (item == null)
                                {
                                    throw new Exception(Localization.Language.Translate(39822));
                                }
                                if (CompositeItemsListGrid.View.ActiveEditor != null) 
                                    CompositeItemsListGrid.View.ActiveEditor.EditValue = item.KeyId;
                                CompositeItemsListGrid.RefreshRow(CompositeItemsListGrid.View.FocusedRowHandle);
                                // ValidateEditor runs CellValueValidate on the new key, and
                                // ValidationError stays null only when every check there passed.
                                CompositeItemsListGrid.View.ValidateEditor();
                                if (CompositeItemsListGrid.View.ValidationError == null) //Hace set del detalle seleccionado 
                                {
                                    _viewModel.CurrentDetailSetItem(item);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33860), ex.Message);
                                e.Handled = true;
                            }
                        }
                    }
                    else
                    {
                        // A typed key is uppercased in the editor before validation, so "ab12" is
                        // checked against GlobalDictionaryItems as "AB12".
                        itemKeyId = ((string)value).ToUpper();
                        if (CompositeItemsListGrid.View.ActiveEditor != null)
                            CompositeItemsListGrid.View.ActiveEditor.EditValue = itemKeyId;
                        CompositeItemsListGrid.View.ValidateEditor();
                        if (CompositeItemsListGrid.View.ValidationError == null)
                        {
                            // After a valid key the handler moves the cursor itself and marks the
                            // key handled, so the grid does not move a second time.
                            _viewModel.CurrentDetailSetItem((string)value);
                            SelectNextValidCell(column, grid, _viewModel.CompositeItemsListColumns);
                            e.Handled = true;
                            return;
                        }
                    }
                }
                else if (column.FieldName == "Quantity")
                {
                    // Quantity does not move the cursor itself. With no value the key is swallowed
                    // and the editor stays open; with a valid value the detail and the totals
                    // panel are updated, and the grid handles the Enter/Tab move.
                    object value = null;
                    if (CompositeItemsListGrid.View.ActiveEditor != null)
                    {
                        value = CompositeItemsListGrid.View.ActiveEditor.EditValue;
                    }
                    if (value == null)
                    {
                        if (CompositeItemsListGrid.View.ActiveEditor == null)
                        {
                            CompositeItemsListGrid.View.ShowEditor();
                        }
                        e.Handled = true;
                        return;
                    }
                    CompositeItemsListGrid.View.ValidateEditor();
                    if (CompositeItemsListGrid.View.ValidationError == null)
                    {
                        // The unboxing assumes the editor returns a decimal, which the calculator
                        // editor from SetBindingsGridCompositeItems supplies.
                        _viewModel.SetCurrentDetailQuantity((decimal)value);
                        _viewModel.RaisePropertiesTotalsPanel();
                    }
                }
                else if (column.FieldName == "TotalQuantity")
                {
                    object value = null;
                    if (CompositeItemsListGrid.View.ActiveEditor != null)
                    {
                        value = CompositeItemsListGrid.View.ActiveEditor.EditValue;
                    }
                    if (value == null)
                    {
                        if (CompositeItemsListGrid.View.ActiveEditor == null)
                        {
                            CompositeItemsListGrid.View.ShowEditor();
                        }
                        e.Handled = true;
                        return;
                    }
                    // TotalQuantity updates the detail and totals and then moves to the next
                    // editable column itself, marking the key handled.
                    CompositeItemsListGrid.View.ValidateEditor();
                    if (CompositeItemsListGrid.View.ValidationError == null)
                    {
                        _viewModel.SetCurrentDetailTotalQuantity((decimal)value);
                        _viewModel.RaisePropertiesTotalsPanel();
                        SelectNextValidCell(column, grid, _viewModel.CompositeItemsListColumns);
                        e.Handled = true;
                        return;
                    }
                }
                else if (column.FieldName == "ItemUnitPrice")
                {
                    // ItemUnitPrice: a null or zero price with no open editor opens one and leaves
                    // the key to the grid; a nonzero valid price is stored on the selected detail
                    // and the totals are raised again.
                    object value = null;
                    if (CompositeItemsListGrid.View.ActiveEditor != null)
                    {
                        value = CompositeItemsListGrid.View.ActiveEditor.EditValue;
                    }
                    if (value == null || (decimal)value == decimal.Zero)
                    {
                        if (CompositeItemsListGrid.View.ActiveEditor == null)
                        {
                            CompositeItemsListGrid.View.ShowEditor();
                            return;
                        }
                    }
                    else
                    {
                        CompositeItemsListGrid.View.ValidateEditor();
                        if (CompositeItemsListGrid.View.ValidationError == null)
                        {
                            _viewModel.ProductionOrderDetailSelected.ItemUnitPrice = (decimal)value;
                            _viewModel.RaisePropertiesTotalsPanel();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wasted-items counterpart of TableView_PreviewKeyDown. Ctrl+Delete is not gated by
        /// CanEditField, there is no ItemUnitPrice branch, and a valid typed key also forces a
        /// layout pass before the cursor moves.
        /// </summary>
        private void TableViewWastedItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var column = (DevExpress.Xpf.Grid.GridColumn)CompositeItemsWastedListGrid.CurrentColumn;
            var grid = CompositeItemsWastedListGrid;
            var gridName = grid.Name;
 
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // The same fixed row handle as in the composite grid picks cancelling the row edit
                // over deleting the selected wasted detail.
                if (grid.View.FocusedRowHandle == -2147483647)
                {
                    grid.View.CancelRowEdit();
                }
                else
                {
                    _viewModel.DeleteSelectedWastedDetail();
                }
            }
 
            if ((e.Key == Key.Return || e.Key == Key.Tab))
            {
                if (!_viewModel.CanEditField(gridName, column.FieldName))
                {
                    SelectNextValidCell(column, grid, _viewModel.CompositeWastedItemsListColumns);
                    e.Handled = true;
                    return;
                }
                if (CompositeItemsWastedListGrid.View.ActiveEditor == null)
                {
                    CompositeItemsWastedListGrid.View.ShowEditor();
                }
                if (column.FieldName == "ItemKeyId")
                {
                    object value = null;
                    string itemKeyId = string.Empty;
                    if (grid.View.ActiveEditor != null)
                    {
                        value = grid.View.ActiveEditor.EditValue;
                    }
                    else
                    {
                        value = grid.CurrentCellValue;
                    }
                    if (value == null || (string)value == "")
                    {
                        ItemBE item;
                        // The grid name passed to FindItem identifies the wasted-items grid to the
                        // view model.
                        if (_viewModel.FindItem(out item, "", "CompositeItemsWastedListGrid") && grid.View.ActiveEditor != null) //Se hace el llamado al schearch, luego se procesa el resultado.
                        {
                            try
                            {
                                if (item == null)
                                {
                                    throw new Exception(Localization.Language.Translate(39822));
                                }
                                if (grid.View.ActiveEditor != null) 
                                    grid.View.ActiveEditor.EditValue = item.KeyId;
                                grid.RefreshRow(grid.View.FocusedRowHandle);
                                grid.View.ValidateEditor();
                                if (grid.View.ValidationError == null) //Hace set del detalle seleccionado 
                                {
                                    _viewModel.CurrenWastedtDetailSetItem(item);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33860), ex.Message);
                                e.Handled = true;
                            }
                        }
                    }
                    else
                    {
                        // This branch writes the uppercased key straight into ActiveEditor,
                        // relying on the ShowEditor call above having opened it.
                        itemKeyId = ((string)value).ToUpper();
                        grid.View.ActiveEditor.EditValue = itemKeyId;
                        grid.View.ValidateEditor();
                        if (grid.View.ValidationError == null)
                        {
                            _viewModel.CurrenWastedtDetailSetItem((string)value);
                            // UpdateLayout runs after the view model has set the item, so the row
                            // shows the new values before the cursor moves.
                            grid.UpdateLayout();
                            SelectNextValidCell(column, grid, _viewModel.CompositeWastedItemsListColumns);
                            e.Handled = true;
                            return;
                        }
                    }
                }
                else if (column.FieldName == "Quantity")
                {
                    // As in the composite grid, Quantity saves the value and leaves the cursor
                    // move to the grid; a null value keeps the editor open and swallows the key.
                    object value = null;
                    if (grid.View.ActiveEditor != null)
                    {
                        value = grid.View.ActiveEditor.EditValue;
                    }
                    if (value == null)
                    {
                        if (grid.View.ActiveEditor == null)
                        {
                            grid.View.ShowEditor();
                        }
                        e.Handled = true;
                        return;
                    }
                    grid.View.ValidateEditor();
                    if (grid.View.ValidationError == null)
                    {
                        _viewModel.SetCurrentWastedDetailQuantity((decimal)value);
                        _viewModel.RaisePropertiesTotalsPanel();
                    }
                }
                else if (column.FieldName == "TotalQuantity")
                {
                    object value = null;
                    if (grid.View.ActiveEditor != null)
                    {
                        value = grid.View.ActiveEditor.EditValue;
                    }
                    if (value == null)
                    {
                        if (grid.View.ActiveEditor == null)
                        {
                            grid.View.ShowEditor();
                        }
                        e.Handled = true;
                        return;
                    }
                    grid.View.ValidateEditor();
                    if (grid.View.ValidationError == null)
                    {
                        // Unlike the composite branch there is no return after this; nothing else
                        // follows in the handler, so the effect is the same.
                        _viewModel.SetCurrentWastedDetailTotalQuantity((decimal)value);
                        _viewModel.RaisePropertiesTotalsPanel();
                        SelectNextValidCell(column, grid, _viewModel.CompositeWastedItemsListColumns);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the cursor to the next column that is visible, editable, reachable by Enter and
        /// allowed by CanEditField. When none remains, it posts the editor, moves the view model to
        /// the next detail and starts again at the first qualifying column. Example: with columns
        /// ItemKeyId, Quantity, TotalQuantity all qualifying, Enter on TotalQuantity posts the
        /// value, calls NextDetail and lands on ItemKeyId. The recursion goes one level at most,
        /// because the nested call passes a null column.
        /// </summary>
        private void SelectNextValidCell(DevExpress.Xpf.Grid.GridColumn column, DevExpress.Xpf.Grid.GridControl grid, ObservableCollection<RalnoRa.Framework.Column> columnList)
        {
            RalnoRa.Framework.Column nextColumn;
            if (column != null)
            {
                // A null column searches from the start of the row; a named column searches only
                // to its right.
                nextColumn = GetNextEditableColumn(grid.Name, column.FieldName, columnList);
            }
            else
            {
                nextColumn = GetNextEditableColumn(grid.Name, "", columnList);
            }
            if (nextColumn != null)
            {
                // Columns are looked up by the FieldName from the view model's column list, so
                // that list and the grid's column field names must match.
                grid.CurrentColumn = grid.Columns[nextColumn.FieldName];
                grid.View.MoveColumnTo(grid.CurrentColumn, grid.CurrentColumn.VisibleIndex, DevExpress.Xpf.Grid.HeaderPresenterType.LeftFixed, DevExpress.Xpf.Grid.HeaderPresenterType.LeftFixed);
                if (grid.View.ActiveEditor == null)
                {
                    grid.View.ShowEditor();
                }
                // UpdateLayout forces a layout pass so the editor shown on the new cell is laid
                // out at once.
                grid.UpdateLayout();
            }
            else 
            {
                // PostEditor commits the value still in the editor before the view model changes
                // the current detail, so that the last cell of the row is not lost.
                grid.View.PostEditor();
                if (grid == CompositeItemsListGrid)
                {
                    _viewModel.NextDetail();
                }
                else if (grid == CompositeItemsWastedListGrid)
                {
                    _viewModel.NextWastedDetail();
                }
                // The search restarts from the start of the row only when some column in
                // columnList qualifies there.
                if (column != null && GetNextEditableColumn(grid.Name, "", columnList) != null)
                    SelectNextValidCell(null, grid, columnList);
            }
        }
        /// <summary>
        /// Returns the first qualifying column after FieldName in the visible part of columnList,
        /// or the first qualifying visible column when FieldName is null or empty. It returns null
        /// when nothing qualifies or when FieldName is not among the visible columns. Example:
        /// visible A (editable), B (not Enter-focusable), C (editable); from A the result is C, and
        /// from C it is null.
        /// </summary>
        private RalnoRa.Framework.Column GetNextEditableColumn(string gridName, string FieldName, ObservableCollection<RalnoRa.Framework.Column> columnList)
        {
            // Hidden columns are dropped before positions are counted, so the index used below is
            // a position among visible columns only.
            var visibleColumns = columnList.Where(x => x.Visible).ToList();
 
            if (string.IsNullOrEmpty(FieldName))
            {
                foreach (var c in visibleColumns)
                {
                    if (c.Editable && c.Visible && c.EnterKeyFocusable && _viewModel.CanEditField(gridName, c.FieldName))
                    {
                        return c;
                    }
                }
                return null;
            }
 
            // The current column is matched ignoring case, so "quantity" finds the Quantity
            // column.
            var currentColumn = visibleColumns.FirstOrDefault(x => x.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase));
 
            if (currentColumn != null)
            {
                int currentPosition = visibleColumns.IndexOf(currentColumn);
                for (int i = currentPosition + 1; i < visibleColumns.Count; i++)
                {
                    if (visibleColumns[i].EnterKeyFocusable && visibleColumns[i].Editable && _viewModel.CanEditField(gridName, visibleColumns[i].FieldName))
                    {
                        return visibleColumns[i];
                    }
                }
            }
 
            return null;
        }
 
 
        /// <summary>
        /// Relays the view model's request for composite details as RequestItemCompositeInfo with
        /// this view as the sender; with no subscriber the request is dropped.
        /// </summary>
        private void _viewModelRaiseCompositeDetailsSelection(object sender, ItemCompositeInfoEventArgs e)
        {
            if (RequestItemCompositeInfo != null)
            {
                RequestItemCompositeInfo(this, e);
            }
        }
 
        /// <summary>
        /// Opening the editor whenever the current row changes lets the user type into the cell at
        /// once, without a click or F2 first.
        /// </summary>
        private void DetailsListGrid_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            if (sender is DevExpress.Xpf.Grid.GridControl)
            {
                var grid = sender as DevExpress.Xpf.Grid.GridControl;
                if (grid.View.ActiveEditor == null)
                {
                    grid.View.ShowEditor();
                }
            }
        }
 
        /// <summary>
        /// Shift+Enter appends a newline to the text editor's value; the key is not marked handled,
        /// so the editor still gets its own Shift+Enter handling.
        /// </summary>
        private void TextEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                //Cuando se presione Shift + Enter, ingresa un salto de línea en el descripción.
                (sender as DevExpress.Xpf.Editors.TextEdit).EditValue += "\n"; 
            }
        }
 
        /// <summary>
        /// Leaving the composite item field lets the view model decide whether the composite
        /// details must be reloaded for the item now entered.
        /// </summary>
        private void uiItemComposite_LostFocus(object sender, RoutedEventArgs e)
        {
            _viewModel.CheckItemCompositeDetailsReload();
        }
 
        /// <summary>
        /// Printing acts on the document currently selected in the view model, not on a row passed
        /// in by the button.
        /// </summary>
        private void uiIssuedDocumentPrint_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.PrintSelectedIssueDocument();
        }
        private void uiNeDocumentPrint_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.PrintSelectedNeDocument();
        }

        /// <summary>
        /// The hyperlink unlocks the production order through the view model.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.UnlockProductionOrder();
        }
 
        /// <summary>
        /// Hides the close panel by clearing the view model flag that the XAML is bound to.
        /// </summary>
        private void ViewInfo_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowClosePanel = false;
        }
 
        /// <summary>
        /// Validates the editor while the user is still typing in ItemKeyId, Quantity or
        /// TotalQuantity, so errors appear before the cell is left. Other columns are validated
        /// only when committed.
        /// </summary>
        private void TableView_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            if (sender is DevExpress.Xpf.Grid.TableView)
            {
                var tableView = sender as DevExpress.Xpf.Grid.TableView;
                if (e.Column.FieldName == "ItemKeyId" || e.Column.FieldName == "Quantity" || e.Column.FieldName == "TotalQuantity")
                {
                    tableView.ValidateEditor();
                }
            }
        }

        /// <summary>
        /// Fills the unbound OriginQuantity and ReferencedQuantity cells of uiNeDocList from the
        /// row's document reference. Only reads with a row index inside NeDocuments are served;
        /// everything else keeps the grid's default value.
        /// </summary>
        private void uiNeDocList_CustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            if (e.IsGetData && (e.ListSourceRowIndex >= 0) && e.ListSourceRowIndex < _viewModel.NeDocuments.Count)
            {
                var recDb = _viewModel.NeDocuments[e.ListSourceRowIndex];
                // Values appear only when a document has exactly one reference; with zero or two
                // or more references both cells stay empty, since no single reference can be
                // chosen.
                if (recDb != null && recDb.DocumentReferences != null && recDb.DocumentReferences.Count == 1)
                {
                    if (e.Column.FieldName.Equals("OriginQuantity"))
                    {
                        e.Value = recDb.DocumentReferences[0].OriginalQuantity;
                    }
                    else if (e.Column.FieldName.Equals("ReferencedQuantity"))
                    {
                        e.Value = recDb.DocumentReferences[0].Quantity;
                    }
                }
            }
        }
    }
}
