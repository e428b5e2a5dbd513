/*
 * Lets the user edit a ChartWidgetConfig's refresh interval, its time unit, and whether the legend
 * and values are shown. The config constructor fills the controls from the config, turning the
 * millisecond RefreshRate into a count of the unit held in RefreshDivider. Button_Save_Click
 * converts that count back and writes every setting into the same config object, so the caller
 * reads the changes after the dialog returns true.
 */
using RalnoRa.Entities;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;

namespace RalnoRa.GC.Views.Widgets
{
    public partial class ChartWidgetConfigView
    {
        /// <summary>
        /// Each value is the number of seconds in one unit and is what RefreshDivider stores; Meses
        /// counts as 30 days (30 * 86400 = 2592000).
        /// </summary>
        private enum TimeConfig
        {
            Segundos = 1,
            Minutos = 60,
            Horas = 3600,
            Dias = 86400,
            Semanas = 604800,
            Meses = 2592000
        }

        private ChartWidgetConfig _chartConfig;

        public ChartWidgetConfig ChartConfig { get => _chartConfig; set => _chartConfig = value; }

        public ChartWidgetConfigView()
        {
            // The tool window wrapper is created before InitializeComponent and gives the window
            // its gear icon; the instance itself is not kept.
            new DXToolWindow(this,
                new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                    IconPathType = System.UriKind.Absolute
                });
            InitializeComponent();
            VerifySpyPlugin();
        }

        public ChartWidgetConfigView(ChartWidgetConfig config)
        {
            new DXToolWindow(this,
                new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                    IconPathType = System.UriKind.Absolute
                });
            InitializeComponent();

            // ItemsSource is filled before SelectedItem is set so the saved unit can be selected;
            // RefreshDivider should hold one of the TimeConfig values, because the selection is
            // cast back to int right after.
            cbTimeConfig.ItemsSource = Enum.GetValues(typeof(TimeConfig)).Cast<TimeConfig>();
            cbTimeConfig.SelectedItem = (TimeConfig)config.RefreshDivider;
            _chartConfig = config;
            // Integer division shows the rate in the chosen unit, e.g. 7200000 ms with Horas gives
            // 7200000 / 1000 / 3600 = 2; a remainder is dropped, so 90000 ms with Minutos shows 1.
            txRefresh.Text = (_chartConfig.RefreshRate / 1000 / (int)cbTimeConfig.SelectedItem).ToString();
            ckValues.IsChecked = (_chartConfig.ShowValues);
            ckLegend.IsChecked = (_chartConfig.ShowLegend);
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // Reads the Spy Enable app setting from the executing assembly's configuration file; a
            // missing key or a value Convert.ToBoolean cannot parse leaves the hook off.
            Configuration f_objConfiguration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool spyEnable = false;
            try
            {
                if ((f_objConfiguration.AppSettings.Settings.AllKeys.Contains("Spy Enable")))
                {
                    spyEnable = Convert.ToBoolean(f_objConfiguration.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch { spyEnable = false; }
            if (spyEnable)
            {
                // The plugin path is relative to the current directory; only with the setting true
                // and the file present does a right click forward to the main window view model's
                // SpyEvent.
                var path = "plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll";
                if (File.Exists(path))
                {
                    MouseRightButtonDown += (_, a) => { ((MainWindowViewModel)System.Windows.Application.Current.MainWindow.DataContext).SpyEvent.MouseDown(); };
                }
            }
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            int refreshRate = 30;
            int.TryParse(txRefresh.Text, out refreshRate);
            int timeDivider = (int)cbTimeConfig.SelectedItem;

            _chartConfig.RefreshDivider = timeDivider;
            // Seconds per unit times 1000 gives milliseconds, e.g. 2 Horas is 2 * 1000 * 3600 =
            // 7200000. The product is computed as long and capped at int.MaxValue milliseconds.
            _chartConfig.RefreshRate = (int)Math.Min((long)refreshRate * 1000 * timeDivider, int.MaxValue);
            _chartConfig.ShowLegend = ckLegend.IsChecked.Value;
            _chartConfig.ShowValues = ckValues.IsChecked.Value;

            // Setting DialogResult closes the dialog and makes ShowDialog return true, the
            // caller's signal that the config was changed in place.
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) => Close();
    }
}
