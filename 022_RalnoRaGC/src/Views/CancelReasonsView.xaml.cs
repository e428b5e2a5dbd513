/*
 * Shows a cancellation-reason entity in a docked document panel through CancelReasonsViewModel,
 * and keeps the DevExpress dock layout saved and restored. The constructor stores the layout
 * defined in XAML as a Base64 default before anything can change it. On the first Loaded event the
 * view model is told the view is ready, and the saved settings are then applied over that default.
 * Show sets the DataContext and then either assigns the given entity or asks the view model for a
 * new one. Close marks the hosting DocumentPanel closed, tells the view model, and raises
 * ViewClosed.
 */
using DevExpress.Xpf.Docking;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    public partial class CancelReasonsView : UserControl, IView<CancelReasonsViewModel>, IViewConfig
    {
        private CancelReasonsViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public CancelReasonsView(CancelReasonsViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;

            // This captures the layout right after InitializeComponent, before LoadSettings has
            // run, so the snapshot holds the XAML layout. LoadSettings later passes it to
            // RestoreLayout as the default settings.
            var st = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(st);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(st.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            Loaded += View_Loaded;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes this handler run once. WPF raises Loaded again whenever
            // the control is put back into the visual tree, and each time would reapply the saved
            // layout.
            Loaded -= View_Loaded;
            ViewModel.OnViewLoaded();
            LoadSettings();
        }

        public void SetBinding()
        {
            DataContext = _viewModel;
        }


        public CancelReasonsViewModel ViewModel => this._viewModel;
        public object Ribbon => MainRibbon;
        public string ViewId => this.ViewModel.ViewId;

        public void Show(object Entity)
        {
            this.SetBinding();
            // The cast throws InvalidCastException if Entity is not a ReasonsCancellationBE. A
            // null Entity is assigned as null.
            _viewModel.ReasonCancellation = (Entities.ReasonsCancellationBE)Entity;
            this.Visibility = Visibility.Visible;
        }
        public void Show()
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
            _viewModel.NewEntity(new CommandParameter("Currency"));
        }

        public void Close()
        {
            try
            {
                // The view is expected to sit in a ContentPresenter inside a DocumentPanel. Any
                // other host is left alone. Exceptions are swallowed, so the view model is still
                // notified and ViewClosed still fires.
                ContentPresenter presenter = this.Parent as ContentPresenter;
                if (presenter != null)
                {
                    DocumentPanel parentPanel = presenter.Parent as DocumentPanel;
                    if (parentPanel != null)
                    {
                        parentPanel.Closed = true;
                    }
                }
            }
            catch (Exception )
            { }

            this.ViewModel.OnViewClosed();
            OnViewClosed();
        }
        /// <summary>
        /// The event carries the view model's ViewId so that listeners can tell which view closed.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var e = new ViewClosedEventArgs(this.ViewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        ViewModelBase IView.ViewModel => _viewModel;

        public WindowTypes Type => WindowTypes.Entity;

        public IView Iview => this;

        public object RootGroup => this.uiRootGroup;

        public EntityModelSettings DefaultSettings => _defaultSettings;

        public object ExtraFieldsPanel => DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(uiLayoutManager, Utils.Utils.ExtraFieldsPanelName);

        public bool AllowIncludeReports => false;

        public object DockLayoutManager => this.uiLayoutManager;

        public ViewModelBase ViewModelBase => this.ViewModel;

        /// <summary>
        /// Serializes the current dock layout to Base64 and passes it, with the layout manager and
        /// view model, to the shared SaveViewSettings helper. Any exception is swallowed and
        /// nothing is reported.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream st = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(st);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(st.ToArray()));
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// The mode defaults to All. The default snapshot from the constructor goes to
        /// RestoreLayout along with the layout manager and view model. Failures are swallowed
        /// silently.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception)
            {
                return;
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }
        public bool UseViewId => false;
    }
}
