using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The setup of a dynamic chart (DynamicChartViewModel): the chart record's settings.
    /// </summary>
    public partial class ChartSetupView : ScreenViewBase, IView<DynamicChartViewModel>
    {
        public ChartSetupView(DynamicChartViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new DynamicChartViewModel ViewModel
        {
            get { return (DynamicChartViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
