/*
 * Hosts the grid of detail lines for a sales document and connects its DevExpress grid events to
 * the document's presenter, sales manager and detail manager. Initialize must run first: it stores
 * the view model and presenter, subscribes to their events and to theme and keyboard-focus events,
 * and View_Unloaded detaches the same set. Editing flows through grid events: InitializeEditing
 * prepares editors and popups, CellValueValidate pushes each edited cell into the detail manager
 * and recalculates, TableView_ValidateRow commits the line, and TableView_PreviewKeyDown moves
 * Enter/Tab across editable columns and starts a new line at the end. Column captions, visibility
 * and order come from the presenter's column list, and widths come from stored per-document
 * settings. The flags _forceCleanValue and _functionWasExecuted carry outcomes of cell validation
 * into the next-column navigation.
 */
#region C# Using directives

using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Themes;
using DevExpress.Xpf.Spreadsheet;
using DevExpress.Xpf.Utils.Themes;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Views.Helpers;
using RalnoRa.License;
using RalnoRa.Plugins.Manager;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using Color = System.Windows.Media.Color;
using Column = RalnoRa.Framework.Column;
#endregion

namespace RalnoRa.GC.Views.UserControls
{
	public partial class SalesDocumentDetailsUC : UserControl
	{
		/// <summary>
		/// View model passed to Initialize and also used as the control's DataContext. It stays
		/// null until Initialize runs, and every handler below reads it without a check, so
		/// Initialize must come before the control is shown.
		/// </summary>
		private SalesDocumentViewModel _viewModel;

		/// <summary>
		/// Presenter taken from the view model by a cast in Initialize. Handlers reach the sales
		/// manager, the detail manager and the current document through it.
		/// </summary>
		private SalesDocumentPresenter _presenter;

		/// <summary>
		/// Gate for master-row expansion. Null means the next expand request must first rebuild the
		/// details collection. A row handle means only that row may expand, once. The initial -1
		/// matches no real row, so the first request is refused and resets the gate to null. Trace:
		/// a click on row 3 is refused and the gate becomes null. A second click rebuilds the
		/// collection and queues ExpandMasterRow(3) with the gate set to 3. That queued call then
		/// passes.
		/// </summary>
		private Nullable<int> _rowHandleExpanding = -1;

		/// <summary>
		/// Popup editors that already have FocusPopupOnOpen set and the PopupOpened handler
		/// attached. InitializeEditing runs on every edit start, so this list keeps each editor
		/// instance from being wired twice.
		/// </summary>
		private List<PopupBaseEdit> _popupBaseEditFocusNextEventAdded = new List<PopupBaseEdit>();

		/// <summary>
		/// Set when an item code leaves the detail without an item, or when navigation finds no
		/// further editable column. The next call to TableView_PreviewKeyDown_HandleNextColumn
		/// clears the item cell, cancels the row edit, restarts at the first column and resets the
		/// flag.
		/// </summary>
		private bool _forceCleanValue;

		/// <summary>
		/// Reset at the start of every CellValueValidate call. It becomes true when the typed item
		/// code was run as a command function or accepted as a scale barcode, and the next-column
		/// navigation then cancels the row edit so the code does not stay in the line.
		/// </summary>
		private bool _functionWasExecuted;

		/// <summary>
		/// Must be true for a typed item code that is not a valid item to be tried as a command
		/// function in CellValueValidate.
		/// </summary>
		private bool _commandBrokerFunctionsEnabled;

		/// <summary>
		/// Holds stored column widths. Initialize fills it from the config provider.
		/// DicConfiguration maps a document key to a dictionary of field name and width.
		/// </summary>
		private SalesGridLayoutSettings _salesGridLayoutSettings = new SalesGridLayoutSettings();

		private ConfigProvider _configProvider = new ConfigProvider();

		/// <summary>
		/// Column widths captured in View_Loaded before stored settings are applied. They are the
		/// fallback when no stored entry exists for the current document type.
		/// </summary>
		private Dictionary<string, double> _dicOriginalConfiguration = new Dictionary<string, double>();

		/// <summary>
		/// Theme key for the base grid row style. Its ThemeName is reset on every theme change
		/// before the row style is rebuilt.
		/// </summary>
		private GridRowThemeKeyExtension _gridRowThemeKey = new GridRowThemeKeyExtension { ResourceKey = GridRowThemeKeys.RowStyle };

		private ComboBoxEditSettings _taxListCombo;

		/// <summary>
		/// Initializes a new instance of the <see cref="SalesDocumentDetailsUC"/> class.
		/// </summary>
		public SalesDocumentDetailsUC()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes with the specified  view model.
		/// </summary>
		/// <param name="ViewModel">View model</param>
		public void Initialize(SalesDocumentViewModel ViewModel)
		{
			// Reading the layout settings here, before any event can fire, ensures
			// UpdateViewColumns and View_Loaded find them populated.
			_viewModel = ViewModel;
			_configProvider.Get(_salesGridLayoutSettings);
			_presenter = (SalesDocumentPresenter)ViewModel.Presenter;
			// Each subscription below has a matching removal in View_Unloaded. Any handler added
			// here needs a removal there as well, or the presenter and managers keep this control
			// alive.
			_presenter.UpdateViewColumnsRequest += _presenter_UpdateViewColumnsRequest;
			_presenter.SalesManager.RefreshDetails += RefreshDataGrid;
			_presenter.SalesManager.RequestNotifyRepeatedItemStock += _viewModel_RequestNotifyRepeatedItemStock;
			_presenter.SalesManager.DetailManager.DetailMergeNotify += DetailManager_DetailMergeNotify;
			_presenter.SalesManager.DetailManager.UpdateCurrentDetail += UpdateCurrentDetail;
			_presenter.SalesManager.DetailManager.ShowAlternativeItemRequest += ShowAlternativeItemRequest;
			_presenter.SalesManager.DetailManager.ItemTotalQuantityRequest += DetailManager_ItemTotalQuantityRequest;
			_presenter.SalesManager.DetailManager.RequestExtraTableRecord += DetailManager_RequestExtraTableRecord;
			_presenter.SalesManager.DetailManager.RequestItemAttributes += SalesViewHelper.HandleItemAttributes;

			// View-model events: data refresh, pre-save commit, focus push, document reset,
			// element visibility queries, new-line focus and numeric input dialogs.
			_viewModel.RefreshData += RefreshDataGrid;
			_viewModel.BeforeSave += SaveRequest;
			_viewModel.UpdateSourceBindings += _viewModel_UpdateSourceBindings;
			_viewModel.DocumentInitialized += DocumentInitialized;
			_viewModel.IsUIElementVisibleRequest += _viewModel_OnPanelVisibleRequest;
			_viewModel.NewDetailInitialized += _viewModel_NewDetailInitialized;
			_viewModel.NumericDataRequest += _viewModel_NumericDataRequest;

			// Subscribing and then calling the handler once builds the row style for the theme
			// that is already active, not only for later changes.
			ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
			ThemeManager_ApplicationThemeChanged(this, new ThemeChangedRoutedEventArgs(ApplicationThemeHelper.ApplicationThemeName));

			// This is a static event, so it holds a reference to this control until View_Unloaded
			// removes the handler.
			Utils.Utils.PreviewKeyboardFocus += Utils_PreviewKeyboardFocus;

			DataContext = _viewModel;
			// Loaded finishes the setup that needs realized grid columns. Unloaded undoes every
			// subscription made above.
			Loaded += View_Loaded;
			Unloaded += View_Unloaded;
		}

		/// <summary>
		/// Handles the MasterRowExpanding event of the DetailsGrid control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DetailsGrid_MasterRowExpanding(object sender, RowAllowEventArgs e)
		{
			// A blocked current line may not show its detail rows. Resetting the gate to null
			// means the next attempt on another line starts with the rebuild pass.
			if (_viewModel.CurrentDetail != null && _viewModel.CurrentDetail.State == DetailStateType.Blocked)
			{
				e.Allow = false;
				_rowHandleExpanding = null;

				return;
			}

			// First pass: replacing Details with a fresh ObservableCollection copy and raising
			// "Details" makes the grid rebind to a new instance. The request itself is refused,
			// and the expansion is re-issued later from the dispatcher.
			if (!_rowHandleExpanding.HasValue)
			{
				_presenter.CurrentDocument.Details = new ObservableCollection<SalesDocumentDetail>(_presenter.CurrentDocument.Details);
				_viewModel.RaisePropertyChanged("Details");

				// Two nested BeginInvoke calls make the refresh run after the grid has taken the
				// new source, and the expansion run after the refresh. _rowHandleExpanding is set
				// just before ExpandMasterRow, so the re-raised event passes the check further
				// down.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					DetailsGrid.RefreshData();
					DetailsGrid.RefreshRow(e.RowHandle);

					Dispatcher.BeginInvoke(new Action(() =>
					{
						_rowHandleExpanding = e.RowHandle;
						DetailsGrid.ExpandMasterRow(e.RowHandle);
					}));
				}));

				e.Allow = false;
				return;
			}

			// Second pass: only the row scheduled by the first pass may expand. Any other handle
			// arriving now is refused.
			if (e.RowHandle != _rowHandleExpanding)
			{
				e.Allow = false;
			}

			// The gate is consumed by every request that reaches here, allowed or not, so each
			// later expansion goes through the rebuild pass again.
			_rowHandleExpanding = null;
		}

		/// <summary>
		/// Handles the CurrentItemChanged event of the DetailsGrid control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DetailsGrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
		{
			// Focus returns to the view when the current row changes so that keyboard navigation
			// keeps working inside the grid.
			if (!DetailsGrid.View.IsFocused)
			{
				DetailsGrid.View.Focus();
			}

			// Besides reloading the price list, this also makes the new row the view model's
			// CurrentDetail.
			RefreshRowEditSettings(e.NewItem);
		}

		/// <summary>
		/// Handles the CustomColumnDisplayText event of the DetailsGrid control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DetailsGrid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			// Display text can be requested before Initialize has set the presenter. Until then
			// the grid's own text is kept.
			if (_presenter == null)
			{
				return;
			}

			// Only the Quantity cell of real detail rows is reformatted. Other columns and other
			// row types keep the grid's text.
			if (e.Column.FieldName != "Quantity" || !(e.Row is SalesDocumentDetail))
			{
				return;
			}

			SalesDocumentDetail detail = e.Row as SalesDocumentDetail;
			int decimalPlaces;

			// The unit's DecimalPlaces decides the precision, and -1 means the sales manager's
			// default. Example: text "2.5" with 3 places becomes "2.500", and with an N format
			// 1234.5 shows group separators in the current culture. If the text cannot be parsed,
			// the value stays 0 and shows as "0.000".
			if (detail.Item.ItemUnit != null)
			{
				decimalPlaces = detail.Item.ItemUnit.DecimalPlaces;

				if (decimalPlaces == -1)
				{
					decimalPlaces = _presenter.SalesManager.DefaultQuantityDecimalPlaces();
				}

				decimal decimalValue = default(decimal);
				decimal.TryParse(e.DisplayText, out decimalValue);
				e.DisplayText = decimalValue.ToString($"N{decimalPlaces}");
			}
			else
			{
				decimalPlaces = _presenter.SalesManager.DefaultQuantityDecimalPlaces();
				decimal decimalValue = default(decimal);
				decimal.TryParse(e.DisplayText, out decimalValue);
				e.DisplayText = decimalValue.ToString($"N{decimalPlaces}");
			}
		}

		/// <summary>
		/// Handles the SelectedItemChanged event of the DetailsGrid control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DetailsGrid_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
		{
			// The notification is raised only when both old and new selections are detail rows and
			// their item codes differ. A move between lines with the same item raises nothing.
			if (e.OldItem != null && e.OldItem is SalesDocumentDetail && e.NewItem != null && e.NewItem is SalesDocumentDetail &&
				((SalesDocumentDetail)e.OldItem).ItemKeyId != ((SalesDocumentDetail)e.NewItem).ItemKeyId)
			{
				_viewModel.RaisePropertyChanged("CurrentDetailItemKeyId");
			}
		}

		/// <summary>
		/// Befores the showing editor.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void BeforeShowingEditor(object sender, ShowingEditorEventArgs e)
		{
			// The detail manager decides per field whether the current line may be edited. A
			// refused field never opens an editor.
			e.Cancel = !_presenter.SalesManager.DetailManager.CanEditField(e.Column.FieldName);

			if (e.Cancel)
			{
				return;
			}

			// Before any cell edit starts, every expanded master row among the visible rows is
			// collapsed by walking visible indexes and turning each into a row handle.
			for (int visibleItemIndex = 0; visibleItemIndex < DetailsGrid.VisibleRowCount; visibleItemIndex++)
			{
				int rowHandle = DetailsGrid.GetRowHandleByVisibleIndex(visibleItemIndex);

				if (DetailsGrid.IsMasterRowExpanded(rowHandle))
				{
					DetailsGrid.CollapseMasterRow(rowHandle);
				}
			}
		}

		/// <summary>
		/// Initializes the editing.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void InitializeEditing(object sender, EditorEventArgs e)
		{
			// Detail is null when the edited row is not a SalesDocumentDetail. The Quantity branch
			// below reads detail.Item without that check.
			SalesDocumentDetail detail = e.Row as SalesDocumentDetail;
			// An attribute cell needs its editor to exist before the popup can be configured, so
			// ShowEditor is forced when the grid has not opened it yet.
			if (e.Column.FieldName == "AttributesHolder")
			{
				if (DetailsGrid.View.ActiveEditor == null)
				{
					DetailsGrid.View.ShowEditor();
				}

				PopupBaseEdit popupBaseEdit = (PopupBaseEdit)DetailsGrid.View.ActiveEditor;

				if (popupBaseEdit != null)
				{
					// Only editors that show their default button get the attribute chooser.
					// Others are left untouched.
					if (popupBaseEdit.AllowDefaultButton.Value)
					{
						if (!_popupBaseEditFocusNextEventAdded.Contains(popupBaseEdit))
						{
							_popupBaseEditFocusNextEventAdded.Add(popupBaseEdit);
							popupBaseEdit.FocusPopupOnOpen = true;
							popupBaseEdit.PopupOpened += OnPopUpBaseEditPopupOpened;
						}

						// The chooser is used only when the item has attributes. It receives the
						// detail manager and the column after AttributesHolder so that it can move
						// on once a value is chosen. With no value chosen yet, the popup opens at
						// once and the event is marked handled.
						if (detail != null && detail.ItemKeyId != null && detail.Item != null &&
							detail.Item.AttributeInfo != null && detail.Item.AttributeInfo.HasAttributes)
						{
							popupBaseEdit.IsEnabled = true;
							ItemAttributeValueChooserTemplate template = new ItemAttributeValueChooserTemplate(_presenter.SalesManager.DetailManager, detail, popupBaseEdit,
								DetailsGrid, _presenter.SalesManager.GetNextEditableColumn("AttributesHolder"));
							popupBaseEdit.DataContext = template;
							popupBaseEdit.PopupContentTemplate = (ControlTemplate)template.Content;

							if (string.IsNullOrEmpty(detail.AttributesHolder))
							{
								e.Handled = true;
								popupBaseEdit.ShowPopup();
							}
						}
						else
						{
							// Items without attributes get a disabled attribute editor, so nothing
							// can be typed there.
							popupBaseEdit.IsEnabled = false;
						}
					}
				}
			}
			else if (e.Column.FieldName == "Quantity")
			{
				if (DetailsGrid.View.ActiveEditor == null)
				{
					DetailsGrid.View.ShowEditor();
				}

				PopupBaseEdit popupCalcEdit = DetailsGrid.View.ActiveEditor as PopupBaseEdit;
				// Precision starts from the sales manager's default and is replaced by the unit's
				// DecimalPlaces unless that is -1.
				int numberOfDecimals = _presenter.SalesManager.DefaultQuantityDecimalPlaces();

				if (detail.Item.ItemUnit != null)
				{
					// The mask allows digits with group separators plus the given number of
					// decimals. Example: 3 decimals gives "###,###,###,###,###,##0.000", and 0
					// decimals gives an integer mask. A mask is set only when the item has a unit.
					string mask = "###,###,###,###,###,##0";
					if (detail.Item.ItemUnit.DecimalPlaces != -1)
					{
						numberOfDecimals = detail.Item.ItemUnit.DecimalPlaces;
					}

					if (numberOfDecimals > 0)
					{
						mask += string.Format("." + "".PadRight(numberOfDecimals, '0'));
					}

					if (popupCalcEdit != null)
					{
						popupCalcEdit.Mask = mask;
						popupCalcEdit.MaskType = MaskType.Numeric;
						popupCalcEdit.MaskUseAsDisplayFormat = false;
					}
				}

				if (popupCalcEdit != null)
				{
					if (popupCalcEdit.AllowDefaultButton.Value)
					{
						// Popup content is chosen in this order. A Weight item whose
						// QuantityCalcMode is not Never gets the total-quantity calculator.
						// Otherwise, an item whose unit of sale uses a non-empty formula gets the
						// unit calculator with the decimals found above. Anything else gets the
						// plain calculator.
						UserControl template = null;
						if (detail != null && detail.Item != null)
						{
							if (detail.Item.ItemType == (int)ItemType.Weight && detail.Item.QuantityCalcMode != ItemQuantityCalcMode.Never)
							{
								template = new ItemQuantityCalcTemplate(_presenter.SalesManager.DetailManager,
									new ItemTotalQuantityEventArgs(detail, ItemTotalQuantityEventArgs.ChangedFields.TotalQuantity), popupCalcEdit,
									DetailsGrid, _presenter.SalesManager.GetNextEditableColumn(DetailsGrid.CurrentColumn.FieldName));
							}
							else if (detail.Item.UnitOfSale > 0)
							{
								var unit = GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == detail.Item.UnitOfSale);
								if (unit != null && unit.UseFormula && !string.IsNullOrEmpty(unit.Formula))
								{
									template = new ItemUnitsCalcTemplate(
										_presenter.SalesManager.DetailManager,
										detail, popupCalcEdit, DetailsGrid,
										_presenter.SalesManager.GetNextEditableColumn(DetailsGrid.CurrentColumn.FieldName),
										numberOfDecimals);
								}
							}
						}

						// A special calculator opens at once and marks the event handled. The
						// plain calculator is set as content but is not opened automatically.
						if (template != null)
						{
							popupCalcEdit.DataContext = template;
							popupCalcEdit.PopupContentTemplate = (ControlTemplate)template.Content;
							e.Handled = true;
							popupCalcEdit.ShowPopup();
						}
						else
						{
							popupCalcEdit.PopupContentTemplate = new ControlTemplate
							{
								VisualTree = new FrameworkElementFactory(typeof(PopupCalcEditCalculator))
							};
						}

						if (!_popupBaseEditFocusNextEventAdded.Contains(popupCalcEdit))
						{
							_popupBaseEditFocusNextEventAdded.Add(popupCalcEdit);
							popupCalcEdit.FocusPopupOnOpen = true;
							popupCalcEdit.PopupOpened += OnPopUpBaseEditPopupOpened;
						}
					}
				}

				// Selecting all lets a typed number replace the old quantity instead of being
				// appended to it.
				e.Editor.SelectAll();
				return;
			}
			else if (e.Editor is PopupBaseEditSettings || e.Editor is PopupBaseEdit)
			{
				e.Editor.SelectAll();
				PopupBaseEdit popupBaseEdit;

				if (e.Editor is PopupBaseEdit)
				{
					popupBaseEdit = (PopupBaseEdit)e.Editor;
				}
				else
				{
					if (DetailsGrid.View.ActiveEditor == null)
					{
						DetailsGrid.View.ShowEditor();
					}

					popupBaseEdit = (PopupBaseEdit)DetailsGrid.View.ActiveEditor;
				}

				if (popupBaseEdit != null && !_popupBaseEditFocusNextEventAdded.Contains(popupBaseEdit))
				{
					_popupBaseEditFocusNextEventAdded.Add(popupBaseEdit);
					popupBaseEdit.FocusPopupOnOpen = true;
					popupBaseEdit.PopupOpened += OnPopUpBaseEditPopupOpened;
				}
			}
			else
			{
				if (e.Editor is ButtonEdit)
				{
					ButtonEdit buttonEdit = e.Editor as ButtonEdit;

					// Multi-line text: the first "???" placeholder (3 characters) is selected so
					// typing replaces it. Without a placeholder, the caret goes to the end.
					// Single-line button editors select everything.
					if (buttonEdit.AcceptsReturn)
					{
						int index = buttonEdit.Text.IndexOf("???");
						if (index >= 0)
						{
							buttonEdit.Select(index, 3);
						}
						else
						{
							buttonEdit.SelectionStart = buttonEdit.Text.Length;
						}
					}
					else
					{
						buttonEdit.SelectAll();
					}
				}
				else
				{
					e.Editor.SelectAll();
				}
			}
		}

		/// <summary>
		/// Refreshes the row edit settings.
		/// </summary>
		/// <param name="row">Edit row</param>
		private void RefreshRowEditSettings(object row)
		{
			// Without columns, or with a row that is not a detail, nothing changes, and
			// CurrentDetail is not updated either.
			if (DetailsGrid.Columns == null || DetailsGrid.Columns.Count <= 0 || row == null || !(row is SalesDocumentDetail))
			{
				return;
			}

			SalesDocumentDetail detail = (SalesDocumentDetail)row;
			_viewModel.CurrentDetail = detail;

			// The UnitPrice combo offers suggested prices that depend on the document kind. A line
			// without an item gets a null list, so the combo offers nothing.
			GridColumn col = DetailsGrid.Columns.GetColumnByFieldName("UnitPrice");
			if (col != null && col.Visible && col.EditSettings is ComboBoxEditSettings)
			{
				decimal[] itemsSource = null;

				if (detail != null && detail.ItemKeyId != null)
				{
					// Stock documents offer the purchase net price and the average cost of the
					// current stock, using 0 when the line has no stock record.
					if (_presenter.SalesManager.IsStock)
					{
						if (detail.CurrentStock == null)
						{
							itemsSource = new decimal[] { detail.Item.PurchaseNetPrice, 0m };
						}
						else
						{
							itemsSource = new decimal[] { detail.Item.PurchaseNetPrice, detail.CurrentStock.AverageCostPrice };
						}
					}
					else if (_presenter.SalesManager.IsPurchase)
					{
						if (_presenter.CurrentDocument.HasTaxIncludedPrices)
						{
							itemsSource = new decimal[] { detail.Item.PurchasePrice };
						}
						else
						{
							itemsSource = new decimal[] { detail.Item.PurchaseNetPrice };
						}
					}
					else
					{
						// Sales documents offer the attribute price lines once attributes are
						// chosen. Otherwise they offer the five retail prices (tax-included) or
						// the five net prices.
						if (!string.IsNullOrEmpty(detail.AttributesHolder))
						{
							itemsSource = detail.AttributesInfo.PriceLines.ToArray(_presenter.CurrentDocument.HasTaxIncludedPrices);
						}
						else if (_presenter.CurrentDocument.HasTaxIncludedPrices)
						{
							itemsSource = new decimal[] { detail.Item.RetailPrice1, detail.Item.RetailPrice2, detail.Item.RetailPrice3, detail.Item.RetailPrice4, detail.Item.RetailPrice5 };
						}
						else
						{
							itemsSource = new decimal[] { detail.Item.NetPrice1, detail.Item.NetPrice2, detail.Item.NetPrice3, detail.Item.NetPrice4, detail.Item.NetPrice5 };
						}
					}
				}

				((ComboBoxEditSettings)col.EditSettings).ItemsSource = itemsSource;
			}
		}

		/// <summary>
		/// Handles the PopupOpened event of the popup editors.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void OnPopUpBaseEditPopupOpened(object sender, RoutedEventArgs e)
		{
			// A combo whose default button is turned off closes its popup as soon as it opens.
			// Focus then moves on in every case.
			if (sender != null)
			{
				if (sender is ComboBoxEdit)
				{
					ComboBoxEdit ctrl = (ComboBoxEdit)sender;

					if (ctrl.AllowDefaultButton.HasValue)
					{
						if (!ctrl.AllowDefaultButton.Value)
						{
							ctrl.ClosePopup();
						}
					}
				}
			}

			Utils.Utils.FocusNext();
		}

		/// <summary>
		/// Handles the ValidateRow event of the TableView control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
		{
			// Custom values of the detail's extra fields are pushed into the model first so that
			// ValidateDetail sees them.
			_viewModel.DetailExtraFields.UpdateCustomValues();
			// The detail is captured before validation so that the same instance is initialized
			// and committed below.
			var det = _presenter.SalesManager.DetailManager.CurrentDetail;
			// On failure the row stays in edit mode with the manager's error or warning attached.
			// Nothing is committed.
			if (!_presenter.SalesManager.DetailManager.ValidateDetail(true))
			{
				SetInvalidRowData(e, _presenter.SalesManager.DetailManager.CurrentDetail);
			}
			else
			{
				// A line still in the New state is initialized before the commit, with both Init
				// flags false.
				if (det.State == DetailStateType.New)
				{
					_presenter.SalesManager.DetailManager.Init(det, false, false);
				}

				// After the commit, header properties that depend on the lines (model totals,
				// header discount, account change) are re-announced to bindings.
				_presenter.SalesManager.DetailManager.Commit(true, false, true);

				_viewModel.RaisePropertyChanged("Model");
				_viewModel.RaisePropertyChanged("IsHeaderDiscountEnable");
				_viewModel.RaisePropertyChanged("CanChangeAccount");
				_viewModel.RaisePropertyChanged("DetailDescriptors");
			}

			// Tax-region editability is re-announced whether validation passed or failed.
			_viewModel.RaisePropertyChanged("CanChangeTaxRegion");
		}

		/// <summary>
		/// Sets the invalid row data.
		/// </summary>
		/// <param name="e">Event arguments</param>
		/// <param name="data">Validation data</param>
		private void SetInvalidRowData(GridRowValidationEventArgs e, IDataError data)
		{
			// The row is always marked invalid. A hard error is shown as Critical and takes
			// precedence over a warning. If the data has neither, the row is invalid with no
			// message.
			e.IsValid = false;

			if (data.HasError)
			{
				e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
				e.ErrorContent = data.Error;
			}
			else if (!string.IsNullOrEmpty(data.Warning))
			{
				e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning;
				e.ErrorContent = data.Warning;
			}
		}

		/// <summary>
		/// Handles the InvalidRowException event of the TableView control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
		{
			// NoAction keeps the grid from taking its own action on an invalid row. The user sees
			// the content set in SetInvalidRowData.
			e.ExceptionMode = ExceptionMode.NoAction;
		}

		/// <summary>
		/// Handles the PreviewKeyDown event of the TableView control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// When goneNext ends up true, the key is not passed to column navigation. e.Handled
			// then decides whether the editor still gets it.
			var goneNext = false;
			var col = (GridColumn)DetailsGrid.CurrentColumn;
			// Ctrl+Enter with no cell editor open moves keyboard focus out of the grid to the next
			// control.
			if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
			{
				if (DetailsGrid?.View?.ActiveEditor == null)
				{
					MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					e.Handled = true;
					return;
				}
			}

			// Ctrl+Delete drops pending edits. A saved line is then removed through the view
			// model. On the new-item row it only cancels.
			if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
			{
				DetailsGrid.View.CancelRowEdit();
				if (DetailsGrid.View.FocusedRowHandle != GridControl.NewItemRowHandle)
				{
					var detail = (SalesDocumentDetail)DetailsGrid.SelectedItem;
					_viewModel.RemoveDetail(detail);
					return;
				}
			}
			else if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control && col.FieldName == "ItemKeyId")
			{
				var itemKeyId = "";
				if (DetailsGrid.View.ActiveEditor != null)
					itemKeyId = (string)DetailsGrid.View.ActiveEditor.EditValue;
				if (DetailsGrid.View.ActiveEditor == null)
					DetailsGrid.View.ShowEditor();
				ItemBE item;
				if (_presenter.FindItem(out item, itemKeyId) && DetailsGrid.View.ActiveEditor != null)
				{
					try
					{
						if (DetailsGrid.View.ActiveEditor != null)
							DetailsGrid.View.ActiveEditor.EditValue = item.KeyId;

						RefreshRowEditSettings(DetailsGrid.SelectedItem);
						DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);

						_viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
						_viewModel.RaisePropertyChanged("CurrentDetailItemKeyId");
						TableView_PreviewKeyDown_HandleNextColumn(col, e);
					}
					catch (Exception exception)
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33870), exception.Message);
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
				if (DetailsGrid.View?.ActiveEditor == null)
				{
					DetailsGrid.View.Focus();
					DetailsGrid.View.ShowEditor();
					e.Handled = true;
					return;
				}

				// An empty item cell opens the item search. A pick fills the cell. A cancel or an
				// error marks the key handled, and goneNext then skips navigation. A typed code
				// leaves Handled false, so navigation continues and validation sees the code.
				if (col.FieldName == "ItemKeyId")
				{
					object editValue = null;
					if (DetailsGrid.View.ActiveEditor != null)
						editValue = DetailsGrid.View.ActiveEditor.EditValue;
					if (editValue == null || (string)editValue == "")
					{
						if (DetailsGrid.View.ActiveEditor == null)
							DetailsGrid.View.ShowEditor();
						try
						{
							ItemBE item;
							if (_presenter.FindItem(out item, "") && DetailsGrid.View.ActiveEditor != null)
							{
								if (DetailsGrid.View.ActiveEditor != null)
									DetailsGrid.View.ActiveEditor.EditValue = item.KeyId;

								RefreshRowEditSettings(DetailsGrid.SelectedItem);
								DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);

								_viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
								_viewModel.RaisePropertyChanged("CurrentDetailItemKeyId");
							}
							else
							{
								e.Handled = true;
							}
						}
						catch (Exception exception)
						{
							MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33870), exception.Message);
							e.Handled = true;
						}
					}

					goneNext = e.Handled;
				}
				else if (col.FieldName == "UserId")
				{
					object editValue = null;
					if (DetailsGrid.View.ActiveEditor != null)
						editValue = DetailsGrid.View.ActiveEditor.EditValue;
					if (editValue == null || (editValue is string && (string)editValue == ""))
					{
						UserBE user;
						if (_presenter.FindUserDetail(out user, "") && DetailsGrid.View.ActiveEditor != null)
						{
							try
							{
								if (user != null && _presenter.SalesManager.DetailManager.SetUserId(user.Id))
								{
									if (_presenter.SalesManager.DetailManager.CurrentDetail.UserId == user.Id)
									{
										DetailsGrid.View.ActiveEditor.EditValue = user.Id;
										DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
									}

									_viewModel.RaisePropertyChanged("CurrentDetail.UserId");
								}
							}
							catch (Exception exception)
							{
								MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33870), exception.Message);
								e.Handled = true;
							}
						}
						else
						{
							e.Handled = true;
						}
					}

					goneNext = e.Handled;
				}
				else if (col.FieldName == "Description" || col.FieldName == "Observations")
				{
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						goneNext = true;
					}
					else
					{
						var editor = DetailsGrid.View.ActiveEditor;
						if (HandleButtonEditKeyDown(editor))
						{
							goneNext = true;
							e.Handled = true;
						}
					}
				}

				if (!goneNext)
				{
					TableView_PreviewKeyDown_HandleNextColumn(col, e);
					return;
				}
			}
			else if (e.Key == Key.Down)
			{
				if (DetailsGrid.View.ActiveEditor != null)
				{
					var view = (TableView)DetailsGrid.View;
					if (view.CommitEditing())
					{
						var focusedRow = _presenter.CurrentDocument.Details.IndexOf(_presenter.SalesManager.DetailManager.CurrentDetail);
						if (focusedRow == -1 || focusedRow == _presenter.CurrentDocument.Details.Count - 1)
						{
							_viewModel.SelectNewDetail();
							var column = _presenter.SalesManager.GetNextEditableColumn("");
							if (column != null)
							{
								DetailsGrid.CurrentColumn = DetailsGrid.Columns[column.FieldName];
							}
							view.ShowEditor();
							e.Handled = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Tables the view preview key down handle next column.
		/// </summary>
		/// <param name="column">Grid column</param>
		/// <param name="e">Event arguments</param>
		private void TableView_PreviewKeyDown_HandleNextColumn(GridColumn column, KeyEventArgs e)
		{
			// Navigation target: the next editable column after the current one, according to the
			// sales manager's column setup.
			Column nextEditableColumn = _presenter.SalesManager.GetNextEditableColumn(column.FieldName);
			TableView view = (TableView)DetailsGrid.View;

			// Typing "=" as the item code jumps straight to Description when that column is
			// visible and editable.
			if (column.FieldName == "ItemKeyId" && DetailsGrid.View.ActiveEditor != null &&
				 !string.IsNullOrEmpty((string)DetailsGrid.View.ActiveEditor.EditValue) && (string)DetailsGrid.View.ActiveEditor.EditValue == "="
				 && _presenter.SalesManager.IsColumnVisible("Description") && _presenter.SalesManager.IsColumnEditable("Description"))
			{
				nextEditableColumn = _presenter.SalesManager.Columns.FirstOrDefault(x => x.FieldName == "Description");
			}

			// End of row. A pending validation error keeps the user in the cell, and otherwise the
			// line is finished.
			if (nextEditableColumn == null)
			{
				DetailsGrid.View.ValidateEditor();

				if (DetailsGrid.View.ActiveEditor != null && DetailsGrid.View.ActiveEditor.HasValidationError)
				{
					e.Handled = true;
					return;
				}

				// When Quantity cannot be edited in the grid, an item that requires a quantity
				// gets a numeric dialog before the line is finished.
				if (column.FieldName == "ItemKeyId")
				{
					var res = DetailsGrid.GetCellValue(((TableView)DetailsGrid.View).FocusedRowHandle, column);
					if (res != null || !string.IsNullOrEmpty(res as string))
					{
						if (!_presenter.SalesManager.IsColumnVisible("Quantity") || !_presenter.SalesManager.IsColumnEditable("Quantity"))
						{
							if (_presenter.SalesManager.DetailManager.CurrentDetail != null && _presenter.SalesManager.DetailManager.CurrentDetail.Item != null && _presenter.SalesManager.DetailManager.CurrentDetail.Item.RequiresQuantity)
							{
								_viewModel.GetNumericValue(new CommandParameter("numericQuantityValue"));
							}
						}
					}
				}

				// A new line starts at the first editable column, or at column 0 when none exists.
				// The commit must succeed before SelectNewDetail runs, and the key is consumed
				// either way.
				nextEditableColumn = _presenter.SalesManager.GetNextEditableColumn("");

				if (nextEditableColumn != null)
				{
					if (view.CommitEditing())
					{
						DetailsGrid.CurrentColumn = DetailsGrid.Columns[nextEditableColumn.FieldName];
						_viewModel.SelectNewDetail();
						view.ShowEditor();
					}

					e.Handled = true;
					return;
				}
				else
				{
					if (view.CommitEditing())
					{
						DetailsGrid.CurrentColumn = DetailsGrid.Columns[0];
						_viewModel.SelectNewDetail();
						view.ShowEditor();
					}

					e.Handled = true;
					return;
				}
			}
			else
			{
				// When the detail manager forbids the next column, one more column is tried. That
				// second column is not checked again with CanEditField. When none is left, the
				// line is reset through _forceCleanValue.
				DetailsGrid.CurrentColumn = DetailsGrid.Columns[nextEditableColumn.FieldName];

				if (!_presenter.SalesManager.DetailManager.CanEditField(nextEditableColumn.FieldName))
				{
					nextEditableColumn = _presenter.SalesManager.GetNextEditableColumn(nextEditableColumn.FieldName);

					if (nextEditableColumn == null)
					{
						_forceCleanValue = true;
					}
					else
					{
						DetailsGrid.CurrentColumn = DetailsGrid.Columns[nextEditableColumn.FieldName];
					}
				}

				// Reset path: the item cell is emptied, pending edits are dropped, and a new line
				// starts at column 0. The flag is cleared so the reset happens only once.
				if (_forceCleanValue)
				{
					if (column.FieldName == "ItemKeyId")
					{
						DetailsGrid.SetCellValue(((TableView)DetailsGrid.View).FocusedRowHandle, column, "");
					}

					view.CancelRowEdit();
					DetailsGrid.CurrentColumn = DetailsGrid.Columns[0];
					_viewModel.SelectNewDetail();
					view.ShowEditor();
					_forceCleanValue = false;
				}
				else
				{
					// An empty item code keeps focus in the item column. A code handled as a
					// function or scale barcode cancels the row edit so the code does not stay as
					// a line.
					if (column.FieldName == "ItemKeyId")
					{
						var res = DetailsGrid.GetCellValue(((TableView)DetailsGrid.View).FocusedRowHandle, column);
						if (res == null || string.IsNullOrEmpty(res as string))
						{
							DetailsGrid.CurrentColumn = column;
						}
						else if (!_presenter.SalesManager.IsColumnVisible("Quantity") || !_presenter.SalesManager.IsColumnEditable("Quantity"))
						{
							if (_presenter.SalesManager.DetailManager.CurrentDetail != null && _presenter.SalesManager.DetailManager.CurrentDetail.Item != null && _presenter.SalesManager.DetailManager.CurrentDetail.Item.RequiresQuantity)
							{
								_viewModel.GetNumericValue(new CommandParameter("numericQuantityValue"));
							}
						}
						if (_functionWasExecuted)
						{
							view.CancelRowEdit();
						}
					}

					view.ShowEditor();
				}

				// Every path through this method consumes the key, so the grid's own Enter/Tab
				// handling never runs after it.
				e.Handled = true;
				return;
			}
		}

		/// <summary>
		/// Handles key down events of Button edit
		/// </summary>
		/// <param name="editor">Grid active editor</param>
		/// <returns>Boolean value which says if key down functionality job executed</returns>
		private bool HandleButtonEditKeyDown(BaseEdit editor)
		{
			// Returns true only for a ButtonEdit whose text contains "???" at or after the caret,
			// and selects that placeholder. Example: in "Size XL colour ???" with the caret at 7,
			// it selects characters 15 to 17.
			if (editor == null)
			{
				return false;
			}

			var buttonEdit = editor as ButtonEdit;
			if (buttonEdit == null)
			{
				return false;
			}

			int index = buttonEdit.Text.IndexOf("???", buttonEdit.SelectionStart);
			if (index >= 0)
			{
				buttonEdit.Select(index, 3);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles the CellValueChanging event of the TableView control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
		{
			// Tax and origin-warehouse values are validated as soon as they change, not when the
			// cell is left, so the line recalculates at once.
			if (e.Column.FieldName == "DefaultTaxId")
			{
				DetailsGrid.View.ValidateEditor();
				return;
			}
			if (e.Column.FieldName == "OriginWarehouse")
			{
				DetailsGrid.View.ValidateEditor();
			}
		}

		/// <summary>
		/// Handles the DragRecordOver event of the TableView control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void TableView_DragRecordOver(object sender, DragRecordOverEventArgs e)
		{
			// A drop is refused over empty space, non-detail rows, read-only documents and blocked
			// lines. In the allowed case, the effects chosen by the grid stay as they are. Handled
			// is set in every case.
			if (e.TargetRecord == null)
			{
				e.Effects = DragDropEffects.None;
			}
			else if (!(e.TargetRecord is SalesDocumentDetail))
			{
				e.Effects = DragDropEffects.None;
			}
			else if (!_viewModel.DocumentEditionEnabled)
			{
				e.Effects = DragDropEffects.None;
			}
			else if ((e.TargetRecord as SalesDocumentDetail).State == DetailStateType.Blocked)
			{
				e.Effects = DragDropEffects.None;
			}

			e.Handled = true;
		}

		/// <summary>
		/// Handles the StartRecordDrag event of the TableView control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void TableView_StartRecordDrag(object sender, StartRecordDragEventArgs e)
		{
			// Only the first dragged record is checked. A blocked first line, or an empty or
			// non-detail selection, cancels the drag.
			if (e.Records.Length > 0 && e.Records[0] is SalesDocumentDetail)
			{
				if (((SalesDocumentDetail)e.Records[0]).State == DetailStateType.Blocked)
				{
					e.AllowDrag = false;
					e.Handled = true;
				}
			}
			else
			{
				e.AllowDrag = false;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handles the UpdateViewColumnsRequest event of the presenter.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void _presenter_UpdateViewColumnsRequest(object sender, EventArgs e)
		{
			// The new column list arrives as the event's sender and is copied before use.
			if (sender is IList<Column>)
			{
				List<Column> newCols = new List<Column>((IList<Column>)sender);
				UpdateViewColumns(newCols);
			}
		}

		/// <summary>
		/// Updates the view columns.
		/// </summary>
		/// <param name="newCols">New colums</param>
		private void UpdateViewColumns(List<Column> newCols)
		{
			// Sorting by VisibleIndex applies the indexes in ascending order. Everything is
			// batched between BeginUpdate and EndUpdate.
			newCols = newCols.OrderBy(x => x.VisibleIndex).ToList();

			DetailsGrid.Columns.BeginUpdate();

			foreach (Column col in newCols)
			{
				// Columns are matched by FieldName. Entries with no grid column are ignored, and
				// grid columns absent from the list keep their settings.
				GridColumn gridCol = DetailsGrid.Columns.FirstOrDefault(x => x.FieldName == col.FieldName);

				if (gridCol != null)
				{
					gridCol.Header = col.FieldCaption;
					gridCol.Visible = col.Visible;
					// Read-only state and position are applied only to visible columns. Hidden
					// ones get VisibleIndex -1.
					if (col.Visible)
					{
						gridCol.ReadOnly = !col.Editable;
						gridCol.VisibleIndex = col.VisibleIndex;
					}
					else
					{
						gridCol.VisibleIndex = -1;
					}
				}
			}

			DetailsGrid.Columns.EndUpdate();
			// Widths of the old layout are saved under LoadedColumnsDocId before the widths stored
			// for the model's document type are applied.
			SaveGridControlLayoutSettings();
			LoadGridControlLayoutSettings();
			DetailsGrid.RefreshData();

			// For extra-field columns, the validation handler is removed and then added, so
			// repeated column updates leave a single subscription. The helper's
			// commit-on-value-changed property is also set on each such column.
			if (_viewModel.HasDetailExtraTables)
			{
				EntityExtraField extraField;
				foreach (GridColumn col in DetailsGrid.Columns)
				{
					if (_presenter.SalesManager.DetailManager.IsExtraField(col.FieldName, out extraField))
					{
						try
						{
							col.Validate -= CellValueValidate;
						}
						catch { }
						col.Validate += CellValueValidate;
						col.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
					}
				}
			}
		}

		/// <summary>
		/// Saves the grid control layout settings.
		/// </summary>
		private void SaveGridControlLayoutSettings()
		{
			// Widths of the currently visible columns are stored under the loaded column set's
			// document id, replacing any earlier entry.
			Dictionary<string, double> dicDefinition = GetConfSalesGrid();

			if (_salesGridLayoutSettings != null && _salesGridLayoutSettings.DicConfiguration != null && _salesGridLayoutSettings.DicConfiguration.ContainsKey(_viewModel.PresenterRetail.LoadedColumnsDocId))
			{
				_salesGridLayoutSettings.DicConfiguration[_viewModel.PresenterRetail.LoadedColumnsDocId] = dicDefinition;
			}
			else
			{
				_salesGridLayoutSettings.DicConfiguration.Add(_viewModel.PresenterRetail.LoadedColumnsDocId, dicDefinition);
			}
		}

		/// <summary>
		/// Loads the grid control layout settings.
		/// </summary>
		private void LoadGridControlLayoutSettings()
		{
			Dictionary<string, double> conf = new Dictionary<string, double>();
			// Widths stored for the model's document type are used when present. Otherwise the
			// widths captured at first load are used.
			if (_salesGridLayoutSettings != null && _salesGridLayoutSettings.DicConfiguration != null && _salesGridLayoutSettings.DicConfiguration.ContainsKey(_viewModel.Model.Type))
			{
				conf = _salesGridLayoutSettings.DicConfiguration[_viewModel.Model.Type];
			}
			else
			{
				conf = _dicOriginalConfiguration;
			}

			SetConfSalesGrid(conf);
		}

		/// <summary>
		/// Gets the configuration sales grid.
		/// </summary>
		/// <returns>Returns grid configuration</returns>
		private Dictionary<string, double> GetConfSalesGrid()
		{
			// Only visible columns are recorded, with their rendered ActualWidth. Field names must
			// be unique among them, or Add throws.
			Dictionary<string, double> dicDefinition = new Dictionary<string, double>();

			foreach (GridColumn c in DetailsGrid.Columns)
			{
				if (c.Visible)
				{
					dicDefinition.Add(c.FieldName, c.ActualWidth);
				}
			}

			return dicDefinition;
		}

		/// <summary>
		/// Sets the configuration sales grid.
		/// </summary>
		/// <param name="dicConfiguration">Configuration dictionary</param>
		private void SetConfSalesGrid(Dictionary<string, double> dicConfiguration)
		{
			// Columns without a stored width keep their current width. BeginInit and EndInit batch
			// the changes.
			DetailsGrid.BeginInit();

			foreach (GridColumn column in DetailsGrid.Columns)
			{
				if (dicConfiguration.ContainsKey(column.FieldName))
				{
					column.Width = dicConfiguration[column.FieldName];
				}
			}

			DetailsGrid.EndInit();
		}

		/// <summary>
		/// Refreshes the data grid.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void RefreshDataGrid(object sender, EventArgs e)
		{
			// The event may be raised off the UI thread. In that case the refresh is marshalled
			// with Invoke at Background priority, and the caller waits for it to finish.
			if (Application.Current.Dispatcher.CheckAccess())
			{
				DetailsGrid.RefreshData();
			}
			else
			{
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate ()
				{
					DetailsGrid.RefreshData();
				});
			}
		}

		/// <summary>
		/// Handles the RequestNotifyRepeatedItemStock event of the sales manager.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void _viewModel_RequestNotifyRepeatedItemStock(object sender, NotifyRepeatedItemStockEventArgs e)
		{
			// The modal dialog's result sets Handled. The chosen option and the "same definition"
			// choice are copied back whether the dialog was accepted or not.
			NotifyRepeatedItemStockView view = new NotifyRepeatedItemStockView(e.CurrentDetail, e.NewDetail);
			e.Handled = view.ShowDialog().GetValueOrDefault();
			e.SelectedOption = view.SelectedOption;
			e.UseSameDefinition = view.UseSameDefinition;
		}

		/// <summary>
		/// Handles the DetailMergeNotify event of the DetailManager control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DetailManager_DetailMergeNotify(object sender, DetailUpdatedEventArgs e)
		{
			// The merged line is placed in the view's RowBlinking attached property. The row style
			// built in ThemeManager_ApplicationThemeChanged includes the RowBlinkTrigger resource.
			DetailsGrid.View.SetValue(RowBlinking.RowProperty, e.Detail);
			DetailsGrid.RefreshData();
		}

		/// <summary>
		/// Handles the UpdateCurrentDetail event of the DetailManager control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void UpdateCurrentDetail(object sender, System.EventArgs e)
		{
			// Same thread marshalling as RefreshDataGrid, because the detail manager may raise
			// this event off the UI thread.
			if (Application.Current.Dispatcher.CheckAccess())
			{
				UpdateCurrentDetail();
			}
			else
			{
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate ()
				{
					UpdateCurrentDetail();
				});
			}
		}

		/// <summary>
		/// Updates the current detail.
		/// </summary>
		private void UpdateCurrentDetail()
		{
			// An open editor holds its own value, so the detail manager's current values are
			// pushed into it for the item, quantity and volume columns. The attribute column
			// reloads the price list instead. Extensions are notified only when a current column
			// exists, and the focused row is always redrawn.
			TableView view = (TableView)DetailsGrid.View;

			if (DetailsGrid.CurrentColumn != null)
			{
				if (DetailsGrid.CurrentColumn.FieldName.Equals("ItemKeyId", StringComparison.InvariantCultureIgnoreCase))
				{
					if (view.ActiveEditor == null)
					{
						view.ShowEditor();
					}

					if (view.ActiveEditor != null)
					{
						view.ActiveEditor.EditValue = _presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId;
					}
				}
				else if (DetailsGrid.CurrentColumn.FieldName.Equals("AttributesHolder", StringComparison.InvariantCultureIgnoreCase))
				{
					RefreshRowEditSettings(_viewModel.CurrentDetail);
				}
				else if (DetailsGrid.CurrentColumn.FieldName.Equals("Quantity", StringComparison.InvariantCultureIgnoreCase))
				{
					if (view.ActiveEditor == null)
					{
						view.ShowEditor();
					}

					if (view.ActiveEditor != null)
					{
						view.ActiveEditor.EditValue = _presenter.SalesManager.DetailManager.CurrentDetail.Quantity;
					}
				}
				else if (DetailsGrid.CurrentColumn.FieldName.Equals("VolumeCount", StringComparison.InvariantCultureIgnoreCase))
				{
					if (view.ActiveEditor == null)
					{
						view.ShowEditor();
					}

					if (view.ActiveEditor != null)
					{
						view.ActiveEditor.EditValue = _presenter.SalesManager.DetailManager.CurrentDetail.VolumeCount;
					}
				}

				DocumentExtensionManager.SelectedDetailChanged(_viewModel.CurrentDetail);
			}

			DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
		}

		/// <summary>
		/// Handles the ShowAlternativeItemRequest event of the DetailManager control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void ShowAlternativeItemRequest(object sender, AlternativeItemRequest e)
		{
			// The alternative product is accepted only when the dialog is confirmed, a product is
			// chosen and its complement key exists in the global item dictionary. Otherwise
			// Handled keeps its incoming value.
			ChooseAlternativeProduct view = new ChooseAlternativeProduct(e.TitleDescription, e.AlternativeItems);
			if (view.ShowDialog().GetValueOrDefault())
			{
				if (view.SelectAlternativeProduct != null)
				{
					ItemComplementBE ic = view.SelectAlternativeProduct;

					if (GlobalVars.GlobalDictionaryItems.ContainsKey(ic.ComplementKeyId))
					{
						e.SelectedItem = GlobalVars.GlobalDictionaryItems[ic.ComplementKeyId];
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Handles the ItemTotalQuantityRequest event of the DetailManager control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DetailManager_ItemTotalQuantityRequest(object sender, ItemTotalQuantityEventArgs e)
		{
			// The modal calculator writes its results into the event args. Only when it marks them
			// handled are quantity and volume copied to the line.
			if (e.Detail != null)
			{
				new ItemQuantityCalcView(e).ShowDialog();

				if (e.Handled)
				{
					e.Detail.Quantity = e.TotalQuantity;
					e.Detail.VolumeCount = e.VolumeCount;
				}
			}
		}

		/// <summary>
		/// Handles the RequestExtraTableRecord event of the DetailsManager control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DetailManager_RequestExtraTableRecord(object sender, ExtraTableRecordRequestEventArgs e)
		{
			// Handled ends true when a record was obtained and then set on the line. If a record
			// is reported but reg is null, Handled stays true without anything being set.
			ExtraFieldsRegistry reg;
			e.Handled = _viewModel.GetExtraTableRecord(e.Item, out reg);
			if (e.Handled && reg != null)
			{
				e.Handled = _viewModel.SetDetailExtraTableRecord(reg);
			}
		}

		/// <summary>
		/// Handles the BeforeSave event of the ViewModel control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void SaveRequest(object sender, EventArgs e)
		{
			// Before saving, a blocked current line that passes validation with the false flag has
			// its grid edit committed, and the dependent header properties are re-announced.
			if (_presenter.SalesManager.DetailManager.CurrentDetail.State == DetailStateType.Blocked && _presenter.SalesManager.DetailManager.ValidateDetail(false))
			{
				DetailsGrid.View.CommitEditing();
				_viewModel.RaisePropertyChanged("Model");
				_viewModel.RaisePropertyChanged("IsHeaderDiscountEnable");
				_viewModel.RaisePropertyChanged("CanChangeAccount");
			}
		}

		/// <summary>
		/// Handles the UpdateSourceBindings event of the ViewModel control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void _viewModel_UpdateSourceBindings(object sender, EventArgs e)
		{
			// Moves keyboard focus to the next element, out of whichever editor currently has it.
			MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		/// <summary>
		/// Handles the DocumentInitialized event of the ViewModel control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DocumentInitialized(object sender, DocumentInitializeEventArgs<ItemTransactionDocument> e)
		{
			// A new or reloaded document discards any half-typed line. View_Loaded also calls this
			// directly.
			if (DetailsGrid.View.ActiveEditor != null)
			{
				DetailsGrid.View.CancelRowEdit();
			}
		}

		/// <summary>
		/// Handles the IsUIElementVisibleRequest event of the ViewModel control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void _viewModel_OnPanelVisibleRequest(object sender, UIElementVisibleRequestEventArgs e)
		{
			// FindName resolves names declared in this control's XAML. A docking LayoutPanel
			// counts as visible while not closed. Other elements count only when their Visibility
			// is Visible. Anything missing or not a UIElement reports false.
			object controlToFind = this.FindName(e.ElementName);
			if (controlToFind != null)
			{
				if (controlToFind is LayoutPanel)
				{
					LayoutPanel p = controlToFind as LayoutPanel;
					e.IsElementVisible = !p.IsClosed;
				}
				else
				{
					UIElement element = controlToFind as UIElement;

					if (element != null)
					{
						e.IsElementVisible = element.Visibility == Visibility.Visible;
					}
					else
					{
						e.IsElementVisible = false;
					}
				}
			}
			else
			{
				e.ElementName.ToLower();
				e.IsElementVisible = false;
			}
		}

		/// <summary>
		/// Handles the NewDetailInitialized event of the ViewModel control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void _viewModel_NewDetailInitialized(object sender, DetailUpdatedEventArgs e)
		{
			// When the new line asks for focus, pending edits are cancelled and the editor opens
			// in the first editable column. With no editable column, nothing happens.
			if (e.FocusFirstCol)
			{
				Column col = _presenter.SalesManager.GetNextEditableColumn("");

				if (col != null)
				{
					TableView view = (TableView)DetailsGrid.View;
					view.CancelRowEdit();
					DetailsGrid.CurrentColumn = DetailsGrid.Columns[col.FieldName];
					view.ShowEditor();
				}
			}
		}

		/// <summary>
		/// Handles the NumericDataRequest event of the ViewModel control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void _viewModel_NumericDataRequest(object sender, NumericRequestEventArgs e)
		{
			// The modal dialog writes the requested number back into the event args.
			new NumericValueRequestView(e).ShowDialog();
		}

		/// <summary>
		/// Applications the theme changed.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void ThemeManager_ApplicationThemeChanged(DependencyObject sender, ThemeChangedRoutedEventArgs e)
		{
			// "DeepBlue" sets ThemeName to null, so the row style key resolves without a theme
			// name. Other themes use their own name.
			_gridRowThemeKey.ThemeName = ApplicationThemeHelper.ApplicationThemeName == "DeepBlue" ? null : ApplicationThemeHelper.ApplicationThemeName;

			// A new style derived from the theme's row style adds the status-colour and blink
			// triggers. It must be rebuilt on every theme change because it is based on the
			// theme's style.
			Style rowStyle = new Style(typeof(GridRowContent), TryFindResource(_gridRowThemeKey) as Style);
			rowStyle.Triggers.Add(TryFindResource("ObjectStatusColorsTrigger") as MultiDataTrigger);
			rowStyle.Triggers.Add(TryFindResource("RowBlinkTrigger") as DataTrigger);

			TableView view = (TableView)DetailsGrid.View;
			view.RowStyle = rowStyle;
			view.RowIndicatorContentTemplate = RowIndicatorContent.ContentTemplate(DetailsGrid, ((ThemeKeyExtensionGeneric)_gridRowThemeKey).ThemeName);
		}

		/// <summary>
		/// Handles the PreviewKeyboardFocus event of the Utils class.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void Utils_PreviewKeyboardFocus(object sender, FocusChangedEventArgs e)
		{
			// Focus landing on the grid or view itself, rather than on a cell editor, goes to the
			// last row with its editor open, ready for a new line.
			if (e.NewFocus == DetailsGrid || e.NewFocus == DetailsGrid.View)
			{
				TableView view = DetailsGrid.View as TableView;

				view.Focus();
				view.MoveLastRow();
				view.ShowEditor();
			}
		}

		/// <summary>
		/// Corrects the columns.
		/// </summary>
		private void CorrectColumns()
		{
			// Columns are bound and configured only when the grid has none. A null grid or column
			// collection makes the comparison false, so nothing happens.
			if (DetailsGrid?.Columns?.Count == 0)
			{
				DetailsGrid.ColumnsSource = _viewModel.TableViewColumns;
				UpdateViewColumns(_viewModel.TableViewColumns.ToList());
			}
		}

		/// <summary>
		/// Handles the Loaded event of the View control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void View_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the control re-enters the visual tree. Removing the
			// handler keeps this setup from repeating.
			this.Loaded -= View_Loaded;

			// Order matters: columns must exist before the view model is told the view loaded, and
			// widths are captured as the original fallback before stored widths overwrite them.
			CorrectColumns();
			_viewModel.OnViewLoaded();
			SetBinding(true);

			_dicOriginalConfiguration = GetConfSalesGrid();
			LoadGridControlLayoutSettings();
			DocumentInitialized(this, new DocumentInitializeEventArgs<ItemTransactionDocument>(true, _presenter.CurrentDocument));
		}

		/// <summary>
		/// Cells the value validate.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void CellValueValidate(object sender, GridCellValidationEventArgs e)
		{
			FunctionResponse resp = null;
			_functionWasExecuted = false;
			SalesDocumentDetailManager manager = _presenter.SalesManager.DetailManager;

			// A cleared value-type cell, such as an empty numeric field, is rejected before any
			// field-specific rule runs.
			if (e.Value == null && e.Column.FieldType.IsValueType)
			{
				e.IsValid = false;
				return;
			}

			try
			{
				switch (e.Column.FieldName)
				{
					case "ItemKeyId":
						{
							// An empty item code skips all checks and keeps the grid's default
							// validity. Otherwise the code is tried in order: as an item, then as
							// a command function, then as a scale barcode, and failing all three,
							// the item validator's message is shown.
							if (e.Value != null && (string)e.Value != "")
							{
								string keyId = (string)e.Value;
								DelegateCommand<CommandParameter> param;
								string methodName;
								string errorMessage;
								if (_presenter.ValidateItem(keyId, out errorMessage))
								{
									if (_presenter.SalesManager.DetailManager.SetItemID(keyId))
									{
										_viewModel.RaisePropertyChanged("CurrentDetail.ItemKeyId");
										_viewModel.RaisePropertyChanged("NewItemButtonLabel");
										_viewModel.RaisePropertyChanged("CurrentDetailItemKeyId");

										// SetItemID can succeed yet leave the line without an item
										// code. _forceCleanValue then makes the next navigation
										// reset the line.
										if (!string.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId))
										{
											RefreshRowEditSettings(DetailsGrid.SelectedItem);
											UpdateCurrentDetail();
										}
										else
										{
											_forceCleanValue = string.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId);
											DetailsGrid.View.CancelRowEdit();
											UpdateCurrentDetail();
										}

										e.IsValid = true;
									}
									else
									{
										_forceCleanValue = string.IsNullOrEmpty(_presenter.SalesManager.DetailManager.CurrentDetail.ItemKeyId);
										DetailsGrid.View.CancelRowEdit();
										UpdateCurrentDetail();
										e.IsValid = false;
									}
								}
								else if (_commandBrokerFunctionsEnabled && _presenter.ValidateFunction(ViewId, keyId, out param, out methodName))
								{
									_functionWasExecuted = true;
									DetailsGrid.View.CancelRowEdit();
									e.IsValid = true;

									if (string.IsNullOrWhiteSpace(methodName) && !string.IsNullOrWhiteSpace(param.DefaultAction))
									{
										methodName = param.DefaultAction;
									}
									param.Execute(new CommandParameter(methodName));
									return;
								}
								else if (_presenter.ValidateScaleBarcode(keyId))
								{
									_functionWasExecuted = true;
									DetailsGrid.View.CancelRowEdit();
									e.IsValid = true;
									return;
								}
								else
								{
									e.ErrorContent = errorMessage;
									e.IsValid = false;
								}
							}
							break;
						}

					case "AttributesHolder":
						{
							SalesDocumentDetail det = manager.CurrentDetail;
							if (det != null && det.ItemKeyId != null && det.Item != null &&
								det.Item.AttributeInfo != null && det.Item.AttributeInfo.HasAttributes && string.IsNullOrEmpty(det.AttributesHolder))
							{
								e.IsValid = false;
							}
							else
							{
								e.IsValid = true;
							}

							break;
						}

					// Numeric cells parse e.Value's text with the current culture. Example: "1,5"
					// in a comma-decimal culture becomes 1.5. Unparseable text marks the cell
					// invalid without calling the manager.
					case "Quantity":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								e.IsValid = manager.SetQuantity(value, true);
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					case "VolumeCount":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								e.IsValid = manager.SetVolumeCount(value, true);
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					case "UnitPrice":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								e.IsValid = manager.SetPrice(value);
								_viewModel.RaisePricesValues();
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					// The total discount is level 0 and the three DiscountPercent columns are
					// levels 1 to 3. A failed FunctionResponse supplies the error text, and prices
					// are re-announced whether it succeeded or not.
					case "TotalDiscountPercent":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								resp = manager.SetUserDiscountPercentage(0, value);
								e.IsValid = resp.Success;
								if (!resp.Success)
								{
									e.ErrorContent = resp.GetErrorMessage();
								}

								_viewModel.RaisePricesValues();
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					case "DiscountPercent.Percentage1":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								resp = manager.SetUserDiscountPercentage(1, value);
								e.IsValid = resp.Success;
								if (!resp.Success)
								{
									e.ErrorContent = resp.GetErrorMessage();
								}

								_viewModel.RaisePricesValues();
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					case "DiscountPercent.Percentage2":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								resp = manager.SetUserDiscountPercentage(2, value);
								e.IsValid = resp.Success;
								if (!resp.Success)
								{
									e.ErrorContent = resp.GetErrorMessage();
								}

								_viewModel.RaisePricesValues();
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					case "DiscountPercent.Percentage3":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								resp = manager.SetUserDiscountPercentage(3, value);
								e.IsValid = resp.Success;
								if (!resp.Success)
								{
									e.ErrorContent = resp.GetErrorMessage();
								}

								_viewModel.RaisePricesValues();
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					case "DiscountAmount":
						{
							decimal value;
							if (decimal.TryParse(e.Value.ToString(), out value))
							{
								e.IsValid = manager.SetUserDiscountAmount(value);
							}
							else
							{
								e.IsValid = false;
							}

							break;
						}

					// The description is trimmed, and null or blank text is rejected. When
					// SolroMex.ClientCountryCode equals 351, a single character is rejected too.
					// Example: "  A " trims to "A" and fails under that code.
					case "Description":
						{
							string text = (string)e.Value;
							if (text == null)
							{
								e.IsValid = false;
								break;
							}

							text = text.Trim();

							if (string.IsNullOrEmpty(text))
							{
								e.IsValid = false;
								break;
							}

							if (SolroMex.ClientCountryCode == 351 && text.Length == 1)
							{
								e.IsValid = false;
								break;
							}

							manager.SetItemDescription(text);
							e.IsValid = true;

							break;
						}

					// Observations are always accepted. Null becomes an empty string, and other
					// values are trimmed.
					case "Observations":
						{
							string text = string.Empty;

							if (e.Value != null)
							{
								text = e.Value.ToString().Trim();
							}

							manager.CurrentDetail.Observations = text;
							e.IsValid = true;
							break;
						}

					// Non-integer tax input leaves IsValid as it came in. Only a parsed id goes
					// through SetTaxId.
					case "DefaultTaxId":
						{
							int value;
							if (int.TryParse(e.Value.ToString(), out value))
							{
								e.IsValid = manager.SetTaxId(value);
							}

							break;
						}

					// A tax point date that cannot be parsed is ignored, and this case never marks
					// the cell invalid.
					case "TaxPointDate":
						{
							DateTime value;
							if (DateTime.TryParse(e.Value.ToString(), out value))
							{
								manager.SetTaxPointDate(value);
							}

							break;
						}

					// A parsed user id rejected by the manager shows a translated error.
					// Unparseable input is ignored.
					case "UserId":
						{
							int value;
							if (int.TryParse(e.Value.ToString(), out value))
							{
								if (!manager.SetUserId(value))
								{
									e.IsValid = false;
									e.ErrorContent = Language.Translate(39324);
								}
							}

							break;
						}

					case "OriginWarehouse":
						{
							int value;
							if (int.TryParse(e.Value.ToString(), out value))
							{
								e.IsValid = manager.SetOriginWarehouseId(value, true);
							}

							break;
						}

					// Accepted without changing the line.
					case "TotalPrintAmount":
						{
							break;
						}

					// Other columns are handled only when they are extra fields. A required field
					// with no value is rejected. Otherwise the value is stored and the extra-field
					// model is refreshed.
					default:
						{
							EntityExtraField field;
							if (_presenter.SalesManager.DetailManager.IsExtraField(e.Column.FieldName, out field))
							{
								if (field.Required && e.Value == null)
								{
									e.IsValid = false;
								}
								else
								{
									manager.SetExtraField(e.Value, field);
									_viewModel.DetailExtraFields.UpdateModel();
								}
							}

							break;
						}
				}

				// Extensions hear only about accepted values. Calculate runs on every path that
				// reaches here, valid or not.
				if (e.IsValid)
				{
					DocumentExtensionManager.DetailValueChanged(_presenter.SalesManager, manager.CurrentDetail, e.Column.FieldName);
				}

				_presenter.SalesManager.Calculate();
			}
			catch (Exception ex)
			{
				MessageDispatcher.Show(ex.Message);
				e.IsValid = false;
				e.ErrorContent = ex.Message;
			}
		}

		/// <summary>
		/// Gets the view 
		/// </summary>
		public string ViewId
		{
			// Identifier passed to ValidateFunction when an item code is tried as a command
			// function.
			get
			{
				return _viewModel.ViewId;
			}
		}

		/// <summary>
		/// Handles the click of the item search button.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void btInfo_Click(object sender, RoutedEventArgs e)
		{
			// The item search runs only on an editable document whose item field may be edited.
			// The picked key goes into the opened editor, and the price list and row are
			// refreshed.
			if (!_viewModel.DocumentEditionEnabled || !_presenter.SalesManager.DetailManager.CanEditField("ItemKeyId"))
				return;

			var view = DetailsGrid.View as TableView;
			if (view.ActiveEditor == null)
			{
				view.ShowEditor();
			}
			try
			{
				ItemBE stock;
				if (_presenter.FindItem(out stock))
				{
					if (view.ActiveEditor != null)
						view.ActiveEditor.EditValue = stock.KeyId;

					RefreshRowEditSettings(DetailsGrid.SelectedItem);
					DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
				}
			}
			catch (Exception ex)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33860), ex.Message);
			}

		}

		/// <summary>
		/// Handles the click of the user search button.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void btUserSearch_Click(object sender, RoutedEventArgs e)
		{
			// The user search checks only that the document is editable. The chosen id is written
			// to the detail manager and then to the editor.
			if (!_viewModel.DocumentEditionEnabled)
				return;

			UserBE user;
			var view = DetailsGrid.View as TableView;
			if (view.ActiveEditor == null)
			{
				view.ShowEditor();
			}

			if (_presenter.FindUserDetail(out user))
			{
				try
				{
					_presenter.SalesManager.DetailManager.SetUserId(user.Id);
					if (view.ActiveEditor != null)
						view.ActiveEditor.EditValue = user.Id;

					RefreshRowEditSettings(DetailsGrid.SelectedItem);
					DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
				}
				catch (Exception ex)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33860), ex.Message);
				}
			}
		}

		/// <summary>
		/// Handles the DefaultButtonClick event of the description editor.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void DescriptionColumn_DefaultButtonClick(object sender, RoutedEventArgs e)
		{
			// Opens a text dialog on the editor's current description. Accepted text replaces the
			// editor value, and the row is redrawn in either case.
			var view = DetailsGrid.View as TableView;
			if (view.ActiveEditor == null)
			{
				view.ShowEditor();
			}

			if (view.ActiveEditor != null)
			{
				TextRequestView requestView = new TextRequestView(Language.Translate(33868), Language.Translate(33869), (string)view.ActiveEditor.EditValue, 200);

				if (requestView.ShowDialog().GetValueOrDefault())
				{
					view.ActiveEditor.EditValue = requestView.Text;
				}

				DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
			}
		}

		/// <summary>
		/// Handles the click of the item group search button.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event arguments</param>
		private void ItemGroupIdButtonInfoClick(object sender, RoutedEventArgs e)
		{
			// The item group search is gated by the ItemGroup.Id field permission and otherwise
			// works like the item search.
			if (!_viewModel.DocumentEditionEnabled || !_presenter.SalesManager.DetailManager.CanEditField("ItemGroup.Id"))
			{
				return;
			}

			TableView view = DetailsGrid.View as TableView;
			if (view.ActiveEditor == null)
			{
				view.ShowEditor();
			}

			try
			{
				ItemGroupBE group;
				if (_presenter.FindItemGroup(out group))
				{
					if (view.ActiveEditor != null)
						view.ActiveEditor.EditValue = group.Id;

					RefreshRowEditSettings(DetailsGrid.SelectedItem);
					DetailsGrid.RefreshRow(DetailsGrid.View.FocusedRowHandle);
				}
			}
			catch (Exception ex)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33860), ex.Message);
			}
		}

		/// <summary>
		/// Mirrors Initialize by removing every subscription it made, plus this handler itself. Any
		/// exception is logged instead of thrown. For example, if Initialize never ran, the null
		/// presenter causes an exception that is only logged.
		/// </summary>
		private void View_Unloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.Unloaded -= View_Unloaded;

				_presenter.UpdateViewColumnsRequest -= _presenter_UpdateViewColumnsRequest;
				_presenter.SalesManager.RefreshDetails -= RefreshDataGrid;
				_presenter.SalesManager.RequestNotifyRepeatedItemStock -= _viewModel_RequestNotifyRepeatedItemStock;
				_presenter.SalesManager.DetailManager.DetailMergeNotify -= DetailManager_DetailMergeNotify;
				_presenter.SalesManager.DetailManager.UpdateCurrentDetail -= UpdateCurrentDetail;
				_presenter.SalesManager.DetailManager.ShowAlternativeItemRequest -= ShowAlternativeItemRequest;
				_presenter.SalesManager.DetailManager.ItemTotalQuantityRequest -= DetailManager_ItemTotalQuantityRequest;
				_presenter.SalesManager.DetailManager.RequestExtraTableRecord -= DetailManager_RequestExtraTableRecord;
				_presenter.SalesManager.DetailManager.RequestItemAttributes -= SalesViewHelper.HandleItemAttributes;

				_viewModel.RefreshData -= RefreshDataGrid;
				_viewModel.BeforeSave -= SaveRequest;
				_viewModel.UpdateSourceBindings -= _viewModel_UpdateSourceBindings;
				_viewModel.DocumentInitialized -= DocumentInitialized;
				_viewModel.IsUIElementVisibleRequest -= _viewModel_OnPanelVisibleRequest;
				_viewModel.NewDetailInitialized -= _viewModel_NewDetailInitialized;
				_viewModel.NumericDataRequest -= _viewModel_NumericDataRequest;

				ThemeManager.ApplicationThemeChanged -= ThemeManager_ApplicationThemeChanged;
				Utils.Utils.PreviewKeyboardFocus -= Utils_PreviewKeyboardFocus;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
	}
}
