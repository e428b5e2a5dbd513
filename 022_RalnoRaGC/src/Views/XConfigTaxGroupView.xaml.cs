/*
 * Hosts the tax group configuration screen and connects it to its view model, the docking layout
 * and the host's view contract. The constructor saves the layout built from XAML as the default
 * settings and subscribes to the view model's refresh request, which reloads the grid. The first
 * Loaded event notifies the view model and restores the saved layout. Each Add button blurs and
 * disables the main panels, asks the view model to prepare a new record and shows that record's
 * editor group. Save hides the editor only when the view model reports success, and Close hides it
 * at once. Closing the view marks its dock panel closed, detaches the presenter, notifies the view
 * model and raises ViewClosed.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para XConfigTaxGroupView.xaml
    /// </summary>
    public partial class XConfigTaxGroupView : UserControl, IView<XConfigTaxGroupViewModel>
    {
        /// <summary>
        /// Set once in the constructor. Every handler and contract member below delegates to it.
        /// </summary>
        XConfigTaxGroupViewModel _viewModel = null;        

        /// <summary>
        /// A snapshot of the layout taken before any stored settings are applied. It is passed to
        /// RestoreLayout and exposed through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        #region Constructor

        public XConfigTaxGroupView(XConfigTaxGroupViewModel ViewModel)
        {
            InitializeComponent();

            _viewModel = ViewModel;

            // Saving right after InitializeComponent captures the arrangement defined in XAML. The
            // bytes are Base64-encoded so they can be kept as a string together with the panel
            // names and count.
            MemoryStream Stream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(Stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(Stream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            // Subscribed in the constructor, so refresh requests reach the grid even before the
            // view is loaded.
            _viewModel.RefreshListRequest += new EventHandler<EventArgs>(_viewModel_RefreshListRequest);
            Loaded += new RoutedEventHandler(View_Loaded);
        }

        #endregion

        #region Destructor

        ~XConfigTaxGroupView()
        {
            if (_viewModel == null) return;
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in the constructor.
            _viewModel.RefreshListRequest -= new EventHandler<EventArgs>(_viewModel_RefreshListRequest);
        }

        #endregion

        private void _viewModel_RefreshListRequest(object sender, EventArgs e)
        {
            XConfigTaxGroupGrid.RefreshData();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first makes the setup below run only once, even if the control is loaded
            // again after being re-added to a visual tree.
            Loaded -= new RoutedEventHandler(View_Loaded);
            _viewModel.OnViewLoaded();

            // Runs after the view model's load notification, with the default mode
            // LoadSettingsMode.All.
            LoadSettings();
        }

        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        #region IView<XConfigTaxGroupViewModel> Members

        public XConfigTaxGroupViewModel ViewModel
        {
            get { return _viewModel; }
        }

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
            get
            {
                return _viewModel.ViewId;
            }
        }

        /// <summary>
        /// The entity argument is not used, so both overloads only bind the view model and make the
        /// view visible.
        /// </summary>
        public void Show(object Entity)
        {
            SetBinding();
            Visibility = Visibility.Visible;
        }

        public void Show()
        {
            SetBinding();
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            try
            {
                // Expects the host chain ContentPresenter inside DocumentPanel and skips the close
                // flag if either link is missing. Exceptions here are swallowed, so the detach and
                // notifications below still run.
                ContentPresenter ViewParent = this.Parent as ContentPresenter;

                if (ViewParent != null)
                {
                    DocumentPanel Panel = ViewParent.Parent as DocumentPanel;

                    if (Panel != null)
                        Panel.Closed = true;
                }
            }
            catch (Exception) { }

            // The presenter is detached before the view model and the host are told the view has
            // closed.
            SubscriberManager.Detach(_viewModel.Presenter);
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The event args carry the view model's ViewId, so listeners can tell which view
                // closed.
                ViewClosedEventArgs EventArgs = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, EventArgs);
            }


        }
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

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
                return uiRootGroup;
            }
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
            // Looks the panel up by its configured name in the dock layout manager.
            get { return DockLayoutManagerExtension.GetItem(uiLayoutManager, Utils.Utils.ExtraFieldsPanelName); }
        }

        public void SaveSettings()
        {
            try
            {
                // Uses the same Base64 encoding as the constructor, so stored settings and
                // defaults share a format. Any failure is ignored, so saving never throws to the
                // caller.
                MemoryStream Stream = new MemoryStream();

                uiLayoutManager.SaveLayoutToStream(Stream);

                Utils.Utils.SaveViewSettings(this.uiLayoutManager, _viewModel, Convert.ToBase64String(Stream.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The constructor's default snapshot is passed along with the mode. Errors are
                // ignored and leave the current layout in place.
                Utils.Utils.RestoreLayout(this.uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            string strResult = string.Empty;

            return strResult;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        void XConfigTaxes_ReasonExemptionEditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Drops the first four characters of the new value. For example, "ABCD-Exempt" gives
            // "-Exempt" and "12345" gives "5". Null, empty, or four characters or fewer sets an
            // empty description.
            if (e.NewValue != null && !string.IsNullOrEmpty(e.NewValue.ToString()) && e.NewValue.ToString().Length >4 )
            {
                string result = e.NewValue.ToString().Substring(4, e.NewValue.ToString().Length - 4);
                _viewModel.setDocumentDescription(result);
            }
            else
            {
                _viewModel.setDocumentDescription("");
            }
        }

       

        void uiReasonExemptionEdit_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal CRUD dialog for tax exemptions. After it closes, the whole list is
            // reloaded into ReasonExemption, so entries added or edited in the dialog appear.
            TaxExemptionsPresenter PresenterTaxExemption = new TaxExemptionsPresenter();
            GenericCrudViewModel<RalnoRa.Entities.TaxExemption> Ovm = new GenericCrudViewModel<RalnoRa.Entities.TaxExemption>(PresenterTaxExemption);

            GenericCrudView GView = new GenericCrudView(Ovm);
            GView.ShowDialog();
            _viewModel.ReasonExemption = PresenterTaxExemption.GetAllTaxExemptions();
            if (Ovm.SelectedObject != null)
            {
                // Only the description of the dialog's selection is copied. The property change is
                // raised by hand so bindings pick up the new value.
                _viewModel.ReasonExemptionSelected = Ovm.SelectedObject.Description;
                _viewModel.RaisePropertyChanged("ReasonExemptionSelected");
            }

        }

        #endregion

        private void SaveXConfigTaxCode_Click(object sender, RoutedEventArgs e)
        {
            // Each Save handler collapses its editor and re-enables the main area only when the
            // view model's save returns true. On false, the editor stays open with its input.
            if (_viewModel.SaveEntityXConfigTaxesCode())
            {
                SetEnableTrue();
                this.LGXConfigTaxCode.Visibility = Visibility.Collapsed;
            }
        }

        private void ButtonAddTaxCode_EventButtonClick(object sender, RoutedEventArgs e)
        {
            // Each Add handler first blurs and disables the main area, then lets the view model
            // create the new record, then shows its editor group. Only the open editor stays
            // usable.
            SetEnableFalse();
            _viewModel.InitializeXConfigTaxesCode();
            this.LGXConfigTaxCode.Visibility = Visibility.Visible;
        }

        private void CloseXConfigTaxCode_Click(object sender, RoutedEventArgs e)
        {
            // Each Close handler hides its editor without calling the view model.
            SetEnableTrue();
            this.LGXConfigTaxCode.Visibility = Visibility.Collapsed;
        }

        private void ButtonAddRegion_EventButtonClick(object sender, RoutedEventArgs e)
        {
            SetEnableFalse();
            _viewModel.InitializeXConfigRegion();
            this.LGXConfigRegion.Visibility = Visibility.Visible;
        }

        private void CloseXConfigRegion_Click(object sender, RoutedEventArgs e)
        {
            SetEnableTrue();
            this.LGXConfigRegion.Visibility = Visibility.Collapsed;
        }

        private void SaveXConfigRegion_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SaveXConfigRegion())
            {
                SetEnableTrue();
                this.LGXConfigRegion.Visibility = Visibility.Collapsed;
            }
        }

        private void ButtonAddTax_EventButtonClick(object sender, RoutedEventArgs e)
        {
            SetEnableFalse();
            _viewModel.InitializeXConfigTaxes();
            this.LGXConfigTaxes.Visibility = Visibility.Visible;
        }

        private void CloseXConfigTaxes_Click(object sender, RoutedEventArgs e)
        {
            SetEnableTrue();
            this.LGXConfigTaxes.Visibility = Visibility.Collapsed;
        }

        private void SaveXConfigTaxes_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SaveXConfigTaxes())
            {
                SetEnableTrue();
                this.LGXConfigTaxes.Visibility = Visibility.Collapsed;
            }
        }
        private void ButtonAddTaxType_EventButtonClick(object sender, RoutedEventArgs e)
        {
            SetEnableFalse();
            _viewModel.InitializeXConfigTaxType();
            this.LGXConfigTaxType.Visibility = Visibility.Visible;
        }

        private void SaveXConfigTaxType_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SaveEntityXConfigTaxType())
            {
                SetEnableTrue();
                this.LGXConfigTaxType.Visibility = Visibility.Collapsed;
            }
        }

        private void CloseXConfigTaxType_Click(object sender, RoutedEventArgs e)
        {
            SetEnableTrue();
            this.LGXConfigTaxType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reverses SetEnableFalse by clearing every effect it set and re-enabling the panels and
        /// the grid.
        /// </summary>
        private void SetEnableTrue()
        {
            this.LabelTaxesCode.Effect = null;
            this.LabelTaxRegion.Effect = null;
            this.LabelTaxeType.Effect = null;
            this.LabelTax.Effect = null;
            this.LabelTaxeType.Effect = null;
            this.SPTaxes.IsEnabled = true;
            this.SPTaxes.Effect = null;
            this.SPRegions.IsEnabled = true;
            this.SPRegions.Effect = null;
            this.SPTaxesCode.IsEnabled = true;
            this.SPTaxesCode.Effect = null;
            this.SPTaxType.IsEnabled = true;
            this.SPTaxType.Effect = null;
            this.XConfigTaxGroupGrid.IsEnabled = true;
            this.XConfigTaxGroupGrid.Effect = null;

        }

        private void SetEnableFalse()
        { 
            // A single BlurEffect with radius 4 is shared by all the elements. The labels are only
            // blurred, while the panels and the grid are also disabled so they ignore input.
            System.Windows.Media.Effects.BlurEffect be = new System.Windows.Media.Effects.BlurEffect();
            be.Radius = 4;
            this.LabelTaxesCode.Effect = be;
            this.LabelTaxRegion.Effect = be;
            this.LabelTaxeType.Effect = be;
            this.LabelTax.Effect = be;
            this.LabelTaxeType.Effect = be;
            this.SPTaxes.IsEnabled = false;
            this.SPTaxes.Effect = be;
            this.SPRegions.IsEnabled = false;
            this.SPRegions.Effect = be;
            this.SPTaxesCode.IsEnabled = false;
            this.SPTaxesCode.Effect = be;
            this.SPTaxType.IsEnabled = false;
            this.SPTaxType.Effect = be;
            this.XConfigTaxGroupGrid.IsEnabled = false;
            this.XConfigTaxGroupGrid.Effect = be;
        }

   
    }
}
