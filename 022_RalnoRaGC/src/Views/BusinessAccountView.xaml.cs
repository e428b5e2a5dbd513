using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A treasury business account (BusinessAccountViewModel): the account record.
    /// </summary>
    public partial class BusinessAccountView : ScreenViewBase, IView<BusinessAccountViewModel>
    {
        public BusinessAccountView(BusinessAccountViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new BusinessAccountViewModel ViewModel
        {
            get { return (BusinessAccountViewModel)base.ViewModel; }
        }

        /// <summary>A new record unless an entity is handed to Show.</summary>
        public override void Show()
        {
            base.Show();
            ViewModel.NewEntity(null);
        }
    }
}
