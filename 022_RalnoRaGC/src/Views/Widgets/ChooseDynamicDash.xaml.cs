/*
 * Lets the user pick one dynamic chart or one dynamic report from a list and turns that pick into
 * a view model. The constructor that is called sets the mode flags and the list, and the window is
 * its own DataContext, so its public properties serve the XAML bindings. Button_Save_Click builds
 * a ChartReportViewModel or a ReportViewModel from the selection. The caller reads it through
 * ViewModelChart or ViewModelReport after the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Widgets
{
    public partial class ChooseDynamicDash
    {
        /// <summary>
        /// Each constructor sets exactly one of these flags, and the save handler uses them to
        /// choose which selection to read.
        /// </summary>
        private bool _isChart;
        private bool _isReport;

        private ChartWidget _chartWidget;
        private ReportWidget _reportWidget;
        private List<DynamicChartData> _listDynamicChart;
        private DynamicChartData _selectedDynamicChart;

        private List<DynamicReportData> _listDynamicReport;
        private DynamicReportData _selectedDynamicReport;

        private ChartReportViewModel _viewModelChart;
        private ReportViewModel _viewModelReport;

        public ChooseDynamicDash(List<DynamicChartData> listDynamicChart)
        {
            // DataContext is set to the window before InitializeComponent, so bindings resolve
            // against the properties below from the start.
            DataContext = this;
            _isChart = true;
            _isReport = false;
            _listDynamicChart = listDynamicChart;
            new DXToolWindow(this,
                new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                    IconPathType = System.UriKind.Absolute
                });
            InitializeComponent();
            // Chart mode and report mode use different translation keys for the label text.
            label.Content = Language.Translate(43960);
        }

        public ChooseDynamicDash(List<DynamicReportData> listDynamicReport)
        {
            DataContext = this;
            _isChart = false;
            _isReport = true;
            _listDynamicReport = listDynamicReport;
            new DXToolWindow(this,
                new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                    IconPathType = System.UriKind.Absolute
                });
            InitializeComponent();
            label.Content = Language.Translate(43965);
        }

        public ChartWidget ChartWidget { get => _chartWidget; set => _chartWidget = value; }
        public ReportWidget ReportWidget { get => _reportWidget; set => _reportWidget = value; }

        public bool IsChart { get => _isChart; set => _isChart = value; }
        public List<DynamicChartData> ListDynamicChart { get => _listDynamicChart; set => _listDynamicChart = value; }
        public DynamicChartData SelectedDynamicChart { get => _selectedDynamicChart; set => _selectedDynamicChart = value; }

        public bool IsReport { get => _isReport; set => _isReport = value; }
        public List<DynamicReportData> ListDynamicReport { get => _listDynamicReport; set => _listDynamicReport = value; }
        public DynamicReportData SelectedDynamicReport { get => _selectedDynamicReport; set => _selectedDynamicReport = value; }

        /// <summary>
        /// These stay null until a save succeeds in the matching mode.
        /// </summary>
        public ChartReportViewModel ViewModelChart => _viewModelChart;
        public ReportViewModel ViewModelReport => _viewModelReport;

        private void Button_Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsChart)
            {
                // With nothing selected, a warning is shown and the method returns without setting
                // DialogResult, so the dialog stays open for another try.
                if (SelectedDynamicChart == null)
                {
                    // aviso
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41517), Language.Translate(41533));
                    return;
                }
                _viewModelChart = new ChartReportViewModel(SelectedDynamicChart);
            }
            else
            if (IsReport)
            {
                if (SelectedDynamicReport == null)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41517), Language.Translate(41534));
                    return;
                }
                _viewModelReport = new ReportViewModel(SelectedDynamicReport, null);
            }
            // Returning true tells the caller that the view model for the active mode is ready to
            // read.
            DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog with ShowDialog returning false, and no view model is built.
        /// </summary>
        private void Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e) => DialogResult = false;
    }
}
