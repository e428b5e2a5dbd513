/*
 * Code-behind for a grid where a campaign template's items are edited row by row. When the
 * DataContext changes, the grid is bound to a CampaignsViewModel whose PromoDetails are the
 * template's CampaignItems. Loaded hooks cell validation and puts a search button on the Id
 * column. Ctrl+Delete removes a row, and Enter resolves the Id as an item or an item group. Enter
 * also walks the editable columns in the order the presenter gives, opening a new row when one is
 * finished. Several handlers write PromoDetails_SelectedPromoDetail before the validation and
 * navigation code reads it, so the order in which they run matters.
 */
using System;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using DevExpress.Xpf.Editors.Helpers;
using System.Windows;

namespace Views.AdvancedDiscountTemplatesViews {

    public partial class CampaignTemplateView : UserControl {

        #region [ Private Properties ]

        /// <summary>
        /// Taken from the DataContext each time it changes; null while no advanced discount is
        /// bound.
        /// </summary>
        private AdvancedDiscountViewModel _mainViewModel;
        /// <summary>
        /// Owns the PromoDetails collection the grid shows; its presenter is cast and kept in
        /// _presenter by the constructor.
        /// </summary>
        private CampaignsViewModel _viewModel = new(false, false);
        private CampaignsPresenter _presenter;

        #endregion

        #region [ Constructors ]

        public CampaignTemplateView() {
            InitializeComponent();
            // The cast throws if the view model's presenter is not a CampaignsPresenter.
            _presenter = (CampaignsPresenter)_viewModel.Presenter;
            DataContextChanged += (a, b) => {
                _mainViewModel = (AdvancedDiscountViewModel)DataContext;
                if (_mainViewModel != null) {
                    CampaignTemplate _mainData = (CampaignTemplate)_mainViewModel.AdvancedDiscount.Object;
                    _viewModel.PromoDetails = _mainData.CampaignItems;
                    PromoDetailsGrid.DataContext = _viewModel;
                    deleteRow.DataContext = _viewModel;
                    // The search button is added only when an Id column exists. Each call assigns
                    // a new ButtonEditSettings, so calling it again here and on Loaded replaces
                    // the buttons rather than adding more.
                    if (PromoDetailsGrid.Columns?.GetColumnByFieldName("Id") is not null) {
                        AddButtonEdit();
                    }
                } else {
                    try {
                        // Any exception from unbinding the grid is swallowed.
                        PromoDetailsGrid.DataContext = null;
                    } catch (Exception) { }
                }
            };
            Loaded += (a, b) => {
                foreach (var item in PromoDetailsGrid.Columns) {
                    item.Validate += CellValueValidate;
                }
                AddButtonEdit();
            };
        }
        #endregion

        #region [ Events ]

        public void OnForceCommitEditing(object sender, EventArgs e) {
            // this method resolves an issue of the DevExpress table view.
            // if a user edits the cell and then saves the data by clicking the save button,
            // it doesn't update the view model values. 
            try {
                PromoDetailsGrid.View.PostEditor();
            } catch (Exception ex) {
                // Failures are logged and not rethrown to the caller.
                Log.Write(ex);
            }
        }

        #endregion

        #region [ Methods ]

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e) {
            // With at least one detail, the last one becomes selected. The scroll is deferred at
            // Render priority so it runs after this handler returns. With 5 details, TopRowIndex
            // is set to 5, one past the last existing row, where the new row sits. With no
            // details, nothing is selected or scrolled.
            if (_viewModel.PromoDetails.Count > 0) {
                _viewModel.PromoDetails_SelectedPromoDetail = _viewModel.PromoDetails[_viewModel.PromoDetails.Count - 1];
                Dispatcher.BeginInvoke(new Action(() => {
                    PromoDetailsGrid.View.TopRowIndex = _viewModel.PromoDetails.Count;
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        private void InitializeEditing(object sender, EditorEventArgs e) {
            // Only for the Type column on the new-item row. It raises EditValueChanged with equal
            // old and new values, so listeners react to the initial Type as if it had been picked.
            if (e.Column.FieldName == "Type" && ((TableView)PromoDetailsGrid.View).FocusedRowHandle == DataControlBase.NewItemRowHandle) {
                e.Editor.RaiseEvent(new EditValueChangedEventArgs(e.Editor.EditValue, e.Editor.EditValue));
            }
        }

        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e) {
            // A row whose selected detail has a null or empty Id has its edit cancelled and is
            // dropped. Exceptions from the cancel are ignored.
            if (string.IsNullOrEmpty(_viewModel.PromoDetails_SelectedPromoDetail.Id)) {
                try {
                    PromoDetailsGrid.View.CancelRowEdit();
                } catch (Exception) { }
            }
        }

        private void TableView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // CONTROL + DELETE
            if (e.Key == System.Windows.Input.Key.Delete && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control) {
                // On the new-item row, Ctrl+Delete only cancels the pending row. On any other row
                // it removes the selected detail from the collection and refreshes the grid.
                if (PromoDetailsGrid.View.FocusedRowHandle == DataControlBase.NewItemRowHandle) {
                    PromoDetailsGrid.View.CancelRowEdit();
                    return;
                }
                _viewModel.PromoDetails.Remove(_viewModel.PromoDetails_SelectedPromoDetail);
                PromoDetailsGrid.RefreshData();
                return;
            }
            // ENTER
            if (e.Key == System.Windows.Input.Key.Return && PromoDetailsGrid.View.ActiveEditor is not null) {
                GridColumn _column = (GridColumn)PromoDetailsGrid.CurrentColumn;
                // On the Id column, Enter first resolves the entered value. When the editor is
                // empty, a picker opens; when the user cancels it, e.Handled is set, which skips
                // the column move below.
                if (_column.FieldName == "Id") {
                    object _currentEditValue = null;
                    _currentEditValue = PromoDetailsGrid.View.ActiveEditor.EditValue;
                    if (PromoDetailsGrid.SelectedItem is PromoItemBE) {
                        _viewModel.PromoDetails_SelectedPromoDetail = (PromoItemBE)PromoDetailsGrid.SelectedItem;
                    }
                    if (_viewModel.PromoDetails_SelectedPromoDetail is not null) {
                        if (_viewModel.PromoDetails_SelectedPromoDetail.Type == PromoType.Item) {
                            if (_currentEditValue == null || (string)_currentEditValue == "") {
                                // SHOW SELECT ITEM PANEL 
                                if (_presenter.FindItem(out ItemBE _selectedItem)) {
                                    PromoDetailsGrid.View.ActiveEditor.EditValue = _selectedItem.KeyId;
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                    PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                                } else {
                                    e.Handled = true;
                                }
                            } else {
                                // A typed value found by FindItem is replaced with that item's
                                // KeyId. A value that is not found is left as typed, and
                                // CellValueValidate reports it.
                                ItemBE _item = _viewModel.FindItem((string)_currentEditValue);
                                if (_item is not null) {
                                    PromoDetailsGrid.View.ActiveEditor.EditValue = _item.KeyId;
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                    PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                                }
                            }
                        } else {
                            // For a group row, a typed value is written back unchanged. Validation
                            // then checks that it parses as an int and names an existing family.
                            if (_currentEditValue == null || (string)_currentEditValue == "") {
                                // SHOW SELECT ITEM GROUP PANEL 
                                if (_presenter.FindItemGroup(out ItemGroupBE _selectedItem)) {
                                    PromoDetailsGrid.View.ActiveEditor.EditValue = _selectedItem.Id.ToString();
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                    PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                                } else {
                                    e.Handled = true;
                                }
                            } else {
                                PromoDetailsGrid.View.ActiveEditor.EditValue = (string)_currentEditValue;
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["DescriptionHolder"];
                                PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                            }
                        }
                    } else {
                        // With no selected detail, the editor is cleared, focus returns to Type
                        // and a blank PromoItemBE becomes the selected detail.
                        PromoDetailsGrid.View.ActiveEditor.EditValue = "";
                        PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                        _viewModel.PromoDetails_SelectedPromoDetail = new PromoItemBE();
                    }
                }
                if (!e.Handled) {
                    // The presenter gives the next editable column after the current field; null
                    // means the row is finished.
                    Column _nextColumn = _presenter.GetNextEditableColumn(_column.FieldName);
                    TableView _tableView = (TableView)PromoDetailsGrid.View;
                    // row finished --> go to type column                      
                    if (_nextColumn is null) {
                        // The row is left only if the current editor passes validation; otherwise
                        // Enter is consumed and focus stays.
                        PromoDetailsGrid.View.ValidateEditor();
                        if (PromoDetailsGrid.View.ActiveEditor.HasValidationError) {
                            e.Handled = true;
                            return;
                        }
                        // The column returned for an empty field name is the one a new row opens
                        // in. A new row is added only when the selected detail's Id differs from
                        // "". Otherwise focus goes back to Type on the same row.
                        _nextColumn = _presenter.GetNextEditableColumn("");
                        if (_nextColumn is not null) {
                            if (_viewModel.PromoDetails_SelectedPromoDetail is not null) {
                                if (_viewModel.PromoDetails_SelectedPromoDetail.Id != "") {
                                    _tableView.CommitEditing();
                                    _tableView.AddNewRow();
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[_nextColumn.FieldName];
                                    _tableView.ShowEditor();
                                    e.Handled = true;
                                } else {
                                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                                }
                            } else {
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                            }
                        } else {
                            // No editable column at all: the editor reopens on the current
                            // column.
                            PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[_column.FieldName];
                            _tableView.ShowEditor();
                            e.Handled = true;
                        }
                    }
                    // next Column
                    else {
                        // Moves to the next editable column and opens its editor. e.Handled keeps
                        // the grid from also acting on the Enter.
                        PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[_nextColumn.FieldName];
                        _tableView.ShowEditor();
                        e.Handled = true;
                    }
                }
            }
        }

        private void TableView_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            TableView _tableView = (TableView)sender;
            // it starts a new line when you select it
            if (PromoDetailsGrid.VisibleRowCount == 0) {
                _tableView.AddNewRow();
                _tableView.SelectCell(DataControlBase.NewItemRowHandle, PromoDetailsGrid.Columns["Type"]);
                _tableView.ShowEditor();
            }
        }

        private void CellValueValidate(object sender, GridCellValidationEventArgs e) {
            // A null value passes only in the Id column; every other column rejects it.
            if (e.Value == null) {
                if (e.Column.FieldName == "Id") {
                    e.IsValid = true;
                    return;
                }
                e.IsValid = false;
                return;
            }

            switch (e.Column.FieldName) {
                case "Percentage":
                    // The value must parse as a decimal from 0 to 100 inclusive, using the current
                    // culture. "100" passes, "100.5" fails with message 30441, and "abc" fails
                    // with no message.
                    if (decimal.TryParse(e.Value.ToString(), out decimal _percentage)) {
                        if (_percentage >= 0 && _percentage <= 100) {
                            e.IsValid = true;
                        } else {
                            e.ErrorContent = Localization.Language.Translate(30441);
                            e.IsValid = false;
                        }
                    } else {
                        e.IsValid = false;
                    }
                    break;
                case "DiscountType":
                    CampaignsDiscountType _discountType;
                    if (Enum.TryParse<CampaignsDiscountType>(e.Value.ToString(), out _discountType)) {
                        // FixedPrice is rejected when the selected detail is a Family row; every
                        // other parsed discount type passes.
                        if (_discountType == CampaignsDiscountType.FixedPrice && _viewModel.PromoDetails_SelectedPromoDetail.Type == PromoType.Family) {
                            e.ErrorContent = Localization.Language.Translate(43756);
                            e.IsValid = false;
                        } else {
                            e.IsValid = true;
                        }
                    } else {
                        e.IsValid = false;
                    }
                    break;
                case "Id":
                    string _column = e.Value.ToString();
                    string _existMessage = Localization.Language.Translate(30439);
                    string _familyExistMessage = Localization.Language.Translate(30440);
                    // The selected detail is replaced by the row under validation, so the Type
                    // checks below use that row's type.
                    if (e.Row is PromoItemBE _editedRow) {
                        // The row being edited is taken as the selected one before the Id
                        // is checked.
                        _viewModel.PromoDetails_SelectedPromoDetail = _editedRow;
                    }
                    if (_viewModel.PromoDetails_SelectedPromoDetail is not null) {
                        // An Item Id must be found by FindItem and must not already exist as an
                        // Item promo. A Family Id such as "12" must parse as an int, name an
                        // existing family, and not already exist as a Family promo. If no detail
                        // is selected, IsValid is left as it is.
                        if (_viewModel.PromoDetails_SelectedPromoDetail.Type == PromoType.Item) {
                            if (_viewModel.FindItem(_column) is null) {
                                e.ErrorContent = Localization.Language.Translate(38858);
                                e.IsValid = false;
                                break;
                            }
                            if (!_viewModel.ExistPromoItem(_column, PromoType.Item)) {
                                e.IsValid = true;
                            } else {
                                e.ErrorContent = _existMessage;
                                e.IsValid = false;
                            }
                        } else {
                            if (!int.TryParse(_column, out int _result) || !_viewModel.ExistFamily(_result)) {
                                e.ErrorContent = Localization.Language.Translate(38859);
                                e.IsValid = false;
                                break;
                            }
                            if (!_viewModel.ExistPromoItem(_column, PromoType.Family)) {
                                e.IsValid = true;
                            } else {
                                e.ErrorContent = _familyExistMessage;
                                e.IsValid = false;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The Id column gets a button editor whose only button is a search glyph. The default
        /// button is turned off and the button list is cleared first.
        /// </summary>
        private void AddButtonEdit() {
            ButtonInfo _btInfo = new();
            _btInfo.GlyphKind = GlyphKind.Search;
            _btInfo.Content = Localization.Language.Translate(33475);
            _btInfo.Click += btInfo_Click;
            var _btSetting = new ButtonEditSettings();
            _btSetting.AllowDefaultButton = false;
            _btSetting.Buttons.Clear();
            _btSetting.Buttons.Add(_btInfo);
            ((GridColumn)PromoDetailsGrid.Columns.GetColumnByFieldName("Id")).EditSettings = _btSetting;
        }

        /// <summary>
        /// Works like Enter with an empty Id editor, opening the item or group picker. A chosen
        /// value moves focus to RetailPriceHolder instead of DescriptionHolder.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e) {
            GridColumn _column = (GridColumn)PromoDetailsGrid.CurrentColumn;
            if (_column.FieldName == "Id") {
                if (PromoDetailsGrid.SelectedItem is PromoItemBE) {
                    _viewModel.PromoDetails_SelectedPromoDetail = (PromoItemBE)PromoDetailsGrid.SelectedItem;
                }
                if (_viewModel.PromoDetails_SelectedPromoDetail is not null) {
                    if (_viewModel.PromoDetails_SelectedPromoDetail.Type == PromoType.Item) {
                        // SHOW SELECT ITEM PANEL
                        if (_presenter.FindItem(out ItemBE _selectedItem)) {
                            PromoDetailsGrid.View.ActiveEditor.EditValue = _selectedItem.KeyId;
                            PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["RetailPriceHolder"];
                            PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                        } else {
                            e.Handled = true;
                        }
                    } else {
                        // SHOW SELECT ITEM GROUP PANEL
                        if (_presenter.FindItemGroup(out ItemGroupBE _selectedItem)) {
                            PromoDetailsGrid.View.ActiveEditor.EditValue = _selectedItem.Id.ToString();
                            PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["RetailPriceHolder"];
                            PromoDetailsGrid.RefreshRow(PromoDetailsGrid.View.FocusedRowHandle);
                        } else {
                            e.Handled = true;
                        }
                    }
                } else {
                    PromoDetailsGrid.View.ActiveEditor.EditValue = "";
                    PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                    _viewModel.PromoDetails_SelectedPromoDetail = new PromoItemBE();
                }
            }
            // The column navigation below runs even when the current column is not Id. Setting
            // Handled marks the button's RoutedEvent as handled.
            if (!e.Handled) {
                Column _nextColumn = _presenter.GetNextEditableColumn(_column.FieldName);
                TableView _tableView = (TableView)PromoDetailsGrid.View;
                // row finished --> go to type column                      
                if (_nextColumn is null) {
                    PromoDetailsGrid.View.ValidateEditor();
                    if (PromoDetailsGrid.View.ActiveEditor.HasValidationError) {
                        e.Handled = true;
                        return;
                    }
                    // Same rule as for Enter: a new row is added only when the selected detail's
                    // Id differs from "", otherwise focus returns to Type.
                    _nextColumn = _presenter.GetNextEditableColumn("");
                    if (_nextColumn is not null) {
                        if (_viewModel.PromoDetails_SelectedPromoDetail is not null) {
                            if (_viewModel.PromoDetails_SelectedPromoDetail.Id != "") {
                                _tableView.CommitEditing();
                                _tableView.AddNewRow();
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[_nextColumn.FieldName];
                                _tableView.ShowEditor();
                                e.Handled = true;
                            } else {
                                PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                            }
                        } else {
                            PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns["Type"];
                        }
                    } else {
                        // When the presenter has no editable column at all, the editor reopens on
                        // the current column.
                        PromoDetailsGrid.CurrentColumn = PromoDetailsGrid.Columns[_column.FieldName];
                        _tableView.ShowEditor();
                        e.Handled = true;
                    }
                }
            }
        }

        #endregion
    }
}
