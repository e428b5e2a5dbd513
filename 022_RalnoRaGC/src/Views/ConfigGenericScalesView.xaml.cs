using System;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The generic scales of the company settings: add (with the driver chosen), edit, remove and
    /// order the scales; OK stores the order.
    /// </summary>
    public partial class ConfigGenericScalesView : DXWindow
    {
        private readonly ConfigGenericScalesViewModel _viewModel;

        public ConfigGenericScalesView(ConfigGenericScalesViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (uiDriver.SelectedItem is string driverName)
                _viewModel.NewScale(driverName);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.EditScale();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The scale goes only after a Yes.
            if (_viewModel.SelectedScale != null && MessageDispatcher.Show(_viewModel.SelectedScale.ScaleName, Title, MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                _viewModel.DeleteScale();
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.MoveUp();
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.MoveDown();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveScaleOrder();
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
