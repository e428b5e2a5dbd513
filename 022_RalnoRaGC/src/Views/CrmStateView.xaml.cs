/*
 * A docked WPF view for a CrmState entity, backed by a CrmStateViewModel. At construction it
 * captures the dock layout built from XAML as a Base64 string, along with the panel names and
 * count, and keeps the result as default settings. When first loaded it notifies the view model
 * and restores the layout, passing those defaults. Show(entity) and the grid selection handler
 * both set the view model's State. Close marks the hosting panel closed, notifies the view model,
 * then raises ViewClosed with the view id.
 */
#region Using Directives

using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking;
using DevExpress.Data;

using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Utils;

#endregion

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CrmStateView.xaml
    /// </summary>
    public partial class CrmStateView : UserControl, IView<CrmStateViewModel>, IViewConfig
    {
        #region Variables

        CrmStateViewModel _viewModel;
        EntityModelSettings _defaultSettings = null;
        TabbedGroup _reportsPanel;

        #endregion

        #region Constructor

        public CrmStateView(CrmStateViewModel ViewModel)
        {
            this.InitializeComponent();

            _viewModel = ViewModel;

            // LoadSettings empties this group after every restore. If the item is missing the
            // field stays null, and the null check there skips the clearing.
            _reportsPanel = (TabbedGroup)uiLayoutManager.GetItem("reportsGroup");

            // The snapshot is taken before any saved layout is applied, so it holds the XAML
            // layout. It is later handed to RestoreLayout as the fallback.
            MemoryStream xmlString = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(xmlString);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(xmlString.ToArray()),
                uiLayoutManager.GetPanelsName(),
                uiLayoutManager.GetPanelsCount());

            Loaded += View_Loaded;
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this run only once, because WPF raises Loaded again each time
            // the control re-enters the visual tree.
            Loaded -= View_Loaded;

            _viewModel.OnViewLoaded();

            LoadSettings(LoadSettingsMode.All);
        }

        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        #endregion

        #region IView<CrmStateViewModel> Members

        public CrmStateViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;

        #endregion

        #region IView Members

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public String ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show(object Entity)
        {
            SetBinding();
            // A non-CrmState argument throws InvalidCastException here, while null passes and
            // clears State.
            _viewModel.State = (CrmState)Entity;
            
            Visibility = System.Windows.Visibility.Visible;
        }

        public void Show()
        {
            SetBinding();
            Visibility = System.Windows.Visibility.Visible;
        }

        public void Close()
        {
            // Any failure, for example a Parent that is not a DocumentPanel, is ignored. This lets
            // the view model and ViewClosed subscribers still be notified.
            try
            {
                ((DocumentPanel)Parent).Closed = true;
            }
            catch (Exception ex)
            {
            }

            _viewModel.OnViewClosed();

            OnViewClosed();
        }

        void OnViewClosed()
        {            
            // The event is raised only when someone has subscribed, and it carries the view
            // model's ViewId.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        void GridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // The as-cast yields null when the selection is cleared or the item is another type,
            // so State becomes null in that case.
            CrmState Entity = e.NewItem as CrmState;
            _viewModel.State = Entity;
        }

        #endregion

        #region IView Members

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

        ViewModelBase IView.ViewModel
        {
            get { return (ViewModelBase)_viewModel; }
        }

        #endregion

        #region IViewConfig Members

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }        

        public void SaveSettings()
        {
            try
            {
                MemoryStream xmlString = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(xmlString);

                // The layout is serialised to Base64 in the same form as the default snapshot. Any
                // exception is swallowed, so a failed save leaves no trace.
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(xmlString.ToArray()));
            }
            catch (Exception)
            { }
        }
                
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);

                // The reports group is emptied after every restore, which matches
                // AllowIncludeReports returning false.
                if (_reportsPanel != null)
                    _reportsPanel.Items.Clear();
            }
            catch (Exception)
            {
            }
        }
        
        public string GetSettingsId() { return string.Empty; }
        public bool UseViewId { get { return false; } }

        public WindowTypes Type { get { return WindowTypes.Entity; } }

        #endregion
    }
}
