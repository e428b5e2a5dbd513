using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The entity types (EntityTypesViewModel): the type record.
    /// </summary>
    public partial class EntityTypesView : ScreenViewBase, IView<EntityTypesViewModel>
    {
        public EntityTypesView(EntityTypesViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new EntityTypesViewModel ViewModel
        {
            get { return (EntityTypesViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
