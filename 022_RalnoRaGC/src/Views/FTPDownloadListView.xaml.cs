/*
 * Window that binds its XAML to an FTP repository view model, starts a download through that model
 * on one button click, and closes itself on another.
 */
using DevExpress.Xpf.Core;
using System.Windows;

using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class FTPDownloadListView : DXWindow
    {
        FTPRepositoryViewModel _viewModel;
        public FTPDownloadListView(FTPRepositoryViewModel viewModel)
        {
            // The pack URI is a full address, so its kind is given as Absolute.
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/computers.png",
                IconPathType = System.UriKind.Absolute,
            });

            InitializeComponent();
            _viewModel = viewModel;
            // XAML bindings resolve against this view model.
            this.DataContext = _viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DownloadFiles();
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
