using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The tax free settings (the sales screens ask for them through
    /// GlobalVars.ShowTaxFreeSettingsRequest): OK stores them when they are valid, else the first
    /// error is shown and the window stays open.
    /// </summary>
    public partial class TaxFreeSettingsWindow : DXWindow
    {
        private readonly TaxFreeSettingsViewModel _viewModel = new TaxFreeSettingsViewModel();

        public TaxFreeSettingsWindow()
        {
            InitializeComponent();
            TransactionTypes.ItemsSource = new[] { TaxFreeTransactionType.None, TaxFreeTransactionType.VatPaid, TaxFreeTransactionType.VatExempt, TaxFreeTransactionType.VatSurety };
            DataContext = _viewModel;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            string error = _viewModel.Save();
            if (string.IsNullOrEmpty(error))
                DialogResult = true;
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, error);
        }

        private void ExternalSettings_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowExternalSettings();
        }
    }
}
