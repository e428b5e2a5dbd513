/*
 * Code-behind for a control defined entirely by its XAML markup.
 */
using System.Windows.Controls;

namespace RalnoRa.UI.Utils.WaitingDialog
{
    public partial class ucSpinnerSwirl : UserControl
    {
        public ucSpinnerSwirl()
        {
            InitializeComponent();
        }
    }
}
