/*
 * Window that lets the user pick a stock recalculation mode and run it, mostly on a
 * BackgroundWorker so the UI stays responsive. btRecalculate_Click branches on SelectedOption,
 * disables the MainST panel and starts a worker that calls ItemStockProvider,
 * ItemBatchStockOrdersProvider or ItemIssueStockOrdersProvider. Completion handlers then re-enable
 * the panel, hide the progress panel and show either the result label or a warning. Progress from
 * ItemStockProvider arrives through an event and is marshalled to the dispatcher to drive the
 * progress bar. The window is its own DataContext, so XAML binds directly to its option,
 * definition and description properties.
 */
#region Using Directives

using DevExpress.Xpf.Core;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using RalnoRa.Data;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.License;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;

#endregion

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for RecalculateStock.xaml
    /// </summary>
    public partial class RecalculateStockView : DXWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by the integrate, accumulated and last/average cost price paths; its progress and
        /// completion events are subscribed once in the constructor, so every run reports through
        /// the same handlers.
        /// </summary>
        private ItemStockProvider _provider;
        private ItemBatchStockOrdersProvider _providerBatches;
        private OptionRecalcStock _selectedOption;
        /// <summary>
        /// Replaced with a new instance on each run; the integrate completion handler may replace
        /// it again with a chained worker.
        /// </summary>
        private BackgroundWorker _worker;
        private StockCalculusDefinition _stockDefinition;
        /// <summary>
        /// Read on the worker thread by RebuildLastAndAverageCostPrice_DoWork and passed on to the
        /// provider.
        /// </summary>
        private bool _updateItemPrice = false;

        public RecalculateStockView()
        {
            // Wraps this window with the icon style and the close button turned off.
            DXToolWindow _toolWindow = new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment.png",
                IconPathType = UriKind.Absolute,
                CloseButton = false
            });
            // DataContext is set to the window itself before InitializeComponent, so the XAML
            // bindings resolve against these defaults: recalculation after inventory on,
            // accumulated option, valued definition.
            RecalculateAfterInventory = true;
            DataContext = this;
            _provider = new ItemStockProvider();
            _provider.ItemStockProgress += _provider_ItemStockProgress;
            _provider.RebuildLastAndAverageCostPriceCompleted += _provider_RebuildLastAndAverageCostPriceCompleted;
            _providerBatches = new ItemBatchStockOrdersProvider();
            _selectedOption = OptionRecalcStock.RecalculationAccumulated;
            _stockDefinition = StockCalculusDefinition.Valued;
            InitializeComponent();

            VerifySpyPlugin();
        }

        /// <summary>
        /// Reads the "Spy Enable" app setting from the executing assembly's config file; inside the
        /// try, a missing key or a value that Convert.ToBoolean cannot parse leaves it false.
        /// </summary>
        private void VerifySpyPlugin()
        {
            Configuration applConfig = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool SpyEnable = false;

            try
            {
                if (applConfig.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    SpyEnable = Convert.ToBoolean(applConfig.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                SpyEnable = false;
            }

            if (SpyEnable)
            {
                // The plugins path is relative, so the check resolves against the process's
                // current directory. Only when the setting is true and that DLL exists does a
                // right click on this window forward to the main window view model's SpyEvent; the
                // cast requires the main window's DataContext to be a MainWindowViewModel.
                var strPluginPath = "plugins";
                if (File.Exists(strPluginPath + Path.DirectorySeparatorChar.ToString() + "RalnoRa.Localize.Custom.dll"))
                {
                    MouseRightButtonDown += (a, b) =>
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };

                }

            }
        }

        public OptionRecalcStock SelectedOption
        {
            get
            {
                return _selectedOption;
            }

            set
            {
                _selectedOption = value;
                // Changing the option hides the last result label, so an earlier outcome is not
                // shown next to a new selection.
                LabelActionResult.Visibility = Visibility.Hidden;
            }
        }

        public bool UpdateItemPrice
        {
            get
            {
                return _updateItemPrice;
            }

            set
            {
                _updateItemPrice = value;
            }
        }

        /// <summary>
        /// Forwarded to RebuildItemStockOrders in the integrate path and checked after it finishes
        /// to decide whether UpdateItemStockFromStockOrders also runs.
        /// </summary>
        public bool RecalculateAfterInventory { get; set; }


        /// <summary>
        /// Localized description texts for the options, looked up on every get.
        /// </summary>
        public string RecalculationIntegrateDescription
        {
            get
            {
                return Language.Translate(34086);
            }
        }

        public string RecalculationAccumulatedDescription
        {
            get
            {
                return Language.Translate(34087);
            }
        }

        public string RecalculationLastAndAverageCostPriceDescription
        {
            get
            {
                return Language.Translate(44302);
            }
        }

        public string RecalculationBatchesDescription
        {
            get
            {
                return Language.Translate(44304);
            }
        }

        public string RecalculationItemIssuesDescription
        {
            get
            {
                return Language.Translate(46669);
            }
        }

        public bool ItemIssueRecalcVisibility
        {
            get
            {
                // Evaluated from the license module state on each read; no change notification is
                // raised for it.
                return SolroMex.IsModuleActive(LicenseModules.StockItemIssue);
            }
        }

        public StockCalculusDefinition StockDefinition
        {
            get
            {
                return _stockDefinition;
            }
            set
            {
                // StockOptionDescription is derived from this value, so its change is announced
                // explicitly.
                _stockDefinition = value;
                RaisePropertyChanged("StockOptionDescription");
            }
        }

        public string StockOptionDescription
        {
            get
            {
                // Any definition other than Valued gets the second text.
                if (_stockDefinition == StockCalculusDefinition.Valued)
                {
                    return Language.Translate(44305);
                }
                else
                {
                    return Language.Translate(44308);
                }
            }
        }

        private void btRecalculate_Click(object sender, RoutedEventArgs e)
        {
            // Each background branch disables MainST while its work runs; a completion handler is
            // responsible for enabling it again.
            if (SelectedOption == OptionRecalcStock.RecalculationIntegrate)
            {

                // Integrate rebuilds stock orders on a worker with the progress panel shown;
                // _worker_RunWorkerCompleted decides what follows.
                MainST.IsEnabled = false;
                ProgressPanel.Visibility = Visibility.Visible;
                LabelActionResult.Visibility = Visibility.Collapsed;
                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += worker_DoWork;
                _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
                _worker.RunWorkerAsync();
            }
            else if (SelectedOption == OptionRecalcStock.RecalculationAccumulated)
            {
                // Accumulated runs synchronously on the UI thread and shows the result label at
                // once, with no progress panel.
                _provider.UpdateItemStockFromStockOrders();
                LabelActionResult.Visibility = Visibility.Visible;
            }
            else if (SelectedOption == OptionRecalcStock.LastAndAverageCostPrice)
            {
                // No RunWorkerCompleted handler is attached here; the panel is restored by
                // _provider_RebuildLastAndAverageCostPriceCompleted, the provider's own completion
                // event.
                MainST.IsEnabled = false;
                ProgressPanel.Visibility = Visibility.Visible;
                LabelActionResult.Visibility = Visibility.Collapsed;

                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += RebuildLastAndAverageCostPrice_DoWork;
                _worker.RunWorkerAsync();

            }
            else if (SelectedOption == OptionRecalcStock.Batches)
            {
                // Batches and item issues show a waiting text in the result label instead of the
                // progress bar, and share RecalculationCompleted_RunWorkerCompleted, which
                // replaces that text when done.
                MainST.IsEnabled = false;
                ProgressPanel.Visibility = Visibility.Collapsed;
                LabelActionResult.Visibility = Visibility.Visible;
                LabelActionResult.Content = Language.Translate(44309);
                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += RecalculationBatches_DoWork;
                _worker.RunWorkerCompleted += RecalculationCompleted_RunWorkerCompleted;
                _worker.RunWorkerAsync();
            }
            else if (SelectedOption == OptionRecalcStock.ItemIssues)
            {
                MainST.IsEnabled = false;
                ProgressPanel.Visibility = Visibility.Collapsed;
                LabelActionResult.Visibility = Visibility.Visible;
                LabelActionResult.Content = Language.Translate(46667);

                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += RecalculationItemIssues_DoWork;
                _worker.RunWorkerCompleted += RecalculationCompleted_RunWorkerCompleted;
                _worker.RunWorkerAsync();
            }
            else
            {
                // Reached when SelectedOption matches none of the handled values.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34088), Language.Translate(34089));
            }
        }

        private void RecalculationItemIssues_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; an exception thrown here reaches RecalculationCompleted
            // through e.Error.
            ItemIssueStockOrdersProvider _providerItemIssueOrders = new ItemIssueStockOrdersProvider();
            _providerItemIssueOrders.RebuildItemIssueStockOrders(DateTime.MinValue, String.Empty, false, null);
        }

        private void RecalculationBatches_DoWork(object sender, DoWorkEventArgs e)
        {
            // Same error route as the item issue rebuild, but uses the provider held in the field.
            _providerBatches.RebuildItemBatchStockOrders(DateTime.MinValue, String.Empty, false, null);
        }

        private void RecalculationCompleted_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Calls directly when already on the UI thread, otherwise marshals synchronously
            // through the application dispatcher, since RecalculationCompleted touches controls.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                RecalculationCompleted(e.Error);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    RecalculationCompleted(e.Error);
                }));
            }
        }

        private void RecalculationCompleted(Exception error)
        {
            // The success text is set first and hidden again if an error came back, so a failed
            // run ends with the label collapsed and only the warning message visible.
            MainST.IsEnabled = true;
            ProgressPanel.Visibility = Visibility.Collapsed;
            LabelActionResult.Visibility = Visibility.Visible;
            LabelActionResult.Content = Language.Translate(44315);
            if (error != null)
            {
                LabelActionResult.Visibility = Visibility.Collapsed;
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(44318), error.Message);
            }
        }


        private void RebuildLastAndAverageCostPrice_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; its outcome is reported through the provider's
            // RebuildLastAndAverageCostPriceCompleted event rather than through the worker.
            _provider.RebuildLastAndAverageCostPrice(_updateItemPrice);
        }

        private void _provider_RebuildLastAndAverageCostPriceCompleted(object sender, MultiBackgroundActionsErrorsEventArgs e)
        {
            // The provider event may be raised off the UI thread, so the same UI reset is done
            // either directly or through Dispatcher.Invoke.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                MainST.IsEnabled = true;
                ProgressPanel.Visibility = Visibility.Collapsed;
                LabelActionResult.Visibility = Visibility.Visible;

                // The error list is shown only when the collection is non-null and non-empty;
                // otherwise the visible result label alone signals completion.
                if (e.Errors != null && e.Errors.Count > 0)
                {
                    MessageDispatcher.ShowMessageList(Language.Translate(44318), Language.Translate(44317), e.Errors, MessageButton.OK, ViewMessageImage.Warning);
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    MainST.IsEnabled = true;
                    ProgressPanel.Visibility = Visibility.Collapsed;
                    LabelActionResult.Visibility = Visibility.Visible;

                    if (e.Errors != null && e.Errors.Count > 0)
                    {
                        MessageDispatcher.ShowMessageList(Language.Translate(44318), Language.Translate(44317), e.Errors, MessageButton.OK, ViewMessageImage.Warning);
                    }

                }));
            }

        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error the panel is re-enabled and the message shown; the result label stays
            // hidden as it was set when the run began.
            if (e.Error != null)
            {
                MainST.IsEnabled = true;
                ProgressPanel.Visibility = Visibility.Collapsed;
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(44318), e.Error.Message);
                return;
            }

            // When extra costs exist, a second worker rebuilds last and average cost price before
            // the optional stock update; this handler does not re-enable MainST on that path.
            if (_provider.ExistsExtraCosts())
            {
                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += RebuildLastAndAverageCostPrice_DoWork;
                _worker.RunWorkerCompleted += _worker_RunWorkerCompletedRebuildLastAndAverageCostPrice;
                _worker.RunWorkerAsync();
            }
            else
            {
                MainST.IsEnabled = true;
                ProgressPanel.Visibility = Visibility.Collapsed;
                LabelActionResult.Visibility = Visibility.Visible;

                // With RecalculateAfterInventory set, the accumulated update runs synchronously
                // here on the UI thread after the rebuild.
                if (RecalculateAfterInventory)
                {
                    _provider.UpdateItemStockFromStockOrders();
                }


            }
        }

        private void _worker_RunWorkerCompletedRebuildLastAndAverageCostPrice(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the chained cost price rebuild and applies the same
            // RecalculateAfterInventory rule as the path without extra costs.
            if (RecalculateAfterInventory)
            {
                _provider.UpdateItemStockFromStockOrders();
            }
        }

        private void _provider_ItemStockProgress(object sender, ItemStockProvider.ProgressInfoEvent e)
        {
            // BeginInvoke queues the update at Loaded priority without blocking the provider's
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                // Maximum changes only for a positive, different value: an e.MaxValue of 0 keeps
                // the previous Maximum while Value is still set to e.CurrentValue.
                if (e.MaxValue != ProgressBar.Maximum
                    && e.MaxValue > 0)
                {
                    ProgressBar.Maximum = e.MaxValue;
                }

                ProgressBar.Value = e.CurrentValue;

            }), DispatcherPriority.Loaded);

        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // True only for the Quantity definition; Valued passes false.
            bool definition = _stockDefinition == StockCalculusDefinition.Quantity;
            _provider.RebuildItemStockOrders(DateTime.MinValue, null, definition, null, RecalculateAfterInventory);
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OptionRecalculationIntegrate_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
