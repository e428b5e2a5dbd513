using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// The quantities of an item's attribute combinations: one row per stock combination with its
    /// quantity (the ones of the list handed in shown first); SetQuantities writes the rows with a
    /// quantity back into that list.
    /// </summary>
    public partial class ItemAttributesQuantityAndPrice : UserControl
    {
        private readonly List<ItemAttributeQuantity> _quantities;
        private readonly List<ItemAttributeQuantity> _rows;
        private readonly TextBlock _total = new TextBlock { Margin = new Thickness(4) };

        public ItemAttributesQuantityAndPrice(ItemBE item, List<ItemAttributeQuantity> quantities)
        {
            _quantities = quantities;
            _rows = new List<ItemAttributeQuantity>();
            if (item?.AttributeInfo != null && item.AttributeInfo.HasAttributes)
            {
                foreach (List<ItemAttributeElement> combination in item.AttributeInfo.GenerateAllCombinations(false))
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
