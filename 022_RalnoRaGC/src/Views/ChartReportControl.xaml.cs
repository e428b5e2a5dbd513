using DevExpress.Xpf.Charts;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.HtmlEngine;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Widgets;
using RalnoRa.Framework.Charts;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ChartReportControl.xaml
    /// </summary>
    public partial class ChartReportControl : UserControl
    {

        /// <summary>
        /// Holds the chart built by the static path. It stays null for dynamic charts, which render
        /// through uiChart instead.
        /// </summary>
        private DevExpress.Xpf.Charts.ChartControl cc;

        private bool _showLegend;

        /// <summary>
        /// Used by the static path only; a widget config replaces it with its own palette value.
        /// </summary>
        private PaletteName _chartPalette = PaletteName.NorthernLights;

        private bool _showValues = true;

        private ChartReportViewModel _viewModel;

        public ChartReportControl()
        {
            InitializeComponent();
            // ViewModel is still null at this point; the real DataContext is set later through the
            // ViewModel setter.
            DataContext = ViewModel;
        }

        public ChartControl ChartControl { get => cc; set => cc = value; }
        public bool ShowValues { get => _showValues; set => _showValues = value; }
        public bool ShowLegend { get => _showLegend; set => _showLegend = value; }
        public PaletteName ChartPalette { get => _chartPalette; set => _chartPalette = value; }
        public ChartReportViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }

        }

        /// <summary>
        /// Builds either the bound dynamic chart or a new static chart that replaces DPChart's
        /// content. With no config, the legend and value flags come from the report model and the
        /// palette stays as it is.
        /// </summary>
        public void BuildChart(ChartWidgetConfig config = null)
        {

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

            if (this.ViewModel.IsDynamicChart)
            {

                // Invoke runs synchronously on the UI thread, so BuildChart may be called from a
                // worker thread and still returns only after the chart is set.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    this.uiChart.DataSource = _viewModel.ChartDataSource;
                    this.uiChart.Series = _viewModel.ChartSeries;

                    this.uiChart.ChartSettings = this._viewModel.ChartSettings;

                }));
            }
            else
            {


                Application.Current.Dispatcher.Invoke((Action)(() =>
                {


                    List<MyChart.MySeries> mySeries = new List<MyChart.MySeries>();
                    MyChart.MyChartSetting myChartSettings = new MyChart.MyChartSetting();
                    myChartSettings.ShowLegend = ShowLegend;
                    // This value is overwritten a few lines below by the user's AnimateCharts
                    // preference.
                    myChartSettings.Animate = ViewModel.Model.Animated;
                    myChartSettings.Palette = _chartPalette;
                    List<MyChart.MyTitle> titles = new List<MyChart.MyTitle>();
                    titles.Add(new MyChart.MyTitle(ViewModel.Model.ChartName));
                    myChartSettings.Titles = titles;

                    myChartSettings.ShowSeriesLabel = ShowValues;
                    MyChart.MySeriesSettings mySeriesSettings = new MyChart.MySeriesSettings();
                    mySeriesSettings.PointView = ViewModel.Model.MyPointView;
                    DevExpress.Xpf.Charts.NumericOptions numOptions = new DevExpress.Xpf.Charts.NumericOptions();
                    numOptions.Format = ViewModel.Model.MyNumericFormat;
                    // The same NumericOptions instance is shared by values and arguments, so both
                    // axes use one number format.
                    mySeriesSettings.ValueNumOptions = numOptions; //Es necesario para mostrar valores de unidades
                    mySeriesSettings.ArgNumOptions = numOptions; //Es necesario para mostrar labels de los ejes X                    
                    myChartSettings.SeriesSettings = mySeriesSettings;
                    myChartSettings.Rotated = ViewModel.Model.Rotated;
                    myChartSettings.Animate = RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AnimateCharts;
                    try
                    {
                        foreach (Reports.Model.ChartSeries series in ViewModel.Model.Series)
                        {
                            if (series != null)
                            {
                                MyChart.MySeries serie = new MyChart.MySeries();
                                serie.SeriesType = this.ViewModel.Model.SeriesType;
                                // The cast throws if Values is not exactly a List<object>. The
                                // catch below then stops the loop, and only the series added so
                                // far are charted.
                                serie.DataSource = (List<object>)series.Values;
                                serie.ArgumentDataMember = series.ArgumentDataMember;
                                serie.ValueDataMember = series.ValueDataMember;
                                serie.DisplayName = series.DisplayName;
                                mySeries.Add(serie);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    // A new control is created on every build, and DPChart.Content is replaced, so
                    // the uiChart declared in XAML is no longer shown on this path.
                    cc = new MyChart.MyChartControl(this.ViewModel.Model.DiagramType, mySeries, myChartSettings);
                    cc.Background = null;
                    cc.BorderBrush = null;
                    cc.MouseUp += cc_MouseUp;
                    cc.MouseDoubleClick += Cc_MouseDoubleClick;
                    cc.Margin = new Thickness(0);
                    cc.BorderThickness = new Thickness(0);
                    cc.Padding = new Thickness(0);
                    this.DPChart.Content = cc;
                }));
            }
        }

        /// <summary>
        /// Unlike the other overload, in the dynamic path the config only overrides ShowLegend and
        /// ShowSeriesLegend, and the chart title comes from Model.Title.
        /// </summary>
        public void BuildChart(ChartWithParamWidgetConfig config)
        {
            if (this.ViewModel.IsDynamicChart)
            {

                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    this.uiChart.DataSource = _viewModel.ChartDataSource;
                    this.uiChart.Series = _viewModel.ChartSeries;
                    // This writes to the view model's shared settings object, so the changes
                    // remain for later builds that reuse it.
                    this._viewModel.ChartSettings.ChartTitle = ViewModel.Model.Title;
                    if (config != null)
                    {
                        this._viewModel.ChartSettings.ShowLegend = config.ShowLegend;
                        this._viewModel.ChartSettings.ShowSeriesLegend = config.ShowValues;
                    }
                    this.uiChart.ChartSettings = this._viewModel.ChartSettings;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {


                    List<MyChart.MySeries> mySeries = new List<MyChart.MySeries>();
                    MyChart.MyChartSetting myChartSettings = new MyChart.MyChartSetting();

                    // Here the flags are resolved inside the UI-thread call, whereas the other
                    // overload resolves them before dispatching.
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


                    myChartSettings.ShowLegend = ShowLegend;
                    myChartSettings.Animate = ViewModel.Model.Animated;
                    myChartSettings.Palette = _chartPalette;
                    List<MyChart.MyTitle> titles = new List<MyChart.MyTitle>();
                    titles.Add(new MyChart.MyTitle(ViewModel.Model.Title));
                    myChartSettings.Titles = titles;

                    myChartSettings.ShowSeriesLabel = ShowValues;
                    MyChart.MySeriesSettings mySeriesSettings = new MyChart.MySeriesSettings();
                    mySeriesSettings.PointView = ViewModel.Model.MyPointView;
                    DevExpress.Xpf.Charts.NumericOptions numOptions = new DevExpress.Xpf.Charts.NumericOptions();
                    numOptions.Format = ViewModel.Model.MyNumericFormat;
                    mySeriesSettings.ValueNumOptions = numOptions; //Es necesario para mostrar valores de unidades
                    mySeriesSettings.ArgNumOptions = numOptions; //Es necesario para mostrar labels de los ejes X                    
                    myChartSettings.SeriesSettings = mySeriesSettings;
                    myChartSettings.Rotated = ViewModel.Model.Rotated;
                    myChartSettings.Animate = RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AnimateCharts;
                    try
                    {


                        foreach (Reports.Model.ChartSeries series in ViewModel.Model.Series)
                        {
                            if (series != null)
                            {
                                MyChart.MySeries serie = new MyChart.MySeries();
                                serie.SeriesType = this.ViewModel.Model.SeriesType;
                                serie.DataSource = (List<object>)series.Values;
                                serie.ArgumentDataMember = series.ArgumentDataMember;
                                serie.ValueDataMember = series.ValueDataMember;
                                serie.DisplayName = series.DisplayName;
                                mySeries.Add(serie);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    cc = new MyChart.MyChartControl(this.ViewModel.Model.DiagramType, mySeries, myChartSettings);
                    cc.Background = null;
                    cc.BorderBrush = null;
                    cc.MouseUp += cc_MouseUp;
                    cc.MouseDoubleClick += Cc_MouseDoubleClick;
                    cc.Margin = new Thickness(0);
                    cc.BorderThickness = new Thickness(0);
                    cc.Padding = new Thickness(0);
                    this.DPChart.Content = cc;
                }));
            }
        }


        private void Cc_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            if (_viewModel.IsDrillDownChart)
            {
                ChartHitInfo hitInfo = cc.CalcHitInfo(e.GetPosition(cc));
                if (hitInfo != null)
                {
                    _ = hitInfo.SeriesPoint;
                }
            }
        }

        /// <summary>
        /// Does nothing for dynamic charts, since cc is only assigned by the static build path.
        /// </summary>
        public void Animate()
        {
            if (cc != null)
            {
                cc.Animate();
            }
        }
        /// <summary>
        /// Toggles the clicked slice: an exploded slice returns to 0, and any other slice moves out
        /// to 0.3, animated over 300 ms.
        /// </summary>
        private void cc_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ChartHitInfo hitInfo = cc.CalcHitInfo(e.GetPosition(cc));
            if (hitInfo == null || hitInfo.SeriesPoint == null)
                return;
            // Any distance above 0 counts as exploded, so a slice still in motion may toggle in
            // the other direction.
            double d = PieSeries.GetExplodedDistance(hitInfo.SeriesPoint);
            Storyboard st = new Storyboard();
            DoubleAnimation da = new DoubleAnimation();
            da.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            da.To = d > 0 ? 0 : 0.3;
            st.Children.Add(da);
            Storyboard.SetTarget(da, hitInfo.SeriesPoint);
            Storyboard.SetTargetProperty(da, new PropertyPath(PieSeries.ExplodedDistanceProperty));
            st.Begin();
        }
    }
}
