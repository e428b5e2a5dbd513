using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// The item screen's price matrix: a row per attribute combination with its prices (its view
    /// model's BindingAttributePrices, in the columns of AttributePricesColumns); built again by
    /// RefreshData when the item's attributes change.
    /// </summary>
    public class ItemAttributesPriceMatrix : UserControl
    {
        private readonly DataGrid _grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false };

        public ItemAttributesPriceMatrix()
        {
            Content = _grid;
            DataContextChanged += (s, e) => RefreshData();
        }

        public void RefreshData()
        {
            var viewModel = DataContext as ItemViewModel;
            _grid.Columns.Clear();
            _grid.ItemsSource = null;
            if (viewModel == null || viewModel.AttributePricesColumns == null)
                return;
            foreach (Column column in viewModel.AttributePricesColumns)
            {
                _grid.Columns.Add(new DataGridTextColumn
                {
                    Header = column.FieldCaption,
                    Binding = new Binding(column.FieldName),
                    IsReadOnly = column.ReadOnly,
                    Visibility = column.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed
                });
            }
            _grid.ItemsSource = viewModel.BindingAttributePrices;
        }
    }
}
