/*
 * Hosts the editor for a single account heading inside a docked layout that can save and restore
 * its arrangement. The constructor finds the reports tabbed group and saves the XAML layout as
 * default settings. On the first Loaded it tells the view model, restores the saved layout and
 * empties the reports group. Show either starts a new entity or assigns the entity passed in
 * before binding. Close marks the hosting panel closed, tells the view model, then raises
 * ViewClosed with the view id.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para AccountHeadingView.xaml
    /// </summary>
    public partial class AccountHeadingView : UserControl, IView<AccountHeadingViewModel>, IViewConfig
    {
        #region Private Fields

        AccountHeadingViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// The "reportsGroup" tabbed group; the cast throws if that item exists with another type.
        /// It is null-checked before use and emptied after each layout load.
        /// </summary>
        private TabbedGroup _reportsPanel;

        #endregion
        
        #region Constructor
        public AccountHeadingView(AccountHeadingViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            _reportsPanel = (TabbedGroup)DockLayoutManagerExtension.GetItem(uiLayoutManager, "reportsGroup");

            //settings
            MemoryStream a = new MemoryStream();
            // Captured before any saved layout is restored, so these defaults reflect the XAML
            // arrangement.
            uiLayoutManager.SaveLayoutToStream(a);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(
                        Convert.ToBase64String(a.ToArray())
                        , uiLayoutManager.GetPanelsName()
                        , uiLayoutManager.GetPanelsCount()
                        );

            this.Loaded += View_Loaded;
        }
        #endregion

        #region EventHandlers

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Removed so that re-adding the control to the visual tree does not notify the view
            // model or reload settings a second time.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings();
        }

        #endregion
        
        #region IView members

        public void SetBinding()
        {
            // Only sets the DataContext; no data is loaded here, so callers set the entity or
            // start a new one around this call.
            this.DataContext = _viewModel;
        }

        public AccountHeadingViewModel ViewModel { get { return _viewModel; } }
       
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            SetBinding();
            // Passing null tells the view model to begin a fresh account heading after the view is
            // bound.
            _viewModel.NewEntity(null);
        }

        public void Show(object Entity)
        {
            // The direct cast throws for any type other than AccountHeadingBE; null passes and
            // becomes the current heading. It is assigned before DataContext, so bindings first
            // see this entity.
            _viewModel.AccountHeading = (AccountHeadingBE)Entity;
            this.Visibility = System.Windows.Visibility.Visible;
            SetBinding();
        }

        /// <summary>
        /// Only the panel lookup is inside the try, so the view model and ViewClosed listeners are
        /// notified even when the panel cannot be found or closing it throws.
        /// </summary>
        public void Close()
        {
            try
            {
                ContentPresenter parent = this.Parent as ContentPresenter;
                if (parent != null)
                {
                    DocumentPanel panel = parent.Parent as DocumentPanel;
                    if (panel != null)
                    {
                        panel.Closed = true;
                    }
                }
            }
            catch (Exception) { }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            // With no subscribers nothing is raised; the args carry the view id so a listener can
            // tell which view closed.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        public object Ribbon { get { return MainRibbon; } }

        public string ViewId { get { return _viewModel.ViewId; } }

        #endregion

        #region Keyboard Events

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            //evento KeyDown de todo el control
            if (e.Key == Key.Return)
            {
                //para mover el foco al siguiente control al pulsar enter
               Utils.Utils.FocusNext();               
            }
        }

        #endregion

        #region ViewModel Services
        
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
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
            get
            {
                return true;
            }
        }

        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }
        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                return DockLayoutManagerExtension.GetItem(uiLayoutManager, RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
        }

        public void SaveSettings()
        {
            try
            {
                MemoryStream b = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(b);
                // Failures are swallowed, leaving the previously stored settings unchanged.
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, _viewModel, Convert.ToBase64String(b.ToArray()), UseViewId, GetSettingsId());
            }
            catch (Exception) { }

        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {

                EntityModelSettings Sett;

                if (loadMode == LoadSettingsMode.RestoreDefault)
                {
                    Sett = _defaultSettings;
                }
                else
                {
                    Sett = EntityModelSettings.Load(_viewModel, UseViewId, GetSettingsId());
                }

                // The stored layout is applied only when its panel count equals the current one: 5
                // saved panels against 6 now means it is skipped. For RestoreDefault the
                // CanRestoreLayout check is bypassed, since the defaults were taken from this same
                // layout.
                if (Sett != null && Sett.PanelsCount == this.uiLayoutManager.GetPanelsCount())
                {
                    if (uiLayoutManager.CanRestoreLayout(Sett) || loadMode == LoadSettingsMode.RestoreDefault)
                    {
                        MemoryStream b = new MemoryStream(Convert.FromBase64String(Sett.LayoutManagerString));
                        b.Seek(0, SeekOrigin.Begin);
                        this.uiLayoutManager.RestoreLayoutFromStream(b);

                    }
                }

                //prevent reports panel stays hide if these reports were not assigned
                if (_reportsPanel != null)
                {
                    // This runs after every successful pass, including RestoreDefault and the case
                    // where no settings were applied; if anything above throws, the catch skips
                    // it.
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception) { }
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

        #endregion
    }
}
