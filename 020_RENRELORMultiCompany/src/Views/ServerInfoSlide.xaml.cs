/*
 * Provides the database step of a company wizard, where the user picks MySQL or SQLite connection
 * settings and the terminal for the company. ServerInfoSlideObject carries the slide's key, the
 * shared CompanyViewModel and a field-validation callback, and CreateNew builds a ServerInfoSlide
 * bound to that same object. The slide does not validate fields itself: each check is forwarded
 * through ValidateFieldRequest to whoever set it, and the outcome is then read back from each
 * editor's HasValidationError. Leaving the slide is gated by CanNavigateNextSlide, which combines
 * those field errors with checks done by the view model.
 */
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using RENRELOR.MultiCompany.ViewModel;
using RalnoRa.Framework;
using RalnoRa.UI.Utils;


namespace RENRELOR.MultiCompany.Views
{
    /// <summary>
    /// Creates the server-info slide and holds the state it shares with the wizard.
    /// </summary>
    public class ServerInfoSlideObject : IWizardObject
    {
        /// <summary>
        /// Set once in the constructor and handed to every slide made by CreateNew, so those slides
        /// all read and write the same company data.
        /// </summary>
        private readonly CompanyViewModel _viewModel;

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }
        public CancellationTokenSource CancelToken { get; set; }
        /// <summary>
        /// Invoked with the editor as sender whenever the slide asks for a field to be validated;
        /// while it is null, no field validation runs.
        /// </summary>
        public EventHandler<RoutedEventArgs> ValidateFieldRequest { get; set; }
        public CompanyViewModel ViewModel { get { return _viewModel; } }

        public IWizardSlide CreateNew()
        {
            // Passes this object so the new slide reads its key, view model and validation
            // callback from it.
            return new ServerInfoSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ServerInfoSlide);
        }

        /// <summary>
        /// A null bar item gives an empty KeyId and a null BarItem.
        /// </summary>
        public ServerInfoSlideObject(WizardBarItem barItem, CompanyViewModel viewModel) : this(barItem == null ? "" : barItem.KeyId, viewModel)
        {
            BarItem = barItem;
        }

        public ServerInfoSlideObject(string keyId, CompanyViewModel viewModel)
        {
            KeyId = keyId;
            _viewModel = viewModel;
        }

        public void CancelAndDisposeToken()
        {
            // Only requests cancellation on the token; it is neither disposed nor cleared here.
            if (CancelToken != null)
            {
                CancelToken?.Cancel();
            }
        }
    }

    /// <summary>
    /// Interaction logic for ServerInfoSlide.xaml
    /// </summary>
    public partial class ServerInfoSlide : UserControl, IWizardSlide
    {
        ServerInfoSlideObject _obj;


        public ServerInfoSlide(ServerInfoSlideObject obj)
        {
            _obj = obj;
            InitializeComponent();

            // New companies start from default server settings, while existing ones keep the
            // values already loaded.
            if (_obj.ViewModel.IsNew)
            {
                _obj.ViewModel.LoadDefaultServeInfo();
            }

            // Reloads this slide's view model whenever the view model raises RequestReload.
            _obj.ViewModel.RequestReload += ReloadData;
        }

        #region IWizardSlide implementation 


        public string KeyId { get { return _obj.KeyId; } set { } }
        public ServerInfoSlideObject Obj { get { return _obj; } }
        public string NextButtonText { get { return null; } }
        public object Result { get { return _obj.ViewModel; } }
        public List<Button> ExtraButtons { get { return null; } }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public bool CanNavigateNextSlide()
        {
            // The MySQL path requires valid fields and a connection that has been tested; any
            // other path ends with the SQLite checks and the terminal-in-use check.
            bool isValid = false;

            if (_obj.ViewModel.IsMySqlSelected)
            {
                isValid = MySqlInputsValidate();

                // Valid MySQL fields are still refused until the connection has been tested.
                if (isValid && !_obj.ViewModel.IsSqlConnectinTested)
                {
                    MessageDispatcher.Show(
                        "É necessário testar a conexão antes de continuar.",
                        "Validação de Conexão", MessageButton.OK,
                        MessageImage.Warning);

                    return false;
                }

                return isValid;
            }

            if (_obj.ViewModel.IsSQLiteSelected)
            {
                Validate(DataBaseNameSQlLite, null);
                Validate(Terminal, null);

                // Compared case-insensitively, so "dados.DB" passes and "dados.sqlite" is refused.
                if (!_obj.ViewModel.Server.DataBaseName.EndsWith(".db", StringComparison.OrdinalIgnoreCase))
                {
                    MessageDispatcher.Show(
                        "O banco de dados deve ter a extensão .db",
                        "Aviso", MessageButton.OK,
                        MessageImage.Warning);

                    return false;
                }
            }

            // For SQLite this re-reads the field errors raised by the two Validate calls above,
            // and it is combined with the view model's own SQLite check.
            isValid = _obj.ViewModel.ValidateSqliteConfiguration() && !DataBaseNameSQlLite.HasValidationError && !Terminal.HasValidationError;

            // A terminal already used by another company blocks the step even when every field is
            // valid.
            if (_obj.ViewModel.IsTerminalInUse(_obj.ViewModel.Company))
            {
                MessageDispatcher.Dispatcher.Show(
                    "O terminal inserido já está em uso.",
                    "Aviso", MessageButton.OK,
                    MessageImage.Warning);
                return false;

            }
            return isValid;
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public void SlideLoaded()
        {
            // Validates on entry so that empty required fields show their errors straight away.
            Validate(DataBaseNameSQlLite, null);
            Validate(Terminal, null);
        }

        public void SlideUnLoaded()
        { }
        #endregion

        private void Validate(object sender, RoutedEventArgs e)
        {
            _obj.ValidateFieldRequest?.Invoke(sender, e);
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string str = e.Text;
            // The whole input chunk is rejected if any character is not a digit, so "123" gets
            // through while "1a" is blocked completely, and the field is validated as well.
            for (int i = 0; i < str.Length; i++)
            {
                if (!char.IsDigit(str[i]))
                {
                    Validate(sender, e);
                    e.Handled = true;
                    return;
                }
            }
        }

        private void ReloadData(object sender, EventArgs e)
        {
            // Marshals onto the UI thread, so Reload runs there whichever thread raised
            // RequestReload.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Obj.ViewModel.Reload();
            }));
        }

        private void ButtonOpenSQlLiteBD_Click(object sender, RoutedEventArgs e)
        {
            ButtonUpload_Click("Base de dados SQLite (*.db)|*.db", DataBaseNameSQlLite);
        }

        private void ButtonUpload_Click(string filter, TextButtonBox targetTextBox)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() == true)
            {
                targetTextBox.Text = openFileDialog.FileName;
                // Re-validates the SQLite database field after a file is picked.
                Validate(DataBaseNameSQlLite, null);
            }
        }

        private void TestarClick(object sender, RoutedEventArgs e)
        {
            // MySQL fields must pass before a test is attempted, while SQLite goes straight to the
            // test.
            if (_obj.ViewModel.IsMySqlSelected == true && !MySqlInputsValidate())
            {
                return;
            }

            _obj.ViewModel.TestDatabaseConnection();
        }

        private bool MySqlInputsValidate()
        {
            // Every field is validated before any result is read, so every field shows its own
            // error and the loop does not stop at the first one.
            Validate(ServerName, null);
            Validate(Port, null);
            Validate(DataBaseName, null);
            Validate(User, null);
            Validate(Password, null);
            Validate(Terminal, null);

            bool retInternalValidate = !ServerName.HasValidationError &&
                                    !Port.HasValidationError &&
                                    !DataBaseName.HasValidationError &&
                                    !User.HasValidationError &&
                                    !Password.HasValidationError &&
                                    !Terminal.HasValidationError;

            // The view model's MySQL configuration check runs on every call because it is the left
            // operand, and both it and the field checks must pass.
            return _obj.ViewModel.ValidateMySqliteConfiguration() && retInternalValidate;
        }
    }
}
