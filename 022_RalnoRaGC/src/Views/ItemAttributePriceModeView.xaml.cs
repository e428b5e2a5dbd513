/*
 * Small dialog for choosing an ItemAttributePriceMode from a combo box, with a first entry
 * preselected. Apply and Cancel set DialogResult, and the caller reads the choice through
 * GetPriceMode.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    public partial class ItemAttributePriceModeView : DXWindow
    {
        public ItemAttributePriceModeView()
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment-properties.png", IconPathType = System.UriKind.Absolute });
            InitializeComponent();
            // Preselecting index 0 means Apply always has a choice when the combo has items.
            uiItemAttributeCombo.SelectedIndex = 0;
        }
        private void Apply(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public ItemAttributePriceMode GetPriceMode()
        {
            // Reads EditValue directly and casts it to ItemAttributePriceMode, so the combo's
            // values must be of that type.
            return (ItemAttributePriceMode)uiItemAttributeCombo.EditValue;
        }
    }
}
