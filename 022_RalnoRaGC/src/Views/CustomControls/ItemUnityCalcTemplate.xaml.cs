/*
 * Popup editor that works out a sales line's total quantity from up to three measures fed into the
 * formula of the item's sale unit, multiplied by a piece count and rounded to the given decimal
 * places. The constructor seeds measures, count and labels from the line, looks the unit up in the
 * global unit list and pushes a first total to the detail manager before the UI loads. Property
 * setters recompute the total and notify bindings. OK commits total, measures and count only when
 * validation and the manager accept them; both OK and Cancel then close the popup and hand focus
 * back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System.ComponentModel;
using System.Windows.Media;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica de interacción para ItemUnitsCalcTemplate.xaml
    /// </summary>
    public partial class ItemUnitsCalcTemplate : IDataErrorInfo, INotifyPropertyChanged
    {
        private SalesDocumentDetail _detail;
        private SalesDocumentDetailManager _detailManager;
        private PopupBaseEdit _popup;
        private GridControl _grid;
        private Column _col;
        private ItemUnitBE _currentItemUnit;
        private ExpressionEvaluator _evaluator;
        private decimal _totalQuantity;
        private decimal _measure1;
        private decimal _measure2;
        private decimal _measure3;
        private decimal _quantity;
        /// <summary>
        /// Holds the message from the last IDataErrorInfo lookup, which OkClick checks before
        /// committing.
        /// </summary>
        private string _error;

        /// <summary>
        /// Default labels come from the localization table with the measure number as argument; the
        /// line's descriptions and then the unit's override them in the constructor.
        /// </summary>
        private string _measureDescription1 = RalnoRa.Utils.Localization.Language.Translate(37320, "1");
        private string _measureDescription2 = RalnoRa.Utils.Localization.Language.Translate(37320, "2");
        private string _measureDescription3 = RalnoRa.Utils.Localization.Language.Translate(37320, "3");

        private string _mask = "";
        private int _decimalPlaces;

        #region constructors

        public ItemUnitsCalcTemplate(SalesDocumentDetailManager detailManager, SalesDocumentDetail detail, PopupBaseEdit popup, GridControl grid, Column col, int decimalPlaces)
        {
            _detailManager = detailManager;
            _detail = detail;
            _popup = popup;
            _grid = grid;
            _col = col;
            _decimalPlaces = decimalPlaces;

            //Saco las medidas, para que sean lo que haya en le documento
            _measure1 = _detail.ItemMeasure.Measure1;
            _measure2 = _detail.ItemMeasure.Measure2;
            _measure3 = _detail.ItemMeasure.Measure3;
            // A non-positive piece count on the line becomes 1, so the first total is the formula
            // result itself rather than zero.
            _quantity = _detail.VolumeCount;
            if (_quantity <= 0)
            {
                _quantity = 1;
            }

            // Label precedence is localized default, then the line's own descriptions, then the
            // sale unit's, each applied only when non-empty.
            if (!string.IsNullOrEmpty(_detail.ItemMeasure.Measure1Description))
            { _measureDescription1 = _detail.ItemMeasure.Measure1Description; }

            if (!string.IsNullOrEmpty(_detail.ItemMeasure.Measure2Description))
            { _measureDescription2 = _detail.ItemMeasure.Measure2Description; }

            if (!string.IsNullOrEmpty(_detail.ItemMeasure.Measure3Description))
            { _measureDescription3 = _detail.ItemMeasure.Measure3Description; }

            //Obtenemos la unidad de medida y formula del articulo
            if (_detail.Item.UnitOfSale > 0)
            {
                // Finds the unit whose Id matches the item's sale unit; when none matches, no
                // evaluator is created and HasError reports true.
                _currentItemUnit = GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == _detail.Item.UnitOfSale);

                if (_currentItemUnit != null)
                {
                    // The evaluator is built once from the unit formula; CalcTotalQuantity only
                    // swaps its Measure1 to Measure3 parameters.
                    _evaluator = new ExpressionEvaluator(_currentItemUnit.Formula);

                    if (!string.IsNullOrEmpty(_currentItemUnit.Measures.Measure1Description))
                    { _measureDescription1 = _currentItemUnit.Measures.Measure1Description; }

                    if (!string.IsNullOrEmpty(_currentItemUnit.Measures.Measure2Description))
                    { _measureDescription2 = _currentItemUnit.Measures.Measure2Description; }

                    if (!string.IsNullOrEmpty(_currentItemUnit.Measures.Measure3Description))
                    { _measureDescription3 = _currentItemUnit.Measures.Measure3Description; }
                }
            }

            _mask = popup.Mask;

            // Runs before InitializeComponent, so the manager already holds the total and the
            // first binding pass reads it.
            CalcTotalQuantity();
            _detailManager.SetQuantity(_totalQuantity, true, false, false, true, false);

            InitializeComponent();

            // The control is its own binding source, which is why it implements
            // INotifyPropertyChanged and IDataErrorInfo.
            DataContext = this;
        }
        #endregion

        #region propiedades
        /// <summary>
        /// Indica las dimensiones de los botones en el TPV
        /// </summary>
        public double ButtonWidth
        {
            // In POS foreground mode buttons are larger: 200 by 60 instead of 80 by 22.
            get { return GlobalVars.PosInForeground ? 200 : 80; }
        }

        public double ButtonHeight
        {
            get { return GlobalVars.PosInForeground ? 60 : 22; }
        }

        public decimal Measure1
        {
            get { return _measure1; }
            set
            {
                _measure1 = value;
                // The total is recomputed before notifying, so a binding to TotalQuantity reads
                // the new value.
                CalcTotalQuantity();
                RaiseProperty("TotalWeight");
            }

        }

        public Visibility Measure1Visible
        {
            get
            {
                // Case-insensitive search for the placeholder in the unit formula; measures the
                // formula does not use are collapsed, so a formula with only [Measure1] shows one
                // input.
                if (_currentItemUnit.Formula.ToLower().Contains("[measure1]")) { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }
        }

        public decimal Measure2
        {
            get { return _measure2; }
            set
            {
                _measure2 = value;
                CalcTotalQuantity();
                RaiseProperty("KerbWeight");
            }

        }

        public Visibility Measure2Visible
        {
            get
            {
                if (_currentItemUnit.Formula.ToLower().Contains("[measure2]")) { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }

        }

        public decimal Measure3
        {
            get { return _measure3; }
            set
            {
                _measure3 = value;
                CalcTotalQuantity();
                RaiseProperty("FixedWeight");
            }

        }

        public Visibility Measure3Visible
        {
            get
            {
                if (_currentItemUnit.Formula.ToLower().Contains("[measure3]")) { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }

        }

        public decimal Quantity
        {
            get { return _quantity; }
            set
            {
                // A zero or negative count makes the total 0.
                _quantity = value;
                CalcTotalQuantity();
                RaiseProperty("Quantity");
            }
        }

        //quantity
        public decimal TotalQuantity { get { return _totalQuantity; } }

        public string MeasureDescription1
        {
            get { return _measureDescription1; }
            set { _measureDescription1 = value; }

        }
        public string MeasureDescription2
        {
            get { return _measureDescription2; }
            set { _measureDescription2 = value; }

        }

        public string MeasureDescription3
        {
            get { return _measureDescription3; }
            set { _measureDescription3 = value; }

        }

        public string Mask
        {
            get { return _mask; }
            set { _mask = value; }
        }

        #endregion

        #region Validations

        public bool HasError
        {
            get
            {
                // Without an evaluator or with formula errors this is always true; otherwise it
                // recomputes and flags a total of zero or less, whereas the indexer flags only
                // negatives.
                if (_evaluator != null && !_evaluator.HasErrors)
                {
                    CalcTotalQuantity();

                    return _totalQuantity <= 0;
                }
                else
                {
                    return true;
                }
            }
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter advances focus, repeating while the newly focused control is a TextBox that is
            // disabled, read-only or not visible; any other control stops the loop, and the key is
            // marked handled.
            if (e.Key == Key.Return)
            {
                bool skip;

                do
                {
                    MoveFocusNextControl();

                    var element = Keyboard.FocusedElement as UIElement;
                    var tb = element as System.Windows.Controls.TextBox;

                    skip = tb != null && (!tb.IsEnabled || tb.IsReadOnly || tb.Visibility != Visibility.Visible);
                }
                while (skip);

                e.Handled = true;
            }
        }

        private void MoveFocusNextControl()
        {
            UIElement element = Keyboard.FocusedElement as UIElement;

            if (element != null)
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        #endregion

        #region Métodos

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // _error reflects the last indexer call; SetQuantity, called with its last flag true,
            // must also return true before measures, count and the popup value are written.
            if (string.IsNullOrEmpty(_error) && _detailManager.SetQuantity(_totalQuantity, true, false, false, true, true))
            {
                _detailManager.SetMeasures(_measure1, _measure2, _measure3, _quantity);

                _popup.EditValue = _totalQuantity;
                // Reused only to close the popup and return focus; the values are already stored.
                CancelClick(sender, e);//para que se cierre el popUp
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // After closing, the same grid column is reselected by field name and its editor
            // reopened; without grid or column, focus moves to the next control.
            _popup.CancelPopup();

            if (_grid != null && _col != null)
            {
                _grid.CurrentColumn = _grid.Columns[_col.FieldName];
                _grid.View.ShowEditor();
            }
            else //si no hay una grid, sacamos el foco
            {
                _popup.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Measures reach the formula as doubles; the decimal result is multiplied by the piece
        /// count and rounded half away from zero. Example: result 0.125, count 1, two decimal
        /// places gives 0.13 rather than 0.12; result 0.125, count 2 gives 0.25.
        /// </summary>
        private void CalcTotalQuantity()
        {
            _evaluator.Parameters["Measure1"] = (double)_measure1;
            _evaluator.Parameters["Measure2"] = (double)_measure2;
            _evaluator.Parameters["Measure3"] = (double)_measure3;

            decimal? value = _evaluator.GetValue();

            if (value != null && _quantity > 0)
            {
                _totalQuantity = value.Value;
                _totalQuantity *= Quantity;
            }
            else
            {
                _totalQuantity = 0;
            }

            _totalQuantity = Math.Round(_totalQuantity, _decimalPlaces, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Every change also refreshes TotalQuantity, which has no setter of its own.
        /// </summary>
        private void RaiseProperty(string property)
        {
            RaisePropertyChanged(property);
            RaisePropertyChanged("TotalQuantity");
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void Grid_Initialized(object sender, EventArgs e)
        {
            // In POS foreground mode the POS style dictionary replaces the grid's resources and
            // the parent grid takes its PopUpBackgroundColor brush.
            if (sender != null && sender is System.Windows.Controls.Grid grid)
            {
                if (GlobalVars.PosInForeground)
                {
                    grid.Resources = new ResourceDictionary { Source = new Uri("/RalnoRa.GC;component/Views/POS/DataTemplates/PosOtherWindowsStyles.xaml", UriKind.RelativeOrAbsolute) };

                    if (grid.Parent is System.Windows.Controls.Grid popUpBackGroud)
                    {
                        popUpBackGroud.Background = (SolidColorBrush)grid.FindResource("PopUpBackgroundColor");
                    }
                }
            }
        }

        public string Error { get { return _error; } } //retorna el mensaje de error.

        public string this[string columnName]
        {
            get
            {
                // Cleared on every lookup, so validating any other column empties it.
                _error = string.Empty;

                if (columnName == "TotalQuantity")
                {
                    // A total of zero passes the sign check here and is left to the manager's
                    // validation.
                    if (_totalQuantity < 0 || !_detailManager.ValidateDetailQuantity(_totalQuantity))
                    {
                        _error += RalnoRa.Utils.Localization.Language.Translate(36837);
                    }
                }

                return _error;
            }
        }
    }
}
