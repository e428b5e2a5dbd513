using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A screen for a view model without a screen of its own (ViewFactoryService's generic provider): its record in a
    /// property grid and its menu in the ribbon.
    /// </summary>
    public partial class GenericView : ScreenViewBase
    {
        public GenericView(ViewModelBase viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
