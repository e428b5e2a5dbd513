/*
 * Edits the detail rows of a composite item in a DevExpress grid, using an ItemCompositeViewModel
 * built from the event args as DataContext. The constructor subscribes to a static keyboard-focus
 * event and to three view-model request events. Unloaded removes those handlers and arms a
 * one-shot reload handler that adds them again, so the subscriptions follow the control in and out
 * of the visual tree. The first Loaded configures column editors and attaches cell validation.
 * After that, the key handler drives entry: Enter and Tab go through SelecteNextEditableCell,
 * which moves to the next editable column, starts a new detail, finalizes, or steps down a row.
 * When a Dialog is set, Escape and the view model's OK request call its Cancel and OK callbacks.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// Interaction logic for CompositeInfoUC.xaml
    /// </summary>
    public partial class CompositeInfoUC : UserControl
    {
        #region VARS
        /// <summary>
        /// Created in the constructor and also used as DataContext. It decides which fields may be
        /// edited, validates keys and quantities, and holds the detail rows and column list.
        /// </summary>
        private ItemCompositeViewModel _viewModel;
        /// <summary>
        /// Set from outside through Dialog. While null, Escape does nothing and an OK request only
        /// moves keyboard focus to the next control.
        /// </summary>
        private GenericDialogView _dialog;
        /// <summary>
        /// When true, SetBinding adds no delete button to the last column.
        /// </summary>
        private bool _forWizard;
        #endregion
        #region CTOR
        public CompositeInfoUC(ItemCompositeInfoEventArgs e, bool forWizard = false)
        {
            _forWizard = forWizard;
            // DataContext is assigned before InitializeComponent, so the XAML bindings see the
            // view model when they are created.
            this.DataContext = _viewModel = new ItemCompositeViewModel(e.Item, e.OriginalDetail, e.AttributeKeySuggestion, e.AllowEditAfterValidated);
            InitializeComponent();
            // This is a static event; it is unsubscribed in Unloaded so the handler does not
            // keep this control reachable for as long as the event source lives.
            RalnoRa.GC.Utils.Utils.PreviewKeyboardFocus += Utils_PreviewKeyboardFocus;
            // Each of these three subscriptions has a matching removal in Unloaded and a
            // re-subscription in CompositeInfoUC_ReLoaded.
            _viewModel.RequestOkButton += _viewModel_requestOkButton;
            _viewModel.RequestItemAttributes += _viewModel_RequestItemAttributes;
            _viewModel.RequestGridUpdate += _viewModel_RequestGridUpdate;
            Loaded += View_Loaded;
            Unloaded += CompositeInfoUC_Unloaded;
        }

        /// <summary>
        /// Removes every handler, including View_Loaded and itself, so a control that is unloaded
        /// holds no subscription to the static event or the view model.
        /// </summary>
        private void CompositeInfoUC_Unloaded(object sender, RoutedEventArgs e)
        {
            RalnoRa.GC.Utils.Utils.PreviewKeyboardFocus -= Utils_PreviewKeyboardFocus;
            _viewModel.RequestOkButton -= _viewModel_requestOkButton;
            _viewModel.RequestItemAttributes -= _viewModel_RequestItemAttributes;
            _viewModel.RequestGridUpdate -= _viewModel_RequestGridUpdate;
            Loaded -= View_Loaded;
            Unloaded -= CompositeInfoUC_Unloaded;
            // The next Loaded is treated as a reload. It re-subscribes without calling
            // OnViewLoaded or SetBinding(true) again, so column Validate handlers are not attached
            // twice.
            Loaded += CompositeInfoUC_ReLoaded;
        }

        /// <summary>
        /// One-shot handler that removes itself and restores the Unloaded handler plus the four
        /// subscriptions. Each Unloaded/Loaded cycle therefore ends with exactly one subscription
        /// of each.
        /// </summary>
        private void CompositeInfoUC_ReLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= CompositeInfoUC_ReLoaded;
            Unloaded += CompositeInfoUC_Unloaded;
            RalnoRa.GC.Utils.Utils.PreviewKeyboardFocus += Utils_PreviewKeyboardFocus;
            _viewModel.RequestOkButton += _viewModel_requestOkButton;
            _viewModel.RequestItemAttributes += _viewModel_RequestItemAttributes;
            _viewModel.RequestGridUpdate += _viewModel_RequestGridUpdate;
        }

        ~CompositeInfoUC()
        {
        }
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Hosting dialog whose Ok_button and Cancel_button callbacks are used for keyboard
        /// completion and cancel.
        /// </summary>
        public GenericDialogView Dialog
        { get { return _dialog; } set { _dialog = value; } }
        #endregion
        #region EVENTS
        /// <summary>
        /// Runs only on the first Loaded. It calls the view model's load hook, then configures
        /// columns with classInitialize true so Validate handlers are attached once, then puts
        /// focus on the grid.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            SetBinding(true);
            if (!CompositeDetailsGrid.IsFocused)
            {
                CompositeDetailsGrid.Focus();
            }
        }
        /// <summary>
        /// Replaces the editors of the columns it finds by field name and skips any that are
        /// missing. classInitialize only controls whether Validate handlers are attached, so
        /// calling this again with true attaches them a second time.
        /// </summary>
        public void SetBinding(bool classInitialize = false)
        {
            // config 
            if (CompositeDetailsGrid.Columns != null)
            {

                // grid
                GridColumn column = null;
                // DetailItemKey gets a button editor holding only an info button; the default
                // button is removed. Clicking it opens the item search in btInfo_Click.
                column = CompositeDetailsGrid.Columns.GetColumnByFieldName("DetailItemKey");
                if (column != null)
                {
                    ButtonInfo btInfo = new ButtonInfo();
                    btInfo.GlyphKind = GlyphKind.Info;
                    btInfo.Click += btInfo_Click;
                    ButtonEditSettings bEditSettings = new ButtonEditSettings();
                    bEditSettings.AllowDefaultButton = false;
                    bEditSettings.Buttons.Clear();
                    bEditSettings.Buttons.Add(btInfo);
                    column.EditSettings = bEditSettings;
                }
                column = CompositeDetailsGrid.Columns.GetColumnByFieldName("AttributesHolder");
                if (column != null)
                {
                    // AttributesHolder is shown through a popup editor.
                    column.EditSettings = new PopupBaseEditSettings();
                }
                column = CompositeDetailsGrid.Columns.GetColumnByFieldName("Quantity");
                if (column != null)
                {
                    // Quantity gets a calculator editor that accepts Return. A mask is carried
                    // over only from an existing TextEditSettings; any other previous editor is
                    // replaced without one.
                    CalcEditSettings calcEditSettings = new CalcEditSettings(){ AcceptsReturn = true };
                    // kopiera custom formatting För UOM
                    if(column.EditSettings != null && column.EditSettings is TextEditSettings)
                    {
                        TextEditSettings oldTextEditSettings = (TextEditSettings) column.EditSettings;
                        calcEditSettings.MaskType = oldTextEditSettings.MaskType;
                        calcEditSettings.Mask = oldTextEditSettings.Mask;
                        calcEditSettings.MaskUseAsDisplayFormat = oldTextEditSettings.MaskUseAsDisplayFormat;
                    }
                    column.EditSettings = calcEditSettings;
                }

                // The delete button goes on whatever column is last, and only when the composite
                // is not closed and the control is not in wizard mode. If the last column is
                // Quantity, its calculator editor is a ButtonEditSettings and keeps working with
                // Delete appended. For columns [DetailItemKey, AttributesHolder, Quantity],
                // Quantity ends up with calculator plus Delete.
                column = null;
                // deleteDetail Button
                if (!_viewModel.Item.ClosedComposite && CompositeDetailsGrid.Columns.Count > 0 && !_forWizard)
                {
                    column = CompositeDetailsGrid.Columns[CompositeDetailsGrid.Columns.Count - 1];
                    if (column != null)
                    {
                        ButtonInfo buttonInfo = new ButtonInfo();
                        buttonInfo.GlyphKind = GlyphKind.Delete;
                        buttonInfo.Content = RalnoRa.Utils.Localization.Language.Translate(41664);
                        buttonInfo.Click += btInfo_DeleteDetail;
                        if (column.EditSettings != null && column.EditSettings is CalcEditSettings)
                        {
                            ButtonEditSettings buttonEditSettings = (column.EditSettings as CalcEditSettings);
                            buttonEditSettings.AllowDefaultButton = false;
                            buttonEditSettings.IsTextEditable = true;
                            buttonEditSettings.Buttons.Add(buttonInfo);
                        }
                        else
                        {
                            ButtonEditSettings bEditSettings = new ButtonEditSettings();
                            bEditSettings.AllowDefaultButton = false;
                            bEditSettings.IsTextEditable = true;
                            bEditSettings.Buttons.Add(buttonInfo);
                            column.EditSettings = bEditSettings;
                        }
                    }
                }

                // Validate handlers are attached only on the first configuration; later calls with
                // the default false leave them as they are.
                if (classInitialize)
                {
                    //gridkolumner
                    foreach (GridColumn gridColumn in CompositeDetailsGrid.Columns)
                    {
                        gridColumn.Validate += CellValueValidate;
                    }
                }
            }
        }
        /// <summary>
        /// Removes the focused detail through the view model; the grid picks up the change from the
        /// view model.
        /// </summary>
        private void btInfo_DeleteDetail(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteCurrentDetail();
        }
        /// <summary>
        /// Does nothing when the current detail forbids changing its item. Otherwise it opens an
        /// editor if none is active, so that a picked item key can be written both to the detail
        /// and to the editor.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            if (!_viewModel.CurrentItemCompositeDetail.AllowEditItem)
            {
                return;
            }
            ItemBE resultItem;
            TableView view = CompositeDetailsGrid.View as TableView;
            if (view.ActiveEditor == null)
            {
                view.ShowEditor();
            }
            if (_viewModel.FindItem(out resultItem))
            {
                try
                {
                    _viewModel.CurrentItemCompositeDetail.DetailItemKey = resultItem.KeyId;
                    if (view.ActiveEditor != null)
                    {
                        view.ActiveEditor.EditValue = resultItem.KeyId;
                    }
                    // The focused row is refreshed so that cells derived from the new item key are
                    // redrawn. Any exception from these steps is shown as a warning instead of
                    // escaping the click.
                    CompositeDetailsGrid.RefreshRow(CompositeDetailsGrid.View.FocusedRowHandle);
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33860), ex.Message);
                }
            }
        }
        /// <summary>
        /// Reacts to the app-wide focus event. When focus lands on the grid or its view, it moves
        /// into an open editor on the last row, so entering the control starts editing the bottom
        /// row.
        /// </summary>
        private void Utils_PreviewKeyboardFocus(object sender, GC.Utils.FocusChangedEventArgs e)
        {
            if (e.NewFocus == CompositeDetailsGrid || e.NewFocus == CompositeDetailsGrid.View)
            {
                TableView view = CompositeDetailsGrid.View as TableView;
                view.Focus();
                view.MoveLastRow();
                view.ShowEditor();
            }
        }
        /// <summary>
        /// Looks up the column through CurrentColumn rather than the event args. Only DetailItemKey
        /// and Quantity are checked by the view model; every other column is accepted. Handled is
        /// set so the grid's own validation result is not used.
        /// </summary>
        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            GridColumn column = (GridColumn)CompositeDetailsGrid.CurrentColumn;
            bool valid = true;
            if (column.FieldName == "DetailItemKey")
            {
                string errorText;
                if (!_viewModel.ValidateCurrentDetailItemKeyId(out errorText, e.Value))
                {
                    valid = false;
                    e.ErrorContent = errorText;
                }
            }
            else if (column.FieldName == "Quantity")
            {
                string errorText;
                if (!_viewModel.ValidateCurrentDetailQuantity(out errorText, e.Value))
                {
                    valid = false;
                    e.ErrorContent = errorText;
                }
            }
            e.IsValid = valid;
            e.Handled = true;
        }
        /// <summary>
        /// Branches are tested in order: Escape, Ctrl+Enter on DetailItemKey, plain Enter or Tab,
        /// then Down. Ctrl+Enter is tested before plain Enter so it is not handled as a normal
        /// Enter.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridColumn column = (GridColumn)CompositeDetailsGrid.CurrentColumn;
            if (e.Key == Key.Escape)
            {
                // cancel
                if(_dialog != null && _dialog.Cancel_button != null)
                {
                    // The cancel callback receives the dialog itself. Without a dialog, Escape is
                    // left to the grid.
                    _dialog.Cancel_button.Invoke(_dialog);
                }
            }
            else if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control && column.FieldName == "DetailItemKey")
            {
                // Ctrl Enter på artikelnr ska skapa eller öppna artikeln.
                string itemKeyId = "";
                // The text in the open editor is used as the search key; without an editor the
                // search runs with an empty string.
                if (CompositeDetailsGrid.View.ActiveEditor != null)
                {
                    itemKeyId = (string)CompositeDetailsGrid.View.ActiveEditor.EditValue;
                }
                ItemBE resultItem;
                // SetItem must succeed before anything changes. The editor is updated and the key
                // marked handled only when the detail's key then equals the found key, ignoring
                // case. The property-change notification is raised after any successful SetItem.
                if (_viewModel.FindItem(out resultItem, itemKeyId))
                {
                    if (CompositeDetailsGrid.View.ActiveEditor != null)
                    {
                        try
                        {
                            if (_viewModel.SetItem(resultItem))
                            {
                                if (_viewModel.CurrentItemCompositeDetail.ItemKeyId.Equals(resultItem.KeyId, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    CompositeDetailsGrid.View.ActiveEditor.EditValue = resultItem.KeyId;
                                    CompositeDetailsGrid.RefreshRow(CompositeDetailsGrid.View.FocusedRowHandle);
                                    e.Handled = true;
                                }
                                _viewModel.RaisePropertyChanged("CurrentCompositeDetail.DetailItemKey");
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33870), ex.Message);
                        }
                    }
                }
            }
            else if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // enter if DetailItemKey is null or empty show find item
                if (!_viewModel.CanEditField(column.FieldName))
                {
                    // Enter or Tab on a field the view model forbids editing jumps straight to the
                    // next editable cell.
                    SelecteNextEditableCell(column.FieldName);
                    e.Handled = true;
                    return;
                }

                // An editor is opened so the typed value can be read from it.
                if (CompositeDetailsGrid.View.ActiveEditor == null)
                {
                    CompositeDetailsGrid.View.ShowEditor();
                }

                if (column.FieldName == "DetailItemKey")
                {
                    object value = null;
                    if (CompositeDetailsGrid.View.ActiveEditor != null)
                    {
                        value = CompositeDetailsGrid.View.ActiveEditor.EditValue;
                    }
                    else
                    {
                        value = CompositeDetailsGrid.CurrentCellValue;
                    }
                    // An empty key opens the item search. If an item is picked and an editor is
                    // open, the item is set and the editor validated, and the key is not marked
                    // handled unless setting fails. If nothing is picked or no editor is open, the
                    // whole entry is validated, and OK is requested on success.
                    if (value == null || (string)value == "")
                    {
                        ItemBE resultItem;

                        if (_viewModel.FindItem(out resultItem) && CompositeDetailsGrid.View.ActiveEditor != null)
                        {
                            try
                            {
                                if (_viewModel.SetItem(resultItem))
                                {
                                    if (CompositeDetailsGrid.View.ActiveEditor != null)
                                    {
                                        CompositeDetailsGrid.View.ActiveEditor.EditValue = resultItem.KeyId;
                                    }
                                    CompositeDetailsGrid.RefreshRow(CompositeDetailsGrid.View.FocusedRowHandle);
                                    CompositeDetailsGrid.View.ValidateEditor();
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33870), ex.Message);
                                e.Handled = true;
                            }
                        }
                        else
                        {
                            // done?
                            var final = _viewModel.FinalValidate();
                            if (final.Success)
                            {
                                _viewModel_requestOkButton(this, new EventArgs());
                            }
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        // finns valt
                        _viewModel.CurrentItemCompositeDetail.DetailItemKey = (string)value;
                        CompositeDetailsGrid.RefreshRow(CompositeDetailsGrid.View.FocusedRowHandle);
                        CompositeDetailsGrid.View.ValidateEditor();
                    }
                    if (e.Handled)
                    {
                        return;
                    }
                }

                // enter on Quantity validates quantity
                if (column.FieldName == "Quantity")
                {
                    // The editor value is validated first. A valid quantity moves to the next
                    // editable cell. An invalid one with error text shows a message and lets the
                    // grid handle the key; an invalid one without text does nothing more.
                    DataViewBase view = CompositeDetailsGrid.View;
                    view.ValidateEditor();
                    string errorText = string.Empty;
                    object value = null;
                    if (view.ActiveEditor != null)
                    {
                        value = CompositeDetailsGrid.View.ActiveEditor.EditValue;
                    }
                    if (_viewModel.ValidateCurrentDetailQuantity(out errorText, value))
                    {
                        SelecteNextEditableCell(column.FieldName);
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        if(errorText != string.Empty)
                        {
                            MessageDispatcher.Show(errorText, RalnoRa.Utils.Localization.Language.Translate(36291), MessageButton.OK, MessageImage.Error);
                            return;
                        }
                    }
                }
            }
            else if (e.Key == Key.Down)
            {
                // Down commits the open edit. If the current detail is the last one, or is not in
                // the list, the next-cell logic runs: for three details the last index is 2, and
                // index 2 triggers it. The key is not marked handled.
                DataViewBase view = CompositeDetailsGrid.View;
                if (view.ActiveEditor != null)
                {
                    if (((TableView)CompositeDetailsGrid.View).CommitEditing())
                    {
                        int focus = _viewModel.CompositeDetails.IndexOf(_viewModel.CurrentItemCompositeDetail);
                        if (focus == -1 || focus == _viewModel.CompositeDetails.Count - 1)
                        {
                            SelecteNextEditableCell(column.FieldName);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works on the view model's column list in its own order, keeping only visible columns. An
        /// empty name returns the first column that is editable, Enter-focusable and allowed by
        /// CanEditField. Otherwise it returns the first such column after the named one, matched
        /// ignoring case. It returns null when the name is not found or nothing qualifies, e.g.
        /// visible [A, B (not editable), C] with A gives C.
        /// </summary>
        private Column GetNextEditableColumn(string FieldName)
        {
            // Med Detail itemkey så ska fokus ibland ändras till en annat column.
            List<Column> visibleEditableColumns = _viewModel.CompositeDetailsTableViewColumns.Where(x => x.Visible).ToList();
            if (string.IsNullOrEmpty(FieldName))
            {
                return visibleEditableColumns.FirstOrDefault(x => x.Editable && x.Visible && x.EnterKeyFocusable && _viewModel.CanEditField(x.FieldName));
            }
            var currentColumn = visibleEditableColumns.FirstOrDefault(x => x.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase));
            if (currentColumn != null)
            {
                int currentIndex = visibleEditableColumns.IndexOf(currentColumn);
                for (int i = currentIndex + 1; i < visibleEditableColumns.Count; i++)
                {
                    if (visibleEditableColumns[i].EnterKeyFocusable && visibleEditableColumns[i].Editable && visibleEditableColumns[i].Visible && _viewModel.CanEditField(visibleEditableColumns[i].FieldName))
                    {
                        return visibleEditableColumns[i];
                    }
                }
            }
            return null;
        }
        List<PopupBaseEdit> _popupBaseEditFocusNextEventAdded = new List<PopupBaseEdit>();
        /// <summary>
        /// Stops the editor from opening on any field the view model does not allow to be edited,
        /// the same test used to skip cells on Enter and Tab.
        /// </summary>
        private void BeforeShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            e.Cancel = !_viewModel.CanEditField(e.Column.FieldName);
        }
        /// <summary>
        /// The OK callback runs only while the dialog has no result yet, so a request after the
        /// dialog has closed does nothing. Without a dialog or OK callback, keyboard focus moves to
        /// the next control instead.
        /// </summary>
        private void _viewModel_requestOkButton(object sender, EventArgs e)
        {
            if (_dialog != null && _dialog.Ok_button != null)
            {
                if (!_dialog.DialogResult.HasValue)
                {
                    _dialog.Ok_button(_dialog);
                }
            }
            else
            {
                RalnoRa.GC.Utils.Utils.FocusNext();
            }
        }
        /// <summary>
        /// Shows the attribute picker modally, so the view model's request does not return until
        /// the picker is closed.
        /// </summary>
        private void _viewModel_RequestItemAttributes(object sender, RalnoRa.Utils.SelectItemAttributeEventArgs e)
        {
            SelectItemAttributeView selectItemAttributeView = new SelectItemAttributeView(e);
            selectItemAttributeView.ShowDialog();
        }
        /// <summary>
        /// Closes any open editor before reloading rows, so rows and layout are rebuilt from the
        /// view model's current data.
        /// </summary>
        private void _viewModel_RequestGridUpdate(object sender, EventArgs e)
        {
            if (CompositeDetailsGrid.View.ActiveEditor != null)
            {
                CompositeDetailsGrid.View.HideEditor();
            }
            CompositeDetailsGrid.RefreshData();
            CompositeDetailsGrid.UpdateLayout();
        }
        #endregion
        #region METHODS
        /// <summary>
        /// Validates item entry with all detail entries (Used in Wizard)
        /// </summary>
        /// <returns></returns>
        public FunctionResponse Validate()
        {
            // Runs the same full validation used when the keyboard reaches the end of a row.
            return _viewModel.FinalValidate();
        }
        public List<SalesDocumentDetail> GetDocumentDetailResult()
        {
            return _viewModel.GetDocumentDetailResult();
        }
        /// <summary>
        /// Has three outcomes. If a next editable column exists, it becomes current and gets an
        /// editor. If none exists and the open composite passes validation, it either starts a new
        /// detail at the first column or finalizes the dialog. Otherwise the pending value is
        /// posted and focus moves down a row before retrying from the first column.
        /// </summary>
        private void SelecteNextEditableCell(string fieldName)
        {
            Column newColumnn = GetNextEditableColumn(fieldName);
            if (newColumnn != null)
            {
                CompositeDetailsGrid.CurrentColumn = CompositeDetailsGrid.Columns[newColumnn.FieldName];
                CompositeDetailsGrid.View.MoveColumnTo(CompositeDetailsGrid.CurrentColumn, CompositeDetailsGrid.CurrentColumn.VisibleIndex, HeaderPresenterType.Empty, HeaderPresenterType.Empty, MergeGroupPosition.None);
                if (CompositeDetailsGrid.View.ActiveEditor == null)
                {
                    CompositeDetailsGrid.View.ShowEditor();
                }
                CompositeDetailsGrid.UpdateLayout();
            }
            else
            {
                // create new or finalize
                if (!_viewModel.Item.ClosedComposite && _viewModel.FinalValidate().Success)
                {
                    if (_viewModel.AllowEditAfterValidated)
                    {
                        _viewModel.InitNewDetail();
                        CompositeDetailsGrid.CurrentColumn = CompositeDetailsGrid.Columns[0];
                        if (CompositeDetailsGrid.View.ActiveEditor == null)
                        {
                            CompositeDetailsGrid.View.ShowEditor();
                        }
                        CompositeDetailsGrid.UpdateLayout();
                    }
                    else
                    {
                        _viewModel.FinalizeDialog();
                    }
                }
                else
                {
                    // The open editor's value is posted before the focused row changes.
                    CompositeDetailsGrid.View.PostEditor();
                    int previousRowHandle = CompositeDetailsGrid.View.FocusedRowHandle;
                    CompositeDetailsGrid.View.FocusedRowHandle++;
                    // This recursion ends because an empty name returns the first editable column,
                    // or null. If that null persists through repeated failed validations, each
                    // call moves down one more row until the focused row no longer moves.
                    if (CompositeDetailsGrid.View.FocusedRowHandle != previousRowHandle)
                    {
                        SelecteNextEditableCell("");
                    }
                }
            }
        }
        #endregion
    }
}
