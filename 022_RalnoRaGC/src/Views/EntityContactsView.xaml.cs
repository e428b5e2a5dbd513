using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// An entity's contact (EntityContactsViewModel): the contact record.
    /// </summary>
    public partial class EntityContactsView : ScreenViewBase, IView<EntityContactsViewModel>
    {
        public EntityContactsView(EntityContactsViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new EntityContactsViewModel ViewModel
        {
            get { return (EntityContactsViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
