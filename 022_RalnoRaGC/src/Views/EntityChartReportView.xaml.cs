using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A chart report of an entity (ChartReportViewModel): the chart's points.
    /// </summary>
    public partial class EntityChartReportView : ScreenViewBase, IView<ChartReportViewModel>
    {
        public EntityChartReportView(ChartReportViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new ChartReportViewModel ViewModel
        {
            get { return (ChartReportViewModel)base.ViewModel; }
        }

        public override RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }
    }
}
