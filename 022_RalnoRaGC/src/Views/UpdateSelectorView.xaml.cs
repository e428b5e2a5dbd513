using System;
using System.Windows;
using Microsoft.Win32;
using RalnoRa.Utils;
using AutoUpdateViewModel = RalnoRa.ViewModel.AutoUpdateViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The choice of update when the local network offers none (MainWindow's start, StartupView's
    /// forced update): from the Internet, or from a package file the user picks.
    /// OPERATION_COMPLETED tells that an update operation ran.
    /// </summary>
    public partial class UpdateSelectorView : Window
    {
        public static bool OPERATION_COMPLETED;

        public UpdateSelectorView()
        {
            InitializeComponent();
        }

        private void buttonWebUpdate_Click(object sender, RoutedEventArgs e)
        {
            Run(new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.NormalStart));
        }

        private void buttonFileUpdate_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { DefaultExt = ".zip", Filter = "AutoPen Files (*.zip)|*.zip" };
            if (dialog.ShowDialog() != true)
                return;
            try
            {
                var updateUtils = new UpdateUtils(UpdateUtils.StartupType.XD);
                if (updateUtils.GetFileVersionFromZip(dialog.FileName) > updateUtils.GetCurrentUpdateFileVersion())
                    Run(new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.LocalFileStart, dialog.FileName));
                else
                    MessageBox.Show(RalnoRa.Utils.Localization.Language.Translate(37089), "AutoPen", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void Run(AutoUpdateWindow autoUpdate)
        {
            autoUpdate.ViewModel.ShowTaskSchedulerServiceStopMessage = false;
            autoUpdate.ShowDialog();
            OPERATION_COMPLETED = true;
            DialogResult = true;
        }
    }
}
