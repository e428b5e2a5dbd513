/*
 * Dialog for editing a document print configuration, bound to the TerminalViewModel it is given.
 * Enter moves focus to the next control, and on the apply button it accepts the dialog only if the
 * view model's CanAddDocPrintConf check passes. Escape and the exit button cancel it, and the
 * instances editor refuses values that are not positive whole numbers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using System.Windows.Media.Animation;
using Emgu.CV;
using Emgu.CV.Structure;
using RalnoRa.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.PdfViewer;
using RalnoRa.License;
using Newtonsoft.Json;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Printing;
using System.Drawing.Printing;
using System.Windows.Ink;
using DevExpress.Xpf.Core;
using System.Diagnostics.Eventing.Reader;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DocPrintConfigView.xaml
    /// </summary>
    public partial class DocPrintConfigView : DXWindow
    {
        TerminalViewModel _viewModel;
        public DocPrintConfigView(TerminalViewModel viewModel)
        {
            // Gives the window the print-setup icon before its XAML content is built.
            DXToolWindow toolWindow = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/print_setup.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();

            _viewModel = viewModel;

            DataContext = _viewModel;
            CBDoc.Focus();
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Taken before FocusNext, so the apply check below looks at the control that had
                // focus when Enter was pressed.
                var element = Keyboard.FocusedElement as UIElement;
                Utils.Utils.FocusNext();

                if (element is ImageButton && ((ImageButton)element).Name == "btApply")
                {
                    // Setting DialogResult closes a window shown modally, so a failed check leaves
                    // the dialog open.
                    if (_viewModel.CanAddDocPrintConf())
                    {
                        DialogResult = true;
                    }
                }

                // Marks Enter as handled so no other control also handles it.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }

        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.CanAddDocPrintConf())
            {
                DialogResult = true;
            }
        }

        private void InstancesMinValue(object sender, EditValueChangingEventArgs e)
        {
            // The check applies only when the old value is not a string. For example, null, 0 or
            // -3 cancel the edit, while 2 is accepted.
            if (!(e.OldValue is string))
            {
                if (e.NewValue == null || !(e.NewValue is int) || (int)e.NewValue <= 0)
                {
                    e.IsCancel = true;
                    e.Handled = true;
                }
            }
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
