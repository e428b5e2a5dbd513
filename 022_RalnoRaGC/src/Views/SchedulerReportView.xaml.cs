using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A report shown as appointments (SchedulerReportViewModel): its appointments.
    /// </summary>
    public partial class SchedulerReportView : ScreenViewBase, IView<SchedulerReportViewModel>
    {
        public SchedulerReportView(SchedulerReportViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new SchedulerReportViewModel ViewModel
        {
            get { return (SchedulerReportViewModel)base.ViewModel; }
        }

        public override RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }
    }
}
