using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.ViewModel;
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The GDPR settings (GDPRManagerViewModel): the settings record.
    /// </summary>
    public partial class GDPRManagerView : ScreenViewBase, IView<GDPRManagerViewModel>
    {
        public GDPRManagerView(GDPRManagerViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new GDPRManagerViewModel ViewModel
        {
            get { return (GDPRManagerViewModel)base.ViewModel; }
        }
    }
}
