/*
 * Lets the user edit a report widget's refresh interval as a whole number plus a time unit, and
 * stores it in the ReportWidgetConfig in milliseconds. The config constructor turns the stored
 * milliseconds into a count of the stored unit. The save handler reverses this and sets
 * DialogResult, so the caller should read ReportConfig only after a true result.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Interaction logic for ReportWidgetConfigView.xaml
    /// </summary>
    public partial class ReportWidgetConfigView : DevExpress.Xpf.Core.DXWindow
    {
        private ReportWidgetConfig _reportConfig;
        public ReportWidgetConfig ReportConfig
        {
            get { return _reportConfig; }
            set { _reportConfig = value; }
        }
        public ReportWidgetConfigView()
        {
            new DXToolWindow(this, new DXToolWindowStyle() 
            { 
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", 
                IconPathType = UriKind.Absolute 
            });         
            InitializeComponent();
            VerifySpyPlugin();
        }
        public ReportWidgetConfigView(ReportWidgetConfig config)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                IconPathType = UriKind.Absolute
            });         
            InitializeComponent();

            cbTimeConfig.ItemsSource = Enum.GetValues(typeof(TimeConfig)).Cast<TimeConfig>();
            // RefreshDivider holds the unit's number of seconds, so casting it back selects the
            // matching TimeConfig member.
            cbTimeConfig.SelectedItem = (TimeConfig)config.RefreshDivider;

            this._reportConfig = config;
            // Integer division turns milliseconds into units and truncates. For example, 300000 ms
            // with Minutos shows 300000 / 1000 / 60 = 5, and 90000 ms with Minutos shows 1.
            this.txRefresh.Text = (_reportConfig.RefreshRate / 1000 / (int)cbTimeConfig.SelectedItem).ToString();
            VerifySpyPlugin();
        }
        /// <summary>
        /// Reads the "Spy Enable" app setting from the executing assembly's configuration file. A
        /// missing key, or a value Convert.ToBoolean rejects, counts as false. A right-click calls
        /// SpyEvent.MouseDown on the main window's view model only when the setting is true and the
        /// plugin DLL exists under "plugins", relative to the current directory.
        /// </summary>
        private void VerifySpyPlugin()
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool enableSpy = false;

            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    enableSpy = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                enableSpy = false;
            }
            if (enableSpy && File.Exists("plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                this.MouseRightButtonDown += (s, e) =>
                {
                    ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                };
        }
        #region Events

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            int refresh = 30;
            // When the text is not an integer, TryParse sets refresh to 0, so the starting 30 is
            // lost and RefreshRate is saved as 0.
            int.TryParse(txRefresh.Text, out refresh);
            int timeDivider= (int)cbTimeConfig.SelectedItem;
            this._reportConfig.RefreshDivider = timeDivider;
            // Stored in milliseconds: 5 minutes is 5 * 1000 * 60 = 300000. The product is computed
            // as long and capped at int.MaxValue milliseconds.
            this._reportConfig.RefreshRate = (int)Math.Min((long)refresh * 1000 * timeDivider, int.MaxValue);
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without a DialogResult makes ShowDialog return false.
            this.Close();
        }

        #endregion

        /// <summary>
        /// Each value is the number of seconds in one unit. It is the divider on load and the
        /// multiplier on save, and Meses counts a month as 30 days.
        /// </summary>
        private enum TimeConfig
        {
            Segundos = 1,
            Minutos = 60,
            Horas = 60 * 60,
            Dias = 60 * 60 * 24,
            Semanas = 60 * 60 * 24 * 7,
            Meses = 60 * 60 * 24 * 30
        }
    }
}
