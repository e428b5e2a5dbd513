/*
 * Builds a 3D area chart in code over the XAML chart, bound to the view model's values by their
 * argument and value member names. Rotation by the user is turned off, and the legend is kept only
 * when the view model asks for it. RefreshData runs the chart's UpdateData on the dispatcher
 * thread when called from another thread.
 */
using DevExpress.Xpf.Charts;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils.WaitingDialog;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Charts
{
    /// <summary>
    /// Interaction logic for XYDiagram3D.xaml
    /// </summary>
    [Description("XYDiagram3D")]
    public partial class XYDiagram3D : UserControl
    {
        private XYDiagram3DViewModel<SalesByHour> _viewModel;
        private SalesByHour _model;
        private ChartControl _myChart;
        private GenericWidget _widget;

        public ChartControl MyChart
        {
            get { return _myChart; }
            set { _myChart = value; }
        }

        public XYDiagram3D()
        {
            this.InitializeComponent();
            _model = new SalesByHour();
            _viewModel = new XYDiagram3DViewModel<SalesByHour>(_model);
            _myChart = this.myChart as ChartControl;

            AreaSeries3D sales = new AreaSeries3D();
            sales.ArgumentDataMember = _viewModel.ArgDataMember;
            sales.ValueDataMember = _viewModel.ValueDataMember;
            sales.DataSource = _viewModel.Values;

            // The next statement casts the diagram to Diagram3D, so the chart must hold a 3D
            // diagram or construction throws InvalidCastException. Setting RuntimeRotation to
            // false stops users from rotating it.
            myChart.Diagram.Series.Add(sales);

            ((Diagram3D)myChart.Diagram).RuntimeRotation = false;

            Title title = new Title();
            title.Content = Language.Translate(44063);
            title.HorizontalAlignment = HorizontalAlignment.Center;
            myChart.Titles.Add(title);
            myChart.Background = null;
            myChart.BorderBrush = null;
            // OnDataChanged animates the chart whenever its data changes, such as after
            // RefreshData.
            myChart.AnimationMode = ChartAnimationMode.OnDataChanged;

            if (_viewModel.ShowLegend == false)
                myChart.Legend = null;

            _myChart = myChart;
        }

        public void RefreshData()
        {
            Console.WriteLine("Refreshing Sales By Hour...");
            // Invoke blocks the calling thread until UpdateData has finished on the dispatcher
            // thread.
            if (!this.Dispatcher.CheckAccess())
            {
                Action action = delegate { myChart.UpdateData(); };
                this.Dispatcher.Invoke(action);
            }
        }
    }
}
