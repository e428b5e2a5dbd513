/*
 * Code-behind for an editing card that validates its editors against a view model implementing
 * IDataErrorInfo and resets toggle buttons when a bound property changes. When an error is found,
 * validation shows it both as the editor's tooltip and as a critical DevExpress validation error.
 * When there is no error, both are cleared.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Validation;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica interna para CardEditQeroView.xaml
    /// </summary>
    public partial class CardEditQeroView : ContentControl
    {
        public CardEditQeroView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raised by a dependency-property change set in XAML; it unchecks the sender only when the
        /// sender is a ToggleButton.
        /// </summary>
        private void ResetToggleValue(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if ((sender != null) && (sender is ToggleButton))
            {
                ((ToggleButton)sender).IsChecked = false;
            }
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the sender is a BaseEdit and the DataContext implements
            // IDataErrorInfo.
            if ((sender != null) && (sender is BaseEdit) && (this.DataContext != null) && (this.DataContext is IDataErrorInfo))
            {
                var _sender = (BaseEdit)sender;
                var _dcontext = (IDataErrorInfo)this.DataContext;

                // The editor's Name is used as the property name. For example, an editor named
                // "Email" shows whatever text the view model returns for "Email".
                string error = _dcontext[_sender.Name];
                if (!String.IsNullOrEmpty(error))
                {
                    _sender.SetToolTip(error);
                    BaseEditHelper.SetValidationError(_sender, new BaseValidationError(error, new Exception(error), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
                }
                else
                {
                    // Clearing the tooltip together with the error means a corrected value leaves
                    // no stale message behind.
                    _sender.SetToolTip(null);
                    BaseEditHelper.SetValidationError(_sender, null);
                }
            }
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }       
    }
}
