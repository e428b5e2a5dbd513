/*
 * Hosts the CRM priority editor as a dock-layout user control that exposes a CrmPriorityViewModel
 * to the shell through IView. The constructor snapshots the designer layout as Base64 default
 * settings before anything is restored. The Loaded handler runs once: it tells the view model the
 * view is loaded and then restores the saved layout over that snapshot. Show binds the DataContext
 * and can preselect a priority, and grid selection keeps the view model's Priority in step. Close
 * marks the hosting panel closed, then notifies the view model and ViewClosed subscribers.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.IO;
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

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CrmPriorityView.xaml
    /// </summary>
    public partial class CrmPriorityView : UserControl, IView<CrmPriorityViewModel>
    {
        #region Local variables
        private CrmPriorityViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Tab group named reportsGroup in the layout; it is emptied after every layout restore and
        /// is checked for null before each use.
        /// </summary>
        private TabbedGroup _reportsPanel;
        #endregion

        #region Construction
        public CrmPriorityView(CrmPriorityViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;
            _reportsPanel = (TabbedGroup)this.uiLayoutManager.GetItem("reportsGroup");

            // The layout is captured right after InitializeComponent and before LoadSettings runs,
            // so DefaultSettings holds the layout as designed rather than a restored user layout.
            MemoryStream str = new MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(str);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(str.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.Loaded += View_Loaded;
        }
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means this body runs only on the first Loaded event, even if the
            // control is loaded again later.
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
        public CrmPriorityViewModel ViewModel { get { return _viewModel; } }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        #endregion
        #region IView
        public object Ribbon { get { return this.MainRibbon; } }
        public string ViewId { get { return _viewModel.ViewId; } }
        /// <summary>
        /// Entity must be a CrmPriority or null; any other type makes the cast throw before the
        /// view becomes visible.
        /// </summary>
        public void Show(object Entity)
        {
            SetBinding();
            _viewModel.Priority = (CrmPriority)Entity;
            this.Visibility = Visibility.Visible;
        }
        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            // If Parent is not a DocumentPanel the cast throws and is caught, so the view model
            // and ViewClosed subscribers are still notified.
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
            // The as-cast gives null when the new row is not a CrmPriority, which clears the view
            // model's Priority.
            CrmPriority curObj = ((CurrentItemChangedEventArgs)e).NewItem as CrmPriority;
            _viewModel.Priority = curObj;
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

        public void SaveSettings()
        {
            try
            {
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
                // Restores the layout, passing the snapshot taken in the constructor; the reports
                // tab group is then emptied so no report tabs remain after any restore.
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
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        public object DockLayoutManager { get { return uiLayoutManager; } }
        public object RootGroup { get { return uiRootGroup; } }

        #endregion
    }
}
