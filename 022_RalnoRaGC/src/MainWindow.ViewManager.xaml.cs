/*
 * Registers CRM view factories, search engines and a custom menu item, turns a data sync shutdown
 * request into an application shutdown, and manages the document views shown in the window. Every
 * open view is tracked in the shared _loadedViews dictionary, keyed by ViewId. AppendView wraps a
 * view in a DocumentPanel, adds it to ViewContainer and registers it. ShowView brings a registered
 * panel back and activates it. CloseView removes the panel, unregisters the view, and either tears
 * down its view model or keeps it cached. ChangeUser and LockScreen show a login dialog, then
 * close closable views and refresh the state that depends on the user.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Ribbon;
using MahApps.Metro.Controls;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Timers;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;
using RalnoRa.Business;
using RalnoRa.DataSync;
using RalnoRa.Framework.Search;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Factories;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.PivotGrid;
using RalnoRa.Data;
using System.Reflection.Emit;
using DevExpress.Data.Filtering;
using RalnoRa.Entities;
using RalnoRa.Plugins.Manager;
using RalnoRa.GC.Reports.Utils;
using static RalnoRa.GC.Reports.Utils.ReportGlobalVars;
using DevExpress.XtraScheduler.Native;
using static RalnoRa.Framework.SensitiveDataManager;

namespace RalnoRa.GC
{
    /// <summary>
    /// Lógica de interacção para MainWindow.xam
    /// </summary>
    public partial class MainWindow : DXRibbonWindow, IViewManager
    {

        #region Constructors

        /// <summary>
        /// Maps each CRM view model type to the factory that CrmViewService uses to build its view.
        /// The web view model is mapped only when SolroMex.ClientVat is exactly "500000000".
        /// </summary>
        private void SetupCrmViewService()
        {
            CrmViewService.Register<CustomerViewModel>(new CRMCustomerViewModelFactory());
            CrmViewService.Register<EntityContactsViewModel>(new CRMCustomerContactsFactory());
            CrmViewService.Register<EntityAddressViewModel>(new CRMEntityAddressFactory());
            CrmViewService.Register<CrmHistoryViewModel>(new CRMCrmHistoryViewModelFactory());
            CrmViewService.Register<CrmSummaryViewModel>(new CRMCrmSummaryViewModelFactory());
            CrmViewService.Register<CrmSalesViewModel>(new CRMCrmSalesViewModelFactory());
            CrmViewService.Register<CrmPaymentsViewModel>(new CRMCrmPaymentsViewModelFactory());
            CrmViewService.Register<ReportViewModel>(new CRMReportViewFactory());
            CrmViewService.Register<ChartReportViewModel>(new CRMChartSetupViewFactory());
            CrmViewService.Register<CovenantsAgreementViewModel>(new RalnoRa.GC.Factories.CRMCovenantsAgreementViewFactory());

            // This is an ordinal string comparison. Any other value, including null, skips the
            // registration.
            if (SolroMex.ClientVat == "500000000")
            {
                CrmViewService.Register<RalnoRa.GC.Views.CRMWebViewModel>(new CRMWebViewModelFactory());
            }
        }

        /// <summary>
        /// Registration and initialization run on a BackgroundWorker thread, so this method returns
        /// at once. No RunWorkerCompleted handler is attached, so nothing here waits for the search
        /// service to be ready or sees an exception it throws.
        /// </summary>
        private void SetupSearchService()
        {
            BackgroundWorker Worker = new BackgroundWorker();
            Worker.DoWork += (doSender, doE) =>
            {
                SearchEngineManager.Register(new LuceneSearchService());
                // ViewModel.Menu is read inside the lambda, so its value is taken on the worker
                // thread at the moment DoWork runs, not when the worker is created.
                SearchEngineManager.Register(new CommandSearchEngine(ViewModel.Menu));
                SearchEngineManager.InitializeService();
            };
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// The factory is registered under the enum member's name. Enum.GetName returns
        /// "DocumentIdentifier" for CustomMenuItemIdentifier.DocumentIdentifier, so that string is
        /// the lookup key.
        /// </summary>
        private void SetupCustomMenuItemService()
        {
            RalnoRa.Framework.CustomMenuItemIdentifier docIdenfifier = CustomMenuItemIdentifier.DocumentIdentifier;

            CustomMenuItemService.Register(Enum.GetName(typeof(CustomMenuItemIdentifier), docIdenfifier), new DocIdentifierMenuItemViewFactory());
        }

        #endregion


        #region DataSyncService

        /// <summary>
        /// Stores the shutdown reason and sets _mustShutdown. A null or empty reason is replaced by
        /// the translated "service stopped" message. If the window has already been activated, the
        /// message is shown and the application stops immediately. Otherwise shutdown is deferred
        /// to a polling timer until activation happens.
        /// </summary>
        private void DataSyncService_ShutdownRequest(object sender, ShutdownRequestEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Reason))
            {
                _shutDownReason = RalnoRa.Utils.Localization.Language.Translate(RalnoRa.Utils.Messages.MessageIndex.Max_Version_Service_Stopped);
            }
            else
            {
                _shutDownReason = e.Reason;
            }

            _mustShutdown = true;

            if (_alreadyActivated)
            {
                MessageDispatcher.Show(_shutDownReason);
                try
                {
                    (sender as XDDataSyncService).Dispose();
                }
                catch { }
                Shutdown.Now();
            }
            else
            {
                // This is a System.Timers.Timer (see the alias at the top). AutoReset is left at
                // its default of true, so Elapsed fires every 1000 ms on a thread-pool thread
                // until T_Elapsed disposes the timer. The timer is not stored anywhere; T_Elapsed
                // reaches it through sender.
                Timer t = new Timer();
                t.Interval = 1000;
                t.Elapsed += T_Elapsed;
                t.Start();
            }
        }

        /// <summary>
        /// Each tick does nothing while _alreadyActivated is false, so the timer keeps firing. On
        /// the first tick after activation it stops the timer, shows the stored reason, disposes
        /// GlobalVars.GlobalSyncService rather than the event's sender, and shuts down.
        /// </summary>
        private void T_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_alreadyActivated)
            {
                (sender as Timer).Dispose();
                MessageDispatcher.Show(_shutDownReason);
                try
                {
                    GlobalVars.GlobalSyncService.Dispose();
                }
                catch { }
                Shutdown.Now();
            }
        }
        #endregion DataSyncService

        #region View Manager


        /// <summary>
        /// A new ResourceDictionary is loaded from the DocumentPanelTemplate XAML on every call,
        /// and the panel is taken from its "DocumentPanel" key. Setup happens in two phases. The
        /// synchronous phase configures the panel, registers the view, builds the ribbon and adds
        /// the panel to ViewContainer. The deferred dispatcher phase sets the content, activates
        /// the panel and closes the waiting dialog.
        /// </summary>
        public void AppendView(ViewModelBase ViewModel, RalnoRa.Framework.IView view)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("/RalnoRa.GC;component/DataTemplates/DocumentPanelTemplate.xaml", UriKind.RelativeOrAbsolute);
            DocumentPanel panel = (DocumentPanel) dictionary["DocumentPanel"];

            CancellationTokenSource cancellationToken = null;

            try
            {
                // The waiting dialog stays visible until this token is cancelled, which happens at
                // the end of the dispatched action.
                cancellationToken = WaitingDialog.ShowWaitingDialog();

                panel.DataContext = ViewModel;
                panel.CloseCommand = new CloseViewCommand(view);
                // The close button follows view.ViewModel.CanBeClosed, not the ViewModel
                // parameter. A panel that cannot be closed also cannot be floated.
                panel.ShowCloseButton = view.ViewModel.CanBeClosed;

                if (!panel.ShowCloseButton)
                {
                    panel.AllowFloat = false;
                }

                // RegisterView is called again in the dispatched action. AddView ignores an id
                // that is already registered, so the second call only has an effect if this try
                // block threw before reaching here.
                RegisterView(view);

                // This handler removes itself in ViewModel_ViewClosureRequest, so each AppendView
                // subscription handles at most one closure request.
                ViewModel.ViewClosureRequest += new ViewClosureRequestEventHandler(ViewModel_ViewClosureRequest);

                if (view.Ribbon != null && ViewModel.RibbonMenu != null)
                {
                    // The ribbon is built only when the view has a Ribbon and the view model has a
                    // RibbonMenu. The tuple pairs the ViewId with the ribbon caption.
                    RibbonBuilder.BuildRibbon(view.Ribbon as RibbonControl, ViewModel.RibbonMenu, ViewModel.Menu.Caption, new Tuple<string, string>(ViewModel.ViewId, ViewModel.RibbonMenu.Caption), false);
                }

                // The panel joins the container while its Content is still empty. The view is
                // attached later by the dispatched action.
                ViewContainer.Add(panel);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            // BeginInvoke at Send priority queues the action ahead of lower-priority dispatcher
            // work, but it still runs after AppendView returns. It runs even if the try block
            // above failed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                panel.Content = view;

                try
                {
                    panel.ActivateCommand.Execute(null);

                    if (view.Ribbon != null)
                    {
                        // Marks the panel so its view's ribbon merges into the main ribbon while
                        // the panel is active.
                        RibbonMergeHelper.SetMergeWithMainRibbon(panel, true);
                    }

                    // Shortcut key handlers are attached only to views whose Type is not None and
                    // which are UserControls. CloseView(IView) detaches them.
                    if (view.Type != WindowTypes.None)
                    {
                        var viewControl = view as UserControl;
                        if (viewControl != null)
                        {
                            viewControl.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
                            viewControl.KeyUp += App.ShortcutKeyManager.KeyUpShortcut;
                        }
                    }

                    RegisterView(view);

                    if (cancellationToken != null)
                    {
                        cancellationToken.Cancel();
                    }

                }
                catch (Exception exShowView) { Log.Write(exShowView); }
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// Public entry point to AddView. It ignores null views and ids that are already loaded.
        /// </summary>
        public void RegisterView(IView view)
        {
            AddView(view);
        }

        /// <summary>
        /// Attached to each view by AddView. It unregisters the view by id when the view reports it
        /// closed.
        /// </summary>
        private void view_ViewClosed(object sender, ViewClosedEventArgs e)
        {
            RemoveView(e.ViewId);
        }

        /// <summary>
        /// Does nothing for an id that is not in _loadedViews. For a registered UserControl it
        /// walks Parent from ContentPresenter to DocumentPanel. It re-adds the panel if it was
        /// taken out of ViewContainer (CloseViews does this for cached views it keeps registered),
        /// then activates the panel. The finally block makes sure the view is shown and the
        /// extension manager is notified even if the panel lookup throws.
        /// </summary>
        public void ShowView(string ViewId, object EntityObject)
        {
            if (_loadedViews.ContainsKey(ViewId))
            {
                IView view = _loadedViews[ViewId];

                try
                {
                    var userControl = (view as UserControl);
                    if (userControl != null)
                    {
                        DocumentPanel panelDocument = null;

                        var parent = userControl.Parent as ContentPresenter;
                        if (parent != null)
                        {
                            var documentPanel = parent.Parent as DocumentPanel;

                            if (documentPanel != null)
                                panelDocument = documentPanel;
                        }

                        if (panelDocument != null)
                        {
                            if (!ViewContainer.Items.Contains(panelDocument))
                            {
                                ViewContainer.Add(panelDocument);
                            }

                            uiLayoutManager.DockController.Activate(panelDocument);
                        }
                    }
                }
                catch { }
                finally
                {
                    // A null entity selects the parameterless Show. Otherwise the entity is passed
                    // to Show(object).
                    if (EntityObject == null)
                    {
                        view.Show();
                        SimpleViewExtensionManager.ShowView(view.ViewModel);
                    }
                    else
                    {
                        view.Show(EntityObject);
                        SimpleViewExtensionManager.ShowView(view.ViewModel);
                    }
                }
            }

        }

        /// <summary>
        /// Shows a view without registering it or touching ViewContainer. A null view is ignored.
        /// </summary>
        public void ShowNewView(object EntityObject, IView view)
        {
            if (view != null)
            {
                if (EntityObject != null)
                {
                    view.Show(EntityObject);
                    SimpleViewExtensionManager.ShowView(view.ViewModel);
                }
                else
                {
                    view.Show();
                    SimpleViewExtensionManager.ShowView(view.ViewModel);

                }
            }
        }

        /// <summary>
        /// Returns null for an id that is not registered, instead of throwing as the dictionary
        /// indexer would.
        /// </summary>
        public IView GetView(string ViewId)
        {
            if (_loadedViews.ContainsKey(ViewId))
            {
                return _loadedViews[ViewId];
            }

            return null;
        }

        /// <summary>
        /// Unsubscribes before closing, using the sender cast to ViewModelBase. Delegate removal
        /// matches on target and method, so the newly constructed handler removes the one added in
        /// AppendView.
        /// </summary>
        public void ViewModel_ViewClosureRequest(object sender, ViewClosureRequestEventArgs e)
        {

            ((ViewModelBase)sender).ViewClosureRequest -= new ViewClosureRequestEventHandler(ViewModel_ViewClosureRequest);
            CloseView(e.ViewId);
        }

        /// <summary>
        /// Does nothing for an unknown id. Cache eligibility is checked in this order: an
        /// ICachedViewModel decides through its Cached flag. An EntityListViewModel is judged by
        /// the type of its BaseViewModel, and only if that type explicitly allows caching. Any
        /// other view model is judged by its own type, and only if the instance explicitly allows
        /// caching.
        /// </summary>
        private void CloseView(string ViewId)
        {
            if (_loadedViews.ContainsKey(ViewId))
            {
                IView view = _loadedViews[ViewId];

                bool keepLoaded = false;

                if (view.ViewModel is ICachedViewModel)
                {
                    keepLoaded = ((ICachedViewModel)view.ViewModel).Cached;
                }
                else if (view.ViewModel is EntityListViewModel)
                {
                    keepLoaded = ViewHelper.AllowsCache(((EntityListViewModel)view.ViewModel).BaseViewModel.GetType(), ViewCacheOptions.OnlyWhenTypeExplicitlyAllows);
                }
                else
                {
                    keepLoaded = ViewHelper.AllowsCache(view.ViewModel.GetType(), ViewCacheOptions.OnlyWhenInstanceExplicitlyAllows);
                }

                // Expects the hosting structure AppendView creates: a UserControl inside a
                // ContentPresenter inside a DocumentPanel. A view hosted any other way makes these
                // casts throw.
                var userControl = ((UserControl)view).Parent;
                var item = ((ContentPresenter)userControl).Parent;
                DocumentPanel panelDocument = (DocumentPanel)item;

                ViewContainer.Remove(panelDocument);

                // The view is unregistered before its view model is torn down. Later lookups by
                // this id therefore find nothing, even for a cached view model.
                RemoveView(view);

                // A view that is not kept gets OnViewClosed. A cached one only has ClearLinks
                // called, so its view model survives for reuse.
                if (!keepLoaded)
                {
                    view.ViewModel.OnViewClosed();
                }
                else
                {
                    view.ViewModel.ClearLinks();
                }


                // Calls the IView overload, which saves layout settings, detaches handlers and
                // bindings, and finally calls view.Close.
                CloseView(view);


            }
        }

        public bool ViewExists(string ViewId)
        {
            return _loadedViews.ContainsKey(ViewId);
        }

        /// <summary>
        /// The first registration for a ViewId wins. A duplicate id is ignored and gets no second
        /// ViewClosed subscription, which keeps one handler per registered view.
        /// </summary>
        private void AddView(IView view)
        {
            if (view != null && !_loadedViews.ContainsKey(view.ViewId))
            {
                _loadedViews.Add(view.ViewId, view);
                view.ViewClosed += new EventHandler<ViewClosedEventArgs>(view_ViewClosed);
            }
        }

        /// <summary>
        /// Dictionary.Remove returns false for a missing key, so unregistering a view that is not
        /// loaded does not throw. A null view, such as non-view panel content passed in by
        /// CloseViews, is ignored.
        /// </summary>
        private void RemoveView(IView view)
        {
            if (view != null)
            {
                _loadedViews.Remove(view.ViewId);
                view.ViewClosed -= new EventHandler<ViewClosedEventArgs>(view_ViewClosed);
            }
        }

        /// <summary>
        /// Null or empty ids and ids that are not registered are ignored. Calling this after the
        /// view has already been removed therefore has no effect.
        /// </summary>
        private void RemoveView(string viewId)
        {
            if (!string.IsNullOrEmpty(viewId) && _loadedViews.ContainsKey(viewId))
            {
                IView currentView = _loadedViews[viewId];

                _loadedViews.Remove(viewId);
                currentView.ViewClosed -= new EventHandler<ViewClosedEventArgs>(view_ViewClosed);
            }
        }

        /// <summary>
        /// After showing the view, activation is attempted by casting the view itself to
        /// DocumentPanel. Any exception is discarded, so activation happens only when the view
        /// object is a DocumentPanel.
        /// </summary>
        public void Show(IView view)
        {
            view.Show();

            try
            {
                ((DocumentPanel)view).ActivateCommand.Execute(null);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as Show(IView), except the entity is passed to view.Show.
        /// </summary>
        public void Show(IView view, object entity)
        {
            view.Show(entity);

            try
            {
                ((DocumentPanel)view).ActivateCommand.Execute(null);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// For an IViewConfig that has a DockLayoutManager, every float group is opened and the
        /// view's settings are saved. Then each LayoutPanel in the "ReportsPanel" group whose
        /// content is an IViewConfig saves its own settings. Any exception in these steps, or in
        /// detaching handlers and bindings, is caught. view.Close is outside the try, so it always
        /// runs.
        /// </summary>
        public void CloseView(IView view)
        {
            try
            {
                if (view is IViewConfig)
                {
                    IViewConfig viewConfig = (IViewConfig)view;

                    if (viewConfig.DockLayoutManager != null)
                    {
                        DockLayoutManager dockLayoutManager = (DockLayoutManager)viewConfig.DockLayoutManager;

                        foreach (var floatgroup in dockLayoutManager.FloatGroups)
                        {
                            floatgroup.IsOpen = true;
                        }

                        viewConfig.SaveSettings();

                        var reportsGrp = dockLayoutManager.GetItem("ReportsPanel");
                        if (reportsGrp != null)
                        {
                            // Expects the item named "ReportsPanel" to be a TabbedGroup. Any other
                            // type throws here and skips the remaining cleanup in the try block.
                            var tGroup = (TabbedGroup)reportsGrp;
                            foreach (BaseLayoutItem item in tGroup.Items)
                            {
                                if (item is LayoutPanel && (item as LayoutPanel).Content is IViewConfig)
                                {
                                    ((item as LayoutPanel).Content as IViewConfig).SaveSettings();
                                }
                            }
                        }
                    }
                }

                (view as UserControl).PreviewKeyDown -= App.ShortcutKeyManager.KeyDownShortcut;
                (view as UserControl).KeyUp -= App.ShortcutKeyManager.KeyUpShortcut;

                // ClearAllBindings removes the bindings on the control. The DataContext binding is
                // then cleared explicitly as well.
                var user = view as UserControl;
                BindingOperations.ClearAllBindings(user);
                BindingOperations.ClearBinding(user, UserControl.DataContextProperty);
            }
            catch (Exception e)
            {
            }
            view.Close();
        }

        private void changeUser_ItemClick(object sender, ItemClickEventArgs e)
        {
            ChangeUser();
        }

        private void blockUser_ItemClick(object sender, ItemClickEventArgs e)
        {
            LockScreen();
        }

        /// <summary>
        /// Dims the window to 0.2 opacity and hides _webBrowser while the modal login dialog is
        /// open. ShowDialog returns a nullable bool, and Equals(true) is false for both false and
        /// null. Cancelling only restores the window. Success rebuilds everything that depends on
        /// the user: views, caches, sensitive data, menus, scheduler, tasks, panels, preferences
        /// and theme.
        /// </summary>
        public void ChangeUser()
        {
            App.ContextWindow().Opacity = 0.2;
            if (_webBrowser != null)
            {
                _webBrowser.Visibility = System.Windows.Visibility.Collapsed;
            }

            RalnoRa.GC.Views.ChangeUserLoginView changeUserLogin = new RalnoRa.GC.Views.ChangeUserLoginView(true);
            if (changeUserLogin.ShowDialog().Equals(true))
            {
                App.ContextWindow().Opacity = 1;
                if (_webBrowser != null)
                {
                    _webBrowser.Visibility = System.Windows.Visibility.Visible;
                }

                // Order matters here. Open views and cached views are closed first, then sensitive
                // data is reloaded, and only then are cached views preloaded. The preloaded views
                // are therefore built after the Load call has run.
                CloseViews();
                ViewHelper vWrap = new ViewHelper();
                vWrap.CloseAllCachedViews();


                SensitiveDataManager.Load(true);

                vWrap.PreloadCachedViews();
                viewModel.RaisePropertyChanged("CurrentUser");
                viewModel.RaisePropertyChanged("IsAdministrator");

                // The favorites configuration is replaced with a fresh instance before
                // ConfigProvider fills it, so nothing from the previous user's favorites object is
                // kept.
                GlobalVars.MenuFavoritesConfig = new FavoritesMenuConfig();
                ConfigProvider configProv = new ConfigProvider();

                configProv.Get(GlobalVars.MenuFavoritesConfig);

                // Each menu refresh is followed by an OnMenuChanged call that names the ribbon
                // group or page it changed.
                viewModel.RefreshScriptsMenu();
                MainWindowViewModel.OnMenuChanged(this, "ScriptsGroup", null);

                viewModel.RefreshDynamicReportsMenu();
                MainWindowViewModel.OnMenuChanged(this, "DynamicReportsGroup", null);

                viewModel.RefreshDynamicPivotReportsMenu();
                MainWindowViewModel.OnMenuChanged(this, "DynamicPivotReportsGroup", null);

                viewModel.CreateFavoritesMenu();
                MainWindowViewModel.OnMenuChanged(this, "FavoritesPage", null);

                viewModel.BuildDynamicDashboard();
                MainWindowViewModel.OnMenuChanged(this, "DynamicDashboard", null);

                // After the ribbon is refreshed, "TablesMenu" is selected as the active ribbon
                // page.
                RibbonBuilder.Refresh(MainMenu);
                MainMenu.SelectedPageName = "TablesMenu";
                viewModel.SchedulerVM.ChangeUser();

                MainWindowViewModel.ChangeUserTasksData();

                SetWelcomePanel(true);
                SetDashboardPanel(true);

                VerifyPanels();

                // Applies the same preference-derived settings that ShowUserPreferences applies
                // after the preferences dialog.
                viewModel.CanMinimizeRibbon = viewModel.CurrentUser.Preferences.CanColapseMenu;
                viewModel.ShowDocumentsByNature = viewModel.CurrentUser.Preferences.ShowDocumentsByNature;
                viewModel.UpdateShowResourceImage();
                viewModel.CheckCovenantAgreementsAtStartUpFlag();
                SetRibbonMinimizeButtonVisibility();
                viewModel.CheckPreferences();

                GlobalVars.LoadFilterAndViewsSettings();
                GlobalVars.LoadUserTasksPermissions();

                ReportGlobalVars.LoadParametersConfig();


                // The theme changes only when the user's theme differs from the current one and is
                // not empty. If applying it throws, the error is logged and the current theme
                // stays.
                if (ApplicationThemeHelper.ApplicationThemeName != SystemSettings.CurrentUser.Preferences.UserTheme)
                {
                    if (!String.IsNullOrEmpty(SystemSettings.CurrentUser.Preferences.UserTheme))
                    {
                        try
                        {
                            ApplicationThemeHelper.ApplicationThemeName = SystemSettings.CurrentUser.Preferences.UserTheme;
                        }
                        catch (Exception ex)
                        { Log.Write(ex); }
                    }
                }
            }
            else
            {
                App.ContextWindow().Opacity = 1;
                if (_webBrowser != null)
                {
                    _webBrowser.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Blurs the window with radius 12 and hides _webBrowser while the login dialog runs.
        /// Passing false to ChangeUserLoginView distinguishes this lock from a user change. A
        /// successful login removes the blur, closes closable views and refreshes the ribbon. Any
        /// other result sets _mustShutdown and closes the window, leaving the blur in place.
        /// </summary>
        public void LockScreen()
        {
            Window w = App.ContextWindow();

            BlurEffect myEffect2 = new BlurEffect();
            myEffect2.Radius = 12;
            w.Effect = myEffect2;

            if (_webBrowser != null)
            {
                _webBrowser.Visibility = System.Windows.Visibility.Collapsed;
            }

            RalnoRa.GC.Views.ChangeUserLoginView changeUserLogin = new RalnoRa.GC.Views.ChangeUserLoginView(false);
            if (changeUserLogin.ShowDialog().Equals(true))
            {
                // Opacity is reset to 1 as well, so the window is fully visible even if an earlier
                // step left it dimmed.
                w.Opacity = 1;
                w.Effect = null;

                if (_webBrowser != null)
                {
                    _webBrowser.Visibility = System.Windows.Visibility.Visible;
                }

                CloseViews();
                viewModel.RaisePropertyChanged("CurrentUser");

                RibbonBuilder.Refresh(MainMenu, viewModel.SalesDocumentsGroup);
                MainMenu.SelectedPageName = "TablesMenu";
            }
            else
            {
                _mustShutdown = true;
                this.Close();
            }

        }

        /// <summary>
        /// Iterates from the last index down so that RemoveAt(i) only shifts items that have
        /// already been visited. Panels named "WelcomePage" or "Dashboard", compared without regard
        /// to case, are kept, as are views whose model cannot be closed. A cacheable closable view
        /// loses its panel but stays in _loadedViews, so ShowView can add the panel back.
        /// </summary>
        private void CloseViews()
        {
            for (int i = ViewContainer.Items.Count - 1; i >= 0; i--)
            {
                if (ViewContainer.Items[i] is DocumentPanel panel)
                {
                    if (panel.Name != null)
                    {
                        if (!panel.Name.Equals("WelcomePage", StringComparison.InvariantCultureIgnoreCase) &&
                            !panel.Name.Equals("Dashboard", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (panel.Content is IView view)
                            {
                                if (view.ViewModel.CanBeClosed)
                                {
                                    string viewId = view.ViewId;
                                    ViewContainer.Items.RemoveAt(i);

                                    // Panels that have a name check cacheability by view model
                                    // type, while the unnamed branch below passes the view model
                                    // instance.
                                    if (!ViewHelper.AllowsCache(view.ViewModel.GetType()))
                                    {
                                        // The view is unregistered only when the view model
                                        // accepts the closure request. Otherwise it stays in
                                        // _loadedViews even though its panel has been removed.
                                        if (view.ViewModel.RaiseViewClosureRequest(true))
                                        {
                                            RemoveView(viewId);


                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Content that is not an IView becomes null in RemoveView, which
                                // ignores it, so only the panel is removed.
                                ViewContainer.Items.RemoveAt(i);
                                RemoveView(panel.Content as IView);
                            }
                        }
                    }
                    else
                    {
                        if (panel.Content is IView)
                        {
                            IView view = (IView)panel.Content;

                            if (view.ViewModel.CanBeClosed)
                            {
                                ViewContainer.Items.RemoveAt(i);

                                string viewId = view.ViewId;

                                if (!ViewHelper.AllowsCache(view.ViewModel))
                                {
                                    if (view.ViewModel.RaiseViewClosureRequest(true))
                                    {
                                        RemoveView(viewId);
                                    }
                                }
                            }
                        }
                        else
                        {
                            ViewContainer.Items.RemoveAt(i);
                            RemoveView(panel.Content as IView);
                        }
                    }
                }
            }
        }

        private void exit_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Static because _loadedViews is shared. Every loaded view whose runtime type exactly
        /// matches iView's type and which implements IViewConfig reloads its default settings.
        /// ViewSettingReset is then raised with iView as sender, if anything is subscribed.
        /// </summary>
        public static void ResetLoadedViewSettings(IView iView)
        {
            foreach (KeyValuePair<string, IView> kvp in _loadedViews)
            {
                if (kvp.Value.GetType().Equals(iView.GetType())
                    && kvp.Value is IViewConfig)
                {
                    (kvp.Value as IViewConfig).LoadSettings(LoadSettingsMode.RestoreDefault);
                }
            }

            if (MainWindowViewModel.ViewSettingReset != null)
            {
                MainWindowViewModel.ViewSettingReset(iView, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Raised by the view model. It opens the same preferences dialog as the ribbon item below.
        /// </summary>
        void viewModel_PreferencesRequest(object sender, EventArgs e)
        {
            ShowUserPreferences();
        }

        private void preferences_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowUserPreferences();
        }

        /// <summary>
        /// Requires the "PreferencesConfigs" action permission; without it, a warning is shown
        /// instead of the dialog. AllowMultipleViews and WelcomePanel are captured before
        /// LoadUserPreferences so the old and new values can be compared. A changed welcome panel
        /// rebuilds the container panels.
        /// </summary>
        private void ShowUserPreferences()
        {
            if (SystemSettings.CurrentUser.CheckActionPermission("PreferencesConfigs"))
            {
                Window w = new RalnoRa.GC.Views.PreferencesView();
                w.ShowDialog();
                // DialogResult is a nullable bool. Only an explicit true applies the changes;
                // false or null leaves everything as it was.
                if (w.DialogResult == true)
                {
                    bool keepMultipleView = SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
                    string stringWelcome = SystemSettings.CurrentUser.Preferences.WelcomePanel;

                    viewModel.LoadUserPreferences();

                    if (stringWelcome != SystemSettings.CurrentUser.Preferences.WelcomePanel)
                    {
                        MainWindowViewModel.SetViewContainerPanels();
                    }

                    viewModel.CanMinimizeRibbon = viewModel.CurrentUser.Preferences.CanColapseMenu;
                    viewModel.ShowDocumentsByNature = viewModel.CurrentUser.Preferences.ShowDocumentsByNature;
                    viewModel.UpdateShowResourceImage();
                    viewModel.CheckCovenantAgreementsAtStartUpFlag();
                    SetRibbonMinimizeButtonVisibility();
                    viewModel.CheckPreferences();

                    // Runs only when AllowMultipleViews has just changed from false to true and
                    // the cache is not empty. For example, with cache keys "View_A" and
                    // "Report_B", only "View_A" is removed.
                    if (!keepMultipleView && SystemSettings.CurrentUser.Preferences.AllowMultipleViews && ViewHelper.CachedViewsCount > 0)
                    {
                        // Matching keys are copied into a list first, so the cache is not modified
                        // while its Keys are being enumerated.
                        List<string> viewKeysToClose = new List<string>();

                        foreach (string key in ViewHelper.CachedViews.Keys)
                        {
                            if (key.StartsWith("View_"))
                            {
                                viewKeysToClose.Add(key);
                            }
                        }

                        foreach (string key in viewKeysToClose)
                        {
                            ViewHelper.RemoveFromCache(key);
                        }
                    }
                }

            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(RalnoRa.Utils.Messages.MessageIndex.Security_Error), RalnoRa.Utils.Localization.Language.Translate(RalnoRa.Utils.Messages.MessageIndex.Access_Denied_Preferences_Config));
            }
        }

        /// <summary>
        /// The minimize button's visibility and AllowMinimizeRibbon both follow CanMinimizeRibbon,
        /// so hiding the button also stops the ribbon from being minimized.
        /// </summary>
        private void SetRibbonMinimizeButtonVisibility()
        {
            if (viewModel.CanMinimizeRibbon)
            {
                MainMenu.MinimizationButtonVisibility = RibbonMinimizationButtonVisibility.Visible;
            }
            else
            {
                MainMenu.MinimizationButtonVisibility = RibbonMinimizationButtonVisibility.Collapsed;
            }

            MainMenu.AllowMinimizeRibbon = viewModel.CanMinimizeRibbon;
        }

        /// <summary>
        /// Refreshes the documents menu only when the current user shows documents by nature.
        /// Otherwise the event is ignored.
        /// </summary>
        public void UpdateDocumentsTab(object sender, EventArgs e)
        {
            if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature)
            {
                viewModel.RefreshDocumentsMenu();
            }
        }
    }
}
