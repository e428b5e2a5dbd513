/*
 * Code-behind for a small progress view; the second constructor puts a caller-given message into
 * the label after the XAML controls are built.
 */
using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ProgressBarView.xaml
    /// </summary>
    public partial class ProgressBarView : UserControl
    {
        public ProgressBarView()
        {
            InitializeComponent();
        }

        public ProgressBarView(string message)
        {
            InitializeComponent();
            label.Content = message;
        }
    }
}
