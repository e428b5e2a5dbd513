/*
 * Docked SMS view that hosts a ribbon and a dock layout around QuameVelViewModel. When the view
 * model raises ShowSendSmsViewRequest, it opens the send dialog, or the no-account message, and
 * then reloads credits. On first load, the designed layout is captured as default settings before
 * any saved layout is restored, so RestoreLayout always has the original arrangement to fall back
 * on. Close marks the hosting document panel closed, tells the view model, and raises ViewClosed
 * with the view id. The remaining members expose the view model, ribbon and layout objects to the
 * hosting shell through IView and IViewConfig.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Controls.Primitives;

using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.UI;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.LayoutControl;

using RalnoRa.GC.Views;
using RalnoRa.GC.Utils;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Docking;
using System.ComponentModel.Composition;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Grid;

namespace RalnoRa.GC.Views
{
    public partial class QuameVelView : UserControl, IView, IViewConfig
    {
        #region Memebers
        QuameVelViewModel _viewModel;
        /// <summary>
        /// Base64 snapshot of the layout as designed, taken before saved settings are applied. It
        /// is passed to RestoreLayout on every LoadSettings call.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        #endregion

        public QuameVelView(QuameVelViewModel viewModel)
        {
            this.InitializeComponent();

            _viewModel = viewModel;
            // Subscribed once per instance. The finalizer removes this handler again.
            _viewModel.ShowSendSmsViewRequest += new EventHandler(_viewModel_ShowSendSmsViewRequest);
            this.DataContext = _viewModel;

            this.Loaded += new RoutedEventHandler(QuameVelConfigView_Loaded);
        }

        ~QuameVelView()
        {
            if (_viewModel == null) return;
            // Delegate removal matches on target and method, so this new delegate removes the one
            // added in the constructor.
            _viewModel.ShowSendSmsViewRequest -= new EventHandler(_viewModel_ShowSendSmsViewRequest);
        }

        #region Private Methods

        private void QuameVelConfigView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so the default snapshot and restore run only on the first Loaded. The
            // handler would otherwise repeat each time the control is re-added to the visual tree.
            this.Loaded -= new RoutedEventHandler(QuameVelConfigView_Loaded);

            using (MemoryStream ms = new MemoryStream())
            {
                // Captured before LoadSettings. Swapping the order would store the user's saved
                // layout as the default.
                uiLayoutManager.SaveLayoutToStream(ms);

                _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()),
                    uiLayoutManager.GetPanelsName(),
                    uiLayoutManager.GetPanelsCount());
            }

            LoadSettings(LoadSettingsMode.All);
            // Called after the layout restore, so the view model starts work with the final layout
            // in place.
            _viewModel.OnViewLoaded();
        }

        #endregion

        #region Events

        void _viewModel_ShowSendSmsViewRequest(object sender, EventArgs e)
        {
            // The true argument asks for the credits dialog after a successful send.
            QuameVelSendView view = new QuameVelSendView(true);
            
            if (view.HasAccount)
                view.ShowDialog();
            else
                view.ShowNoAccountMessage();

            // Runs on both paths, once the modal dialog or message has returned, so the credits
            // shown reflect any SMS just sent.
            _viewModel.LoadCredits();
        }

        #endregion

        #region IView
        public void Show()
        {

        }

        public void Close()
        {
            // Only a ContentPresenter parent whose own parent is a DocumentPanel is closed. Any
            // other host, or an exception here, is skipped, and the view model is still notified.
            try
            {
                ContentPresenter cp = Parent as ContentPresenter;

                if (cp != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel dp = cp.Parent as DevExpress.Xpf.Docking.DocumentPanel;

                    if (dp != null)
                        dp.Closed = true;
                }
            }
            catch (Exception) { }
            _viewModel.OnViewClosed();

            if (ViewClosed != null)
            {
                // The event carries the view model's ViewId, so listeners can tell which view
                // closed.
                ViewClosedEventArgs eva = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, eva);
            }

        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show(object Entity)
        {

        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public ViewModelBase ViewModel 
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get { return this; }
        }
        #endregion

        #region Layout
        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            // Always false, so this view never offers entity reports.
            get { return false; }
        }

        public Framework.ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Obtener el panel en dónde se poner el XDExtraFieldsControl
        /// </summary>
        public object ExtraFieldsPanel
        {
            get { return this.uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        /// <summary>
        /// Guardar settings del layout
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // This stream is not in a using block. Layout errors are swallowed, so a failed
                // save leaves the stored settings unchanged.
                MemoryStream ms = new MemoryStream();

                uiLayoutManager.SaveLayoutToStream(ms);

                Utils.Utils.SaveViewSettings(uiLayoutManager,
                    _viewModel,
                    Convert.ToBase64String(ms.ToArray()),
                    false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Cargar settings del layout
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Uses _defaultSettings, which is only set once the control has loaded. A call
                // before Loaded passes null. Failures are written to the console and not rethrown.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception e) { Console.WriteLine(e); }
        }

        /// <summary>
        /// Obtener el id de settings
        /// </summary>
        public string GetSettingsId()
        {
            // Empty id, matching UseViewId being false.
            return string.Empty;
        }

        /// <summary>
        /// Para poder decidir si cargar layout en base a la entidad o en base a los campos extra
        /// </summary>
        public bool UseViewId
        {
            get { return false; }
        }

        //properties
        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        #endregion

    }
}
