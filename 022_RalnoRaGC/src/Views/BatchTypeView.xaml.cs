/*
 * Hosts the editor view for a batch type, linking its view-model to the host through IView and
 * saving and restoring its docking layout through IViewConfig. The constructor takes a snapshot of
 * the layout defined in XAML as the default. When the view loads, it notifies the view-model and
 * then restores the saved layout, using that default as a fallback. Close detaches the presenter,
 * notifies the view-model and raises ViewClosed with the view id.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Ribbon;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BatchTypeView.xaml
    /// </summary>
    public partial class BatchTypeView : UserControl, IView, IViewConfig
    {
        #region Fields
        private readonly BatchTypeViewModel _viewModel         =null;
        private readonly EntityModelSettings _defaultSettings  =null;
        #endregion


        public BatchTypeView(BatchTypeViewModel viewModel)
        {
            this.InitializeComponent();
      
            // The layout is captured right after InitializeComponent, before any saved layout is
            // applied, so this snapshot is the XAML layout and serves as the default.
            MemoryStream tmpStream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(tmpStream);
            string settings = System.Convert.ToBase64String(tmpStream.ToArray());

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(settings, uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());


            this._viewModel = viewModel;
            this.Loaded += View_Loaded;
    
        }
        #region Events

        private void View_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler unsubscribes itself, so initialisation and layout restore run only on
            // the first Loaded event.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();

            LoadSettings();
        }
        #endregion

        #region IView Members

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }
        public ViewModelBase ViewModel{
             get { return this._viewModel; }
        } 

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
            // The presenter is detached before the view-model and listeners are told, so it
            // receives no further notifications once the view closes.
            SubscriberManager.Detach((IProvider)_viewModel.Presenter);
            _viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        public void Show()
        {
            // With no entity given, the view opens on a new batch type.
            _viewModel.NewEntity(null);
        }

        public void Show(object Entity)
        {
            // The entity is cast to BatchType, so any other type throws InvalidCastException.
            _viewModel.SetBatchType((BatchType)Entity);
        }

        #endregion

        #region Private Events

        private void OnViewClosed()
        {
            // ViewClosed is raised only when it has subscribers; its arguments carry the
            // view-model's view id.
            if (this.ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, args);
            }
        }

        #endregion

        #region IViewConfig

        public IView Iview
        {
            get { return this; }
        }
        public object RootGroup
        {
            get { return this.uiRootGroup; }
        }
        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }
        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }
        public ViewModelBase ViewModelBase
        {
            get { return this._viewModel; }
        }
        public EntityModelSettings DefaultSettings
        {
            get
            {
                return this._defaultSettings;
            }
        }
        public void SaveSettings()
        {
            try
            {
                // The current layout is serialised to base64 text in the same way as the default
                // snapshot. Any exception is caught, so a failed save does not reach the caller.
                MemoryStream tmpStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(tmpStream);
                string settings = System.Convert.ToBase64String(tmpStream.ToArray());

                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, settings);
            }
            catch (Exception ex)
            {
            }
        }
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Restores the layout for the given mode, using the constructor's default snapshot
                // as the fallback; errors are caught and the current layout stays in place.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, this._defaultSettings);
            }
            catch (Exception ex)
            {
            }
        }

        public string GetSettingsId()
        {
           return string.Empty;
        }
        public bool UseViewId
        {
            get { return false; }
        }

        #endregion

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Raises a change notification for ShowUseAutoFill, so bindings to it read the value
            // again after the combo selection changes.
            this._viewModel.RaisePropertyChanged(nameof(this._viewModel.ShowUseAutoFill));
        }
    }
}
