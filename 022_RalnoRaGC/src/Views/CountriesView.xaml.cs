/*
 * Code-behind for a docked view that edits a country entity through CountriesViewModel. The
 * constructor saves the designed dock layout as the default settings. On first load it notifies
 * the view model, then restores the saved layout against that snapshot. The data context is bound
 * only when a Show overload runs. Show(entity) loads an existing country and Show() starts a new
 * one. Close marks the hosting document panel closed, notifies the view model and raises
 * ViewClosed with the view id. Saving and loading the layout go through shared helpers that ignore
 * failures.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CountriesView.xaml
    /// </summary>
    public partial class CountriesView : UserControl , IView<CountriesViewModel>
    {
        #region atributes
        private CountriesViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        #endregion
        public CountriesView(CountriesViewModel ViewModel)
        {
            // InitializeComponent runs first so uiLayoutManager exists before the snapshot. The
            // data context is not set here but in SetBinding.
            InitializeComponent();
            _viewModel = ViewModel;

            // The snapshot must be taken before View_Loaded calls LoadSettings; otherwise it would
            // hold the restored layout instead of the designed one.
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), GC.Utils.Extensions.GetPanelsName(uiLayoutManager), GC.Utils.Extensions.GetPanelsCount(uiLayoutManager));
            this.Loaded += View_Loaded;
        }


        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is removed first so this runs once. Unlike some sibling views, here the
            // view model is notified before the layout is restored.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings(LoadSettingsMode.All);
        }

        public void SetBinding()
        {
            // Both Show overloads call this before touching the view model, so the bindings see
            // the entity set afterwards.
            this.DataContext = _viewModel;
        }

        #region Properties 
        public CountriesViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
        #endregion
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
        /// Entity must be an XConfigCountryBE; any other type throws InvalidCastException before
        /// the view becomes visible. A null Entity sets Country to null.
        /// </summary>
        public void Show(object Entity)
        {
            this.SetBinding();
            _viewModel.Country = (RalnoRa.Entities.XConfigCountryBE)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Show()
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
            // Starts a new country record after the view is shown, passing "Country" as the
            // command parameter.
            _viewModel.NewEntity(new CommandParameter("Country"));
        }



        public void Close()
        {
            // If Parent is null or is not a DocumentPanel, the exception is ignored so the view
            // model and ViewClosed listeners are still notified.
            try
            {
                ((DevExpress.Xpf.Docking.DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception ex)
            {                
            }
            _viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        private void OnViewClosed()
        {
            // With no subscribers nothing is raised; subscribers receive the view id.
            if (this.ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, e);
            }
        }

        ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            
            // Enter moves keyboard focus to the next control, like Tab.
            if (e.Key == Key.Enter)
            {
                GC.Utils.Utils.FocusNext();
            }
        }

        #region implementation IView
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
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
            get { return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(uiLayoutManager, GC.Utils.Utils.ExtraFieldsPanelName); }
        }

        public void SaveSettings()
        {
            try
            {
                // Serialises the current layout to Base64, the same format as the default
                // snapshot, for SaveViewSettings. Exceptions are swallowed.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);
                GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()));
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Restores the parts chosen by loadMode, with the designed snapshot passed along.
                // Exceptions are swallowed so loading the view continues.
                GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);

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
    }
}
