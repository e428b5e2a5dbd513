/*
 * Builds a stacked bar chart in code over the XAML chart. The constructor binds a series to the
 * view model's values by their argument and value member names, sets the title, and keeps the
 * legend only when the view model asks for it. RefreshData runs the chart's UpdateData on the
 * dispatcher thread when called from another thread.
 */
using DevExpress.Xpf.Charts;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Charts
{
    /// <summary>
    /// Interaction logic for XYDiagram2D.xaml
    /// </summary>
    [Description("XYDiagram2D")]
    public partial class XYDiagram2D : UserControl
    {
        private XYDiagram2DViewModel<SalesByFamily> _viewModel;
        private SalesByFamily _model;
        private ChartControl _myChart;
        private GenericWidget _widget;

        public ChartControl MyChart
        {
            get { return _myChart; }
            set { _myChart = value; }
        }

        public XYDiagram2D()
        {
            this.InitializeComponent();
            _model = new SalesByFamily();
            _viewModel = new XYDiagram2DViewModel<SalesByFamily>(_model);
            _myChart = this.myChart as ChartControl;

            // The argument and value member names are property names on the items of Values. The
            // chart reads each point through them, so they must match the item type.
            BarStackedSeries2D sales = new BarStackedSeries2D();
            sales.ArgumentDataMember = _viewModel.ArgDataMember;
            sales.ValueDataMember = _viewModel.ValueDataMember;
            sales.DataSource = _viewModel.Values;

            myChart.Diagram.Series.Add(sales);

            myChart.Background = null;
            myChart.BorderBrush = null;

            Title title = new Title();
            title.Content = Language.Translate(44056);
            title.HorizontalAlignment = HorizontalAlignment.Center;
            myChart.Titles.Add(title);
            myChart.AnimationMode = ChartAnimationMode.OnDataChanged;

            // A ShowLegend of true leaves whatever legend the XAML declares in place; false
            // removes it.
            if (_viewModel.ShowLegend == false)
                myChart.Legend = null;

            _myChart = myChart;
        }

        public void RefreshData()
        {
            // Invoke blocks the calling thread until UpdateData has finished on the control's
            // dispatcher thread.
            if (!this.Dispatcher.CheckAccess())
            {
                Action action = delegate { myChart.UpdateData(); };
                this.Dispatcher.Invoke(action);
            }
        }
    }
}
