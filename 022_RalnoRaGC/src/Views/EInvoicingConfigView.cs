/*
 * Modal DevExpress window for editing e-invoicing settings through an EInvoicingConfigViewModel.
 * The constructor applies tool-window styling with an icon, binds the view model and sends key
 * presses to the application shortcut manager. The HTML and SMS layout buttons call EditLayout
 * with true and false. Save closes the window only when the view model reports success, and Cancel
 * closes it without saving.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Utils;

    /// <summary>
    /// Interaction logic for EInvoicingConfigView.xaml
    /// </summary>
    public partial class EInvoicingConfigView : DevExpress.Xpf.Core.DXWindow
    {
        private EInvoicingConfigViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="EInvoicingConfigView" /> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public EInvoicingConfigView(EInvoicingConfigViewModel viewModel)
        {
            // The tool-window style object is created for its effect on this window before
            // InitializeComponent and is not kept afterwards.
            new DXToolWindow(this, new DXToolWindowStyle() { IconPathType = UriKind.Absolute, IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/invoice-gear.png" });

            this.InitializeComponent();
            this._viewModel = viewModel;
            this.DataContext = this._viewModel;
            // PreviewKeyDown is a tunnelling event, so global shortcuts see keys before the
            // focused control handles them.
            this.PreviewKeyDown += new KeyEventHandler(App.ShortcutKeyManager.KeyDownShortcut);
        }

        private void OnButtonEditLayoutHTMLClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.EditLayout(true);
        }

        private void OnButtonEditLayoutSMSClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.EditLayout(false);
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            // When Save returns false the window stays open so the settings can be corrected.
            if (this._viewModel.Save())
            {
                this.Close();
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
