/*
 * Hosts the region editor as a docked entity view, wiring a RegionsViewModel to a DevExpress
 * layout manager. The constructor snapshots the designer layout before anything restores saved
 * settings, and that snapshot is passed to every later restore. When the view first loads, it
 * notifies the view model and then restores the saved layout. Show binds the view model and either
 * loads a region or starts a new one. Close marks the hosting document panel closed, then tells
 * the view model, and then tells any ViewClosed listeners.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Docking;

namespace RalnoRa.GC.Views
{
    public partial class RegionsView : IView<RegionsViewModel>
    {
        private RegionsViewModel _viewModel;
        private EntityModelSettings _defaultSettings;

        public RegionsView(RegionsViewModel ViewModel)
        {
            InitializeComponent();
            this._viewModel = ViewModel;

            // The layout is serialized here, before LoadSettings runs, so the base64 layout with
            // its panel names and count records the XAML defaults and not a user's saved
            // arrangement.
            MemoryStream stream = new MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(stream);
            this._defaultSettings = EntityModelSettings.SaveDefaultSettings(
                                Convert.ToBase64String(stream.ToArray()),
                                this.uiLayoutManager.GetPanelsName(),
                                this.uiLayoutManager.GetPanelsCount());


            this.Loaded += new RoutedEventHandler(View_Loaded);
        }


        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means this body runs only on the first Loaded event, even if the
            // control is loaded again later.
            this.Loaded -= this.View_Loaded;
            _viewModel.OnViewLoaded();

            this.LoadSettings();
        }



        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        #region IView<T> Members

        public RegionsViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        #endregion

        #region IView Members

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show(object Entity)
        {
            this.SetBinding();
            // The entity must be an XConfigRegionBE. Any other type makes this cast throw.
            this._viewModel.Region = (XConfigRegionBE)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Show()
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
            this._viewModel.NewEntity(new CommandParameter("Region"));
        }

        public void Close()
        {
            try
            {
                // Walks the parent chain from ContentPresenter to DocumentPanel. If either link is
                // missing, nothing is marked. Any exception here is discarded, so the view model
                // still gets OnViewClosed.
                var Panel = this.Parent as ContentPresenter;
                if (Panel != null)
                {
                    var docPanel = Panel.Parent as DocumentPanel;
                    if (docPanel != null)
                        docPanel.Closed = true;
                }
            }
            catch (Exception)
            { }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Llama al evento ViewClosed
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs eventArgs;

                // Listeners receive the view model's ViewId, the same value the ViewId property
                // exposes.
                eventArgs = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, eventArgs);
            }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return moves keyboard focus to the next control.
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
        }


        #region IView Members


        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get { return this.uiRootGroup; }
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
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public void SaveSettings()
        {
            try
            {
                // The current layout is passed on as base64, the same encoding as the default
                // snapshot. Any exception is swallowed, so saving never interrupts the caller.
                MemoryStream stream = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(stream);

                Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel, Convert.ToBase64String(stream.ToArray()));
            }
            catch (Exception)
            { }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Passes the constructor's default snapshot along with the mode, which is All
                // unless the caller chooses otherwise.
                Utils.Utils.RestoreLayout(this.uiLayoutManager, this._viewModel, loadMode, this._defaultSettings);
            }
            catch (Exception)
            { }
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
