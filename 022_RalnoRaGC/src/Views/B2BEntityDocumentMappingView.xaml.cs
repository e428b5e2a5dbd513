using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>The B2B console's per-business documents dialog (B2BEntityDocumentMappingViewModel).</summary>
    public partial class B2BEntityDocumentMappingView : DXWindow
    {
        private readonly B2BEntityDocumentMappingViewModel _viewModel;

        public B2BEntityDocumentMappingView()
        {
            InitializeComponent();
            _viewModel = new B2BEntityDocumentMappingViewModel();
            DataContext = _viewModel;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            DialogResult = true;
        }
    }
}
