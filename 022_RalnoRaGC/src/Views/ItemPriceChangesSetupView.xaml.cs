/*
 * Runs a three-tab wizard window that collects settings for an item price change. The window
 * creates its own view model and makes it the DataContext. The chosen setup option and the current
 * tab decide whether Previous, Next and Apply are enabled or shown. Apply runs the validation the
 * option needs, copies the view model's SetupVars result into the field behind
 * ItemPriceChangesSetupVars, and sets DialogResult to true. The caller reads that property after
 * the dialog returns. Grid Loaded handlers set up each grid's IsSelected column once, and view
 * model events make the grids re-read their data.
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
using System.Configuration;
using System.Reflection;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemPriceChangesSetupView.xaml
    /// </summary>
    public partial class ItemPriceChangesSetupView : DevExpress.Xpf.Core.DXWindow
    {
        /// <summary>
        /// Created in the constructor and also used as DataContext; supplies the selected setup
        /// option, the validations and the final SetupVars result.
        /// </summary>
        private ItemPriceChangesSetupViewModel _viewModel;
        /// <summary>
        /// Starts as a default instance and is replaced only when Apply succeeds, so a cancelled
        /// dialog still exposes the defaults.
        /// </summary>
        private ItemPriceChangesSetupVars _itemPriceChangesSetupVars;

        public ItemPriceChangesSetupView()
        {
            var toolWindow = new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/money-update.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();

            _viewModel = new ItemPriceChangesSetupViewModel();
            // These handlers only call RefreshData, so the grids show changes the view model
            // reports about document series and types.
            _viewModel.DocSeriesDataChanged += new EventHandler(_viewModel_DocSeriesDataChanged);
            _viewModel.DocTypesDataChanged += new EventHandler(_viewModel_DocTypesDataChanged);
            uiDocTypeGrid.Loaded += new RoutedEventHandler(uiDocTypeGrid_Loaded);
            uiDocSeriesGrid.Loaded += new RoutedEventHandler(uiDocSeriesGrid_Loaded);
            this.DataContext = _viewModel;
            this.Loaded += new RoutedEventHandler(PriceChangesSetupView_Loaded);

            // The wizard opens on tab 0, where going back makes no sense; the tab handler's case 0
            // keeps Previous disabled in the same way.
            uiPreviousBt.IsEnabled = false;
            _itemPriceChangesSetupVars = new ItemPriceChangesSetupVars();
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool isSpyEnable = false;
            // Any failure in the lookup or conversion leaves the flag false. For example, a value
            // of "yes" makes Convert.ToBoolean throw a FormatException, while "true" or "True"
            // gives true.
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    isSpyEnable = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                isSpyEnable = false;
            }
            // Both the setting and the DLL must be present. The relative "plugins" path is
            // resolved against the process's current directory. The handler casts the main
            // window's DataContext to MainWindowViewModel.
            if (isSpyEnable)
                if (File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                    MouseRightButtonDown += (s, args) => ((MainWindowViewModel)App.Current.MainWindow.DataContext).SpyEvent.MouseDown();
        }

        /// <summary>
        /// Holds the defaults until Apply stores a SetupVars result.
        /// </summary>
        public ItemPriceChangesSetupVars ItemPriceChangesSetupVars
        {
            get { return _itemPriceChangesSetupVars; }
        }

        private void PriceChangesSetupView_Loaded(object sender, RoutedEventArgs e)
        {         
        }

        private void uiDocTypeGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // If the column is not found yet, the handler stays attached and tries again on the
            // grid's next Loaded event.
            var col = uiDocTypeGrid.Columns.GetColumnByFieldName("IsSelected");
            if (col != null)
            {
                col.HeaderTemplate = uiDocTypeGrid.FindResource("CheckBoxColumnHeader") as DataTemplate;
                col.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                col.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                col.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                col.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                col.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                col.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
                col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                // Detached only after the column is configured, because WPF can raise Loaded again
                // when the grid re-enters the visual tree.
                uiDocTypeGrid.Loaded -= uiDocTypeGrid_Loaded;
            }
        }

        private void uiDocSeriesGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Same setup as the document type grid, including the retry when the column is
            // missing.
            var col = uiDocSeriesGrid.Columns.GetColumnByFieldName("IsSelected");
            if (col != null)
            {
                col.HeaderTemplate = uiDocSeriesGrid.FindResource("CheckBoxColumnHeader") as DataTemplate;
                col.AllowMoving = DevExpress.Utils.DefaultBoolean.True;
                col.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                col.AllowGrouping = DevExpress.Utils.DefaultBoolean.True;
                col.AllowResizing = DevExpress.Utils.DefaultBoolean.True;
                col.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.True;
                col.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
                col.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;
                uiDocSeriesGrid.Loaded -= uiDocSeriesGrid_Loaded;
            }
        }

        private void _viewModel_DocTypesDataChanged(object sender, EventArgs e)
        {
            uiDocTypeGrid.RefreshData();
        }

        private void _viewModel_DocSeriesDataChanged(object sender, EventArgs e)
        {
            uiDocSeriesGrid.RefreshData();
        }


        /// <summary>
        /// FilterSourceItems, GroupPriceChanging and ClearPriceChangedSource need later tabs, so
        /// Next is enabled and Apply is hidden. Any other option, such as SavePriceChanging, can
        /// apply straight from the first tab.
        /// </summary>
        private void uiSetupOptionSelected(object sender, RoutedEventArgs e)
        {
            if ((_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.FilterSourceItems) ||
                (_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.GroupPriceChanging) ||
                (_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.ClearPriceChangedSource)
                )
            {
                uiApplyBt.IsVisible = false;
                uiNextBt.IsEnabled = true;
            }
            else
            {
                uiApplyBt.IsVisible = true;
                uiNextBt.IsEnabled = false;    
            }
        }

        private void uiPreviousBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // GroupPriceChanging skips tab 1 on the way forward. Stepping back from 2 to 1 would
            // make the tab handler jump to 2 again, so Previous returns straight to tab 0.
            if (_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.GroupPriceChanging)
                uiTabControl.SelectedIndex = 0;
            else
                uiTabControl.SelectedIndex--;
        }

        private void uiNextBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Tab 0 always advances. Tab 1 advances only if both checks pass, and the && means doc
            // numbers and dates are checked only after series and doc types pass. Tab 2 has no
            // case, so Next does nothing there.
            switch(uiTabControl.SelectedIndex)
            {
                case 0:
                    uiTabControl.SelectedIndex++;
                    break;
                case 1:
                    if (_viewModel.ValidateSeriesAndDocTypes() && _viewModel.ValidateDocNumbersAndDates())
                        uiTabControl.SelectedIndex++;
                    break;
            }
        }

        private void uiApplyBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // The two save options skip ValidateItemFilterVars. Every other option must pass it
            // before the result is stored and DialogResult is set, which ends a ShowDialog call.
            if ((_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.SavePriceChanging) ||
                (_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.SaveSchedulePriceChanging))
            { 
                _itemPriceChangesSetupVars = _viewModel.SetupVars();
                this.DialogResult = true;
            }
            else
                if (_viewModel.ValidateItemFilterVars())
                {
                    _itemPriceChangesSetupVars = _viewModel.SetupVars();
                    this.DialogResult = true;
                }
        }

        private void uiTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the index from the event source rather than from uiTabControl directly.
            var tabControl = (TabControl)e.Source;
            switch (tabControl.SelectedIndex)
            {
                case 0:
                    // Apply is shown on the first tab only for the two save options.
                    if ((_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.SavePriceChanging) ||
                        (_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.SaveSchedulePriceChanging))
                    {
                        uiNextBt.IsEnabled = false;
                        uiApplyBt.IsVisible = true;
                    }
                    else
                        uiApplyBt.IsVisible = false;

                    uiNextBt.IsEnabled = true;
                    uiPreviousBt.IsEnabled = false;
                    break;
                case 1:
                    // For GroupPriceChanging, setting the index to 2 raises this handler again, so
                    // case 2 sets the buttons. The break stops the rest of case 1 from changing
                    // them.
                    if (_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.GroupPriceChanging)
                    {
                        tabControl.SelectedIndex = 2;
                        uiVariationPanel.Visibility = Visibility.Collapsed;
                        break;
                    }
                    // ClearPriceChangedSource ends on tab 1 with Apply. Other options continue to
                    // tab 2 with the variation panel shown.
                    if (_viewModel.SelectedSetupOption == ItemPricesChangesSetupOption.ClearPriceChangedSource)
                    {
                        uiNextBt.IsEnabled = false;
                        uiApplyBt.IsVisible = true;
                    }
                    else
                    {
                        uiNextBt.IsEnabled = true;
                        uiApplyBt.IsVisible = false;
                        uiVariationPanel.Visibility = Visibility.Visible;
                    }
                    uiPreviousBt.IsEnabled = true;
                    break;
                case 2:
                    // The last tab allows only Apply and going back.
                    uiApplyBt.IsVisible = true;
                    uiNextBt.IsEnabled = false;
                    uiPreviousBt.IsEnabled = true;
                    break;
            }
        }
    }
}
