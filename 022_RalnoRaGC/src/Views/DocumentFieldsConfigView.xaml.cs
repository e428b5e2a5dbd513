/*
 * Lets the user choose which document columns are visible, working on a column-chooser view model
 * passed in by the caller and shown through the ColumnSettings control. When the window is shown
 * modally, the caller reads VisibleFields after it closes. An optional right-click hook is set up
 * once, at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Logica di interazione per DocumentFieldsConfigView.xaml
    /// </summary>
    public partial class DocumentFieldsConfigView : DXWindow
    {
        private readonly ColumnChooserViewModel _columnChooserViewModel;
        /// <summary>
        /// Stays null unless the confirming button closed the window.
        /// </summary>
        public List<Framework.Column> VisibleFields { get; set; }

        public DocumentFieldsConfigView(ColumnChooserViewModel columnChooserViewModel)
        {
            _columnChooserViewModel = columnChooserViewModel;
            InitializeComponent();

            ColumnSettings.ViewModel = _columnChooserViewModel;
            VerifySpyPlugin();
        }

        /// <summary>
        /// Reads "Spy Enable" from the .config file that sits beside the executing assembly. A
        /// missing key or a value Convert.ToBoolean rejects leaves it off. The right-click handler
        /// is attached only when the setting is true and the plugin file exists relative to the
        /// current working directory.
        /// </summary>
        private void VerifySpyPlugin()
        {
            var configFile = Assembly.GetExecutingAssembly().Location;
            var cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(configFile);
            var enableSpy = false;
            try
            {
                if (cfg.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    enableSpy = Convert.ToBoolean(cfg.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                enableSpy = false;
            }

            string pluginPath1 = "plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll";

            if (enableSpy)
            {
                if (File.Exists(pluginPath1))
                    this.MouseRightButtonDown += (a, b) =>
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a new list of the columns, so later additions or removals in the view
            // model's collection do not change the result.
            VisibleFields = _columnChooserViewModel.VisibleColumns.ToList();
            DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            _columnChooserViewModel.SetDefault();
        }
    }
}
