/*
 * User control that edits an RMA, either docked as an IView document or embedded with its ribbon
 * hidden. The view model comes from the constructor, the DataContext or the ViewModel setter. With
 * the view-model constructor, the first Loaded event records the initial dock layout as the
 * defaults, notifies the view model and restores any saved layout. Show binds and starts a new
 * RMA, and Show(entity) loads a given one. Close marks the hosting DocumentPanel closed, informs
 * the view model and raises ViewClosed. The return type and reason editors add typed values on
 * Enter, and their edit buttons run a CRUD dialog and copy its results back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using System.IO;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for RMAView.xaml
    /// </summary>
    public partial class RMAView : UserControl, IView<RMAViewModel>, IViewConfig
    {
        /// <summary>
        /// The ViewModel CLR property below reads and writes _viewModel, not this dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(RMAViewModel), typeof(RMAView), new PropertyMetadata(null));

        /// <summary>
        /// Members such as ViewId, Close and the handlers use this without a null check. A view
        /// built with the parameterless constructor therefore needs an RMAViewModel DataContext
        /// first.
        /// </summary>
        private RMAViewModel _viewModel;

        /// <summary>
        /// Null until View_Loaded runs, which happens only with the view-model constructor.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        /// <summary>
        /// Used when embedded. No Loaded handler is attached, so no layout defaults are recorded
        /// and no settings are restored. The view model is picked up from the DataContext instead.
        /// </summary>
        public RMAView()
        {
            InitializeComponent();
            DataContextChanged += RmaView_DataContextChanged;
            MainRibbon.Visibility = Visibility.Collapsed;
            uiRmaIdValue.Focus();
        }

        public RMAView(RMAViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            Loaded += View_Loaded;
            uiRmaIdValue.Focus();
        }

        /// <summary>
        /// Snapshots the layout before LoadSettings, so the defaults reflect the XAML layout rather
        /// than a user's saved one. Loaded can fire again when the control re-enters the visual
        /// tree, so the handler detaches itself. That keeps the defaults from being overwritten and
        /// OnViewLoaded from running twice.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            MemoryStream ms = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(ms);
            // The defaults hold the layout as Base64 text together with the panel names and panel
            // count, which can be compared when a stored layout is restored.
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()),
                RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();

            LoadSettings();
        }

        private void RmaView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only RMAViewModel contexts are taken, and the same instance is not reassigned. Any
            // other DataContext leaves _viewModel as it was.
            if (DataContext != _viewModel && DataContext is RMAViewModel)
            {
                _viewModel = (RMAViewModel)DataContext;
            }
        }

        #region IView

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

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Sale; }
        }

        public RMAViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; }
        }

        ViewModelBase IView.ViewModel
        {
            get
            {
                return this._viewModel;
            }
        }

        /// <summary>
        /// Walks up ContentPresenter to DocumentPanel to close the dock panel. If the view is
        /// hosted some other way, that step is skipped. Any exception there is caught, so the
        /// unsubscribe, view-model notification and event below still run.
        /// </summary>
        public void Close()
        {
            try
            {
                ContentPresenter p = this.Parent as ContentPresenter;
                if (p != null)
                {
                    DocumentPanel panel = p.Parent as DocumentPanel;
                    if (panel != null)
                    {
                        panel.Closed = true;
                    }
                }
            }
            catch (Exception ex) { }

            DataContextChanged -= RmaView_DataContextChanged;
            _viewModel.OnViewClosed();
            // Raised last, so subscribers see the view model already closed. The args carry its
            // ViewId.
            OnViewClosed();
        }

        /// <summary>
        /// Binds first so the new entity created by NewEntity shows up in the bound controls.
        /// </summary>
        public void Show()
        {
            SetBinding();
            this.Visibility = Visibility.Visible;

            _viewModel.NewEntity(null);
        }

        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(this._viewModel.ViewId);
                this.ViewClosed(this, args);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the argument is not an RMA.
        /// </summary>
        public void Show(object Entity)
        {
            SetBinding();
            _viewModel.SetRMA((Entities.RMA)Entity);
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Prefers the editor's display text. Typed Text is used only when there is no display
        /// text. If both are empty, nothing is added and focus stays put. For example, if
        /// DisplayText is empty and Text is "Exchange", this calls NewReturnType("Exchange") and
        /// moves focus on.
        /// </summary>
        private void NewReturnType(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(uiReturnTypeValue.DisplayText) && !string.IsNullOrEmpty(uiReturnTypeValue.Text))
            {
                _viewModel.NewReturnType(uiReturnTypeValue.Text);
                Utils.Utils.FocusNext();
            }
            else if (!string.IsNullOrEmpty(uiReturnTypeValue.DisplayText))
            {
                _viewModel.NewReturnType(uiReturnTypeValue.DisplayText);
                Utils.Utils.FocusNext();
            }
        }

        /// <summary>
        /// Same rule as NewReturnType, applied to the return-reason editor.
        /// </summary>
        private void NewReturnReason(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(uiReturnReasonValue.DisplayText) && !string.IsNullOrEmpty(uiReturnReasonValue.Text))
            {
                _viewModel.NewReturnReason(uiReturnReasonValue.Text);
                Utils.Utils.FocusNext();
            }
            else if (!string.IsNullOrEmpty(uiReturnReasonValue.DisplayText))
            {
                _viewModel.NewReturnReason(uiReturnReasonValue.DisplayText);
                Utils.Utils.FocusNext();
            }
        }

        /// <summary>
        /// On Enter, the editor's incremental-search text is copied into Text first, so a partly
        /// matched entry reaches NewReturnType. Other keys fall through untouched.
        /// </summary>
        private void uiReturnTypeValue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (!string.IsNullOrEmpty(uiReturnTypeValue.AutoSearchText))
                {
                    uiReturnTypeValue.Text = uiReturnTypeValue.AutoSearchText;
                }
                NewReturnType(sender, e);
            }
        }

        private void uiReturnReasonValue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (!string.IsNullOrEmpty(uiReturnReasonValue.AutoSearchText))
                {
                    uiReturnReasonValue.Text = uiReturnReasonValue.AutoSearchText;
                }
                NewReturnReason(sender, e);
            }
        }

        #endregion

        #region IViewConfig

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return this._viewModel; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        /// <summary>
        /// Serialises the current dock layout to Base64 and stores it with the view model. Any
        /// failure is ignored.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Passes the recorded defaults along with the mode. Errors are only written to the
        /// console, so the view opens with whatever layout it already has.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, this._viewModel, loadMode, _defaultSettings);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// This empty id, together with UseViewId being false, means the view supplies no
        /// per-instance settings key.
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

        private void ServiceOrderClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowServiceOrder();
        }

        /// <summary>
        /// Opens a modal CRUD dialog for return reasons. After it closes, the view model's list is
        /// replaced with the dialog's data so edits show up, and a selected reason's text becomes
        /// the current value.
        /// </summary>
        private void EditReturnReason(object sender, RoutedEventArgs e)
        {
            GenericCrudViewModel<Entities.ReturnReason> crudViewModel = 
                new GenericCrudViewModel<Entities.ReturnReason>(new Core.Presenter.ReturnReasonPresenter());
            GenericCrudView crudView = new GenericCrudView(crudViewModel);
            crudView.ShowDialog();
            _viewModel.ReturnReasons = crudViewModel.Data;
            if (crudViewModel.SelectedObject != null)
            {
                _viewModel.ReturnReason = crudViewModel.SelectedObject.Reason;
            }
        }

        /// <summary>
        /// Same flow as EditReturnReason, for return types, copying the selected item's Type.
        /// </summary>
        private void EditReturnType(object sender, RoutedEventArgs e)
        {
            GenericCrudViewModel<Entities.ReturnType> crudViewModel = 
                new GenericCrudViewModel<Entities.ReturnType>(new Core.Presenter.ReturnTypePresenter());
            GenericCrudView crudView = new GenericCrudView(crudViewModel);
            crudView.ShowDialog();
            _viewModel.ReturnTypes = crudViewModel.Data;
            if (crudViewModel.SelectedObject != null)
            {
                _viewModel.ReturnType = crudViewModel.SelectedObject.Type;
            }
        }
    }
}
