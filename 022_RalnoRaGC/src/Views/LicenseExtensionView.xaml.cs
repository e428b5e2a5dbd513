/*
 * Shows a licence extension dialog bound to its own view model, whose single button behaves in one
 * of two ways depending on ReturnCode. When a caller sets ReturnCode, the view model's
 * ExecutionCode is copied into this window's ExecutionCode for the caller to read after closing.
 * Otherwise the view model validates the response and executes it itself.
 */
using System;
using DevExpress.Xpf.Core;
using System.Windows;

using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for LicenseExtensionView.xaml
    /// </summary>
    public partial class LicenseExtensionView : DXWindow
    {
        private LicenseExtensionViewModel ViewModel;

        /// <summary>
        /// Must be set before the button is clicked, since it decides between handing the code back
        /// and executing it directly.
        /// </summary>
        public bool ReturnCode { get; set; }
        public long ExecutionCode { get; set; }

        public LicenseExtensionView()
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/license.png",
                IconPathType = UriKind.Absolute
            });


            InitializeComponent();
            this.ViewModel = new LicenseExtensionViewModel();
            this.DataContext = this.ViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.ReturnCode)
            {
                this.ExecutionCode = this.ViewModel.ExecutionCode;
                this.Close();
            }
            else
            {
                // The window closes after this call whatever its outcome.
                this.ViewModel.ValidateResponseAndExecute();
                this.Close();
            }

        }
    }
}
