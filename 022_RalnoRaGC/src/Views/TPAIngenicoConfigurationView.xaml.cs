using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The card terminal (Ingenico) settings of a terminal, opened from TerminalView: the serial port, the payment
    /// type card payments take, where the receipt is printed; Test tries the device, Save keeps the settings when
    /// TPAIngenicoConfigurationViewModel accepts them (the dialog then answers true).
    /// </summary>
    public partial class TPAIngenicoConfigurationView : DXWindow
    {
        private readonly TPAIngenicoConfigurationViewModel _viewModel;

        public TPAIngenicoConfigurationView(TPAIngenicoConfigurationViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            DataContext = _viewModel;
            Owner = Application.Current.MainWindow;
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.TestConnection();
            ConnectionMessage.Text = _viewModel.ConnectionMessage;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SaveConfigurations())
                DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
