/*
 * UserControl view for editing a points configuration, hosted in a DevExpress dock layout and
 * exposed to the shell through IView<PointsViewModel>. Before any saved layout is applied, the
 * constructor captures the layout as built from XAML, Base64 encoded, as default settings. On the
 * first Loaded event it notifies the view model and restores the layout with those defaults. Show
 * starts a new PointsConfig or displays a given one. Close marks the hosting DocumentPanel closed,
 * notifies the view model and raises ViewClosed with the view id.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

#endregion

namespace RalnoRa.GC.Views
{
    public partial class PointsView : UserControl, IView<PointsViewModel>
    {
        #region Losts

        private PointsViewModel _viewModel;
        private EntityModelSettings _defaultSettings;

        #endregion

        #region Constructors

        public PointsView(PointsViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            // The layout is saved right after InitializeComponent, so the defaults reflect the
            // designed layout rather than any restored one.
            MemoryStream layoutStream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(layoutStream);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(layoutStream.ToArray()),
                uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.DataContext = _viewModel;

            this.Loaded += View_Loaded;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control re-enters the visual tree. Unsubscribing
            // keeps the view model notification and layout restore to one run.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();

            LoadSettings();
        }


        #endregion

        #region IView Members

        public PointsViewModel ViewModel => _viewModel;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon => MainRibbon;

        public string ViewId => _viewModel.ViewId;


        public void Show()
        {
            this.Visibility = Visibility.Visible;
            // nameof yields the text PointsConfig, which is passed as the command parameter for
            // the new entity.
            _viewModel.NewEntity(new CommandParameter(nameof(PointsConfig)));
        }
        public void Show(object Entity)
        {
            // The cast throws InvalidCastException if Entity is not a PointsConfig. A null value
            // passes through and is assigned as is.
            _viewModel.PointConfig = (PointsConfig)Entity;

            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            try
            {
                // The view sits in a ContentPresenter inside a DocumentPanel. If either parent is
                // missing, no panel is closed, but the notifications below still run.
                ContentPresenter contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    DocumentPanel documentPanel = contentPresenter.Parent as DocumentPanel;

                    if (documentPanel != null)
                        documentPanel.Closed = true;
                }
            }
            catch (Exception exception)
            {
            }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            // The event is raised only when it has subscribers, and the args carry the view
            // model's ViewId.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(this._viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        public WindowTypes Type => WindowTypes.Entity;

        #endregion

        #region IView<PointsViewModel> Members

        /// <summary>
        /// Explicit implementation returning the same view model typed as ViewModelBase.
        /// </summary>
        ViewModelBase IView.ViewModel => _viewModel;

        public IView Iview => this;

        public object RootGroup => uiRootGroup;

        public EntityModelSettings DefaultSettings => _defaultSettings;

        public object ExtraFieldsPanel => uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);

        public bool AllowIncludeReports => false;

        public object DockLayoutManager => uiLayoutManager;

        public ViewModelBase ViewModelBase => _viewModel;

        
        public void SaveSettings()
        {
            try
            {
                // The current layout is serialized and stored as Base64 text along with the view
                // settings. Any failure, including a failed cast of the view model, is swallowed,
                // so no settings are written.
                MemoryStream layoutStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(layoutStream);

                Utils.Utils.SaveViewSettings(uiLayoutManager, (EntityViewModel<PointsConfig>)_viewModel,
                    Convert.ToBase64String(layoutStream.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // loadMode defaults to All, and the defaults captured in the constructor are
                // passed along. If restoring throws, the error is swallowed and the current layout
                // remains.
                Utils.Utils.RestoreLayout(uiLayoutManager,
                                          (EntityViewModel<PointsConfig>)_viewModel,
                                          loadMode,
                                          _defaultSettings);
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            // Returns an empty id. UseViewId below is false.
            return string.Empty;
        }
        public bool UseViewId => false;
        #endregion
    }
}
