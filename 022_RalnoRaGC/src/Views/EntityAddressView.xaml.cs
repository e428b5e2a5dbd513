using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// An entity's address (EntityAddressViewModel): the address record.
    /// </summary>
    public partial class EntityAddressView : ScreenViewBase, IView<EntityAddressViewModel>
    {
        public EntityAddressView(EntityAddressViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new EntityAddressViewModel ViewModel
        {
            get { return (EntityAddressViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
