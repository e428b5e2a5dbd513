using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// The item screen's stock of each attribute combination of the item (its view model's
    /// ItemStockAttributesData): warehouse, combination and quantities; read again by RefreshData.
    /// </summary>
    public class ItemAttributesStockQuantity : UserControl
    {
        private readonly DataGrid _grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true };

        public ItemAttributesStockQuantity()
        {
            _grid.Columns.Add(new DataGridTextColumn { Header = "Warehouse", Binding = new Binding("WarehouseDescription") });
            _grid.Columns.Add(new DataGridTextColumn { Header = "Attributes", Binding = new Binding("AttributesDescription") });
            _grid.Columns.Add(new DataGridTextColumn { Header = "Quantity", Binding = new Binding("AvailableQuantity") });
            Content = _grid;
            DataContextChanged += (s, e) => RefreshData();
        }

        public void RefreshData()
        {
            _grid.ItemsSource = (DataContext as ItemViewModel)?.ItemStockAttributesData;
        }
    }
}
