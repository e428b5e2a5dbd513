/*
 * Hosts the warehouse configuration screen in a DevExpress docking layout and implements the view
 * contract the shell uses to show, close and persist it. The constructor snapshots the layout as
 * loaded from XAML, before any saved layout is applied. It stores that snapshot as Base64 with the
 * panel names and count, to serve as the default for later restores. On first load the view model
 * is notified and the saved layout is restored. Closing marks the hosting document panel closed,
 * notifies the view model and raises ViewClosed.
 */
using DevExpress.Xpf.Docking;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for XConfigWarehousesView.xaml
    /// </summary>
    public partial class XConfigWarehousesView : UserControl, IView<XConfigWarehousesViewModel>
    {
        private readonly XConfigWarehousesViewModel _viewModel;
        private readonly EntityModelSettings _defaultSettings;

        public XConfigWarehousesView(XConfigWarehousesViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // Taken right after InitializeComponent, so the snapshot holds the XAML layout;
            // View_Loaded restores the user's saved layout only later.
            MemoryStream memoryStream = new MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(memoryStream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(
                Convert.ToBase64String(memoryStream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.Loaded += View_Loaded;
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public XConfigWarehousesViewModel ViewModel => _viewModel;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon => MainRibbon;

        public string ViewId => _viewModel.ViewId;

        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
            // Without an entity the view starts a new record through the view model's NewEntity.
            _viewModel.NewEntity(new CommandParameter("Warehouse"));
        }

        public void Show(object Entity)
        {
            SetBinding();
            // The cast throws InvalidCastException for anything other than a WarehouseBE; a null
            // is assigned as null.
            _viewModel.Warehouse = (WarehouseBE)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            try
            {
                // Closing the document means walking ContentPresenter, then its DocumentPanel
                // parent, and setting Closed. If either parent is missing, nothing is closed. Any
                // exception is ignored, so the notifications below still run.
                ContentPresenter parentPanel = this.Parent as ContentPresenter;
                if (parentPanel != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel uiDocumentPanel = parentPanel.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (uiDocumentPanel != null)
                    {
                        uiDocumentPanel.Closed = true;
                    }
                }
            }
            catch (Exception)
            { }

            // The view model is notified before any external ViewClosed subscribers.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        #region IView Implementation

        public WindowTypes Type => WindowTypes.Entity;

        ViewModelBase IView.ViewModel => _viewModel;

        public IView Iview => this;

        public object RootGroup => uiRootGroup;

        public EntityModelSettings DefaultSettings => _defaultSettings;

        public object ExtraFieldsPanel => uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);

        public bool AllowIncludeReports => false;

        public object DockLayoutManager => this.uiLayoutManager;
        public ViewModelBase ViewModelBase => _viewModel;

        public void SaveSettings()
        {
            try
            {
                // The layout uses the same Base64 format as the default snapshot taken in the
                // constructor.
                MemoryStream memoryStream = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(memoryStream);

                Utils.Utils.SaveViewSettings(this.uiLayoutManager
                                            , _viewModel
                                            , Convert.ToBase64String(memoryStream.ToArray()));
            }
            catch (Exception)
            { }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The shared restore receives the constructor's default snapshot along with the
                // mode. A failure is ignored and the current layout stays in place.
                Utils.Utils.RestoreLayout(this.uiLayoutManager
                                        , _viewModel
                                        , loadMode
                                        , _defaultSettings);
            }
            catch (Exception)
            { }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId => false;

        #endregion

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control re-enters the visual tree, so
            // unsubscribing first makes this setup run only once.
            this.Loaded -= this.View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings(LoadSettingsMode.All);
        }

    }
}
