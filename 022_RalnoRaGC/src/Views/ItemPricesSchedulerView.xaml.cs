/*
 * Shows a window for scheduling item price changes, backed by an ItemCostChangesViewModel the
 * caller passes in. Save asks the view model to save the schedule, and the window closes only when
 * the view model raises PricesSchedulingSaved. The new-scheduling buttons switch between two
 * layouts: the main buttons, or the new-scheduling grid for a task created by NewTask. The main
 * layout comes back when a save returns true or the new task is cancelled. The parameterless
 * constructor never sets the view model, so the handlers need the overload to run.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.Model;
using System.Reflection;
using System.Configuration;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemPricesSchedulerView.xaml
    /// </summary>
    public partial class ItemPricesSchedulerView : DevExpress.Xpf.Core.DXWindow
    {
        /// <summary>
        /// Set only by the overload constructor; every click handler calls through it.
        /// </summary>
        private ItemCostChangesViewModel _icViewModel;

        public ItemPricesSchedulerView()
        {
            var toolWindow = new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/clock.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();
            VerifySpyPlugin();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent has run before the view
        /// model is attached.
        /// </summary>
        public ItemPricesSchedulerView(ItemCostChangesViewModel viewModel) : this()
        {
            _icViewModel = viewModel;
            // The window closes from this event rather than straight after SaveSchedule, so it
            // stays open if no save is reported.
            _icViewModel.PricesSchedulingSaved += new EventHandler(_icViewModel_PricesSchedulingSaved);
            this.DataContext = _icViewModel;
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool isSpyEnable = false;
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    isSpyEnable = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                isSpyEnable = false;
            }
            if (isSpyEnable)
                if (File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                    MouseRightButtonDown += (s, args) => ((MainWindowViewModel)App.Current.MainWindow.DataContext).SpyEvent.MouseDown();
        }

        private void _icViewModel_PricesSchedulingSaved(object sender, EventArgs e)
        {
            this.Close();
        }

        private void uiSaveBt_Click(object sender, RoutedEventArgs e)
        {
            _icViewModel.SaveSchedule();
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns false
            // to the caller.
            this.DialogResult = false;
        }

        /// <summary>
        /// Hides the main buttons so the pending new task is either saved or cancelled before the
        /// schedule is saved.
        /// </summary>
        private void uiNewScheduling_Click(object sender, RoutedEventArgs e)
        {
            uiSaveBt.Visibility = Visibility.Collapsed;
            uiCancelBt.Visibility = Visibility.Collapsed;
            uiNewScheduling.Visibility = Visibility.Collapsed;
            uiSeparator.Visibility = Visibility.Visible;
            uiNewSchedulingGrid.Visibility = Visibility.Visible;
            _icViewModel.NewTask();
        }

        private void uiSaveNewScheduleBt_Click(object sender, RoutedEventArgs e)
        {
            // The layout is restored only on success. On false the new-scheduling grid stays open
            // for corrections.
            if (_icViewModel.SaveTaskAndSchedules())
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
            // Cancelling always restores the main layout, whatever CancelNewTask does.
            _icViewModel.CancelNewTask();
            uiSaveBt.Visibility = Visibility.Visible;
            uiCancelBt.Visibility = Visibility.Visible;
            uiNewScheduling.Visibility = Visibility.Visible;
            uiSeparator.Visibility = Visibility.Collapsed;
            uiNewSchedulingGrid.Visibility = Visibility.Collapsed;
        }
    }
}
