using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The scheduled tax changes of items (ItemTaxChangeScheduleViewModel): the scheduled tasks and their items' temporary taxes.
    /// </summary>
    public partial class ItemTaxChangeScheduleView : ScreenViewBase, IView<ItemTaxChangeScheduleViewModel>
    {
        public ItemTaxChangeScheduleView(ItemTaxChangeScheduleViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new ItemTaxChangeScheduleViewModel ViewModel
        {
            get { return (ItemTaxChangeScheduleViewModel)base.ViewModel; }
        }
    }
}
