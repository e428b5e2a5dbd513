/*
 * Runs the editing screen for an intervention. It has header combos for type and status, a grid of
 * ServiceOrderDetail lines, a digital-archive panel and a dockable layout that can be saved and
 * restored. A view model, given to the constructor or through DataContext, holds the data. The
 * view mostly turns keyboard and grid events into view-model calls. The grid's column editors are
 * built once, the first time the tab at index 1 is selected. From then on each column's Validate
 * event pushes cell values into the view model. On load, the untouched layout is captured as the
 * default before any saved layout is restored.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using RalnoRa.Entities;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Windows;
using RalnoRa.GC.Core.Presenter;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using System.IO;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Docking;
using System.Windows.Controls;
using System.Windows.Threading;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for InterventionView.xaml
    /// </summary>
    public partial class InterventionView : UserControl, IView<RalnoRa.GC.Core.ViewModel.InterventionViewModel>, IViewConfig
    {

        #region Events

        /// <summary>
        /// Raised by Close after the view model's OnViewClosed, carrying the view model's ViewId.
        /// Nothing is raised when no handler is attached.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        #endregion

        #region PrivateMembers
        /// <summary>
        /// Set by the first Close call. Later Close calls return at once, and TableView_ValidateRow
        /// skips its row checks once this is set.
        /// </summary>
        private bool closingView = false;

        /// <summary>
        /// The view model every handler talks to. It is set by the second constructor, by a
        /// DataContext change to another InterventionViewModel, or through the ViewModel property.
        /// Most members use it without a null check, so a view model must be set first.
        /// </summary>
        private RalnoRa.GC.Core.ViewModel.InterventionViewModel _viewModel;

        /// <summary>
        /// The DefaultTaxId column's combo settings, kept by SetGridBinding. Null when the grid has
        /// no such column.
        /// </summary>
        private ComboBoxEditSettings _taxListCombo;

        /// <summary>
        /// Snapshot of the layout as the XAML builds it, taken in View_Loaded before saved settings
        /// are applied. It is passed to RestoreLayout and exposed through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        #endregion Private members

        #region Dependency Properties

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(RalnoRa.GC.Core.ViewModel.InterventionViewModel), typeof(InterventionView), new PropertyMetadata(null));

        #endregion

        #region Constructor
        /// <summary>
        /// Parameterless path: the view model arrives later through DataContext and is picked up by
        /// InterventionView_DataContextChanged. No Loaded handler is attached here, so no default
        /// layout is captured and _defaultSettings stays null.
        /// </summary>
        public InterventionView()
        {
            this.InitializeComponent();

            this.DataContextChanged += InterventionView_DataContextChanged;

            this.MainRibbon.Visibility = Visibility.Collapsed;
            this.uiStatusValue.Focus();
        }
        /// <summary>
        /// Main constructor: stores the view model, builds the archive panel from its
        /// DigitalArchiveViewModel and leaves layout handling to View_Loaded. DataContext is not
        /// set here; Show or SetBinding does that.
        /// </summary>
        public InterventionView(RalnoRa.GC.Core.ViewModel.InterventionViewModel viewModel)
        {
            this.InitializeComponent();
            
            _viewModel = viewModel;
            this.DigitalArquivePanel.Content = new DigitalArchiveView(_viewModel.DigitalArchiveViewModel,true);

            Loaded += View_Loaded;
            this.uiStatusValue.Focus();
        }
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The layout is serialised before LoadSettings runs, so the defaults reflect the XAML
            // layout. In the reverse order, a user's restored layout would be stored as the
            // default.
            System.IO.MemoryStream s = new System.IO.MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(s);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(System.Convert.ToBase64String(s.ToArray()),
                                RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager),
                                RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
            // Unhooked so that capturing and restoring happen once, even if the control is loaded
            // again.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            this.LoadSettings(LoadSettingsMode.All);
        }
           

        private void InterventionView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the new DataContext is a different InterventionViewModel; null or any
            // other type keeps the current view model. The archive panel is rebuilt so it follows
            // the new view model.
            if(this.DataContext != _viewModel &&
                   this.DataContext is RalnoRa.GC.Core.ViewModel.InterventionViewModel)
            {
                _viewModel = (RalnoRa.GC.Core.ViewModel.InterventionViewModel)this.DataContext;
                this.DigitalArquivePanel.Content = new DigitalArchiveView(_viewModel.DigitalArchiveViewModel, true);
            }
        }
        #endregion Constructor

        #region IView

        public object Ribbon
        {
            get
            {
                return this.MainRibbon;
            }
        }

        /// <summary>
        /// Reads through to the view model, so a view model must already be set.
        /// </summary>
        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public GC.Core.ViewModel.InterventionViewModel ViewModel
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

        #endregion

        #region View Methods
        /// <summary>
        /// Binding comes first, so the blank entity the view model creates in NewEntity is shown
        /// through the DataContext.
        /// </summary>
        public void Show()
        {
            this.SetBinding();

            this.Visibility = Visibility.Visible;
            _viewModel.NewEntity();
        }

        /// <summary>
        /// Order: the dock panel is closed, the DataContext handler is detached, the view model is
        /// told, and only then are ViewClosed listeners notified.
        /// </summary>
        public void Close()
        {
            if (closingView) { return; }
            try
            {
                // The flag is set before the panel is touched, so re-entry while the panel closes
                // hits the guard above. If Parent is not a DocumentPanel, the cast throws and the
                // empty catch continues with the rest of the close.
                closingView = true;
                ((DevExpress.Xpf.Docking.DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception) { }

            this.DataContextChanged -= InterventionView_DataContextChanged;

            _viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }
        /// <summary>
        /// Replaces the editors of known detail columns, found by field name; a name missing from
        /// the grid is skipped. It runs only once, from DocumentGroup_SelectedItemChanged, so the
        /// Validate handlers added at the end are attached once.
        /// </summary>
        private void SetGridBinding()
        {

            if (this.DetailsGrid.Columns != null)
            {
                GridColumn column;

                // ItemKeyId gets a single search button, with the default button turned off, that
                // runs the item lookup in btInfo_Click.
                column = this.DetailsGrid.Columns.GetColumnByFieldName("ItemKeyId");
                if (column != null)
                {
                     ButtonInfo btInfo = new ButtonInfo();
                    
                    btInfo.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
                    btInfo.Content = Language.Translate(33867);
                    btInfo.Click += btInfo_Click;

                    ButtonEditSettings buttonEdit = new ButtonEditSettings()
                    {
                        AllowDefaultButton = false
                    };

                    buttonEdit.Buttons.Clear();
                    buttonEdit.Buttons.Add(btInfo);

                    column.EditSettings = buttonEdit;
                }
                column = null;
                column = this.DetailsGrid.Columns.GetColumnByFieldName("Description");
                if (column != null)
                {
                    // Description accepts Return, so the Shift+Enter that TableView_PreviewKeyDown
                    // leaves alone can add a line. The default button opens the text dialog in
                    // DescriptionColumn_DefaultButtonClick, whose limit of 200 matches MaxLength.
                    ButtonEditSettings buttonEdit = new ButtonEditSettings()
                    {
                        AcceptsReturn = true
                    };
                    buttonEdit.DefaultButtonClick += DescriptionColumn_DefaultButtonClick;
                    buttonEdit.MaxLength = 200;

                    column.EditSettings = buttonEdit;
                }

                column = null;

                column = this.DetailsGrid.Columns.GetColumnByFieldName("Quantity");
                if (column != null)
                {
                    DevExpress.Xpf.Editors.Settings.CalcEditSettings calcEdit = new DevExpress.Xpf.Editors.Settings.CalcEditSettings()
                    {
                        AcceptsReturn = true
                    };
                    // The calculator editor copies the existing text editor's mask settings, so
                    // the configured number format is kept. If the current editor is not a
                    // TextEditSettings, the calculator keeps its own defaults.
                    if (column.EditSettings is TextEditSettings)
                    {
                        TextEditSettings textBox = (TextEditSettings)column.EditSettings;
                        calcEdit.MaskType = textBox.MaskType;
                        calcEdit.Mask = textBox.Mask;
                        calcEdit.MaskUseAsDisplayFormat = textBox.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = calcEdit;
                }

                column = null;
                
                column = this.DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
                if (column != null)
                {
                    string format = null;
                    DocumentCurrencyBE currency = RalnoRa.Utils.GlobalVars.GlobalCurrency;
                    // The price mask comes from the global currency. When DecimalPlaces is zero or
                    // more, the fraction gets DecimalItemPlaces zeros, e.g. 3 gives
                    // "#,###,###,###,##0.000"; otherwise two decimals are used.
                    if (currency.DecimalPlaces >= 0)
                    {
                        format = string.Format("#,###,###,###,##0.{0}", new string('0', RalnoRa.Utils.GlobalVars.GlobalCurrency.DecimalItemPlaces));
                    }
                    else
                    {
                        format = "#,###,###,###,##0.00";
                    }

                    // SymbolPosition 0 puts the symbol first and any other value puts it last.
                    // E.g. "$" with two decimals gives "\$ #,###,###,###,##0.00". The backslash
                    // makes the mask read the symbol's first character literally.
                    if (currency.SymbolPosition == 0)
                    {
                        format = string.Format("{1} {0}", format, "\\" + currency.Symbol);
                    }
                    else
                    {
                        format = string.Format("{0} {1}", format, "\\" + currency.Symbol);
                    }

                    // A combo, so RefreshRowEditSettings can fill its dropdown with the item's
                    // five prices. The numeric mask also serves as the display format.
                    ComboBoxEditSettings newPriceEdit = new ComboBoxEditSettings()
                    {
                        Mask = format,
                        MaskType = MaskType.Numeric,
                        MaskUseAsDisplayFormat = true,
                        HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Right
                    };

                    column.EditSettings = newPriceEdit;
                }
                column = null;

                column = this.DetailsGrid.Columns.GetColumnByFieldName("DefaultTaxId");
                if (column != null)
                {
                    // An editor already set on the column is reused; a column with no editor gets
                    // a new combo.
                    if (column.EditSettings == null)
                    {
                        _taxListCombo = new ComboBoxEditSettings();
                        column.EditSettings = _taxListCombo;
                    }
                    else
                    {
                        _taxListCombo = column.EditSettings as ComboBoxEditSettings;
                    }

                    var _itemsSourceBinding = new System.Windows.Data.Binding("AvailableTaxList")
                    {
                        Source = _viewModel,
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    };

                    // The cell stores the tax Id and shows its Description, which is why
                    // CellValueValidate parses DefaultTaxId as an int.
                    _taxListCombo.DisplayMember = "Description";
                    _taxListCombo.ValueMember = "Id";
                    // The direct assignment fills the list at once. The OneWay binding set next
                    // replaces that local value and keeps the combo in step with AvailableTaxList
                    // whenever the view model reports a change to it.
                    _taxListCombo.ItemsSource = _viewModel.AvailableTaxList;
                    System.Windows.Data.BindingOperations.SetBinding(_taxListCombo, ComboBoxEditSettings.ItemsSourceProperty, _itemsSourceBinding);
                }
                else
                {
                    _taxListCombo = null;
                }
                column = null;

                // Whatever column is last gets a delete button. If that column is one of those
                // configured above, this replaces its editor. IsTextEditable stays true, so the
                // cell text can still be edited.
                if (this.DetailsGrid.Columns.Count > 0)
                {
                    column = this.DetailsGrid.Columns[this.DetailsGrid.Columns.Count - 1];
                    if (column != null)
                    {
                        ButtonInfo btInfo = new ButtonInfo();

                        btInfo.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel; ;
                        btInfo.Content = Language.Translate(37409);
                        btInfo.Click += btInfo_DeleteDetail;

                        ButtonEditSettings buttonEdit = new ButtonEditSettings()
                        {
                            AllowDefaultButton = false,
                            IsTextEditable = true
                        };

                        buttonEdit.Buttons.Add(btInfo);

                        column.EditSettings = buttonEdit;
                    }
                }

                // Every column, configured or not, sends validation through CellValueValidate.
                foreach (GridColumn _column in this.DetailsGrid.Columns)
                {
                    _column.Validate += CellValueValidate;
                }
            }
        }

        /// <summary>
        /// Opens an existing intervention. Entity must be an Intervention, or the cast throws
        /// before the view becomes visible.
        /// </summary>
        public void Show(object Entity)
        {
            this.SetBinding();

            _viewModel.SetIntervention((Intervention)(Entity));
            this.Visibility = Visibility.Visible;
        }

        #region IViewConfig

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

        public object ExtraFieldsPanel
        {
            get
            {
                // Looked up by name in the layout manager on every read.
                return DockLayoutManagerExtension.GetItem(this.uiLayoutManager, Utils.Utils.ExtraFieldsPanelName);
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
            get
            {
                return this.uiLayoutManager;
            }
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
        /// Serialises the current layout to Base64 and hands it to SaveViewSettings. Any failure is
        /// swallowed, and nothing is shown to the user.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                System.IO.MemoryStream s = new System.IO.MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(s);
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, _viewModel, System.Convert.ToBase64String(s.ToArray()), false, null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Restores the layout against the defaults captured in View_Loaded. Errors are only
        /// written to the console.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(this.uiLayoutManager, _viewModel, loadMode, _defaultSettings, false, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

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

        #endregion
        
        #region NewType
        /// <summary>
        /// An empty DisplayText with filled Text means the typed text matched no existing type, so
        /// the raw text becomes the new type. Otherwise the matched item's display text is used.
        /// With both empty, nothing happens and focus stays put.
        /// </summary>
        private void NewInterventionType(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.uiTypeValue.DisplayText) && !string.IsNullOrEmpty(this.uiTypeValue.Text))
            {
                this.ViewModel.NewInterventionType(this.uiTypeValue.Text);
                Utils.Utils.FocusNext();
            }
            else
            {
                if (!string.IsNullOrEmpty(this.uiTypeValue.DisplayText))
                {
                    this.ViewModel.NewInterventionType(this.uiTypeValue.DisplayText);
                    Utils.Utils.FocusNext();
                }
            }
        }
        /// <summary>
        /// Opens the generic CRUD dialog modally. Afterwards the type list is replaced with the
        /// dialog's data, and a row selected there sets the current type to its Description. The
        /// local _viewModel hides the field, which is reached through this._viewModel.
        /// </summary>
        private void EditInterventionType(object sender, RoutedEventArgs e)
        {
            GenericCrudViewModel<InterventionType> _viewModel = new GenericCrudViewModel<InterventionType>(new InterventionTypePresenter());
            GenericCrudView view = new GenericCrudView(_viewModel);
            view.ShowDialog();
            this._viewModel.InterventionTypes = _viewModel.Data;
            if (_viewModel.SelectedObject != null)
            {
                this._viewModel.InterventionType = _viewModel.SelectedObject.Description;
            }
        }
        #endregion

        #region NewStatus
        /// <summary>
        /// Same rule as NewInterventionType, applied to the status combo.
        /// </summary>
        private void NewInterventionStatus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.uiStatusValue.DisplayText) && !string.IsNullOrEmpty(this.uiStatusValue.Text))
            {
                this.ViewModel.NewInterventionStatus(this.uiStatusValue.Text);
                Utils.Utils.FocusNext();
            }
            else
            {
                if (!string.IsNullOrEmpty(this.uiStatusValue.DisplayText))
                {
                    this.ViewModel.NewInterventionStatus(this.uiStatusValue.DisplayText);
                    Utils.Utils.FocusNext();
                }
            }
        }
        /// <summary>
        /// Same flow as EditInterventionType, except the selected row's Status value is copied.
        /// </summary>
        private void EditInterventionStatus(object sender, RoutedEventArgs e)
        {
            GenericCrudViewModel<InterventionStatus> _viewModel = new GenericCrudViewModel<InterventionStatus>(new InterventionStatusPresenter());
            GenericCrudView view = new GenericCrudView(_viewModel);
            view.ShowDialog();
            this._viewModel.InterventionStatuses = _viewModel.Data;
            if (_viewModel.SelectedObject != null)
            {
                this._viewModel.InterventionStatus = _viewModel.SelectedObject.Status;
            }
        }
        #endregion
        /// <summary>
        /// On Enter, an autocomplete suggestion is copied into Text first, so NewInterventionType
        /// sees the completed text instead of the partial input.
        /// </summary>
        private void uiTypeValue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {

                if (!string.IsNullOrEmpty(this.uiTypeValue.AutoSearchText))
                {
                    this.uiTypeValue.Text = this.uiTypeValue.AutoSearchText;
                }
                this.NewInterventionType(sender, e);
            }
        }
        /// <summary>
        /// Same as uiTypeValue_KeyDown, for the status combo.
        /// </summary>
        private void uiStatusValue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (!string.IsNullOrEmpty(this.uiStatusValue.AutoSearchText))
                {
                    this.uiStatusValue.Text = this.uiStatusValue.AutoSearchText;
                }
                this.NewInterventionStatus(sender, e);
            }
        }
        /// <summary>
        /// Refreshes the focused row. Then, for a ServiceOrderDetail with an item key, it loads
        /// that item's five prices into the UnitPrice dropdown: RetailPrice1 to 5 when prices
        /// include tax, otherwise NetPrice1 to 5. Nothing changes if the column is hidden or is not
        /// a combo.
        /// </summary>
        private void RefreshRowEditSettings(object row)
        {
            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
            if (this.DetailsGrid.Columns != null && this.DetailsGrid.Columns.Count > 0 && row != null)
            {
                if (row is ServiceOrderDetail)
                {
                    ServiceOrderDetail st = (ServiceOrderDetail)row; 
                    if(st.ItemKeyId != null)
                    {
                        GridColumn column = this.DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
                        if (column != null && column.Visible && column.EditSettings is ComboBoxEditSettings)
                        {
                            object unitPrices;
                            if (_viewModel.HasTaxIncludedPrices)
                            {
                                unitPrices = new decimal[] { st.Item.RetailPrice1, st.Item.RetailPrice2, st.Item.RetailPrice3, st.Item.RetailPrice4, st.Item.RetailPrice5 };
                            }
                            else
                            {
                                unitPrices = new decimal[] { st.Item.NetPrice1, st.Item.NetPrice2, st.Item.NetPrice3, st.Item.NetPrice4, st.Item.NetPrice5 };
                            }
                            ((ComboBoxEditSettings)column.EditSettings).ItemsSource = unitPrices;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Search button of ItemKeyId; it does nothing while document editing is disabled. The
        /// found item's KeyId goes into the cell editor, which is opened first if needed, rather
        /// than straight onto the detail. Exceptions are shown as an error message.
        /// </summary>
        void btInfo_Click(object sender, RoutedEventArgs e)
        {
            if (!this._viewModel.DocumentEditionEnabled)
            {
                return;
            }
            RalnoRa.Entities.ItemBE itemEntity;
            if (this._viewModel.FindItem(out itemEntity))
            {
                try
                {
                    TableView m_detailView = DetailsGrid.View as TableView;
              
                    if (m_detailView.ActiveEditor == null)
                    {
                        m_detailView.ShowEditor();
                    }
                    m_detailView.ActiveEditor.EditValue = itemEntity.KeyId;
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33860), ex.Message);
                }
            }
        }

        /// <summary>
        /// Removes whatever the view model holds as CurrentDetail when the button is clicked.
        /// </summary>
        void btInfo_DeleteDetail(object sender, RoutedEventArgs e)
        {
            this._viewModel.RemoveDetail(this._viewModel.CurrentDetail);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Keyboard handling for the details grid. Ctrl+Delete deletes a row. Ctrl+Enter on
        /// ItemKeyId searches with the typed text. Enter and Tab move to the next editable column,
        /// wrapping to a new row at the end. Down from the last row starts a new one. Setting
        /// e.Handled stops the grid's own handling of the key.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool processed = false;
            GridColumn column = (GridColumn)DetailsGrid.CurrentColumn;
                
            if (e.Key == System.Windows.Input.Key.Delete && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                // The new-item row has no saved detail yet, so its pending edit is discarded
                // instead of removed.
                if (DetailsGrid.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    DetailsGrid.View.CancelRowEdit();
                    return;
                }
                RalnoRa.Entities.ServiceOrderDetail detail = (RalnoRa.Entities.ServiceOrderDetail)DetailsGrid.SelectedItem;
                this._viewModel.RemoveDetail(detail);
            }
            else if(e.Key == System.Windows.Input.Key.Return && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control
                     && column?.FieldName == "ItemKeyId")
            {
                // The typed text is the search term. With no active editor the search starts
                // empty, and the editor check below then sends control to the branch that swallows
                // the key.
                string val = "";
                if (DetailsGrid.View.ActiveEditor != null)
                {
                    val = (string)DetailsGrid.View.ActiveEditor.EditValue;
                }
                ItemBE itemEntity;
                if (this._viewModel.FindItem(out itemEntity, val) && this.DetailsGrid.View.ActiveEditor != null)
                {
                    try
                    {
                        if (this._viewModel.SetItem(itemEntity))
                        {
                            // The key is written back only if the view model actually placed the
                            // found item on the current detail; the comparison ignores case.
                            if (this._viewModel.CurrentDetail.Item.KeyId.Equals(itemEntity.KeyId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                DetailsGrid.View.ActiveEditor.EditValue = itemEntity.KeyId;
                                DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                            }
                            this._viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                        }
                    }
                    catch (Exception ex)
                    {
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33870), ex.Message);
                        e.Handled = true;
                    }
                }
                else
                {
                    // A cancelled or failed lookup swallows the key, so the grid does not act on
                    // it.
                    e.Handled = true;
                        return;
                }
            }
            else if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Tab)
            {
                    

                // With no cell editor open, Enter and Tab leave the grid for the next control.
                if (this.DetailsGrid.View.ActiveEditor == null)
                {
                    this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                    e.Handled = true;
                    return;
                }
                    
                if (column.FieldName == "ItemKeyId")
                {
                    object val = null;
                    if (DetailsGrid.View.ActiveEditor != null)
                    {
                        val = DetailsGrid.View.ActiveEditor.EditValue;
                    }

                    // An empty ItemKeyId cell opens the lookup with no search text. A filled cell
                    // is left to CellValueValidate.
                    if (val == null || (string)val == "")
                    {
                        ItemBE itemEntity;
                        if (this._viewModel.FindItem(out itemEntity, "") && this.DetailsGrid.View.ActiveEditor != null)
                        {
                            try
                            {
                                if (this._viewModel.SetItem(itemEntity))
                                {
                                    if (this._viewModel.CurrentDetail.Item.KeyId.Equals(itemEntity.KeyId, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        DetailsGrid.View.ActiveEditor.EditValue = itemEntity.KeyId;
                                        DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                                    }
                                    this._viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                }
                            }
                            catch (Exception ex)
                            {
                                RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33870), ex.Message);
                                e.Handled = true;
                            }
                        }
                        else
                        {
                            // Nothing picked: the key is swallowed and the cursor stays in the
                            // item cell.
                            e.Handled = true;
                        }
                    }
                    // A handled key stops the navigation below. After a successful lookup Handled
                    // is still false, so focus moves on to the next column.
                    processed = e.Handled;
                }
                else if (column.FieldName == "UnitPrice")
                {
                    if (DetailsGrid.View.ActiveEditor != null)
                    {
                        ComboBoxEdit cb = DetailsGrid.View.ActiveEditor as ComboBoxEdit;
                        // An open price dropdown is closed, so the same Enter press also goes on
                        // to the navigation below.
                        if (cb != null && cb.IsPopupOpen)
                        {
                            cb.ClosePopup();
                        }
                    }
                }
                else if (column.FieldName == "Description")
                {
                    // Shift+Enter or Shift+Tab in Description is left to the editor, which accepts
                    // Return, so a line can be added instead of moving on.
                    if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
                    {
                        processed = true;
                    }
                }
                if (!processed)
                {
                    // The view model decides the next editable column after the current one; null
                    // means the current column is the last.
                    Framework.Column next = this._viewModel.GetNextEditableColumn(column.FieldName);

                    TableView tw = (TableView)DetailsGrid.View;
                    if (next == null)
                    {
                        // At the end of a row the cell is validated first; an error keeps the
                        // cursor where it is.
                        DetailsGrid.View.ValidateEditor();
                        if (DetailsGrid.View.ActiveEditor != null && DetailsGrid.View.ActiveEditor.HasValidationError)
                        {
                            e.Handled = true;
                            return;
                        }

                        // With an empty name, this gives the first editable column, where a new
                        // row starts. The new detail is selected only if the pending edit commits;
                        // the key is handled either way.
                        next = this._viewModel.GetNextEditableColumn("");

                        if (next != null)
                        {
                            if (tw.CommitEditing())
                            {
                                DetailsGrid.CurrentColumn = DetailsGrid.Columns[next.FieldName];
                                this._viewModel.SelectNewDetail();
                                tw.ShowEditor();
                            }

                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            // No editable column at all, so the editor is reopened in the same
                            // cell.
                            DetailsGrid.CurrentColumn = DetailsGrid.Columns[column.FieldName];
                            tw.ShowEditor();
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        DetailsGrid.CurrentColumn = DetailsGrid.Columns[next.FieldName];
                        tw.ShowEditor();
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (e.Key == System.Windows.Input.Key.Down && this.DetailsGrid.View.ActiveEditor != null)
            {
                // Down commits the edit. From the last detail, or when the current detail is not
                // yet in the list, a new detail starts at the first editable column. E.g. with 3
                // details, index 2 (Count - 1) opens a new row, while from index 1 the grid
                // handles Down itself.
                TableView tv2 = (TableView)DetailsGrid.View;
                if (tv2.CommitEditing())
                {
                    int index = this._viewModel.DetailsList.IndexOf(this._viewModel.CurrentDetail);
                    if (index == -1 || index == this._viewModel.DetailsList.Count - 1)
                    {
                        this._viewModel.SelectNewDetail();
                        Framework.Column next = this._viewModel.GetNextEditableColumn("");
                        if (next != null)
                        {
                            DetailsGrid.CurrentColumn = DetailsGrid.Columns[next.FieldName];

                        }
                        tv2.ShowEditor();
                        e.Handled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Pushes each edited cell into the view model by field name and sets IsValid from its
        /// answer. An exception in any step shows a message and marks the cell invalid with that
        /// message as ErrorContent. Fields not listed keep the grid's default validity.
        /// </summary>
        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                string _errorText;
                decimal quantity, newPrice;
                int taxId;

                switch (e.Column.FieldName)
                {
                    case "ItemKeyId":
                        // An empty item key is accepted as it is, without touching the detail.
                        if (e.Value != null && (string)e.Value != "") //optional velue
                        {
                            string code = (string)e.Value;
                            if (this._viewModel.ValidateItem(code, out _errorText))
                            {
                                // Once the item is set, the editor receives the key stored on the
                                // detail, the price dropdown is reloaded for the item, and totals
                                // are recalculated.
                                if (this._viewModel.SetItem(code))
                                {
                                    this._viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                    this._viewModel.RaisePropertyChanged("NewItemButtonLabel");
                                    if (DetailsGrid.View.ActiveEditor == null)
                                    {
                                        DetailsGrid.View.ShowEditor();
                                    }
                                    DetailsGrid.View.ActiveEditor.EditValue = this._viewModel.CurrentDetail.ItemKeyId;
                                    this.RefreshRowEditSettings(DetailsGrid.SelectedItem);


                                    this._viewModel.CalculatePriceTotalComponents();

                                    e.IsValid = true;
                                }
                                else
                                {
                                    e.IsValid = false;
                                }
                            }
                            else
                            {
                                e.ErrorContent = _errorText;
                                e.IsValid = false;
                            }
                        }
                        break;
                    case "Quantity":
                        // Parsing uses the current culture. A null value throws in ToString and
                        // ends in the catch block, which marks the cell invalid.
                        if (decimal.TryParse(e.Value.ToString(), out quantity))//e.Value is a number
                        {
                            // IsValid follows SetQuantity, but totals are recalculated even when
                            // it returns false.
                            e.IsValid = this._viewModel.SetQuantity(quantity);
                            this._viewModel.CalculatePriceTotalComponents();
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    case "UnitPrice":
                        if (decimal.TryParse(e.Value.ToString(), out newPrice))//e.Value is a number
                        {
                            e.IsValid = this._viewModel.SetPrice(newPrice);
                            this._viewModel.CalculatePriceTotalComponents();
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    case "Description":
                        // A non-empty description is stored; an empty one is rejected.
                        string def = e.Value.ToString();
                        if (!string.IsNullOrEmpty(def))
                        {
                            this._viewModel.SetItemDescription(def);
                            e.IsValid = true;
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    case "DefaultTaxId":
                        // The combo holds the tax Id. If it does not parse, IsValid is left as it
                        // was.
                        if (int.TryParse((e.Value).ToString(), out taxId))
                        {
                            e.IsValid = this._viewModel.SetTaxId(taxId);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Framework.MessageDispatcher.Show(ex.Message);

                RalnoRa.Entities.SalesDocumentDetail detail = (RalnoRa.Entities.SalesDocumentDetail)DetailsGrid.SelectedItem;
                e.IsValid = false;
                e.ErrorContent = ex.Message;
            }
        }
        /// <summary>
        /// Edits Description in a dialog seeded with the current cell text and limited to 200
        /// characters, matching the column's MaxLength. The result goes into the cell editor only
        /// when the dialog returns true.
        /// </summary>
        private void DescriptionColumn_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            TableView tv = (TableView)DetailsGrid.View;
            if (tv.ActiveEditor == null)
            {
                tv.ShowEditor();
            }

            TextRequestView textrequest = new TextRequestView(Language.Translate(33868), Language.Translate(33869), (string)tv.ActiveEditor.EditValue, 200);
            if (textrequest.ShowDialog() == true)
            {
                tv.ActiveEditor.EditValue = textrequest.Text;
            }

            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
        }
        /// <summary>
        /// On the new-item row, the ItemKeyId editor raises EditValueChanged with its current value
        /// as both old and new, so that event's handlers run when editing starts; any exception
        /// there is ignored. Text is then selected in every column, so typing replaces it.
        /// </summary>
        private void InitializeEditing(object sender, EditorEventArgs e)
        {
            if (e.Column.FieldName == "ItemKeyId" && ((TableView)DetailsGrid.View).FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                try
                {
                    e.Editor.RaiseEvent(new DevExpress.Xpf.Editors.EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
                }
                catch
                {
                }
            }
            e.Editor.SelectAll();
        }

        /// <summary>
        /// Every path leaves cancel false, so editors open for all columns.
        /// </summary>
        private void BeforeShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            bool cancel = false;
            
            if (e.Column.FieldName == "ItemKeyId")
            {
                cancel = false;
            }

            e.Cancel = cancel;
        }
        /// <summary>
        /// Ensures a detail exists when the grid gets focus, so an empty document has a row to type
        /// into.
        /// </summary>
        private void TableView_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (_viewModel.DetailsList.Count == 0)
            {
                _viewModel.SelectNewDetail();
            }
        }

        /// <summary>
        /// Skipped while closing. A failed check discards a new row's edit but keeps an existing
        /// row focused with an error. A passing row is marked Changed whatever its earlier state, a
        /// new detail is prepared, and header properties that depend on the lines are refreshed.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if(closingView) { return; }

            if (_viewModel.ValidateDetail() == false)
            {
                if (_viewModel.CurrentDetail.State == DetailStateType.New)
                {
                    try
                    {
                        DetailsGrid.View.CancelRowEdit();
                    }
                    catch (Exception) { }
                }
                else
                {
                    e.IsValid = false;
                }
            }
            else
            {
                _viewModel.CurrentDetail.State = DetailStateType.Changed;
                this._viewModel.SelectNewDetail();
                this._viewModel.RaisePropertyChanged("Model");
                this._viewModel.RaisePropertyChanged("IsHeaderDiscountEnable");
                this._viewModel.RaisePropertyChanged("CanChangeAccount");
            }
            this._viewModel.RaisePropertyChanged("CanChangeTaxRegion");
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // Validates on every tax combo change, so the chosen Id reaches SetTaxId without
            // leaving the cell.
            if (e.Column.FieldName == "DefaultTaxId")
            {
                DetailsGrid.View.ValidateEditor();
            }
        }
        
        /// <summary>
        /// Each change of focused row reloads the price choices for the new row.
        /// </summary>
        private void TableView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            this.RefreshRowEditSettings(e.NewRow);
        }
        #endregion
        /// <summary>
        /// Column editors are set up the first time the tab at index 1 is selected. Unhooking the
        /// handler keeps SetGridBinding from running again and attaching a second set of Validate
        /// handlers.
        /// </summary>
        private void DocumentGroup_SelectedItemChanged(object sender, DevExpress.Xpf.Docking.Base.SelectedItemChangedEventArgs e)
        {
            if (DocGroup.SelectedTabIndex == 1)
            {
                DocGroup.SelectedItemChanged -= DocumentGroup_SelectedItemChanged;
                this.SetGridBinding();
            }
        }

        /// <summary>
        /// Called on every value change of the check box, checked or unchecked.
        /// </summary>
        private void CheckEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this._viewModel.OnConcludedPress();
        }
    }
}
