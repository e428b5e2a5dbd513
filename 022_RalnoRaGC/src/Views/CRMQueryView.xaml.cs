/*
 * Hosts the CRM query editor as a dock-layout user control that exposes a CrmQueryViewModel to the
 * shell through IView. Construction records the designer layout as Base64 default settings. The
 * Loaded handler runs once: it notifies the view model and restores the saved layout on top of
 * those defaults. Show binds the DataContext and can preset the query, and grid selection updates
 * the view model's Query. SaveSettings serialises the current layout, and Close flags the hosting
 * panel closed before telling the view model and ViewClosed listeners.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking;
using System.IO;


namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CrmQueryView.xaml
    /// </summary>
    public partial class CrmQueryView : UserControl, IView<CrmQueryViewModel>
    {
        #region Local variables
        private CrmQueryViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Optional reports tab group from the layout, null-checked and emptied after every
        /// restore.
        /// </summary>
        private TabbedGroup _reportsPanel;
        #endregion

        #region Construction
        public CrmQueryView(CrmQueryViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;
            _reportsPanel = (TabbedGroup)this.uiLayoutManager.GetItem("reportsGroup");

            // Snapshot taken before LoadSettings can run, so DefaultSettings reflects the XAML
            // layout and not a restored user layout.
            MemoryStream str = new MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(str);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(str.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.Loaded += View_Loaded;
        }
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first limits this body to the first Loaded event.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings();
        }
        #endregion
        #region Public Methods

        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        #endregion
        #region Public Properties
        public CrmQueryViewModel ViewModel { get { return _viewModel; } }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        #endregion
        #region IView
        public object Ribbon { get { return this.MainRibbon; } }
        public string ViewId { get { return _viewModel.ViewId; } }
        /// <summary>
        /// Entity must be a CrmQuery or null; other types throw at the cast before the view is
        /// shown.
        /// </summary>
        public void Show(object Entity)
        {
            SetBinding();
            _viewModel.Query = (CrmQuery)Entity;
            this.Visibility = Visibility.Visible;
        }
        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            // A Parent that is not a DocumentPanel makes the cast throw; the catch lets the
            // closing notifications still run.
            try { ((DocumentPanel)Parent).Closed = true; }
            catch (Exception ex) { }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }
        #endregion

        #region Binding
        private void GridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Rows that are not CrmQuery give null through the as-cast and clear the view model's
            // Query.
            CrmQuery curObj = ((CurrentItemChangedEventArgs)e).NewItem as CrmQuery;
            _viewModel.Query = curObj;
        }
        #endregion
        #region IView implementation
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        public object ExtraFieldsPanel { get { return this.uiLayoutManager.GetItem(RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName); } }
        public object DockLayoutManager { get { return uiLayoutManager; } }
        public object RootGroup { get { return uiRootGroup; } }


        public void SaveSettings()
        {
            try
            {
                // The layout is written to a memory stream and passed on as Base64 together with
                // the layout manager and view model; any exception leaves the settings unsaved.
                MemoryStream str = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(str);
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel, Convert.ToBase64String(str.ToArray()));
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Restores using the constructor's default snapshot, then empties the reports
                // group whatever the restored layout contained.
                RalnoRa.GC.Utils.Utils.RestoreLayout(this.uiLayoutManager, this._viewModel, loadMode, this._defaultSettings);

                if (_reportsPanel != null)
                    _reportsPanel.Items.Clear();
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

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.CRM; }
        }

        #endregion
    }
}
