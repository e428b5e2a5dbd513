/*
 * A DevExpress window for managing a PDF signing certificate through a PDFSigningManagerViewModel
 * that it creates itself. OK sets DialogResult true only when Save returns true, Cancel sets it
 * false, and Remove calls DeleteCertificate. The path selector takes its text from an open-file
 * dialog. A right-click spy hook is attached when the executable's config enables "Spy Enable" and
 * the plugin file exists.
 */
using System;
using System.Linq;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;
using RalnoRa.GC.Core.ViewModel;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PdfSigningManagerView.xaml
    /// </summary>
    public partial class PdfSigningManagerView : DXWindow
    {
        PDFSigningManagerViewModel _viewModel;

        public PdfSigningManagerView()
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/certificate.png", IconPathType = UriKind.Absolute });
            InitializeComponent();

            // The view model is built here rather than passed in, so each window starts with a
            // fresh instance.
            _viewModel = new PDFSigningManagerViewModel();
            this.DataContext = _viewModel;
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // Reads "Spy Enable" from the executing assembly's .config; a missing key or an
            // unparsable value leaves the hook off.
            var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool valor = false;
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    valor = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                valor = false;
            }
            if (valor)
            {
                var path = Path.Combine("plugins", "RalnoRa.Localize.Custom.dll");
                // A relative path, checked against the current working directory.
                if (File.Exists(path))
                {
                    this.MouseRightButtonDown += (s, e) =>
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
                }
            }
        }

        private void uiOkBt_Click(object sender, RoutedEventArgs e)
        {
            // When Save does not return true, DialogResult stays unset and the window stays open.
            if (_viewModel.Save() == true)
            {
                this.DialogResult = true;
            }
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void uiRemoveBt_Click(object sender, RoutedEventArgs e)
        {
            // Removal goes straight to the view model; the dialog result is not changed.
            _viewModel.DeleteCertificate();
        }

        private void uiPathSelector_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            var of = new System.Windows.Forms.OpenFileDialog();
            // Compares the dialog result's name as text, so only "OK" fills the path; cancelling
            // leaves uiPathSelector.Text as it was.
            if (of.ShowDialog().ToString() == "OK")
            {
                uiPathSelector.Text = of.FileName;
            }
        }
    }
}
