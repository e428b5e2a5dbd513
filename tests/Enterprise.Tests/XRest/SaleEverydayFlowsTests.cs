using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;
using PosWindow = global::XRest.MainWindow;
using SplitWindow = global::XRest.DivAccount.DivAccountUI;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The sale panel's everyday functions pressed as buttons (ItemsSelectionWT.ButtonClicked) on table 1 with items A
    /// (10.00) and B (5.00): a line's quantity and price typed on the keypad.
    /// </summary>
    public partial class PosSaleJobTests
    {
        [Fact]
        public void LineQuantityAndPriceAreTypedOnTheKeypad()
        {
            PosWindow main = TableWithTwoItems();
            string typed = null;
            _answer = w => w is KeyboardDG keypad ? () => Type(keypad, typed) : (System.Action)null;
            ItemsSelectionWT sale = main.itemsSelectionWT;

            typed = "3";
            sale.dataGridListView.SelectedRow = 0;
            Press(main, "TROCA_QNT");
            Assert.Equal(3m, sale.documentController.GetList().Single(b => b.ItemKeyId == "A").Quantity);

            typed = "2";
            sale.dataGridListView.SelectedRow = sale.documentController.GetList().FindIndex(b => b.ItemKeyId == "B");
            Press(main, "TROCA_PRECO");
            Assert.Equal(2m, sale.documentController.GetList().Single(b => b.ItemKeyId == "B").RetailPrice);
        }

        /// <summary>The digits typed on a keypad (KeyboardDG, the numeric keyboard), then Enter.</summary>
        private static void Type(Window keypad, string digits)
        {
            List<Widget> widgets = Widgets(keypad);
            foreach (char digit in digits)
                widgets.OfType<KeyBoardButton>().First(b => b.Caracter == digit.ToString()).Click();
            widgets.OfType<KeyBoardButton>().First(b => b.Caracter == "Enter").Click();
        }

        private static void Press(PosWindow main, string function)
        {
            main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = function, Parameter = "" }, EventArgs.Empty);
        }
    }
}
