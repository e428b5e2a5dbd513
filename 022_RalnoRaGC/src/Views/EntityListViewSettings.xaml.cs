/*
 * A settings dialog that takes an EntityListViewModel from the caller and makes it its
 * DataContext. The constructor builds the UI and then checks the configuration. When the "Spy
 * Enable" setting is on and the plugin file exists, right-clicks on the window go to the main
 * window's SpyEvent. OK and Cancel set DialogResult to true or false, which closes a modal window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using System.Configuration;
using System.Reflection;
using System.IO;


namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for EntityListViewSettings.xaml
    /// </summary>
    public partial class EntityListViewSettings : Window
    {
        private EntityListViewModel _viewModel;

        public EntityListViewSettings( EntityListViewModel viewModel )
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // Opens the .config file that belongs to the executing assembly's path.
            System.Configuration.Configuration currentConfiguration = ConfigurationManager.OpenExeConfiguration( Assembly.GetExecutingAssembly().Location );
            Boolean spyEnable = false;
            try {
                if ( currentConfiguration.AppSettings.Settings.AllKeys.Contains( "Spy Enable" ) ) {
                    // Convert.ToBoolean accepts only "true" or "false" in any case. Any other text
                    // throws, and the catch leaves the flag false.
                    spyEnable = Convert.ToBoolean( currentConfiguration.AppSettings.Settings[ "Spy Enable" ].Value );
                }
            }
            catch {
                spyEnable = false;
            }
            if ( spyEnable ) {
                // The path is relative, so it is resolved against the current working directory.
                if ( File.Exists( "plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll" ) ) {
                    this.MouseRightButtonDown += delegate {
                        ( ( MainWindowViewModel )Application.Current.MainWindow.DataContext ).SpyEvent.MouseDown();
                    };
                }
            }
        }

        private void btOk_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
        }

        private void btCancel_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = false;
        }
    }
}
