/*
 * Shows a settings dialog bound to a ReportViewModel that closes with true on OK and false on
 * Cancel. It can also route right clicks to the main window's spy event.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class ReportViewSettings : Window
    {
        private ReportViewModel _viewModel;

        public ReportViewSettings(ReportViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // Reads the config file of the executing assembly. A missing key, or a value that
            // Convert.ToBoolean rejects, leaves the flag false.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

            bool spyEnable = false;
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    spyEnable = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
            }
            catch { spyEnable = false; }

            if (spyEnable)
            {
                // The relative path resolves against the current working directory, so the plugin
                // check depends on where the process was started.
                string pluginsPath = "plugins" + System.IO.Path.DirectorySeparatorChar;
                if (File.Exists(pluginsPath + "RalnoRa.Localize.Custom.dll"))
                {
                    // The main window's DataContext must be a MainWindowViewModel, or this cast
                    // throws on each right click.
                    this.MouseRightButtonDown += delegate(object sender, System.Windows.Input.MouseButtonEventArgs e)
                    {
                        ((MainWindowViewModel)System.Windows.Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
                }
            }
        }
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
