using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A customer's contract (S.A.T., EntityContractViewModel): the contract record.
    /// </summary>
    public partial class EntityContractView : ScreenViewBase, IView<EntityContractViewModel>
    {
        public EntityContractView(EntityContractViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new EntityContractViewModel ViewModel
        {
            get { return (EntityContractViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
