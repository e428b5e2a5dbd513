/*
 * Edits a load/unload place inside a docking layout, binding the view model only when the hosting
 * workspace calls Show. The constructor snapshots the layout built from XAML as base64 default
 * settings before any saved layout is applied. On first load the view model is notified and saved
 * settings are restored against that default, while SaveSettings writes the current layout back.
 * Show starts a new entity, while Show(object) edits a given LoadUnloadPlaceBE. The buttons look
 * up an address from the postal code, open a map from coordinates or address text, and ask the
 * view model to geolocate.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.GC.Core.ViewModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for LoadUnloadAddress.xaml
    /// </summary>
    public partial class LoadUnloadAddressView : UserControl, IView<LoadUnloadAddressViewModel>, IViewConfig
    {

        #region Private Attributes

        /// <summary>
        /// Set once in the constructor; every IView and IViewConfig member reads the view model
        /// through it.
        /// </summary>
        private LoadUnloadAddressViewModel _viewModel = null;

        /// <summary>
        /// Snapshot of the layout as built from XAML, handed to RestoreLayout so it has the
        /// untouched layout to fall back to.
        /// </summary>
        private EntityModelSettings _defaultSettings = null;

        #endregion


        #region Constructors

        public LoadUnloadAddressView(LoadUnloadAddressViewModel ViewModel)
        {
            this.InitializeComponent();

            this._viewModel = ViewModel;

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            uiLayoutManager.SaveLayoutToStream(ms);
            // Taken right after InitializeComponent, so it captures the layout before any saved
            // settings, together with the panel names and count.
            this._defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.Loaded += new System.Windows.RoutedEventHandler(View_Loaded);
        }

        private void View_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removing the handler first makes these steps run once, even if the control is
            // unloaded and loaded again later.
            this.Loaded -= new System.Windows.RoutedEventHandler(View_Loaded);
            ((ViewModelBase)this._viewModel).OnViewLoaded();

            // Restores saved settings only on this first load, after the view model has been told
            // the view is loaded.
            this.LoadSettings();
        }

        #endregion
        #region IView & IView<T>

        public void SetBinding()
        {
            // DataContext is assigned here rather than in the constructor, so bindings stay empty
            // until one of the Show methods runs.
            DataContext = _viewModel;
        }

        /// <summary>
        /// Property that provides the ViewModel.
        /// </summary>
        public LoadUnloadAddressViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Event for controlling when the 
        /// view is closed. Event
        /// is used for cleanup.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Property that provides the view ribbon
        /// (if one exists).
        /// </summary>
        public object Ribbon
        {
            get { return MainRibbon; }
        }

        /// <summary>
        /// A unique identifier for this view instance.
        /// </summary>
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// Will "show" the view. This allows the IWorkspace
        /// object to control when the the view actually
        /// displays.
        /// </summary>
        public void Show()
        {
            this.SetBinding();
            this.Visibility = System.Windows.Visibility.Visible;
            // A bare Show always starts a new entity through the view model.
            this._viewModel.NewEntity(new CommandParameter("LoadUnloadAdress"));
        }

        /// <summary>
        /// Shows the view with the given load/unload place.
        /// </summary>
        public void Show(object Entity)
        {
            this.SetBinding();
            // The cast throws InvalidCastException if Entity is not a LoadUnloadPlaceBE; binding
            // has already been set by then, but the view is not yet made visible.
            this._viewModel.LoadUnloadPlace = (LoadUnloadPlaceBE)Entity;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Closes/Hides the view.
        /// </summary>
        public void Close()
        {
            try
            {
                // When docked, the view sits in a ContentPresenter inside a DocumentPanel, and
                // marking that panel closed closes it; any other parent is left alone, and errors
                // here are swallowed so the close notifications still run.
                ContentPresenter Presenter = this.Parent as ContentPresenter;
                if (Presenter != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel DocumentPanel = Presenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (DocumentPanel != null)
                    {
                        DocumentPanel.Closed = true;
                    }
                }

            }
            catch (Exception)
            {
            }

            //First call OnViewClosed
            this._viewModel.OnViewClosed();


            //Lastly call OnViewClosed
            this.OnViewClosed();
        }

        /// <summary>
        /// Raised last, after the view model's own OnViewClosed, with the view model's ViewId so
        /// listeners can tell which view instance went away.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(this._viewModel.ViewId);
                this.ViewClosed(this, e);
            }
        }

        #endregion

        #region IView Members

        ViewModelBase IView.ViewModel
        {
            get { return this._viewModel; }
        }


        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            //navigate between controls using enter key
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
        }

        /// <summary>
        /// Gets the type of the window.
        /// </summary>
        /// <value>The type of the window.</value>
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; ; }
        }

        #region IViewConfig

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
            get
            {
                return this.uiLayoutManager;
            }
        }

        public ViewModelBase ViewModelBase
        {
            get { return this._viewModel; }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                // Found by the shared panel name from Utils.Utils, so that name must match the
                // panel's name in the layout.
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public void SaveSettings()
        {
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                // Serialized the same way as the default snapshot, as base64 of the saved stream;
                // any exception is ignored and does not reach the caller.
                Utils.Utils.SaveViewSettings(uiLayoutManager, this._viewModel, Convert.ToBase64String(ms.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Passes the constructor's snapshot along with the mode; any exception is ignored,
                // so a failed restore does not stop the view from loading.
                Utils.Utils.RestoreLayout(uiLayoutManager, this._viewModel, loadMode, this._defaultSettings);
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            // Returns an empty id, and UseViewId is false, so no per-instance settings id is
            // offered.
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        #endregion

        #endregion

        #region Events

        private void uiPostalCodeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            //Try get address by protal code
            try
            {
                Business.AddressSearch.IStreetChooser StreetChooser = new CTTStreetChooser();
                // The country comes from SolroMex.ClientCountryCode, not from anything on the
                // form.
                string ContryCode = RalnoRa.Utils.Localization.GetCountryISOAcronymFromClientCountryCode(SolroMex.ClientCountryCode);

                FunctionResponse<RalnoRa.Entities.EntityAddress> Response = RalnoRa.Utils.Localization.GetAddressFromPostalCode(this.uiLoadUnloadPostCodeValue.Text, StreetChooser, ContryCode);
                // A null response ends the click silently, while an unsuccessful one shows its own
                // error message first.
                if (Response == null)
                {
                    return;
                }

                if (!Response.Success)
                {
                    Response.ShowErrorMessage();
                    return;
                }

                RalnoRa.Entities.EntityAddress Address = Response.ResponseData;

                // Holding either Shift key or having Caps Lock on while clicking makes the found
                // address upper case before it reaches the view model.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled)
                {
                    Address.ToUpper();
                }

                this._viewModel.SetEntityAddress(Address);
            }
            catch (RalnoRa.Exceptions.ActiveProtectionExpiredException ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41402), ex.Message);
                return;
            }
        }

        private void uiAddressButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(uiLoadUnloadDescriptionValue.Text))
            {
                string novaString = string.Empty;

                // The base map address is picked by matching the city field's text against PT, GB
                // and BR, and any other value falls back to the PT base.
                switch (uiLoadUnloadCityValue.Text)
                {
                    case "PT":
                        novaString = "https://www.google.pt/maps/place/";
                        break;
                    case "GB":
                        novaString = "https://www.google.co.uk/maps/place/";
                        break;
                    case "BR":
                        novaString = "https://www.google.com.br/maps/place/";
                        break;
                    default:
                        novaString = "https://www.google.pt/maps/place/";
                        break;
                };

                //latitude e longitude
                if (!string.IsNullOrWhiteSpace(uiLoadUnloadLatitudeValue.Text) && !string.IsNullOrWhiteSpace(uiLoadUnloadLongitudeValue.Text))
                {
                    // Coordinates win when both are filled; for example, latitude 38.7 and
                    // longitude -9.1 append "38.7,-9.1". Otherwise the description, postal code
                    // and city are joined with plus signs as typed.
                    novaString += uiLoadUnloadLatitudeValue.Text + "," + uiLoadUnloadLongitudeValue.Text;
                }
                else
                {
                    novaString += uiLoadUnloadDescriptionValue.Text + "+" + uiLoadUnloadPostCodeValue.Text + "+" + uiLoadUnloadCityValue.Text;
                }

                // The finished map address is handed to Process.Start to open.
                System.Diagnostics.Process.Start(novaString);
            }
            else
            {
                // Without a description no map is opened, and a translated warning is shown
                // instead.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(36049), RalnoRa.Utils.Localization.Language.Translate(36050));
            }
        }

        private void uiLoadUnloadGeoButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Geolocation is left entirely to the view model.
            this._viewModel.GeoLocalize(new CommandParameter("GeoLocalize"));
        }

        #endregion
    }
}
