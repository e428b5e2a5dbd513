using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A report shown in an entity's screen (ReportViewModel): its rows; its ribbon only when showMenu.
    /// </summary>
    public partial class EntityReportView : ScreenViewBase, IView<ReportViewModel>
    {
        public EntityReportView(ReportViewModel viewModel, bool showMenu)
            : base(viewModel)
        {
            InitializeComponent();
            // Inside an entity's screen the report has no ribbon of its own.
            MainRibbon.Visibility = showMenu ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public new ReportViewModel ViewModel
        {
            get { return (ReportViewModel)base.ViewModel; }
        }

        public override RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }
    }
}
