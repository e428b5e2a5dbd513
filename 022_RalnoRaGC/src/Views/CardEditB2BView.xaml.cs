/*
 * Code-behind for an editing card whose editors show validation errors taken from the bound view
 * model. The validation handler reads the error for each editor through IDataErrorInfo and sets or
 * clears the DevExpress validation error. A second handler stops the popup of a read-only popup
 * editor from opening.
 */
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica interna para CardEditB2BView.xaml
    /// </summary>
    public partial class CardEditB2BView : ContentControl
    {
        public CardEditB2BView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared by routed-event handlers and the value-changed handler; it returns without
        /// changes when the sender is not a BaseEdit or the DataContext does not implement
        /// IDataErrorInfo.
        /// </summary>
        private void Validate(object sender, RoutedEventArgs e)
        {
            BaseEdit baseEdit;
            string errorText;

            baseEdit = sender as BaseEdit;
            if (baseEdit == null)
            {
                return;
            }

            IDataErrorInfo dataErrorInfo = DataContext as IDataErrorInfo;
            if (dataErrorInfo == null)
            {
                return;
            }

            // The editor's Name is the key, so each validated editor's x:Name must match the
            // property name the view model checks.
            errorText = dataErrorInfo[baseEdit.Name];
            if (!String.IsNullOrEmpty(errorText))
            {
                DevExpress.Xpf.Editors.Helpers.BaseEditHelper.SetValidationError(baseEdit, new DevExpress.Xpf.Editors.Validation.BaseValidationError(errorText, new Exception(errorText), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
            }
            else
            {
                // Passing null removes an error left by an earlier check.
                DevExpress.Xpf.Editors.Helpers.BaseEditHelper.SetValidationError(baseEdit, null);
            }
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private void AccessTypePopupOpening(object sender, OpenPopupEventArgs e)
        {
            PopupBaseEdit popupBaseEdit;

            popupBaseEdit = sender as PopupBaseEdit;
            if (popupBaseEdit is null)
            {
                return;
            }

            // Cancelling the open keeps the dropdown shut, so a read-only editor's value cannot be
            // changed through it.
            if (popupBaseEdit.IsReadOnly)
            {
                e.Cancel = true;
            }
        }
    }
}
