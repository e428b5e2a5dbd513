/*
 * Dialog that edits network settings held by an XConfigViewModel, which serves as its DataContext.
 * The window is kept topmost. One button closes it with DialogResult true and the other with
 * false. The window saves nothing itself, so the caller decides what to do from the result.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.UI;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for AdvancedNetworkConfigView.xaml
    /// </summary>
    public partial class AdvancedNetworkConfigView
    {
 
        /// <summary>
        /// The same view-model instance the caller passed in, so edits made in the dialog stay
        /// visible to the caller after it closes.
        /// </summary>
        RalnoRa.GC.Core.ViewModel.XConfigViewModel _viewModel;

        public AdvancedNetworkConfigView(RalnoRa.GC.Core.ViewModel.XConfigViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/computers.png",
                IconPathType = System.UriKind.Absolute
            });

            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            Topmost = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, DialogResult can be set only on a window shown with ShowDialog, and setting
            // it already ends the dialog.
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }

      
    }
}
