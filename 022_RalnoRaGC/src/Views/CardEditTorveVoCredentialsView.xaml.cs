/*
 * Code-behind for a credentials editing card. Editors are validated against the view model's
 * IDataErrorInfo, toggle buttons are unchecked when a bound property changes, and terminal
 * dropdowns are blocked while their editor is read-only. Each validation pass either sets a
 * critical DevExpress validation error or removes it, depending on whether the view model returns
 * text for the editor's name.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Validation;
using RalnoRa.GC.Utils;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica interna para CardEditTorveVoCredentialsView.xaml
    /// </summary>
    public partial class CardEditTorveVoCredentialsView : ContentControl
    {
        public CardEditTorveVoCredentialsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only a ToggleButton sender is unchecked; any other sender is ignored.
        /// </summary>
        private void ResetToggleValue(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if ((sender != null) && (sender is ToggleButton))
            {
                ((ToggleButton)sender).IsChecked = false;
            }
        }

        /// <summary>
        /// Guards skip editors that are not BaseEdit and data contexts that do not implement
        /// IDataErrorInfo.
        /// </summary>
        private void Validate(object sender, RoutedEventArgs e)
        {
            if ((sender != null) && (sender is BaseEdit) && (this.DataContext != null) && (this.DataContext is IDataErrorInfo))
            {
                var _sender = (BaseEdit)sender;
                var _dcontext = (IDataErrorInfo)this.DataContext;

                // The lookup key is the editor's Name, so renaming an editor in XAML changes which
                // view-model property is checked.
                string error = _dcontext[_sender.Name];
                if (!String.IsNullOrEmpty(error))
                {
                    BaseEditHelper.SetValidationError(_sender, new BaseValidationError(error, new Exception(error), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
                }
                else
                {
                    // A null or empty error string clears any error set on an earlier pass.
                    BaseEditHelper.SetValidationError(_sender, null);
                }
            }
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Runs the same check on every edit-value change, so errors update as the user types
            // or selects.
            Validate(sender, e);
        }

        private void TerminalPopupOpening(object sender, OpenPopupEventArgs e)
        {
            // The popup is cancelled only for a PopupBaseEdit whose IsReadOnly is true; editable
            // editors open normally.
            if ((sender != null) && (sender is PopupBaseEdit) && ((PopupBaseEdit)sender).IsReadOnly == true)
            {
                e.Cancel = true;
            }
        }
    }
}
