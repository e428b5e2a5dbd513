/*
 * Shows production orders as checkable rows in a master grid whose rows expand into an editable
 * detail grid, and returns the checked orders' POSettings as the slide's Result. The constructor
 * wraps each POSettings from the wizard object in a CheckablePOInfo, which starts checked. It then
 * builds the XAML and expands every visible master row. A tri-state header checkbox and the
 * per-row IsChecked cells keep each other in step, and _gridHeaderChangedByCode stops the header
 * handler from re-applying a value that the row handler just set. Both grids' validation handlers
 * store the view they validated in _view, and the navigation checks read its HasValidationError.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Reports.Model;
using static RalnoRa.GC.Views.Wizard.ProductionOrders_From_NE_WizardManager;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Interaction logic for ProductionOrdersFromNEchooserWizardSlide.xaml
    /// </summary>
    public partial class ProductionOrdersFromNEchooserWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs one POSettings with a check flag that starts true and raises PropertyChanged, so
        /// the grid and the header logic see each toggle.
        /// </summary>
        public class CheckablePOInfo : INotifyPropertyChanged
        {
            bool _isChecked = true;
            POSettings _productionOrder;

            public CheckablePOInfo(POSettings productionOrder)
            {
                _productionOrder = productionOrder;
            }

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }

            [RalnoRa.Utils.BrowsableFlagsAttribute(RalnoRa.Utils.BrowsableFlagTypes.None)]
            public POSettings ProductionOrder
            {
                get { return _productionOrder; }
            }

            /// <summary>
            /// MemberwiseClone makes a shallow copy, so the clone shares the same POSettings
            /// instance and the same PropertyChanged delegate list.
            /// </summary>
            public CheckablePOInfo Clone()
            {
                return (CheckablePOInfo)this.MemberwiseClone();
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Public so the slide can raise a change for the wrapped order's nested TotalQuantity
            /// after a detail quantity is edited.
            /// </summary>
            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }

        /// <summary>
        /// Holds the TableView of whichever grid last ran a validation handler; while it is null,
        /// navigation is not blocked by validation errors.
        /// </summary>
        TableView _view;
        /// <summary>
        /// Stays true until the first SlideLoaded, which separates the first display from later
        /// returns to this slide.
        /// </summary>
        bool _loadDefaults = true;
        /// <summary>
        /// Tri-state header value: true when all rows are checked, false when none are, null for a
        /// mixed selection.
        /// </summary>
        bool? _gridHeaderIsChecked = true;
        /// <summary>
        /// Editor settings built once from the quantity cell-template attribute through the column
        /// converter and exposed through QuantityEditSettings.
        /// </summary>
        TextEditSettings _quantityEditSettings = (TextEditSettings)new CellTemplateAtributeToColumnEditSettings().Convert(new RalnoRa.Utils.QuantityCellTemplateAttribute());
        /// <summary>
        /// Set just before code changes GridHeaderIsChecked, so CheckBoxColumnHeader_ValueChanged
        /// skips its check-all and uncheck-all work for that change.
        /// </summary>
        bool _gridHeaderChangedByCode = false;
        List<CheckablePOInfo> _productionOrders;

        public ProductionOrdersFromNEchooserWizardSlide(ProductionOrdersFromNEchooserWizardObject obj)
        {
            this.KeyId = obj.KeyId;
            // Every order is wrapped and starts checked, so by default the Result holds all
            // orders.
            _productionOrders = obj.ProductionOrders.Select(delegate(POSettings x)
            {
                return new CheckablePOInfo(x);
            }).ToList();

            InitializeComponent();

            ((TableView)MainGrid.View).RowIndicatorContentTemplate = RowIndicatorContent.ContentTemplate(MainGrid, ApplicationThemeHelper.ApplicationThemeName, false, false);
            ((TableView)SubGrid.View).RowIndicatorContentTemplate = RowIndicatorContent.ContentTemplate(SubGrid, ApplicationThemeHelper.ApplicationThemeName, true, false);
            // Runs after InitializeComponent because it needs MainGrid; the null arguments are
            // fine because the handler never reads them.
            this.buttonExpandDetails_Click(null, null);
        }

        public TextEditSettings QuantityEditSettings
        {
            get { return _quantityEditSettings; }
        }

        public bool? GridHeaderIsChecked
        {
            get { return _gridHeaderIsChecked; }
            set
            {
                _gridHeaderIsChecked = value;
                RaisePropertyChanged("GridHeaderIsChecked");
            }
        }

        public List<CheckablePOInfo> ProductionOrders
        {
            get { return _productionOrders; }
        }

        public FrameworkElement ButtonPanel
        {
            get
            {
                // FindResource throws if no resource keyed "GridButtons" can be found from this
                // control.
                return (FrameworkElement)FindResource("GridButtons");
            }
        }

        #region IWizardSlide Members

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get
            {
                // Builds a new List<POSettings> of the checked orders in their original order;
                // unchecked orders are left out.
                return _productionOrders.Where(delegate(CheckablePOInfo x) { return x.IsChecked; }).Select(delegate(CheckablePOInfo x) { return x.ProductionOrder; }).ToList();
            }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public void SlideLoaded()
        {
            if (_loadDefaults)
            {
                _loadDefaults = false;

                // Because the field already starts true, going through false and then true makes
                // sure a change notification ending on true is raised on the first load.
                GridHeaderIsChecked = false;
                GridHeaderIsChecked = true;
            }
            else
            {
                // On later visits only the grid data is refreshed, and the existing check states
                // are kept.
                this.MainGrid.RefreshData();
            }
        }

        public void SlideUnLoaded()
        {
            return;
        }

        public bool CanNavigatePreviousSlide()
        {
            // Going back is allowed unless the last validated view still reports an error.
            return (_view == null || _view.HasValidationError == false);
        }

        /// <summary>
        /// Returns true only if there is no validation error and the list is non-empty, at least
        /// one order is checked and no checked order has TotalQuantity 0. Each other case returns
        /// false after a warning, except an empty or null list, which returns false silently. For
        /// example, with two checked orders where one has total 0, the call warns and returns
        /// false.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            if (_view != null && _view.HasValidationError)
            {
                MessageBox.Show(Language.Translate(44645), Language.Translate(32275), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (_productionOrders != null && _productionOrders.Count > 0)
            {
                IEnumerable<CheckablePOInfo> checkedOrders = _productionOrders.Where(delegate(CheckablePOInfo x) { return x.IsChecked; });
                if (checkedOrders.Count() > 0)
                {
                    if (checkedOrders.Where(delegate(CheckablePOInfo x){return x.ProductionOrder.TotalQuantity == 0;}).Count() > 0)
                    {
                        MessageBox.Show(Language.Translate(44646), Language.Translate(32275), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                    MessageBox.Show(Language.Translate(44647), Language.Translate(32275), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return false;
        }

        #endregion

        private void CheckBoxColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // A null value (the mixed state) and changes made by code are ignored, and so is an
            // empty order list.
            if (!_gridHeaderChangedByCode && e.NewValue is bool && _productionOrders.Count > 0)
            {
                if ((bool)e.NewValue)
                {
                    //Select all
                    if (MainGrid.VisibleRowCount > 0)
                    {
                        // Checks only the rows now visible, so rows hidden by a filter keep their
                        // state. Unchecking below clears every order, hidden ones included.
                        for (int i = 0; i < MainGrid.VisibleRowCount; i++)
                        {
                            CheckablePOInfo docInfo = MainGrid.GetRow(MainGrid.GetRowHandleByVisibleIndex(i)) as CheckablePOInfo;
                            if (docInfo != null)
                                docInfo.IsChecked = true;
                        }
                    }
                }
                else
                {
                    //Unselect all
                    foreach (CheckablePOInfo record in _productionOrders)
                        record.IsChecked = false;
                }
            }

            // Cleared in every case, so the next change made by the user on the header is acted
            // on.
            _gridHeaderChangedByCode = false;
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "IsChecked")
            {
                // Pushes the checkbox being edited into its record first, so the count below sees
                // the new value and not the old one.
                MainGrid.View.CommitEditing();
                int selectedRows = 0;
                foreach (CheckablePOInfo record in _productionOrders)
                    if (record.IsChecked) selectedRows++;

                // The count of checked orders is compared with the visible row count. With 5
                // visible rows, 5 checked sets true, 0 sets false and 2 sets null.
                if (selectedRows == MainGrid.VisibleRowCount)
                {
                    if (GridHeaderIsChecked != true)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = true;
                    }
                }
                else if (selectedRows == 0)
                {
                    if (GridHeaderIsChecked != false)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = false;
                    }
                }
                else if (GridHeaderIsChecked != null)
                {
                    _gridHeaderChangedByCode = true;
                    GridHeaderIsChecked = null;
                }
            }
        }

        private void Line_Validate(object sender, GridCellValidationEventArgs e)
        {
            if (e.Row != null && e.Row is CheckablePOInfo && e.Value != null && e.Value is decimal)
            {
                CheckablePOInfo orderInfo = (CheckablePOInfo)e.Row;
                decimal stockQty = (decimal)e.Value;
                // The entered value must be at least the sum of the order's reference quantities.
                // References of 4 and 6 give 10, so 8 is rejected and 10 or more is accepted.
                decimal totalProductionOrderQty = orderInfo.ProductionOrder.References.Sum(x => x.ReferenceQuantity);
                if (stockQty < totalProductionOrderQty)
                {
                    e.ErrorContent = Language.Translate(44648);
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.IsValid = false;
                }
                e.Handled = true;
            }

            // Records the view that owns the validated column, so the navigation checks look at
            // that grid's error state.
            if (e.Column != null && e.Column.Parent != null && e.Column.Parent is GridControl)
            {
                GridControl grid = (GridControl)e.Column.Parent;
                if (grid.View is TableView)
                    _view = (TableView)grid.View;
            }
        }

        private void SubTableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "ReferenceQuantity")
            {
                if (e.Row != null && e.Row is ProductionOrderNEDetailData)
                {
                    ProductionOrderNEDetailData detail = (ProductionOrderNEDetailData)e.Row;
                    if (detail != null)
                    {
                        // The parent order is found by matching its KeyId with the detail's
                        // ItemKeyId and its AttributeCode; only the first match is notified, so
                        // the master row's total can refresh.
                        CheckablePOInfo checkedPO = _productionOrders.FirstOrDefault(x => x.ProductionOrder.KeyId == detail.ItemKeyId && x.ProductionOrder.AttributeCode == detail.AttributeCode);
                        if (checkedPO != null)
                            checkedPO.RaisePropertyChanged("ProductionOrder.TotalQuantity");
                    }
                }
            }
        }

        private void Detail_Validate(object sender, GridCellValidationEventArgs e)
        {
            if (e.Row != null && e.Row is ProductionOrderNEDetailData && e.Value != null && e.Value is decimal)
            {
                decimal value = (decimal)e.Value;
                ProductionOrderNEDetailData detail = (ProductionOrderNEDetailData)e.Row;

                // A detail value must lie between 0 and the detail's Quantity, both included. With
                // Quantity 5, the values 6 and -1 are rejected and 0 to 5 are accepted.
                if (value > detail.Quantity)
                {
                    e.ErrorContent = Language.Translate(44649);
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.IsValid = false;
                }
                else if (value < 0)
                {
                    e.ErrorContent = Language.Translate(44650);
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.IsValid = false;
                }

                e.Handled = true;
            }

            if (e.Column != null && e.Column.Parent != null && e.Column.Parent is GridControl)
            {
                GridControl grid = (GridControl)e.Column.Parent;
                if (grid.View is TableView)
                    _view = (TableView)grid.View;
            }
        }

        private void buttonExpandDetails_Click(object sender, RoutedEventArgs e)
        {
            // Only the master rows visible now are expanded; the collapse handler below mirrors
            // this loop.
            for (int i = 0; i < MainGrid.VisibleRowCount; i++)
                MainGrid.ExpandMasterRow(MainGrid.GetRowHandleByVisibleIndex(i));
        }

        private void buttonCollapseDetails_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < MainGrid.VisibleRowCount; i++)
                MainGrid.CollapseMasterRow(MainGrid.GetRowHandleByVisibleIndex(i));
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
