/*
 * Hosts the news feed bound to a NewsFeedViewModel it creates. RefreshData forwards to that view
 * model's Presenter.RefreshData.
 */
using System;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Interaction logic for NewsFeedView.xaml
    /// </summary>
    public partial class NewsFeedView : UserControl
    {
        private NewsFeedViewModel _viewModel;

        public NewsFeedView()
        {
            this.InitializeComponent();
            _viewModel = new NewsFeedViewModel();

            this.DataContext = _viewModel;
        }

        public void RefreshData()
        {
            _viewModel.Presenter.RefreshData();
        }

    }

}
