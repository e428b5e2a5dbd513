/*
 * Modal message window that shows a list of messages from its view model and records which of OK,
 * Cancel, Yes or No closed it in Result for the caller to read after closing; it cannot stay
 * maximized.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ShowMessageListView.xaml
    /// </summary>
    public partial class ShowMessageListView : DXWindow
    {
        #region Variables

        private ShowMessageListViewModel _viewModel;

        #endregion

        public ShowMessageListView(ShowMessageListViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle());

            _viewModel = viewModel;

            // The title comes from the view model's Caption.
            this.Title = _viewModel.Caption;

            InitializeComponent();

            DataContext = _viewModel;
        }

        /// <summary>
        /// Stays at its default value if the window is closed without one of the four buttons.
        /// </summary>
        public MessageResult Result { get; set; }

        private void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Result = MessageResult.OK;
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Result = MessageResult.Cancel;
            this.Close();
        }

        private void buttonYes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Result = MessageResult.Yes;
            this.Close();
        }

        private void buttonNo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Result = MessageResult.No;
            this.Close();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Maximizing is undone at once, so the window stays at its normal size.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
        }
    }
}
