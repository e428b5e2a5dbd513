/*
 * Builds a pie chart in code on top of the chart declared in the XAML. The constructor creates a
 * model and a view model, binds a pie series to the view model's values through their argument and
 * value member names, and then sets up labels, the title and the legend. RefreshData lets code on
 * another thread ask the chart to re-read its data source.
 */
using DevExpress.Xpf.Charts;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Charts
{
    /// <summary>
    /// Interaction logic for SimpleDiagram2D.xaml
    /// </summary>
    [Description("SimpleDiagram2D")]
    public partial class SimpleDiagram2D : UserControl
    {
        private SimpleDiagram2DViewModel<SalesByUser> _viewModel;
        private SalesByUser _model;

        private ChartControl _myChart;
        public ChartControl MyChart
        {
            get { return _myChart; }
            set { _myChart = value; }
        }

        public SimpleDiagram2D()
        {
            this.InitializeComponent();
            _model = new SalesByUser();
            // The view model wraps the model, and its Values collection becomes the series' data
            // source below.
            _viewModel = new SimpleDiagram2DViewModel<SalesByUser>(_model);
            _myChart = this.myChart as ChartControl;

            PieSeries2D sales = new PieSeries2D();
            sales.ArgumentDataMember = _viewModel.ArgDataMember;
            sales.ValueDataMember = _viewModel.ValueDataMember;
            sales.DataSource = _viewModel.Values;


            myChart.Diagram.Series.Add(sales);

            myChart.Background = null;
            myChart.BorderBrush = null;

            // Runs over every series the diagram holds at this point, which includes the pie
            // series just added. Colliding labels are hidden rather than moved.
            foreach (Series s in myChart.Diagram.Series)
            {
                SeriesLabel lbl = new SeriesLabel();
                lbl.ResolveOverlappingMode = ResolveOverlappingMode.HideOverlapped;

                s.Label = lbl;
                s.LabelsVisibility = true;

                PointOptions optLabel = new PointOptions();
                optLabel.PointView = PointView.ArgumentAndValues;

                // One percent format object is shared by the value and argument options, so both
                // parts of each label use the same format.
                NumericOptions optNumeric = new NumericOptions();
                optNumeric.Format = NumericFormat.Percent;

                optLabel.ValueNumericOptions = optNumeric;
                optLabel.ArgumentNumericOptions = optNumeric;
                s.PointOptions = optLabel;
            }            

            Title title = new Title();
            title.Content = Language.Translate(44048);
            title.HorizontalAlignment = HorizontalAlignment.Center;
            myChart.Titles.Add(title);
            myChart.AnimationMode = ChartAnimationMode.OnDataChanged;
            // Setting Legend to null removes the legend, so arguments are read from the point
            // labels instead.
            myChart.Legend = null;

            _myChart = myChart;
        }

        public void RefreshData()
        {
            Console.WriteLine("Refreshing Sales By User...");
            // When the caller is off the control's dispatcher thread, UpdateData is run on that
            // thread through Invoke, which blocks until the chart has re-read its data.
            if (!this.Dispatcher.CheckAccess())
            {
                Action action = delegate { myChart.UpdateData(); };
                this.Dispatcher.Invoke(action);
            }
        }
    }
}
