/*
 * Modal dialog that lists alternative products and lets the user pick one. The first item is
 * preselected, and the dialog returns true through OK, Enter or a row double-click, but only while
 * a product is selected. The caller reads the choice from SelectAlternativeProduct.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ChooseAlternativeProduct.xaml
    /// </summary>
    public partial class ChooseAlternativeProduct
    {
        private readonly string _title;
        private readonly List<ItemComplementBE> _listAlternativeProducts;
        private ItemComplementBE _selectedAlternativeProduct;

        public ChooseAlternativeProduct(string title, List<ItemComplementBE> listAlternativeProducts)
        {
            // The tool window styling and icon are set up before the XAML is loaded.
            new Utils.DXToolWindow(this, new Utils.DXToolWindowStyle { IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment.png", IconPathType = System.UriKind.Absolute });

            _title = title;
            _listAlternativeProducts = listAlternativeProducts;
            // The DataContext is set before InitializeComponent, so XAML bindings find these
            // properties as soon as they are created.
            DataContext = this;

            // With an empty list, nothing is selected, so OK shows a warning and Enter or
            // double-click do nothing.
            if (_listAlternativeProducts.Count > 0)
            {
                _selectedAlternativeProduct = _listAlternativeProducts[0]; // Select the first alternative product
            }

            InitializeComponent();
            LVAlternativeProducts.Focus(); // Focus on the product grid
        }

        public string TitleDescription => _title;

        public List<ItemComplementBE> ListAlternativeProducts => _listAlternativeProducts;

        /// <summary>
        /// This is a plain field-backed property with no change notification; the grid's selection
        /// binding writes the user's choice into it.
        /// </summary>
        public ItemComplementBE SelectAlternativeProduct
        {
            get { return _selectedAlternativeProduct; }
            set { _selectedAlternativeProduct = value; }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, the dialog stays open and shows a warning instead of closing.
            if (_selectedAlternativeProduct != null)
            {
                DialogResult = true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(36005),
                    RalnoRa.Utils.Localization.Language.Translate(36006));
            }
        }

        private void LVAlternativeProducts_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && _selectedAlternativeProduct != null)
            {
                DialogResult = true;
            }
        }

        private void TableView_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            if (_selectedAlternativeProduct != null)
            {
                DialogResult = true;
            }
        }
    }
}
