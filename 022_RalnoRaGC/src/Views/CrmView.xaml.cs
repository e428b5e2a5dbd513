/*
 * Hosts a CRM screen as a docking layout in which each document panel holds a child view, keyed by
 * the ViewId stored in the panel's Tag. The view model registers each child through PreloadView,
 * which reserves a panel but may store a null view. FillViewForPanel creates that view later, when
 * its panel is first selected or, for the active panel, once loading ends, and
 * viewsBelongingToPanel records which panels have been filled. The _loadingViews flag makes
 * selection changes be ignored from View_Loaded or Show until StoppedLoading. Layout, panel order
 * and customer grid column widths are saved through the view model and config helpers, and two
 * System.Timers timers debounce the search box and the column-width save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Map;
using DevExpress.Xpf.Ribbon;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;
using System.Timers;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Model;
using RalnoRa.Utils;
using DataTable = System.Data.DataTable;
using Timer = System.Timers.Timer;
using GridColumn = DevExpress.Xpf.Grid.GridColumn;
using BaseColumn = DevExpress.Xpf.Grid.BaseColumn;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CrmView.xaml
    /// </summary>
    public partial class CrmView : UserControl, IView<CrmViewModel>, IViewConfig, IViewManager, ISubscriber
    {
        /// <summary>
        /// The child view whose configuration dialog was opened last;
        /// MainWindowViewModel_ViewSettingReset restores defaults only for loaded views of the same
        /// runtime type.
        /// </summary>
        private IView _viewToReset;
        private CrmViewModel _viewModel;
        /// <summary>
        /// ViewId to child view. The value stays null from PreloadView until FillViewForPanel
        /// creates the view, so readers must handle null entries.
        /// </summary>
        private readonly Dictionary<string, IView> _loadedViews = new Dictionary<string, IView>();
        /// <summary>
        /// ViewIds whose panels already hold their content; a ViewId missing here makes the next
        /// selection of that panel run FillViewForPanel.
        /// </summary>
        private readonly Dictionary<string, IView> viewsBelongingToPanel = new Dictionary<string, IView>();
        /// <summary>
        /// ViewId to the child view model given to PreloadView, which FillViewForPanel uses to
        /// create the view.
        /// </summary>
        private readonly Dictionary<string, ViewModelBase> _loadedViewModels = new Dictionary<string, ViewModelBase>();
        private string _subscriberKey = Guid.NewGuid().ToString();
        /// <summary>
        /// Update reacts to exactly these two notifying types.
        /// </summary>
        private List<Type> _subscribingTypes = new List<Type>() { typeof(CrmViewConfig),typeof(CrmQuery) };

        /// <summary>
        /// Search debounce timer; it is replaced on every key release, so the search runs only
        /// after 500 ms without typing.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Column-width save timer; non-null while a save is pending, so resize bursts within 5
        /// seconds share one save.
        /// </summary>
        private Timer _columnsTimer;
        /// <summary>
        /// Layout captured before saved settings are applied; LoadSettings passes it to
        /// RestoreLayout and IViewConfig.DefaultSettings exposes it.
        /// </summary>
        private EntityModelSettings _defaultSettings = null;
        /// <summary>
        /// Panel that was selected when loading finished; StoppedLoading fills and activates it.
        /// </summary>
        private DocumentPanel _activePanel;
        /// <summary>
        /// While true, crmViewsContainer_SelectedItemChanged returns at once, so panels are not
        /// filled while they are still being created and restored.
        /// </summary>
        private bool _loadingViews = false;

        public CrmView()
        {
            // InitializeComponent must run first because the handlers below use named elements
            // such as crmViewsContainer and uiLayoutManager.
            this.InitializeComponent();

            this.Loaded += View_Loaded;
            // Registers for CrmViewConfig and CrmQuery notifications; Close detaches it again.
            SubscriberManager.Attach(this);
        }

        /// <summary>
        /// The screen of a CRM view model: it is the manager the view model hands its panels to, and it follows the
        /// view model's panel requests and the main window's menu, settings and panel requests while it is open.
        /// </summary>
        public CrmView(CrmViewModel viewModel) : this()
        {
            _viewModel = viewModel;
            // FillViewForPanel reads this property back to give the view factory this instance as
            // its manager while it creates child views.
            _viewModel.ViewManager = this;
            this.DataContext = _viewModel;
            _viewModel.CheckPanelOrder += _viewModel_CheckPanelOrder;
            _viewModel.ClosePanel += _viewModel_ClosePanel;
            _viewModel.ViewsLoaded += _viewModel_ViewsLoaded;
            MainWindowViewModel.MenuChanged += MainWindowViewModel_MenuChanged;
            MainWindowViewModel.ViewSettingReset += MainWindowViewModel_ViewSettingReset;
            MainWindowViewModel.ShowPanelConfigRequest += CrmView_ShowPanelConfigRequest;
            MainWindowViewModel.CreateSingleExtraTablePanelsRequest += CrmView_CreateExtraFieldsPanelRequest;
        }

        /// <summary>
        /// Makes the panel at the 1-based position e.Order be the one tagged e.ViewId. With panels
        /// [A,B,C], Order 2 and ViewId C, B and C are swapped, giving [A,C,B].
        /// </summary>
        void _viewModel_CheckPanelOrder(object sender, CheckPanelOrderArgs e)
        {
            DocumentPanel actualPanel = crmViewsContainer.Items[e.Order - 1] as DocumentPanel;

            if ((string) actualPanel.Tag != e.ViewId)
            {
                var panel = crmViewsContainer.Items.FirstOrDefault(x => (string) x.Tag == e.ViewId) as DocumentPanel;
                var newIndex = crmViewsContainer.Items.IndexOf(panel);

                crmViewsContainer.Items.Swap(actualPanel, panel);
            }
        }

        /// <summary>
        /// Does nothing for an unknown ViewId; a panel whose view was never created is removed at
        /// once together with its entries in all three maps.
        /// </summary>
        void _viewModel_ClosePanel(object sender, ClosePanelArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                IView view = _loadedViews[e.ViewId];

                if (view == null)
                {
                    foreach (DocumentPanel docPanel in LayoutItemsHelper.GetItems(crmViewsContainer as LayoutGroup))
                    {
                        if ((string)docPanel.Tag == e.ViewId)
                        {
                            (crmViewsContainer as LayoutGroup).Remove(docPanel);
                            _loadedViews.Remove(e.ViewId);
                            _loadedViewModels.Remove(e.ViewId);
                            viewsBelongingToPanel.Remove(e.ViewId);
                        }
                    }
                    return;
                }

                // A created view goes through its view model's closure request, so
                // ViewModel_ViewClosureRequest saves its settings, closes it and drops its map
                // entries before the panel is removed below.
                view.ViewModel.RaiseViewClosureRequest(false);

                foreach (DocumentPanel docPanel in LayoutItemsHelper.GetItems(crmViewsContainer as LayoutGroup))
                {
                    if ((string)docPanel.Tag == e.ViewId)
                    {
                        (crmViewsContainer as LayoutGroup).Remove(docPanel);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the ribbon the menu change belongs to: the ribbon of the loaded child named by
        /// e.ViewId, or this screen's main ribbon when the ViewId is empty or not loaded here.
        /// </summary>
        void MainWindowViewModel_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            RibbonControl rac = this.Ribbon as RibbonControl;

            // A known child that is still null or has no RibbonControl ends the handler without
            // refreshing anything.
            if (!string.IsNullOrEmpty(e.ViewId) && _loadedViews.ContainsKey(e.ViewId))
                if ((rac = _loadedViews[e.ViewId]?.Ribbon as RibbonControl) == null)
                    return;

            // The tuple pairs the ViewId with the sender's class display name, or an empty string
            // when there is no sender.
            rac.Refresh(e.ChangedMenu, new Tuple<string, string>(e.ViewId, sender == null ? string.Empty : sender.GetType().GetClassDisplayName()));
        }

        /// <summary>
        /// Restores the default layout of every loaded view sharing _viewToReset's type; nothing
        /// happens before a configuration dialog has been opened.
        /// </summary>
        void MainWindowViewModel_ViewSettingReset(object sender, EventArgs e)
        {
            foreach (var item in _loadedViews)
            {
                if (_viewToReset != null && item.Value != null && item.Value.GetType().Equals(_viewToReset.GetType()) && item.Value is IViewConfig)
                    (item.Value as IViewConfig).LoadSettings(LoadSettingsMode.RestoreDefault);
            }
        }

        /// <summary>
        /// Runs once the view model has registered all panels; the steps must keep this order.
        /// </summary>
        void _viewModel_ViewsLoaded(object sender, EventArgs e)
        {
            // The current layout is captured as the default before LoadSettings applies saved
            // settings, so RestoreDefault later returns to the layout as first built.
            MemoryStream ms = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(ms);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            // Unhooked here so View_Loaded cannot run again once loading has finished this way.
            this.Loaded -= View_Loaded;

            _viewModel.OnViewLoaded();

            (this as IViewConfig).LoadSettings(LoadSettingsMode.All);

            // Removes the placeholder panel tagged "dummy" if PreloadView did not reuse it, and
            // remembers the selected panel so StoppedLoading can fill it.
            foreach (DocumentPanel docPanel in LayoutItemsHelper.GetItems(crmViewsContainer as LayoutGroup))
            {
                if ((string)docPanel.Tag == "dummy")
                {
                    (crmViewsContainer as LayoutGroup).Remove(docPanel);
                }
                if (docPanel.IsSelectedItem)
                {
                    _activePanel = docPanel;
                }
            }

            ((LayoutGroup)crmViewsContainer).SelectedItemChanged += crmViewsContainer_SelectedItemChanged;

            // Runs StoppedLoading through the dispatcher at Loaded priority, so queued work of
            // higher priority is processed first.
            this.Dispatcher.Invoke(DispatcherPriority.Loaded, new Action(StoppedLoading));
        }

        private void StoppedLoading()
        {
            // Fills the active panel here because its selection happened while the handler was
            // detached or suppressed.
            if (_activePanel != null && !viewsBelongingToPanel.ContainsKey((string)_activePanel.Tag))
            {
                IView view = _loadedViews[(string)_activePanel.Tag];
                FillViewForPanel(view, _activePanel);
                viewsBelongingToPanel.Add((string)_activePanel.Tag, view);
                uiLayoutManager.DockController.Activate(_activePanel);
            }

            // Watches each customer grid column's actual header width so resizes reach
            // OnColumnSizeChanged.
            foreach (var item in customerGrid.Columns)
            {
                var p = DependencyPropertyDescriptor.FromProperty(BaseColumn.ActualHeaderWidthProperty, typeof(GridColumn));
                p.AddValueChanged(item, OnColumnSizeChanged);
            }
            // Clearing the flag lets later panel selections fill and merge panels.
            _loadingViews = false;
        }

        /// <summary>
        /// Handles only the first Loaded event: it unhooks itself, marks loading as in progress and
        /// starts the view model; any exception is swallowed.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _loadingViews = true;
                this.Loaded -= View_Loaded;
                _viewModel.OnViewLoaded();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Copies the resized width into the matching view model column by field name, ignoring
        /// case; the first resize in a quiet period also starts a 5-second timer that saves all
        /// widths.
        /// </summary>
        private void OnColumnSizeChanged(object sender, EventArgs e)
        {
            if (_columnsTimer == null)
            {
                _columnsTimer = new Timer(5000);
                _columnsTimer.Elapsed += _columnsTimer_Elapsed;
                _columnsTimer.Start();
            }

            var col = (GridColumn) sender;
            Column c = _viewModel.CustomerColumns.FirstOrDefault(x =>x.FieldName.Equals(col.FieldName, StringComparison.CurrentCultureIgnoreCase));

            if (c != null)
                c.Width = col.ActualHeaderWidth;
        }

        /// <summary>
        /// Runs on a timer thread, so the width copy is posted to the grid's dispatcher; the save
        /// then runs and the timer is released, so the next resize starts a new period.
        /// </summary>
        private void _columnsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            customerGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var item in customerGrid.Columns)
                {
                    Column c = _viewModel.CustomerColumns.FirstOrDefault(x => x.FieldName.Equals(item.FieldName, StringComparison.CurrentCultureIgnoreCase));

                    if (c != null)
                        c.Width = item.ActualHeaderWidth;
                }
            }));

            _viewModel.SaveColumnSettings();
            _columnsTimer.Elapsed -= _columnsTimer_Elapsed;
            _columnsTimer.Stop();
            _columnsTimer = null;
        }

        /// <summary>
        /// Opens the configuration dialog for a loaded child that implements IViewConfig; settings
        /// are saved only when the dialog returns true, and a cancel or null result saves nothing.
        /// </summary>
        private void CrmView_ShowPanelConfigRequest(object sender, PanelConfigEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                IView view = _loadedViews[e.ViewId];

                // Remembered so a later settings reset from the main window targets views of this
                // type.
                _viewToReset = view;
                IViewConfig viewConfig = view as IViewConfig;

                if (viewConfig != null)
                {
                    bool? res = new ViewConfigView(viewConfig).ShowDialog();
                    if (res.HasValue)
                    {
                        if (res.Value.Equals(true))
                        {
                            (view as IViewConfig).SaveSettings();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the extra-table panels for a loaded child view; an unknown ViewId is ignored.
        /// </summary>
        private void CrmView_CreateExtraFieldsPanelRequest(object sender, ExtraFieldsPanelEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                Utils.Utils.CreateSingleExtraTablesPanels(_loadedViews[e.ViewId] as IViewConfig, e.DataContext, null);
            }
        }

        #region IView<CrmViewModel> Members

        public CrmViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get
            {
                return this._viewModel.ViewId;
            }
        }

        public void Show()
        {
            Show(null);
        }

        /// <summary>
        /// For view models the ViewHelper does not cache, linked views are set up again under a
        /// waiting dialog, which also sets _loadingViews until StoppedLoading clears it.
        /// </summary>
        public void Show(object entity)
        {
            if (!ViewHelper.AllowsCache(_viewModel.GetType()))
            {
                try
                {
                    WaitingDialog.ShowWaitingDialog(new Action(() =>
                    {
                        try
                        {
                            _loadingViews = true;
                            _viewModel.SetupLinkedViews();
                        }
                        catch (Exception)
                        {
                        }
                    }));
                }
                catch (Exception)
                {
                }
            }

            // The entity becomes the current customer that the linked child views follow; an
            // entity that is not an Entity is ignored because the cast failure is swallowed.
            if (entity != null)
            {
                try
                {
                    _viewModel.CurrentCustomer = (Entity) entity;
                }
                catch (Exception)
                {
                }
            }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>Closes the panels' views (their settings saved first) and leaves the main window's requests.</summary>
        public void Close()
        {
            SubscriberManager.Detach(this);
            MainWindowViewModel.MenuChanged -= MainWindowViewModel_MenuChanged;
            MainWindowViewModel.ViewSettingReset -= MainWindowViewModel_ViewSettingReset;
            MainWindowViewModel.ShowPanelConfigRequest -= CrmView_ShowPanelConfigRequest;
            MainWindowViewModel.CreateSingleExtraTablePanelsRequest -= CrmView_CreateExtraFieldsPanelRequest;
            // Views never created are null and skipped; the loop walks a copied list, so the
            // dictionary can change while views close.
            foreach (IView view in _loadedViews.Values.Where(x => x != null).ToList())
            {
                if (view is IViewConfig)
                    (view as IViewConfig).SaveSettings();
                view.Close();
            }
            _loadedViews.Clear();
            _loadedViewModels.Clear();
            viewsBelongingToPanel.Clear();
            // All three maps are empty before the view model and ViewClosed listeners are told
            // about the closure.
            _viewModel.OnViewClosed();
            ViewClosed?.Invoke(this, new ViewClosedEventArgs(ViewId));
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public WindowTypes Type
        {
            get { return WindowTypes.CRM; }
        }

        #endregion

        #region IViewManager Members

        /// <summary>
        /// Intentionally empty here; child views are registered through PreloadView instead.
        /// </summary>
        public void AppendView(ViewModelBase ViewModel, IView view)
        {
        }

        /// <summary>
        /// Configures a reserved panel: its Tag holds the ViewId that every lookup in this class
        /// uses, and the panel cannot be hidden, floated or given a context menu.
        /// </summary>
        private void BuildPanel(ViewModelBase ViewModel, IView view, DocumentPanel panel)
        {
            panel.Name = ViewModel.ModelType.Name;
            panel.AllowHide = false;
            panel.AllowFloat = false;
            panel.AllowContextMenu = false;
            panel.FloatOnDoubleClick = false;
            panel.Tag = ViewModel.ViewId;

            ICRMView icrmView = ViewModel as ICRMView;

            // Closability: a default CRM view can never close; a view model whose ExtraData is
            // true can; any other can close only when its type is not one of the configured
            // CrmViews.
            if (icrmView != null && icrmView.IsDefaultView)
            {
                panel.AllowClose = false;
            }
            else if ((ViewModel.ExtraData as bool?).GetValueOrDefault())
            {
                panel.AllowClose = true;
            }
            else
            {
                panel.AllowClose = _viewModel.CrmViews.FirstOrDefault(x => x.ViewModel.Equals(ViewModel.GetType())) == null;
            }

            panel.ShowCloseButton = panel.AllowClose;

            // For the customer view, each button of its "navigation" menu group is registered as a
            // command for that ViewId that runs this screen's Navigate.
            if (ViewModel.GetType() == typeof(CustomerViewModel))
            {
                foreach (var group in ((ViewModel as CustomerViewModel).Menu).FindGroup("navigation").Items)
                {
                    if (group is MenuButton)
                    {
                        MenuButton m = group as MenuButton;
                        CommandBroker.RegisterViewCommand(ViewModel.ViewId,
                            new DelegateCommand<CommandParameter>(m.CommandID, _viewModel.Navigate));
                    }
                }
            }

            // Only when ClientVat equals this fixed value does the contacts view get an extra menu
            // group with create-user and reset-password buttons in its first menu group.
            if (SolroMex.ClientVat == "000000000" && ViewModel.GetType() == typeof(EntityContactsViewModel))
            {
                MenuGroups rb = (ViewModel as EntityContactsViewModel).Menu;

                MenuGroup others = new MenuGroup("CommunityXDMenu", "Comunidade");
                others.Items.Add(ViewModel.CreateMenuButton("createUser", "Criar Utilizador", "create", "16x16/user-add.png", "32x32/user-add.png", (ViewModel as EntityContactsViewModel).CreateUser));
                others.Items.Add(ViewModel.CreateMenuButton("resetPassword", "Reset Password", "reset", "16x16/tools.png", "32x32/tools.png", (ViewModel as EntityContactsViewModel).ResetPassword));
                rb.Items[0].Items.Add(others);

                MainRibbon.Refresh(rb.Items[0]);
            }

            panel.ClosingBehavior = ClosingBehavior.ImmediatelyRemove;

            panel.Caption = ViewModel.Title;
            if (ViewModel.Linked)
            {
                panel.CaptionImage = new BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/link.png"));
                panel.CaptionImageLocation = ImageLocation.BeforeText;
            }

            // The one-way binding replaces the Caption set above, so later Title changes appear on
            // the panel tab.
            Binding binding = new Binding("Title");
            binding.Source = ViewModel;
            binding.Mode = BindingMode.OneWay;
            panel.SetBinding(DevExpress.Xpf.Docking.BaseLayoutItem.CaptionProperty, binding);

            // Lets the panel's ribbon be unmerged from the main menu when the panel leaves the
            // visual tree.
            panel.Unloaded += this.panel_Unloaded;

            // Merging starts off; crmViewsContainer_SelectedItemChanged turns it on only for the
            // selected panel.
            RibbonMergeHelper.SetMergeWithMainRibbon(((DevExpress.Xpf.Docking.ContentItem) panel).Content as FrameworkElement, false);
        }

        /// <summary>
        /// Builds the child's ribbon from its view model's RibbonMenu, makes the panel's close
        /// button raise a closure request, and routes the child's key events to the shortcut
        /// manager.
        /// </summary>
        private void FillPanelViewInfo(ViewModelBase ViewModel, IView view, DocumentPanel panel)
        {
            if (view.Ribbon != null && ViewModel.RibbonMenu != null)
                (view.Ribbon as RibbonControl).BuildRibbon(ViewModel.RibbonMenu, ViewModel.Menu.Caption, new Tuple<string, string>(ViewModel.ViewId, ViewModel.RibbonMenu.Caption), false);

            panel.CloseCommand = new CloseViewCommand(ViewModel, view);

            (view as UserControl).PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            (view as UserControl).KeyUp += App.ShortcutKeyManager.KeyUpShortcut;
        }

        /// <summary>
        /// Raised by a child view model asking to close: the handler unsubscribes, saves the view's
        /// settings, closes it and removes all its map entries; a child never created is left
        /// alone.
        /// </summary>
        void ViewModel_ViewClosureRequest(object sender, ViewClosureRequestEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                IView view = _loadedViews[e.ViewId];

                if (view == null)
                    return;

                view.ViewModel.ViewClosureRequest -= ViewModel_ViewClosureRequest;

                if (view is IViewConfig)
                    (view as IViewConfig).SaveSettings();

                view.Close();
                _loadedViews.Remove(e.ViewId);
                _loadedViewModels.Remove(e.ViewId);
                viewsBelongingToPanel.Remove(e.ViewId);
            }
        }

        /// <summary>
        /// Unmerges the child's ribbon from the main window menu whenever a panel holding content
        /// unloads; extra-fields views also get their map entries dropped here.
        /// </summary>
        void panel_Unloaded(object sender, RoutedEventArgs e)
        {
            DocumentPanel panel = (DocumentPanel) e.Source;
            IView v = (IView) panel.Content;
            MainWindow mw = (MainWindow) System.Windows.Application.Current.MainWindow;

            if (v != null && v.ViewModel != null && v.ViewModel is ExtraFieldsViewModel)
            {
                _loadedViews.Remove(this.ViewModel.ViewId);
                _loadedViewModels.Remove(this.ViewModel.ViewId);
                viewsBelongingToPanel.Remove((string)panel.Tag);
            }

                if (v != null)
                {
                    mw.MainMenu.UnMerge(v.Ribbon as RibbonControl);
                }
        }


        /// <summary>
        /// Intentionally empty; views enter this manager only through PreloadView.
        /// </summary>
        public void RegisterView(IView view)
        {
        }

        public bool ViewExists(string ViewId)
        {
            return _loadedViews.ContainsKey(ViewId);
        }

        /// <summary>
        /// Shows the view with the entity when one is given, otherwise without arguments.
        /// </summary>
        public void ShowNewView(object EntityObject, IView view)
        {
            if (EntityObject != null)
                view.Show(EntityObject);
            else
                view.Show();
        }

        /// <summary>
        /// Activates the panel tagged ViewId and shows its view; an unknown ViewId does nothing.
        /// </summary>
        public void ShowView(string ViewId, object EntityObject)
        {
            if (_loadedViews.ContainsKey(ViewId))
            {
                IView view = _loadedViews[ViewId];

                try
                {
                    foreach (DocumentPanel item in (crmViewsContainer as LayoutGroup).Items)
                    {
                        if ((string)item.Tag == ViewId)
                        {
                            // Activating the panel changes the selection, so an unfilled panel
                            // gets its view created by the selection handler.
                            item.ActivateCommand.Execute(null);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // The show runs in finally so the view is shown even when activation throws; a
                    // view still null is skipped.
                    if (view != null)
                    {
                        if (EntityObject == null)
                            view.Show();
                        else
                            view.Show(EntityObject);
                    }
                }

                return;
            }
        }

        public void ShowCachedView(string ViewId, object EntityObject)
        {
            ShowView(ViewId, EntityObject);
        }

        public IView GetView(string ViewId)
        {
            if (_loadedViews.ContainsKey(ViewId))
                return _loadedViews[ViewId];

            return null;
        }

        /// <summary>
        /// Moves the ribbon merge from the old panel to the new one and fills a panel the first
        /// time it is selected; errors are logged, not thrown.
        /// </summary>
        private void crmViewsContainer_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (_loadingViews)
                return;
            try
            {
                if (e.OldItem != null)
                {
                    DocumentPanel oldPanel = e.OldItem as DocumentPanel;
                    if (oldPanel != null)
                        RibbonMergeHelper.SetMergeWithMainRibbon(oldPanel.Content as FrameworkElement, false);
                }

                if (e.Item != null)
                {
                    DocumentPanel panel = e.Item as DocumentPanel;
                    // Filling happens once per ViewId because the ViewId is recorded right after;
                    // the wait cursor covers the view creation.
                    if (!viewsBelongingToPanel.ContainsKey((string) panel.Tag))
                    {
                        using (new WaitCursor())
                        {
                            IView view = _loadedViews[(string) panel.Tag];
                            FillViewForPanel(view, panel);
                            viewsBelongingToPanel.Add((string) panel.Tag, view);
                        }
                    }

                    if (panel != null)
                        RibbonMergeHelper.SetMergeWithMainRibbon(panel.Content as FrameworkElement, true);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Creates the view when needed and places it in the panel; the view model must already be
        /// in _loadedViewModels under the panel's Tag.
        /// </summary>
        private DocumentPanel FillViewForPanel(IView view, DocumentPanel panel)
        {
            ViewModelBase viewModelBase = _loadedViewModels[(string) panel.Tag];

            if (view == null)
            {
                ViewFactory factory = null;
                IViewManager original = null;
                factory = ViewFactoryService.GetService(viewModelBase.GetType());

                if (factory != null)
                {
                    // The factory's manager is swapped to this screen only while the view is
                    // created, then restored, so other users of the factory keep their own
                    // manager.
                    original = factory.ViewManager;
                    factory.ViewManager = _viewModel.ViewManager;
                    view = factory.CreateOrAppendView(viewModelBase);
                    view.Show();
                    // CRM child views follow CurrentCustomer through CurrentEntity; every other
                    // child follows it through MasterViewData.
                    if (view.ViewModel is ICRMView)
                        _viewModel.LinkTo<ICRMView>(view.ViewModel, "CurrentCustomer", "CurrentEntity", true);
                    else
                        _viewModel.LinkTo(view.ViewModel, "CurrentCustomer", "MasterViewData", true);
                    factory.ViewManager = original;
                }

                // Stores the created view in place of the null entry, so later lookups find it.
                _loadedViews[(string) panel.Tag] = view;
            }

            FillPanelViewInfo(viewModelBase, view, panel);
            panel.Content = view;
            return panel;
        }

        /// <summary>
        /// Turns off the main-ribbon merge for the selected panel only.
        /// </summary>
        public void UnmergeRibbon()
        {
            DocumentPanel panel = (crmViewsContainer as LayoutGroup).SelectedItem as DocumentPanel;

            if (panel != null)
                RibbonMergeHelper.SetMergeWithMainRibbon(panel.Content as FrameworkElement, false);
        }

        

        /// <summary>
        /// Every key release discards the pending timer and starts a new 500 ms one, so the search
        /// runs only after typing pauses.
        /// </summary>
        private void TextEdit_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= TimerElapsed;
                _timer = null;
            }
            _timer = new Timer();
            _timer.Interval = 500;
            _timer.Elapsed += TimerElapsed;
            _timer.Start();
        }

        /// <summary>
        /// Runs on a timer thread: the timer is released first, then the filter runs on the search
        /// box's dispatcher because the text must be read on the UI thread.
        /// </summary>
        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timer.Stop();
            _timer.Elapsed -= TimerElapsed;
            _timer = null;
            this.txSearch.Dispatcher.Invoke(new Action(() => _viewModel.SearchFilter(this.txSearch.Text)));
        }

        /// <summary>
        /// Asks for an .xlsx path and exports only when the dialog returns true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = "excel"; // Default file name
            dlg.DefaultExt = ".xlsx"; // Default file extension
            dlg.Filter = "Excel documents (.xlsx)|*.xlsx"; // Filter files by extension

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                string filename = dlg.FileName;
                _viewModel.ExportExcel(filename);
            }
        }

        /// <summary>
        /// The query generator is modal, so the query list is refreshed after it closes.
        /// </summary>
        private void LightBulb_Click(object sender, RoutedEventArgs e)
        {
            CrmQueryGeneratorView crmQueryGen = new CrmQueryGeneratorView();
            crmQueryGen.ShowDialog();
            _viewModel.RefreshCustomerQueries();
        }
        #endregion

        #region IView<CrmViewModel> Members

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        #endregion

        #region IViewManager Members


        /// <summary>
        /// Moves the view stored under oldViewId to newViewId in the view map; the other maps and
        /// the panel's Tag are left unchanged, and Dictionary.Add throws if newViewId is already
        /// present.
        /// </summary>
        public void ReplaceViewId(string oldViewId, string newViewId)
        {
            if (_loadedViews.ContainsKey(oldViewId))
            {
                IView view = _loadedViews[oldViewId];
                _loadedViews.Remove(oldViewId);
                _loadedViews.Add(newViewId, view);
            }
        }

        #endregion

        #region IViewConfig
        // ReSharper disable once InconsistentNaming
        IView IViewConfig.Iview => this;

        // ReSharper disable once InconsistentNaming
        object IViewConfig.RootGroup => uiRootGroup;

        // ReSharper disable once InconsistentNaming
        object IViewConfig.ExtraFieldsPanel => uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);

        // ReSharper disable once InconsistentNaming
        bool IViewConfig.AllowIncludeReports => false;

        // ReSharper disable once InconsistentNaming
        object IViewConfig.DockLayoutManager => uiLayoutManager;

        // ReSharper disable once InconsistentNaming
        ViewModelBase IViewConfig.ViewModelBase => _viewModel;

        // ReSharper disable once InconsistentNaming
        EntityModelSettings IViewConfig.DefaultSettings => _defaultSettings;

        // ReSharper disable once InconsistentNaming
        void IViewConfig.SaveSettings()
        {
            // Saves the layout, then numbers the configured CrmViews 1, 2, ... in their panels'
            // current order and saves the view configuration; any failure is swallowed.
            try
            {
                MemoryStream ms = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);

                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));

                int i = 1;
                // Untagged panels and panels with no matching CrmView are skipped without using a
                // number: for panels tagged g2, untagged, g1, view g2 gets Order 1 and g1 gets
                // Order 2.
                foreach (DocumentPanel panel in ((LayoutGroup) crmViewsContainer).Items)
                {
                    if (panel.Tag != null)
                    {
                        var p = _viewModel.CrmViews.FirstOrDefault(x => x.Guid.Equals(panel.Tag));
                        if (p != null)
                        {
                            p.Order = i;
                            i++;
                        }
                    }
                }

                _viewModel.SaveViewConfig();
                // Sets the CrmViewConfigChanged flag to 0, which lets LoadSettings restore the
                // layout again.
                ConfigHelper.Save("CrmViewConfigChanged", 0, SecondaryIdMode.Type);
            }
            catch (Exception)
            {
            }
        }

        // ReSharper disable once InconsistentNaming
        void IViewConfig.LoadSettings(LoadSettingsMode loadMode)
        {
            // The saved layout is restored only when the CrmViewConfigChanged flag is not 1;
            // errors are swallowed.
            try
            {
                if (ConfigHelper.Load<int>("CrmViewConfigChanged", SecondaryIdMode.Type) != 1)
                {
                    // Registered before the restore so that AllowProperty can keep the panels' Tag
                    // values from being deserialized.
                    uiLayoutManager.AddHandler(DXSerializer.AllowPropertyEvent, new AllowPropertyEventHandler(AllowProperty));                    

                    Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tags hold the ViewIds of this session, so a restored layout must not overwrite them.
        /// </summary>
        private void AllowProperty(object sender, AllowPropertyEventArgs e)
        {
            if (e.DependencyProperty == FrameworkElement.TagProperty)
                e.Allow = false;
        }
        #endregion

        #region [ Unused implementation  ]
        // ReSharper disable once InconsistentNaming
        string IViewConfig.GetSettingsId()
        {
            // An empty id means this screen supplies no settings id of its own.
            return string.Empty;
        }
        // ReSharper disable once InconsistentNaming
        bool IViewConfig.UseViewId => false;

        #endregion


        /// <summary>
        /// Registers a child view model and reserves its panel without creating content; a
        /// duplicate ViewId is ignored by the view-model map, but the Add to _loadedViews below
        /// throws.
        /// </summary>
        public void PreloadView(ViewModelBase ViewModel, IView view)
        {
            if (!_loadedViewModels.ContainsKey(ViewModel.ViewId))
                _loadedViewModels.Add(ViewModel.ViewId, ViewModel);

            bool found = false;
            DocumentPanel panel = null;
            // The first panel tagged "dummy" is reused for this view; otherwise a new panel is
            // added at the end.
            foreach (DocumentPanel docPanel in LayoutItemsHelper.GetItems(crmViewsContainer as LayoutGroup))
            {
                if ((string)docPanel.Tag == "dummy")
                {
                    panel = docPanel;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                panel = new DocumentPanel();
                BuildPanel(ViewModel, view, panel);
                (crmViewsContainer as LayoutGroup).Add(panel);
            }
            else
            {
                this.BuildPanel(ViewModel, view, panel);
            }
            // The view may be null here; FillViewForPanel replaces it on first selection.
            _loadedViews.Add(ViewModel.ViewId, view);
            ViewModel.ViewClosureRequest += ViewModel_ViewClosureRequest;
        }

        #region ISubscriber Members

        public string SubscriberKey
        {
            get { return _subscriberKey; }
        }

        public IEnumerable<Type> SubscribingTypes
        {
            get { return _subscribingTypes; }
        }

        /// <summary>
        /// Reacts to change notifications: a CrmViewConfig replaces the view model's config, and a
        /// CrmQuery reloads the query combo box.
        /// </summary>
        public void Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType== typeof(CrmViewConfig))
            {
                _viewModel.CrmViewConfig = entity as CrmViewConfig;
                // For cacheable view models, linked views are updated on edit, new, reassign and
                // delete; a failed update is ignored.
                if ((action == NotifyingAction.Edit || action == NotifyingAction.New || action == NotifyingAction.Reassign || action == NotifyingAction.Delete) && ViewHelper.AllowsCache(_viewModel.GetType()))
                {
                    try
                    {
                        _viewModel.UpdateLinkedViews();
                    }
                    catch (Exception)
                    {
                    }
                }
            } else if (notifyingType == typeof(CrmQuery))
            {
                try
                {
                    // The current selection is read before the items are replaced so it can be
                    // found again by Id; if it is not found, the first query is selected, and an
                    // empty list throws into the empty catch.
                    CrmQuery selected = (CrmQuery) cboQueries.EditValue;
                    cboQueries.ItemsSource = _viewModel.QueryListCustomers;

                    List<CrmQuery> source = (List<CrmQuery>) cboQueries.ItemsSource;
                    CrmQuery selectedValue = null;
                    if (selected != null)
                    {
                        selectedValue = source.FirstOrDefault(x => x.Id == selected.Id);
                    }
                    if (selectedValue == null)
                    {
                        selectedValue = source[0];
                    }

                    cboQueries.EditValue = selectedValue;
                } catch
                {
                    
                }
            }
        }
        #endregion
        
        /// <summary>
        /// The panel's close command: it only raises the view model's closure request, so
        /// ViewModel_ViewClosureRequest does the saving, closing and cleanup.
        /// </summary>
        private class CloseViewCommand : System.Windows.Input.ICommand
        {
            private ViewModelBase _viewModel;
            private IView _view;

            public CloseViewCommand(ViewModelBase viewModel, IView view)
            {
                _viewModel = viewModel;
                _view = view;
            }

            /// <summary>
            /// Always true, so CanExecuteChanged is never needed.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                _viewModel.RaiseViewClosureRequest(false);
            }
        }

        /// <summary>
        /// Returns a copy of the views, which includes null entries for panels not yet filled.
        /// </summary>
        public List<IView> GetLoadedViews()
        {
            return _loadedViews.Values.ToList();
        }

        private void Button_Refresh(object sender, RoutedEventArgs e)
        {
            this.ViewModel.RefreshList();
        }

        /// <summary>
        /// The column swap is done entirely by the view model.
        /// </summary>
        private void UiSwapColumnButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SwapColumns();
        }
    }
}
