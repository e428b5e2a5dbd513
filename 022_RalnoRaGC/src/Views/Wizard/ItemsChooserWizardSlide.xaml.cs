/*
 * Lets the user tick items from a grid before the wizard moves on. The candidate list is the
 * stock-controlled items from the global item list, narrowed by document type except for purchase
 * sheets. It can be replaced by the object's Items. Each candidate is wrapped in a CheckableItem
 * that starts checked. Grid columns are generated from CheckableItem's list-browsable properties.
 * The checkbox header handlers keep a three-state header in line with the visible rows, and
 * _gridHeaderChangedByCode stops the header handler from acting on changes made by code. Result
 * gives the checked items, and moving on requires at least one of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
   

    /// <summary>
    /// Interaction logic for ItemsChooserWizardSlide.xaml
    /// </summary>
    public partial class ItemsChooserWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs an item with its tick state for the grid; every wrapper starts checked.
        /// </summary>
        public class CheckableItem : INotifyPropertyChanged
        {
            private ItemBE _item;
            private bool _isChecked = true;

            public CheckableItem(ItemBE item)
            {
                _item = item;
            }

            public bool IsChecked
            {
                get
                {
                    return _isChecked;
                }
                set
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }

            /// <summary>
            /// The List flag makes FillColumns generate grid columns for the item's own properties
            /// through this property.
            /// </summary>
            [BrowsableFlags(BrowsableFlagTypes.List)]
            public ItemBE Item
            {
                get
                {
                    return _item;
                }
            }

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion

            /// <summary>
            /// MemberwiseClone copies fields one by one, so the clone points to the same ItemBE
            /// instance.
            /// </summary>
            public CheckableItem Clone()
            {
                return (CheckableItem)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Set just before code changes GridHeaderIsChecked, so the header's value-changed handler
        /// skips that change; the handler clears it again.
        /// </summary>
        private bool _gridHeaderChangedByCode = false;
        private ItemsChooserWizardObject _obj;
        private List<CheckableItem> _items;
        /// <summary>
        /// Items the wrappers are built from; SlideLoaded replaces them with the object's Items
        /// when those are given.
        /// </summary>
        private List<ItemBE> _originItems;
        public ItemsChooserWizardSlide(ItemsChooserWizardObject obj)
        {
            KeyId = obj.KeyId;
            _obj = obj;
            
            InitializeComponent();

            // Purchase sheets take every stock-controlled item whatever its type; other documents
            // also go through validItemType.
            if(_obj.DocumentType == EDocumentType.PurchaseSheet)
            {
                _originItems = (from x in RalnoRa.Utils.GlobalVars.GlobalListItemBE where x.StockControl select x.Clone()).ToList();
            }
            else
            {
                _originItems = (from x in RalnoRa.Utils.GlobalVars.GlobalListItemBE where x.StockControl && validItemType(x, _obj.DocumentType) select x.Clone()).ToList();
            }

            if(!string.IsNullOrEmpty(_obj.Caption))
            {
                MainGroup.Header = _obj.Caption;
            }

            if(_obj.ShowSearchPanel)
            {
                MainGrid.View.ShowSearchPanelMode = ShowSearchPanelMode.Always;
            }

            FillColumns();
        }

        /// <summary>
        /// Returns true only when the item's type is in the set allowed for the document type. For
        /// example, on an Invoice a Composed item whose CompositeType is also Composed is left out,
        /// but a Composed item with any other CompositeType passes. Delivery notes accept Composed
        /// items of every composite type, and any other document type gets an empty set, so nothing
        /// passes.
        /// </summary>
        private bool validItemType(ItemBE item, EDocumentType documentType)
        {
            HashSet<int> validItemTypes;

            if (documentType == EDocumentType.PurchaseSheet)
            {
                validItemTypes = new HashSet<int>() { (int)ItemType.Sales, (int)ItemType.Merchandice, (int)ItemType.Service, (int)ItemType.Purchase, (int)ItemType.ElectronicItems};
                if (item.ItemType == (int)ItemType.Composed && item.CompositeType != CompositeType.Composed)//Si es tipo compuesto solo se mostrarán aquellos que sean compuestos pero no ensamblados
                {
                    validItemTypes.Add((int)ItemType.Composed);
                }
            }
            else if (documentType == EDocumentType.DeliveryNote)//Se cargan todos porque sino no funciona el dynamic Columns de los agrupadores
            {
                validItemTypes = new HashSet<int>() { (int)ItemType.Sales, (int)ItemType.Merchandice, (int)ItemType.Service, (int)ItemType.Purchase, (int)ItemType.ElectronicItems, (int)ItemType.Composed };
            }
            else if (documentType == EDocumentType.Invoice)
            {
                validItemTypes = new HashSet<int>() { (int)ItemType.Sales, (int)ItemType.Merchandice, (int)ItemType.Service, (int)ItemType.Purchase, (int)ItemType.ElectronicItems};
                if (item.ItemType == (int)ItemType.Composed && item.CompositeType != CompositeType.Composed)//Si es tipo compuesto solo se mostrarán aquellos que sean compuestos pero no ensamblados
                {
                    validItemTypes.Add((int)ItemType.Composed);
                }
            }
            else
            {
                validItemTypes = new HashSet<int>();
            }

            return validItemTypes.Contains(item.ItemType);
        }

        private void FillColumns()
        {
            // Batches the column changes so the grid rebuilds once at EndUpdate.
            MainGrid.Columns.BeginUpdate();

            CellTemplateAtributeToColumnEditSettings cellTemplateAtributeToColumnEditSettings = new CellTemplateAtributeToColumnEditSettings();

            var columns = RalnoRa.Framework.Extensions.GetColumns(typeof(CheckableItem), BrowsableFlagTypes.List);


            foreach (RalnoRa.Framework.Column column in columns)
            {
                // The binding keeps the full path, such as "Item.X", against the CheckableItem
                // row. FieldName and Header drop the "Item." prefix, so ColumnsToShow keys are
                // plain property names. Every column starts hidden.
                GridColumn gridColumn = new GridColumn()
                {
                    Binding = new System.Windows.Data.Binding(column.FieldName),
                    FieldName = column.FieldName.Replace("Item.", ""),
                    Header = column.FieldCaption.Replace("Item.", ""),
                    Visible = false
                };
                if (column.CellTemplateAttribute != null)
                {
                    gridColumn.EditSettings = (DevExpress.Xpf.Editors.Settings.BaseEditSettings)cellTemplateAtributeToColumnEditSettings.Convert(new object[] { column.CellTemplateAttribute, column.HorizontalContentAlignment, gridColumn }, null, null, null);
                }
                // Example: ColumnsToShow {"A": 120, "B": 0} makes A visible at width 120 and B
                // visible at its default width, and both read-only; all other generated columns
                // stay hidden.
                if (_obj.ColumnsToShow != null && _obj.ColumnsToShow.ContainsKey(gridColumn.FieldName))
                {
                    gridColumn.Visible = true;
                    gridColumn.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    if (_obj.ColumnsToShow[gridColumn.FieldName] != 0)
                    {
                        gridColumn.Width = _obj.ColumnsToShow[gridColumn.FieldName];
                    }
                }
                MainGrid.Columns.Add(gridColumn);
            }

            // Extra columns are added as given, after the generated ones.
            if (_obj.ColumnsToAdd != null && _obj.ColumnsToAdd.Count > 0)
            {
                foreach(var col in _obj.ColumnsToAdd)
                {
                    MainGrid.Columns.Add(col);
                }
            }

            MainGrid.Columns.EndUpdate();
        }

        public List<CheckableItem> Items
        {
            get
            {
                return _items;
            }
        }

        /// <summary>
        /// When false, SlideLoaded only refreshes the grid and keeps the current wrappers, tick
        /// states and filter.
        /// </summary>
        public bool LoadDefaults { get { return _loadDefaults; } set { _loadDefaults = value; } }
        bool _loadDefaults = true;

        /// <summary>
        /// Three-state header value: true means every visible row is checked, false means none is,
        /// and null means some are.
        /// </summary>
        public Nullable<bool> GridHeaderIsChecked
        {
            get { return _gridHeaderIsChecked; }
            set { _gridHeaderIsChecked = value; RaisePropertyChanged("GridHeaderIsChecked"); }
        }
        Nullable<bool> _gridHeaderIsChecked = true;

        public ItemsChooserWizardObject Obj
        {
            get
            {
                return _obj;
            }
        }

        /// <summary>
        /// Write-only trigger: assigning any value queues a recount of the header state on the
        /// dispatcher, so it runs after the current work finishes. It passes a made-up change event
        /// for the first grid column, so the recount runs only if that column's FieldName is
        /// "IsChecked".
        /// </summary>
        public object UpdateGridHeaderCheckAfterSearch
        {
            set
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _gridHeaderChangedByCode = true;
                    TableView_CellValueChanging(null, new CellValueChangedEventArgs(null, null, 0, MainGrid.Columns[0], null, true));
                    _gridHeaderChangedByCode = false;
                }));
            }
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get
            {
                return _obj.NextButtonText;
            }
        }

        public object Result
        {
            get
            {
                // Reads all wrappers, not only the visible rows, so checked items hidden by a
                // filter or search are still returned.
                return _items.Where(x => x.IsChecked).Select(x => x.Item).ToList();
            }
        }

        public List<Button> ExtraButtons
        {
            get
            {
                return null;
            }
        }

        public void SlideLoaded()
        {
            // With the object's Items set, the wrappers are rebuilt whenever that list is a
            // different reference from _originItems. Without them, the wrappers are built once
            // from the constructor's list. Example: on the first load with Items = L, _originItems
            // is still the global list, so the wrappers are rebuilt and _originItems becomes L. A
            // later load with the same L keeps the existing ticks.
            if (_loadDefaults)
            {
                bool itemsAreNew;
                if (_obj.Items != null)
                {
                    itemsAreNew = _obj.Items != _originItems;
                }
                else
                {
                    itemsAreNew = _items == null;
                }

                if (itemsAreNew)
                {
                    _items = new List<CheckableItem>();

                    if (_obj.Items != null)
                    {
                        _originItems = _obj.Items;
                    }

                    foreach (var item in _originItems)
                    {
                        // Each wrapper gets a clone of the item and starts checked, so a rebuild
                        // resets every tick to checked.
                        _items.Add(new CheckableItem(item.Clone()));
                    }

                    RaisePropertyChanged("Items");
                }

                // The object's filter is applied again on every default load.
                MainGrid.FilterCriteria = _obj.FilterCriteria;
                // Setting false then true always leaves the header checked, to match the freshly
                // checked wrappers, and raises a change notification for both values.
                GridHeaderIsChecked = false;
                GridHeaderIsChecked = true;
            }
            else
            {
                MainGrid.RefreshData();
            }
            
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
            // Returns false without a message when nothing has been loaded yet. An empty list and
            // a list with nothing checked each show a warning and block moving on. Checks are
            // counted over all wrappers, including filtered-out ones.
            if(_items != null)
            {
                if (_items.Count > 0)
                {
                    if (_items.Where(x => x.IsChecked).Count() > 0)
                    {
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Translate(40840), Language.Translate(40836), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(Language.Translate(40841), Language.Translate(40836), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return false;
                }
            }
            return false;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Checkbox Column

        /// <summary>
        /// A user click on the header commits any pending cell edit first. Checking then ticks only
        /// the rows visible under the current filter, while unchecking clears every wrapper in
        /// ItemsSource, hidden or not. The code-change flag is cleared on every call, whichever
        /// branch runs.
        /// </summary>
        private void CheckBoxColumnHeader_ValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!_gridHeaderChangedByCode)
            {
                if (e.NewValue is bool)
                {
                    MainGrid.View.CommitEditing();
                    if ((bool)e.NewValue)
                    {
                        if (MainGrid.VisibleRowCount > 0)
                        {
                            for (int index = 0; index < MainGrid.VisibleRowCount; index++)
                            {
                                CheckableItem check = MainGrid.GetRow(index) as CheckableItem;
                                if (check != null)
                                {
                                    check.IsChecked = (bool)e.NewValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        var checkableItems = MainGrid.ItemsSource as List<CheckableItem>;
                        foreach (var i in checkableItems)
                        {
                            i.IsChecked = (bool)e.NewValue;
                        }
                    }
                }
            }
            _gridHeaderChangedByCode = false;
            
        }

        /// <summary>
        /// Recounts the checked rows among the visible ones and sets the header to true if all are
        /// checked, false if none are, or null otherwise. For example, 2 of 5 visible rows checked
        /// gives null. With zero visible rows the count of 0 equals the row count, so the header
        /// becomes true. The flag is set only when the value actually changes, because only then
        /// does the header handler run and reset it.
        /// </summary>
        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if(e.Column.FieldName == "IsChecked")
            {
                // Commits the cell being edited, so the checkbox just clicked is counted with its
                // new value.
                MainGrid.View.CommitEditing();
                int totalChecked = 0;
                if (MainGrid.VisibleRowCount > 0)
                {
                    for (int index = 0; index < MainGrid.VisibleRowCount; index++)
                    {
                        CheckableItem check = MainGrid.GetRow(index) as CheckableItem;
                        if (check != null)
                        {
                            if (check.IsChecked)
                            {
                                totalChecked++;
                            }
                        }
                    }
                }

                if (totalChecked == MainGrid.VisibleRowCount)
                {
                    if (GridHeaderIsChecked != true)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = true;
                    }
                }
                else if (totalChecked == 0)
                {
                    if (GridHeaderIsChecked != false)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = false;
                    }
                }
                else
                {
                    if (GridHeaderIsChecked != null)
                    {
                        _gridHeaderChangedByCode = true;
                        GridHeaderIsChecked = null;
                    }
                }
            }
        }

        #endregion

        private void TableViewPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Input.Keyboard.ClearFocus();
        }

        private void SearchBoxEditorLoaded(object sender, RoutedEventArgs e)
        {
            // Focuses the search box only when the search panel is enabled for this chooser.
            if (_obj.ShowSearchPanel)
            {
                if (sender != null && sender is FrameworkElement)
                {
                    ((FrameworkElement)sender).Focus();
                }
            }
        }
    }
}
