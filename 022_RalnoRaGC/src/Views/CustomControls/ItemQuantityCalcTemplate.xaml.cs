/*
 * Shows a popup calculator that works out an item's document quantity from weights and a volume
 * count, and writes the result back to a sales document detail. The constructor copies the item's
 * weights and the detail's values into fields, then fills the shared event arguments according to
 * which field changed. Each weight setter recalculates those arguments and notifies the bound
 * view. The OK handler validates the result, stores it through the detail manager and the detail,
 * then closes the popup and returns focus to the grid or to the next control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views.CustomControls
{
	/// <summary>
	/// Interaction logic for ItemQuantityCalcTemplate.xaml
	/// </summary>
	public partial class ItemQuantityCalcTemplate : UserControl, IDataErrorInfo, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared with the caller: the calculations write TotalQuantity and VolumeCount into it,
		/// and the OK handler sets Handled.
		/// </summary>
		private readonly ItemTotalQuantityEventArgs _e;
		private readonly ItemQuantityCalcMode _quantityCalcMode;
		private decimal _totalWeight;
		private decimal _kerbWeight;
		private decimal _fixedWeight;
		private decimal _volumeCount;
		/// <summary>
		/// Holds the message from the most recent indexer call, which the OK handler checks before
		/// saving.
		/// </summary>
		private string _error;
		private readonly SalesDocumentDetailManager _detailManager;
		private readonly PopupBaseEdit _popup;
		private readonly GridControl _grid;
		private readonly Column _col;

		public ItemQuantityCalcTemplate(SalesDocumentDetailManager detailManager, ItemTotalQuantityEventArgs e, PopupBaseEdit popup, GridControl grid, Column col)
		{
			_detailManager = detailManager;
			_e = e;
			_popup = popup;
			_grid = grid;
			_col = col;
			_quantityCalcMode = ((DocumentDetail)_e.Detail).Item.QuantityCalcMode;
			_kerbWeight = ((DocumentDetail)_e.Detail).Item.KerbWeight;
			_fixedWeight = ((DocumentDetail)_e.Detail).Item.FixedWeight;
			_volumeCount = ((DocumentDetail)_e.Detail).VolumeCount;
			_totalWeight = ((DocumentDetail)_e.Detail).Quantity;

			// Runs before InitializeComponent so the bindings read values that are already
			// calculated.
			if (_e.ChangedField == ItemTotalQuantityEventArgs.ChangedFields.QuantityField)
			{
				CalcQuantityFromTotalQuantity();
			}
			else
			{
				CalcTotalQuantity();
			}

			InitializeComponent();
			this.DataContext = this;
		}

		public double ButtonWidth
		{
			get { return GlobalVars.PosInForeground ? 200 : 80; }
		}

		public double ButtonHeight
		{
			get { return GlobalVars.PosInForeground ? 60 : 22; }
		}

		public Visibility KerbWeightCalcModeVisibleField
		{
			get
			{
				return _quantityCalcMode != ItemQuantityCalcMode.KerbWeight ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public string TabIndexAdornerIsEnterKeyFocusable
		{
			get
			{
				// Returned as text rather than a bool, so only kerb-weight mode lets Enter stop on
				// these fields.
				return _quantityCalcMode != ItemQuantityCalcMode.KerbWeight ? "false" : "true";
			}
		}

		public decimal TotalWeight
		{
			get { return _totalWeight; }
			set
			{
				_totalWeight = value;
				CalcTotalQuantity();
				// RaiseProperty also notifies TotalQuantity, which is derived from every input.
				RaiseProperty("TotalWeight");
			}
		}

		public decimal KerbWeight
		{
			get { return _kerbWeight; }
			set
			{
				_kerbWeight = value;
				CalcTotalQuantity();
				RaiseProperty("KerbWeight");
			}
		}

		public decimal FixedWeight
		{
			get { return _fixedWeight; }
			set
			{
				_fixedWeight = value;
				CalcTotalQuantity();
				RaiseProperty("FixedWeight");
			}
		}

		public decimal VolumeCount
		{
			get { return _volumeCount; }
			set
			{
				_volumeCount = value;
				CalcTotalQuantity();
				RaiseProperty("VolumeCount");
			}
		}

		public decimal TotalQuantity
		{
			get { return _e.TotalQuantity; }
		}

		private void Grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				// Keeps moving focus until it lands on a TextBox that is enabled, writable and
				// visible, or on a control that is not a TextBox.
				do
				{
					MoveFocusNextControl();
				} while (Keyboard.FocusedElement is TextBox element && (!element.IsEnabled || element.IsReadOnly || element.Visibility != Visibility.Visible));
				e.Handled = true;
			}
		}

		private static void MoveFocusNextControl()
		{
			if (Keyboard.FocusedElement is UIElement element)
			{
				element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			// The quantity is stored only when no validation message is set and the detail manager
			// accepts it.
			if (string.IsNullOrEmpty(_error) && _detailManager.SetQuantity(_e.TotalQuantity, true, false, false, true, true))
			{
				_e.Handled = true;
				((DocumentDetail)_e.Detail).Quantity = _e.TotalQuantity;
				((DocumentDetail)_e.Detail).VolumeCount = _volumeCount;
				_popup.EditValue = _e.TotalQuantity;
				// Reuses the cancel path to close the popup and restore focus.
				CancelClick(sender, e);
			}
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			_popup.CancelPopup();
			// Inside a grid, it reselects the edited column and reopens its editor; otherwise
			// focus moves to the next control.
			if (_grid != null && _col != null)
			{
				_grid.CurrentColumn = _grid.Columns[_col.FieldName];
				_grid.View.ShowEditor();
			}
			else
			{
				_popup.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		private void CalcTotalQuantity()
		{
			// For example, total 100, kerb 2, volume 5 and fixed 3 give 100 − 2×5 − 3 = 87. Other
			// modes leave TotalQuantity unchanged.
			if (_quantityCalcMode == ItemQuantityCalcMode.KerbWeight)
			{
				_e.TotalQuantity = _totalWeight - _kerbWeight * _volumeCount - _fixedWeight;
			}
			else if (_quantityCalcMode == ItemQuantityCalcMode.FixedWeightByVolume)
			{
				// For example, a fixed weight of 4 and a volume of 5 give 20.
				_e.TotalQuantity = _fixedWeight * _volumeCount;
			}
			_e.VolumeCount = _volumeCount;
		}

		private void CalcQuantityFromTotalQuantity()
		{
			// This is the inverse of the kerb formula: a quantity of 87 with kerb 2, volume 5 and
			// fixed 3 gives a total weight of 87 + 10 + 3 = 100.
			if (_quantityCalcMode == ItemQuantityCalcMode.KerbWeight)
			{
				_e.TotalQuantity = ((DocumentDetail)_e.Detail).Quantity;
				_totalWeight = _e.TotalQuantity + _kerbWeight * _volumeCount + _fixedWeight;
			}
			else if (_quantityCalcMode == ItemQuantityCalcMode.FixedWeightByVolume)
			{
				_e.TotalQuantity = _fixedWeight * _volumeCount;
			}
			_e.VolumeCount = _volumeCount;
		}

		private void RaiseProperty(string property)
		{
			RaisePropertyChanged(property);
			RaisePropertyChanged("TotalQuantity");
		}

		private void Grid_Initialized(object sender, EventArgs e)
		{
			if (sender != null && sender is Grid)
			{
				Grid grid = (Grid)sender;
				// In POS mode, loads the POS styles and paints the parent grid with their popup
				// background.
				if (GlobalVars.PosInForeground)
				{
					grid.Resources = new ResourceDictionary() { Source = new Uri("/RalnoRa.GC;component/Views/POS/DataTemplates/PosOtherWindowsStyles.xaml", UriKind.RelativeOrAbsolute) };
					((Grid)grid.Parent).Background = (System.Windows.Media.SolidColorBrush)grid.FindResource("PopUpBackgroundColor");
				}
			}
		}

		public string Error
		{
			get { return _error; }
		}

		public string this[string columnName]
		{
			get
			{
				// Cleared on every call, and only TotalQuantity is checked; a value of zero or
				// less produces the translated message.
				_error = string.Empty;
				if (columnName == "TotalQuantity" && TotalQuantity <= 0)
				{
					_error += Language.Translate(36837);
				}
				return _error;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
