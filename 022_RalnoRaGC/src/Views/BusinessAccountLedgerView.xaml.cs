/*
 * Hosts a business account ledger screen: it holds a view model, answers the view model's request
 * events, mostly with modal dialogs, and keeps the dock layout across sessions. The constructor
 * snapshots the layout defined in XAML before anything can change it, subscribes to the view
 * model's events and sets the data context. On first load it notifies the view model and then
 * restores the saved layout. Closing saves the layout and raises ViewClosed, but only when
 * something listens to that event. Grid handlers limit editing in the ledger grid and swap the
 * payment details grid's editors once.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BusinessAccountLedgerView.xaml
    /// </summary>
    public partial class BusinessAccountLedgerView : UserControl, IView<BusinessAccountLedgerViewModel>
    {
        #region ATRIBUTES

        /// <summary>
        /// Set once in the constructor and used by every handler below; nothing here reassigns it.
        /// </summary>
        BusinessAccountLedgerViewModel _viewModel;

        /// <summary>
        /// Layout as defined in XAML, captured in the constructor before any saved layout is
        /// applied; LoadSettings returns to it in RestoreDefault mode.
        /// </summary>
        EntityModelSettings _defaultSettings;
        TabbedGroup _reportsPanel;

        /// <summary>
        /// Becomes true once the payment details grid columns have received their custom editors,
        /// so GridPaymentDetails_SelectedItemChanged does that work only on the first selection
        /// change.
        /// </summary>
        bool _flag = false;

        #endregion ATRIBUTES

        #region CONSTRUCTOR | DESTRUCTOR


        public BusinessAccountLedgerView(BusinessAccountLedgerViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;
            //Começo guardar a diferença entre o layout default e o mínimo para o botão de repor
            System.IO.MemoryStream layout = new System.IO.MemoryStream();
            // Saving here, before View_Loaded restores user settings, makes the snapshot the
            // untouched XAML layout; it is kept as a Base64 string with the panel names and panel
            // count.
            uiLayoutManager.SaveLayoutToStream(layout);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(layout.ToArray()), Utils.Extensions.GetPanelsName(uiLayoutManager), Utils.Extensions.GetPanelsCount(uiLayoutManager));
            //Fim

            _viewModel.RequestFocusNewForm += new EventHandler<RalnoRa.Utils.RequestEventArgsViewModel>(RequestFocusNewForm);
            // Most of these handlers answer by showing a modal dialog and set e.Handled to true
            // only when the user confirms, which is how the view model learns the outcome.
            _viewModel.NewPrintLayoutRequest += new EventHandler<NewPrintLayoutEventArgs>(viewModel_NewPrintLayoutRequest);
            _viewModel.RequestBusinessAccountSelection += new EventHandler<RequestBusinessAccountSelectionEventArgs>(viewModel_RequestBusinessAccountSelection);
            _viewModel.RequestConfigClipboardImport += new EventHandler<RequestNewClipboardImportModelEventArgs>(RequestConfigClipboardImport);
            _viewModel.RequestClipboardImport += new EventHandler<RequestNewClipboardImportModelEventArgs>(RequestClipboardImport);
            _viewModel.RequestPasswordSelection += new EventHandler<PasswordSelectionEventArgs>(viewModelRequestPasswordSelection);
            _viewModel.RequestGridLedgerDocumentsSelectedItem += new EventHandler<RequestGridSelectedItemEventArgs>(viewModelRequestGridLedgerDocumentsSelectedItem);

            DataContext = _viewModel;
            // View_Loaded removes itself, so the saved layout is applied only on the first Loaded
            // event even if the control is later reattached to the visual tree.
            this.Loaded += new RoutedEventHandler(View_Loaded);
            // Focus is deferred for 500 ms instead of set here, where the control is not yet
            // displayed.
            DevExpress.Data.DelayedExecutionExtension.DelayedExecute(this, 500, () =>
            {
                uiBusinessAccountIdValue.Focus();
            });
        }

        /// <summary>
        /// Removing freshly created delegates works because delegates with the same target and
        /// method compare equal, so these match the ones added in the constructor.
        /// </summary>
        ~BusinessAccountLedgerView()
        {
            if (_viewModel == null) return;
            _viewModel.RequestFocusNewForm -= new EventHandler<RalnoRa.Utils.RequestEventArgsViewModel>(RequestFocusNewForm);
            _viewModel.NewPrintLayoutRequest -= new EventHandler<NewPrintLayoutEventArgs>(viewModel_NewPrintLayoutRequest);
            _viewModel.RequestBusinessAccountSelection -= new EventHandler<RequestBusinessAccountSelectionEventArgs>(viewModel_RequestBusinessAccountSelection);
            _viewModel.RequestConfigClipboardImport -= new EventHandler<RequestNewClipboardImportModelEventArgs>(RequestConfigClipboardImport);
            _viewModel.RequestClipboardImport -= new EventHandler<RequestNewClipboardImportModelEventArgs>(RequestClipboardImport);
            _viewModel.RequestPasswordSelection -= new EventHandler<RalnoRa.Utils.PasswordSelectionEventArgs>(viewModelRequestPasswordSelection);
            _viewModel.RequestGridLedgerDocumentsSelectedItem -= new EventHandler<RequestGridSelectedItemEventArgs>(viewModelRequestGridLedgerDocumentsSelectedItem);
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(View_Loaded);
            _viewModel.OnViewLoaded();

            // The view model is told first, then the stored layout is applied over the XAML
            // default.
            LoadSettings(LoadSettingsMode.All);
        }
        #endregion CONSTRUCTOR | DESTRUCTOR

        public BusinessAccountLedgerViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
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
        public void Show()
        { }
        public void Show(object Entity)
        { }

        /// <summary>
        /// A confirmed password dialog sets Handled to true; a cancelled dialog leaves it
        /// unchanged, and any exception forces it to false and is logged.
        /// </summary>
        void viewModelRequestPasswordSelection(object sender, PasswordSelectionEventArgs e)
        {
            try
            {
                PasswordSelectionViewModel passwordSelectionViewModel = new PasswordSelectionViewModel(e);
                PasswordSelectionView view = new PasswordSelectionView(passwordSelectionViewModel);
                if (view.ShowDialog() == true)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                e.Handled = false;
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The transfer dialog's amount, source and chosen target account are copied back into the
        /// event args only when the user confirms; on cancel the args are left untouched.
        /// </summary>
        void viewModel_RequestBusinessAccountSelection(object sender, RequestBusinessAccountSelectionEventArgs e)
        {
            BusinessAccountTransferViewModel transferViewModel = new BusinessAccountTransferViewModel(e.BusinessAccountSource, e.IsAmountTransfer, e.MovementsToTransfer);
            BusinessAccountSelectionView view = new BusinessAccountSelectionView(transferViewModel);
            if (view.ShowDialog() == true)
            {
                e.Amount = transferViewModel.Amount;
                e.BusinessAccountSource = transferViewModel.BusinessAccountSource;
                e.BusinessAccountTo = transferViewModel.SelectedBusinessAccount;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Asks for a name for a new print layout among the existing ones; the dialog's project
        /// type is cast to LayoutProjectType before being returned.
        /// </summary>
        void viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            var layoutNameRequestView = new LayoutNameRequestView(_viewModel.Layouts);
            if (layoutNameRequestView.ShowDialog() == true)
            {
                e.Handled = true;
                e.Name = layoutNameRequestView.LayoutName;
                e.ProjectType = (LayoutProjectType)layoutNameRequestView.ProjectType;
            }
        }

        #region IView

        /// <summary>
        /// Marks the hosting DocumentPanel closed when the view sits in a ContentPresenter inside
        /// one; any failure there is ignored, so the view model is still notified and ViewClosed
        /// still raised.
        /// </summary>
        public void Close()
        {
            try
            {
                ContentPresenter contPres = (this.Parent as ContentPresenter);
                if (contPres != null)
                {
                    DocumentPanel doc = (contPres.Parent as DocumentPanel);
                    if (doc != null)
                    {
                        doc.Closed = true;
                    }
                }
            }
            catch (Exception) { }
            
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Settings are saved only when ViewClosed has a subscriber; with none, neither the layout
        /// save nor the event happens.
        /// </summary>
        void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                SaveSettings();
                ViewClosedEventArgs e = new ViewClosedEventArgs(this._viewModel.ViewId);
                ViewClosed(this, e);
            }
        }


        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Raising the change on every key release makes bindings reread SelectedDocument after
        /// keyboard navigation in the grid.
        /// </summary>
        void DataGridKeyUp(object sender, KeyEventArgs e)
        {
            _viewModel.RaisePropertyChanged("SelectedDocument");
        }

        /// <summary>
        /// The column decides the flag passed on: IsPending gives 'P' and IsReconciled gives 'R';
        /// e.Value is cast to bool, so both columns must hold booleans.
        /// </summary>
        void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName.Equals("IsPending"))
            {
                _viewModel.SaveIsPending((bool)e.Value, 'P');
            }
            else if (e.Column.FieldName.Equals("IsReconciled"))
            {
                _viewModel.SaveIsPending((bool)e.Value, 'R');
            }
        }

        #endregion

        #region IView members

        public WindowTypes Type
        {
            get { return WindowTypes.Report; }
        }

        /// <summary>
        /// Grouping by BalanceType follows the check box state on each click.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            if (checkBoxGrouped.IsChecked.Value)
            {
                GridLedgerDocuments.GroupBy("BalanceType");
            }
            else
            {
                GridLedgerDocuments.UngroupBy("BalanceType");
            }
        }

        #endregion IView members

        /// <summary>
        /// The modifier test uses equality, so only Ctrl alone triggers the view-model paste; when
        /// the comments box has keyboard focus the key is left to its normal text paste.
        /// </summary>
        private void BusinessAccountLedgerControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.V && (Keyboard.Modifiers == ModifierKeys.Control) && !TextBoxComments.IsKeyboardFocusWithin)
            {
                _viewModel.PasteCommand();
                e.Handled = true;
            }
        }

        #region IView members

        /// <summary>
        /// Enables and activates the details panel before focusing, and sets both logical and
        /// keyboard focus on the account heading field.
        /// </summary>
        public void RequestFocusNewForm(object sender, RalnoRa.Utils.RequestEventArgsViewModel e)
        {
            DetailsLayoutPanel.IsEnabled = true;
            DetailsLayoutPanel.IsActive = true;
            uiAccountHeadingIdValue.Focus();
            Keyboard.Focus(uiAccountHeadingIdValue);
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
            get { return this._defaultSettings; }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                // Looks the panel up by its shared name in the layout manager; the result can be
                // null when no such item exists.
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return this._viewModel; }
        }

        /// <summary>
        /// Serialises the current dock layout to Base64 and passes it with the view model to the
        /// shared settings store; exceptions are swallowed so closing never fails on a save error.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                System.IO.MemoryStream layout = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(layout);
                Utils.Utils.SaveViewSettings(uiLayoutManager, this._viewModel, Convert.ToBase64String(layout.ToArray()));
            }
            catch (Exception) { }
        }


        /// <summary>
        /// The layout is restored only when the stored panel count equals the current one; for
        /// example a stored count of 5 against 6 panels now leaves the layout as it is.
        /// RestoreDefault skips the CanRestoreLayout check but not the count check.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                EntityModelSettings Settings;
                if (loadMode == LoadSettingsMode.RestoreDefault)
                {
                    Settings = _defaultSettings;
                }
                else
                {
                    Settings = EntityModelSettings.Load(this._viewModel);
                }

                if (Settings != null)
                {
                    if (Settings.PanelsCount == Utils.Extensions.GetPanelsCount(uiLayoutManager))
                    {
                        if (Utils.Utils.CanRestoreLayout(uiLayoutManager, Settings) || loadMode == LoadSettingsMode.RestoreDefault)
                        {
                            System.IO.MemoryStream ms = new System.IO.MemoryStream(Convert.FromBase64String(Settings.LayoutManagerString));
                            ms.Seek(0, System.IO.SeekOrigin.Begin);
                            uiLayoutManager.RestoreLayoutFromStream(ms);
                        }
                    }
                }

                // Clears the reports panel's items after any restore when that panel is set.
                if (_reportsPanel != null)
                {
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception e)
            { Console.WriteLine(e); }
        }

        /// <summary>
        /// Settings are not keyed by an id here; UseViewId below is false as well.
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

        #region chamado pelo xaml

        /// <summary>
        /// Any key pressed while the grouping check box has focus, not only a particular one, asks
        /// the view model for a new entity.
        /// </summary>
        private void checkBoxGrouped_KeyDown(object sender, KeyEventArgs e)
        {
            _viewModel.NewEntityRequest();
        }

        /// <summary>
        /// A non-empty selection replaces the view model's list; an empty one leaves the previous
        /// list in place, and only a null SelectedItems collection clears it to null.
        /// </summary>
        void GridLedgerDocuments_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            if (GridLedgerDocuments.SelectedItems != null)
            {
                List<RalnoRa.Entities.BusinessAccountLedgerBE> selectedDocuments = GridLedgerDocuments.SelectedItems.Cast<RalnoRa.Entities.BusinessAccountLedgerBE>().ToList();
                if (selectedDocuments.Count > 0)
                    _viewModel.SelectedDocuments = selectedDocuments;
            }
            else if (_viewModel != null)
            {
                _viewModel.SelectedDocuments = null;
            }
        }

        /// <summary>
        /// Shows the import configuration dialog for the account; confirmation sets Handled to
        /// true.
        /// </summary>
        void RequestConfigClipboardImport(object sender, RequestNewClipboardImportModelEventArgs e)
        {
            var dialog = new BusinessAccountExtractImportConfigView(e.BusinessAccount);
            if (dialog.ShowDialog() == true)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the configuration dialog, a failure while showing this import dialog is also
        /// reported as handled.
        /// </summary>
        void RequestClipboardImport(object sender, RequestNewClipboardImportModelEventArgs e)
        {
            var dialog = new BusinessAccountExtractImportView(e.BusinessAccount);
            try
            {
                if (dialog.ShowDialog() == true)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Dropped text goes onto the clipboard and is then pasted through the same path as Ctrl+V;
        /// the event is marked handled first, so the default drop never runs, and non-text drops do
        /// nothing.
        /// </summary>
        private void UserControl_PreviewDrop(object sender, DragEventArgs e)
        {
            try
            {
                e.Handled = true;
                var data = e.Data.GetData(typeof(string)) as string;
                if (data != null)
                {
                    Clipboard.SetText(data);
                    _viewModel.PasteCommand();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Null args are ignored; otherwise the selection is cleared before the requested row is
        /// selected and focused, the layout is refreshed, and any failure reports Handled false.
        /// </summary>
        private void viewModelRequestGridLedgerDocumentsSelectedItem(object sender, RequestGridSelectedItemEventArgs e)
        {
            if (e != null)
                try
                {
                    GridLedgerDocuments.SelectedItems.Clear();
                    GridLedgerDocuments.SelectItem(e.SelectedRowIndex);
                    GridLedgerDocumentsTableView.MoveFocusedRow(e.SelectedRowIndex);
                    GridLedgerDocuments.UpdateLayout();
                    e.Handled = true;
                }
                catch (Exception)
                {
                    e.Handled = false;
                }
        }

        private void BusinessAccountLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowBusinessAccountView();
        }

        private void AccountHeadingLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowAccountHeadingView();
        }

        private void AccountCategoryLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowAccountCategoryView();
        }

        /// <summary>
        /// On the first selection change only, DeferredDate gets a date editor without its default
        /// button, and Amount gets a non-editable button editor with a search button that opens the
        /// bank details dialog.
        /// </summary>
        private void GridPaymentDetails_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            if (!_flag)
            {
                DevExpress.Xpf.Grid.GridColumn grid = GridPaymentDetails.Columns.GetColumnByFieldName("DeferredDate");
                if (grid != null)
                {
                    grid.EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings() { AllowDefaultButton = false };
                }

                DevExpress.Xpf.Editors.ButtonInfo buttonInfo = new DevExpress.Xpf.Editors.ButtonInfo();
                buttonInfo.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search;
                buttonInfo.Content = Language.Translate(43746);
                buttonInfo.Click += new RoutedEventHandler(btInfo_Click);

                DevExpress.Xpf.Editors.Settings.ButtonEditSettings buttonEditSettings = new DevExpress.Xpf.Editors.Settings.ButtonEditSettings();
                buttonEditSettings.AllowDefaultButton = false;
                buttonEditSettings.IsTextEditable = false;
                buttonEditSettings.Buttons.Add(buttonInfo);

                grid = GridPaymentDetails.Columns.GetColumnByFieldName("Amount");
                if (grid != null)
                {
                    if (grid.EditSettings != null)
                    {
                        // Alignment and, from a text editor, the mask settings are copied over so
                        // Amount keeps its display format under the new editor.
                        buttonEditSettings.HorizontalContentAlignment = grid.EditSettings.HorizontalContentAlignment;
                        if (grid.EditSettings is DevExpress.Xpf.Editors.Settings.TextEditSettings)
                        {
                            DevExpress.Xpf.Editors.Settings.TextEditSettings editSettings = (DevExpress.Xpf.Editors.Settings.TextEditSettings)grid.EditSettings;
                            buttonEditSettings.Mask = editSettings.Mask;
                            buttonEditSettings.MaskType = editSettings.MaskType;
                            buttonEditSettings.MaskUseAsDisplayFormat = editSettings.MaskUseAsDisplayFormat;
                        }
                    }
                    grid.EditSettings = buttonEditSettings;
                }

                this._flag = true;
            }
        }

        /// <summary>
        /// Opens the bank details dialog for the selected row only when it is a PaymentBankDetail,
        /// passing false to its view model; the dialog result is not used.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            if (GridPaymentDetails.SelectedItem != null && GridPaymentDetails.SelectedItem is RalnoRa.Entities.PaymentBankDetail)
            {
                RalnoRa.ViewModel.PaymentBankDetailsViewModel newPaymentBankDetailsViewModel = new RalnoRa.ViewModel.PaymentBankDetailsViewModel((RalnoRa.Entities.PaymentBankDetail)GridPaymentDetails.SelectedItem, false);
                PaymentBankDetailsView paymentBankDetailsView = new PaymentBankDetailsView(newPaymentBankDetailsViewModel);
                paymentBankDetailsView.ShowDialog();
            }
        }

        /// <summary>
        /// Only the IsPending and IsReconciled columns of the ledger grid may open an editor; every
        /// other column is read-only.
        /// </summary>
        private void GridLedgerDocumentsTableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            if (e.Column.FieldName == "IsPending" || e.Column.FieldName == "IsReconciled")
                e.Cancel = false;
            else
                e.Cancel = true;
        }

        #endregion

    }
}
