/*
 * Shows and edits a single payment type through PaymentTypeViewModel inside a DevExpress dock
 * layout, and saves and restores that layout. The constructor captures the layout defined in XAML
 * as Base64 defaults before any stored layout is applied. On the first Loaded event the view model
 * is notified and the stored layout is restored against those defaults. Show either starts a new
 * entity or binds a given one. Close marks the hosting document panel closed, then notifies the
 * view model and raises ViewClosed. The IViewConfig members expose the layout manager, root group
 * and extra-fields panel to the shared settings helpers.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DevExpress.Xpf.Docking;
    using DevExpress.Xpf.LayoutControl;
    using DevExpress.Xpf.Ribbon;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Properties;
    using RalnoRa.GC.Utils;
    using static RalnoRa.Utils.Localization;
    using Key = System.Windows.Input.Key;

    /// <summary>
    /// Interaction logic for PaymentTypeView.xaml
    /// </summary>
    public partial class PaymentTypeView : UserControl, IView<PaymentTypeViewModel>, IViewConfig
    {
        /// <summary>
        /// Set once in the constructor; the IView and IViewConfig members all read from it.
        /// </summary>
        PaymentTypeViewModel _viewModel;

        public PaymentTypeView(PaymentTypeViewModel ViewModel)
        {
            this.InitializeComponent();
            _viewModel = ViewModel;
            // Saves the layout as designed in XAML, together with its panel names and count,
            // before LoadSettings can change it. This gives RestoreLayout a baseline through
            // _defaultSettings.
            var memoryStream = new System.IO.MemoryStream();
            uiLayoutManager.SaveLayoutToStream(memoryStream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(memoryStream.ToArray()),
                                                                       uiLayoutManager.GetPanelsName(),
                                                                       uiLayoutManager.GetPanelsCount());
            this.Loaded += View_Loaded;
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first because WPF can raise Loaded again, for example after
            // re-parenting; this way OnViewLoaded and the layout restore run only once.
            this.Loaded -= View_Loaded;

            _viewModel.OnViewLoaded();
            LoadSettings();
        }

        #region IView Members
        /// <summary>
        /// DataContext is not set in the constructor, so bindings take effect only when one of the
        /// Show overloads calls this.
        /// </summary>
        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public PaymentTypeViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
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

        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
            // The view is bound before NewEntity runs, so the new entity is created on a view
            // model that is already the DataContext.
            _viewModel.NewEntity(new CommandParameter("PaymentType"));
        }

        public void Show(object Entity)
        {
            // An entity that is not a PaymentTypeBE throws InvalidCastException here, before
            // binding, so the view stays unbound and hidden.
            _viewModel.PaymentType = (PaymentTypeBE)Entity;
            SetBinding();
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            // Walks from ContentPresenter to DocumentPanel with as-casts, so a control hosted
            // elsewhere skips this step. Any exception is swallowed so the view model and
            // ViewClosed notifications below still run.
            try
            {
                var contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    var documentPanel = contentPresenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (documentPanel != null) documentPanel.Closed = true;
                }
            }
            catch (Exception) { }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        void OnViewClosed()
        {
            // Raised only when there are subscribers; the args carry the view model's ViewId, the
            // same value the ViewId property returns.
            if (ViewClosed != null)
            {
                var eventArgs = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, eventArgs);
            }
        }


        ViewModelBase IView.ViewModel { get { return _viewModel; } }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control. e.Handled is not set, so the key still
            // reaches other handlers; other keys are ignored.
            if (e.Key == Key.Enter)
            {
                RalnoRa.GC.Utils.Utils.FocusNext();
            }
        }
        #endregion

        #region IGCView Members
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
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
                return this.uiRootGroup;
            }
        }

        /// <summary>
        /// Assigned only in the constructor; LoadSettings passes it to RestoreLayout as the
        /// fallback layout.
        /// </summary>
        EntityModelSettings _defaultSettings;
        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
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
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return ViewModel; }
        }

        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName); }
        }

        /// <summary>
        /// Serializes the current dock layout to Base64 and passes it, with the layout manager and
        /// view model, to SaveViewSettings. Any exception is swallowed and not reported to the
        /// caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var memoryStream = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(memoryStream);
                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(memoryStream.ToArray()));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The load mode defaults to All. An exception from RestoreLayout is swallowed, so a bad
        /// stored layout does not stop the view from loading.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns an empty id, and UseViewId returns false, so this view gives the settings
        /// helpers no id of its own.
        /// </summary>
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
