/*
 * Hosts the equipment editor, a docked layout bound to an EquipmentViewModel, and exposes it
 * through the view contracts of the hosting framework. On first load it captures the designer
 * layout as Base64 default settings, lets the view model load, then restores saved settings on
 * top. The view model can request that pending edits be committed through ForceCommitEditing,
 * which the view answers by moving keyboard focus. Event handlers open a maps search for the
 * customer address, open customer details, and pass requests for a new type, brand or model to the
 * view model. Brand or model text typed into a lookup is also added as a new value.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Printing;
using System.Diagnostics;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using System.IO;
using RalnoRa.Framework;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core;
using RalnoRa.Utils;


using RalnoRa.GC.Views.Widgets;
using MahApps.Metro.Controls;

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for EquipmentView.xaml
    /// </summary>
    public partial class EquipmentView: UserControl, IView<EquipmentViewModel>
    {
        private EquipmentViewModel _viewModel;
        /// <summary>
        /// Null until the first Loaded event captures the designer layout.
        /// </summary>
        private RalnoRa.Framework.EntityModelSettings _defaultSettings;        

        /// <summary>
        /// Cleared after each layout restore whenever it is set.
        /// </summary>
        TabbedGroup _reportsPanel;

        public EquipmentView(EquipmentViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // Lets the view model ask the view to commit editor input before it reads bound
            // values.
            _viewModel.ForceCommitEditing += ForceCommitEditing;
            this.DataContext = _viewModel;
            this.Loaded += View_Loaded;
        }

        ~EquipmentView()
        {
            if (_viewModel == null) return;
            _viewModel.ForceCommitEditing -= ForceCommitEditing;
        }

        private void ForceCommitEditing(object sender, EventArgs e)
        {
            // Moving focus onto two other controls in turn makes the editor that held focus lose
            // it, which commits its pending value to the binding.
            ItemImageBox.Focus();
            uiServiceOrderNumberValue.Focus();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first makes the capture run once, so a later Loaded cannot recapture
            // defaults from an already restored layout.
            this.Loaded -= View_Loaded;

            using (MemoryStream stream = new MemoryStream())
            {
                this.uiLayoutManager.SaveLayoutToStream(stream);
                _defaultSettings = Framework.EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
            }

            _viewModel.OnViewLoaded();

            // Restoring runs after the defaults are captured and after the view model has loaded.
            this.LoadSettings(LoadSettingsMode.All);
        }

        #region IDocView Members

        public object Ribbon
        {
            get
            {
                return this.MainRibbon;
            }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public EquipmentViewModel ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IView<EquipmentViewModel> Members

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IDocView Members

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
            // If the parent is not a DocumentPanel the cast throws and the exception is dropped,
            // so the close notifications below still run.
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {

            }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        void OnViewClosed()
        {
            if (this.ViewClosed != null)
            {
                // Listeners receive the view model's ViewId so they can tell which open view
                // closed.
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, args);
            }
        }

        #endregion

        #region IForm Members

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public void Show()
        {
            this.SetBinding();
            // A blank entity is created before the view becomes visible.
            _viewModel.NewEntity();
            this.Visibility = System.Windows.Visibility.Visible;
        }

        public void Show(object Entity)
        {
            // Any other entity type is ignored, and the view shows whatever the view model already
            // holds.
            if (Entity is RalnoRa.Entities.Equipment)
            {
                this._viewModel.SetEquipment((RalnoRa.Entities.Equipment)Entity);
            }
            this.SetBinding();

            this.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        public IView Iview { get { return this; } }
        public object RootGroup
        {
            get { return this.uiRootGroup; }
        }

        public Framework.EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public object ExtraFieldsPanel
        {
            get { return this.uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        public bool AllowIncludeReports
        {
            get
            {
                // Unlike the equipment-type view, whether reports may be included is decided by
                // the view model.
                return _viewModel.AllowEntityReports;
            }
        }

        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }

        public RalnoRa.Framework.ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public void SaveSettings()
        {
            try
            {
                var items = this.uiLayoutManager.GetItems();

                using (MemoryStream ns = new MemoryStream())
                {
                    this.uiLayoutManager.SaveLayoutToStream(ns);
                    // The serialised layout is stored together with the view model through
                    // SaveViewSettings.
                    GC.Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel, Convert.ToBase64String(ns.ToArray()));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged here, while the equipment-type view discards them.
                Log.Write(ex);
            }
        }


        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);

                // Runs only after RestoreLayout has succeeded; an exception there skips the
                // clearing.
                if (_reportsPanel != null)
                {
                    this._reportsPanel.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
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

        private void uiCustomerAddressButton_Click(object sender, RoutedEventArgs e)
        {

            // A search is only built when there is address text; otherwise a translated warning is
            // shown.
            if (!string.IsNullOrEmpty(uiCustomerAddressValue.Text))
            {
                string address;

                // The country comes from the bound entity's address, while the search text is read
                // from the on-screen fields; the three listed codes pick a regional maps domain,
                // and any other code uses the same domain as PT.
                switch (_viewModel.Equipment.Address.Country)
                {
                    case "PT":
                        address = "https://www.google.pt/maps/place/";
                        break;
                    case "GB":
                        address = "https://www.google.co.uk/maps/place/";
                        break;
                    case "BR":
                        address = "https://www.google.com.br/maps/place/";
                        break;
                    default:
                        address = "https://www.google.pt/maps/place/";
                        break;
                }

                // For example, address "Main St 1", postal code "1000" and city "Town" with
                // country GB append "Main St 1+1000+Town" to the GB base; spaces and other
                // characters are not encoded.
                address += uiCustomerAddressValue.Text + "+" + uiCustomerPostalCodeValue.Text + "+" + uiCustomerCityValue.Text;
                // Process.Start with a URL hands it to the system's default handler, normally the
                // web browser.
                Process.Start(address);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(36049), RalnoRa.Utils.Localization.Language.Translate(36050));
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Customer details can only be edited once the equipment has an entity id.
            if (_viewModel.EntityId != "")
            {
                _viewModel.EditCustomerInfo();
            }
        }

        private void NewEquipmentType(object sender, RoutedEventArgs e)
        {
            _viewModel.NewEquipmentType();
        }

        private void ProcessNewValueOnUiEquipmentBrand(DependencyObject sender, DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            // Text typed into the brand lookup that is not in its list becomes a new brand, and
            // Handled tells the editor the new value was processed.
            _viewModel.AddNewBrand(e.DisplayText);
            e.Handled = true;
        }

        private void NewEquipmentBrand(object sender, RoutedEventArgs e)
        {
            _viewModel.NewEquipmentBrand();
        }

        private void ProcessNewValueOnUiEquipmentModel(DependencyObject sender, DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            // Same handling as for brands, applied to the model lookup.
            _viewModel.AddNewModel(e.DisplayText);
            e.Handled = true;
        }

        private void NewEquipmentModel(object sender, RoutedEventArgs e)
        {
            _viewModel.NewEquipmentModel();
        }
    }
}
