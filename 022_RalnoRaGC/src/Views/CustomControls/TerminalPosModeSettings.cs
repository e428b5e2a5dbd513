/*
 * Settings control for the terminal POS mode. Its second-screen button creates a
 * SecondScreenConfigViewModel, asks the view factory service for the view registered for that
 * model type, and shows it modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Framework.Services;


namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Логика взаимодействия для TerminalPosModeSettings.xaml
    /// </summary>
    public partial class TerminalPosModeSettings : ContentControl
    {
        public TerminalPosModeSettings()
        {
            InitializeComponent();
        }

        private void OnSecondScreenButtonClick(object sender, RoutedEventArgs e)
        {
            SecondScreenConfigViewModel vm = new SecondScreenConfigViewModel();
            var view = Framework.Services.ViewFactoryService.GetService(vm.ModelType);
            // Nothing happens when no view matches the model type.
            if (view == null)
                return;

            // A view that is not a dialog is not shown.
            if (view.IsDialog)
            {
                view.ShowDialog(vm);
            }
        }
    }
}
