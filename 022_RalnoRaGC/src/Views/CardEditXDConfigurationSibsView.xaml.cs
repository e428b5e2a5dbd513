/*
 * Code-behind for a settings card that does three things: it validates its DevExpress editors
 * against the DataContext's IDataErrorInfo, unchecks toggle buttons when a property changes, and
 * copies the webhook endpoint text. The copy handler reads the EndPointWebhook text box into a
 * field. When that text is non-empty, it puts the text on the clipboard and reports this through
 * the settings wizard's message display as information.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Validation;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class CardEditXDConfigurationSibsView : ContentControl
    {
        /// <summary>
        /// Holds the endpoint text from the last copy click. It starts empty and is overwritten on
        /// every click, even when the new text is empty.
        /// </summary>
        private string _webhookUserId = string.Empty;

        public CardEditXDConfigurationSibsView()
        {
            InitializeComponent();
        }

        private void ResetToggleValue(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ToggleButton)
            {
                ((ToggleButton)sender).IsChecked = false;
            }
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is BaseEdit && this.DataContext != null && this.DataContext is System.ComponentModel.IDataErrorInfo)
            {
                BaseEdit sender_ = (BaseEdit)sender;
                string errorMessage = ((System.ComponentModel.IDataErrorInfo)this.DataContext)[sender_.Name];
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    BaseEditHelper.SetValidationError(sender_, new BaseValidationError(errorMessage, new Exception(errorMessage), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
                }
                else
                {
                    BaseEditHelper.SetValidationError(sender_, null);
                }
            }
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private void savecopiar_Click(object sender, RoutedEventArgs e)
        {
            _webhookUserId = EndPointWebhook.Text;

            // An empty endpoint copies nothing and shows no message, so the clipboard keeps
            // whatever it held before.
            if (!string.IsNullOrEmpty(_webhookUserId))
            {
                Clipboard.SetText(_webhookUserId);

                Wizard.Slides.XDSIBSSettingsWizardObject.ShowErrorMessage(RalnoRa.Framework.ViewMessageImage.Information, Language.Translate(32284), "Valor do EndPoint copiado para a área de transferência.");
            }
        }
    }
}
