/*
 * Dialog that edits the reference service settings bound as its DataContext. The entity must be an
 * int or string exactly five characters long, and the sub-entity a number from 0 to 9999999. OK
 * sets DialogResult only when neither editor reports a validation error.
 */
using DevExpress.Xpf.Core;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica de interacción para MBReferenceServiceCustomizedConfigView.xaml
    /// </summary>
    public partial class MBReferenceServiceCustomizedConfigView : DXWindow
    {
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public MBReferenceServiceCustomizedConfigView(MBReferenceServiceCustomizedConfig config)
        {
            DXToolWindow DXTWindow = new DXToolWindow(this, new DXToolWindowStyle());

            // Set before InitializeComponent so bindings resolve against the settings as soon as
            // the XAML loads.
            DataContext = config.Settings;

            InitializeComponent();
        }

        private void EntityValidate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            if(e != null)
            {
                // Null or any type other than int or string is rejected before the length check.
                if(e.Value == null || (!(e.Value is int) && !(e.Value is string)))
                {
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(43601);
                    e.ErrorType = ErrorType.Critical;
                    e.IsValid = false;
                    e.Handled = true;
                }
                else if (e.Value.ToString().Length != 5)
                {
                    // Length counts characters of the text form: int 12345 passes, 1234 and
                    // "123456" fail.
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(43602);
                    e.ErrorType = ErrorType.Critical;
                    e.IsValid = false;
                    e.Handled = true;
                }
            }
        }

        private void SubEntityValidate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            if (e != null && e.Value != null)
            {
                // Empty text and text that does not parse as int pass; only int values outside 0
                // to 9999999 fail.
                if((e.Value is int && ((int)e.Value < 0 || (int)e.Value > 9999999))
                    || (e.Value is string && !string.IsNullOrEmpty(e.Value.ToString()) && (int.TryParse(e.Value.ToString(), out int value) && (value < 0 || value > 9999999))))
                {
                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(43604);
                    e.ErrorType = ErrorType.Critical;
                    e.IsValid = false;
                    e.Handled = true;
                }
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // With an error DialogResult stays unset and the window remains open.
            if(!uiEntity.HasValidationError && !uiSubEntity.HasValidationError) { DialogResult = true; }
        }
    }
}
