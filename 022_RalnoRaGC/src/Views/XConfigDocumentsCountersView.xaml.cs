/*
 * Hosts the document-counter editor as a dockable user control that implements IView for
 * XConfigDocumentsCountersViewModel. The constructor snapshots the layout defined in XAML as a
 * Base64 default. The first Loaded event then notifies the view model and restores the saved
 * layout, passing that default along. Show either starts a new entity or edits a supplied
 * XConfigDocumentsCountersBE, always binding the view model first. Close marks the hosting
 * DocumentPanel closed, tells the view model and then raises ViewClosed. Errors from saving and
 * restoring the layout are swallowed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for the XConfigDocumentsCountersView.xaml
    /// </summary>

    public partial class XConfigDocumentsCountersView : UserControl, IView<XConfigDocumentsCountersViewModel>
    {
        /// <summary>
        /// Set only by the view-model constructor. After the parameterless one alone, it stays
        /// null, and View_Loaded, ViewId and Show would throw NullReferenceException.
        /// </summary>
        private XConfigDocumentsCountersViewModel _viewModel;
        /// <summary>
        /// Captured once at construction and passed to RestoreLayout on every LoadSettings call.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public XConfigDocumentsCountersView()
        {
            InitializeComponent();
            MemoryStream memoryStream = new MemoryStream();
            // The layout is saved right after InitializeComponent, before any persisted layout is
            // applied, so the snapshot reflects the XAML definition.
            this.uiLayoutManager.SaveLayoutToStream((System.IO.Stream)memoryStream);
            this._defaultSettings = EntityModelSettings
                .SaveDefaultSettings(Convert.ToBase64String(memoryStream.ToArray()), this.uiLayoutManager.GetPanelsName(), this.uiLayoutManager.GetPanelsCount());
            this.Loaded += new RoutedEventHandler(this.View_Loaded);
        }

        /// <summary>
        /// Chaining to the parameterless constructor sets up the snapshot and the Loaded hook
        /// first. This works because Loaded fires only after the view model is stored.
        /// </summary>
        public XConfigDocumentsCountersView(XConfigDocumentsCountersViewModel viewModel) : this()
        {
            this._viewModel = viewModel;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing limits this handler to the first Loaded event, even though WPF raises
            // Loaded again whenever the control is re-attached to the visual tree.
            this.Loaded -= new RoutedEventHandler(this.View_Loaded);
            this._viewModel.OnViewLoaded();
            // The layout is restored only after the view model has been told the view is loaded.
            this.LoadSettings(LoadSettingsMode.All);
        }




        public XConfigDocumentsCountersViewModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        public object Ribbon
        {
            get
            {
                return this.MainRibbon;
            }
        }


        public string ViewId
        {
            get
            {
                return this._viewModel.ViewId;
            }
        }

        public void Show()
        {
            // DataContext is set before the view model creates the entity, so bindings receive its
            // change notifications.
            this.SetBinding();
            this.Visibility = Visibility.Visible;
            this._viewModel.NewEntity(null);
        }

        public void Show(object Entity)
        {
            this.SetBinding();
            // The cast throws InvalidCastException for any other type, while null is assigned
            // unchanged.
            this._viewModel.Counter = ((XConfigDocumentsCountersBE)Entity);
            this.Visibility = Visibility.Visible;

        }

        public void Close()
        {
            try
            {
                // Only a ContentPresenter whose parent is a DocumentPanel gets its panel closed.
                // For any other host, or if an exception occurs, the panel step is skipped, but
                // the notifications below still run.
                ContentPresenter contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel documentPanel = contentPresenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (documentPanel != null)
                    {
                        documentPanel.Closed = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // The view model is notified before ViewClosed listeners.
            this._viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        public void SetBinding()
        {
            this.DataContext = this._viewModel;
        }

        private void OnViewClosed()
        {
            // With no subscribers nothing is raised. The arguments carry the view model's ViewId.
            if (this.ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(this._viewModel.ViewId);
                this.ViewClosed(this, e);
            }
        }

        #region IView Methods

        /// <summary>
        /// The explicit IView member returns the same instance as ViewModel, typed as
        /// ViewModelBase.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get
            {
                return this._viewModel;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus through the shared Utils.FocusNext helper, and the key is not
                // marked handled.
                Utils.Utils.FocusNext();
            }
        }
        #endregion

        #region IViewConfig Methods

        /// <summary>
        /// These IViewConfig members return fixed answers: an entity window, no reports, an empty
        /// settings id and no use of the view id.
        /// </summary>
        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        public IView Iview
        {
            get
            {
                return this;
            }
        }

        public object RootGroup
        {
            get
            {
                return (object)this.uiRootGroup;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return this._defaultSettings;
            }
        }

        public bool AllowIncludeReports
        {
            get
            {
                return false;
            }
        }

        public object DockLayoutManager
        {
            get
            {
                return this.uiLayoutManager;
            }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return this._viewModel;
            }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                // Looks up the item registered under Utils.ExtraFieldsPanelName in this view's
                // layout manager.
                return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(this.uiLayoutManager, RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public void SaveSettings()
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                // The current layout is serialised to Base64, the same encoding as the default
                // snapshot. Exceptions are discarded, so a failed save goes unreported.
                this.uiLayoutManager.SaveLayoutToStream((Stream)memoryStream);
                RalnoRa.GC.Utils.Utils.SaveViewSettings(this.uiLayoutManager, this.ViewModelBase, Convert.ToBase64String(memoryStream.ToArray()), false, (string)null);
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The restore uses the requested mode together with the constructor's default
                // snapshot. Exceptions are discarded, so the view keeps the layout it already had.
                RalnoRa.GC.Utils.Utils.RestoreLayout(this.uiLayoutManager, this.ViewModelBase, loadMode, this._defaultSettings, false, (string)null);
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
            get
            {
                return false;
            }
        }

        #endregion

    }
}
