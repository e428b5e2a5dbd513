/*
 * Code-behind for a server connection settings window that uses the ServerViewModel as its data
 * context and reacts to events raised by that view model. Editor validation asks the view model's
 * IDataErrorInfo indexer for each editor's message and shows it on the editor. The OK path checks
 * all five fields before saving. A RequestOpenMainForm event swaps this window for a new
 * MainWindow. A failed database initialization reports an error to the user.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using RENRELOR.MultiCompany.ViewModel;

namespace RENRELOR.MultiCompany.Views
{
    public partial class ServerConfigView
    {
        private readonly ServerViewModel _viewModel;

        /// <summary>
        /// The three subscriptions let the view model close this window, open the main window, and
        /// report database startup results without holding a reference to the view.
        /// </summary>
        public ServerConfigView(ServerViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            DataContext = _viewModel;

            _viewModel.RequestOpenMainForm += AddMainView_Click;
            _viewModel.RequestCloseForm += CancelClick;
            _viewModel.MainViewModel.DatabaseInitializationCompleted += DatabaseInitializationCompletedHandler;
        }

        /// <summary>
        /// Detaches the same three handlers that the constructor attached, but only when the
        /// garbage collector finalizes this window.
        /// </summary>
        ~ServerConfigView()
        {
            _viewModel.RequestOpenMainForm -= AddMainView_Click;
            _viewModel.RequestCloseForm -= CancelClick;
            _viewModel.MainViewModel.DatabaseInitializationCompleted -= DatabaseInitializationCompletedHandler;
        }

        public ServerViewModel ViewModel => _viewModel;

        private void TestConection(object sender, RoutedEventArgs e)
        {
            _viewModel.TestingConnection();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (!ValidationFields())
            {
                return;
            }

            _viewModel.SaveServerConfiguration();
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            var editor = (BaseEdit)sender;
            // The indexer is keyed by the editor's Name, so each editor's name must match the
            // property name the view model validates.
            var error = ((IDataErrorInfo)_viewModel)[editor.Name];
            var errorMessage = string.Empty;

            // The view model's message is shown only when the value is blank; a non-string
            // EditValue also counts as blank, because the "as" cast yields null.
            if (string.IsNullOrWhiteSpace(editor.EditValue as string))
            {
                errorMessage = error;
            }
            ValidateTaskScheduleFieldRequest(editor, errorMessage);
        }

        private void ValidateTaskScheduleFieldRequest(BaseEdit editor, string errorMessage)
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                editor.ToolTip = errorMessage;
                BaseEditHelper.SetValidationError(editor, new DevExpress.Xpf.Editors.Validation.BaseValidationError(errorMessage, new System.Exception(errorMessage), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
            }
            else
            {
                editor.ToolTip = null;
                BaseEditHelper.SetValidationError(editor, null);
            }
        }

        private bool ValidationFields()
        {
            // Every field is validated before any flag is read, so all errors appear at once
            // instead of stopping at the first one.
            Validate(ServerName, null);
            Validate(Port, null);
            Validate(DataBase, null);
            Validate(User, null);
            Validate(Password, null);

            return !ServerName.HasValidationError &&
                   !Port.HasValidationError &&
                   !DataBase.HasValidationError &&
                   !User.HasValidationError &&
                   !Password.HasValidationError;
        }

        /// <summary>
        /// The new window becomes the application's main window before this one closes. Show is
        /// deferred to the Closed event, so it appears only after this window has actually closed.
        /// </summary>
        private void AddMainView_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = new MainWindow();
            Application.Current.MainWindow = mainWindow;
            Closed += (s, args) => mainWindow.Show();
            Close();
        }

        /// <summary>
        /// The result is read from the view model's DatabaseEventArgs rather than from eventArgs. A
        /// missing database only shows a message, while an exception here also shuts the
        /// application down.
        /// </summary>
        private void DatabaseInitializationCompletedHandler(object sender, DatabaseInitEventArgs eventArgs)
        {
            try
            {
                if (!_viewModel.MainViewModel.DatabaseEventArgs.IsDatabaseCreated)
                {
                    MessageBox.Show("O arquivo de configuração ou a base de dados não foi encontrado. Verifique as definições e tente novamente.", "Erro ao iniciar aplicação", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show($"Erro ao carregar a configuração: {e.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }
    }
}
