/*
 * Drives the editing screen for a sales promotion campaign: it binds a campaign tree and a grid of
 * promotion details to a view model and presenter, and performs the UI-only work the view model
 * asks for through events (a file picker, a document-definition dialog, an import progress
 * window). The constructor snapshots the layout defined in markup as the default settings and
 * subscribes to those events; the Loaded handler then restores the saved layout, installs the Id
 * lookup button and attaches cell validation. Key and button handlers on the grid resolve item or
 * family codes through lookup dialogs and step the cursor column by column, committing the row and
 * opening a new one after the last editable column. All grid handlers share the view model's
 * PromoDetails_SelectedPromoDetail as the current row, refreshing it from the grid selection
 * before they act.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using MahApps.Metro.Controls;
using SolitaireGames;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Business;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils.NotifyMessage;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Views
{
    public partial class CampaignsView : UserControl, IView<CampaignsViewModel>
    {
        CampaignsViewModel _viewModel;
        CampaignsPresenter _presenter;
        NotifyMessageManager _notifyMessageMgr;
        GenericProgressBarView importPBView;
        /// <summary>
        /// Layout snapshot taken in the constructor; returned by DefaultSettings and passed to
        /// RestoreLayout as the fallback.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        MemoryStream ms = new MemoryStream();

        

        public CampaignsView(CampaignsViewModel ViewModel)
        {
            this.InitializeComponent();

            this._viewModel = ViewModel;
            _presenter = (CampaignsPresenter)ViewModel.Presenter;

            treeView.ItemsSource = _viewModel.CampaignTree;          
            PromoDetailsGrid.View.EnterMoveNextColumn = true;

            MemoryStream ms = new MemoryStream();
            // This runs before View_Loaded calls LoadSettings, so the serialized layout is the one
            // defined in markup rather than a restored user layout, which is what makes it usable
            // as the default.
            uiLayoutManager.SaveLayoutToStream(ms);
            // The layout bytes are stored as a Base64 string together with the panel names and
            // panel count of the layout manager.
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(
                Convert.ToBase64String(ms.ToArray()),
                uiLayoutManager.GetPanelsName(),
                uiLayoutManager.GetPanelsCount());
            
            // The view model raises these events when it needs something only the view can do; the
            // same five handlers are detached in the finalizer.
            _viewModel.RequestPDTDocumentDefinition += RequestPDTDocumentDefinition;
            _viewModel.RequestSelectPDTFile += _viewModel_RequestSelectPDTFile;
            _viewModel.ImportItemsRequest += _viewModel_ImportItemsRequest;
            _viewModel.ProgressBarImportRequest += _viewModel_ProgressBarImportRequest;
            _viewModel.ProgressBarImportCloseRequest += _viewModel_ProgressBarImportCloseRequest;
            this.Loaded += View_Loaded;
        }

        // This destructor is called when the object is going to be destroyed.
        ~CampaignsView()
        {
            if (_viewModel == null) return;
            // Detaches exactly the five handlers that the constructor attached.
            _viewModel.RequestPDTDocumentDefinition -= RequestPDTDocumentDefinition;
            _viewModel.RequestSelectPDTFile -= _viewModel_RequestSelectPDTFile;
            _viewModel.ImportItemsRequest -= _viewModel_ImportItemsRequest;
            _viewModel.ProgressBarImportRequest -= _viewModel_ProgressBarImportRequest;
            _viewModel.ProgressBarImportCloseRequest -= _viewModel_ProgressBarImportCloseRequest;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the setup run only once, even if Loaded is raised again;
            // otherwise SetBinding would attach a second Validate handler to every column and
            // AddButtonEdit would rebuild the Id editor.
            this.Loaded -= View_Loaded;
            // The view model is notified first, then the layout is restored, then the Id lookup
            // button and cell validation are installed.
            _viewModel.OnViewLoaded();
            LoadSettings();
            AddButtonEdit();
            SetBinding();
        }

        private void RequestPDTDocumentDefinition(object sender, RequestEventArgsViewModel e)
        {
            var view = new PDTDocumentDefinitionView(new PDTDocumentDefinitionViewModel());
            view.ShowDialog();
        }

        private void _viewModel_RequestSelectPDTFile(object sender, RequestSelectPDTFileEventArgs e)
        {
            // The chosen path is returned through the event args: selectedFile with Handled set to
            // true on OK, and Handled set to false when the dialog is cancelled, so the view model
            // can tell the two apart.
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "Files (*.txt, *.csv) | *.txt; *.csv";
            dialog.InitialDirectory = e.Path;
            dialog.Title = Language.Translate(34112);


            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                e.selectedFile = dialog.FileName;
                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        private void _viewModel_ImportItemsRequest(object sender, EventArgs e)
        {
            // The whole view is disabled while an import runs and re-enabled in
            // _viewModel_ProgressBarImportCloseRequest. importPBView is created only here, so this
            // event must come before any progress or close event.
            this.IsEnabled = false;
            importPBView = new GenericProgressBarView(Application.Current.MainWindow, Language.Translate(41464));
            importPBView.Show();
        }

        private void _viewModel_ProgressBarImportRequest(object sender, ProgressBarEventArgs e)
        {
            // Only the main progress value and total are shown; the text argument is left empty.
            importPBView.SetCurrentProgressValue(e.MainProgress, e.MainTotal, "");
        }

        private void _viewModel_ProgressBarImportCloseRequest(object sender, EventArgs e)
        {
            // Closes the window opened in _viewModel_ImportItemsRequest and re-enables the view.
            importPBView.CloseProgressBarView();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Adds the search button to the editor of the Id column of the promotion details grid.
        /// </summary>
        private void AddButtonEdit()
        {
            // Nothing is installed while the view model has no Model, which leaves the Id column
            // with its default editor.
            if (this._viewModel.Model!=null) { 
                var btInfo = new ButtonInfo();
                btInfo.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Right;
                btInfo.Content = Language.Translate(33475);
                btInfo.Click += btInfo_Click;

                var Template = new ButtonEditSettings();
                // The editor's default button is turned off and the button list is cleared, so the
                // lookup button is the only one shown.
                Template.AllowDefaultButton = false;
                Template.Buttons.Clear();
                Template.Buttons.Add(btInfo);

                PromoDetailsGrid.Columns.GetColumnByFieldName("Id").EditSettings = Template;
            }
 
        }

        
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            // The column is captured before any handler code moves CurrentColumn, so the
            // next-column lookup further down starts from the column the button was clicked in.
            var column = (GridColumn)PromoDetailsGrid.CurrentColumn;

            if (column.FieldName == "Id")
            {
                // The grid selection is copied into the view model first so that the Item or
                // Family branch below uses the row on screen.
                if (PromoDetailsGrid.SelectedItem is PromoItemBE) { 
                    _viewModel.PromoDetails_SelectedPromoDetail = (PromoItemBE)PromoDetailsGrid.SelectedItem;
                }
                if (_viewModel.PromoDetails_SelectedPromoDetail!=null) { 
                    if (_viewModel.PromoDetails_SelectedPromoDetail.Type== PromoType.Item)
                    {
                        ItemBE item;
                        // FindItem shows a lookup and returns the chosen item through the out
                        // parameter. On success its KeyId is written into the open editor and the
                        // cursor jumps to RetailPriceHolder; on failure Handled stops the column
                        // navigation below.
                        if (_presenter.FindItem(out item))
                        {
                            PromoDetailsGrid.View.ActiveEditor.EditValue = item.KeyId;
                            PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["RetailPriceHolder"];
                            PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                        }
                        else
                            e.Handled = true;
                    }
                    else
                    {
                        ItemGroupBE itemGroup;
                        // Any Type other than Item is looked up as an item group, and its numeric
                        // Id is written into the editor as a string.
                        if (_presenter.FindItemGroup(out itemGroup))
                        {
                            PromoDetailsGrid.View.ActiveEditor.EditValue = itemGroup.Id.ToString();
                            PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["RetailPriceHolder"];
                            PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                        }
                        else
                            e.Handled = true;
                    }
                }
                else
                {
                    // With no current detail the Id is cleared, the cursor goes back to Type and a
                    // new empty PromoItemBE becomes the current detail.
                    PromoDetailsGrid.View.ActiveEditor.EditValue = "";
                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                    _viewModel.PromoDetails_SelectedPromoDetail = new PromoItemBE();
                }
            }
            if (! e.Handled)
            {
                // The presenter gives the editable column after the given field name; null means
                // the clicked column was the last editable one. When a next column exists, nothing
                // more happens here.
                var nextEditableColumn = _presenter.GetNextEditableColumn(column.FieldName);
                var dataview = (TableView)PromoDetailsGrid.View;

                if (nextEditableColumn == null)
                {
                    // The value of the last column must validate before the row is committed; if
                    // it fails, the cursor stays put.
                    PromoDetailsGrid.View.ValidateEditor();
                    if (PromoDetailsGrid.View.ActiveEditor.HasValidationError)
                    {
                        e.Handled = true;
                        return;
                    }
                    // An empty field name asks for the first editable column, used as the starting
                    // column of the new row.
                    nextEditableColumn = _presenter.GetNextEditableColumn("");
                    if (nextEditableColumn != null)
                    {
                        if (_viewModel.PromoDetails_SelectedPromoDetail!=null) {
                           // The row is committed and a new row is started only once the current
                           // detail has a non-empty Id; otherwise the cursor goes back to Type so
                           // the user completes the row first.
                           if (_viewModel.PromoDetails_SelectedPromoDetail.Id != "")
                            {
                                dataview.CommitEditing();
                                dataview.AddNewRow();
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[nextEditableColumn.FieldName];
                                dataview.ShowEditor();
                                e.Handled = true;
                                return;
                            }
                            else
                            {
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                                return;
                            }
                        }
                        else{
                            PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                            return;
                        }
                        
                    }

                    // Reached only when the presenter gives no first column either: the cursor
                    // stays on the same column and its editor is reopened.
                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[column.FieldName];
                    dataview.ShowEditor();
                    e.Handled = true;
                }
            
            
            }
            
        }

        
        #region Save, Restore layout & state
        public CampaignsViewModel ViewModel { get { return _viewModel; } }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        public object Ribbon { get { return MainRibbon; } }
        public string ViewId { get { return _viewModel.ViewId; } }

        public void Show(object Entity)
        {
            // DataContext is set before SalePromo so the bindings are in place when the entity is
            // assigned.
            this.DataContext = _viewModel;
            _viewModel.SalePromo = (SalesPromoBE)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Show()
        {
            this.DataContext = _viewModel;
            this.Visibility = Visibility.Visible;
            // With no entity given, the view model is asked to create a new one, with the command
            // parameter "SalePromo".
            _viewModel.NewEntity(new CommandParameter("SalePromo"));
        }

        public void Close()
        {
            try
            {
                // When the view is hosted in a ContentPresenter inside a DocumentPanel, the panel
                // is marked closed. Any exception is discarded so that the view model and the
                // ViewClosed subscribers are notified in every case.
                var cPresenter = this.Parent as ContentPresenter;

                if (cPresenter != null)
                {
                    var layoutPanel = cPresenter.Parent as DocumentPanel;

                    if (layoutPanel != null)
                    {
                        layoutPanel.Closed = true;
                    }
                }
            }
            catch (Exception ex) { }

            // The view model is told first, then ViewClosed is raised.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The args carry the view model's ViewId so the listener can tell which view
                // closed.
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        #endregion

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves keyboard focus to the next control in the view.
            if (e.Key == Key.Return)
                RalnoRa.GC.Utils.Utils.FocusNext();

        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the Uid of the clicked CheckBox in the static CheckBoxId.checkBoxId.
            CheckBoxId.checkBoxId = ((CheckBox)sender).Uid;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        #region IView

        ViewModelBase IView.ViewModel { get { return _viewModel; } }

        public WindowTypes Type { get { return WindowTypes.Entity; } }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup { get { return uiRootGroup; } }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public object ExtraFieldsPanel
        {
            // Looks up the layout item whose name is Utils.ExtraFieldsPanelName.
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        public bool AllowIncludeReports { get { return false; } }

        public object DockLayoutManager{ get { return uiLayoutManager; }}

        public RalnoRa.Framework.ViewModelBase ViewModelBase { get { return ViewModel; } }

        public void SaveSettings()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // The layout is serialized to Base64 in the same way as the default snapshot in
                // the constructor, and then stored with the view model through SaveViewSettings;
                // any exception is discarded.
                uiLayoutManager.SaveLayoutToStream(ms);
                
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));

               
               
            }
            catch (Exception ex)
            {
                
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The saved layout is restored for the given mode, with the constructor snapshot
                // as the default; any exception is discarded, so the markup layout simply stays in
                // place.
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception ex)
            { }
        }

        public string GetSettingsId() { return string.Empty; }

        public bool UseViewId { get { return false; } }
        #endregion
        #region Action to delete a row from a Grid
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The check is for exact equality with Control, so Ctrl+Shift+Delete or
            // Ctrl+Alt+Delete does not delete a row.
            if (e.Key == Key.Delete && Keyboard.Modifiers== ModifierKeys.Control)
            {
                

                // Check if the focused row is under edition
                if (PromoDetailsGrid.View.FocusedRowHandle== DevExpress.Xpf.Grid.GridControl.NewItemRowHandle)
                {
                    // The new-item row is not yet in PromoDetails, so it is discarded by
                    // cancelling its edit instead of being removed from the list.
                    PromoDetailsGrid.View.CancelRowEdit();
                    return;
                }
                // Other rows are removed through the current detail rather than the focused grid
                // row, and then the grid is refreshed.
                _viewModel.PromoDetails.Remove(_viewModel.PromoDetails_SelectedPromoDetail);
                PromoDetailsGrid.RefreshData();
            }
            else if (e.Key == Key.Return && PromoDetailsGrid.View.ActiveEditor != null)
            {

                // Enter follows the same steps as btInfo_Click, except that after an Id is
                // resolved the cursor moves to DescriptionHolder, and a typed Id is resolved
                // without opening a dialog.
                var column = (GridColumn)PromoDetailsGrid.CurrentColumn;

                if (column.FieldName == "Id")
                {
                    object originalValue = null;
                    // The text typed by the user is read before anything below changes the editor.
                    originalValue = PromoDetailsGrid.View.ActiveEditor.EditValue;


                    if (PromoDetailsGrid.SelectedItem is PromoItemBE)
                    {
                        _viewModel.PromoDetails_SelectedPromoDetail = (PromoItemBE)PromoDetailsGrid.SelectedItem;
                    }

                    if (_viewModel.PromoDetails_SelectedPromoDetail!=null) { 
                       if (_viewModel.PromoDetails_SelectedPromoDetail.Type == PromoType.Item)
                        {
                            // An empty Id opens the item lookup; a typed Id is resolved with
                            // FindItem on the view model instead.
                            if (originalValue == null || (string)originalValue == "")
                            {
                                ItemBE item;
                                if (_presenter.FindItem(out item))
                                {
                                    PromoDetailsGrid.View.ActiveEditor.EditValue = item.KeyId;
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                    PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);

                                }
                                else
                                    e.Handled = true;
                            }
                            else
                            {
                                // A code that resolves is replaced by the item's KeyId, so the
                                // cell holds the item's key; a code that does not resolve is left
                                // as typed and is then rejected by CellValueValidate.
                                ItemBE item = _viewModel.FindItem((string)originalValue);
                                if (item!=null)
                                {
                                    PromoDetailsGrid.View.ActiveEditor.EditValue = item.KeyId;
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                    PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                                }
                                
                            }
                        }
                        else
                        {
                            if (originalValue == null || (string)originalValue == "")
                            {
                                ItemGroupBE itemGroup;
                                if (_presenter.FindItemGroup(out itemGroup))
                                {
                                    PromoDetailsGrid.View.ActiveEditor.EditValue = itemGroup.Id.ToString();
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                    PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                                }
                                else
                                    e.Handled = true;
                            }
                            else
                            {
                                // A typed family Id is written back as typed; it is checked only
                                // by the Id case in CellValueValidate.
                                PromoDetailsGrid.View.ActiveEditor.EditValue = (string)originalValue;
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                            }
                        }
                    }
                    else
                    {
                        PromoDetailsGrid.View.ActiveEditor.EditValue = "";
                        PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                        _viewModel.PromoDetails_SelectedPromoDetail = new PromoItemBE();
                    }

                }

                if (!e.Handled)
                {
                    // From here the steps repeat the navigation in btInfo_Click: commit the row
                    // and start a new one after the last editable column, otherwise stay or return
                    // to Type.
                    var nextEditableColumn = _presenter.GetNextEditableColumn(column.FieldName);
                    var dataview = (TableView)PromoDetailsGrid.View;

                    if (nextEditableColumn == null)
                    {
                        PromoDetailsGrid.View.ValidateEditor();
                        if (PromoDetailsGrid.View.ActiveEditor.HasValidationError)
                        {
                            e.Handled = true;
                            return;
                        }
                        nextEditableColumn = _presenter.GetNextEditableColumn("");
                        if (nextEditableColumn != null)
                        {
                            if (_viewModel.PromoDetails_SelectedPromoDetail!=null) {
                                if (_viewModel.PromoDetails_SelectedPromoDetail.Id != "")
                                {
                                    dataview.CommitEditing();
                                    dataview.AddNewRow();
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[nextEditableColumn.FieldName];
                                    dataview.ShowEditor();
                                    e.Handled = true;
                                    return;
                                }
                                else
                                {
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                                    return;
                                }
                            }
                            else {
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                                return;
                            }
                            
                        }

                        PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[column.FieldName];
                        dataview.ShowEditor();
                        e.Handled = true;
                    }
                }

                
            }
            
        }

        private void TableView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var view = (TableView)sender;

            // When the grid holds no rows, focusing it starts a new row and opens the editor in
            // the Type column, so an empty list can be typed into at once.
            if (PromoDetailsGrid.VisibleRowCount == 0)
            {
                view.AddNewRow();
                view.SelectCell(DevExpress.Xpf.Grid.GridControl.NewItemRowHandle, PromoDetailsGrid.Columns["Type"]);
                view.ShowEditor();
            }
                
            
        }
        #endregion

        #region Binding and validations

        public void SetBinding()
        {
            foreach (var column in PromoDetailsGrid.Columns)
            {
                // Attaches CellValueValidate to every column present at this point; View_Loaded
                // calls this only once, so each column gets one handler.
                column.Validate += CellValueValidate;
            }
        }

        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            // A null value passes only in the Id column; a row left with an empty Id is then
            // cancelled by TableView_ValidateRow.
            if (e.Value == null)
            {
                if (e.Column.FieldName == "Id")
                {
                    e.IsValid = true;
                }
                else
                    e.IsValid = false;
                
            }
            else
            {

                decimal percentage;
                CampaignsDiscountType discountType;
                switch (e.Column.FieldName)
                {
                    // For example, "100" passes, "100.5" fails with the range message, and "abc"
                    // fails without any ErrorContent. The number is parsed with decimal.TryParse,
                    // which uses the current culture.
                    case "Percentage":
                        // Validate if its a numeric value and the amount its between 0 and 100
                        if (decimal.TryParse(e.Value.ToString(), out percentage))
                        {
                            if (percentage >= 0 && percentage <= 100)
                            {
                                e.IsValid = true;
                            }
                            else
                            {
                                e.ErrorContent = Language.Translate(30441);
                                e.IsValid = false;
                            }

                        }
                        else
                            e.IsValid = false;
                        break;

                    case "DiscountType":
                        // Validate if is a correct discount type
                        if (Enum.TryParse(e.Value.ToString(), out discountType))
                        {
                            // A fixed-price discount is rejected for a Family line. It is only valid on
                            // single items.
                            if (discountType == CampaignsDiscountType.FixedPrice && _viewModel.PromoDetails_SelectedPromoDetail.Type == PromoType.Family)
                            {
                                e.ErrorContent = Language.Translate(43756);
                                e.IsValid = false;
                            }
                            else
                            {
                                e.IsValid = true;
                            }

                        }
                        else
                            e.IsValid = false;
                        break;

                    case "Id":
                        // Both duplicate-entry messages are looked up before the branch, and only
                        // the one for the row's type is used.
                        string id = e.Value.ToString();
                        string tmpStr = Language.Translate(30439);
                        string tmpStr2 = Language.Translate(30440);

                        // The Item or Family checks below depend on the Type of the row being
                        // validated. The last detail in the list is used only when that row is
                        // not available.
                        if (e.Row is PromoItemBE)
                            _viewModel.PromoDetails_SelectedPromoDetail = (PromoItemBE)e.Row;
                        else if (_viewModel.PromoDetails.Count>0)
                            _viewModel.PromoDetails_SelectedPromoDetail = _viewModel.PromoDetails[_viewModel.PromoDetails.Count-1];
                       
                        if (_viewModel.PromoDetails_SelectedPromoDetail!=null) {
                            if (_viewModel.PromoDetails_SelectedPromoDetail.Type == PromoType.Item)
                            {
                                // Validate if the item exist.

                                if (_viewModel.FindItem(id) == null)
                                {
                                    e.ErrorContent = Language.Translate(38858);
                                    e.IsValid = false;
                                    return;
                                }
                                // Validate the item has not been used yet.
                                if (!_viewModel.ExistPromoItem(id, PromoType.Item))
                                {
                                    e.IsValid = true;
                                }
                                else
                                {
                                    e.ErrorContent = tmpStr;
                                    e.IsValid = false;
                                }

                            }
                            else
                            {
                                int number;
                                // A family Id must parse as an int and name an existing family, so
                                // "12a" fails with the same message as an unknown number; it must
                                // then not already be in use as a Family detail.
                                if (!int.TryParse(id, out number) || !_viewModel.ExistFamily(number))
                                {
                                    e.ErrorContent = Language.Translate(38859);
                                    e.IsValid = false;
                                    return;
                                }

                                if (!_viewModel.ExistPromoItem(id, PromoType.Family))
                                {
                                    e.IsValid = true;
                                }
                                else
                                {
                                    e.ErrorContent = tmpStr2;
                                    e.IsValid = false;
                                }
                            }
                        }


                        break;
                }
            }
        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {         
            // Set the type of promo when adding a new columns 
            if (_viewModel.PromoDetails.Count > 0)
            {
                // The last existing detail becomes the current one while the new row is
                // initialized, because the new row is not yet in PromoDetails.
                _viewModel.PromoDetails_SelectedPromoDetail = _viewModel.PromoDetails[_viewModel.PromoDetails.Count-1];



                // The scroll is queued at Render priority so it runs after the grid has laid out
                // the new row. For example, with 3 existing details TopRowIndex becomes 3.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    PromoDetailsGrid.View.TopRowIndex =  _viewModel.PromoDetails.Count;
                }), DispatcherPriority.Render);
               
            }
        }

        private void InitializeEditing(object sender, DevExpress.Xpf.Grid.EditorEventArgs e)
        {
            // For the Type editor on the new-item row, EditValueChanged is raised with the same
            // old and new value, so handlers of that event run for the initial value without the
            // user changing it.
            if (e.Column.FieldName == "Type" && ((TableView)PromoDetailsGrid.View).FocusedRowHandle== DevExpress.Xpf.Grid.GridControl.NewItemRowHandle)
            {
                e.Editor.RaiseEvent(new EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
            }
        }
        #endregion

        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
            // A row whose current detail has no Id is discarded by cancelling the edit instead of
            // being committed; any exception from the cancel is discarded.
            if (string.IsNullOrEmpty(_viewModel.PromoDetails_SelectedPromoDetail.Id))
            {
                try
                {
                    PromoDetailsGrid.View.CancelRowEdit();
                }
                catch (Exception ex)
                {

                }
            }


        }

        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "AfterQuantity")
            {
                // The new value is copied straight into the current detail and the event is marked
                // handled; the cast requires the cell to hold a bool.
                _viewModel.PromoDetails_SelectedPromoDetail.AfterQuantity = (bool)e.Value;
                e.Handled = true;
            }

        }
    }
}
