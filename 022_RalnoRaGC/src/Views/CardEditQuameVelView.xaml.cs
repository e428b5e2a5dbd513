/*
 * Shows view-model validation on the editors of this content control. Each editor's Name is the
 * key into the DataContext's IDataErrorInfo indexer. A non-empty message becomes a critical
 * validation error, and an empty one clears the error. A toggle button handler resets the button
 * to unchecked when a property changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Validation;

namespace RalnoRa.GC.Views
{
    public partial class CardEditQuameVelView : ContentControl
    {
        public CardEditQuameVelView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any sender that is not a ToggleButton is ignored; a ToggleButton is always forced back
        /// to unchecked.
        /// </summary>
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
                // A null or empty message removes the error, so a field that has become valid
                // loses the error it showed before.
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
    }
}
