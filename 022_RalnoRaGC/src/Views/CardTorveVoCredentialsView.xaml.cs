/*
 * Code-behind for a credentials card whose only logic is a handler that forces a ToggleButton
 * sender back to unchecked when one of its properties changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RalnoRa.GC.Views
{
    public partial class CardTorveVoCredentialsView : ContentControl
    {
        public CardTorveVoCredentialsView()
        {
            InitializeComponent();
        }

        private void ResetToggleValue(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ToggleButton)
            {
                ((ToggleButton)sender).IsChecked = false;
            }
        }
    }
}
