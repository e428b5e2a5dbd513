/*
 * Registers every dashboard widget factory under a string key and manages the views cached in
 * _loadedViews, which is keyed by view id. A view is first wrapped in a document panel by
 * PreloadView. Later, ShowCachedView finds that panel again through the view's parents, puts it
 * back into ViewContainer and activates it. ReplaceViewId, GetLoadedViews and the close-all button
 * work on the same cache. The rest handles the POS-mode popup, the toggling notification panel
 * (closed by one-shot mouse and Escape handlers) and the ISubscriber hook that rebuilds the
 * dashboard when a Preferences change is published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Ribbon;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Grid = System.Windows.Controls.Grid;
using Microsoft.Win32;
using Emgu.CV;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils.WaitingDialog;
using Utils;
using RalnoRa.GC.Utils;
using RalnoRa.GC.ViewModel;
using RalnoRa.GC.Widgets;
using RalnoRa.UI;
using RalnoRa.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.POS;
using RalnoRa.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using DevExpress.Xpf.Scheduler;
using RalnoRa.Plugins.Manager;
using RalnoRa.GC.Factories;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.GC.Reports.ChartReports;
using RalnoRa.Entities;
using System.Net.NetworkInformation;
using ViewModelBase = RalnoRa.Framework.ViewModelBase;

namespace RalnoRa.GC
{
    public partial class MainWindow : DevExpress.Xpf.Ribbon.DXRibbonWindow, IViewManager, ISubscriber
    {
        /// <summary>
        /// The first argument of each Register call is the key the widget service stores. The
        /// string passed to the factory is a separate value, and in several lines it differs from
        /// the key, so renaming one does not rename the other. Chart widgets get a chart icon path
        /// and report widgets get the table icon.
        /// </summary>
        private void SetupWidgetService()
        {
            // Registro de los Widgets
            WidgetService.Register("TotalSalesByMonthChartReportWidget", new ChartReportWidgetFactory<TotalSalesByMonthChartReport>("TotalSalesByMonthForCustomerChartReportWidget", "charts/Bar.png"));
            WidgetService.Register("TotalSalesByYearChartReportWidget", new ChartReportWidgetFactory<TotalSalesByYearChartReport>("TotalSalesByYearChartReportWidget", "charts/Bar.png"));
            WidgetService.Register("TotalSalesByFamilyChartReportWidget", new ChartReportWidgetFactory<TotalSalesByFamilyChartReport>("TotalSalesByFamilyChartReportWidget", "charts/Pie.png"));
            WidgetService.Register("TotalSalesBySalesmanChartReportWidget", new ChartReportWidgetFactory<TotalSalesBySalesmanChartReport>("TotalSalesBySalesmanChartReportWidget", "charts/Bar.png"));
            WidgetService.Register("TotalSalesByMonthForCustomerChartReportWidget", new ChartReportWidgetFactory<TotalSalesByMonthForCustomerChartReport>("TotalSalesByMonthForCustomerChartReportWidget", "charts/Line.png"));
            WidgetService.Register("TotalMonthlySalesChartReportWidget", new ChartReportWidgetFactory<TotalMonthlySalesChartReport>("TotalMonthlySalesChartReportWidget", "charts/Bar.png"));
            WidgetService.Register("TotalReceiptsByMonthForCustomerChartReportWidget", new ChartReportWidgetFactory<TotalReceiptsByMonthForCustomerChartReport>("TotalReceiptsByMonthForCustomerChartReportWidget", "charts/Line.png"));
            WidgetService.Register("TopCustomersReportByYearChartWidget", new ChartReportWidgetFactory<TopSalesByCustomerYearChartReport>("TopCustomersReportByYearChartWidget", "charts/Bar.png"));
            WidgetService.Register("TopCustomersDebitChartReportWidget", new ChartReportWidgetFactory<TopCustomersDebitChartReport>("TopCustomersDebitChartReportWidget", "charts/Bar.png"));
            WidgetService.Register("TopSuppliersYearChartReportWidget", new ChartReportWidgetFactory<TopSuppliersYearChartReport>("TopSuppliersYearChartReportWidget", "charts/Bar.png"));
            WidgetService.Register("TopSuppliersDebitChartReportWidget", new ChartReportWidgetFactory<TopSuppliersDebitChartReport>("TopSuppliersDebitChartReportWidget", "charts/Bar.png"));
            WidgetService.Register("CustomerAgeBalanceChartWidget", new ChartReportWidgetFactory<GlobalCustomerAgeBalanceChartReport>("CustomerAgeBalanceChartWidget", "charts/Pie.png"));
            WidgetService.Register("BusinessAccountTopLedgersByHeadingWidget", new ChartReportWidgetFactory<BusinessAccountTopLedgersByHeadingChartReport>("BusinessAccountTopLedgersByHeadingWidget", "charts/Pie.png"));
            WidgetService.Register("BusinessAccountTopLedgersByCategoryWidget", new ChartReportWidgetFactory<BusinessAccountTopLedgersByCategoryChartReport>("BusinessAccountTopLedgersByCategoryWidget", "charts/Pie.png"));
            WidgetService.Register("TotalSalesAndPurchasesByMonthWidget", new ChartReportWidgetFactory<TotalSalesAndPurchasesByMonthChartReport>("TotalSalesAndPurchasesByMonthChartReport", "charts/Bar.png"));
            WidgetService.Register("TotalSalesPerDay", new ChartReportWidgetFactory<TotalSalesPerDayReport>("TotalSalesPerDayReport", "charts/Area.png"));
            WidgetService.Register("TotalPurchasesPerDay", new ChartReportWidgetFactory<TotalPurchasesPerDayReport>("TotalPurchasesPerDayReport", "charts/Area.png"));
            WidgetService.Register("SeriesOnlineIncomeChartReport", new ChartReportWidgetFactory<SeriesOnlineIncomeChartReport>("SeriesOnlineIncomeChartReport", "charts/Pie.png"));
            WidgetService.Register("CardOnlineStatusChartReport", new ChartReportWidgetFactory<CardOnlineStatusChartReport>("CardOnlineStatusChartReport", "charts/Pie.png"));
            WidgetService.Register("BarsOnlineIncomeChartReport", new ChartReportWidgetFactory<BarsOnlineIncomeChartReport>("BarsOnlineIncomeChartReport", "charts/bar.png"));
            // The key comes from nameof, so renaming the DynamicChartWidgetFactory class also
            // changes its registration key.
            WidgetService.Register(nameof(DynamicChartWidgetFactory), new DynamicChartWidgetFactory());

            // Reports Widgets
            WidgetService.Register("TopCustomersReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.TopCustomersReport>("TopCustomersReportWidget", "32x32/table.png"));
            WidgetService.Register("TopCustomersReportByYearReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.ChartReports.TopSalesByCustomerYearChartReport>("TopCustomersReportByYearReportWidget", "32x32/table.png"));
            WidgetService.Register("TopSalesByCustomerReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.TotalSalesByEntityReport>("TopSalesByCustomerReporttWidget", "32x32/table.png"));
            WidgetService.Register("CustomerAgeBalanceReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.CustomerAgeBalanceReport>("CustomerAgeBalanceReportWidget", "32x32/table.png"));
            WidgetService.Register("GlobalCustomerAgeBalanceReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.ChartReports.GlobalCustomerAgeBalanceChartReport>("GlobalCustomerAgeBalanceReportWidget", "32x32/table.png"));
            WidgetService.Register("TopSuppliersReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.TopSuppliersReport>("TopSuppliersReportWidget", "32x32/table.png"));
            WidgetService.Register("TopSuppliersDebitReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.ChartReports.TopSuppliersDebitChartReport>("TopSuppliersDebitReportWidget", "32x32/table.png"));
            WidgetService.Register("TotalBalanceBusinessAccountWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.BusinessAccountTotalsReport>("TotalBalanceBusinessAccountWidget", "32x32/table.png"));
            WidgetService.Register("BusinessAccountLedgerToDepositWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.BusinessAccountLedgerToDepositReport>("BusinessAccountLedgerToDepositWidget", "32x32/table.png"));
            WidgetService.Register("InterventionReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.InterventionWidgetReport>("InterventionReportWidget", "32x32/table.png"));
            WidgetService.Register("InterventionByStatusData", new ReportWidgetFactory<RalnoRa.GC.Reports.InterventionByStatusReport>("InterventionByStatusData", "32x32/table.png"));
            WidgetService.Register("ServiceOrderReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.ServiceOrderWidgetReport>("ServiceOrderReportWidget", "32x32/table.png"));
            WidgetService.Register("ProductionOrderReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.ProductionOrderReport>("ProductionOrderReportWidget", "32x32/table.png"));
            WidgetService.Register("ProductionOrderDetailReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.ProductionOrderDetailReport>("ProductionOrderDetailReportWidget", "32x32/table.png"));
            WidgetService.Register("TopCustomersDebitReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.ChartReports.TopCustomersDebitChartReport>("TopCustomersDebitReportWidget", "32x32/table.png"));
            WidgetService.Register("ItemsLeastSoldWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.ItemsLeastSoldReport>("ItemsLeastSoldReport", "32x32/table.png"));
            WidgetService.Register("ItemsGroupsLeastSoldWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.ItemsGroupsLeastSoldReport>("ItemsGroupsLeastSoldReport", "32x32/table.png"));
            WidgetService.Register("CustomerReturnRateWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.CustomerReturnRateReport>("CustomerReturnRateReport", "32x32/table.png"));
            WidgetService.Register("TotalsCashierAccountsWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.TotalsCashierAccountsReport>("TotalsCashierAccountsReport", "32x32/table.png"));
            WidgetService.Register("CustomerAccountWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.CustomerAccountReport>("CustomerAccountReport", "32x32/table.png"));
            WidgetService.Register("ListingPendingReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.ListingPendingReport>("ListingPendingReport", "32x32/table.png"));
            WidgetService.Register("BusinessAccountLedgerWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.BusinessAccountReport>("BusinessAccountReport", "32x32/table.png"));
            WidgetService.Register("ItemContractSalesReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.ItemContractSalesReport>("ItemContractSalesReport", "32x32/table.png"));
            WidgetService.Register("ItemContractDetailSalesReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.ItemContractDetailSalesReport>("ItemContractDetailSalesReport", "32x32/table.png"));
            WidgetService.Register("VouchersReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.VoucherReport>("VoucherReport", "32x32/table.png"));
            WidgetService.Register("IssuedDocumentsReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.IssuedDocumentsReport>("IssuedDocumentsReport", "32x32/table.png"));
            WidgetService.Register("TerminalsOnlineIncomeReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.TerminalsOnlineIncomeReport>("TerminalsOnlineIncomeReport", "32x32/table.png"));
            WidgetService.Register("BarsOnlineIncomeReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.BarsOnlineIncomeReport>("BarsOnlineIncomeReport", "32x32/table.png"));
            WidgetService.Register("CardOnlineStatusReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.CardOnlineStatusReport>("CardOnlineStatusReport", "32x32/table.png"));
            WidgetService.Register("SeriesOnlineIncomeReportWidget", new ReportWidgetFactory<RalnoRa.GC.Reports.Model.SeriesOnlineIncomeReport>("SeriesOnlineIncomeReport", "32x32/table.png"));
            // Unlike the entries above, the keys from here on do not end in "Widget", while the
            // names given to the factories do.
            WidgetService.Register("TotalPLUReport", new ReportWidgetFactory<TotalPLUReport>("TotalPLUReportWidget", "32x32/table.png"));
            WidgetService.Register("CurrentStockReport", new ReportWidgetFactory<CurrentStockReport>("CurrentStockReportWidget", "32x32/table.png"));
            WidgetService.Register("TotalByGroup", new ReportWidgetFactory<TotalByGroupReport>("TotalByGroupReportWidget", "32x32/table.png"));
            WidgetService.Register("ManualCashier", new ReportWidgetFactory<ManualCashierReport>("ManualCashierReportWidget", "32x32/table.png"));
            WidgetService.Register("AverageConsumptionByHead", new ReportWidgetFactory<AverageConsumptionByHeadReport>("AverageConsumptionByHeadReportWidget", "32x32/table.png"));
            WidgetService.Register("EcoTax", new ReportWidgetFactory<EcoTaxReport>("EcoTaxReportWidget", "32x32/table.png"));
            WidgetService.Register(nameof(DynamicReportWidgetFactory), new DynamicReportWidgetFactory());

            // Other .Net Widgets
            WidgetService.Register(nameof(WebPageWidgetFactory), new WebPageWidgetFactory());
            WidgetService.Register(nameof(ImageWidgetFactory), new ImageWidgetFactory());
            WidgetService.Register(nameof(MenuWidgetFactory), new MenuWidgetFactory());
            WidgetService.Register(nameof(NewsFeedWidgetFactory), new NewsFeedWidgetFactory());

            // Cloud Widgets
            RalnoRa.Framework.Services.CloudDashboardService.Register("ICloudDashboardService", new RalnoRa.GC.Widgets.CloudDashboardService());
            RalnoRa.GC.Widgets.CloudDashboardService.RegisterCloudWidgets();
        }


        /// <summary>
        /// Builds a document panel for a view without adding it to any container. The panel is
        /// neither stored nor returned. It is reached later only as the parent of the view's
        /// content, which is how ShowCachedView finds it. The DataContext comes from the ViewModel
        /// argument, while the close-button rule comes from view.ViewModel.
        /// </summary>
        public void PreloadView(ViewModelBase ViewModel, RalnoRa.Framework.IView view)
        {
            // A new ResourceDictionary is created on every call, so the "DocumentPanel" lookup
            // happens against a freshly loaded dictionary each time.
            var panel = (DocumentPanel)new ResourceDictionary() { Source = new Uri("/RalnoRa.GC;component/DataTemplates/DocumentPanelTemplate.xaml", UriKind.RelativeOrAbsolute) }["DocumentPanel"];

            try
            {
                panel.DataContext = ViewModel;
                panel.CloseCommand = new CloseViewCommand(view);
                panel.ShowCloseButton = view.ViewModel.CanBeClosed;

                if (panel.ShowCloseButton == false)
                {
                    panel.AllowFloat = false;
                }

                // The view's own ribbon is built only when both the view has a ribbon control and
                // the view model has a ribbon menu. The tuple pairs the view id with the ribbon
                // menu caption.
                if (view.Ribbon != null && ViewModel.RibbonMenu != null)
                {
                    Utils.RibbonBuilder.BuildRibbon(view.Ribbon as RibbonControl, ViewModel.RibbonMenu, ViewModel.Menu.Caption, new Tuple<string, string>(ViewModel.ViewId, ViewModel.RibbonMenu.Caption), false);
                }
                // Setting Content here is what makes the panel the view's ancestor. ShowCachedView
                // relies on that chain to get back from the view to this panel.
                panel.Content = view;

                // Only panels whose view has a ribbon are flagged to merge into the main window
                // ribbon.
                if (view.Ribbon != null)
                    RibbonMergeHelper.SetMergeWithMainRibbon(panel, true);
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed. The panel may then be left partly
                // configured, for example with no content assigned.
                RalnoRa.Utils.Log.Write(e);
            }
        }

        /// <summary>
        /// Reshows a view that is already in _loadedViews. An unknown ViewId does nothing at all.
        /// Inside the try, the view model and panel are refreshed. Both return paths go through the
        /// finally block, so the view's Show and the extension manager's ShowView run whether the
        /// try succeeded or threw.
        /// </summary>
        public void ShowCachedView(string ViewId, object EntityObject)
        {
            if (_loadedViews.ContainsKey(ViewId))
            {
                IView loadedView = _loadedViews[ViewId];

                try
                {
                    // Raises a change notification for the "Linked" property so that bindings on
                    // it re-read the value when the cached view comes back.
                    _loadedViews[ViewId].ViewModel.RaisePropertyChanged("Linked");
                    // The closure handler is attached each time this method runs for the view.
                    loadedView.ViewModel.ViewClosureRequest += new ViewClosureRequestEventHandler(ViewModel_ViewClosureRequest);

                    if (loadedView is UserControl)
                    {
                        UserControl userControl = loadedView as UserControl;
  
                        // Sale-type views are left without the global shortcut key handlers. All
                        // other views get PreviewKeyDown and KeyUp wired to the shortcut manager.
                        if (loadedView.Type != WindowTypes.Sale)
                        {
                            userControl.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
                            userControl.KeyUp += App.ShortcutKeyManager.KeyUpShortcut;
                        }

                        // This walks the chain set up by PreloadView: UserControl, then its
                        // ContentPresenter parent, then the DocumentPanel. If the parent is not a
                        // ContentPresenter, the as-cast yields null and the member access throws.
                        // The empty catch turns that into a plain return, and the finally still
                        // shows the view.
                        DocumentPanel panel = ((userControl.Parent as ContentPresenter).Parent as DocumentPanel);

                        if (panel != null)
                        {
                            // A panel that has been taken out of ViewContainer, for example when
                            // its document was closed, is added back before it is activated.
                            if (!ViewContainer.Items.Contains(panel))
                            {
                                ViewContainer.Add(panel);
                            }

                            uiLayoutManager.DockController.Activate(panel);
                        }
                    }
                  
                    return;
                }
                catch
                {
                    return;
                }
                finally
                {
                    // With no entity, the parameterless Show is used. Otherwise the entity is
                    // passed to Show(EntityObject). The extension manager is notified in both
                    // branches.
                    if (EntityObject == null)
                    {
                        loadedView.Show();
                        SimpleViewExtensionManager.ShowView(loadedView.ViewModel);
                    }
                    else
                    {
                        loadedView.Show(EntityObject);
                        SimpleViewExtensionManager.ShowView(loadedView.ViewModel);
                    }
                }
            }
        }



        /// <summary>
        /// Handles the intervention-edit request by creating a service order view model and a view
        /// over it. The work is delegated to the view model's InterventionEdit, and the view model
        /// is disposed right after.
        /// </summary>
        private void MainWindowViewModel_InterventionEdit(object sender, InterventionEditEventArgs e)
        {
            var viewModel = new RalnoRa.GC.Core.ViewModel.ServiceOrderViewModel();
            var view = new ServiceOrderView(viewModel);
            e = viewModel.InterventionEdit(e);
            viewModel.Dispose();
        }

        private void POSMode_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowPosWindow();
        }

        /// <summary>
        /// Does nothing while PosView is null. Otherwise it sets the global flag that marks POS as
        /// in front, shows the POS view, closes the POS-mode popup and hides the main window. Hide,
        /// not Close, is used, so the window and its cached views stay alive.
        /// </summary>
        private void ShowPosWindow()
        {
            if (PosView != null)
            {
                GlobalVars.PosInForeground = true;
                PosView.ShowView();
                MyPopup.IsOpen = false;
                Hide();
            }
        }

        /// <summary>
        /// Moves the cached view from oldViewId to newViewId, keeping the same view instance. If
        /// oldViewId is not cached, nothing happens. Afterwards ShowCachedView with the old id
        /// finds nothing and silently returns.
        /// </summary>
        public void ReplaceViewId(string oldViewId, string newViewId)
        {
            if (_loadedViews.ContainsKey(oldViewId))
            {
                var view = _loadedViews[oldViewId];
                _loadedViews.Remove(oldViewId);
                _loadedViews.Add(newViewId, view);
            }
        }

        private void buttonClosePopupPOSMode_Click(object sender, RoutedEventArgs e)
        {
            MyPopup.IsOpen = false;
        }

        /// <summary>
        /// Any window state change, such as minimize or maximize, closes the POS-mode popup.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            MyPopup.IsOpen = false;
        }

        /// <summary>
        /// The flag is cleared only when the current user has a Preferences object. The Save call
        /// still runs in either case, storing the preferences at user level, and the popup is then
        /// closed.
        /// </summary>
        private void popup_dontShowAgainLink(object sender, RoutedEventArgs e)
        {
            if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences != null)
            {
                RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.ShowPopupPOSMode = false;
            }

            ConfigHelper.Save(RalnoRa.Framework.SystemSettings.CurrentUser.Preferences, RalnoRa.Framework.SecondaryIdMode.User);
            MyPopup.IsOpen = false;
        }

        private void closeAllViews_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation is shown only when at least one view is cached. CloseViews runs
            // inside the waiting dialog only when the answer is Yes.
            if (_loadedViews.Count > 0 && MessageDispatcher.Show(Language.Translate(38804), Language.Translate(38803), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
            {
                WaitingDialog.ShowWaitingDialog(Language.Translate(38802), new Action(() => { CloseViews(); }));
            }
        }

        // Start implementation IViewManager, ISubscriber
        public string SubscriberKey
        {
            get { return this._subscriberKey; }
        }

        /// <summary>
        /// Reacts only to notifications about the Preferences type, whatever the entity or action.
        /// Each one rebuilds the dashboard panel through SetDashboardPanel(false). Every other
        /// notifying type is ignored.
        /// </summary>
        public void Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType == typeof(RalnoRa.Entities.Preferences))
            {
                SetDashboardPanel(false);
            }
        }

        public IEnumerable<Type> SubscribingTypes
        {
            get { return this._subscribingTypes; }
        }
        // End implementation IViewManager, ISubscriber

        public NotificationClientViewModel NotificationClientViewModel
        {
            // The panel picks this value up only on a button click, and only while its own
            // ViewModel is still null. A value set after the first click does not reach the panel.
            get { return _notificationClientViewModel; }
            set { _notificationClientViewModel = value; }
        }

        /// <summary>
        /// ToList returns a new list. Closing or removing cached views while iterating the result
        /// therefore does not change the collection being enumerated.
        /// </summary>
        public List<IView> GetLoadedViews()
        {
            return _loadedViews.Values.ToList();
        }

        /// <summary>
        /// Toggles the notification panel. It is placed below the status bar, using the bar's
        /// actual height as both top and bottom margin. Both close handlers are attached on every
        /// click, including the click that closes the panel. Each handler detaches a single
        /// subscription of itself when it fires.
        /// </summary>
        private void ShowNotificationButtonClick(object sender, ItemClickEventArgs e)
        {
            if (this.notificationClientView.ViewModel == null)
            {
                this.notificationClientView.ViewModel = _notificationClientViewModel;
            }

            if (System.Windows.Visibility.Visible == this.notificationClientView.Visibility)
            {
                this.notificationClientView.Close();
            }
            else
            {
                this.notificationClientView.Show(new Thickness(0, this.StatusBar.ActualHeight, 0, this.StatusBar.ActualHeight));
            }

            this.MouseDown += MainWindowMouseDown_ForNotificationPanelClose;
            this.KeyDown += MainWindowKeyDown_ForNotificationPanelClose;
        }

        /// <summary>
        /// Only Escape closes the panel. Other keys leave the handler attached.
        /// </summary>
        private void MainWindowKeyDown_ForNotificationPanelClose(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.KeyDown -= MainWindowKeyDown_ForNotificationPanelClose;
                this.notificationClientView.Close();
            }
        }

        /// <summary>
        /// Closes the notification panel when the mouse goes down outside it. The click source is
        /// resolved to a FrameworkElement first.
        /// </summary>
        private void MainWindowMouseDown_ForNotificationPanelClose(object sender, MouseButtonEventArgs e)
        {
            var originSender = e.OriginalSource as FrameworkElement;

            if (originSender == null)
            {
                // A content element such as text inside a document is mapped to its parent. Any
                // other source that is not a FrameworkElement is ignored and leaves the handler
                // attached.
                if (e.OriginalSource is FrameworkContentElement)
                {
                    originSender = (e.OriginalSource as FrameworkContentElement).Parent as FrameworkElement;
                }
                else
                {
                    return;
                }
            }

            // TryFindParent returns null when the clicked element is not inside a
            // NotificationClientView. Only such outside clicks detach the handler and close the
            // panel. Clicks inside the panel keep it open.
            if (this.notificationClientView.TryFindParent<Views.NotificationClientView>(originSender) == null)
            {
                this.MouseDown -= MainWindowMouseDown_ForNotificationPanelClose;
                this.notificationClientView.Close();
            }
        }

        /// <summary>
        /// StatusBar.ActualHeight is only meaningful after layout, so the quick view margin is set
        /// in the Loaded handler rather than in the constructor.
        /// </summary>
        private void DXRibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Ajuste de la posición del NotificationClientQuickView
            this.notificationClientQuickView.Margin = new Thickness(0, this.StatusBar.ActualHeight, 0, this.StatusBar.ActualHeight);
        }
    }
}
