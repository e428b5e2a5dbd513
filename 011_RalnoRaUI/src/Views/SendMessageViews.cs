/*
 * A modal window for adding messages to, or editing messages in, the list held by a shared
 * QuameVelExtendedViewModel. Both constructors take the caller's view model. The two-argument form
 * also loads an existing QuameVel into the embedded quameVelUC and switches to editing mode.
 * Adding validates through CanSendSms, appends the panel's current SMS and resets the panel. Apply
 * processes the numbers, refreshes the shared data and closes the window.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.UI.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities.SMS;
using RalnoRa.GC.Core;
using DataTable = System.Data.DataTable;
using DxWaitDialog = RalnoRa.UI.Utils.WaitingDialog.WaitingDialog;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica interna para SendMessageView.xaml
    /// </summary>
    public partial class SendMessageView : Window
    {
        QuameVelExtendedViewModel _viewModel;
        public SendMessageView(QuameVelExtendedViewModel viewModel)
        {
            InitializeComponent();
            // preparação de dados a model


            _viewModel = viewModel;
            // The view model is shared, so IsEditing is reset here in case an earlier edit dialog
            // left it true.
            _viewModel.IsEditing = false;

            this.DataContext = _viewModel;
        }


        /// <summary>
        /// The chained constructor runs first, including the IsEditing reset, and the edit settings
        /// are applied after it.
        /// </summary>
        public SendMessageView(QuameVelExtendedViewModel viewModel, QuameVel quameVel):this(viewModel)
        {
            quameVelUC.ViewModel.SetSms(quameVel);
            _viewModel.IsEditing = true;
            Title = "Editar mensagem";
        }

        private void uiApllyBt_Click(object sender, RoutedEventArgs e)
        {
            // Numbers are processed on the panel's SMS before the shared view model refreshes its
            // data.
            quameVelUC.ViewModel.ProcessNumbers();
            _viewModel.RefreshSmsData();
            DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void uiAddToListBt_Click(object sender, RoutedEventArgs e)
        {

            string message;
            // When the check fails, message holds the reason and is shown to the user.
            if (quameVelUC.ViewModel.CanSendSms(out message))
            {

                quameVelUC.ViewModel.ProcessNumbers();
                _viewModel.AddToList(quameVelUC.ViewModel.CurrentSms);
                // Resets the panel to a new SMS so the user can add another one without closing
                // the window.
                quameVelUC.ViewModel.NewSms();

            }
            else
                MessageBox.Show(message, "XD SMS");
        }
    }
}
