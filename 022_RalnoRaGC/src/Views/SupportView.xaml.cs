using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The support request of the main window (behind the support password): the problem typed in
    /// is packed with the logs for the support team and the report's file is shown.
    /// </summary>
    public partial class SupportView : DXWindow
    {
        private readonly SupportViewModel _viewModel = new SupportViewModel();

        public SupportView()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            MessageDispatcher.Show(_viewModel.Execute(), Title);
            DialogResult = true;
        }
    }
}
