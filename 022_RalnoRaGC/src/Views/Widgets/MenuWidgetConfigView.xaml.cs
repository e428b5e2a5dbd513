/*
 * A dialog window for the menu widget settings, styled as a tool window with a gear icon and bound
 * to a new MenuWidgetConfigViewModel. Apply asks the view model to apply its settings and then
 * sets DialogResult. Cancel only sets DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Interaction logic for MenuWidgetConfigView.xaml
    /// </summary>
    public partial class MenuWidgetConfigView : DevExpress.Xpf.Core.DXWindow
    {
        #region Variables

        private MenuWidgetConfigViewModel _viewModel;

        #endregion  // Variables

        public MenuWidgetConfigView()
        {
            // The tool-window styling is attached before InitializeComponent builds the XAML
            // content.
            new GC.Utils.DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                IconPathType = System.UriKind.Absolute
            });
            InitializeComponent();
            _viewModel = new MenuWidgetConfigViewModel();
            this.DataContext = _viewModel;
        }

        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Apply();
            this.DialogResult = false;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
