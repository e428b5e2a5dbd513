/*
 * Hosts the editor for a single account type inside a docked layout that can save and restore its
 * arrangement. The constructor finds the reports tabbed group and saves the XAML layout as default
 * settings. On the first Loaded it tells the view model, restores the layout through a shared
 * helper and empties the reports group. Show either starts a new entity or assigns the one passed
 * in before binding. Close marks the hosting panel closed, tells the view model, then raises
 * ViewClosed.
 */
using System;
using System.IO;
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
    /// Lógica de interacción para AccountTypeView.xaml
    /// </summary>
    public partial class AccountTypeView : UserControl, IView<AccountTypeViewModel>, IViewConfig
    {
        #region Private Fields

        AccountTypeViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// The "reportsGroup" tabbed group; the cast throws if that item exists with another type,
        /// and a null result is checked before use.
        /// </summary>
        private TabbedGroup _reportsPanel;
        #endregion

        #region Constructor
        public AccountTypeView(AccountTypeViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            _reportsPanel = (TabbedGroup)DockLayoutManagerExtension.GetItem(uiLayoutManager, "reportsGroup");
            
            //settings
            MemoryStream a = new MemoryStream();
            // Saved before any stored layout is restored, so these are the XAML defaults used for
            // RestoreDefault.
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
            // One-time handler: later Loaded events from re-parenting do not repeat the
            // notification or the settings load.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings();
        }

        #endregion
        
        #region IView members

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public AccountTypeViewModel ViewModel { get { return _viewModel; } }
       
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            SetBinding();
            // A null argument asks the view model for a new account type once the view is bound.
            _viewModel.NewEntity(null);
        }

        public void Show(object Entity)
        {
            // The direct cast throws for a non-AccountTypeBE argument; null passes through. The
            // entity is set before DataContext, so bindings first see it.
            _viewModel.AccountType = (AccountTypeBE)Entity;
            this.Visibility = System.Windows.Visibility.Visible;
            SetBinding();
        }

        /// <summary>
        /// The try covers only closing the DocumentPanel found two parents up; the view model and
        /// ViewClosed listeners are notified either way.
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
            // Raised only when there are subscribers, with the view id so listeners know which
            // view closed.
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
        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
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

        public void SaveSettings()
        {
            try
            {    
                MemoryStream b = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(b);
                // The layout is saved as base64 text; any exception is swallowed and the stored
                // settings are left unchanged.
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, _viewModel, Convert.ToBase64String(b.ToArray()), UseViewId, GetSettingsId());
            }
            catch (Exception) { }

        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The shared helper receives the mode, the constructor defaults, UseViewId and the
                // settings id, and chooses and applies the layout itself.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, UseViewId, GetSettingsId());
                
                //prevent reports panel stays hide if these reports were not assigned
                if (_reportsPanel != null)
                {
                    // If the helper throws, the catch skips this clearing, so the reports group
                    // keeps whatever the layout left in it.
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
