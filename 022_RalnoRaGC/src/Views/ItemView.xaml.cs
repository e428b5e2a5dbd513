/*
 * Code-behind for the item editing screen: it binds the view to an ItemViewModel, answers that
 * view model's requests for dialogs, progress bars, grid refreshes and focus changes, and saves or
 * restores the docking layout. The editable grids for alternative products, associated products,
 * factsheet composition, eco taxes and suppliers share one pattern. A Loaded handler adds a delete
 * button to one column. The first new row or shown editor attaches search buttons and validators
 * once, guarded by a flag on the view model. PreviewKeyDown turns Enter into column-by-column
 * navigation that commits the row and starts a new one after the last column. Loaded, Close and
 * nearly every handler read _viewModel, which only the constructor taking a view model sets; that
 * constructor also captures the default layout and makes the static subscription that Close
 * releases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Utils;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using Newtonsoft.Json;
using RalnoRa.GC.Views.CustomControls;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

using System.Data;
using System.Resources;

using RalnoRa.GC.Reports;
using RalnoRa.Business;
using System.Windows.Input;
using RalnoRa.Presenter;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemView.xaml
    /// </summary>
    public partial class ItemView : UserControl, IView<ItemViewModel>, IViewConfig
    {
        /// <summary>
        /// Set only by the constructor that takes a view model; the handlers of this class all read
        /// it.
        /// </summary>
        ItemViewModel _viewModel;
        public ItemViewModel ViewModel { get { return _viewModel; } }

        /// <summary>
        /// The view model's presenter cast to ItemPresenter; the constructor throws if the view
        /// model carries a presenter of another type.
        /// </summary>
        ItemPresenter _presenter;
        public ItemPresenter Presenter { get { return _presenter; } }

        /// <summary>
        /// The layout as defined in XAML, captured in the constructor before any saved layout is
        /// applied, and handed to RestoreLayout on every LoadSettings call.
        /// </summary>
        EntityModelSettings _defaultSettings;

        /// <summary>
        /// Raised by OnViewClosed as the last step of Close, carrying the view model's ViewId.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        /// <summary>
        /// The ribbon declared in XAML, exposed as object so the host can merge it without knowing
        /// its type.
        /// </summary>
        public object Ribbon { get { return MainRibbon; } }
        public string ViewId { get { return _viewModel.ViewId; } }

        /// <summary>
        /// Starts a blank item: the view model builds its default model before the control is made
        /// visible.
        /// </summary>
        public void Show()
        {
            _viewModel.NewDefaultModel();
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Loads an existing item; the argument must be an ItemBE, otherwise the cast throws before
        /// the view is shown.
        /// </summary>
        public void Show(object Entity)
        {
            _viewModel.SetItem((ItemBE)Entity);
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Tears the view down only when ViewHelper says this view model type may not be cached
        /// under OnlyClosePreviousOpenedViews; otherwise the call does nothing and the view stays
        /// alive for reuse.
        /// </summary>
        public void Close()
        {
            if (!ViewHelper.AllowsCache(_viewModel.GetType(), RalnoRa.Utils.ViewCacheOptions.OnlyClosePreviousOpenedViews))
            {
                // Detaching first stops SubscriberManager from delivering messages to a view model
                // that is being closed.
                SubscriberManager.Detach(_viewModel);
                try
                {
                    // The view sits in a ContentPresenter inside a DocumentPanel; setting the
                    // panel's Closed flag closes that tab. Any failure while walking the parents
                    // is swallowed so the remaining close steps still run.
                    ContentPresenter parentControl = this.Parent as ContentPresenter;
                    if (parentControl != null)
                    {
                        DocumentPanel docpanel = parentControl.Parent as DocumentPanel;
                        if (docpanel != null)
                        {
                            docpanel.Closed = true;
                        }
                    }
                }
                catch (Exception)
                {

                }
                // RequestTaxUseGoodsConfiguration is static, so without this removal the
                // subscription would keep the view reachable and answering requests after it is
                // closed.
                ItemViewModel.RequestTaxUseGoodsConfiguration -= RequestTaxUseGoodsHandler;
                // The view model runs its own close logic before ViewClosed is raised, so
                // listeners of ViewClosed see a view model that has already closed.
                _viewModel.OnViewClosed();
                OnViewClosed();
            }
        }
        /// <summary>
        /// Does nothing when nobody subscribed; the ViewId in the args lets the listener tell which
        /// view closed.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        /// <summary>
        /// Explicit IView member returning the same view model as ViewModel and ViewModelBase.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview { get { return this; } }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        /// <summary>
        /// Always true, so the host may attach report panels to this view.
        /// </summary>
        public bool AllowIncludeReports
        {
            get { return true; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Looks up the extra-fields panel in the docking layout by the shared panel name from
        /// Utils.
        /// </summary>
        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        TabbedGroup _reportsPanel;

        private EventHandler<ItemBatchInfoEventArgs> RequestItemBatchInfo;

        /// <summary>
        /// Serializes the docking layout into memory, Base64-encodes the bytes and stores them
        /// through SaveViewSettings together with the view model. Any exception is discarded, so a
        /// failed save never interrupts the caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var ms = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the saved layout for the requested mode, passing the default settings captured
        /// in the constructor; the reports group, when one is set, is emptied afterwards.
        /// Exceptions are discarded, leaving whatever layout was applied before the failure.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
                if (_reportsPanel != null)
                {
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns an empty id together with UseViewId false; how settings are keyed for this view
        /// is left to the callers of IViewConfig.
        /// </summary>
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        public WindowTypes Type { get { return WindowTypes.Entity; } }
        public object DockLayoutManager { get { return uiLayoutManager; } }
        public object RootGroup { get { return uiRootGroup; } }

        /// <summary>
        /// Builds the XAML tree. The batch stock area starts Hidden rather than Collapsed, so it
        /// still takes its layout space. View_Loaded is hooked here and unhooks itself on first
        /// run.
        /// </summary>
        public ItemView()
        {
            InitializeComponent();

            ItemBatchesStock.Visibility = Visibility.Hidden;
            


            this.Loaded += View_Loaded;

        }

        /// <summary>
        /// The item screen of the view model (as its factory makes it): the default layout is kept
        /// before a saved one is restored, and the view answers the view model's requests.
        /// </summary>
        public ItemView(ItemViewModel ViewModel)
            : this()
        {
            // Assigned before anything else because the presenter cast, the DataContext and every
            // subscription below refer to it.
            _viewModel = ViewModel;
            _presenter = (ItemPresenter)_viewModel.Presenter;

            // Snapshot of the layout exactly as built from XAML, with the panel names and count,
            // taken here because View_Loaded later replaces the layout with the saved one; the
            // stream is disposed once encoded.
            using (var memory = new System.IO.MemoryStream())
            {
                uiLayoutManager.SaveLayoutToStream(memory);
                _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(memory.ToArray()),
                                                                           RalnoRa.GC.Utils.Extensions.GetPanelsName(uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(uiLayoutManager));
            }

            // DataContext is set after the snapshot, so XAML bindings resolve against this view
            // model from here on.
            this.DataContext = _viewModel;

            // Each request raised by the view model is answered below by opening a dialog, driving
            // the stock progress window, refreshing a grid or moving focus.
            _viewModel.ShowItemBarcodesConfigRequest += ShowItemBarcodeConfig;
            _viewModel.ShowExtraDescriptionsRequest += ShowExtraDescriptions;
            _viewModel.CheckUIErrorsEventHandlerRequest += viewModel_CheckUIErrorsEventHandlerRequest;
            _viewModel.ProgressBarStockRequest += _viewModel_ProgressBarStockRequest;
            _viewModel.ProgressBarStockCloseRequest += _viewModel_ProgressBarStockCloseRequest;
            _viewModel.CompositeDetailsGridUpdateRequest += _viewModel_CompositeDetailsGridUpdateRequest;
            _viewModel.CompositeDetailFormInitFocus += _viewModel_CompositeDetailFormInitFocus;
            _viewModel.CompositeDetailActivateCompositeTab += CompositeDetail_ActivateCompositeTab;
            _viewModel.ItemContractDetailsGridUpdateRequest += _viewModel_ItemContractDetailsGridUpdateRequest;
            _viewModel.ItemContractDetailsFormInitFocus += _viewModel_ItemContractDetailsFormInitFocus;
            _viewModel.ItemAttributesQuantityRequest += _viewModel_ItemAttributesQuantityRequest;
            // The only static subscription made here; Close removes it.
            ItemViewModel.RequestTaxUseGoodsConfiguration += RequestTaxUseGoodsHandler;
        }

        /// <summary>
        /// Unhooks itself first because WPF raises Loaded again whenever the control re-enters the
        /// visual tree, for example when a docked panel is moved; the setup below must run once.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {

            this.Loaded -= View_Loaded;

            // Order matters: the view model is told first, then the saved layout is applied, and
            // only then are panels hidden, so the visibility rules act on the restored panels.
            _viewModel.OnViewLoaded();

            LoadSettings();


            // Users who may not see cost prices lose both the price panel and the supplier panel.
            if (!ItemViewModel.CanViewCostPrice)
            {
                ItemPricesPanel.Visibility = Visibility.Collapsed;
                uiItemSupplierPanel.Visibility = Visibility.Collapsed;
            }


            // With LicenceOnlyGC the printer and factsheet panels are collapsed.
            if (_viewModel.LicenceOnlyGC)
            {
                PrintersPanel.Visibility = Visibility.Collapsed;
                Factsheet.Visibility = Visibility.Collapsed;
            }


            if (!_viewModel.SupportStock)
            {
                ItemStockPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills an empty short description from the long one when the long field loses focus, cut
        /// to the short box's MaxLength: with MaxLength 20 and a 35-character description the first
        /// 20 characters are copied. A short description the user already typed is never
        /// overwritten.
        /// </summary>
        private void ItemDescrTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_viewModel.Description) && string.IsNullOrEmpty(_viewModel.ShortDescription))
            {
                if (_viewModel.Description.Length > ShortName1TextBox.MaxLength)
                    _viewModel.ShortDescription = _viewModel.Description.Substring(0, ShortName1TextBox.MaxLength);
                else
                    _viewModel.ShortDescription = _viewModel.Description;
            }
        }

        /// <summary>
        /// Guard for the first margin field. When the configured MarginType is 1, a margin of 100
        /// or more is refused: the editor is reset to 0 and a warning is shown, so typing 120
        /// leaves 0. The check reads the view model's Margin1, so it relies on the binding having
        /// pushed the edit before this event. Resetting to 0m raises this event again, which then
        /// passes because 0 is below 100.
        /// </summary>
        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 1 && _viewModel.Margin1 >= 100)
            {
                (sender as TextEdit).EditValue = 0m;
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
            }
        }

        /// <summary>
        /// Same guard as above, applied to Margin2.
        /// </summary>
        private void TextEdit_EditValueChanged_1(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 1 && _viewModel.Margin2 >= 100)
            {
                (sender as TextEdit).EditValue = 0m;
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
            }
        }

        /// <summary>
        /// Same guard as above, applied to Margin3.
        /// </summary>
        private void TextEdit_EditValueChanged_2(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 1 && _viewModel.Margin3 >= 100)
            {
                (sender as TextEdit).EditValue = 0m;
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
            }
        }

        /// <summary>
        /// Same guard as above, applied to Margin4.
        /// </summary>
        private void TextEdit_EditValueChanged_3(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 1 && _viewModel.Margin4 >= 100)
            {
                (sender as TextEdit).EditValue = 0m;
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
            }
        }

        /// <summary>
        /// Same guard as above, applied to Margin5.
        /// </summary>
        private void TextEdit_EditValueChanged_4(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 1 && _viewModel.Margin5 >= 100)
            {
                (sender as TextEdit).EditValue = 0m;
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
            }
        }

        /// <summary>
        /// Asks BarcodeGenerator for a barcode for the current item and writes it into the sender,
        /// which must be a TextButtonBox. On failure the generator's own error text is shown and
        /// the box keeps its text. BarcodeAttributeMaskIdChanged also calls this method, with
        /// BarcodeTextBox as the sender.
        /// </summary>
        private void generateNewBarcode(object sender, RoutedEventArgs e)
        {
            var result = RalnoRa.Utils.BarcodeGenerator.Generate(_viewModel.Item);
            if (result.Success)
            {
                ((TextButtonBox)sender).Text = result.ResponseData;
            }
            else
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), result.GetErrorMessage());
            }
        }

        /// <summary>
        /// Both dialogs are modal and work on the current item, so the view model must have an item
        /// set before it raises these requests.
        /// </summary>
        private void ShowItemBarcodeConfig(object sender, EventArgs e)
        {
            ItemBarcodeManagerView barcode = new ItemBarcodeManagerView(_viewModel.Item);
            barcode.ShowDialog();
        }

        private void ShowExtraDescriptions(object sender, EventArgs e)
        {
            // Extra descriptions are opened by the item's KeyId with the Item description type.
            ExtraDescriptionsView ed = new ExtraDescriptionsView(_viewModel.Item.KeyId, ExtraDescriptionType.Item);
            ed.ShowDialog();
        }

        #region "gridAlternativeProducts"

        /// <summary>
        /// Replaces the DescriptionHolder column's editor with a text-editable button edit whose
        /// only button deletes the focused row. The handler unhooks itself only after the column
        /// was found; if the column is missing, the next Loaded tries again. Errors are logged, not
        /// shown.
        /// </summary>
        private void AlternativeProductsGridC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridColumn gridColumn = AlternativeProductsGridC.Columns.GetColumnByFieldName("DescriptionHolder");
                if (gridColumn != null)
                {
                    ButtonInfo buttonInfoDelete = new DevExpress.Xpf.Editors.ButtonInfo();
                    buttonInfoDelete.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                    buttonInfoDelete.Content = RalnoRa.Utils.Localization.Language.Translate(37409);
                    buttonInfoDelete.Click += new RoutedEventHandler(btInfo_DeleteAlternativeProduct);


                    DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                    buttonEditSettings.AllowDefaultButton = false;
                    buttonEditSettings.IsTextEditable = true;
                    buttonEditSettings.Buttons.Add(buttonInfoDelete);

                    gridColumn.EditSettings = buttonEditSettings;
                    // Unregister the event.
                    this.AlternativeProductsGridC.Loaded -= new RoutedEventHandler(AlternativeProductsGridC_Loaded);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The delete button has two meanings: on the new-item row it abandons the pending entry,
        /// and on an existing row it removes the selected alternative product from the view model's
        /// collection.
        /// </summary>
        void btInfo_DeleteAlternativeProduct(object sender, RoutedEventArgs args)
        {
            if (AlternativeProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                AlternativeProductsGridC.View.CancelRowEdit();
                return;
            }
            else
            {
                _viewModel.AlternativeProducts.Remove(_viewModel.SelectedAlternativeProduct);
                return;
            }
        }

        /// <summary>
        /// The first new row triggers the one-time setup. The last element of the collection then
        /// becomes the selection, which assumes the new row was appended at the end; the validators
        /// and delete actions work on that selection.
        /// </summary>
        void TVAlternativeProducts_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            if (!_viewModel.ValidationSetAlternativeProducts)
            {
                SetButtonEdit();
            }
            if (_viewModel.AlternativeProducts.Count > 0)
                _viewModel.SelectedAlternativeProduct = _viewModel.AlternativeProducts[_viewModel.AlternativeProducts.Count - 1];
        }

        // Triggered when editing is initialized for any grid cell.
        void InitializeEditingAlternativeProducts(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // Setup can also be reached by editing an existing row before any new row exists, so
            // both this handler and InitNewRow check the view model flag; either path attaches the
            // validators once.
            if (!_viewModel.ValidationSetAlternativeProducts)
            {
                SetButtonEdit();
            }

            // For the key column of the new row, EditValueChanged is raised with identical old and
            // new values, so listeners on the editor run as though a value had been entered
            // without the value changing.
            if (e.Column.FieldName == "ComplementKeyId" && AlternativeProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                e.Editor.RaiseEvent(new DevExpress.Xpf.Editors.EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
            }

        }

        /// <summary>
        /// A row whose ComplementKeyId stayed empty is abandoned by cancelling the edit instead of
        /// being committed; an exception from the cancel is ignored.
        /// </summary>
        private void TVAlternativeProducts_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if (String.IsNullOrEmpty(_viewModel.SelectedAlternativeProduct.ComplementKeyId))
            {
                try
                {
                    AlternativeProductsGridC.View.CancelRowEdit();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Ctrl+Delete acts like the row's delete button. Enter in the key column with no value
        /// opens the item search and stays on the cell. Otherwise Enter moves to the next editable
        /// column named by the view model; after the last one it commits the row and starts a new
        /// row.
        /// </summary>
        private void TVAlternativeProducts_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var handled = false;
            if (e.Key == Key.Delete
             && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (AlternativeProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    AlternativeProductsGridC.View.CancelRowEdit();
                    return;
                }
                else
                {
                    _viewModel.AlternativeProducts.Remove(_viewModel.SelectedAlternativeProduct);
                    return;
                }
            }
            // Acts only while an editor is open, so Enter on a cell with no active editor keeps
            // the grid's default behaviour.
            if (e.Key == Key.Return && AlternativeProductsGridC.View.ActiveEditor != null)
            {
                GridColumn currentColumn = (GridColumn)AlternativeProductsGridC.CurrentColumn;
               
 
                if (currentColumn.FieldName == "ComplementKeyId")
                {
                    object value = null;

                    value = AlternativeProductsGridC.View.ActiveEditor.EditValue;

                    // An empty key opens the item search with no filter; a found item's KeyId is
                    // written into the editor and the row is refreshed. Enter is consumed either
                    // way, so a cancelled search leaves focus on the empty key cell.
                    if ((value == null || (string)value == ""))
                    {
                        ItemBE item;
                        if (_viewModel.FindItem(out item, null))
                        {
                            AlternativeProductsGridC.View.ActiveEditor.EditValue = item.KeyId;
                            AlternativeProductsGridC.RefreshRow(AlternativeProductsGridC.View.FocusedRowHandle);
                            e.Handled = true;
                        }
                        else
                        {
                            e.Handled = true;
                        }



                    }
                    // handled becomes true only when the search path above ran; a typed key falls
                    // through to navigation.
                    handled = e.Handled;
                }

                if (!handled)
                {

                    // A null next column marks the end of the row; the later call with an empty
                    // field name asks where a new row starts.
                    Column nextEditableColumn = _viewModel.GetNextEditableColumn(currentColumn.FieldName);
                    TableView currentGView = (TableView)(AlternativeProductsGridC.View);

                    if (nextEditableColumn == null)
                    {
                        // The row is committed only if the open editor passes validation; with an
                        // error, Enter is consumed and the editor stays on the faulty cell.
                        AlternativeProductsGridC.View.ValidateEditor();

                        if (AlternativeProductsGridC.View.ActiveEditor.HasValidationError)
                        {
                            e.Handled = true;
                            return;
                        }

                        nextEditableColumn = _viewModel.GetNextEditableColumn("");

                        if (nextEditableColumn != null)
                        {
                            // Commit, add a new row, then open the editor on the starting column.
                            // Example: Enter in the last column, with ComplementKeyId named as the
                            // starting column, commits the row and puts the cursor on
                            // ComplementKeyId of a fresh row.
                            currentGView.CommitEditing();
                            currentGView.AddNewRow(false);
                            AlternativeProductsGridC.CurrentColumn = AlternativeProductsGridC.Columns[nextEditableColumn.FieldName];
                            currentGView.ShowEditor();
                            e.Handled = true;
                            return;
                        }

                        // With no starting column available, the editor is reopened on the same
                        // cell so focus is not lost.
                        AlternativeProductsGridC.CurrentColumn = AlternativeProductsGridC.Columns[currentColumn.FieldName];
                        currentGView.ShowEditor();
                        e.Handled = true;
                        return;
                    }

                    // Ordinary case: the cursor moves one editable column to the right within the
                    // same row.
                    AlternativeProductsGridC.CurrentColumn = AlternativeProductsGridC.Columns[nextEditableColumn.FieldName];
                    currentGView.ShowEditor();
                    e.Handled = true;
                }

            }
        }


        /// <summary>
        /// One-time setup for the alternative products grid. ComplementKeyId gets a button edit
        /// whose single button opens the item search, and every column gets
        /// CellValueValidateAlternativeProduct. The flag set at the end keeps later InitNewRow or
        /// editor events from stacking more Validate handlers, which would otherwise run validation
        /// several times per cell.
        /// </summary>
        public void SetButtonEdit()
        {
            ButtonInfo buttonInfoComplementKeyId = new ButtonInfo();
            buttonInfoComplementKeyId.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
            buttonInfoComplementKeyId.Content = RalnoRa.Utils.Localization.Language.Translate(37719);
            buttonInfoComplementKeyId.Click += new RoutedEventHandler(btInfo_Click);

            DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings4 = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
            buttonEditSettings4.AllowDefaultButton = false;
            buttonEditSettings4.Buttons.Clear();
            buttonEditSettings4.Buttons.Add(buttonInfoComplementKeyId);

            AlternativeProductsGridC.Columns.GetColumnByFieldName("ComplementKeyId").EditSettings = buttonEditSettings4;

            foreach (GridColumn col in this.AlternativeProductsGridC.Columns)
            {
                col.Validate += new GridCellValidationEventHandler(CellValueValidateAlternativeProduct);
            }
            _viewModel.ValidationSetAlternativeProducts = true;

        }

        /// <summary>
        /// Validates a cell of the alternative products grid. A null value on the new row counts as
        /// valid and abandons the row, so leaving an untouched new row never shows an error; on an
        /// existing row a null is an error. For ComplementKeyId the typed key must resolve to an
        /// item that is not the current item and is not already listed.
        /// </summary>
        private void CellValueValidateAlternativeProduct(object sender, GridCellValidationEventArgs e)
        {
            if (e.Value == null)
            {
                if (this.AlternativeProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    e.IsValid = true;
                    AlternativeProductsGridC.View.CancelRowEdit();
                }
                else
                {
                    e.IsValid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(41375);
                }
                return;
            }

            try
            {
                switch (e.Column.FieldName)
                {
                    case "ComplementKeyId":
                        // A value that is not a string, or is empty, passes through the switch
                        // without IsValid being set.
                        string keyId = e.Value as string;

                        if (!string.IsNullOrEmpty(keyId))
                        {
                            //Validacao
                            string foundItemId = string.Empty;
                            // ExistItem resolves the typed text into a stored item key. When the
                            // returned key differs from the text, the editor is overwritten with
                            // it after the row is selected, so the row stores the key that
                            // ExistItem returned.
                            if (_viewModel.ExistItem(keyId, out foundItemId))
                            {
                                if (!_viewModel.ValidateIfItemMain(foundItemId))
                                {
                                    if (!_viewModel.AlreadyExistItem(foundItemId))
                                    {
                                        _viewModel.SetSelectedAlternativeProduct(foundItemId);
                                        e.IsValid = true;

                                        if (!keyId.Equals(foundItemId))
                                        {
                                            AlternativeProductsGridC.View.ActiveEditor.EditValue = foundItemId;
                                        }
                                    }
                                    else
                                    {
                                        e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37801); //Este artigo complementar ja existe.
                                        e.IsValid = false;
                                    }
                                }
                                else
                                {
                                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37802); //Este artigo complementar nao pode ser o artigo actual.
                                    e.IsValid = false;
                                }
                            }
                            else
                            {
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37804); //Item nao encontrado.
                                e.IsValid = false;
                            }
                        }
                        break;

                }
            }
            catch (System.Exception ex)
            {
                // Any exception during the lookup is shown to the user and the row is dropped:
                // cancelled if it is the new row, otherwise removed from the collection through
                // the current selection.
                RalnoRa.Framework.MessageDispatcher.Show(ex.Message);
                if (this.AlternativeProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    AlternativeProductsGridC.View.CancelRowEdit();
                }
                else
                    _viewModel.AlternativeProducts.Remove(_viewModel.SelectedAlternativeProduct);
            }
        }

        /// <summary>
        /// Search button of the key column. The editor is opened first when needed, because the
        /// button can be clicked before an editor exists; the current text is passed to FindItem as
        /// the starting filter, and a found item's KeyId replaces it.
        /// </summary>
        void btInfo_Click(object sender, RoutedEventArgs args)
        {
            TableView currentGView = (TableView)(AlternativeProductsGridC.View);

            // necessário para inicilicar bind dos botoes
            if (currentGView.ActiveEditor == null) currentGView.ShowEditor();

            ItemBE item;
            if (_viewModel.FindItem(out item, currentGView.ActiveEditor.EditValue != null ? currentGView.ActiveEditor.EditValue.ToString() : null))
            {
                currentGView.ActiveEditor.EditValue = item.KeyId;
                AlternativeProductsGridC.RefreshRow(AlternativeProductsGridC.View.FocusedRowHandle);
            }
        }
        #endregion

        #region "gridAssociatedProducts"


        /// <summary>
        /// Same delete-button setup as the alternative grid, but on the Quantity column, so the new
        /// ButtonEditSettings copies mask, mask type, mask display use and alignment from the
        /// column's TextEditSettings to keep numbers formatted the same. The cast requires Quantity
        /// to use TextEditSettings; otherwise the exception is logged and the column keeps its
        /// editor.
        /// </summary>
        private void AssociatedProductsGridC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridColumn gridColumn = AssociatedProductsGridC.Columns.GetColumnByFieldName("Quantity");
                if (gridColumn != null)
                {
                    ButtonInfo buttonInfoDelete = new DevExpress.Xpf.Editors.ButtonInfo();
                    buttonInfoDelete.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                    buttonInfoDelete.Content = RalnoRa.Utils.Localization.Language.Translate(37409);
                    buttonInfoDelete.Click += new RoutedEventHandler(btInfo_DeleteAssociatedProduct);

                    DevExpress.Xpf.Editors.Settings.TextEditSettings textEditSettings1 = (DevExpress.Xpf.Editors.Settings.TextEditSettings)gridColumn.EditSettings;

                    DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                    buttonEditSettings.AllowDefaultButton = false;
                    buttonEditSettings.IsTextEditable = true;
                    buttonEditSettings.Mask = textEditSettings1.Mask;
                    buttonEditSettings.MaskType = textEditSettings1.MaskType;
                    buttonEditSettings.MaskUseAsDisplayFormat = textEditSettings1.MaskUseAsDisplayFormat;
                    buttonEditSettings.HorizontalContentAlignment = textEditSettings1.HorizontalContentAlignment;

                    buttonEditSettings.Buttons.Add(buttonInfoDelete);

                    gridColumn.EditSettings = buttonEditSettings;
                    // Unregister the event.
                    this.AssociatedProductsGridC.Loaded -= new RoutedEventHandler(AssociatedProductsGridC_Loaded);

                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The delete button and Ctrl+Delete follow the same rule: cancel the pending new row, or
        /// remove SelectedAssociatedProducts from the collection.
        /// </summary>
        void btInfo_DeleteAssociatedProduct(object sender, RoutedEventArgs args)
        {
            if (AssociatedProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                AssociatedProductsGridC.View.CancelRowEdit();
                return;
            }
            else
            {
                _viewModel.AssociatedProducts.Remove(_viewModel.SelectedAssociatedProducts);
                return;
            }
        }

        /// <summary>
        /// Mirrors the alternative grid: one-time setup through SetBindingAssociatedProducts, then
        /// the last collection element becomes SelectedAssociatedProducts.
        /// </summary>
        void TVAssociatedProducts_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            if (!_viewModel.ValidationSetAssociatedProducts)
            {
                SetBindingAssociatedProducts();
            }
            if (_viewModel.AssociatedProducts.Count > 0)
                _viewModel.SelectedAssociatedProducts = _viewModel.AssociatedProducts[_viewModel.AssociatedProducts.Count - 1];
        }

        // Triggered when editing is initialized for any grid cell.
        void InitializeEditingAssociatedProducts(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // Setup guard for edits that start on an existing row.
            if (!_viewModel.ValidationSetAssociatedProducts)
            {
                SetBindingAssociatedProducts();
            }

            // Same equal-value EditValueChanged raise on the new row's ComplementKeyId as in the
            // alternative grid.
            if (e.Column.FieldName == "ComplementKeyId" && AssociatedProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                e.Editor.RaiseEvent(new DevExpress.Xpf.Editors.EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
            }

        }

        /// <summary>
        /// An associated product left without ComplementKeyId is abandoned rather than committed.
        /// </summary>
        private void TViAssociatedProducts_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if (String.IsNullOrEmpty(_viewModel.SelectedAssociatedProducts.ComplementKeyId))
            {
                try
                {
                    AssociatedProductsGridC.View.CancelRowEdit();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Same Ctrl+Delete and Enter navigation as the alternative grid, walking the columns with
        /// GetNextEditableColumnAssociatedProducts.
        /// </summary>
        private void TVAssociatedProducts_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            var handled = false;
            if (e.Key == Key.Delete
             && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (AssociatedProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    AssociatedProductsGridC.View.CancelRowEdit();
                    return;
                }
                else
                {
                    _viewModel.AssociatedProducts.Remove(_viewModel.SelectedAssociatedProducts);
                    return;
                }
            }
            if (e.Key == Key.Return && AssociatedProductsGridC.View.ActiveEditor != null)
            {

                GridColumn currentColumn = (GridColumn)AssociatedProductsGridC.CurrentColumn;


                #region "Complement"
                if (currentColumn.FieldName == "ComplementKeyId")
                {
                    object value = null;

                    value = AssociatedProductsGridC.View.ActiveEditor.EditValue;

                    if ((value == null || (string)value == ""))
                    {
                        ItemBE item;
                        if (_viewModel.FindItem(out item, null))
                        {
                            AssociatedProductsGridC.View.ActiveEditor.EditValue = item.KeyId;
                            AssociatedProductsGridC.RefreshRow(AssociatedProductsGridC.View.FocusedRowHandle);
                            e.Handled = true;
                        }
                        else
                        {
                            e.Handled = true;
                        }



                    }
                    handled = e.Handled;
                }
                #endregion "Complement"

                if (!handled)
                {

                    Column nextEditableColumn = _viewModel.GetNextEditableColumnAssociatedProducts(currentColumn.FieldName);
                    TableView currentGView = (TableView)(AssociatedProductsGridC.View);

                    if (nextEditableColumn == null)
                    {
                        AssociatedProductsGridC.View.ValidateEditor();

                        if (AssociatedProductsGridC.View.ActiveEditor.HasValidationError)
                        {
                            e.Handled = true;
                            return;
                        }

                        nextEditableColumn = _viewModel.GetNextEditableColumnAssociatedProducts("");

                        if (nextEditableColumn != null)
                        {
                            currentGView.CommitEditing();
                            currentGView.AddNewRow(false);
                            AssociatedProductsGridC.CurrentColumn = AssociatedProductsGridC.Columns[nextEditableColumn.FieldName];
                            currentGView.ShowEditor();
                            e.Handled = true;
                            return;
                        }

                        AssociatedProductsGridC.CurrentColumn = AssociatedProductsGridC.Columns[currentColumn.FieldName];
                        currentGView.ShowEditor();
                        e.Handled = true;
                        return;
                    }

                    AssociatedProductsGridC.CurrentColumn = AssociatedProductsGridC.Columns[nextEditableColumn.FieldName];
                    currentGView.ShowEditor();
                    e.Handled = true;
                }

            }
        }


        /// <summary>
        /// Attaches the item search button to ComplementKeyId and CellValueValidate to every
        /// column, then sets the flag that stops this from running twice.
        /// </summary>
        private void SetBindingAssociatedProducts()
        {
            ButtonInfo buttonInfoComplementKeyId = new ButtonInfo();
            buttonInfoComplementKeyId.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
            buttonInfoComplementKeyId.Content =  RalnoRa.Utils.Localization.Language.Translate(37719);
            buttonInfoComplementKeyId.Click += new RoutedEventHandler(btInfo_ClickAssociatedProducts);

            DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings4 = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
            buttonEditSettings4.AllowDefaultButton = false;
            buttonEditSettings4.Buttons.Clear();
            buttonEditSettings4.Buttons.Add(buttonInfoComplementKeyId);

            AssociatedProductsGridC.Columns.GetColumnByFieldName("ComplementKeyId").EditSettings = buttonEditSettings4;


            foreach (GridColumn col in this.AssociatedProductsGridC.Columns)
            {
                col.Validate += new GridCellValidationEventHandler(CellValueValidate);
            }
            _viewModel.ValidationSetAssociatedProducts = true;

        }

        /// <summary>
        /// Validation for associated products. Keys follow the alternative grid's rules, but
        /// duplicates are checked with AlreadyExistItemAssociate, and Quantity is also validated.
        /// </summary>
        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {

            if (e.Value == null)
            {
                if (this.AssociatedProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    e.IsValid = true;
                    AssociatedProductsGridC.View.CancelRowEdit();
                }
                else
                {
                    e.IsValid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(41375);
                }
                return;
            }

            try
            {
                switch (e.Column.FieldName)
                {
                    case "ComplementKeyId":
                        string keyId = e.Value as string;

                        if (!string.IsNullOrEmpty(keyId))
                        {
                            //Validacao
                            string foundItemId = string.Empty;
                            if (_viewModel.ExistItem(keyId, out foundItemId))
                            {
                                if (!_viewModel.ValidateIfItemMain(foundItemId))
                                {
                                    if (!_viewModel.AlreadyExistItemAssociate(foundItemId))
                                    {
                                        _viewModel.SetSelectedAssociatedProduct(foundItemId);
                                        e.IsValid = true;

                                        if (!keyId.Equals(foundItemId))
                                        {
                                            AssociatedProductsGridC.View.ActiveEditor.EditValue = foundItemId;
                                        }
                                    }
                                    else
                                    {
                                        e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37801); //Este artigo complementar ja existe.
                                        e.IsValid = false;
                                    }
                                }
                                else
                                {
                                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37802); //Este artigo complementar nao pode ser o artigo actual.
                                    e.IsValid = false;
                                }
                            }
                            else
                            {
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37804); //Item nao encontrado.
                                e.IsValid = false;
                            }
                        }
                        break;

                    // The quantity is parsed from the value's text with decimal.TryParse, which
                    // leaves 0 when parsing fails, so a failed parse is rejected along with every
                    // value of 0 or less. Example: 2.5 passes; 0 and -1 fail.
                    case "Quantity":
                        decimal quantity;
                        decimal.TryParse(e.Value.ToString(), out quantity);

                        if (quantity > 0)
                        {
                            e.IsValid = true;
                        }
                        else
                        {
                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37803); //A quantidade não pode ser inferior ou igual a 0.
                            e.IsValid = false;
                        }
                        break;
                }


            }
            catch (System.Exception ex)
            {
                RalnoRa.Framework.MessageDispatcher.Show(ex.Message);
                if (this.AssociatedProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    AssociatedProductsGridC.View.CancelRowEdit();
                }
                else
                    _viewModel.AssociatedProducts.Remove(_viewModel.SelectedAssociatedProducts);
            }
        }

        /// <summary>
        /// Search button for ComplementKeyId in the associated grid; it opens an editor if none is
        /// active and writes back a found item's KeyId.
        /// </summary>
        void btInfo_ClickAssociatedProducts(object sender, RoutedEventArgs args)
        {
            TableView currentGView = (TableView)(AssociatedProductsGridC.View);

            // necessário para inicilicar bind dos botoes
            if (currentGView.ActiveEditor == null) currentGView.ShowEditor();

            ItemBE item;
            if (_viewModel.FindItem(out item, currentGView.ActiveEditor.EditValue != null ? currentGView.ActiveEditor.EditValue.ToString() : null))
            {
                currentGView.ActiveEditor.EditValue = item.KeyId;
                AssociatedProductsGridC.RefreshRow(AssociatedProductsGridC.View.FocusedRowHandle);
            }
        }
        #endregion
        #region "FactSheet"

        /// <summary>
        /// Same delete-button conversion of the Quantity column, here for the factsheet grid,
        /// unhooking only once the column was found.
        /// </summary>
        private void FactsheetGridC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridColumn gridColumn = FactsheetGridC.Columns.GetColumnByFieldName("Quantity");
                if (gridColumn != null)
                {
                    ButtonInfo buttonInfoDelete = new DevExpress.Xpf.Editors.ButtonInfo();
                    buttonInfoDelete.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                    buttonInfoDelete.Content = RalnoRa.Utils.Localization.Language.Translate(37409);
                    buttonInfoDelete.Click += new RoutedEventHandler(btInfo_DeleteFactsheetElement);

                    DevExpress.Xpf.Editors.Settings.TextEditSettings textEditSettings1 = (DevExpress.Xpf.Editors.Settings.TextEditSettings)gridColumn.EditSettings;

                    DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                    buttonEditSettings.AllowDefaultButton = false;
                    buttonEditSettings.IsTextEditable = true;
                    buttonEditSettings.Mask = textEditSettings1.Mask;
                    buttonEditSettings.MaskType = textEditSettings1.MaskType;
                    buttonEditSettings.MaskUseAsDisplayFormat = textEditSettings1.MaskUseAsDisplayFormat;
                    buttonEditSettings.HorizontalContentAlignment = textEditSettings1.HorizontalContentAlignment;

                    buttonEditSettings.Buttons.Add(buttonInfoDelete);

                    gridColumn.EditSettings = buttonEditSettings;
                    // Unregister the event.
                    this.FactsheetGridC.Loaded -= new RoutedEventHandler(FactsheetGridC_Loaded);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Cancels the pending new factsheet row or removes SelectedFactsheetElement from the
        /// Factsheet collection.
        /// </summary>
        void btInfo_DeleteFactsheetElement(object sender, RoutedEventArgs args)
        {
            if (FactsheetGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                FactsheetGridC.View.CancelRowEdit();
                return;
            }
            else
            {
                _viewModel.Factsheet.Remove(_viewModel.SelectedFactsheetElement);
                return;
            }
        }

        /// <summary>
        /// One-time setup through SetBindingFactsheet, then the last Factsheet element becomes
        /// SelectedFactsheetElement.
        /// </summary>
        void TVFactsheet_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            if (!_viewModel.ValidationSetFactsheet)
            {
                SetBindingFactsheet();
            }
            if (_viewModel.Factsheet.Count > 0)
                _viewModel.SelectedFactsheetElement = _viewModel.Factsheet[_viewModel.Factsheet.Count - 1];
        }

        // Triggered when editing is initialized for any grid cell.
        void InitializeEditingFactsheet(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // Setup guard for edits that start on an existing factsheet row.
            if (!_viewModel.ValidationSetFactsheet)
            {
                SetBindingFactsheet();
            }

            // In this grid the key column is CompositionKeyId, so the equal-value EditValueChanged
            // raise targets it on the new row.
            if (e.Column.FieldName == "CompositionKeyId" && FactsheetGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                e.Editor.RaiseEvent(new DevExpress.Xpf.Editors.EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
            }

        }

        /// <summary>
        /// A factsheet row left without CompositionKeyId is abandoned rather than committed.
        /// </summary>
        private void TVFactsheet_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if (String.IsNullOrEmpty(_viewModel.SelectedFactsheetElement.CompositionKeyId))
            {
                try
                {
                    FactsheetGridC.View.CancelRowEdit();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Same Ctrl+Delete and Enter navigation, with CompositionKeyId as the searchable key and
        /// GetNextEditableColumnFactsheet for the column walk.
        /// </summary>
        private void TVFactsheet_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var handled = false;
            if (e.Key == Key.Delete
             && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (FactsheetGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    FactsheetGridC.View.CancelRowEdit();
                    return;
                }
                else
                {
                    _viewModel.Factsheet.Remove(_viewModel.SelectedFactsheetElement);
                    return;
                }
            }
            if (e.Key == Key.Return && FactsheetGridC.View.ActiveEditor != null)
            {

                GridColumn currentColumn = (GridColumn)FactsheetGridC.CurrentColumn;


                #region "Complement"
                if (currentColumn.FieldName == "CompositionKeyId")
                {
                    object value = null;

                    value = FactsheetGridC.View.ActiveEditor.EditValue;

                    if ((value == null || (string)value == ""))
                    {
                        ItemBE item;
                        if (_viewModel.FindItem(out item, null))
                        {
                            FactsheetGridC.View.ActiveEditor.EditValue = item.KeyId;
                            FactsheetGridC.RefreshRow(FactsheetGridC.View.FocusedRowHandle);
                            e.Handled = true;
                        }
                        else
                        {
                            e.Handled = true;
                        }



                    }
                    handled = e.Handled;
                }
                #endregion "Complement"

                if (!handled)
                {

                    Column nextEditableColumn = _viewModel.GetNextEditableColumnFactsheet(currentColumn.FieldName);
                    TableView currentGView = (TableView)(FactsheetGridC.View);

                    if (nextEditableColumn == null)
                    {
                        FactsheetGridC.View.ValidateEditor();

                        if (FactsheetGridC.View.ActiveEditor.HasValidationError)
                        {
                            e.Handled = true;
                            return;
                        }

                        nextEditableColumn = _viewModel.GetNextEditableColumnFactsheet("");

                        if (nextEditableColumn != null)
                        {
                            currentGView.CommitEditing();
                            currentGView.AddNewRow(false);
                            FactsheetGridC.CurrentColumn = FactsheetGridC.Columns[nextEditableColumn.FieldName];
                            currentGView.ShowEditor();
                            e.Handled = true;
                            return;
                        }

                        FactsheetGridC.CurrentColumn = FactsheetGridC.Columns[currentColumn.FieldName];
                        currentGView.ShowEditor();
                        e.Handled = true;
                        return;
                    }

                    FactsheetGridC.CurrentColumn = FactsheetGridC.Columns[nextEditableColumn.FieldName];
                    currentGView.ShowEditor();
                    e.Handled = true;
                }

            }
        }


        /// <summary>
        /// Puts the item search button on CompositionKeyId and CellValueValidateFactsheetElement on
        /// every column, then sets ValidationSetFactsheet.
        /// </summary>
        private void SetBindingFactsheet()
        {
            ButtonInfo buttonInfoComplementKeyId = new ButtonInfo();
            buttonInfoComplementKeyId.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
            buttonInfoComplementKeyId.Content = RalnoRa.Utils.Localization.Language.Translate(37719);
            buttonInfoComplementKeyId.Click += new RoutedEventHandler(btInfo_ClickFactsheet);

            DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings4 = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
            buttonEditSettings4.AllowDefaultButton = false;
            buttonEditSettings4.Buttons.Clear();
            buttonEditSettings4.Buttons.Add(buttonInfoComplementKeyId);

            FactsheetGridC.Columns.GetColumnByFieldName("CompositionKeyId").EditSettings = buttonEditSettings4;

            foreach (GridColumn col in this.FactsheetGridC.Columns)
            {
                col.Validate += new GridCellValidationEventHandler(CellValueValidateFactsheetElement);
            }

            _viewModel.ValidationSetFactsheet = true;
        }

        /// <summary>
        /// Composition keys pass more checks than in the other grids. After the existence,
        /// current-item and duplicate checks, a component for which HaveFactsheet is true is
        /// refused, and so is one for which FactsheetHaveBatchAndSerialNumber is true. Only a
        /// component that passes every check becomes the selected element.
        /// </summary>
        private void CellValueValidateFactsheetElement(object sender, GridCellValidationEventArgs e)
        {
            if (e.Value == null)
            {
                if (this.FactsheetGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    e.IsValid = true;
                    FactsheetGridC.View.CancelRowEdit();
                }
                else
                {
                    e.IsValid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(41375);
                }
                return;
            }

            try
            {
                switch (e.Column.FieldName)
                {
                    case "CompositionKeyId":
                        string keyId = e.Value as string;

                        if (!string.IsNullOrEmpty(keyId))
                        {
                            //Validacao
                            string foundItemId = string.Empty;
                            if (_viewModel.ExistItem(keyId, out foundItemId))
                            {
                                if (!_viewModel.ValidateIfItemMain(foundItemId))
                                {
                                    if (!_viewModel.AlreadyExistFactsheetElement(foundItemId))
                                    {
                                        if (_viewModel.HaveFactsheet(foundItemId))
                                        {
                                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37822); // Este artigo possui Factsheet associado.
                                            e.IsValid = false;
                                        }
                                        else
                                        {
                                            if (!_viewModel.FactsheetHaveBatchAndSerialNumber(foundItemId))
                                            {
                                                _viewModel.SetSelectedFactsheetElement(foundItemId);
                                                e.IsValid = true;

                                                if (!keyId.Equals(foundItemId))
                                                {
                                                    FactsheetGridC.View.ActiveEditor.EditValue = foundItemId;
                                                }
                                            }
                                            else
                                            {
                                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(45531);
                                                e.IsValid = false;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37801); //Este artigo complementar ja existe.
                                        e.IsValid = false;
                                    }
                                }
                                else
                                {
                                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37802); //Este artigo complementar nao pode ser o artigo actual.
                                    e.IsValid = false;
                                }
                            }
                            else
                            {
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37804); //Item nao encontrado.
                                e.IsValid = false;
                            }
                        }
                        break;

                    // A positive quantity is accepted and FillCostPrice is called with it and the
                    // row cast to ItemCompositionBE; a row of another type throws, and the catch
                    // then shows the message and drops the row.
                    case "Quantity":
                        decimal quantity;
                        decimal.TryParse(e.Value.ToString(), out quantity);

                        if (quantity > 0)
                        {
                            e.IsValid = true;
                            _viewModel.FillCostPrice(quantity, (ItemCompositionBE)e.Row);
                        }
                        else
                        {
                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37803); //A quantidade não pode ser inferior ou igual a 0.
                            e.IsValid = false;
                        }
                        break;
                }


            }
            catch (System.Exception ex)
            {
                RalnoRa.Framework.MessageDispatcher.Show(ex.Message);
                if (this.FactsheetGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    FactsheetGridC.View.CancelRowEdit();
                }
                else
                    _viewModel.Factsheet.Remove(_viewModel.SelectedFactsheetElement);
            }
        }

        /// <summary>
        /// Search button for CompositionKeyId; it uses FindItem like the other item grids and
        /// writes back the found KeyId.
        /// </summary>
        void btInfo_ClickFactsheet(object sender, RoutedEventArgs args)
        {
            TableView currentGView = (TableView)(FactsheetGridC.View);

            // necessário para inicilicar bind dos botoes
            if (currentGView.ActiveEditor == null) currentGView.ShowEditor();

            ItemBE item;
            if (_viewModel.FindItem(out item, currentGView.ActiveEditor.EditValue != null ? currentGView.ActiveEditor.EditValue.ToString() : null))
            {
                currentGView.ActiveEditor.EditValue = item.KeyId;
                FactsheetGridC.RefreshRow(FactsheetGridC.View.FocusedRowHandle);
            }
        }

        #endregion

        #region EcoTaxProducts

        /// <summary>
        /// One-time setup through SetBindingEcoTaxes, then the last EcoTaxes element becomes
        /// SelectedEcoTax.
        /// </summary>
        void TVEcoTaxes_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            if (!_viewModel.ValidationSetEcoTax)
            {
                SetBindingEcoTaxes();
            }
            if (_viewModel.EcoTaxes.Count > 0)
                _viewModel.SelectedEcoTax = _viewModel.EcoTaxes[_viewModel.EcoTaxes.Count-1];
        }
        /// <summary>
        /// One-time setup for the eco tax grid: a search button on ComplementKeyId, a numeric mask
        /// with four decimals and no buttons on Quantity, and a delete button appended to the
        /// CalculationType combo. Every column then gets EcoTaxCellValueValidate.
        /// </summary>
        private void SetBindingEcoTaxes()
        {
            try
            {
                ButtonInfo buttonInfoSearchComplementKeyId = new ButtonInfo();
                buttonInfoSearchComplementKeyId.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
                buttonInfoSearchComplementKeyId.Content = RalnoRa.Utils.Localization.Language.Translate(37719);
                buttonInfoSearchComplementKeyId.Click += new RoutedEventHandler(btInfo_ClickEcoTaxes);

                DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettingsSearchComplementKeyId = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                buttonEditSettingsSearchComplementKeyId.AllowDefaultButton = false;
                buttonEditSettingsSearchComplementKeyId.Buttons.Clear();
                buttonEditSettingsSearchComplementKeyId.Buttons.Add(buttonInfoSearchComplementKeyId);

                EcoTaxProductsGridC.Columns.GetColumnByFieldName("ComplementKeyId").EditSettings = buttonEditSettingsSearchComplementKeyId;

                // set the Quantity column edit settings up

                DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonInfoQuantity = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                buttonInfoQuantity.Mask = "############0.0000";
                buttonInfoQuantity.MaskType = DevExpress.Xpf.Editors.MaskType.Numeric;
                buttonInfoQuantity.MaskUseAsDisplayFormat = true;
                buttonInfoQuantity.AllowDefaultButton = false;
                buttonInfoQuantity.Buttons.Clear();

                EcoTaxProductsGridC.Columns.GetColumnByFieldName("Quantity").EditSettings = buttonInfoQuantity;

                ButtonInfo buttonInfoDeleteCustomer = new DevExpress.Xpf.Editors.ButtonInfo();
                buttonInfoDeleteCustomer.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                buttonInfoDeleteCustomer.Content = RalnoRa.Utils.Localization.Language.Translate(37409);
                buttonInfoDeleteCustomer.Click += new RoutedEventHandler(btInfo_DeleteEcoTax);

                DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings comboBoxEditSettings6 = new DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings();

                // The new combo settings are immediately replaced by the column's own, so the
                // delete button joins the combo as configured in XAML; the cast requires
                // CalculationType to use ComboBoxEditSettings.
                comboBoxEditSettings6 = (DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings)EcoTaxProductsGridC.Columns.GetColumnByFieldName("CalculationType").EditSettings;
                comboBoxEditSettings6.Buttons.Add(buttonInfoDeleteCustomer);

                EcoTaxProductsGridC.Columns.GetColumnByFieldName("CalculationType").EditSettings = comboBoxEditSettings6;




                foreach (GridColumn col in this.EcoTaxProductsGridC.Columns)
                {
                    col.Validate += new GridCellValidationEventHandler(EcoTaxCellValueValidate);
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
            // The flag is set outside the try, so a setup that failed and was logged is not
            // attempted again for this view model.
            _viewModel.ValidationSetEcoTax = true;
        }

        /// <summary>
        /// Cancels the pending new eco tax row or removes SelectedEcoTax from the EcoTaxes
        /// collection.
        /// </summary>
        void btInfo_DeleteEcoTax(object sender, RoutedEventArgs args)
        {
            if (EcoTaxProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                EcoTaxProductsGridC.View.CancelRowEdit();
                return;
            }
            else
            {
                _viewModel.EcoTaxes.Remove(_viewModel.SelectedEcoTax);
                return;
            }
        }

        /// <summary>
        /// Eco tax search goes through FindEcoTax instead of FindItem but follows the same steps:
        /// open an editor if needed, search from its text, write back the found KeyId.
        /// </summary>
        void btInfo_ClickEcoTaxes(object sender, RoutedEventArgs args)
        {
            TableView currentGView = (TableView)(EcoTaxProductsGridC.View);

            if (currentGView.ActiveEditor == null) currentGView.ShowEditor();

            ItemEcoTax ecoTax;
            if (_viewModel.FindEcoTax(out ecoTax, currentGView.ActiveEditor.EditValue != null ? currentGView.ActiveEditor.EditValue.ToString() : null))
            {
                currentGView.ActiveEditor.EditValue = ecoTax.KeyId;
                EcoTaxProductsGridC.RefreshRow(EcoTaxProductsGridC.View.FocusedRowHandle);
            }
        }

        /// <summary>
        /// Eco tax rules differ from the item grids: the key is resolved with ExistEcoTax, only
        /// duplicates are refused with no current-item test, and a quantity of 0 is allowed.
        /// Example: 0 passes here while it fails in the associated and factsheet grids; -1 fails.
        /// </summary>
        private void EcoTaxCellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            if (e.Value == null)
            {
                if (this.EcoTaxProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    e.IsValid = true;
                    EcoTaxProductsGridC.View.CancelRowEdit();
                }
                else
                {
                    e.IsValid = false;
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(41375);
                }
                return;
            }

            try
            {
                switch (e.Column.FieldName)
                {
                    case "ComplementKeyId":
                        string keyId = e.Value as string;

                        if (!string.IsNullOrEmpty(keyId))
                        {
                            //Validacao
                            string foundItemId = string.Empty;
                            if (_viewModel.ExistEcoTax(keyId, out foundItemId))
                            {
                                if (!_viewModel.AlreadyExistEcoTax(foundItemId))
                                {
                                    _viewModel.SetSelectedEcoTax(foundItemId);
                                    e.IsValid = true;

                                    if (!keyId.Equals(foundItemId))
                                    {
                                        EcoTaxProductsGridC.View.ActiveEditor.EditValue = foundItemId;
                                    }
                                }
                                else
                                {
                                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37801); //Este artigo complementar ja existe.
                                    e.IsValid = false;
                                }
                            }
                            else
                            {
                                e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37804); //Item nao encontrado.
                                e.IsValid = false;
                            }
                        }
                        break;

                    case "Quantity":
                        decimal quantity;
                        decimal.TryParse(e.Value.ToString(), out quantity);

                        if (quantity >= 0)
                        {
                            e.IsValid = true;
                        }
                        else
                        {
                            e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(37805); //A quantidade não pode ser inferior que 0.
                            e.IsValid = false;
                        }
                        break;
                }


            }
            catch (System.Exception ex)
            {
                RalnoRa.Framework.MessageDispatcher.Show(ex.Message);
                if (this.EcoTaxProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    EcoTaxProductsGridC.View.CancelRowEdit();
                }
                else
                    _viewModel.EcoTaxes.Remove(_viewModel.SelectedEcoTax);
            }
        }

        #endregion

        /// <summary>
        /// Runs the one-time setup on the first editor shown, and for the KeyId column of the new
        /// row raises EditValueChanged without changing the value.
        /// </summary>
        void InitializeEditingEcoTaxes(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            if (!_viewModel.ValidationSetEcoTax)
            {
                SetBindingEcoTaxes();
            }

            if (e.Column.FieldName == "KeyId" && EcoTaxProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                e.Editor.RaiseEvent(new DevExpress.Xpf.Editors.EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
            }

        }

        /// <summary>
        /// Unlike the other grids this checks the selection for null first; an eco tax row left
        /// without ComplementKeyId is abandoned.
        /// </summary>
        private void TVEcoTaxes_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if (_viewModel.SelectedEcoTax != null && String.IsNullOrEmpty(_viewModel.SelectedEcoTax.ComplementKeyId))
            {
                try
                {
                    EcoTaxProductsGridC.View.CancelRowEdit();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Enter on an empty ComplementKeyId opens FindEcoTax with no filter; column navigation
        /// uses GetNextEditableColumnEcoTaxes and starts a new row after the last column.
        /// </summary>
        private void TVEcoTaxes_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var handled = false;
            if (e.Key == Key.Delete
             && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (EcoTaxProductsGridC.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    EcoTaxProductsGridC.View.CancelRowEdit();
                    return;
                }
                else
                {
                    _viewModel.EcoTaxes.Remove(_viewModel.SelectedEcoTax);
                    return;
                }
            }
            if (e.Key == Key.Return && EcoTaxProductsGridC.View.ActiveEditor != null)
            {
                GridColumn currentColumn = (GridColumn)EcoTaxProductsGridC.CurrentColumn;

                if (currentColumn.FieldName == "ComplementKeyId")
                {
                    object value = null;

                    value = EcoTaxProductsGridC.View.ActiveEditor.EditValue;

                    if ((value == null || (string)value == ""))
                    {
                        ItemEcoTax item;
                        if (_viewModel.FindEcoTax(out item, null))
                        {
                            EcoTaxProductsGridC.View.ActiveEditor.EditValue = item.KeyId;
                            EcoTaxProductsGridC.RefreshRow(EcoTaxProductsGridC.View.FocusedRowHandle);
                            e.Handled = true;
                        }
                        else
                        {
                            e.Handled = true;
                        }



                    }
                    handled = e.Handled;
                }

                if (!handled)
                {

                    Column nextEditableColumn = _viewModel.GetNextEditableColumnEcoTaxes(currentColumn.FieldName);
                    TableView currentGView = (TableView)(EcoTaxProductsGridC.View);

                    if (nextEditableColumn == null)
                    {
                        EcoTaxProductsGridC.View.ValidateEditor();

                        if (EcoTaxProductsGridC.View.ActiveEditor.HasValidationError)
                        {
                            e.Handled = true;
                            return;
                        }

                        nextEditableColumn = _viewModel.GetNextEditableColumnEcoTaxes("");

                        if (nextEditableColumn != null)
                        {
                            currentGView.CommitEditing();
                            currentGView.AddNewRow(false);
                            EcoTaxProductsGridC.CurrentColumn = EcoTaxProductsGridC.Columns[nextEditableColumn.FieldName];
                            currentGView.ShowEditor();
                            e.Handled = true;
                            return;
                        }

                        EcoTaxProductsGridC.CurrentColumn = EcoTaxProductsGridC.Columns[currentColumn.FieldName];
                        currentGView.ShowEditor();
                        e.Handled = true;
                        return;
                    }

                    EcoTaxProductsGridC.CurrentColumn = EcoTaxProductsGridC.Columns[nextEditableColumn.FieldName];
                    currentGView.ShowEditor();
                    e.Handled = true;
                }

            }
        }


        /// <summary>
        /// Cancels the pending new supplier row or removes SelectedItemSupplier from
        /// ItemSupplierData.
        /// </summary>
        void btInfo_DeleteItemSupplier(object sender, RoutedEventArgs args)
        {
            if (uiItemSupplierGrid.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                uiItemSupplierGrid.View.CancelRowEdit();
                return;
            }
            else
            {
                _viewModel.ItemSupplierData.Remove(_viewModel.SelectedItemSupplier);
                return;
            }
        }



        /// <summary>
        /// One-time editor setup for the supplier grid: a search button on SupplierId, a unit combo
        /// over the view model's ItemUnits keyed by Id and showing Description, and a currency
        /// combo over the global currency list keyed by KeyId. No cell validators are attached
        /// here; supplier rows are checked as a whole in uiItemSupplierTableView_ValidateRow.
        /// </summary>
        private void SetBindingItemSupplier()
        {
            ButtonInfo buttonInfoComplementKeyId = new ButtonInfo();
            buttonInfoComplementKeyId.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
            buttonInfoComplementKeyId.Content = RalnoRa.Utils.Localization.Language.Translate(37719);
            buttonInfoComplementKeyId.Click += new RoutedEventHandler(btInfo_ClickItemSupplier);

            DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings4 = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
            buttonEditSettings4.AllowDefaultButton = false;
            buttonEditSettings4.Buttons.Clear();
            buttonEditSettings4.Buttons.Add(buttonInfoComplementKeyId);

            DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings supplierComboEditorUnitOfMeasures = new DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings();
            supplierComboEditorUnitOfMeasures.ItemsSource = _viewModel.ItemUnits;
            supplierComboEditorUnitOfMeasures.ValueMember = "Id";
            supplierComboEditorUnitOfMeasures.DisplayMember = "Description";

            DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings supplierComboCurrency = new DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings();
            supplierComboCurrency.ItemsSource = RalnoRa.Utils.GlobalVars.GlobalCurrencyList;
            supplierComboCurrency.ValueMember = "KeyId";
            supplierComboCurrency.DisplayMember = "Description";

            uiItemSupplierGrid.Columns.GetColumnByFieldName("SupplierId").EditSettings = buttonEditSettings4;
            uiItemSupplierGrid.Columns.GetColumnByFieldName("UnitOfMeasure").EditSettings = supplierComboEditorUnitOfMeasures;
            uiItemSupplierGrid.Columns.GetColumnByFieldName("CurrencyKeyId").EditSettings = supplierComboCurrency;

            _viewModel.ValidationSetItemSupplier = true;

        }

        /// <summary>
        /// Opens the supplier search with the current cell value as ExtraData and writes whatever
        /// key comes back into the SupplierId editor, opening an editor first if none is active; an
        /// empty result is written as well. Returns true only when a key was chosen, which the
        /// Enter handler uses to decide whether to move on.
        /// </summary>
        private bool SearchItemSupplier(object currentValue)
        {
            var keyId = _viewModel.FindEntity(new CommandParameter { ExtraData = currentValue });

            TableView currentGView = (TableView)(uiItemSupplierGrid.View);

            // Force binding
            if (currentGView.ActiveEditor == null) currentGView.ShowEditor();

            currentGView.ActiveEditor.EditValue = keyId;
            uiItemSupplierGrid.RefreshRow(uiItemSupplierGrid.View.FocusedRowHandle);

            return !string.IsNullOrEmpty(keyId);
        }

        /// <summary>
        /// Answers the view model's request for UI errors. When the supplier grid has a validation
        /// error and is not visible, its error text is returned, the supplier panel is activated
        /// and the grid focused; otherwise the empty string reports no error.
        /// </summary>
        private string viewModel_CheckUIErrorsEventHandlerRequest(object sender, EventArgs e)
        {
            string finalErrorText = string.Empty;

            uiItemSupplierGrid.View.ValidateEditor();
            if (this.uiItemSupplierGrid.View.HasValidationError && !uiItemSupplierGrid.IsVisible)
            {
                finalErrorText = (string)this.uiItemSupplierGrid.View.ValidationError.ErrorContent;
                uiItemSupplierPanel.IsActive = true;
                uiItemSupplierGrid.Focus();
            }


            return finalErrorText;
        }



        /// <summary>
        /// Same search as Enter on an empty SupplierId, reached through the cell's button; if no
        /// editor can be opened, nothing happens.
        /// </summary>
        void btInfo_ClickItemSupplier(object sender, RoutedEventArgs args)
        {
            if (uiItemSupplierGrid.View.ActiveEditor == null) uiItemSupplierGrid.View.ShowEditor();
            if (uiItemSupplierGrid.View.ActiveEditor != null)
            {
                SearchItemSupplier(uiItemSupplierGrid.View.ActiveEditor.EditValue);
            }
        }

        #region Handle Item Supplier Grid Events
        /// <summary>
        /// Turns on GridColumCommitHelper.CommitOnValueChangedProperty for every column and gives
        /// DocumentHolder, when present, a text-editable button edit with a delete button. This
        /// handler is not unhooked, so it runs again on each Loaded with a fresh settings object.
        /// </summary>
        void uiItemSupplierGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ButtonInfo buttonInfoDeleteCustomer = new DevExpress.Xpf.Editors.ButtonInfo();
                buttonInfoDeleteCustomer.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Cancel;
                buttonInfoDeleteCustomer.Content = RalnoRa.Utils.Localization.Language.Translate(37409);
                buttonInfoDeleteCustomer.Click += new RoutedEventHandler(btInfo_DeleteItemSupplier);

                DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                buttonEditSettings.AllowDefaultButton = false;
                buttonEditSettings.IsTextEditable = true;
                buttonEditSettings.Buttons.Add(buttonInfoDeleteCustomer);

                foreach (var column in uiItemSupplierGrid.Columns)
                {
                    column.SetValue(RalnoRa.GC.Utils.GridColumCommitHelper.CommitOnValueChangedProperty, true);
                }

                if (uiItemSupplierGrid.Columns.GetColumnByFieldName("DocumentHolder") != null)
                {
                    uiItemSupplierGrid.Columns.GetColumnByFieldName("DocumentHolder").EditSettings = buttonEditSettings;
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Runs the one-time setup on the first editor shown, and on the new row's SupplierId
        /// raises EditValueChanged with equal old and new values.
        /// </summary>
        void uiItemSupplierTableView_ShownEditor(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            if (!_viewModel.ValidationSetItemSupplier)
            {
                SetBindingItemSupplier();
            }

            if (e.Column.FieldName == "SupplierId" && uiItemSupplierGrid.View.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                e.Editor.RaiseEvent(new DevExpress.Xpf.Editors.EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
            }
        }

        /// <summary>
        /// Enter handling for suppliers differs from the other grids. On the new row's SupplierId,
        /// an empty value opens the supplier search and a found supplier moves the editor on, while
        /// a typed value is left to the grid. On SupplierItemId the editor is only validated and
        /// Enter is left to the grid. Elsewhere Enter walks to the next editable column.
        /// </summary>
        private void uiItemSupplierTableView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete
             && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (uiItemSupplierGrid.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    uiItemSupplierGrid.View.CancelRowEdit();
                    return;
                }
                else
                {
                    _viewModel.ItemSupplierData.Remove(_viewModel.SelectedItemSupplier);
                    return;
                }
            }
            if (e.Key == Key.Return && uiItemSupplierGrid.View.ActiveEditor != null)
            {

                GridColumn currentColumn = (GridColumn)(uiItemSupplierGrid.CurrentColumn);
                TableView currentGView = (TableView)(uiItemSupplierGrid.View);

                if (currentColumn.FieldName == "SupplierId" && currentGView.FocusedRowHandle == GridControl.NewItemRowHandle)
                {

                    string currentEditValue = "";
                    if (uiItemSupplierGrid.View.ActiveEditor.EditValue != null)
                    {
                        currentEditValue = uiItemSupplierGrid.View.ActiveEditor.EditValue.ToString();
                    }

                    if (String.IsNullOrEmpty(currentEditValue))
                    {
                        if (SearchItemSupplier(null))
                        {
                            e.Handled = true;

                            var nextCol = _viewModel.GetNextEditableColumnItemSupplier(currentColumn.FieldName);
                            uiItemSupplierGrid.CurrentColumn = uiItemSupplierGrid.Columns[nextCol.FieldName];
                            uiItemSupplierGrid.View.ShowEditor();
                        }

                    }

                    return;
                }
                else if (currentColumn.FieldName == "SupplierItemId")
                {
                    uiItemSupplierGrid.View.ValidateEditor();
                    return;
                }

                // A next column of SupplierId is treated as the start of a new row: the current
                // row is validated and, if clean, committed and a new row added before the cursor
                // moves.
                Column nextEditableColumn = _viewModel.GetNextEditableColumnItemSupplier(currentColumn.FieldName);

                if (nextEditableColumn != null)
                {
                    if (nextEditableColumn.FieldName.Equals("SupplierId"))
                    {
                        // Validate before add need row
                        uiItemSupplierGrid.View.ValidateEditor();
                        if (!uiItemSupplierGrid.View.ActiveEditor.HasValidationError)
                        {
                            currentGView.CommitEditing();
                            currentGView.AddNewRow(false);
                        }
                    }

                    uiItemSupplierGrid.CurrentColumn = uiItemSupplierGrid.Columns[nextEditableColumn.FieldName];
                    currentGView.ShowEditor();
                    e.Handled = true;
                    return;
                }
                else
                {
                    // Validate before add need row
                    uiItemSupplierGrid.View.ValidateEditor();
                    if (uiItemSupplierGrid.View.ActiveEditor.HasValidationError)
                    {
                        e.Handled = true;
                        return;
                    }

                    nextEditableColumn = _viewModel.GetNextEditableColumnItemSupplier("");

                    if (nextEditableColumn != null)
                    {
                        if (currentGView.CommitEditing())
                        {
                            currentGView.AddNewRow(false);
                            uiItemSupplierGrid.CurrentColumn = uiItemSupplierGrid.Columns[nextEditableColumn.FieldName];
                            currentGView.ShowEditor();

                        }
                        e.Handled = true;
                        return;
                    }



                    // Without a starting column from the view model, the cursor falls back to
                    // SupplierId.
                    uiItemSupplierGrid.CurrentColumn = uiItemSupplierGrid.Columns["SupplierId"];
                    currentGView.ShowEditor();
                    e.Handled = true;
                    return;
                }


            }
        }

        /// <summary>
        /// New supplier rows get defaults: unit 1, an empty supplier item id, the current item's
        /// key and the global currency. The last supplier element becomes the selection, and if it
        /// has no SupplierId yet it takes the value already in the grid's SupplierId cell.
        /// </summary>
        void uiItemSupplierTableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            if (!_viewModel.ValidationSetItemSupplier)
            {
                SetBindingItemSupplier();
            }
            if (_viewModel.ItemSupplierData.Count > 0)
                _viewModel.SelectedItemSupplier = _viewModel.ItemSupplierData[_viewModel.ItemSupplierData.Count - 1];

            if (String.IsNullOrEmpty(_viewModel.SelectedItemSupplier.SupplierId))
                _viewModel.SelectedItemSupplier.SupplierId = (string)uiItemSupplierGrid.GetCellValue(e.RowHandle, "SupplierId");

            uiItemSupplierGrid.SetCellValue(e.RowHandle, "UnitOfMeasure", 1);
            uiItemSupplierGrid.SetCellValue(e.RowHandle, "SupplierItemId", "");
            uiItemSupplierGrid.SetCellValue(e.RowHandle, "ItemId", _viewModel.Item.KeyId);
            uiItemSupplierGrid.SetCellValue(e.RowHandle, "CurrencyKeyId", GlobalVars.GlobalCurrency.KeyId);
        }

        /// <summary>
        /// SupplierId and DocumentHolder can be edited only on the new row; on existing rows the
        /// editor is refused, so a saved row keeps its supplier.
        /// </summary>
        void uiItemSupplierTableView_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
            // cancela visualiazção de editar na linha que traz o artigo que já está inicializado
            if (e.Column.FieldName == "SupplierId" ||
                e.Column.FieldName == "DocumentHolder")
            {
                if (uiItemSupplierGrid.View.FocusedRowHandle != GridControl.NewItemRowHandle)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Delegates to ValidateSelectedItemSupplier. A failing row cannot commit and shows only
        /// the first entry of ErrorList, or no text when the list is empty.
        /// </summary>
        private void uiItemSupplierTableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
            var validationResponse = _viewModel.ValidateSelectedItemSupplier();

            if (!validationResponse.Success)
            {
                e.IsValid = false;
                e.Handled = true;
                if (validationResponse.ErrorList.Count > 0)
                {
                    e.ErrorContent = validationResponse.ErrorList[0];
                }
            }
        }

        /// <summary>
        /// NoAction stops the grid from showing its own invalid-row prompt; the user sees only the
        /// ErrorContent set in ValidateRow.
        /// </summary>
        private void uiItemSupplierTableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            e.ExceptionMode = DevExpress.Xpf.Grid.ExceptionMode.NoAction;
            e.Handled = true;
        }

        /// <summary>
        /// Keeps a supplier row's prices consistent. Editing NetPrice recomputes RetailPrice
        /// through CalculateTaxIncludedPrice, editing RetailPrice recomputes NetPrice through
        /// CalculateNetPrice, and these two and every discount edit set LastNetAmount to NetPrice
        /// less TotalPercentage percent of it, rounded to the currency's item decimals with halves
        /// away from zero.
        /// </summary>
        private void uiItemSupplierTableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // cutoff processing
            if (_viewModel.SelectedItemSupplier == null)
            {
                return;
            }

            // calc discounts
            var discounts = new CommonStructures.DiscountPercentage
            {
                Percentage1 = _viewModel.SelectedItemSupplier.Discount1,
                Percentage2 = _viewModel.SelectedItemSupplier.Discount2,
                Percentage3 = _viewModel.SelectedItemSupplier.Discount3
            };

            // Field names are compared in lower case, so the casing of the column FieldName does
            // not matter.
            switch (e.Column.FieldName.ToLower())
            {
                case "netprice":
                    _viewModel.SelectedItemSupplier.RetailPrice = _viewModel.CalculateTaxIncludedPrice(Convert.ToDecimal(e.Value));
                    // Example: NetPrice 19.99 with a TotalPercentage of 12.5 gives 19.99 - 2.49875
                    // = 17.49125, which rounds to 17.49 at two decimals; 2.345 would round to
                    // 2.35. NetPrice is read from the selected row, so this relies on the row
                    // already holding the edited value.
                    _viewModel.SelectedItemSupplier.LastNetAmount = Math.Round((_viewModel.SelectedItemSupplier.NetPrice) - ((_viewModel.SelectedItemSupplier.NetPrice) * (discounts.TotalPercentage / 100)), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                    break;
                case "retailprice":
                    _viewModel.SelectedItemSupplier.NetPrice = _viewModel.CalculateNetPrice(Convert.ToDecimal(e.Value));
                    _viewModel.SelectedItemSupplier.LastNetAmount = Math.Round((_viewModel.SelectedItemSupplier.NetPrice) - ((_viewModel.SelectedItemSupplier.NetPrice) * (discounts.TotalPercentage / 100)), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                    break;
                case "discount1":
                case "discount2":
                case "discount3":
                    _viewModel.SelectedItemSupplier.LastNetAmount = Math.Round((_viewModel.SelectedItemSupplier.NetPrice) - ((_viewModel.SelectedItemSupplier.NetPrice) * (discounts.TotalPercentage / 100)), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                    break;
            }
        }

        /// <summary>
        /// Adds attributes to the selected row in the supplier grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void set_itemSupplierAttribute_click(object sender, RoutedEventArgs e)
        {
            // try to load them up
            if (_viewModel.SelectedItemSupplier == null || !_viewModel.HasAttributes)
                return;

            // get most up to date data
            var item = JsonConvert.DeserializeObject<ItemBE>(JsonConvert.SerializeObject(_viewModel.Item));

            // build event arguments
            var eParam = new SelectItemAttributeEventArgs(item.AttributeInfo.Attributes, false, false)
            {
                ItemKeyid = _viewModel.Item.KeyId,
                ItemDescription = _viewModel.Item.Description
            };

            // build view
            var view = new SelectItemAttributeView(eParam);

            // show view
            view.ShowDialog();

            // if handled, apply the selected attributes
            if (eParam.Handle)
            {
                // The dialog worked on attributes from a JSON round-trip copy of the item, so its
                // choices reach the supplier row only through the ItemAttributesResult assigned
                // here.
                _viewModel.SelectedItemSupplier.ItemAttributes = eParam.ItemAttributesResult;

                // The attributes are validated as part of the whole row; if the row fails, they
                // are reset to null and the errors are shown, so this path never leaves a row
                // holding attributes that make it invalid. The grid is refreshed in both cases.
                var r = _viewModel.ValidateSelectedItemSupplier();
                r.CanShowErrorMessage = true;
                if (!r.Success)
                {
                    _viewModel.SelectedItemSupplier.ItemAttributes = null;
                    r.ShowErrorMessage();

                }
                uiItemSupplierGrid.RefreshData();
            }
        }
        #endregion



        private void uiAddNewItemUnits_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowItemUnitView();
        }

        /// <summary>
        /// Only a visible check box is guarded, and only when it is being checked: if
        /// VerifyIfCanChangeTaxOverProfit refuses, the change is cancelled and both EditValue and
        /// IsChecked are forced back to false. Unchecking is never blocked.
        /// </summary>
        private void taxOverProfit_EditValueChanging(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            var checkEdit = sender as DevExpress.Xpf.Editors.CheckEdit;
            if ((System.Windows.Visibility)checkEdit.Visibility == System.Windows.Visibility.Visible)
            {
                if ((bool)e.NewValue)
                {
                    if (!_viewModel.VerifyIfCanChangeTaxOverProfit())
                    {
                        e.Handled = true;
                        e.IsCancel = true;
                        (sender as DevExpress.Xpf.Editors.CheckEdit).EditValue = false;
                        checkEdit.IsChecked = false;
                    }
                }


            }

        }

        /// <summary>
        /// The select button calls UpdatePrinters with its default argument; the unmark button
        /// below passes false.
        /// </summary>
        private void SelectPrinter_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.UpdatePrinters();
        }

        private void UnmarkPrinter_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.UpdatePrinters(false);
        }

        /// <summary>
        /// Disables the whole view and opens a progress window titled with the item's key before
        /// the rebuild starts. rStock must be assigned before RebuildItemStock runs because the
        /// view model's progress and close requests use it; the view is enabled again only by the
        /// close request.
        /// </summary>
        private void RebuildStock_click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;

            rStock = new GenericProgressBarView(System.Windows.Application.Current.MainWindow, RalnoRa.Utils.Localization.Language.Translate(38013) + " \"" + _viewModel.Item.KeyId + "\"");


            rStock.Show();

            _viewModel.RebuildItemStock();
        }

        /// <summary>
        /// Forwards the main progress value and total to the window, with no detail text.
        /// </summary>
        private void _viewModel_ProgressBarStockRequest(object sender, ProgressBarEventArgs e)
        {
            rStock.SetCurrentProgressValue(e.MainProgress, e.MainTotal, "");
        }

        /// <summary>
        /// Closes the progress window and re-enables the view disabled by RebuildStock_click.
        /// </summary>
        private void _viewModel_ProgressBarStockCloseRequest(object sender, EventArgs e)
        {
            rStock.CloseProgressBarView();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Leaving one reference-margin field recomputes net prices and leaving the other
        /// recomputes retail prices; the calculate button passes true to
        /// UpdateRetailPricesByRefMargin.
        /// </summary>
        private void TextEdit_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.UpdateNetPricesByRefMargin();
        }

        private void TextEdit_LostFocus_1(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.UpdateRetailPricesByRefMargin();
        }

        /// <summary>
        /// Progress window of the current stock rebuild, replaced on every RebuildStock_click.
        /// </summary>
        private GenericProgressBarView rStock;


        private void calculateByMargin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.UpdateRetailPricesByRefMargin(true);
        }

        #region Taxes UseGoods
        /// <summary>
        /// Answers the static request by opening the general configuration view for
        /// XConfigViewModel through ViewHelper, then marks the request handled.
        /// </summary>
        private void RequestTaxUseGoodsHandler(object sender, RequestEventArgsViewModel e)
        {
            var _vh = new ViewHelper();
            var cmd = new CommandParameter();
            cmd.CommandId = "GeneralConfigs";
            cmd.Parameter1 = typeof(XConfigViewModel);
            _vh.ShowView(cmd);

            e.Handled = true;
        }
        #endregion

        #region Item Categories
        private void NewItemCategorie(object sender, RoutedEventArgs e)
        {
            ShowCategoriesView();
        }

        /// <summary>
        /// Categories live in the item's dictionary keyed by Id. Removal raises change notification
        /// for ItemCategories and refreshes the grid; a selected category missing from the
        /// dictionary is ignored.
        /// </summary>
        private void RemoveItemCategorie(object sender, RoutedEventArgs e)
        {
            if (ItemCategoriesGrid.SelectedItem != null)
            {
                var category = (ItemCategories)ItemCategoriesGrid.SelectedItem;
                if (_viewModel.Item.Categories.ContainsKey(category.Id))
                {
                    _viewModel.Item.Categories.Remove(category.Id);
                    _viewModel.RaisePropertyChanged("ItemCategories");
                    ItemCategoriesGrid.RefreshData();
                }
            }
        }

        private void ItemCategoriesGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowCategoriesView();
        }
        #endregion

        /// <summary>
        /// Opens the category CRUD dialog with the grid's selection preselected by Id. After it
        /// closes, however it was closed, each selected category with a non-zero Id is added to the
        /// item or replaces the entry with the same Id. Example: with {3} on the item and {3, 5, 0}
        /// selected, entry 3 is replaced, 5 is added and 0 is skipped.
        /// </summary>
        private void ShowCategoriesView()
        {
            var viewModel = new GenericCrudViewModel<ItemCategories>(new ItemCategoriesPresenter());
            if (ItemCategoriesGrid.SelectedItem != null)
            {
                viewModel.SelectedObject = viewModel.Data.FirstOrDefault(x => x.Id == ((ItemCategories)(ItemCategoriesGrid.SelectedItem)).Id);
            }

            var crudView = new GenericCrudView(viewModel);
            crudView.ShowDialog();

            if (crudView.uiDataGrid.SelectedItems != null)
            {
                foreach (ItemCategories item in  crudView.uiDataGrid.SelectedItems)
                {
                    if (item.Id != 0)
                    {
                        if (_viewModel.Item.Categories.ContainsKey(item.Id))
                        {
                            _viewModel.Item.Categories[item.Id] = item;
                        }
                        else
                        {
                            _viewModel.Item.Categories.Add(item.Id, item);
                        }
                    }
                }
                _viewModel.RaisePropertyChanged("ItemCategories");
                ItemCategoriesGrid.RefreshData();
            }
        }

        /// <summary>
        /// Opens the fixed cost price help flyout; a click while it is open changes nothing.
        /// </summary>
        private void ShowFixedCostPriceHelp(object sender, RoutedEventArgs e)
        {
            if (!FixedCostPriceHelpFlyout.IsOpen)
            {
                FixedCostPriceHelpFlyout.IsOpen = true;
            }
        }

        #region Item Attributes
        /// <summary>
        /// A null dialog result counts as accepted because of the ?? true. The new attribute list
        /// replaces the old one, the price matrix is cleared when the attribute set changed, both
        /// attribute grids are refreshed and the barcode rule is re-checked.
        /// </summary>
        private void ManageItemAttributesClick(object sender, RoutedEventArgs e)
        {
            var itemAttributeMappingView = new ItemAttributeMappingView(_viewModel.Item, !_viewModel.WhithoutDocuments);
            if (itemAttributeMappingView.ShowDialog() ?? true)
            {
                var newItemAttributes = itemAttributeMappingView.GetItemAttributes();

                var clearMatrix = false;
                // Example: old Ids {1,2} and new {2,1} intersect in two Ids, so the matrix is
                // kept; new {2,3} intersects in one only and clears it. An empty new list or a
                // different count always clears.
                if (newItemAttributes.Count == 0 || _viewModel.ItemAttributes.Count != newItemAttributes.Count)
                {
                    clearMatrix = true;
                }
                else
                {
                    clearMatrix = !(_viewModel.ItemAttributes.Select(x => x.Id).Intersect(newItemAttributes.Select(x => x.Id)).Count() == newItemAttributes.Count());
                }

                _viewModel.ItemAttributes = newItemAttributes;
                if (clearMatrix)
                {
                    _viewModel.ClearMatrixPrices();
                }

                ItemAttributesPriceMatrix.RefreshData();
                ItemAttributesStockQuantity.RefreshData();

                BarcodeAttributeMaskIdChanged(null, null);
            }
        }
        #region Barcode and reference
        /// <summary>
        /// Regenerates the barcode only for a new item, with automatic barcode and reference on,
        /// barcode type Attributes, an item that has attributes and a chosen mask whose attributes
        /// match the item's; any other case leaves the barcode alone. The arguments are never read,
        /// so the null call after the attribute dialog works.
        /// </summary>
        private void BarcodeAttributeMaskIdChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            var globalConfig = GlobalVars.GlobalXConfigBE;

            if (_viewModel.IsNew && globalConfig.OtherConfigurations.BarCodeRefAuto && _viewModel.BarcodeType == (byte)BarcodeTypeEnum.Attributes)
            {
                if (_viewModel.Item.AttributeInfo != null && _viewModel.Item.AttributeInfo.HasAttributes)
                {
                    var mask = GlobalVars.ItemAttributeMaskManager.ListBarcodeMasks.FirstOrDefault(x => x.Id == _viewModel.BarcodeAttributeMaskId);
                    if (mask != null && _viewModel.Item.AttributeInfo.AttributesAreTheSame(mask.Attributes))
                    {
                        generateNewBarcode(BarcodeTextBox, null);
                    }
                }
            }
        }
        #endregion
        #region Attribute Prices
        /// <summary>
        /// Chooses the price editor. With existing prices the stored mode decides: matrix resets
        /// the initial matrix, rules opens the rules dialog. Without prices, attributes that ask
        /// for a price are counted: more than three go straight to price rules, one to three let
        /// the user pick matrix or rules, none shows a warning. Example: 4 such attributes open
        /// rules, 2 open the mode choice.
        /// </summary>
        private void ManageItemAttributesPricesClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.Item.AttributeInfo.HasAttributes)
            {
                if (_viewModel.Item.AttributeInfo.AttributePriceInfo.HasPrices)
                {
                    if (_viewModel.Item.AttributeInfo.AttributePriceInfo.PriceMode == ItemAttributePriceMode.PriceMatrix)
                    {
                        _viewModel.SetInitialPriceMatrix();
                    }
                    else if (_viewModel.Item.AttributeInfo.AttributePriceInfo.PriceMode == ItemAttributePriceMode.PriceRules)
                    {
                        var itemAttributePriceRulesView = new ItemAttributePriceRulesView(_viewModel.Item);
                        if (itemAttributePriceRulesView.ShowDialog() ?? true)
                        {
                            // Accepting the rules dialog, or closing it with no result, records
                            // PriceRules as the mode and stores the prices it produced.
                            _viewModel.Item.AttributeInfo.PriceMode = ItemAttributePriceMode.PriceRules;
                            _viewModel.ItemAttributePrices = itemAttributePriceRulesView.GetItemAttributePrices();
                        }
                    }
                }
                else
                {
                    var numUsableAttributes = _viewModel.Item.AttributeInfo.Attributes.Count(x => x.AskPrice);

                    if (numUsableAttributes > 0)
                    {
                        if (numUsableAttributes > 3)
                        {
                            var itemAttributePriceRulesView = new ItemAttributePriceRulesView(_viewModel.Item);
                            if (itemAttributePriceRulesView.ShowDialog() ?? true)
                            {
                                _viewModel.Item.AttributeInfo.PriceMode = ItemAttributePriceMode.PriceRules;
                                _viewModel.ItemAttributePrices = itemAttributePriceRulesView.GetItemAttributePrices();
                            }
                        }
                        else
                        {
                            var itemAttributePriceModeView = new ItemAttributePriceModeView();
                            if (itemAttributePriceModeView.ShowDialog() ?? true)
                            {
                                if (itemAttributePriceModeView.GetPriceMode() == ItemAttributePriceMode.PriceMatrix)
                                {
                                    _viewModel.SetInitialPriceMatrix();
                                }
                                else if (itemAttributePriceModeView.GetPriceMode() == ItemAttributePriceMode.PriceRules)
                                {
                                    var itemAttributePriceRulesView = new ItemAttributePriceRulesView(_viewModel.Item);
                                    if (itemAttributePriceRulesView.ShowDialog() ?? true)
                                    {
                                        _viewModel.Item.AttributeInfo.PriceMode = ItemAttributePriceMode.PriceRules;
                                        _viewModel.ItemAttributePrices = itemAttributePriceRulesView.GetItemAttributePrices();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41376), RalnoRa.Utils.Localization.Language.Translate(41377));
                    }
                }
            }
            else
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41376), RalnoRa.Utils.Localization.Language.Translate(41378));
            }
        }

        /// <summary>
        /// Matrix prices are cleared only after a Yes/No question whose default answer is Yes.
        /// </summary>
        private void ClearMatrixPrices(object sender, RoutedEventArgs e)
        {
            var res = RalnoRa.Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(41380), RalnoRa.Utils.Localization.Language.Translate(41379), RalnoRa.Framework.MessageButton.YesNo, RalnoRa.Framework.MessageImage.Question, RalnoRa.Framework.MessageResult.Yes);
            if (res == RalnoRa.Framework.MessageResult.Yes)
            {
                _viewModel.ClearMatrixPrices();
            }
        }
        #endregion
        #endregion

        #region Batches
        /// <summary>
        /// Batch and serial number type buttons only forward to the view model, which opens the
        /// views.
        /// </summary>
        void AddNewBatchType(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowBatchTypeView();
        }

        void AddNewSerialNumberType(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowSerialNumberTypeView();
        }

        void ShowItemTraceability(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowItemTraceability();
        }

        /// <summary>
        /// Each batch row's button carries its ItemBatchStock in Tag; a sender that is not a
        /// Button, or a Tag of another type, is ignored.
        /// </summary>
        void ShowBatchEditor(object sender, RoutedEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;
            if (btn == null)
            {
                return;
            }
            

            var itemBatch = btn.Tag as ItemBatchStock;
            if (itemBatch == null)
            {
                return;
            }

            _viewModel.ShowBatchEditor(itemBatch);
        }
        #endregion
        #region SerialNumbers
        void ShowItemSerialNumberTraceability(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowItemSerialNumberTraceability();
        }

        /// <summary>
        /// Same rule for serial numbers: the button's Tag must be an ItemSerialNumberStock,
        /// otherwise nothing happens.
        /// </summary>
        void ShowSerialNumberEditor(object sender, RoutedEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;
            if (btn == null)
            {
                return;
            }


            var itemBatch = btn.Tag as ItemSerialNumberStock;
            if (itemBatch == null)
            {
                return;
            }

            _viewModel.ShowSerialNumberEditor(itemBatch);
        }
        #endregion

        #region Composite Details
        private void RemoveCompositeDetail_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteCurrentCompositeDetail();
        }

        private void AddCompositeDetail_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.AddCurrentCompositeDetail();
        }

        private void OrderUpCompositeDetail_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.CurrentCompositeDetailOrderUp();
        }

        private void OrderDownCompositeDetail_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.CurrentCompositeDetailOrderDown();
        }

        /// <summary>
        /// Layout is updated before the data refresh when the view model reports changed composite
        /// details.
        /// </summary>
        private void _viewModel_CompositeDetailsGridUpdateRequest(object sender, EventArgs e)
        {
            CompositeDetailsGrid.UpdateLayout();
            CompositeDetailsGrid.RefreshData();
        }

        private void _viewModel_CompositeDetailFormInitFocus(object o, EventArgs e)
        {
            CompositeDetailTypeComboBox.Focus();
        }

        /// <summary>
        /// Enter in the quantity field adds the detail when adding is possible, unless the quantity
        /// type is unlimited.
        /// </summary>
        private void CompositeDetailQuantityTextEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_viewModel.IsUnlimitedQuantityType && _viewModel.CanAddCurrentCompositeDetail && e.Key == Key.Return)
            {
                _viewModel.AddCurrentCompositeDetail();
            }
        }

        /// <summary>
        /// On the quantity type combo, Enter adds the detail unless the type is ranged. Otherwise,
        /// or whenever adding is not possible, Enter moves focus to the next control, so the ranged
        /// limits can be filled in.
        /// </summary>
        private void CompositeDetailQuantityTypeComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_viewModel.IsRangedQuantityType && _viewModel.CanAddCurrentCompositeDetail && e.Key == Key.Return)
            {
                _viewModel.AddCurrentCompositeDetail();
                return;
            }
            
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
        }

        /// <summary>
        /// For ranged quantity types the detail is added from the maximum field instead.
        /// </summary>
        private void CompositeDetail_MaxRangedQuantityTextEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_viewModel.IsRangedQuantityType && _viewModel.CanAddCurrentCompositeDetail && e.Key == Key.Return)
            {
                _viewModel.AddCurrentCompositeDetail();
            }
        }

        private void CompositeDetail_ActivateCompositeTab(object s, EventArgs e)
        {
            Composite.IsActive = true;
        }

        /// <summary>
        /// Only rows that are CompositeDetailDummy load into the form: the original detail behind
        /// the dummy becomes the current detail, its properties are announced again and focus goes
        /// to the type combo.
        /// </summary>
        private void CompositeDetailsGrid_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (CompositeDetailsGrid.SelectedItem != null && (CompositeDetailsGrid.SelectedItem is ItemViewModel.CompositeDetailDummy))
            {
                _viewModel.CurrentCompositeDetail = (CompositeDetailsGrid.SelectedItem as ItemViewModel.CompositeDetailDummy).OriginalDetail;
                _viewModel.RaisePropertiesCompositeDetail();
                CompositeDetailTypeComboBox.Focus();
            }
        }
        #endregion

        #region ItemContractMaxQuantityTextEdit_KeyDown

        /// <summary>
        /// Enter in the maximum quantity field adds the contract detail when the view model allows
        /// it.
        /// </summary>
        private void ItemContractMaxQuantityTextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (_viewModel.CanAddCurrentItemContractDetail && e.Key == Key.Return)
            {
                _viewModel.AddCurrentItemContractDetail();
            }
        }

        private void AddItemContractDetail_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.AddCurrentItemContractDetail();
        }

        private void RemoveItemContractDetail_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RemoveCurrentItemContractDetail();
        }

        private void _viewModel_ItemContractDetailsFormInitFocus(object sender, EventArgs e)
        {
            ItemContractDetailTypeComboBox.Focus();
        }

        /// <summary>
        /// Layout is updated before the refresh when the view model reports changed contract
        /// details.
        /// </summary>
        private void _viewModel_ItemContractDetailsGridUpdateRequest(object sender, EventArgs e)
        {
            ItemContractDetailsGrid.UpdateLayout();
            ItemContractDetailsGrid.RefreshData();
        }
        #endregion

        /// <summary>
        /// The request data arrives in sender as a tuple of the item and its attribute quantity
        /// list; anything else is ignored. Accepting the dialog stores the quantities through
        /// SetQuantities, while cancelling clears the list itself, so the caller holding that list
        /// sees it empty.
        /// </summary>
        private void _viewModel_ItemAttributesQuantityRequest(object sender, EventArgs e)
        {
            if (sender != null && sender is Tuple<ItemBE, List<ItemAttributeQuantity>>)
            {
                var eParams = (Tuple<ItemBE, List<ItemAttributeQuantity>>)sender;
                // The dialog title is the translated format text filled with the item's key and
                // description.
                var dialogTitle = string.Format(RalnoRa.Utils.Localization.Language.Translate(39653), eParams.Item1.KeyId, eParams.Item1.Description);

                var itemQtys = new ItemAttributesQuantityAndPrice(eParams.Item1, eParams.Item2);

                var dialog = new RalnoRa.GC.Views.CustomControls.GenericDialogView(itemQtys, dialogTitle, x => { x.DialogResult = true; }, x => { x.DialogResult = false; });
                dialog.SetExtraControls(itemQtys.GetExtraControl());
                if (dialog.ShowDialog() == true)
                {
                    itemQtys.SetQuantities();
                }
                else
                {
                    eParams.Item2.Clear();
                }
            }
        }
    }
}
