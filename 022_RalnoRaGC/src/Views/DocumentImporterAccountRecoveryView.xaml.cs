namespace RalnoRa.GC.Views;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.UI.Utils;

/// <summary>
/// DocumentImporterAccountRecoveryView.xaml extended class.
/// </summary>
public partial class DocumentImporterAccountRecoveryView : DXWindow
{
    private readonly IADocumentImporterAccountRecoveryViewModel _viewModel;

    /// <summary>
    /// Constructor of DocumentImporterAccountRecoveryView.xaml
    /// </summary>
    /// <param name="viewModel">the parameter view model of <see cref="IADocumentImporterAccountRecoveryViewModel"/></param>
    public DocumentImporterAccountRecoveryView(IADocumentImporterAccountRecoveryViewModel viewModel)
    {
        // The tool-window style is attached before InitializeComponent, as in the settings window.
        _ = new DXToolWindow(this, new DXToolWindowStyle());
        InitializeComponent();
        _viewModel = viewModel;

        /* Prepare to user to 'forgot password' form */
        _viewModel.IADocumentImporter.IsPasswordRecoveryGroupVisible = false;
        // The dialog always opens on the forgot-password step, whatever state the shared importer
        // view model had before.
        _viewModel.IADocumentImporter.IsForgotPasswordGroupVisible = true;
        _viewModel.IADocumentImporter.IsRegistration = false;
        DataContext = _viewModel;
    }

    /// <summary>
    /// Get view model
    /// </summary>
    public IADocumentImporterAccountRecoveryViewModel ViewModel => _viewModel;

    /// <summary>
    /// Validates the field when its value changes.
    /// </summary>
    /// <param name="sender">The sender from component.</param>
    /// <param name="e">The <see cref="EventArgs"/> e</param>
    private void ValidateValueChanged(object sender, EditValueChangedEventArgs e) => Validate(sender, e);

    /// <summary>
    /// Validates the field against the view model error information.
    /// </summary>
    /// <param name="sender">The sender from component.</param>
    /// <param name="e">The editor parameter event args.</param>
    private void Validate(object sender, RoutedEventArgs e)
    {
        BaseEdit element = (BaseEdit)sender;
        // The error text is looked up by the editor's x:Name, so each editor name must match a
        // property key of the connection view model. A null or empty result clears the error.
        string errorMessage = ((IDataErrorInfo)_viewModel.SmartConnectionsViewModel)[element.Name];
        ValidateFieldRequest(element, errorMessage);
    }

    /// <summary>
    /// Verify if the editor control has <see cref="BaseValidationError"/> and display error provider.
    /// </summary>
    /// <param name="editor">The editor control, <see cref="BaseEdit"/>.</param>
    /// <param name="errorMessage">The error message of control, <see cref="BaseEdit"/>.</param>
    private void ValidateFieldRequest(BaseEdit editor, string errorMessage)
    {
        // Set the details of control and editor
        if (!string.IsNullOrEmpty(errorMessage))
        {
            editor.ToolTip = errorMessage;
            // An error is marked Critical so that HasValidationError reports true for the checks
            // that follow.
            BaseEditHelper.SetValidationError(editor, new BaseValidationError(errorMessage, new Exception(errorMessage), ErrorType.Critical));
        }
        else
        {
            editor.ToolTip = null;
            BaseEditHelper.SetValidationError(editor, null);
        }

        // This runs after the error is set, so the password hint sees the editor's current
        // HasValidationError.
        ValidatePasswordFormFields(editor);
    }

    /// <summary>
    /// Validate fields from the recover password.
    /// </summary>
    /// <returns>Returns if fields fulfill validation.</returns>
    private bool ValidationRecoveryFields()
    {
        // Every field is validated before the result is combined, so all errors are shown at once
        // rather than stopping at the first.
        Validate(EmailVerificationCode, null);
        Validate(NewPassword, null);
        Validate(ConfirmedPassword, null);

        return !EmailVerificationCode.HasValidationError
            && !NewPassword.HasValidationError
            && !ConfirmedPassword.HasValidationError;
    }

    private bool ValidationForgotEmailFields()
    {
        Validate(RecoverEmail, null);

        return !RecoverEmail.HasValidationError;
    }

    /// <summary>
    /// Cancel the recovery process.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The routed event, <see cref="RoutedEventArgs"/>.</param>
    private void CancelClick(object sender, RoutedEventArgs e)
    {
        _viewModel.IADocumentImporter.DisableAccountRecoveryGroups();
        Close();
    }

    /// <summary>
    /// Click event from forgot section.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The routed event, <see cref="RoutedEventArgs"/>.</param>
    public void ConfirmClick(object sender, RoutedEventArgs e)
    {
        // Validation runs only while the forgot step is visible, so a second click after switching
        // steps does nothing.
        if (_viewModel.IADocumentImporter.IsForgotPasswordGroupVisible && ValidationForgotEmailFields())
        {
            var result = _viewModel.ForgotPassword();
            // Only status codes 200 and 400 move the dialog to the recovery step; any other code
            // leaves the dialog unchanged and shows no message.
            if (result == 200 || result == 400)
            {
                // Swapping the buttons routes the next click to SaveClick instead of ConfirmClick.
                Height = 246;
                SaveConfirm.Visibility = Visibility.Hidden;
                Savebtn.Visibility = Visibility.Visible;
                _viewModel.ShowMessageForStatusCode(result, _viewModel.IADocumentImporter.Email);
            }
        }
    }

    /// <summary>
    /// Click event from recovery section.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The routed event, <see cref="RoutedEventArgs"/>.</param>
    public void SaveClick(object sender, RoutedEventArgs e)
    {
        if (_viewModel.IADocumentImporter.IsPasswordRecoveryGroupVisible && ValidationRecoveryFields())
        {
            // The window stays open when recovery fails, so the user can correct the fields and
            // try again.
            if (_viewModel.IsAccountRecoverd())
            {
                _viewModel.IADocumentImporter.DisableAccountRecoveryGroups();
                Close();
            }
        }
    }

    /// <summary>
    /// Validate fields from password form.
    /// </summary>
    /// <param name="sender">The sender from password form.</param>
    private void ValidatePasswordFormFields(object sender)
    {
        if (sender is BaseEdit element)
        {
            // The hint stays in its current state until at least one password field holds text, so
            // an untouched form shows no password error.
            if (string.IsNullOrEmpty(_viewModel.IADocumentImporter.NewPassword) && string.IsNullOrEmpty(_viewModel.IADocumentImporter.ConfirmedPassword))
            {
                // If not field was filled, the error provider is hide.
                return;
            }

            if (element.Name == nameof(NewPassword))
            {
                // The view model decides whether the hint is shown; both password fields drive the
                // same label.
                var visible = _viewModel.IADocumentImporter.DisplayErrorProvider(element.Name, NewPassword.HasValidationError);
                PasswordProvider.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (element.Name == nameof(ConfirmedPassword))
            {
                var visible = _viewModel.IADocumentImporter.DisplayErrorProvider(element.Name, ConfirmedPassword.HasValidationError);
                PasswordProvider.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
