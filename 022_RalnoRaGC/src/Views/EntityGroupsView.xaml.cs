using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The entity groups (EntityGroupsViewModel): the group record.
    /// </summary>
    public partial class EntityGroupsView : ScreenViewBase, IView<EntityGroupsViewModel>
    {
        public EntityGroupsView(EntityGroupsViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new EntityGroupsViewModel ViewModel
        {
            get { return (EntityGroupsViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
