/*
 * Code-behind for a WPF user control that shows CRM categories through a CrmCategoryViewModel and
 * implements IView for its host. The constructor looks up the reportsGroup tabbed group and saves
 * the XAML layout as Base64 defaults. On first load the view notifies the view model and restores
 * saved layout, and after that restore the reports group is emptied. Show(object) and grid
 * selection both set the view model's Category from a CRM_TaskBE. Close marks the hosting panel
 * closed before notifying the view model and ViewClosed subscribers.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para View.xaml
    /// </summary>
    public partial class CrmCategoryView : UserControl, IView<CrmCategoryViewModel>
    {
        private CrmCategoryViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Tabbed group found once in the constructor; LoadSettings clears its items after each
        /// restore, and a null lookup just skips that step.
        /// </summary>
        private TabbedGroup _reportsPanel = null;

        public CrmCategoryView(CrmCategoryViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;

            // The direct cast throws if the item named reportsGroup exists but is not a
            // TabbedGroup.
            _reportsPanel = (TabbedGroup)this.uiLayoutManager.GetItem("reportsGroup");

            // Captured before any restore, so the defaults reflect the XAML design together with
            // the panel names and count.
            var stream = new MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()),
                Utils.Extensions.GetPanelsName(uiLayoutManager), Utils.Extensions.GetPanelsCount(uiLayoutManager));

            this.Loaded += View_Loaded;
        }

        /// <summary>
        /// Unsubscribes first, so the view model is notified and settings are loaded once even if
        /// Loaded fires again.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings(LoadSettingsMode.All);
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public CrmCategoryViewModel ViewModel
        {
            get { return this._viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// Binds first, then sets Category. The direct cast throws InvalidCastException for an
        /// entity that is not a CRM_TaskBE, and a null entity sets Category to null.
        /// </summary>
        public void Show(object Entity)
        {
            this.SetBinding();
            _viewModel.Category = (CRM_TaskBE)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Show()
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A parent that is not a DocumentPanel, or no parent, makes the first step throw. That
        /// exception is swallowed, so the view model and ViewClosed subscribers are still notified.
        /// </summary>
        public void Close()
        {
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {
            }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Raises ViewClosed with the view model's ViewId, only when a handler is subscribed.
        /// </summary>
        private void OnViewClosed()
        {
            if (this.ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, args);
            }
        }

        private void GridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // The as cast turns no selection, or an item of another type, into null, which clears
            // Category.
            CRM_TaskBE obj = e.NewItem as CRM_TaskBE;
            _viewModel.Category = obj;
        }

        ViewModelBase IView.ViewModel
        {
            get { return this._viewModel; }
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
                return this._viewModel;
            }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        /// <summary>
        /// Serializes the current layout to Base64 and stores it through SaveViewSettings; any
        /// exception is swallowed, so a failed save is not reported.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var stream = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(stream);
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel,
                    Convert.ToBase64String(stream.ToArray()), false);
            }
            catch (Exception)
            {

            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(this.uiLayoutManager, this._viewModel, loadMode, this._defaultSettings);
                // Runs after the stored layout is applied, so no restored setting leaves items in
                // the reports group; if the restore throws, this clear is skipped too.
                if (_reportsPanel != null)
                {
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception)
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

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }
    }
}
