/*
 * Shows CRM history records in a grid inside a dock layout. The grid's selected row is copied into
 * the view model's Record. A quick-filter request from the view model opens a modal filter dialog
 * over the same grid. The designed layout is captured as defaults in the constructor, and the
 * stored layout is restored once on first load. Both Show overloads leave the view unchanged.
 * Close unregisters the view model from DataOperationsManager, marks the hosting panel closed,
 * notifies the view model, raises ViewClosed, and then drops its layout manager reference.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Docking;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    public partial class CrmHistoryView : UserControl, IView<CrmHistoryViewModel>, IViewConfig
    {
        /// <summary>
        /// Set once in the constructor; DataContext and every view-model property point at it.
        /// </summary>
        private CrmHistoryViewModel _viewModel;
        private EntityModelSettings _defaultSettings;

        public CrmHistoryView(CrmHistoryViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // Subscribed before the view is displayed, so a filter request can open the dialog at
            // any time afterwards.
            _viewModel.QuickFilterRequest += QuickFilterRequest;
            DataContext = _viewModel;
            // Captured before any saved layout is applied, so these defaults reflect the XAML
            // layout exactly.
            MemoryStream stream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
            Loaded += View_Loaded;            
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Handler detaches itself so a later Loaded, for example after re-docking, does not
            // restore the layout again.
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings();
        }

		private void QuickFilterRequest(object sender, EventArgs e)
		{
			// The dialog receives the grid itself and the view model's ModelType. ShowDialog
			// blocks here until the user closes it.
			FastFilterView view = new FastFilterView(this.CrmGrid, _viewModel.ModelType);
			view.ShowDialog();
		}

        private void grid_doubleclick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CrmGrid.View.GetRowHandleByMouseEventArgs(e);
            // A double-click on the grid switches the view model's CrmEnabled flag on; it is never
            // switched off here.
            _viewModel.CrmEnabled = true;
        }

        private void EntityList_CurrentColumnChanged(object sender, DevExpress.Xpf.Grid.CurrentColumnChangedEventArgs e)
        {
        }

        private void GridControl_SelectedItemChanged_1(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            // `as` yields null when the selection is cleared or the item is not a CRM_HistoryBE,
            // and Record then becomes null.
            var row = e.NewItem as CRM_HistoryBE;
            _viewModel.Record = row;
        }

        #region IView Members

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Both Show overloads leave the view as it is; content and visibility come from the
        /// binding set in the constructor.
        /// </summary>
        public void Show()
        {
        }

        public void Show(object Entity)
        {
        }

        public void Close()
        {
            // Unregistering happens first, before the panel closes and before ViewClosed is
            // raised.
            DataOperationsManager.Unregister(_viewModel);
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {
            }
            _viewModel.OnViewClosed();
            if (ViewClosed != null)
            {
                ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
            }
			// After this, DockLayoutManager returns null, so layout-dependent members such as
			// SaveSettings and ExtraFieldsPanel need to run before Close.
			this.uiLayoutManager = null;
        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }


        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.CRM; }
        }



        #endregion

        #region IView<CrmHistoryViewModel> Members

        /// <summary>
        /// Both explicit IView getters return the same instance, typed once as the base and once as
        /// CrmHistoryViewModel.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        CrmHistoryViewModel IView<CrmHistoryViewModel>.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IView Members


        public IView Iview
        {
            get { return this; }
        }

        #endregion

        #region IViewConfig Members

        public object RootGroup
        {
            get { return uiRootGroup; }
        }



        public EntityModelSettings DefaultSettings
        {
            get { return this._defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public object ExtraFieldsPanel
        {
            // Resolves the extra-fields panel by its shared name within this view's layout
            // manager.
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        public void SaveSettings()
        {
            try
            {
                // Serializes the current dock layout to Base64, in the same form as the defaults,
                // and stores it against the view model.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()), false, null);
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Uses the given mode, which is All by default, with _defaultSettings as the
                // fallback layout.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, false, null);
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            // An empty id and UseViewId being false mean the settings are not distinguished per
            // view id.
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }



        #endregion
    }
}
