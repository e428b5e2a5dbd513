/*
 * Window for viewing and editing the schedules of an IAppTaskScheduler through an
 * AppTaskSchedulerViewModel that the window builds and uses as its DataContext. It switches
 * between two modes by toggling control visibility. List mode shows the save, cancel and
 * new-scheduling buttons. New-task mode hides them and shows a separator and an entry grid. When
 * the scheduler has no schedule data, the window opens straight into new-task mode. A right-click
 * hook to the main window's spy event is added only when a config flag and a plugin file are both
 * present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using RalnoRa.Entities;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for AppTaskSchedulerView.xaml
    /// </summary>
    public partial class AppTaskSchedulerView
    {
        AppTaskSchedulerViewModel _viewModel;

        public AppTaskSchedulerView(IAppTaskScheduler appTask)
        {
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle { IconPathType = UriKind.Absolute, IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/clock.png" });
            InitializeComponent();
            _viewModel = new AppTaskSchedulerViewModel(appTask);
            this.DataContext = _viewModel;
            VerifySpyPlugin();
            // With an empty ScheduleData list there is nothing to edit, so the window starts in
            // new-task mode.
            if (_viewModel.ScheduleData.Count == 0)
                CreateNew();
        }

        /// <summary>
        /// Enters new-task mode and asks the view model to start a new task. The reverse toggle is
        /// in the save-new and cancel-new handlers, which must show and hide the same five
        /// elements.
        /// </summary>
        private void CreateNew()
        {
            uiSaveBt.Visibility = Visibility.Collapsed;
            uiCancelBt.Visibility = Visibility.Collapsed;
            uiNewScheduling.Visibility = Visibility.Collapsed;
            uiSeparator.Visibility = Visibility.Visible;
            uiNewSchedulingGrid.Visibility = Visibility.Visible;
            _viewModel.NewTask();
        }

        private void VerifySpyPlugin()
        {
            //we need to get the assembly config

            var assemblyConfig =
              System.Configuration.ConfigurationManager.OpenExeConfiguration(
                System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Default off, so a missing key leaves the hook out.
            bool enableSpy = false;

            try
            {
                //find the entry in the settings and read an boolean out of it

                if (assemblyConfig.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    enableSpy =
                        Convert.ToBoolean(assemblyConfig.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                //something went wrong... we will disable the spy then
                enableSpy = false;
            }

            if (enableSpy)
            {
                // The path is relative, so it is resolved against the process's current directory,
                // not the folder of the executable.
                if (System.IO.File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    // The cast runs on each right-click, so it needs the main window to be open
                    // with a MainWindowViewModel as its DataContext at that time.
                    this.MouseRightButtonDown += (s, ev) => { ((MainWindowViewModel)(Application.Current.MainWindow.DataContext)).SpyEvent.MouseDown(); };
                }
            }
        }

        private void uiSaveBt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveSchedule();
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            // Only this button closes the window; saving keeps it open.
            DialogResult = false;
        }

        private void uiNewScheduling_Click(object sender, RoutedEventArgs e)
        {
            CreateNew();
        }

        private void uiSaveNewScheduleBt_Click(object sender, RoutedEventArgs e)
        {
            // When SaveTaskAndSchedules returns false the view stays in new-task mode, so the user
            // can correct the entry.
            if (_viewModel.SaveTaskAndSchedules())
            {
                uiSaveBt.Visibility = Visibility.Visible;
                uiCancelBt.Visibility = Visibility.Visible;
                uiNewScheduling.Visibility = Visibility.Visible;
                uiSeparator.Visibility = Visibility.Collapsed;
                uiNewSchedulingGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void uiCancelNewScheduleBt_Click(object sender, RoutedEventArgs e)
        {
            // Unlike saving, cancelling always returns to list mode once the view model has
            // dropped the new task.
            _viewModel.CancelNewTask();
            uiSaveBt.Visibility = Visibility.Visible;
            uiCancelBt.Visibility = Visibility.Visible;
            uiNewScheduling.Visibility = Visibility.Visible;
            uiSeparator.Visibility = Visibility.Collapsed;
            uiNewSchedulingGrid.Visibility = Visibility.Collapsed;
        }
    }
}
