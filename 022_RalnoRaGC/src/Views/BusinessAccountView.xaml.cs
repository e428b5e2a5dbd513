using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The business account screen (BusinessAccountViewModel, created by BusinessAccountViewFactory): the account record.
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
    }
}
