using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A dashboard of widgets (GenericDashboardViewModel): the dashboard's settings.
    /// </summary>
    public partial class GenericDashboardView : ScreenViewBase, IView<GenericDashboardViewModel>
    {
        public GenericDashboardView(GenericDashboardViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new GenericDashboardViewModel ViewModel
        {
            get { return (GenericDashboardViewModel)base.ViewModel; }
        }

        public override RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }
    }
}
