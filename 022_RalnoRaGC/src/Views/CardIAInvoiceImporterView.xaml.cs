/*
 * Code-behind for a content control with one handler, which sets a ToggleButton sender back to
 * unchecked when a property changes and ignores any other sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RalnoRa.GC.Views
{
    public partial class CardIAInvoiceImporterView : ContentControl
    {
        public CardIAInvoiceImporterView()
        {
            InitializeComponent();
        }

        private void ResetToggleValue(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ToggleButton)
            {
                ((ToggleButton)sender).IsChecked = false;
            }
        }
    }
}
