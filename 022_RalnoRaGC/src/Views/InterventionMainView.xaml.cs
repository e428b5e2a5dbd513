/*
 * Edits an intervention record through a WPF user control: header editors, a grid of service order
 * detail lines, a digital archive panel, and a docking layout whose arrangement can be saved and
 * restored. The view holds an InterventionMainViewModel, received from the constructor, the
 * ViewModel setter or a DataContext change, and forwards nearly every user action to it. Show sets
 * the DataContext first, then either starts a new entity or loads a given Intervention. On first
 * load the design-time layout is captured as default settings before any saved layout is applied.
 * The grid's column editors are configured the first time the second document tab is selected.
 * After that, key handling, cell validation and row validation drive item lookup, price choices
 * and new detail rows through the view model.
 */
using DevExpress.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    public partial class InterventionMainView : UserControl, IView<InterventionMainViewModel>
    {
        /// <summary>
        /// Set at the start of Close. It stops Close from running twice and makes
        /// TableView_ValidateRow return early while the panel is being torn down.
        /// </summary>
        bool closingView = false;

        /// <summary>
        /// Backing store for the view model that every handler calls into; most members throw a
        /// NullReferenceException if it has not been assigned.
        /// </summary>
        InterventionMainViewModel _viewModel;
        /// <summary>
        /// Editor settings for the DefaultTaxId column, created or reused in SetGridBinding; reset
        /// to null when the grid has no such column.
        /// </summary>
        ComboBoxEditSettings _taxListCombo = null;
        /// <summary>
        /// Layout snapshot taken in View_Loaded before saved settings are restored; exposed through
        /// DefaultSettings and passed to RestoreLayout as the fallback.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        /// <summary>
        /// The ViewModel CLR property below reads and writes the _viewModel field directly, not
        /// this dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(InterventionMainViewModel), typeof(InterventionMainView), new PropertyMetadata());

        /// <summary>
        /// This constructor sets no view model; one is adopted later through DataContextChanged.
        /// Loaded is not hooked, so no default layout is captured and _defaultSettings stays null.
        /// </summary>
        public InterventionMainView()
        {
            InitializeComponent();

            this.DataContextChanged += InterventionView_DataContextChanged;
            uiStatusValue.Focus();
        }

        /// <summary>
        /// Used when the view model is known up front: it embeds a DigitalArchiveView built on the
        /// view model's archive view model and hooks Loaded to capture the default layout once.
        /// </summary>
        public InterventionMainView(InterventionMainViewModel viewModel)
        {
            InitializeComponent();
            this._viewModel = viewModel;
            DigitalArquivePanel.Content = new DigitalArchiveView(_viewModel.DigitalArchiveViewModel, isMainView: true);

            Loaded += View_Loaded;
            uiStatusValue.Focus();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The layout is serialized before LoadSettings runs, so the snapshot holds the layout
            // as declared in XAML rather than a restored one; it is stored base64-encoded together
            // with the panel names and count.
            MemoryStream sLayout = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(sLayout);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(sLayout.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            // Unsubscribing makes this a one-time step, so a later Loaded event cannot overwrite
            // the defaults with an already restored layout.
            Loaded -= View_Loaded;
            // The view model is notified before the saved layout is restored.
            _viewModel.OnViewLoaded();

            this.LoadSettings(LoadSettingsMode.All);
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control, so header fields can be filled in with Enter
            // as well as Tab.
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
        }

        private void InterventionView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a different InterventionMainViewModel is adopted; a DataContext of any other
            // type leaves the current view model in place.
            if (DataContext != _viewModel && DataContext is InterventionMainViewModel)
            {
                _viewModel = (InterventionMainViewModel)DataContext;
            }
        }

        /// <summary>
        /// Hands out the ribbon element declared in XAML, typed as object.
        /// </summary>
        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        /// <summary>
        /// Explicit IView implementation returning the same instance as the typed ViewModel
        /// property.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public InterventionMainViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// DataContext is assigned before NewEntity, so bindings are already attached when the view
        /// model fills in the new entity.
        /// </summary>
        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
            _viewModel.NewEntity();
        }

        public void Close()
        {
            // A second call, for example one reached again while the parent panel closes, returns
            // immediately because the flag is already set.
            if (closingView)
            {
                return;
            }

            try
            {
                // The flag is raised before the hosting DocumentPanel is closed, so row validation
                // that fires during the close is skipped. An exception from the cast or the close
                // is swallowed, and the remaining cleanup still runs.
                closingView = true;
                ((DevExpress.Xpf.Docking.DocumentPanel)this.Parent).Closed = true;
            }

            catch (Exception)
            {
            }

            // Detached so that a DataContext change during teardown no longer replaces the view
            // model.
            DataContextChanged -= InterventionView_DataContextChanged;

            // The view model is told first; listeners to ViewClosed are notified afterwards with
            // the view id.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The event carries the view model's ViewId, so the view model must still be set
                // when Close runs.
                ViewClosedEventArgs args = new ViewClosedEventArgs(this._viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        /// <summary>
        /// Replaces the editors of known columns, each located by field name; a block is skipped
        /// when its column is missing. Called only from DocumentGroup_SelectedItemChanged, which
        /// unsubscribes itself, so the Validate handlers are attached once.
        /// </summary>
        private void SetGridBinding()
        {
            if (DetailsGrid.Columns != null)
            {
                // ItemKeyId gets a single search-glyph button that opens the item lookup. The
                // default button is disabled and the button list cleared, so only the search
                // button shows.
                GridColumn column = DetailsGrid.Columns.GetColumnByFieldName("ItemKeyId");
                if (column != null)
                {
                    ButtonInfo info = new ButtonInfo();
                    info.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
                    info.Content = Language.Translate(33867);

                    info.Click += btInfo_Click;

                    ButtonEditSettings btnEdit = new ButtonEditSettings();
                    btnEdit.AllowDefaultButton = false;
                    btnEdit.Buttons.Clear();
                    btnEdit.Buttons.Add(info);
                    column.EditSettings = btnEdit;
                }

                column = null;
                // Description gets a multiline button editor capped at 200 characters; its default
                // button opens DescriptionColumn_DefaultButtonClick, which uses the same limit.
                column = DetailsGrid.Columns.GetColumnByFieldName("Description");
                if (column != null)
                {
                    ButtonEditSettings textBox = new ButtonEditSettings();
                    textBox.AcceptsReturn = true;
                    textBox.DefaultButtonClick += DescriptionColumn_DefaultButtonClick;
                    textBox.MaxLength = 200;
                    column.EditSettings = textBox;
                }

                column = null;
                // Quantity gets a calculator editor. When the column already had text settings,
                // their mask is copied so the displayed format stays the same.
                column = DetailsGrid.Columns.GetColumnByFieldName("Quantity");
                if (column != null)
                {
                    CalcEditSettings calcEdit = new CalcEditSettings();
                    calcEdit.AcceptsReturn = true;
                    if (column.EditSettings is TextEditSettings)
                    {
                        var t = (TextEditSettings)(column.EditSettings);
                        calcEdit.MaskType = t.MaskType;
                        calcEdit.Mask = t.Mask;
                        calcEdit.MaskUseAsDisplayFormat = t.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = calcEdit;
                }

                column = null;
                // UnitPrice becomes a numeric-mask combo box; its drop-down list is filled per row
                // by RefreshRowEditSettings.
                column = DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
                if (column != null)
                {
                    string maskEdit = null;
                    DocumentCurrencyBE globalCurrency = GlobalVars.GlobalCurrency;
                    if (globalCurrency.DecimalPlaces >= 0)
                    {
                        // The number of decimal zeros comes from DecimalItemPlaces; for example, 3
                        // gives "#,###,###,###,##0.000".
                        maskEdit = string.Format("#,###,###,###,##0.{0}", new string('0', GlobalVars.GlobalCurrency.DecimalItemPlaces));
                    }
                    else
                    {
                        maskEdit = "#,###,###,###,##0.00";
                    }
                    // Position 0 places the currency symbol before the number, otherwise after it.
                    // The symbol is prefixed with a backslash so the mask treats it as a literal
                    // character; a symbol X with two decimals at position 0 yields "\X
                    // #,###,###,###,##0.00".
                    if (globalCurrency.SymbolPosition == 0)
                    {
                        maskEdit = string.Format("{1} {0}", maskEdit, "\\" + globalCurrency.Symbol);
                    }
                    else
                    {
                        maskEdit = string.Format("{0} {1}", maskEdit, "\\" + globalCurrency.Symbol);
                    }

                    ComboBoxEditSettings comboBoxEditSettings = new ComboBoxEditSettings();
                    comboBoxEditSettings.Mask = maskEdit;
                    comboBoxEditSettings.MaskType = MaskType.Numeric;
                    comboBoxEditSettings.MaskUseAsDisplayFormat = true;
                    comboBoxEditSettings.HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right;
                    column.EditSettings = comboBoxEditSettings;
                }

                column = null;
                // The tax column reuses its existing combo settings or creates new ones. It shows
                // each tax's Description and stores its Id.
                column = DetailsGrid.Columns.GetColumnByFieldName("DefaultTaxId");
                if (column != null)
                {
                    if (column.EditSettings == null)
                    {
                        _taxListCombo = new ComboBoxEditSettings();
                        column.EditSettings = _taxListCombo;
                    }
                    else
                    {
                        _taxListCombo = column.EditSettings as ComboBoxEditSettings;
                    }
                    var binding = new Binding("AvailableTaxList") { Source = _viewModel, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    _taxListCombo.DisplayMember = "Description";
                    _taxListCombo.ValueMember = "Id";
                    // The direct assignment fills the list at once; the one-way binding set next
                    // then keeps it following AvailableTaxList whenever the view model raises that
                    // property's change.
                    _taxListCombo.ItemsSource = _viewModel.AvailableTaxList;
                    BindingOperations.SetBinding(_taxListCombo, ComboBoxEditSettings.ItemsSourceProperty, binding);
                }
                else
                {
                    _taxListCombo = null;
                }

                column = null;
                // Whatever column comes last gets a delete-glyph button that removes the view
                // model's current detail; its text stays editable.
                if (DetailsGrid.Columns.Count > 0)
                {
                    column = DetailsGrid.Columns[DetailsGrid.Columns.Count - 1];
                    if (column != null)
                    {
                        ButtonInfo info = new ButtonInfo();
                        info.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Delete;
                        info.Content = "Delete";

                        info.Click += btInfo_DeleteDetail;

                        ButtonEditSettings btnEdit = new ButtonEditSettings();
                        btnEdit.AllowDefaultButton = false;
                        btnEdit.IsTextEditable = true;
                        btnEdit.Buttons.Add(info);
                        column.EditSettings = btnEdit;
                    }
                }

                // Every column, including those with no case in CellValueValidate, is routed to
                // that handler.
                foreach (GridColumn gridColumn in DetailsGrid.Columns)
                {
                    gridColumn.Validate += CellValueValidate;
                }
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the object is not an Intervention. DataContext is set
        /// before the intervention is loaded into the view model.
        /// </summary>
        public void Show(object Entity)
        {
            SetBinding();
            _viewModel.SetIntervention((Intervention)Entity);
            this.Visibility = Visibility.Visible;
        }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get
            {
                return this.uiRootGroup;
            }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                // Looks up the extra fields panel by the shared panel name inside this view's
                // layout manager.
                return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(this.uiLayoutManager, Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public bool AllowIncludeReports
        {
            get
            {
                return true;
            }
        }

        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        /// <summary>
        /// Serializes the current dock layout, base64-encodes it and passes it with the view model
        /// to the shared settings store. Any exception is swallowed, so a failed save never
        /// interrupts the caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream lMemoryStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(lMemoryStream);
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel, Convert.ToBase64String(lMemoryStream.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Applies saved layout settings according to loadMode, with the captured defaults
                // as fallback; a failure is only written to the console.
                Utils.Utils.RestoreLayout(this.uiLayoutManager, this._viewModel, loadMode, _defaultSettings);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }

        /// <summary>
        /// An empty settings id; UseViewId below also returns false.
        /// </summary>
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get
            {
                return false;
            }
        }
        private void NewInterventionType(object sender, RoutedEventArgs e)
        {
            // When DisplayText is empty but Text is not, the raw typed text is used as the new
            // type's name; otherwise the displayed text is used. When both are empty nothing
            // happens and focus stays put.
            if (string.IsNullOrEmpty(uiTypeValue.DisplayText) && !string.IsNullOrEmpty(uiTypeValue.Text))
            {
                ViewModel.NewInterventionType(uiTypeValue.Text);
                Utils.Utils.FocusNext();
            }
            else if (!string.IsNullOrEmpty(uiTypeValue.DisplayText))
            {
                ViewModel.NewInterventionType(uiTypeValue.DisplayText);
                Utils.Utils.FocusNext();
            }
        }

        private void EditInterventionType(object sender, RoutedEventArgs e)
        {
            // Opens a modal CRUD dialog for intervention types. Afterwards the view model's type
            // list is replaced by the dialog's Data in every case, and the selected description is
            // copied only when something was selected.
            GenericCrudViewModel<InterventionType> viewModel = new GenericCrudViewModel<InterventionType>(new InterventionTypePresenter());
            GenericCrudView view = new GenericCrudView(viewModel);
            view.ShowDialog();
            _viewModel.InterventionTypes = viewModel.Data;
            if (viewModel.SelectedObject != null)
            {
                _viewModel.InterventionType = viewModel.SelectedObject.Description;
            }
        }

        private void NewInterventionStatus(object sender, RoutedEventArgs e)
        {
            // Same choice between DisplayText and Text as in NewInterventionType, applied to the
            // status editor.
            if (string.IsNullOrEmpty(uiStatusValue.DisplayText) && !string.IsNullOrEmpty(uiStatusValue.Text))
            {
                ViewModel.NewInterventionStatus(uiStatusValue.Text);
                Utils.Utils.FocusNext();
            }
            else if (!string.IsNullOrEmpty(uiStatusValue.DisplayText))
            {
                ViewModel.NewInterventionStatus(uiStatusValue.DisplayText);
                Utils.Utils.FocusNext();
            }
        }
        private void EditInterventionStatus(object sender, RoutedEventArgs e)
        {
            // Same pattern as EditInterventionType, but the value copied back is the selected
            // object's Status.
            GenericCrudViewModel<InterventionStatus> viewModel = new GenericCrudViewModel<InterventionStatus>(new InterventionStatusPresenter());
            GenericCrudView view = new GenericCrudView(viewModel);
            view.ShowDialog();
            _viewModel.InterventionStatuses = viewModel.Data;
            if (viewModel.SelectedObject != null)
            {
                _viewModel.InterventionStatus = viewModel.SelectedObject.Status;
            }
        }

        private void uiTypeValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The auto-search text is copied into Text first, so NewInterventionType sees the
                // characters the user actually typed.
                if (!string.IsNullOrEmpty(uiTypeValue.AutoSearchText))
                {
                    uiTypeValue.Text = uiTypeValue.AutoSearchText;
                }
                NewInterventionType(sender, e);
            }
        }

        private void uiStatusValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Same as uiTypeValue_KeyDown, for the status editor.
                if (!string.IsNullOrEmpty(uiStatusValue.AutoSearchText))
                {
                    uiStatusValue.Text = uiStatusValue.AutoSearchText;
                }
                NewInterventionStatus(sender, e);
            }
        }

        private void RefreshRowEditSettings(object row)
        {
            // The focused row is redrawn first, whether or not the price list changes below.
            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);

            // Only a ServiceOrderDetail with an item key updates the price list; null or other row
            // types just get the refresh.
            if (DetailsGrid.Columns != null && DetailsGrid.Columns.Count > 0 && row != null && row is ServiceOrderDetail)
            {
                ServiceOrderDetail detail = (ServiceOrderDetail)row;

                if (detail.ItemKeyId != null)
                {
                    GridColumn column = DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
                    // The UnitPrice settings belong to the whole column, so the five-price list is
                    // replaced every time focus or the row's item changes.
                    if (column != null && column.Visible && column.EditSettings is ComboBoxEditSettings)
                    {
                        object comboItemSource;
                        // Tax-included documents offer RetailPrice1 to RetailPrice5; otherwise
                        // NetPrice1 to NetPrice5 are offered.
                        if (_viewModel.HasTaxIncludedPrices)
                        {
                            comboItemSource = new decimal[] { detail.Item.RetailPrice1, detail.Item.RetailPrice2, detail.Item.RetailPrice3, detail.Item.RetailPrice4, detail.Item.RetailPrice5 };
                        }
                        else
                        {
                            comboItemSource = new decimal[] { detail.Item.NetPrice1, detail.Item.NetPrice2, detail.Item.NetPrice3, detail.Item.NetPrice4, detail.Item.NetPrice5 };
                        }

                        ((ComboBoxEditSettings)column.EditSettings).ItemsSource = comboItemSource;
                    }
                }
            }
        }

        /// <summary>
        /// Open a new window to choose a single Item 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            // Lookup is ignored while document editing is disabled.
            if (!_viewModel.DocumentEditionEnabled)
            {
                return;
            }

            ItemBE selectedItem;
            // FindItem opens the item selection; nothing more happens when it returns false.
            if (_viewModel.FindItem(out selectedItem))
            {
                try
                {
                    TableView tableView = (TableView)DetailsGrid.View;
                    _viewModel.SetItem(selectedItem);
                    // The cell editor is opened if needed so the chosen key can be written into it
                    // and committed with the row.
                    if (tableView.ActiveEditor == null)
                    {
                        tableView.ShowEditor();
                    }
                    tableView.ActiveEditor.EditValue = selectedItem.KeyId;
                    RefreshRowEditSettings(DetailsGrid.SelectedItem);
                }
                catch (Exception exception)
                {
                    // Any failure while applying the item is shown as an error message instead of
                    // propagating.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), exception.Message);
                }
            }
        }

        private void btInfo_DeleteDetail(object sender, RoutedEventArgs e)
        {
            // Removes the view model's current detail, not necessarily the row whose button was
            // clicked.
            _viewModel.RemoveDetail(_viewModel.CurrentDetail);
        }

        /// <summary>
        /// Keyboard handling for the detail grid, in four branches: Ctrl+Delete removes a row,
        /// Ctrl+Enter on ItemKeyId searches with the typed text, Enter or Tab advance through
        /// editable columns and new rows, and Down with an open editor appends a new row at the
        /// end. Setting e.Handled stops the grid's own handling of the key.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool processRow = false;
            GridColumn column = (GridColumn)DetailsGrid.CurrentColumn;

            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // On the new-item row there is nothing to remove yet, so the pending edit is
                // cancelled instead.
                if (DetailsGrid.View.FocusedRowHandle == DataControlBase.NewItemRowHandle)
                {
                    DetailsGrid.View.CancelRowEdit();
                }
                else
                {
                    // The selected row is cast to ServiceOrderDetail and handed to the view model
                    // for removal.
                    ServiceOrderDetail itemToRemove = (ServiceOrderDetail)DetailsGrid.SelectedItem;
                    _viewModel.RemoveDetail(itemToRemove);
                }
            }
            else if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control && column?.FieldName == "ItemKeyId")
            {
                // The editor's current text is passed to FindItem as the search key; an empty
                // string is used when no editor is open.
                string itemKeyId = "";
                if (DetailsGrid.View.ActiveEditor != null)
                {
                    itemKeyId = (string)DetailsGrid.View.ActiveEditor.EditValue;
                }
                ItemBE selectedItem;
                if (_viewModel.FindItem(out selectedItem, itemKeyId) && DetailsGrid.View.ActiveEditor != null)
                {
                    try
                    {
                        if (_viewModel.SetItem(selectedItem))
                        {
                            // The editor and row are updated only when the current detail now
                            // carries the chosen item, compared case-insensitively; the property
                            // change is raised whenever SetItem succeeds.
                            if (_viewModel.CurrentDetail.Item.KeyId.Equals(selectedItem.KeyId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                DetailsGrid.View.ActiveEditor.EditValue = selectedItem.KeyId;
                                DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                            }
                            _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                        }
                    }
                    catch (Exception exception)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33870), exception.Message);
                        e.Handled = true;
                    }
                }
                else
                {
                    // If the lookup was cancelled or no editor is open, the key is swallowed so
                    // the grid does not move on.
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // With no cell editor open, Enter or Tab leaves the grid for the next control.
                if (DetailsGrid.View.ActiveEditor == null)
                {
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;
                }
                else
                {
                    if (column.FieldName == "ItemKeyId")
                    {
                        object itemKeyId = null;
                        if (DetailsGrid.View.ActiveEditor != null)
                        {
                            itemKeyId = DetailsGrid.View.ActiveEditor.EditValue;
                        }
                        // An empty item key opens the lookup. A typed key skips it here and is
                        // checked by CellValueValidate when the cell is committed.
                        if (itemKeyId == null || (string)itemKeyId == "")
                        {
                            ItemBE selectedItem;
                            if (_viewModel.FindItem(out selectedItem) && DetailsGrid.View.ActiveEditor != null)
                            {
                                try
                                {
                                    if (_viewModel.SetItem(selectedItem))
                                    {
                                        if (_viewModel.CurrentDetail.Item.KeyId.Equals(selectedItem.KeyId, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            DetailsGrid.View.ActiveEditor.EditValue = selectedItem.KeyId;
                                            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                                        }
                                        _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                    }
                                }
                                catch (Exception exception)
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33870), exception.Message);
                                    e.Handled = true;
                                }
                            }
                            else
                            {
                                e.Handled = true;
                            }
                        }
                        // A failed or cancelled lookup has set Handled, which makes processRow
                        // true and skips moving to the next column. A successful lookup leaves it
                        // false, so focus advances.
                        processRow = e.Handled;
                    }
                    else if (column.FieldName == "UnitPrice")
                    {
                        if (DetailsGrid.View.ActiveEditor != null)
                        {
                            // An open price popup is closed before moving on, so Enter does not
                            // stay inside the drop-down.
                            ComboBoxEdit combo = DetailsGrid.View.ActiveEditor as ComboBoxEdit;
                            if (combo != null && combo.IsPopupOpen)
                            {
                                combo.ClosePopup();
                            }
                        }
                    }
                    else if (column.FieldName == "Description" && Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        // Shift with Enter or Tab in Description skips column navigation and
                        // leaves the key to the editor, which accepts returns.
                        processRow = true;
                    }

                    if (!processRow)
                    {
                        // The view model decides which column follows; null means the current
                        // column is the last editable one.
                        Column nextColumn = _viewModel.GetNextEditableColumn(column.FieldName);
                        TableView tableView = (TableView)DetailsGrid.View;
                        if (nextColumn == null)
                        {
                            // On the last column the editor is validated first; with a validation
                            // error the key is consumed and focus stays in the cell.
                            DetailsGrid.View.ValidateEditor();
                            if (DetailsGrid.View.ActiveEditor != null && DetailsGrid.View.ActiveEditor.HasValidationError)
                            {
                                e.Handled = true;
                                return;
                            }
                            // An empty name asks for the first editable column. The row is
                            // committed, a new detail selected and editing resumes there: if the
                            // editable columns were ItemKeyId then Quantity, Enter in Quantity
                            // would open ItemKeyId on a new row.
                            nextColumn = _viewModel.GetNextEditableColumn("");
                            if (nextColumn != null)
                            {
                                if (tableView.CommitEditing())
                                {
                                    _viewModel.SelectNewDetail();
                                    DetailsGrid.CurrentColumn = DetailsGrid.Columns[nextColumn.FieldName];
                                    tableView.ShowEditor();
                                }
                                e.Handled = true;
                            }
                            else
                            {
                                // With no editable column reported, the editor is simply reopened
                                // on the current column.
                                DetailsGrid.CurrentColumn = DetailsGrid.Columns[column.FieldName];
                                tableView.ShowEditor();
                                e.Handled = true;
                            }
                        }
                        else
                        {
                            DetailsGrid.CurrentColumn = DetailsGrid.Columns[nextColumn.FieldName];
                            tableView.ShowEditor();
                            e.Handled = true;
                        }
                    }
                }
            }
            else if (e.Key == Key.Down && DetailsGrid.View.ActiveEditor != null)
            {
                TableView tableView = (TableView)DetailsGrid.View;
                // Down commits the cell first; if the commit fails, nothing else happens and the
                // grid handles the key itself.
                if (tableView.CommitEditing())
                {
                    int pos = _viewModel.DetailsList.IndexOf(_viewModel.CurrentDetail);
                    // A new detail is added only when the current one is the last in the list or
                    // not in it at all (IndexOf gives -1). Otherwise the key is left unhandled and
                    // the grid moves down normally.
                    if (pos == -1 || pos == _viewModel.DetailsList.Count - 1)
                    {
                        _viewModel.SelectNewDetail();
                        Column nextColumn = _viewModel.GetNextEditableColumn("");
                        if (nextColumn != null)
                        {
                            DetailsGrid.CurrentColumn = DetailsGrid.Columns[nextColumn.FieldName];
                        }
                        tableView.ShowEditor();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes each edited cell value into the view model and reports the setter's result as the
        /// cell's validity. Any exception, including a null value reaching ToString, is shown to
        /// the user and marks the cell invalid with the exception text.
        /// </summary>
        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                string errorMessage;
                string fieldName = e.Column.FieldName;
                switch (fieldName)
                {
                    case "ItemKeyId":
                        // An empty or null item key is accepted without touching the view model.
                        if (e.Value != null && (string)e.Value != "")
                        {
                            string code = (string)e.Value;
                            if (_viewModel.ValidateItem(code, out errorMessage))
                            {
                                // After a successful SetItem, the editor receives the view model's
                                // stored key, which may differ in letter case from the typed code.
                                // The price list for the row is then refreshed.
                                if (_viewModel.SetItem(code))
                                {
                                    _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                    _viewModel.RaisePropertyChanged("NewItemButtonLabel");
                                    if (DetailsGrid.View.ActiveEditor == null)
                                    {
                                        DetailsGrid.View.ShowEditor();
                                    }
                                    DetailsGrid.View.ActiveEditor.EditValue = _viewModel.CurrentDetail.ItemKeyId;
                                    RefreshRowEditSettings(DetailsGrid.SelectedItem);
                                    e.IsValid = true;
                                }
                                else
                                {
                                    e.IsValid = false;
                                }
                            }
                            else
                            {
                                e.ErrorContent = errorMessage;
                                e.IsValid = false;
                            }
                        }
                        break;
                    case "Quantity":
                        decimal quantity;
                        // Parsing uses the current culture on the value's string form; text that
                        // does not parse marks the cell invalid without calling the view model.
                        if (decimal.TryParse(e.Value.ToString(), out quantity))
                        {
                            e.IsValid = _viewModel.SetQuantity(quantity);
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    case "UnitPrice":
                        decimal price;
                        if (decimal.TryParse(e.Value.ToString(), out price))
                        {
                            e.IsValid = _viewModel.SetPrice(price);
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    case "Description":
                        // An empty description is rejected; any other text is stored on the
                        // current detail.
                        string itemDescription = e.Value.ToString();
                        if (!string.IsNullOrEmpty(itemDescription))
                        {
                            _viewModel.SetItemDescription(itemDescription);
                            e.IsValid = true;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    case "DefaultTaxId":
                        int taxId;
                        // A value that is not an integer leaves IsValid unchanged, so the cell is
                        // not marked invalid here.
                        if (int.TryParse(e.Value.ToString(), out taxId))
                        {
                            e.IsValid = _viewModel.SetTaxId(taxId);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The message is shown before the cell is flagged, so the user sees the error even
                // when the grid shows no tooltip.
                MessageDispatcher.Show(ex.Message);
                var currentDetail = (SalesDocumentDetail)DetailsGrid.SelectedItem;
                e.IsValid = false;
                e.ErrorContent = ex.Message;
            }
        }

        private void DescriptionColumn_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens the cell editor if needed, then offers the current text in a dialog limited to
            // 200 characters. The editor value changes only when the dialog returns true, and the
            // row is redrawn in either case.
            TableView tableView = (TableView)DetailsGrid.View;
            if (tableView.ActiveEditor == null)
            {
                tableView.ShowEditor();
            }
            TextRequestView textRequestView = new TextRequestView(Language.Translate(33868), Language.Translate(33869), (string)tableView.ActiveEditor.EditValue, 200, null);
            if (textRequestView.ShowDialog().GetValueOrDefault())
            {
                tableView.ActiveEditor.EditValue = textRequestView.Text;
            };
            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
        }

        private void InitializeEditing(object sender, EditorEventArgs e)
        {
            // On the new-item row, the item key editor raises EditValueChanged with identical old
            // and new values so its listeners run once on entry; any exception from that is
            // ignored.
            if (e.Column.FieldName == "ItemKeyId" && ((TableView)DetailsGrid.View).FocusedRowHandle == DataControlBase.NewItemRowHandle)
            {
                try
                {
                    e.Editor.RaiseEvent(new EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
                }
                catch
                {
                }
            }
            // All text is selected so typing replaces the existing value.
            e.Editor.SelectAll();
        }

        private void BeforeShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            // e.Cancel ends false for every column, so no editor is blocked here.
            Boolean cancel = false;

            if (e.Column.FieldName == "ItemKeyId")
            {
                cancel = false;
            }

            e.Cancel = cancel;
        }

        private void TableView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty detail list gets a new detail as soon as the grid receives focus, so there
            // is a row to type into.
            if (_viewModel.DetailsList.Count == 0)
            {
                _viewModel.SelectNewDetail();
            }
        }

        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            // Skipped while the view is closing, so a half-finished row cannot block the close.
            if (closingView)
            {
                return;
            }

            if (!_viewModel.ValidateDetail())
            {
                // An invalid row that was never saved (state New) is discarded by cancelling the
                // edit; an invalid existing row is kept and flagged so the user must correct it.
                if (_viewModel.CurrentDetail.State == DetailStateType.New)
                {
                    try
                    {
                        DetailsGrid.View.CancelRowEdit();
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    e.IsValid = false;
                }
            }
            else
            {
                // A valid row is marked as Edit, a fresh detail is selected, and the header
                // properties that depend on the details are refreshed.
                _viewModel.CurrentDetail.State = DetailStateType.Edit;
                _viewModel.SelectNewDetail();
                _viewModel.RaisePropertyChanged("Model");
                _viewModel.RaisePropertyChanged("IsHeaderDiscountEnable");
                _viewModel.RaisePropertyChanged("CanChangeAccount");
            }
            // Raised in both the valid and invalid cases.
            _viewModel.RaisePropertyChanged("CanChangeTaxRegion");
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // The tax editor is validated while its value is still changing, so SetTaxId runs as
            // soon as a tax is picked rather than when the cell is left.
            if (e.Column.FieldName == "DefaultTaxId")
            {
                DetailsGrid.View.ValidateEditor();
            }
        }

        private void TableView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // Fills the price list for whichever row gains focus.
            RefreshRowEditSettings(e.NewRow);
        }

        /// <summary>
        /// SetGridBinding: set the grid bind if second tab is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DocumentGroup_SelectedItemChanged(object sender, DevExpress.Xpf.Docking.Base.SelectedItemChangedEventArgs e)
        {
            // Acts only on the tab at index 1, then unsubscribes, so the grid editors are set up
            // exactly once.
            if (this.DocGroup.SelectedTabIndex == 1)
            {
                this.DocGroup.SelectedItemChanged -= DocumentGroup_SelectedItemChanged;
                SetGridBinding();
            }
        }

        private void uiEntityValue_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus is moved after a 500 delay through DelayedExecute: to the contract field when
            // it is enabled, otherwise to the equipment field.
            this.DelayedExecute(500, () =>
                {
                    if (uiEntityContractId.IsEnabled)
                    {
                        this.uiEntityContractId.Focus();
                    }
                    else
                    {
                        this.uiEquipmentValue.Focus();
                    }
                });
        }

        private void CheckEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Any change of the check box is reported to the view model, whatever its new value.
            _viewModel.OnConcludedPress();
        }

        private void uiDiscountValue_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        private void uiDocumentPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing of the selected document is handled by the view model.
            _viewModel.PrintSelectedDocument();
        }

        #region private event handlers for the hyperlinks

        private void EmployeeLinkClick(object sender, RoutedEventArgs e)
        {
            // Each hyperlink handler below only asks the view model to open the related view.
            this._viewModel.ShowEmployeeView();
        }

        private void ContractLinkClick(object sender, RoutedEventArgs e)
        {
            this._viewModel.ShowEntityContractView();
        }

        private void ServiceOrderLinkClick(object sender, RoutedEventArgs e)
        {
            this._viewModel.ShowServiceOrderView();
        }

        private void CustomerLinkClick(object sender, RoutedEventArgs e)
        {
            this._viewModel.ShowCustomerView();
        }

        private void EquipmentLinkClick(object sender, RoutedEventArgs e)
        {
            this._viewModel.ShowEquipmentView();
        }

        #endregion

        private void ViewInfo_Click(object sender, RoutedEventArgs e)
        {
            // The info click asks the view model to hide the stamp.
            _viewModel.HideStamp();
        }
    }
}
