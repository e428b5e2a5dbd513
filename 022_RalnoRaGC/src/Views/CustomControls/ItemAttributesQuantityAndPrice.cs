using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Business;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// The quantities of an item's attribute combinations: one row per combination with its
    /// quantity. From the item screen (a list of quantities handed in) SetQuantities writes the
    /// rows with a quantity back into that list; from a document (the item's price line) each row
    /// also shows its price and CalcResult makes a document line of each row with a quantity.
    /// </summary>
    public partial class ItemAttributesQuantityAndPrice : UserControl
    {
        private readonly List<ItemAttributeQuantity> _quantities;
        private readonly List<ItemAttributeQuantity> _rows;
        private readonly TextBlock _total = new TextBlock { Margin = new Thickness(4) };
        private readonly ItemBE _item;
        private readonly bool _taxIncluded;
        private readonly int _priceLine;
        private Button _okButton;

        /// <summary>
        /// For a document line of the item: its rows carry the price of the price line (with tax
        /// when taxIncluded); the document's manager, type and supplier data are the caller's.
        /// </summary>
        public ItemAttributesQuantityAndPrice(ItemBE item, bool taxIncluded, int priceLine, SalesDocumentDetailManager detailManager, bool showFractionGroup, EDocumentType docType, List<ItemSupplier> itemSupplierData)
            : this(item, new List<ItemAttributeQuantity>(), true)
        {
            _item = item;
            _taxIncluded = taxIncluded;
            _priceLine = priceLine;
            var grid = (DataGrid)Content;
            grid.Columns.Add(new DataGridTextColumn { Header = Language.Translate(931), Binding = new Binding("Attributes") { Converter = new PriceConverter(this), Mode = BindingMode.OneWay }, IsReadOnly = true });
        }

        /// <summary>The document lines CalcResult made.</summary>
        public List<SalesDocumentDetail> Result { get; private set; } = new List<SalesDocumentDetail>();

        /// <summary>A document line of the item for each row with a quantity, at its price.</summary>
        public void CalcResult()
        {
            Result = _rows.Where(x => x.Quantity != 0m).Select(x => new SalesDocumentDetail
            {
                Item = _item.Clone(),
                ItemKeyId = _item.KeyId,
                Description = _item.Description,
                Quantity = x.Quantity,
                UnitPrice = PriceOf(x.Attributes),
                AttributesInfo = new ItemDocAttributeInfo { Attributes = x.Attributes }
            }).ToList();
        }

        /// <summary>Some row has a quantity.</summary>
        public bool ValidateResult()
        {
            return Result.Count > 0;
        }

        /// <summary>The dialog's OK button: enabled while some row has a quantity.</summary>
        public void SetOkButton(object okButton)
        {
            _okButton = okButton as Button;
            ShowTotal();
        }

        private decimal PriceOf(List<ItemAttributeElement> attributes)
        {
            if (_item?.AttributeInfo?.AttributePriceInfo == null)
                return 0m;
            return _item.AttributeInfo.AttributePriceInfo.GetPrice(_priceLine, attributes).GetPrice(_taxIncluded);
        }

        public ItemAttributesQuantityAndPrice(ItemBE item, List<ItemAttributeQuantity> quantities)
            : this(item, quantities, false)
        {
        }

        /// <summary>The rows: the combinations of the stock attributes, or of all the attributes (a document line).</summary>
        private ItemAttributesQuantityAndPrice(ItemBE item, List<ItemAttributeQuantity> quantities, bool allAttributes)
        {
            _quantities = quantities;
            _rows = new List<ItemAttributeQuantity>();
            if (item?.AttributeInfo != null && item.AttributeInfo.HasAttributes)
            {
                var combinations = new List<List<ItemAttributeElement>> { new List<ItemAttributeElement>() };
                if (allAttributes)
                {
                    foreach (ItemAttribute attribute in item.AttributeInfo.Attributes)
                        combinations = combinations.SelectMany(c => (attribute.Values ?? new System.Collections.ObjectModel.ObservableCollection<ItemAttributeValue>())
                            .Select(v => new List<ItemAttributeElement>(c) { new ItemAttributeElement(attribute.Id, v.Id) })).ToList();
                }
                else
                {
                    combinations = item.AttributeInfo.GenerateAllCombinations(false);
                }
                foreach (List<ItemAttributeElement> combination in combinations)
                {
                    string key = ItemAttributeElement.GetKey(combination);
                    ItemAttributeQuantity given = quantities?.FirstOrDefault(x => x.AttributesKey == key);
                    _rows.Add(new ItemAttributeQuantity { Attributes = combination, Quantity = given?.Quantity ?? 0m });
                }
            }

            var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, ItemsSource = _rows };
            grid.Columns.Add(new DataGridTextColumn { Header = Language.Translate(32359), Binding = new Binding("Attributes") { Converter = new AttributesDescriptionConverter(), Mode = BindingMode.OneWay }, IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = Language.Translate(32362), Binding = new Binding("Quantity") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } });
            grid.CellEditEnding += (s, e) => Dispatcher.BeginInvoke(new System.Action(ShowTotal));
            Content = grid;
            ShowTotal();
        }

        /// <summary>The total of the quantities, shown beside the dialog's buttons.</summary>
        public FrameworkElement GetExtraControl()
        {
            return _total;
        }

        /// <summary>The list handed in gets the combinations with a quantity (and only them).</summary>
        public void SetQuantities()
        {
            _quantities.Clear();
            _quantities.AddRange(_rows.Where(x => x.Quantity != 0m));
        }

        private void ShowTotal()
        {
            _total.Text = Language.Translate(32362) + ": " + _rows.Sum(x => x.Quantity);
            if (_okButton != null)
                _okButton.IsEnabled = _rows.Any(x => x.Quantity != 0m);
        }

        private class PriceConverter : IValueConverter
        {
            private readonly ItemAttributesQuantityAndPrice _owner;

            public PriceConverter(ItemAttributesQuantityAndPrice owner)
            {
                _owner = owner;
            }

            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return _owner.PriceOf(value as List<ItemAttributeElement>);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        private class AttributesDescriptionConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return (value as List<ItemAttributeElement>).GetDescription(true);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
