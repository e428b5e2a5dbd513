using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>The B2B console's documents dialog (B2BDocumentsMappingViewModel).</summary>
    public partial class B2BDocumentsMappingView : DXWindow
    {
        private readonly B2BDocumentsMappingViewModel _viewModel;

        public B2BDocumentsMappingView()
        {
            InitializeComponent();
            _viewModel = new B2BDocumentsMappingViewModel();
            DataContext = _viewModel;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            DialogResult = true;
        }
    }
}
