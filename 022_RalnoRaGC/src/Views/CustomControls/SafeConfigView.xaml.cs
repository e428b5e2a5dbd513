/*
 * Hosts SafeConfigViewModel in a dialog that sets up a SAFE account step by step. Show wraps a new
 * instance in a GenericDialogView whose OK and Cancel callbacks both cancel any running work
 * before setting DialogResult, and closing the window also raises the Cancel click.
 * XDButton_Clicked checks the email and signature limit, resets the step flags and runs the view
 * model on a BackgroundWorker. The view model's notifications are turned into one-way step flags
 * and a formatted expiry label, which the view raises again for its own bindings.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using System;
using System.ComponentModel;
using RalnoRa.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Interaction logic for SafeConfigView.xaml
    /// </summary>
    public partial class SafeConfigView : UserControl, INotifyPropertyChanged
    {
        public const string Title = "Ligação SAFE";

        private SafeConfigViewModel _viewModel = new SafeConfigViewModel();

        /// <summary>
        /// Opens the dialog modally (GenericDialogView.Show calls ShowDialog), so the caller waits
        /// for it to close.
        /// </summary>
        public static void Show()
        {

            var SafeConfigControl = new SafeConfigView();

            var window = new GenericDialogView(SafeConfigControl, Title, SafeConfigControl.OK_Button_Clicked, SafeConfigControl.Cancel_Button_Clicked) { ResizeMode = System.Windows.ResizeMode.NoResize };
            window.OK_Button.Content = RalnoRa.Utils.Localization.Language.Translate(31);
            window.Cancel_Button.Content = RalnoRa.Utils.Localization.Language.Translate(37);
            window.OK_Button.Width = 150;
            window.Cancel_Button.Width = 150;

            // Raises the Cancel button's Click on every close, so closing from the title bar also
            // goes through Cancel_Button_Clicked and CancelRunning.
            window.Closing += (object sender, CancelEventArgs e) => {
                window.Cancel_Button.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            };

            window.Show();
        }


        /// <summary>
        /// Subscribes before InitializeWindow, so notifications raised during initialization
        /// already reach the step handler.
        /// </summary>
        public SafeConfigView()
        {

            InitializeComponent();

            _viewModel.PropertyChanged += _viewModel_PropertyChanged;

            _viewModel.InitializeWindow();

            RaisePropertyChanged("VM");

        }

        public SafeConfigViewModel VM
        {
            get { return _viewModel; }
        }

        public string SafeAccountExpirationDateLabel
        {
            get
            {
                // {0:G} uses the current culture's general date and long time pattern.
                return string.Format("Conta SAFE ativa.\nExpira a {0:G}", _viewModel.SafeAccountExpirationDate);
            }
        }

        /// <summary>
        /// Step flags start false and turn true on the first notification for their step; they go
        /// back to false only through RestartSteps.
        /// </summary>
        public bool OauthStepStatusActive { get; private set; }
        public bool VerifyCreationStepStatusActive { get; private set; }
        public bool ObtainSafeAccountStepStatusActive { get; private set; }
        public bool ObtainCertificatesStepStatusActive { get; private set; }
        public bool SuccessStepStatusActive { get; private set; }

        /// <summary>
        /// A step flag is raised only on its change from false to true, so repeated status updates
        /// for the same step raise nothing more. A BStatus of RunAgain clears all step flags.
        /// </summary>
        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "BStatus":
                    if (_viewModel.BStatus == SafeConfigViewModel.ButtonStatus.RunAgain)
                    {
                        RestartSteps();
                    }
                    break;
                case "OauthStepStatus":
                    if (!OauthStepStatusActive)
                    {
                        OauthStepStatusActive = true;
                        RaisePropertyChanged("OauthStepStatusActive");
                    }
                    break;
                case "VerifyCreationStepStatus":
                    if (!VerifyCreationStepStatusActive)
                    {
                        VerifyCreationStepStatusActive = true;
                        RaisePropertyChanged("VerifyCreationStepStatusActive");
                    }
                    break;
                case "ObtainSafeAccountStepStatus":
                    if (!ObtainSafeAccountStepStatusActive)
                    {
                        ObtainSafeAccountStepStatusActive = true;
                        RaisePropertyChanged("ObtainSafeAccountStepStatusActive");
                    }
                    break;
                case "ObtainCertificatesStepStatus":
                    if (!ObtainCertificatesStepStatusActive)
                    {
                        ObtainCertificatesStepStatusActive = true;
                        RaisePropertyChanged("ObtainCertificatesStepStatusActive");
                    }
                    break;
                case "SuccessStepStatus":
                    if (!SuccessStepStatusActive)
                    {
                        SuccessStepStatusActive = true;
                        RaisePropertyChanged("SuccessStepStatusActive");
                    }
                    break;
                case nameof(SafeConfigViewModel.SafeAccountExpirationDate):
                    RaisePropertyChanged(nameof(SafeAccountExpirationDateLabel));
                    break;
            }
        }

        /// <summary>
        /// Rejects a blank email or a limit of zero or less. A limit above 450000 is clamped with a
        /// message and the run does not start, so the user must click again; 500000, for example,
        /// becomes 450000. Otherwise the flags are reset and Run executes on a worker thread.
        /// </summary>
        private void XDButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_viewModel.SafeAccountEmail) || _viewModel.SafeAccountSignatureLimit <= 0)
            {
                MessageDispatcher.Show("Verifique os valores inseridos para os campos necessários à criação de conta SAFE", Title, MessageButton.OK, MessageImage.Exclamation);
                return;
            }

            if (_viewModel.SafeAccountSignatureLimit > 450000)
            {
                MessageDispatcher.Show("Uma conta SAFE está limitada a 450000 assinaturas. Quando atingir o limite pode renovar a conta.", Title, MessageButton.OK, MessageImage.Exclamation);
                _viewModel.SafeAccountSignatureLimit = 450000;
                RaisePropertyChanged("VM.SafeAccountSignatureLimit");
                return;
            }

            RestartSteps();

            // Only DoWork is handled, so the view learns of progress solely through the view
            // model's PropertyChanged events.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (object workerSender, DoWorkEventArgs f) => _viewModel.Run();

            worker.RunWorkerAsync();
        }

        private void OK_Button_Clicked(DXWindow window)
        {
            // Stops any running work before setting DialogResult, which closes the dialog.
            _viewModel.CancelRunning();

            window.DialogResult = true;
        }

        private void Cancel_Button_Clicked(DXWindow window)
        {
            _viewModel.CancelRunning();

            window.DialogResult = false;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Clears every step flag and raises each name, so bound indicators reset before a new run.
        /// </summary>
        private void RestartSteps()
        {
            OauthStepStatusActive = false;
            VerifyCreationStepStatusActive = false;
            ObtainSafeAccountStepStatusActive = false;
            ObtainCertificatesStepStatusActive = false;
            SuccessStepStatusActive = false;

            RaisePropertyChanged("OauthStepStatusActive");
            RaisePropertyChanged("VerifyCreationStepStatusActive");
            RaisePropertyChanged("ObtainSafeAccountStepStatusActive");
            RaisePropertyChanged("ObtainCertificatesStepStatusActive");
            RaisePropertyChanged("SuccessStepStatusActive");
        }
    }
}
