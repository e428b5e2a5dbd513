using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The equipment brands (S.A.T., EquipmentBrandViewModel): the brand record.
    /// </summary>
    public partial class EquipmentBrandView : ScreenViewBase, IView<EquipmentBrandViewModel>
    {
        public EquipmentBrandView(EquipmentBrandViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new EquipmentBrandViewModel ViewModel
        {
            get { return (EquipmentBrandViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
