using System.Windows;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The repair of the document counters that support unlocks (the main window's Fix counters
    /// request): shows the execution code next to the company's tax number and repairs the
    /// counters when the response code typed in is the right one.
    /// </summary>
    public partial class FixCountersView : DevExpress.Xpf.Core.DXWindow
    {
        private readonly FixCountersViewModel _viewModel;

        public FixCountersView()
        {
            InitializeComponent();
            _viewModel = new FixCountersViewModel(this);
            _viewModel.GenerateCode();
            DataContext = _viewModel;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.ValidateResponseAndExecute())
                DialogResult = true;
        }
    }
}
