using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The change of items' tax (ItemTaxChangeViewModel): the items, the new tax and whether prices include it.
    /// </summary>
    public partial class ItemTaxChangeView : ScreenViewBase, IView<ItemTaxChangeViewModel>
    {
        public ItemTaxChangeView(ItemTaxChangeViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new ItemTaxChangeViewModel ViewModel
        {
            get { return (ItemTaxChangeViewModel)base.ViewModel; }
        }
    }
}
