using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>The B2B console's subscriptions dialog (B2BSubscriptionsViewModel).</summary>
    public partial class B2BSubscriptionsView : DXWindow
    {
        private readonly B2BSubscriptionsViewModel _viewModel;

        public B2BSubscriptionsView()
        {
            InitializeComponent();
            _viewModel = new B2BSubscriptionsViewModel();
            DataContext = _viewModel;
        }

        private void btSubscribe_Click(object sender, RoutedEventArgs e)
        {
            FunctionResponse response = _viewModel.Subscribe();
            if (!response.Success)
                response.ShowErrorMessage();
        }

        private void btUnsubscribe_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Unsubscribe();
        }
    }
}
