/*
 * Shows a grid of imported item rows with editable quantity and price columns for one step of a
 * wizard. The settings object passed in decides which columns show, the caption and whether the
 * search panel is open. Two flags bound from the view build a filter that hides rows with a zero
 * quantity or a zero price. When the wizard asks for the result, the slide collects the rows the
 * grid still shows, in their current order, so rows hidden by the filter or the search are left
 * out.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Spreadsheet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Interaction logic for ItemsQuantityAndPriceWizardSlide.xaml
    /// </summary>
    public partial class ItemsQuantityAndPriceWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {
        #region Vars
        private ItemsQuantityAndPriceWizardObject _obj;

        /// <summary>
        /// Each of these three conditions keeps a row only if the named field is not 0.
        /// FilterCriteria combines them as the two ignore flags ask.
        /// </summary>
        private BinaryOperator _ignoreZeroQuantityFilter = new DevExpress.Data.Filtering.BinaryOperator(nameof(ItemDetailImport.Quantity), 0, DevExpress.Data.Filtering.BinaryOperatorType.NotEqual);
        private BinaryOperator _ignoreZeroNetPriceFilter = new DevExpress.Data.Filtering.BinaryOperator(nameof(ItemDetailImport.NetPrice), 0, DevExpress.Data.Filtering.BinaryOperatorType.NotEqual);
        private BinaryOperator _ignoreZeroRetailPriceFilter = new DevExpress.Data.Filtering.BinaryOperator(nameof(ItemDetailImport.RetailPrice), 0, DevExpress.Data.Filtering.BinaryOperatorType.NotEqual);

        /// <summary>
        /// The quantity and price editors are built once from the cell template attributes and
        /// exposed through QuantityColumnEditor and PriceColumnEditor.
        /// </summary>
        private TextEditSettings _quantityEditSettings;
        private TextEditSettings _priceEditSettings;

        private bool _ignoreZeroQuantity;
        private bool _ignoreZeroPrice;

        /// <summary>
        /// The values are bit flags and can be combined. For example, Quantity | RetailPrice is 5,
        /// which shows the quantity and retail price columns but not the net price column.
        /// </summary>
        public enum Show { None = 0, Quantity = 1, NetPrice = 2, RetailPrice = 4 }
        #endregion

        public ItemsQuantityAndPriceWizardSlide(ItemsQuantityAndPriceWizardObject obj)
        {
            // The editors are created before InitializeComponent, so they already exist when the
            // XAML is built and may read them.
            CellTemplateAtributeToColumnEditSettings convert = new CellTemplateAtributeToColumnEditSettings();
            _quantityEditSettings = (TextEditSettings)convert.Convert(new RalnoRa.Utils.QuantityCellTemplateAttribute());
            _priceEditSettings = (TextEditSettings)convert.Convert(new RalnoRa.Utils.AmountCellTemplateAttribute(true));

            KeyId = obj.KeyId;
            _obj = obj;
            InitializeComponent();

            if (!string.IsNullOrEmpty(_obj.Caption))
            {
                MainGroup.Header = _obj.Caption;
            }

            if (_obj.ShowSearchPanel)
            {
                MainGrid.View.ShowSearchPanelMode = DevExpress.Xpf.Grid.ShowSearchPanelMode.Always;
            }

            // The flags only make columns visible; they never hide one. If no column matches the
            // field name, that flag is skipped.
            if (_obj.Show.HasFlag(Show.Quantity))
            {
                var col = MainGrid.Columns.GetColumnByFieldName(nameof(ItemDetailImport.Quantity));
                if (col != null)
                {
                    col.Visible = true;
                }
            }
            if (_obj.Show.HasFlag(Show.NetPrice))
            {
                var col = MainGrid.Columns.GetColumnByFieldName(nameof(ItemDetailImport.NetPrice));
                if (col != null)
                {
                    col.Visible = true;
                }
            }
            if (_obj.Show.HasFlag(Show.RetailPrice))
            {
                var col = MainGrid.Columns.GetColumnByFieldName(nameof(ItemDetailImport.RetailPrice));
                if (col != null)
                {
                    col.Visible = true;
                }
            }
        }


        #region Properties
        public TextEditSettings QuantityColumnEditor => _quantityEditSettings;
        public TextEditSettings PriceColumnEditor => _priceEditSettings;
        public ItemsQuantityAndPriceWizardObject Obj => _obj;
        public List<ItemDetailImport> Items => _obj.Items;
        /// <summary>
        /// ShowPrice is Visible when either price flag is set. For example, Show = NetPrice (2)
        /// gives ShowQuantity Collapsed and ShowPrice Visible.
        /// </summary>
        public Visibility ShowQuantity { get { return _obj.Show.HasFlag(Show.Quantity) ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility ShowPrice { get { return _obj.Show.HasFlag(Show.NetPrice) || _obj.Show.HasFlag(Show.RetailPrice) ? Visibility.Visible : Visibility.Collapsed; } }
        public bool IgnoreZeroQuantity
        {
            get { return _ignoreZeroQuantity; }
            set
            {
                _ignoreZeroQuantity = value;
                // The setter raises a change for FilterCriteria, not for this property, so
                // anything bound to the filter reads it again.
                RaisePropertyChanged(nameof(FilterCriteria));
            }
        }
        public bool IgnoreZeroPrice
        {
            get { return _ignoreZeroPrice; }
            set
            {
                _ignoreZeroPrice = value;
                RaisePropertyChanged(nameof(FilterCriteria));
            }
        }
        /// <summary>
        /// A row is hidden if either price is 0, because both price conditions must hold. For
        /// example, Quantity 5, NetPrice 10, RetailPrice 0 is hidden when IgnoreZeroPrice is set.
        /// When neither flag is set the result is null, which means no filter.
        /// </summary>
        public CriteriaOperator FilterCriteria
        {
            get
            {
                if (_ignoreZeroQuantity && _ignoreZeroPrice)
                {
                    return new GroupOperator(GroupOperatorType.And, _ignoreZeroQuantityFilter, _ignoreZeroNetPriceFilter, _ignoreZeroRetailPriceFilter);
                }
                else if (_ignoreZeroQuantity)
                {
                    return _ignoreZeroQuantityFilter;
                }
                else if (_ignoreZeroPrice)
                {
                    return new GroupOperator(GroupOperatorType.And, _ignoreZeroNetPriceFilter, _ignoreZeroRetailPriceFilter);
                }
                return null;
            }
        }
        #endregion

        #region IWizardSlide
        public string KeyId { get; set; }
        public string NextButtonText => _obj.NextButtonText;
        /// <summary>
        /// Rows are read by visible index through their row handles, so the list follows the grid's
        /// current sort, filter and search. With no visible rows the list is empty, never null.
        /// </summary>
        public object Result
        {
            get
            {
                var values = new List<ItemDetailImport>();
                if (MainGrid.VisibleRowCount > 0)
                {
                    for (int i = 0; i < MainGrid.VisibleRowCount; i++)
                    {
                        var tmp = MainGrid.GetRow(MainGrid.GetRowHandleByVisibleIndex(i)) as ItemDetailImport;
                        if (tmp != null)
                        {
                            values.Add(tmp);
                        }
                    }
                }
                return values;
            }
        }
        public List<Button> ExtraButtons => null;

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        /// <summary>
        /// Items is a plain List that sends no change notices of its own. Raising its name and
        /// refreshing the grid makes changes to the list since the slide was built show up.
        /// </summary>
        public void SlideLoaded()
        {
            RaisePropertyChanged(nameof(Items));
            MainGrid.RefreshData();
        }
        public void SlideUnLoaded()
        {
        }
        public bool CanNavigatePreviousSlide()
        {
            return true;
        }
        public bool CanNavigateNextSlide()
        {
            return true;
        }

        /// <summary>
        /// This is a Preview handler, so it runs before the view handles the press. It clears
        /// keyboard focus from whatever element holds it.
        /// </summary>
        private void TableViewPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// The search box gets focus only when the search panel is on, which lets the user type a
        /// search straight away.
        /// </summary>
        private void SearchBoxEditorLoaded(object sender, RoutedEventArgs e)
        {
            if (_obj.ShowSearchPanel)
            {
                if (sender != null && sender is FrameworkElement)
                {
                    ((FrameworkElement)sender).Focus();
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
