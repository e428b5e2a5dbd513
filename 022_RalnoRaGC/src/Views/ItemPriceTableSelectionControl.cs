using System.Globalization;
using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The three discounts (%) the items or families added to a discount price table get, started
    /// with the table's own (the price table screen shows it in a dialog before adding them).
    /// </summary>
    public class ItemPriceTableSelectionControl : UserControl
    {
        private readonly TextBox[] _boxes = new TextBox[3];

        public ItemPriceTableSelectionControl(decimal discount1, decimal discount2, decimal discount3)
        {
            var panel = new StackPanel { Margin = new System.Windows.Thickness(8) };
            decimal[] values = { discount1, discount2, discount3 };
            for (int i = 0; i < 3; i++)
            {
                panel.Children.Add(new Label { Content = "%" + (i + 1) });
                _boxes[i] = new TextBox { MinWidth = 120, Text = values[i].ToString(CultureInfo.CurrentCulture) };
                panel.Children.Add(_boxes[i]);
            }
            Content = panel;
        }

        public decimal Discount1 => Read(0);

        public decimal Discount2 => Read(1);

        public decimal Discount3 => Read(2);

        /// <summary>The typed discount (0 when it is not a number).</summary>
        private decimal Read(int index)
        {
            decimal value;
            return decimal.TryParse(_boxes[index].Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) ? value : 0m;
        }
    }
}
