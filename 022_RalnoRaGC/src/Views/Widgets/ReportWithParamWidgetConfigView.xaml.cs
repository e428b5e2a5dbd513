/*
 * Lets the user edit a parameterized report widget's refresh interval and its parameter values.
 * The constructor first copies saved values from ParametersValues back into the parameter
 * definitions, matching them by name. It then builds the window and shows the interval as a count
 * of the stored unit. Saving rebuilds ParametersValues from the current parameters, stores the
 * interval in milliseconds and sets DialogResult, so the caller reads ReportConfig after a true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Interaction logic for ReportWithParamWidgetConfigView.xaml
    /// </summary>
    public partial class ReportWithParamWidgetConfigView : DevExpress.Xpf.Core.DXWindow
    {
        private ReportWithParamWidgetConfig _reportConfig;

        public ReportWithParamWidgetConfig ReportConfig
        {
            get { return _reportConfig; }
            set { _reportConfig = value; }
        }

        /// <summary>
        /// Casts Parameters directly to a list of groups. A null Parameters yields null, which the
        /// save handler checks for, while any other collection type throws InvalidCastException.
        /// </summary>
        public List<ReportParameterGroup> ParameterGroups
        { 
            get { return (List<ReportParameterGroup>)this._reportConfig.Parameters; }
        }

        public ReportWithParamWidgetConfigView(ReportWithParamWidgetConfig config)
        {
            this._reportConfig = config;
            // Saved values are applied before InitializeComponent, so the parameters already carry
            // them when the window's controls are created.
            Dictionary<string, object> dictionary = this._reportConfig.ParametersValues;
            if (dictionary != null)
            {
                // The as cast skips restoring values when Parameters is null or is not a List of
                // groups.
                List<ReportParameterGroup> reportParameterGroups = _reportConfig.Parameters as List<ReportParameterGroup>;
                if (reportParameterGroups != null)
                {
                    foreach (ReportParameterGroup reportParameterGroup in reportParameterGroups)
                    {
                        foreach (ReportParameter reportParameter in reportParameterGroup.Parameters)
                        {
                            if (dictionary.ContainsKey(reportParameter.Name))
                            {
                                try
                                {
                                    // Text parameters take the stored value as a string, Date
                                    // parameters take it cast to Date, and all others get the
                                    // stored object as is. Any exception, such as a stored value
                                    // of the wrong type, is swallowed, and that parameter keeps
                                    // its current value.
                                    if (reportParameter.ViewType == ReportParameter.ParameterViewType.Text)
                                        reportParameter.ParamValue = (string)dictionary[reportParameter.Name];
                                    else if (reportParameter.ParameterType == typeof(RalnoRa.Framework.Date))
                                        reportParameter.SetParameterValue((RalnoRa.Framework.Date)dictionary[reportParameter.Name], true);
                                    else
                                        reportParameter.SetParameterValue(dictionary[reportParameter.Name], true);
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                }
            }

            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                IconPathType = UriKind.Absolute
            });     
            InitializeComponent();

            cbTimeConfig.ItemsSource = Enum.GetValues(typeof(TimeConfig)).Cast<TimeConfig>();
            cbTimeConfig.SelectedItem = (TimeConfig)config.RefreshDivider;
            // Shows the interval in the selected unit with truncating integer division. For
            // example, 7200000 ms with Horas (3600) shows 2.
            this.txRefresh.Text = (_reportConfig.RefreshRate / 1000 / (int)cbTimeConfig.SelectedItem).ToString();
        }

        /// <summary>
        /// Adds a right-click hook to the main window's SpyEvent only when the "Spy Enable" app
        /// setting parses as true and the plugin DLL exists under "plugins". A setting that cannot
        /// be read counts as false.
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
            // A non-integer text makes TryParse set refresh to 0; it does not keep 30.
            int.TryParse(txRefresh.Text, out refresh);
            int timeDivider = (int)cbTimeConfig.SelectedItem;
            this._reportConfig.RefreshDivider = timeDivider;
            // Computed as long and capped at int.MaxValue milliseconds. For example, 2 with Horas
            // gives 2 * 1000 * 3600 = 7200000.
            this._reportConfig.RefreshRate = (int)Math.Min((long)refresh * 1000 * timeDivider, int.MaxValue);

            // Starts from an empty dictionary, so names that no longer appear in the groups drop
            // out of the saved values.
            this._reportConfig.ParametersValues = new Dictionary<string, object>();
            if (ParameterGroups != null)
            {
                foreach (var paramGroup in ParameterGroups)
                    foreach (var param in paramGroup.Parameters)
                        if (param.Name != null && param.Name != string.Empty)
                            if (!this._reportConfig.ParametersValues.ContainsKey(param.Name))
                            {
                                // A parameter whose ToString is non-empty is stored as the
                                // parameter object itself. Otherwise its ParamValue is stored if
                                // it is not null, and nothing is stored when both are empty.
                                if (param.ToString() != string.Empty)
                                    this._reportConfig.ParametersValues.Add(param.Name, param);
                                else if (param.ParamValue != null)
                                    this._reportConfig.ParametersValues.Add(param.Name, param.ParamValue);
                            }
                            else
                            {
                                // For a repeated name, a later parameter overwrites the earlier
                                // entry only if it has something to store. If a second "X" has an
                                // empty ToString and a null ParamValue, the first "X" entry stays.
                                if (param.ToString() != string.Empty)
                                    this._reportConfig.ParametersValues[param.Name] = param;
                                else if (param.ParamValue != null)
                                    this._reportConfig.ParametersValues[param.Name] = param.ParamValue;
                            }
            }

            // Closes the window with ShowDialog returning true.
            this.DialogResult = true;
        }
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        /// <summary>
        /// Seconds per unit: the divider when loading and the multiplier when saving. A month
        /// counts as 30 days.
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
