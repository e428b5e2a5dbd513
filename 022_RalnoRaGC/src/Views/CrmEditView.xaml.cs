/*
 * Hosts a docked editor for a single CRM history record, bound to the view model passed in. The
 * constructor snapshots the layout as defined in XAML as Base64 default settings, before any
 * stored layout exists. On the first Loaded event the view model is notified, and the stored
 * layout is then restored over those defaults. Show() starts a new record and Show(object) edits
 * an existing CRM_HistoryBE. Close marks the hosting DocumentPanel closed, tells the view model,
 * then raises ViewClosed with the view id.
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
    public partial class CrmEditView : UserControl, IView<CrmEditViewModel>, IViewConfig
    {
        /// <summary>
        /// Set once in the constructor; the presenter and every ViewModel-style property are read
        /// from it.
        /// </summary>
        private CrmEditViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Taken from the view model's Presenter by a direct cast, so the constructor throws
        /// InvalidCastException if the view model carries a presenter of another type.
        /// </summary>
        private CrmEditPresenter _presenter;

        /// <summary>
        /// Called from the constructor and from both Show overloads, so the DataContext is set
        /// again each time the view is shown.
        /// </summary>
        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        public CrmEditView(CrmEditViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;
            _presenter = (CrmEditPresenter)_viewModel.Presenter;
            SetBinding();
            // Snapshot taken right after InitializeComponent and before LoadSettings runs, so it
            // holds the designed layout. RestoreLayout later receives it as the fallback defaults.
            MemoryStream stream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
            Loaded += View_Loaded;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps the restore to one run; WPF raises Loaded again when the control
            // is re-added to the visual tree, such as after re-docking.
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            // Runs only after the view model has handled its load notification.
            LoadSettings();
        }

        public CrmEditViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public void Show()
        {
            SetBinding();
            Visibility = Visibility.Visible;
            // The panel is made visible before the view model creates its blank record.
            _viewModel.NewEntity();
        }

        public void Show(object Entity)
        {
            SetBinding();
            // The cast throws InvalidCastException when the argument is not a CRM_HistoryBE.
            // SetIsNew(false) marks the record as an existing one rather than one to insert.
            _viewModel.Record = (CRM_HistoryBE)Entity;
            _viewModel.SetIsNew(false);
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            // When Parent is not a DocumentPanel, the cast fails and the catch lets the rest of
            // Close still run.
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {
            }
            // The view model is closed before ViewClosed is raised, so listeners already see it in
            // its closed state.
            _viewModel.OnViewClosed();
            if (ViewClosed != null)
            {
                ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
            }
        }

        #region IView<CrmEditViewModel> Members


        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IViewWindow Members

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.CRM; }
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
            // Looked up by the shared extra-fields panel name in the current dock layout.
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        public void SaveSettings()
        {
            try
            {
                // The live layout is serialized the same way as the constructor's defaults: a
                // stream converted to Base64. That string is then stored together with the view
                // model.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()), false, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The default mode restores everything; _defaultSettings is passed so the designed layout
        /// can be used when nothing else applies.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, false, null);
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            // No per-view settings key; together with UseViewId being false, settings are not
            // keyed by view id.
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        #endregion
    }
}
