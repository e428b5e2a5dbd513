/*
 * Code-behind for a user control that only loads its XAML content and adds no logic or state.
 */
using System.Windows.Controls;
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DynamicReportParameterReportView.xaml
    /// </summary>
    public partial class DynamicReportParameterReportView : UserControl
    {
        public DynamicReportParameterReportView()
        {
            InitializeComponent();
        }      
    }
}
