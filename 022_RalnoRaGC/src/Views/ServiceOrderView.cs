/*
 * Hosts the editing screen for a service order. It forwards user actions to a
 * ServiceOrderViewModel and answers the view model's requests with modal dialogs. The constructor
 * wires view-model events to handlers that open dialogs for status-change reasons, mail
 * recipients, label printing and intervention edits. ViewLoaded captures the designed layout as
 * defaults, restores saved settings and then configures the details grid editors. In the grid,
 * cell validation pushes each typed value into the view model, and row validation commits or
 * discards the current detail. Return, Tab and Down move between editable columns and start a new
 * detail after the last one, while Close notifies the view model and raises ViewClosed at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.Entities;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.IO;
using DevExpress.Xpf.Grid;
using RalnoRa.Exceptions;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ServiceOrderView.xaml
    /// </summary>
    public partial class ServiceOrderView : UserControl, IView<ServiceOrderViewModel>
    {
        #region | Fields |
        /// <summary>
        /// Set once in the constructor; every handler reads and writes through it, and the
        /// finalizer uses it to detach handlers.
        /// </summary>
        private ServiceOrderViewModel _viewModel;
        /// <summary>
        /// Layout captured in ViewLoaded before saved settings are applied; LoadSettings passes it
        /// to RestoreLayout and DefaultSettings exposes it. It stays null until the view has
        /// loaded.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        private bool _flagControlFocusNext = true;
        /// <summary>
        /// Set by Close before anything is torn down and never cleared; it stops a second Close and
        /// makes TableView_ValidateRow skip validation while the view is closing.
        /// </summary>
        private bool closingView;
        /// <summary>
        /// Edit settings of the DefaultTaxId column, whose items source is bound to the view
        /// model's AvailableTaxList; null when the grid layout has no such column.
        /// </summary>
        private ComboBoxEditSettings _taxListCombo;
        #endregion

        #region | Constructors |
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceOrderView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public ServiceOrderView(ServiceOrderViewModel viewModel)
        {
            InitializeComponent();

            //Populating View Model
            _viewModel = viewModel;

            // Each view-model request that needs UI, such as a dialog or a grid refresh, arrives
            // as an event and is answered by a handler here; the finalizer removes this same set
            // of handlers.
            _viewModel.RequestStatusChangeReason += new EventHandler<StatusChangeEventArgs>(_viewModel_RequestStatusChangeReason);
            _viewModel.RequestMailSelection += new EventHandler<RequestMailSelectionEventArgs>(_viewModel_RequestMailSelection);
            _viewModel.UpdateCurrentDetail += new EventHandler(_viewModel_UpdateCurrentDetail);
            _viewModel.RefreshIsDocumentCanceled += new EventHandler(_viewModel_RefreshIsDocumentCanceled);
            _viewModel.RequestPrintLabels += new EventHandler(_viewModel_RequestPrintLabels);
            _viewModel.UpdateSourceBindings += new EventHandler(_viewModel_UpdateSourceBindings);
            AccessoriesView.RefreshAccessories += new EventHandler(AccessoriesView_RefreshAccessories);
            // Embeds a digital archive panel built on the view model's own
            // DigitalArchiveViewModel, with complementary data loaded and the panel label hidden.
            DigitalArquivePanel.Content = new DigitalArchiveView(_viewModel.DigitalArchiveViewModel, loadComplementaryData: true, showPanelLabel: false);

            _viewModel.InterventionEditRequest += viewModel_InterventionEditRequest;

            // The bold label marks the employee code as required when the service order
            // configuration makes it obligatory.
            if (_viewModel.ServiceOrderConfig.IsEmployeeFillObligatory)
            {
                LabelEmployeeCode.FontWeight = FontWeights.Bold;
            }
            // SetBinding and both Show overloads assign the same view model again, so the data
            // context is never changed to anything else.
            DataContext = _viewModel;

            // Layout capture and grid setup run in ViewLoaded, which removes itself so they happen
            // only once.
            Loaded += new RoutedEventHandler(ViewLoaded);
        }

        /// <summary>
        /// Detaches the same eight handlers the constructor attached; removing a new delegate works
        /// because delegates compare equal by target and method. Any exception is swallowed.
        /// </summary>
        ~ServiceOrderView()
        {
            try
            {
                _viewModel.RequestStatusChangeReason -= new EventHandler<StatusChangeEventArgs>(_viewModel_RequestStatusChangeReason);
                _viewModel.RequestMailSelection -= new EventHandler<RequestMailSelectionEventArgs>(_viewModel_RequestMailSelection);
                _viewModel.UpdateCurrentDetail -= new EventHandler(_viewModel_UpdateCurrentDetail);
                _viewModel.RefreshIsDocumentCanceled -= new EventHandler(_viewModel_RefreshIsDocumentCanceled);
                _viewModel.RequestPrintLabels -= new EventHandler(_viewModel_RequestPrintLabels);
                _viewModel.UpdateSourceBindings -= new EventHandler(_viewModel_UpdateSourceBindings);
                _viewModel.InterventionEditRequest -= viewModel_InterventionEditRequest;
                AccessoriesView.RefreshAccessories -= new EventHandler(AccessoriesView_RefreshAccessories);
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Applies the same commit-or-discard rule as TableView_ValidateRow when the view model
        /// asks for it. An invalid new detail has its grid row edit cancelled, with errors ignored.
        /// An invalid existing detail is left as it is, and a valid detail is marked Edit before a
        /// fresh detail is selected.
        /// </summary>
        private void _viewModel_UpdateSourceBindings(object sender, EventArgs e)
        {
            if (!_viewModel.ValidateDetail())
            {
                if (_viewModel.CurrentDetail.State == DetailStateType.New)
                {
                    try
                    {
                        DetailsGrid.View.CancelRowEdit();
                    }
                    catch (Exception) { }
                }
            }
            else
            {
                _viewModel.CurrentDetail.State = DetailStateType.Edit;
                _viewModel.SelectNewDetail();
            }
        }

        /// <summary>
        /// Copies the view model's current detail values into the grid editor for the focused
        /// column, opening the editor first when none is active. ItemKeyId and Quantity get their
        /// values written, while VolumeCount only has its editor opened. The focused row is redrawn
        /// in every case, including when no column is current.
        /// </summary>
        private void _viewModel_UpdateCurrentDetail(object sender, EventArgs e)
        {
            TableView detailsView = (TableView)DetailsGrid.View;

            if (DetailsGrid.CurrentColumn != null)
            {
                if (DetailsGrid.CurrentColumn.FieldName.Equals("ItemKeyId", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (detailsView.ActiveEditor == null) detailsView.ShowEditor();
                    if (detailsView.ActiveEditor != null) detailsView.ActiveEditor.EditValue = _viewModel.CurrentDetail.ItemKeyId;
                }
                else if (DetailsGrid.CurrentColumn.FieldName.Equals("Quantity", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (detailsView.ActiveEditor == null) detailsView.ShowEditor();
                    if (detailsView.ActiveEditor != null) detailsView.ActiveEditor.EditValue = _viewModel.CurrentDetail.Quantity;
                }
                else if (DetailsGrid.CurrentColumn.FieldName.Equals("VolumeCount", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (detailsView.ActiveEditor == null) detailsView.ShowEditor();
                }
            }

            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
        }

        /// <summary>
        /// Reloads accessories when the accessories view reports a change; the true argument is
        /// passed straight through to LoadAccessories.
        /// </summary>
        private void AccessoriesView_RefreshAccessories(object sender, EventArgs e)
        {
            _viewModel.LoadAccessories(true);
        }

        /// <summary>
        /// Shows the recipient picker modally. Handled is true only when the dialog returns true,
        /// and only then is ListMailSelection filled.
        /// </summary>
        private void _viewModel_RequestMailSelection(object sender, RequestMailSelectionEventArgs e)
        {
            EmailSelectionView view = new EmailSelectionView(e.Entity, e.UsePhoneNumbers);
            e.Handled = view.ShowDialog().GetValueOrDefault();
            if (e.Handled)
            {
                List<string> usersListToSend = new List<string>();

                // Entries may be shown as a label, two spaces, a dash, two spaces and then the
                // value; only the piece after the first separator is kept. Example: "A  -  B"
                // yields "B", while a plain "B" is kept unchanged. Taking element [1] of the split
                // drops anything after a second separator.
                foreach (string email in view.EListEmail)
                {
                    if (email.Contains("  -  "))
                    {
                        usersListToSend.Add(email.Split(new string[] { "  -  " }, StringSplitOptions.None)[1]);
                    }
                    else
                    {
                        usersListToSend.Add(email);
                    }
                }
                e.ListMailSelection = usersListToSend;
            }
        }

        /// <summary>
        /// Asks for a status change reason in a text dialog limited to 255 characters. Sucess and
        /// ChangeReason are set only when the dialog is confirmed; otherwise the event args are
        /// left untouched.
        /// </summary>
        private void _viewModel_RequestStatusChangeReason(object sender, StatusChangeEventArgs e)
        {
            //Ask for change reason
            TextRequestView rcv = new TextRequestView(RalnoRa.Utils.Localization.Language.Translate(43839), RalnoRa.Utils.Localization.Language.Translate(43840), null, 255);
            if (rcv.ShowDialog().GetValueOrDefault())
            {
                e.Sucess = true;
                e.ChangeReason = rcv.Text;
            }
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the layout capture and grid setup run only on the first
            // Loaded event, even if the control is loaded again.
            Loaded -= new RoutedEventHandler(ViewLoaded);
            //Saving default layout settings
            using (MemoryStream ms = new MemoryStream())
            {
                // The layout as defined in XAML is serialized before any saved settings are
                // restored. As a result, _defaultSettings holds the designed layout as Base64
                // together with the panel names and count.
                uiLayoutManager.SaveLayoutToStream(ms);
                _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
            }

            // The view model is told the view is loaded before saved settings are restored and
            // before the grid columns receive their editors.
            _viewModel.OnViewLoaded();

            //Applying settings
            LoadSettings(LoadSettingsMode.All);
          
            uiServiceOrderNumberValue.Focus();

            // Grid editors are assigned after the layout restore, so they attach to the columns as
            // they stand after restoring; UpdateModel then runs with the grid configured.
            SetGridBinding();
            _viewModel.UpdateModel();
        }

        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        /// <summary>
        /// Gets or sets view type.
        /// </summary>
        public WindowTypes Type { get { return WindowTypes.Sale; } }

        /// <summary>
        /// Gets unique identifier of associated view model.
        /// </summary>
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public ServiceOrderViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Close the view.
        /// </summary>
        public void Close()
        {
            // Returns at once on any later call, because the flag is set before the hosting panel
            // is closed.
            if (closingView) return;
            try
            {
                closingView = true;
                // When the view sits in a ContentPresenter inside a DocumentPanel, that panel is
                // marked Closed. With any other parents nothing is closed here, and exceptions
                // from this step are swallowed.
                ContentPresenter contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    DocumentPanel documentPanel = contentPresenter.Parent as DocumentPanel;
                    if (documentPanel != null)
                    {
                        documentPanel.Closed = true;
                    }
                }
            }
            catch (Exception) { }

            // Only these three handlers are detached here. The view model is then told the view
            // closed, and ViewClosed is raised last with the view id.
            _viewModel.RequestStatusChangeReason -= new EventHandler<StatusChangeEventArgs>(_viewModel_RequestStatusChangeReason);
            _viewModel.RequestMailSelection -= new EventHandler<RequestMailSelectionEventArgs>(_viewModel_RequestMailSelection);
            AccessoriesView.RefreshAccessories -= new EventHandler(AccessoriesView_RefreshAccessories);
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Called on view close.
        /// </summary>
        private void OnViewClosed()
        {
            // The args carry the view model's ViewId so listeners can tell which view closed; with
            // no subscribers nothing is raised.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        /// <summary>
        /// Applies view model to view as view data context.
        /// </summary>
        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Applies view model to view as view data context and shows the view.
        /// </summary>
        public void Show()
        {
            SetBinding();
            //Setting visibility to visible
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies view model to view as view data context and shows the view.
        /// </summary>
        /// <param name="Entity">The entity.</param>
        public void Show(object Entity)
        {
            // Entities other than ServiceOrder are ignored, but the view is still bound and made
            // visible.
            if (Entity is ServiceOrder) _viewModel.SetServiceOrder((ServiceOrder)Entity);
            SetBinding();
            //Setting visibility to visible
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets view model.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// Gets or sets preview as IView.
        /// </summary>
        public IView Iview
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets reference to this view root layout group.
        /// </summary>
        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        /// <summary>
        /// Default settings based on user settings
        /// </summary>
        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        /// <summary>
        /// In this module custom fields panel group is invisible and should be searched by its name.
        /// </summary>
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
        /// Saves view settings for current view model.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // The whole layout is serialized to Base64 and stored through
                // Utils.SaveViewSettings for this view model, and expander states are saved
                // separately. Any failure is swallowed.
                MemoryStream ms = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));
                _viewModel.SaveExpandersConfig();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Loads view settings for current view model.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // RestoreLayout receives the defaults captured in ViewLoaded, which are null if
                // this runs before the view has loaded; exceptions are swallowed.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception) { }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        #region | Accessories area methods and events |

        private void uiEditAccessoryListClick(object sender, RoutedEventArgs e)
        {
            // Opens the accessory list editor modally; this handler does nothing with its result.
            AccessoriesView accessoriesEditDialog = new AccessoriesView();
            accessoriesEditDialog.ShowDialog();
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the uiNewAccessory control.
        /// Handles the Enter(Return) key to register accessory
        /// </summary>
        private void uiNewAccessory_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return in the new-accessory box registers the typed text the same way as clicking
            // its button.
            if (e.Key == Key.Return)
            {
                NewAccessory();
            }
        }

        /// <summary>
        /// Handles the Click event of the uiNewAccessory control.
        /// Registers a new accessory when user clicks in the ButtonEdit
        /// </summary>
        private void uiNewAccessory_Click(object sender, RoutedEventArgs e)
        {
            NewAccessory();
        }

        /// <summary>
        /// Adds the typed text as a new accessory and selects it, unless an accessory with the same
        /// description already exists under a case-insensitive, culture-invariant comparison.
        /// Example: typing "charger" when "Charger" exists adds nothing and leaves the selection
        /// unchanged. The box is cleared in both cases, while empty text is ignored and left in
        /// place.
        /// </summary>
        private void NewAccessory()
        {
            if (uiNewAccessory.Text != null && uiNewAccessory.Text != null)
            {
                string accessorieName = uiNewAccessory.Text;
                if (!string.IsNullOrEmpty(accessorieName))
                {
                    //verifies if the accessory in uiNewAccessory.Text already exists in the AllAccessory list:
                    Accessory newAccessory = _viewModel.AllAccessories.FirstOrDefault<Accessory>(x => string.Compare(x.Description, accessorieName, StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (newAccessory == null)
                    {
                        newAccessory = new Accessory { Description = accessorieName };
                        _viewModel.AllAccessories.Add(newAccessory);
                        _viewModel.SelectedAccessories.Add(newAccessory);
                        // SelectedAccessories was changed in place, so the property change is
                        // raised by hand for bindings on the collection property.
                        _viewModel.RaisePropertyChanged("SelectedAccessories");
                    }

                    uiNewAccessory.Text = null;
                }
            }
        }

        private void uiAccessories_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Replaces the view model's collection with a fresh ObservableCollection of the list's
            // current selection on every change, rather than editing the old collection.
            _viewModel.SelectedAccessories = new System.Collections.ObjectModel.ObservableCollection<Accessory>(uiAccessories.SelectedItems.Cast<Accessory>());
        }

        #endregion

        #region | Equpment methods and events |

        /// <summary>
        /// The three equipment buttons forward straight to the matching view-model methods.
        /// </summary>
        private void NewEquipmentType(object sender, RoutedEventArgs e)
        {
            _viewModel.NewEquipmentType();
        }

        private void NewEquipmentBrand(object sender, RoutedEventArgs e)
        {
            _viewModel.NewEquipmentBrand();
        }

        private void NewEquipmentModel(object sender, RoutedEventArgs e)
        {
            _viewModel.NewEquipmentModel();
        }

        #endregion

        #region | DetailsGrid methods and events |

        /// <summary>
        /// Replaces the edit settings of specific details columns found by field name, and skips
        /// any column absent from the current layout. It then gives the last column a delete button
        /// and hooks CellValueValidate to every column.
        /// </summary>
        private void SetGridBinding()
        {
            if (DetailsGrid.Columns != null)
            {
                GridColumn column = DetailsGrid.Columns.GetColumnByFieldName("ItemKeyId");
                if (column != null)
                {
                    // The ItemKeyId editor gets a single search button in place of the default
                    // one; clicking it runs the item search in btInfo_Click.
                    ButtonInfo btInfo = new ButtonInfo();
                    btInfo.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
                    btInfo.Content = RalnoRa.Utils.Localization.Language.Translate(33867);
                    btInfo.Click += new RoutedEventHandler(btInfo_Click);

                    ButtonEditSettings btSettings = new ButtonEditSettings();
                    btSettings.AllowDefaultButton = false;
                    btSettings.Buttons.Clear();
                    btSettings.Buttons.Add(btInfo);
                    column.EditSettings = btSettings;
                }

                column = null; column = DetailsGrid.Columns.GetColumnByFieldName("Description");
                if (column != null)
                {
                    // Description uses a multi-line editor whose default button opens a larger
                    // text dialog; MaxLength 200 matches the limit given to that dialog.
                    ButtonEditSettings textSettings = new ButtonEditSettings();
                    textSettings.AcceptsReturn = true;
                    textSettings.DefaultButtonClick += new RoutedEventHandler(DescriptionColumn_DefaultButtonClick);
                    textSettings.MaxLength = 200;
                    column.EditSettings = textSettings;
                }

                column = null; column = DetailsGrid.Columns.GetColumnByFieldName("Quantity");
                if (column != null)
                {
                    // Quantity gets a calculator editor. When the column already had a text
                    // editor, its mask and display setting are copied so numbers keep the same
                    // format.
                    CalcEditSettings calcSettings = new CalcEditSettings();
                    calcSettings.AcceptsReturn = true;
                    if (column.EditSettings is TextEditSettings)
                    {
                        TextEditSettings textSettings = (TextEditSettings)column.EditSettings;
                        calcSettings.MaskType = textSettings.MaskType;
                        calcSettings.Mask = textSettings.Mask;
                        calcSettings.MaskUseAsDisplayFormat = textSettings.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = calcSettings;
                }

                column = null; column = DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
                if (column != null)
                {
                    // Builds a numeric mask from the global currency. When DecimalPlaces is not
                    // negative, the fraction length comes from DecimalItemPlaces; otherwise two
                    // places are used. Example: DecimalItemPlaces 3 gives #,###,###,###,##0.000.
                    // The symbol, escaped with a backslash so the mask reads it as literal text,
                    // goes before the number when SymbolPosition is 0 and after it otherwise.
                    string mask = null;
                    DocumentCurrencyBE globalCurrency = GlobalVars.GlobalCurrency;
                    if (globalCurrency.DecimalPlaces >= 0)
                        mask = string.Format("#,###,###,###,##0.{0}", new string('0', GlobalVars.GlobalCurrency.DecimalItemPlaces));
                    else
                        mask = string.Format("#,###,###,###,##0.00");
                    if (globalCurrency.SymbolPosition == 0)
                        mask = string.Format("{1} {0}", mask, "\\" + globalCurrency.Symbol);
                    else
                        mask = string.Format("{0} {1}", mask, "\\" + globalCurrency.Symbol);

                    // UnitPrice uses a combo box so the item's five price levels can be offered as
                    // choices; RefreshRowEditSettings fills them per row. The mask doubles as the
                    // display format.
                    var unitPriceSettings = new ComboBoxEditSettings();
                    unitPriceSettings.Mask = mask;
                    unitPriceSettings.MaskType = MaskType.Numeric;
                    unitPriceSettings.MaskUseAsDisplayFormat = true;
                    unitPriceSettings.HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right;
                    column.EditSettings = unitPriceSettings;
                }

                column = null; column = DetailsGrid.Columns.GetColumnByFieldName("DefaultTaxId");
                if (column != null)
                {
                    // An existing combo defined for the column is reused; otherwise a new one is
                    // created and assigned. Its items come from the view model's AvailableTaxList
                    // through a one-way binding that shows Description and stores Id.
                    if (column.EditSettings != null)
                        _taxListCombo = column.EditSettings as ComboBoxEditSettings;
                    if (_taxListCombo == null)
                    {
                        _taxListCombo = new ComboBoxEditSettings();
                        column.EditSettings = _taxListCombo;
                    }
                    Binding taxBinding = new Binding("AvailableTaxList");
                    taxBinding.Source = _viewModel;
                    taxBinding.Mode = BindingMode.OneWay;
                    taxBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    _taxListCombo.DisplayMember = "Description";
                    _taxListCombo.ValueMember = "Id";
                    BindingOperations.SetBinding(_taxListCombo, LookUpEditSettingsBase.ItemsSourceProperty, taxBinding);
                }
                else
                {
                    // With no tax column in this layout, the field is cleared.
                    _taxListCombo = null;
                }

                column = null;
                // The last column, whatever its field, gets a cancel-glyph button that removes the
                // current detail; IsTextEditable keeps its cell text editable.
                if (DetailsGrid.Columns.Count > 0)
                {
                    column = DetailsGrid.Columns[DetailsGrid.Columns.Count - 1];
                    if (column != null)
                    {
                        ButtonInfo deleteBt = new ButtonInfo();
                        deleteBt.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                        deleteBt.Content = RalnoRa.Utils.Localization.Language.Translate(12103);
                        deleteBt.Click += new RoutedEventHandler(btInfo_DeleteDetail);

                        ButtonEditSettings bsDelete = new ButtonEditSettings();
                        bsDelete.AllowDefaultButton = false;
                        bsDelete.IsTextEditable = true;
                        bsDelete.Buttons.Add(deleteBt);
                        column.EditSettings = bsDelete;
                    }
                }

                // Validation of every column goes through CellValueValidate, which dispatches on
                // the field name.
                foreach (GridColumn currentGridColumn in DetailsGrid.Columns)
                {
                    currentGridColumn.Validate += CellValueValidate;
                }
            }
        }

        void btInfo_DeleteDetail(object sender, RoutedEventArgs e)
        {
            // Removes whatever detail the view model holds as CurrentDetail.
            _viewModel.RemoveDetail(_viewModel.CurrentDetail);
        }

        /// <summary>
        /// Does nothing while document editing is disabled or when the item search returns false. A
        /// found item is set on the current detail first, and then its KeyId is written into the
        /// opened editor. After that the unit price choices are refreshed for the selected row and
        /// the row is redrawn. Errors from these steps are shown as an error message.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            if (!_viewModel.DocumentEditionEnabled) return;

            if (_viewModel.FindItem(out ItemBE item))
            {
                try
                {
                    TableView detailsView = DetailsGrid.View as TableView;
                    _viewModel.SetItem(item);
                    if (detailsView.ActiveEditor == null) detailsView.ShowEditor();
                    detailsView.ActiveEditor.EditValue = item.KeyId;
                    // Refreshes the row edit settings for this particular detail    
                    RefreshRowEditSettings(DetailsGrid.SelectedItem);
                    DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                }
                catch (Exception Ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(33860), Ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens the editor if needed so the dialog can be prefilled with the current description.
        /// The text is written back only when the dialog is confirmed, and the row is redrawn in
        /// either case.
        /// </summary>
        private void DescriptionColumn_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            TableView detailsView = (TableView)DetailsGrid.View;
            if (detailsView.ActiveEditor == null)
                detailsView.ShowEditor();

            //Activate TextRequestView dream for write item Description
            TextRequestView rcv = new TextRequestView(RalnoRa.Utils.Localization.Language.Translate(33868), RalnoRa.Utils.Localization.Language.Translate(33869), (string)detailsView.ActiveEditor.EditValue, 200);
            if (rcv.ShowDialog().GetValueOrDefault()) { detailsView.ActiveEditor.EditValue = rcv.Text; }
            DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
        }

        /// <summary>
        /// Pushes each edited cell value into the view model and reports the result as the cell's
        /// validity. Any exception from a conversion or setter is shown to the user, marks the cell
        /// invalid and uses its message as the error text.
        /// </summary>
        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                switch (e.Column.FieldName)
                {
                    case "ItemKeyId":
                        // An empty item key leaves validation untouched, and a key the view model
                        // cannot resolve marks the cell invalid with a translated message. A
                        // resolved key refreshes dependent labels, the unit price choices and the
                        // price totals.
                        if (e.Value != null && (string)e.Value != "")
                        {
                            string itemKeyId = (string)e.Value;
                            if (_viewModel.SetItem(itemKeyId))
                            {
                                _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                _viewModel.RaisePropertyChanged("NewItemButtonLabel");

                                RefreshRowEditSettings(DetailsGrid.SelectedItem);

                                _viewModel.CalculatePriceTotalComponents();

                                e.IsValid = true;
                            }
                            else
                            {
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(33885);
                                e.IsValid = false;
                            }
                        }
                        break;
                    case "Quantity":
                        // Quantity and UnitPrice are parsed with the current culture, and a value
                        // that does not parse is invalid. A parsed value is valid only if the view
                        // model's setter accepts it, and totals are recomputed after the setter
                        // runs, even when it rejects the value.
                        decimal quantity;
                        if (decimal.TryParse(e.Value.ToString(), out quantity))
                        {
                            e.IsValid = _viewModel.SetQuantity(quantity);
                            _viewModel.CalculatePriceTotalComponents();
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
                            _viewModel.CalculatePriceTotalComponents();
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                        break;
                    case "Description":
                        // Description starts invalid and stays invalid for null or empty text;
                        // otherwise SetItemDescription decides.
                        e.IsValid = false;
                        if (e.Value == null) break;
                        string description = e.Value.ToString();
                        if (string.IsNullOrEmpty(description))
                            break;
                        e.IsValid = _viewModel.SetItemDescription(description);
                        break;
                    case "DefaultTaxId":
                        // A tax id that does not parse as an int leaves IsValid untouched; a
                        // parsed id is checked by SetTaxId.
                        int taxId;
                        if (int.TryParse(e.Value.ToString(), out taxId))
                        {
                            e.IsValid = _viewModel.SetTaxId(taxId);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(ex.Message); 
                e.IsValid = false;
                e.ErrorContent = ex.Message;
            }
        }

        private void BeforeShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            bool cancelEditing = false;

            if (e.Column.FieldName == "ItemKeyId")
            {
                cancelEditing = false;
            }

            e.Cancel = cancelEditing;
        }

        /// <summary>
        /// Skipped entirely while closing. An invalid new detail has its row edit cancelled, so the
        /// unfinished row is discarded, while an invalid existing detail marks the row invalid. A
        /// valid detail is marked Edit, a new empty detail is selected and header-level properties
        /// are notified. CanChangeTaxRegion is notified on every path except the closing one.
        /// </summary>
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
            if (closingView)
                return;

            if (!_viewModel.ValidateDetail())
            {
                if (_viewModel.CurrentDetail.State == DetailStateType.New)
                {
                    try
                    {
                        DetailsGrid.View.CancelRowEdit();
                    }
                    catch (Exception) { }
                }
                else {
                    e.IsValid = false;
                }
            }
            else
            {
                _viewModel.CurrentDetail.State = DetailStateType.Edit;
                _viewModel.SelectNewDetail();
                _viewModel.RaisePropertyChanged("Model");
                _viewModel.RaisePropertyChanged("IsHeaderDiscountEnable");
                _viewModel.RaisePropertyChanged("CanChangeAccount");
            }

            _viewModel.RaisePropertyChanged("CanChangeTaxRegion");
        }

        /// <summary>
        /// Drives keyboard navigation in the details grid. Ctrl+Delete removes a detail, and
        /// Ctrl+Return on ItemKeyId searches items using the typed text. Return or Tab move to the
        /// next editable column and start a new detail after the last one. Down on the last detail
        /// commits it and starts a new one.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool isReturnEvent = false;
            GridColumn currentGridColumn = (GridColumn)DetailsGrid.CurrentColumn;
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                //if that key happens in a new register the edition
                if (DetailsGrid.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    DetailsGrid.View.CancelRowEdit();
                    return;
                }
                ServiceOrderDetail detail = (ServiceOrderDetail)DetailsGrid.SelectedItem;
                _viewModel.RemoveDetail(detail);
                return;
            }

            // currentGridColumn can be null, hence the null-conditional check. The text in the
            // active editor, or an empty string when none is open, is passed to the item search.
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control && currentGridColumn?.FieldName == "ItemKeyId")
            {
                string userText = "";
                if (DetailsGrid.View.ActiveEditor != null)
                {
                    userText = (string)DetailsGrid.View.ActiveEditor.EditValue;
                }

                // When the search returns false or no editor is active, the key press is consumed
                // and nothing else happens. The editor value is replaced only if the current
                // detail's item key matches the found item's key, compared case-insensitively.
                if (_viewModel.FindItem(out ItemBE item, userText) && DetailsGrid.View.ActiveEditor != null)
                {
                    try
                    {
                        if (_viewModel.SetItem(item))
                        {
                            if (_viewModel.CurrentDetail.Item.KeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                DetailsGrid.View.ActiveEditor.EditValue = item.KeyId;
                                DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                            }
                            _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                        }
                    }
                    catch (Exception Ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(33870), Ex.Message);
                        e.Handled = true;
                    }
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // With no editor open, Return and Tab move focus from the grid to the next
                // focusable control.
                if (DetailsGrid.View.ActiveEditor == null)
                {
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;
                    return;
                }

                // In ItemKeyId a blank key opens the item search, while a non-blank key is left to
                // cell validation. isReturnEvent copies Handled, so a cancelled search or an error
                // keeps focus in this column instead of moving on.
                if (currentGridColumn.FieldName == "ItemKeyId")
                {
                    object itemKeyId = null;
                    if (DetailsGrid.View.ActiveEditor != null)
                    {
                        itemKeyId = DetailsGrid.View.ActiveEditor.EditValue;
                    }

                    if (itemKeyId == null || (string)itemKeyId == "")
                    {
                        if (_viewModel.FindItem(out ItemBE item) && DetailsGrid.View.ActiveEditor != null)
                        {
                            try
                            {
                                if (_viewModel.SetItem(item))
                                {
                                    if ( _viewModel.CurrentDetail.Item.KeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        DetailsGrid.View.ActiveEditor.EditValue = item.KeyId;
                                        DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
                                    }
                                    _viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
                                }
                            }
                            catch (Exception Ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(33870), Ex.Message);
                                e.Handled = true;
                            }
                        }
                        else { e.Handled = true; }
                    }
                    isReturnEvent = e.Handled;
                }
                else if (currentGridColumn.FieldName == "UnitPrice")
                {
                    // An open price dropdown is closed before focus moves to the next column.
                    if (DetailsGrid.View.ActiveEditor != null)
                    {
                        ComboBoxEdit combo = DetailsGrid.View.ActiveEditor as ComboBoxEdit;
                        if (combo != null && combo.IsPopupOpen)
                            combo.ClosePopup();
                    }
                }
                else if (currentGridColumn.FieldName == "Description")
                {
                    // Shift+Return in Description is not treated as navigation, which leaves the
                    // key to the multi-line editor that accepts returns.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        isReturnEvent = true;
                    }
                }

                if (!isReturnEvent)
                {
                    // GetNextEditableColumn returns null after the last editable column. Example:
                    // with editable columns ItemKeyId, Quantity and UnitPrice, Return in Quantity
                    // moves to UnitPrice. Return in UnitPrice then validates the editor, commits
                    // the row, focuses ItemKeyId on a newly selected detail and reopens the
                    // editor.
                    Column gridColumn = _viewModel.GetNextEditableColumn(currentGridColumn.FieldName);
                    TableView detailsView = (TableView)DetailsGrid.View;
                    if (gridColumn == null)
                    {
                        //it's the last editable column to be in focus, so it'll be the process to insert 
                        //a new row in the grid
                        DetailsGrid.View.ValidateEditor();
                        // A validation error keeps focus in the cell and consumes the key.
                        if (DetailsGrid.View.ActiveEditor != null && DetailsGrid.View.ActiveEditor.HasValidationError)
                        {
                            // Invalid data was entered.
                            e.Handled = true; 
                            return;
                        }
                        else
                        {
                            // Allows retrieve the first editable column
                            gridColumn = _viewModel.GetNextEditableColumn("");
                            //after the data validation it will commit the cel edition
                            //through the DetailsGrid.View.CommitEditing()
                            if (gridColumn != null)
                            {
                                //if it's correct it'll commit the newly inserted row
                                //and postition the focus in the first column
                                if (detailsView.CommitEditing())
                                {
                                    // The column and detail change only after a successful commit;
                                    // on failure the key is still consumed and focus stays on the
                                    // row.
                                    DetailsGrid.CurrentColumn = DetailsGrid.Columns[gridColumn.FieldName];
                                    _viewModel.SelectNewDetail();
                                    detailsView.ShowEditor();
                                }
                                e.Handled = true; return;
                            }
                            else
                            {
                                // No editable column at all: the editor reopens on the current
                                // column.
                                DetailsGrid.CurrentColumn = DetailsGrid.Columns[currentGridColumn.FieldName];
                                detailsView.ShowEditor();
                                e.Handled = true; return;
                            }
                        }
                    }
                    else
                    {
                        // Moves to the next editable column and opens its editor, consuming the
                        // key so the grid's own navigation does not run.
                        DetailsGrid.CurrentColumn = DetailsGrid.Columns[gridColumn.FieldName];
                        detailsView.ShowEditor();
                        e.Handled = true; return;
                    }
                }
            }
            else if (e.Key == Key.Down && DetailsGrid.View.ActiveEditor != null)
            {
                TableView detailsView = (TableView)DetailsGrid.View;

                if (detailsView.CommitEditing())
                {
                    // Down on the last detail, or on a current detail not yet in DetailsList,
                    // starts a new detail at the first editable column, but only after the edit
                    // commits. On other rows the key is not consumed and the grid handles it.
                    int currentIndex = _viewModel.DetailsList.IndexOf(_viewModel.CurrentDetail);
                    if (currentIndex == -1 || currentIndex == _viewModel.DetailsList.Count - 1)
                    {
                        _viewModel.SelectNewDetail();
                        //set focus to first column
                        Column gridColumn = _viewModel.GetNextEditableColumn("");
                        if (gridColumn != null)
                        {
                            DetailsGrid.CurrentColumn = DetailsGrid.Columns[gridColumn.FieldName];
                        }
                        detailsView.ShowEditor();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// When the ItemKeyId editor opens on the new-item row, an EditValueChanged event is raised
        /// with identical old and new values, and errors from it are ignored. Every editor then has
        /// its text selected, so typing replaces it.
        /// </summary>
        private void InitializeEditing(object sender, EditorEventArgs e)
        {
            if (e.Column.FieldName == "ItemKeyId" && ((TableView)DetailsGrid.View).FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                try
                {
                    e.Editor.RaiseEvent(new EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
                }
                catch
                {

                }
            }
            e.Editor.SelectAll();
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // For the tax column the editor is validated as soon as the value changes, so
            // CellValueValidate runs SetTaxId without waiting for the cell to be left.
            if (e.Column.FieldName == "DefaultTaxId")
            {
                DetailsGrid.View.ValidateEditor();
            }
        }

        private void TableView_FocusedRowChanged(object sender, DevExpress.Xpf.Grid.FocusedRowChangedEventArgs e)
        {
            // The price choices follow the newly focused row.
            RefreshRowEditSettings(e.NewRow);
        }

        private void TableView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty details list gets a new detail selected as soon as the grid takes keyboard
            // focus, giving it a row to edit.
            if (_viewModel.DetailsList.Count == 0)
            {
                _viewModel.SelectNewDetail();
            }
        }

        /// <summary>
        /// Fills the UnitPrice combo with the five prices of the detail's item: retail prices when
        /// the view model uses tax-included prices, net prices otherwise. Nothing happens for rows
        /// that are not ServiceOrderDetail, for details with no item key, or when the UnitPrice
        /// column is hidden or not a combo. The settings belong to the column, so the list reflects
        /// the row refreshed last.
        /// </summary>
        private void RefreshRowEditSettings(object row)
        {
            if (DetailsGrid.Columns != null && DetailsGrid.Columns.Count > 0 && row != null && row is ServiceOrderDetail)
            {
                ServiceOrderDetail detail = (ServiceOrderDetail)row;
                if (detail.ItemKeyId != null)
                {
                    GridColumn column = DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
                    // GetColumnByFieldName can return null if the layout has no UnitPrice column,
                    // and then nothing is filled.
                    if (column != null && column.Visible
                        && column.EditSettings is ComboBoxEditSettings)
                    {
                        object data;
                        if (_viewModel.HasTaxIncludedPrices)
                            data = new decimal[] { detail.Item.RetailPrice1, detail.Item.RetailPrice2, detail.Item.RetailPrice3, detail.Item.RetailPrice4, detail.Item.RetailPrice5 };
                        else
                            data = new decimal[] { detail.Item.NetPrice1, detail.Item.NetPrice2, detail.Item.NetPrice3, detail.Item.NetPrice4, detail.Item.NetPrice5 };
                        ((ComboBoxEditSettings)column.EditSettings).ItemsSource = data;
                    }
                }
            }
        }
        #endregion

        #region | Print Label Event |

        private void _viewModel_RequestPrintLabels(object sender, EventArgs e)
        {
            // Shows the label printing dialog modally for the same view model.
            ServiceOrderLabelsView view = new ServiceOrderLabelsView(_viewModel);
            view.ShowDialog();
        }

        #endregion

        /// <summary>
        /// After the new-RMA dialog closes, the last entry in RmaData is selected; an empty list
        /// leaves the selection unchanged.
        /// </summary>
        private void uiRmaNew_Click(object sender, RoutedEventArgs e)
        {
            ((Window)new RMADialogView(new RMADialogViewArguments(new RMAViewModel(true, true))
            {
                IsNew = true,
                ServiceOrder = _viewModel.ServiceOrder
            })).ShowDialog();
            
            if (_viewModel.RmaData.Count > 0)
                _viewModel.SelectedRma = _viewModel.RmaData.Last<RMA>();
        }

        private void uiRmaEdit_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedRma != null)
            {
                RMAViewModel rmaVm = new RMAViewModel(true, true);
                
                /*! WARNING: As this item object is currently a RMAOBJ, which inherits from RMA, 
                 * we must identify its index and select it again after the edit iteraction. 
                 */ 
                var selectedRmaIx = _viewModel.RmaData.IndexOf(_viewModel.SelectedRma);
                
                ((Window)new RMADialogView(new RMADialogViewArguments(rmaVm)
                {
                    RMA = _viewModel.SelectedRma,
                    ServiceOrder = _viewModel.ServiceOrder
                })).ShowDialog();
                
                // A selection that was not found in RmaData (index -1) is left as it is after the
                // dialog.
                if (selectedRmaIx >= 0)
                    _viewModel.SelectedRma = _viewModel.RmaData[selectedRmaIx];                
            }
        }

        private void uiRmaDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedRma != null)
            {
                _viewModel.DeleteSelectedRma();
            }
        }

        private void RmaDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            // Double-click edits the selected RMA only while the document shows no stamp; the
            // intervention grid follows the same rule.
            if (_viewModel.SelectedRma != null && !_viewModel.ShowStamp)
            {
                uiRmaEdit_Click(sender, e);
            }
        }

        /// <summary>
        /// Opens a dialog for a new intervention with the order and its entity contract; nothing is
        /// refreshed here once it closes.
        /// </summary>
        private void uiInterventionNew_Click(object sender, RoutedEventArgs e)
        {
            ((Window)new InterventionDialogView(new InterventionDialogViewArguments(new InterventionViewModel(true, true))
            {
                IsNew = true,
                ServiceOrder = _viewModel.ServiceOrder,
                EntityContract = _viewModel.EntityContract
            })).ShowDialog();
        }

        private void uiInterventionEdit_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the edit request raised by the view model, this dialog is not given the
            // entity contract; the selection is refreshed after the dialog closes.
            if (_viewModel.SelectedIntervention != null)
            {
                ((Window)new InterventionDialogView(new InterventionDialogViewArguments(new InterventionViewModel(true, true))
                {
                    Intervention = _viewModel.SelectedIntervention,
                    ServiceOrder = _viewModel.ServiceOrder
                })).ShowDialog();
                _viewModel.RefreshSelectedIntervention();
            }
        }

        private void uiInterventionDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedIntervention != null)
            {
                _viewModel.DeleteSelectedIntervention();
            }
        }

        private void uiInterventionPrint_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.PrintSelectedIntervention();
        }

        private void InterventionDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            if (_viewModel.SelectedIntervention != null &&!_viewModel.ShowStamp)
            {
                uiInterventionEdit_Click(sender, e);
            }
        }

        #region | Accessories Binding |
        /// <summary>
        /// Handles the Loaded event of the TextBlock in the uiAccessories ListBoxEdit
        /// Updates the ServiceOrderViewModel.AccessorieDescriptionWidth
        /// </summary>>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateAccessoryDescriptionWidth(object sender, RoutedEventArgs e)
        {
            // The measured width of an accessory description is stored on the view model, and each
            // loaded TextBlock overwrites the previous value.
            if (sender != null && sender is TextBlock)
            {
                _viewModel.AccessoryDescriptionWidth = ((TextBlock)sender).ActualWidth;
            }
        }
        #endregion

        /// <summary>
        /// Text typed into the brand or model editor that is not in its list is added through the
        /// view model; Handled tells the editor the new value has been processed.
        /// </summary>
        private void ProcessNewValueOnUiEquipmentBrand(DependencyObject sender, ProcessNewValueEventArgs e)
        {
            _viewModel.AddNewBrand(e.DisplayText);
            e.Handled = true;
        }

        private void ProcessNewValueOnUiEquipmentModel(DependencyObject sender, ProcessNewValueEventArgs e)
        {
            _viewModel.AddNewModel(e.DisplayText);
            e.Handled = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Unlocking is delegated entirely to the view model.
            _viewModel.UnlockServiceOrder();
        }

        private void ViewInfo_Click(object sender, RoutedEventArgs e)
        {
            // Hides the closed-document banner; it reappears the next time
            // RefreshIsDocumentCanceled runs with ShowStamp set.
            ClosedPanel.Visibility = Visibility.Collapsed;
        }

        private void _viewModel_RefreshIsDocumentCanceled(object sender, EventArgs e)
        {
            // The banner's visibility mirrors ShowStamp whenever the view model raises
            // RefreshIsDocumentCanceled.
            if (_viewModel.ShowStamp)
            {
                ClosedPanel.Visibility = Visibility.Visible;
                return;
            }
            ClosedPanel.Visibility = Visibility.Collapsed;
        }

        private void GenerateInterventionButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.GenerateIntervention();
        }

        private void uiDocumentPrint_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.PrintSelectedDocument();
        }

        private void Expander_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When keyboard focus lands on an expander's header toggle, focus moves on to the next
            // control. The check compares the exact runtime type name, so types derived from
            // ToggleButton are not matched.
            if (e.NewFocus.GetType().Name == "ToggleButton")
            {
                Utils.Utils.FocusNext();
            }
        }

        private void Expander_GotKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same behaviour as Expander_GotKeyboardFocus.
            if (e.NewFocus.GetType().Name == "ToggleButton")
            {
                Utils.Utils.FocusNext();
            }
        }

        /// <summary>
        /// Opens the service orders report. A new report view is created when both the report and
        /// the user's preferences allow multiple instances, or when no view with the report's id
        /// exists yet; otherwise the existing view is shown. Nothing happens without a view
        /// factory, and any failure is logged and shown.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewFactory viewFact = Services.ViewFactoryService.GetService<ReportViewModel>();
                if (viewFact != null)
                {
                    var repVM = new ReportViewModel(typeof(RalnoRa.GC.Reports.ServiceOrdersReport));                    
                    if ((repVM.AllowMultipleInstances && RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !viewFact.ViewManager.ViewExists(repVM.ViewId))
                    {
                        viewFact.CreateOrAppendView(repVM).Show();
                    }
                    else
                    {
                        viewFact.ViewManager.ShowView(repVM.ViewId);
                    }
                }

            }
            catch (Exception exc)
            {
                RalnoRa.Utils.Log.Write(exc);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(32284), RalnoRa.Utils.Localization.Language.Translate(32758) + ":\n" + exc.Message);

            }

        }

        /// <summary>
        /// Looks up an address for the typed postal code, only while customer editing is enabled,
        /// using the client's country ISO code. A null response ends silently, and a failed one
        /// shows its own error. Holding either Shift key or having Caps Lock on converts the
        /// address to upper case before it is applied. Only ActiveProtectionExpiredException is
        /// caught here.
        /// </summary>
        private void uiCustomerPostalCodeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.CustomerDocumentEditEnable)
            {
                try
                {
                    Business.AddressSearch.IStreetChooser searcher = new CTTStreetChooser();
                    string countryISOAcronim = RalnoRa.Utils.Localization.GetCountryISOAcronymFromClientCountryCode(RalnoRa.Utils.SolroMex.ClientCountryCode);

                    FunctionResponse<Entities.EntityAddress> fnResponse = RalnoRa.Utils.Localization.GetAddressFromPostalCode(uiCustomerPostalCodeValue.Text, searcher, countryISOAcronim);

                    if (fnResponse == null)
                        return;

                    if (!fnResponse.Success)
                    {
                        fnResponse.ShowErrorMessage();
                        return;
                    }

                    EntityAddress address = fnResponse.ResponseData;
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled)
                    {
                        address.ToUpper();
                    }

                    _viewModel.SetEntityAddress(address);
                }
                catch (ActiveProtectionExpiredException ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(41517), ex.Message);
                }
            }
        }

        private void TxAccountCode_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles an edit requested by the view model: the dialog gets the entity contract, and
        /// the selection is refreshed once it closes.
        /// </summary>
        void viewModel_InterventionEditRequest(object sender, EventArgs e)
        {
            if (_viewModel.SelectedIntervention != null)
            {
                (new InterventionDialogView(new InterventionDialogViewArguments(new InterventionViewModel(true, true))
                {
                    Intervention = _viewModel.SelectedIntervention,
                    ServiceOrder = _viewModel.ServiceOrder,
                    EntityContract = _viewModel.EntityContract,
                    AskSaveConfirmation = false // do not prompt to confirm save!
                })).ShowDialog();

                
                _viewModel.RefreshSelectedIntervention();
            }
        }

        /// <summary>
        /// The link handlers open the related customer, contract and equipment views through the
        /// view model.
        /// </summary>
        private void CustomerLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowCustomerView();
        }

        private void EntityContractLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowEntityContractView();
        }

        private void EquipmentLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowEquipmentView();
        }

        private void UiInterventionLink_Click(object sender, RoutedEventArgs e)
        {
            // Association of unbound interventions is delegated entirely to the view model.
            _viewModel.AssociateUnboundInterventions();
        }
    }
}
