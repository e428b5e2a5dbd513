using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The item units (ItemUnitsViewModel): the unit record.
    /// </summary>
    public partial class ItemUnitsView : ScreenViewBase, IView<ItemUnitsViewModel>
    {
        public ItemUnitsView(ItemUnitsViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new ItemUnitsViewModel ViewModel
        {
            get { return (ItemUnitsViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
