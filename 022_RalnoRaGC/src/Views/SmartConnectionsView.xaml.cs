using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.ViewModel;
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The Smart Connections settings (SmartConnectionsViewModel): its settings.
    /// </summary>
    public partial class SmartConnectionsView : ScreenViewBase, IView<SmartConnectionsViewModel>
    {
        public SmartConnectionsView(SmartConnectionsViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new SmartConnectionsViewModel ViewModel
        {
            get { return (SmartConnectionsViewModel)base.ViewModel; }
        }
    }
}
