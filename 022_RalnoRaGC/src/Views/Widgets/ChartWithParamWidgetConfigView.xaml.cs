/*
 * Edits a ChartWithParamWidgetConfig: the refresh interval, its unit, the legend and value
 * display, and the saved values of the chart's report parameters. The config constructor first
 * copies the values in ParametersValues, keyed by parameter name, back into the parameter objects
 * of each group. It then builds the window and fills the refresh controls the same way the plain
 * chart dialog does. Button_Save_Click writes the settings into the same config object and
 * rebuilds ParametersValues from the current parameters before returning true.
 */
using RalnoRa.Entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;

namespace RalnoRa.GC.Views.Widgets
{
    public partial class ChartWithParamWidgetConfigView
    {
        /// <summary>
        /// Seconds per unit, the same table as the plain chart dialog; these values are what
        /// RefreshDivider stores.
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

        private ChartWithParamWidgetConfig _chartConfig;

        public ChartWithParamWidgetConfig ChartConfig { get => _chartConfig; set => _chartConfig = value; }
        /// <summary>
        /// Reads the groups straight from the config, so it needs _chartConfig set and Parameters
        /// to be a List&lt;ReportParameterGroup&gt;.
        /// </summary>
        public List<ReportParameterGroup> ParameterGroups { get => (List<ReportParameterGroup>)_chartConfig.Parameters; }

        public ChartWithParamWidgetConfigView()
        {
            InitializeComponent();
        }

        public ChartWithParamWidgetConfigView(ChartWithParamWidgetConfig config)
        {
            // The config is stored first because the restore step below reads it before
            // InitializeComponent runs.
            _chartConfig = config;

            #region SetSavedParamsValues

            var savedParameterValues = _chartConfig.ParametersValues;
            if (savedParameterValues != null)
            {
                // Restoring only happens when saved values exist and Parameters is a
                // List<ReportParameterGroup>; otherwise the parameters keep the values they
                // already hold.
                var parameterGroups = _chartConfig.Parameters as List<ReportParameterGroup>;
                if(parameterGroups != null)
                {
                    foreach(var group in parameterGroups)
                    {
                        foreach (var parameter in group.Parameters)
                        {
                            if(savedParameterValues.ContainsKey(parameter.Name))
                            {
                                // A failed cast or conversion is caught per parameter, so that
                                // parameter keeps its old value and the loop goes on with the
                                // rest.
                                try
                                {
                                    // Lookup parameters take the saved value as a string in
                                    // ParamValue, Date parameters get it unchanged with the true
                                    // flag, and all others get it converted to ParameterType, e.g.
                                    // a stored long 5 becomes the int 5 for an int parameter.
                                    if(parameter.ViewType == ReportParameter.ParameterViewType.Lookup)
                                    {
                                        parameter.ParamValue = (string)savedParameterValues[parameter.Name];
                                    }

                                    else if(parameter.ParameterType == typeof(Date))
                                    {
                                        parameter.SetParameterValue(savedParameterValues[parameter.Name], true);
                                    }

                                    else
                                    {
                                        parameter.SetParameterValue(Convert.ChangeType(savedParameterValues[parameter.Name], parameter.ParameterType), false);
                                    }
                                }
                                catch(Exception)
                                {

                                }
                            }
                        }
                    }
                }
            }
            #endregion

            new DXToolWindow(this,
                new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                    IconPathType = System.UriKind.Absolute
                });
            InitializeComponent();

            cbTimeConfig.ItemsSource = Enum.GetValues(typeof(TimeConfig)).Cast<TimeConfig>();
            cbTimeConfig.SelectedItem = (TimeConfig)config.RefreshDivider;
            // Same millisecond-to-unit integer division as the plain chart dialog, so a remainder
            // is dropped.
            txRefresh.Text = (_chartConfig.RefreshRate / 1000 / (int)cbTimeConfig.SelectedItem).ToString();
            ckValues.IsChecked = (_chartConfig.ShowValues);
            ckLegend.IsChecked = (_chartConfig.ShowLegend);
        }

        /// <summary>
        /// Same Spy Enable check as the plain chart dialog: with the setting true and the plugin
        /// file in the relative plugins folder, right clicks forward to the main window view
        /// model's SpyEvent.
        /// </summary>
        private void VerifySpyPlugin()
        {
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
            // Same millisecond conversion as the plain chart dialog, computed as long and capped at
            // int.MaxValue milliseconds.
            _chartConfig.RefreshRate = (int)Math.Min((long)refreshRate * 1000 * timeDivider, int.MaxValue);
            _chartConfig.ShowLegend = ckLegend.IsChecked.Value;
            _chartConfig.ShowValues = ckValues.IsChecked.Value;

            // A new dictionary replaces the old one, so a name saved earlier but no longer in any
            // group is dropped.
            _chartConfig.ParametersValues = new Dictionary<string, object>();
            foreach(var group in ParameterGroups)
            {
                foreach (var item in group.Parameters)
                {
                    if (!_chartConfig.ParametersValues.ContainsKey(item.Name))
                    {
                        // A parameter whose ToString is not empty is stored as the parameter
                        // object itself; otherwise a non-null ParamValue is stored, and a
                        // parameter with neither is left out.
                        if (item.ToString() != string.Empty)
                        {
                            _chartConfig.ParametersValues.Add(item.Name, item);
                        }
                        else if (item.ParamValue != null)
                        {
                            _chartConfig.ParametersValues.Add(item.Name, item.ParamValue);
                        }
                    }
                    else
                    {
                        // Names can repeat across groups; a later parameter with the same name
                        // replaces the earlier entry, but only when it has something to store by
                        // the same rule.
                        if (item.ToString() != string.Empty)
                        {
                            _chartConfig.ParametersValues[item.Name] = item;
                        }
                        else if (item.ParamValue != null)
                        {
                            _chartConfig.ParametersValues[item.Name] = item.ParamValue;
                        }
                    }
                }
            }

            // DialogResult true closes the dialog and tells the caller to read the updated config
            // and its parameter values.
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) => Close();
    }
}
