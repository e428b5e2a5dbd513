/*
 * Code-behind for a DevExpress window over a series view model: the constructor binds the given
 * view model as DataContext, parents the window to the application's main window and centers it
 * there, and the exit button closes it.
 */
using System.Windows;
using RalnoRa.GC.Core.ViewModel;
using DevExpress.Xpf.Core;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for RalSugestionView.xaml
    /// </summary>
    public partial class RalSugestionView : DXWindow
    {
        public RalSugestionView(XConfigDocumentsSeriesViewModel viewModel)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            DataContext = viewModel;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
