/*
 * Turns the view model's IDataErrorInfo messages into DevExpress validation errors on this
 * control's editors, and runs the check again whenever an editor's value changes. The editor's
 * Name is the key passed to the indexer, so a message is found only under that name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.XtraEditors.DXErrorProvider;

namespace RalnoRa.GC.Views
{
    public partial class CardIAInvoiceImpoterEditView : ContentControl
    {
        public CardIAInvoiceImpoterEditView()
        {
            InitializeComponent();
        }

        void Validate(object sender, RoutedEventArgs e)
        {
            BaseEdit baseEdit = sender as BaseEdit;

            // If the sender is not a BaseEdit, or the DataContext does not implement
            // IDataErrorInfo, the editor's current error is left as it is.
            if (baseEdit != null)
            {
                IDataErrorInfo dataErrorInfo = DataContext as IDataErrorInfo;

                if (dataErrorInfo != null)
                {
                    string errorMessage = dataErrorInfo[baseEdit.Name] as string;

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        BaseEditHelper.SetValidationError(baseEdit, new BaseValidationError(errorMessage, new Exception(errorMessage), ErrorType.Critical));
                    }
                    else
                    {
                        BaseEditHelper.SetValidationError(baseEdit, null);
                    }
                }
            }
        }

        void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }
    }
}
