/*
 * Code-behind for a content control that loads its XAML layout and supplies a handler that clears
 * the checked state of a toggle button.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica interna para CardB2BView.xaml
    /// </summary>
    public partial class CardB2BView : ContentControl
    {
        public CardB2BView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired to a dependency-property change in XAML; any sender that is not a ToggleButton is
        /// left untouched.
        /// </summary>
        private void ResetToggleValue(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (sender is ToggleButton toggleButton)
            {
                toggleButton.IsChecked = false;
            }
        }
    }
}
