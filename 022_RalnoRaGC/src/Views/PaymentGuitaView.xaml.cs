/*
 * A modal dialog for entering payment details held in a PaymentGuitaDetailsViewModel, which
 * becomes the data context. Cancel asks the user to confirm before closing. Finish closes with a
 * true result only when the view model's asynchronous save reports success.
 */
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.UI;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Core;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PaymentGuitaView.xaml
    /// </summary>
    public partial class PaymentGuitaView : DXWindow
    {
        RalnoRa.ViewModel.PaymentGuitaDetailsViewModel _viewModel;
        public bool MandatoryValue { get; set; }
        public PaymentGuitaView(RalnoRa.ViewModel.PaymentGuitaDetailsViewModel viewModel)
        {
            InitializeDXToolWindow();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            this.InitializeComponent();
            // The option is turned off after the XAML is loaded, so it starts disabled each time
            // this dialog opens.
            _viewModel.IsOptEnabled = false;
            
        }
        private void InitializeDXToolWindow()
        {
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle());
        }
        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {

            // No is the default answer, so only an explicit Yes closes the dialog.
            var msgResult = MessageDispatcher.Show(Langs.Lang.CancelDocument, Langs.Lang.Cancel, MessageButton.YesNo, MessageImage.Question, MessageResult.No);
            if (msgResult == MessageResult.Yes)
            {
                // Closing without setting DialogResult makes ShowDialog return false.
                Close();
            }
        }
        private async void BtnFinishClick(object sender, RoutedEventArgs e)
        {
            // Verifica se _viewModel.Save() é bem-sucedido antes de definir DialogResult como true

            if (await _viewModel.Save())
            {
               DialogResult = true; // Define DialogResult apenas se Save() for bem-sucedido
            }
        }

    }
}
