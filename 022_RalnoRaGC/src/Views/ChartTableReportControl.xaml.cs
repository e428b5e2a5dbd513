/*
 * A user control that hosts a chart in the DPChart element, built from the report model held by
 * ViewModel. BuildChart takes the legend, label and palette options from an optional widget config
 * or else from the model, turns each model series into a MySeries, and swaps in a new
 * MyChartControl. The mouse handlers on that chart animate a pie slice's exploded distance on
 * click. ViewModel and its Model must be set before BuildChart is called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Charts.Native;
using DevExpress.Xpf.Charts;
using MyChart;
using RalnoRa.Framework;
using RalnoRa.Framework.Charts;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Widgets;
using ChartSeries = RalnoRa.GC.Reports.Model.ChartSeries;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    public partial class ChartTableReportControl : UserControl
    {
        /// <summary>
        /// Null until BuildChart runs; each call replaces it with a new chart control.
        /// </summary>
        private ChartControl cc;

        #region properties

        public ChartControl ChartControl
        {
            get { return cc; }
            set { cc = value; }
        }

        public bool ShowValues { get; set; } = true;
        private bool _showLegend = false;

        public bool ShowLegend { get { return _showLegend; } set { _showLegend = value; } }

        #region Palette

        /// <summary>
        /// Changed only when BuildChart receives a config; otherwise the last value is kept.
        /// </summary>
        private PaletteName _chartPalette = PaletteName.NorthernLights;

        public PaletteName ChartPalette
        {
            get { return _chartPalette; }
            set { _chartPalette = value; }
        }

        #endregion

        public ChartTableReportViewModel ViewModel { get; set; }

        #endregion

        #region Constructors

        public ChartTableReportControl()
        {
            this.InitializeComponent();
        }

        #endregion

        /// <summary>
        ///   Build the chart.
        /// </summary>
        /// <param name="config">Use the config to create the chart if it is not null.</param>
        public void BuildChart(ChartWidgetConfig config = null)
        {
            // With no config, the palette keeps its current value and only the legend and label
            // flags come from the model.
            if (config != null)
            {
                ShowLegend = config.ShowLegend;
                ShowValues = config.ShowValues;
                ChartPalette = (PaletteName)config.ChartPalette;
            }
            else
            {
                ShowLegend = ViewModel.Model.ShowLegend;
                ShowValues = ViewModel.Model.ShowSeriesLabel;
            }

            var mySeries = new List<MySeries>();
            var myChartSettings = new MyChartSetting();
            myChartSettings.ShowLegend = ShowLegend;
            myChartSettings.Animate = ViewModel.Model.Animated;
            myChartSettings.Palette = _chartPalette;

            // Invoke runs the block synchronously on the UI thread, so BuildChart may be called
            // from a worker thread and still returns only after the chart is in place.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                List<MyTitle> Titles = new List<MyTitle>()
                {
                    new MyTitle(ViewModel.Model.ChartName)
                };
                myChartSettings.Titles = Titles;
                myChartSettings.ShowSeriesLabel = ShowValues;

                var mySeriesSettings = new MySeriesSettings();
                mySeriesSettings.PointView = ViewModel.Model.MyPointView;
                // One options object serves both values and arguments, so both use the model's
                // numeric format.
                var myNumericOptions = new NumericOptions();
                myNumericOptions.Format = ViewModel.Model.MyNumericFormat;
                mySeriesSettings.ValueNumOptions = myNumericOptions;
                mySeriesSettings.ArgNumOptions = myNumericOptions;
                myChartSettings.SeriesSettings = mySeriesSettings;
                myChartSettings.Rotated = ViewModel.Model.Rotated;
                // The current user's preference decides animation, replacing the model value set
                // above.
                myChartSettings.Animate =
                    SystemSettings.CurrentUser.Preferences.AnimateCharts;
                // If reading the series throws, the message goes to the console and the chart is
                // still built from the series added so far.
                try
                {
                    foreach (ChartSeries series in ViewModel.Model.Series)
                    {
                        // Null entries are skipped, so a model with only null series gives a chart
                        // with no series.
                        if (series != null)
                        {
                            var myseries = new MySeries();
                            // Every series takes the model's single series type.
                            myseries.SeriesType = ViewModel.Model.SeriesType;
                            myseries.DataSource = series.Values;
                            myseries.ArgumentDataMember = series.ArgumentDataMember;
                            myseries.ValueDataMember = series.ValueDataMember;
                            myseries.DisplayName = series.DisplayName;
                            mySeries.Add(myseries);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                // Each build creates a fresh control and attaches the mouse handlers to it before
                // it replaces the shown content.
                cc = new MyChartControl(ViewModel.Model.DiagramType, mySeries, myChartSettings);
                cc.Background = null;
                cc.BorderBrush = null;
                cc.Margin = new Thickness(0);
                cc.BorderThickness = new Thickness(0);
                cc.Padding = new Thickness(0);
                cc.MouseUp += cc_MouseUp;
                cc.MouseDown += cc_MouseDown;
                DPChart.Content = cc;

            }));
        }

        public void Animate()
        {
            // Does nothing before the first BuildChart.
            if (cc != null) { cc.Animate(); }
        }

        #region myregion

        /// <summary>
        /// Records the press time and, when the press lands on a series point, the start position
        /// and the rotate flag.
        /// </summary>
        private void cc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownTime = DateTime.Now;
            Point pnt = e.GetPosition(cc);
            ChartHitInfo hi = cc.CalcHitInfo(pnt);
            if (hi != null && hi.SeriesPoint != null)
            {
                rotate = true;
                startPosition = pnt;
            }
        }

        DateTime mouseDownTime;
        Point startPosition;
        bool rotate = false;

        /// <summary>
        /// Toggles the clicked slice: a slice at distance 0 animates out to 0.3, and one at 0.3
        /// (any value above 0) animates back to 0, over 300 ms.
        /// </summary>
        private void cc_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Point pnt = e.GetPosition(cc);
            ChartHitInfo hi = cc.CalcHitInfo(pnt);
            // A release that is not over a series point is ignored.
            if (hi == null || hi.SeriesPoint == null) return;
            double val = PieSeries.GetExplodedDistance(hi.SeriesPoint);

            Storyboard storyboard = new Storyboard();
            DoubleAnimation anim = new DoubleAnimation();

            anim.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
            anim.To = val > 0 ? 0.0 : 0.3;
            storyboard.Children.Add(anim);

            // The animation drives the attached PieSeries exploded-distance property on the hit
            // point itself.
            Storyboard.SetTarget(anim, hi.SeriesPoint);
            Storyboard.SetTargetProperty(anim, new PropertyPath(PieSeries.ExplodedDistanceProperty));
            storyboard.Begin();
        }

        #endregion
    }
}
