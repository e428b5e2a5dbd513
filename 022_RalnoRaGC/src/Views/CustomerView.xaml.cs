/*
 * Code-behind for the customer editing screen. It binds a CustomerViewModel, records the docking
 * layout's starting state and restores or saves user layouts through the GC.Utils.Utils helpers.
 * The constructor sets the extra-tab visibility from the current user's Preferences, takes the
 * layout snapshot and registers with SubscriberManager, so later Preferences notifications rerun
 * CheckTabs. Show, Show(object) and Close follow ViewHelper.AllowsCache: a cached view skips
 * teardown on Close and restores its settings on Show, while a non-cached view does that work in
 * View_Loaded. The remaining handlers turn field buttons into outside actions (map, mail, web,
 * Skype call, SMS, postal-code lookup) or open modal dialogs and then refresh view-model lists.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;
using RalnoRa.GC.Utils;
using IView = RalnoRa.Framework.IView;
using System.IO;
using DevExpress.XtraPrinting;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Widgets;
using DevExpress.Xpf.Editors;
using System.Windows.Data;
using System.Windows;
using DevExpress.Xpf.Printing;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Exceptions;
using RalnoRa.Business.AddressSearch;
using RalnoRa.UI.Utils;
using TextButtonBox = RalnoRa.GC.Utils.TextButtonBox;
using WaitCursor = RalnoRa.GC.Utils.WaitCursor;
using RalnoRa.GC.Views.CustomControls;

namespace RalnoRa.GC.Views
{
    public partial class CustomerView : UserControl, IView<CustomerViewModel>, IViewConfig, ISubscriber
    {
        #region Variables

        #region View Management
        
        /// <summary>
        /// The one view model for the whole life of the view. DataContext, every handler and the
        /// IView properties read it, so the constructor assigns it before anything else uses it.
        /// </summary>
        private CustomerViewModel _viewModel;

        /// <summary>
        /// Snapshot of the XAML layout taken before any saved user layout is restored.
        /// RestoreLayout receives it as the fallback, and DefaultSettings exposes it.
        /// </summary>
        private RalnoRa.Framework.EntityModelSettings _defaultSettings;

        /// <summary>
        /// A fresh key per instance, so several open customer views register
        /// as separate subscribers.
        /// </summary>
        private readonly string _subscriberKey = Guid.NewGuid().ToString();

        /// <summary>
        /// Types whose notifications SubscriberManager passes to Update. Preferences is the only
        /// one, and it drives CheckTabs.
        /// </summary>
        private readonly List<Type> _subscribingTypes = new List<Type>()
        {
            typeof(Preferences)
        };

        /// <summary>
        /// Created on the first sensitive-data configuration request and reused for every later
        /// one.
        /// </summary>
        private SensitiveDataAdornerManager _sensitiveDataManager = null;
        #endregion View Management
        #endregion Variables

        #region Constructor
        public CustomerView(CustomerViewModel ViewModel)
        {
            // Must run first, because every ui* field used below is created by it.
            InitializeComponent();
            _viewModel = ViewModel;

            // With the preference off, the contacts button, the addresses button and the automatic
            // extra-fields panel are all hidden. With it on, the extra-fields panel is shown, and
            // the contact and address buttons are hidden only for CRM use. CheckTabs applies the
            // same rules when preferences change later.
            if (!SystemSettings.CurrentUser.Preferences.AllowEntityExtraTabs)
            {
                this.uiExtraContacts.Visibility = System.Windows.Visibility.Collapsed;
                this.uiExtraAddress.Visibility = System.Windows.Visibility.Collapsed;
                this.ExtraFieldsPanelAuto.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (_viewModel.ForCrmPurpose)
                {
                    this.uiExtraContacts.Visibility = System.Windows.Visibility.Collapsed;
                    this.uiExtraAddress.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.uiExtraContacts.Visibility = System.Windows.Visibility.Visible;
                    this.uiExtraAddress.Visibility = System.Windows.Visibility.Visible;
                }

                this.ExtraFieldsPanelAuto.Visibility = System.Windows.Visibility.Visible;
            }

            // The layout is serialized to Base64 here, before LoadSettings can replace it, and
            // stored together with the panel names and panel count.
            using (var memory = new System.IO.MemoryStream())
            {
                this.uiLayoutManager.SaveLayoutToStream(memory);
                _defaultSettings = Framework.EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(memory.ToArray()),
                                                                                    RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
            }

            // The Loaded handler does the remaining wiring once the control is part of the visual
            // tree.
            this.DataContext = _viewModel;
            this.Loaded += View_Loaded;

            // Registers with SubscriberManager under SubscriberKey for SubscribingTypes. Close
            // detaches it again.
            SubscriberManager.Attach(this);
            _viewModel.OpenSensitiveDataConfigViewRequest += ViewModel_OpenSensitiveDataConfigViewRequest;
            _viewModel.OpenShowSensitiveDataViewRequest += ViewModel_OpenShowSensitiveDataViewRequest;
        }



        /// <summary>
        /// The customer screen inside a dialog window of its own (a document's new issuer): the window closes when
        /// the screen asks to be closed (ForceCloseAfterSave, once the entity is saved).
        /// </summary>
        public CustomerView(Window window, CustomerViewModel ViewModel) : this(ViewModel)
        {
            // Each time the view model raises ViewClosureRequest, the given window is closed.
            _viewModel.ViewClosureRequest += (sender, e) => window.Close();
        }

        /// <summary>
        /// Lazily builds the adorner manager for the Entity type on this control, then shows it.
        /// </summary>
        private void ViewModel_OpenSensitiveDataConfigViewRequest(object sender, EventArgs e)
        {
            if (_sensitiveDataManager == null)
            {
                _sensitiveDataManager = new SensitiveDataAdornerManager(this, typeof(Entity));
            }

            _sensitiveDataManager.Show();
        }

        /// <summary>
        /// Collects the values to show from the current Model through SensitiveDataManager and
        /// shows them in a modal dialog, which blocks until closed.
        /// </summary>
        private void ViewModel_OpenShowSensitiveDataViewRequest(object sender, EventArgs e)
        {
            new RalnoRa.UI.Views.CustomControls.ShowSensitiveData(SensitiveDataManager.GetSensitiveDataToShow(_viewModel.Model)).ShowDialog();
        }

        /// <summary>
        /// Destructor procedure.
        /// </summary>
        ~CustomerView()
        {
            // Runs on the finalizer thread when the view is collected. It returns if no view model
            // was assigned; otherwise it removes the handlers this view added.
            if (_viewModel == null) return;
            _viewModel.UpdateBinding -= _viewModel_UpdateBinding;
            _viewModel.OpenSensitiveDataConfigViewRequest -= ViewModel_OpenSensitiveDataConfigViewRequest;
            _viewModel.OpenShowSensitiveDataViewRequest -= ViewModel_OpenShowSensitiveDataViewRequest;
        }
        #endregion Constructor

        #region Events

        #region View Loaded
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The constructor normally fills _defaultSettings already, so this branch runs only
            // when SaveDefaultSettings returned null there.
            if (_defaultSettings == null)
            {
                using (var memory = new System.IO.MemoryStream())
                {
                    this.uiLayoutManager.SaveLayoutToStream(memory);
                    _defaultSettings = Framework.EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(memory.ToArray()),
                                                                                        RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
                }
            }

            // Subscribed here; Close and the finalizer remove it.
            _viewModel.UpdateBinding += _viewModel_UpdateBinding;
            // Loaded can fire each time the control re-enters the visual tree. Detaching here
            // limits this wiring to the first load; later loads of a cached view are handled in
            // Show.
            this.Loaded -= View_Loaded;

            _viewModel.OnViewLoaded();

            // Non-cached views restore their saved layout here. Cached views restore it in Show
            // instead, so it is not restored twice.
            if (!ViewHelper.AllowsCache(_viewModel.GetType(), ViewCacheOptions.AllowView))
                this.LoadSettings(LoadSettingsMode.All);

            // The consent control gets its own child view model. LinkTo ties this view model's
            // Customer to that child's Model, and the last argument is true only when the view
            // model is cached.
            EntityConsentmentUserControl.ViewModel = _viewModel.EntityConsentmentUserControlViewModel;

            _viewModel.LinkTo(_viewModel.EntityConsentmentUserControlViewModel, nameof(_viewModel.Customer), nameof(RalnoRa.GC.Core.ViewModel.EntityViewModel<Entity>.Model), _viewModel?.Cached == true);

        }

        #endregion View Loaded

        #region View Model
        /// <summary>
        /// Makes twelve editors re-read their values from the view model: latitude, longitude, name
        /// and the address parts. An editor without a binding expression is skipped. The WaitCursor
        /// shows a busy cursor until the using block ends.
        /// </summary>
        private void _viewModel_UpdateBinding(object sender, EventArgs e)
        {
            using (WaitCursor wc = new WaitCursor())
            {
                BindingExpression b;
                b = uiCustomerLatitudeValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerLongitudeValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerNameValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerAddressValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerCityValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerPostalCodeValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerStateValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerPortNumberValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerAddressLine2Value.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerNeighborhoodValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerComplementValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();
                b = uiCustomerReferenceValue.GetBindingExpression(BaseEdit.EditValueProperty);
                if (b != null) b.UpdateTarget();

            }
        }

        /// <summary>
        /// Reassigns DataContext to the same view model, so the bindings evaluate again.
        /// </summary>
        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }
        #endregion View Model

        #region IView Members

        public CustomerViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        /// <summary>
        /// A cached view is first told it was restored and given a new entity; then OnViewLoaded
        /// and LoadSettings run at once if it is loaded, or on its next Loaded event if not. A
        /// non-cached view only gets a new entity, because View_Loaded does the rest. Both paths
        /// end with focus on the code field.
        /// </summary>
        public void Show()
        {
            if (ViewHelper.AllowsCache(_viewModel.GetType(), ViewCacheOptions.AllowView))
            {
                _viewModel.ViewRestoredFromCache();
                _viewModel.SetNewEntity();

                if (!IsLoaded)
                {
                    // Declared as null first so the lambda can refer to itself and unsubscribe,
                    // which makes it run once.
                    RoutedEventHandler loaded = null;
                    loaded = (sender, args) =>
                    {
                        Loaded -= loaded;

                        _viewModel.OnViewLoaded();

                        this.LoadSettings(LoadSettingsMode.All);
                    };

                    Loaded += loaded;
                }
                else
                {
                    _viewModel.OnViewLoaded();
                    this.LoadSettings(LoadSettingsMode.All);
                }
            }
            else
                _viewModel.SetNewEntity();

            uiCustomerCodeValue.Focus();
        }

        /// <summary>
        /// Entity must be an Entity, or the cast throws InvalidCastException. A cached view
        /// restores its settings before the customer is set; OnViewLoaded is not called on this
        /// path.
        /// </summary>
        public void Show(object Entity)
        {
            if (ViewHelper.AllowsCache(_viewModel.GetType(), ViewCacheOptions.AllowView))
            {
                _viewModel.ViewRestoredFromCache();
                this.LoadSettings(LoadSettingsMode.All);
            }

            _viewModel.SetCustomer((Entity)Entity);

            uiCustomerCodeValue.Focus();
        }

        /// <summary>
        /// A cached view returns at once, keeping its subscriptions, handlers and layout for reuse.
        /// Otherwise it detaches the view model and the view, unhooks UpdateBinding, notifies the
        /// view model and then raises ViewClosed.
        /// </summary>
        public void Close()
        {
            if (ViewHelper.AllowsCache(_viewModel.GetType(), ViewCacheOptions.AllowView))
                return;

            SubscriberManager.Detach(_viewModel);
            SubscriberManager.Detach(this);
            _viewModel.UpdateBinding -= _viewModel_UpdateBinding;
            _viewModel.OnViewClosed();
            OnViewClosed();
            // From here on uiLayoutManager is null, so SaveSettings, LoadSettings and
            // ExtraFieldsPanel, which read it, have to run before this step.
            uiLayoutManager = null;
        }

        private void OnViewClosed()
        {
            // Raised only when a handler is attached; the arguments carry the view model's ViewId.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }
        #endregion

        #region Events
        #region Customer Code

        /// <summary>
        /// Return with text in the code field sets KeyId from that text. Return with an empty field
        /// starts a new "Customer" entity. Every other key is ignored.
        /// </summary>
        private void TxCode_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return) && !string.IsNullOrEmpty(this.uiCustomerCodeValue.Text))
            {
                _viewModel.KeyId = this.uiCustomerCodeValue.Text;
            }
            else if (e.Key.Equals(Key.Return) && string.IsNullOrEmpty(this.uiCustomerCodeValue.Text))
            {
                _viewModel.NewEntity(new CommandParameter("Customer"));
            }
        }

        #endregion
        #endregion
        #endregion Events

        #region IView Members
        Framework.ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get { return this; }
        }

        public RalnoRa.Framework.EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }

        #endregion

        #region Properties

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// Returns the docking item named by GC.Utils.Utils.ExtraFieldsPanelName when extra tabs
        /// are off, and the "ExtraFieldsPanelAuto" item when they are on.
        /// </summary>
        public object ExtraFieldsPanel
        {
            get
            {
                if (!SystemSettings.CurrentUser.Preferences.AllowEntityExtraTabs)
                    return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(this.uiLayoutManager, GC.Utils.Utils.ExtraFieldsPanelName);
                else
                    return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(this.uiLayoutManager, "ExtraFieldsPanelAuto");
            }
        }
        #endregion Properties

        /// <summary>
        /// Serializes the current layout to Base64 and hands it to SaveViewSettings. With extra
        /// tabs off, the flag is ForCrmPurpose and no settings id is passed. With them on, the flag
        /// is true and GetSettingsId is passed, since UseViewId is always true. Any exception is
        /// caught and the save ends without a message.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream memory = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(memory);
                string layout = Convert.ToBase64String(memory.ToArray());

                //Extra fields settings
                if (!SystemSettings.CurrentUser.Preferences.AllowEntityExtraTabs)
                {
                    GC.Utils.Utils.SaveViewSettings(this.uiLayoutManager, _viewModel, layout, _viewModel.ForCrmPurpose, null);
                }
                else
                    GC.Utils.Utils.SaveViewSettings(this.uiLayoutManager, _viewModel, layout, true, UseViewId ?  GetSettingsId() : null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Restores the layout through RestoreLayout, using _defaultSettings as the fallback. With
        /// extra tabs off, the flag is ForCrmPurpose; with them on, it is UseViewId, which is true.
        /// Both branches pass GetSettingsId. Errors are written to the console only.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                //Extra fields settings
                if (!SystemSettings.CurrentUser.Preferences.AllowEntityExtraTabs)
                {
                   GC.Utils.Utils.RestoreLayout(this.uiLayoutManager, _viewModel, loadMode, _defaultSettings, _viewModel.ForCrmPurpose, UseViewId ? GetSettingsId() : null);
                }
                else
                   GC.Utils.Utils.RestoreLayout(this.uiLayoutManager, _viewModel, loadMode, _defaultSettings, this.UseViewId, UseViewId ? GetSettingsId() : null);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// CRM use keys the settings by ViewId; otherwise by model type name. For example, a
        /// ModelType named Entity gives "Entity.EntityModelSettings.ExtraTabs".
        /// </summary>
        public string GetSettingsId()
        {
            string configKey;
            if (_viewModel.ForCrmPurpose)
                configKey = $"{_viewModel.ViewId}.{typeof(RalnoRa.Framework.EntityModelSettings).Name}.ExtraTabs";
            else
                configKey = $"{_viewModel.ModelType.Name}.{typeof(RalnoRa.Framework.EntityModelSettings).Name}.ExtraTabs";
            return configKey;
        }

        /// <summary>
        /// Always true, so SaveSettings and LoadSettings always compute a settings id.
        /// </summary>
        public bool UseViewId => true;

        public object DockLayoutManager => this.uiLayoutManager;

        public object RootGroup => this.uiRootGroup;


        /// <summary>
        /// SelectedItem has to be a KeyValuePair&lt;int, string&gt;. Key 0 clears HoldingTax,
        /// HoldingTaxAmount and CashRegime and locks both editors. Any other key unlocks holding
        /// tax, and cash regime only for key 2. The broker combo is enabled only for key 3. For
        /// example, key 2 makes holding tax and cash regime editable and disables the broker.
        /// </summary>
        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if (comboHoldingTaxTypes != null && comboHoldingTaxTypes.SelectedItem != null)
            {
                var itemKey = (KeyValuePair<int, string>)comboHoldingTaxTypes.SelectedItem;
                if (itemKey.Key != 0)
                {
                    _viewModel.CanEditHoldingTax = true;
                    _viewModel.CanEditCashRegime = itemKey.Key == 2;
                }
                else
                {
                    _viewModel.Customer.HoldingTax = false;
                    _viewModel.Customer.HoldingTaxAmount = 0;
                    _viewModel.Customer.CashRegime = 0;
                    _viewModel.CanEditHoldingTax = false;
                    _viewModel.CanEditCashRegime = false;
                }
                this.comboFEAPBroker.IsEnabled = itemKey.Key == 3;
            }
        }

        /// <summary>
        /// The country code picks the map site, and unknown codes use the default. When both
        /// latitude and longitude are filled, they are appended as "lat,long"; otherwise address,
        /// postal code and city are joined with '+'. An empty address shows a warning instead.
        /// </summary>
        private void uiCustomerAddressButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(uiCustomerAddressValue.Text))
            {
                string url;
                switch (this.uiCustomerCountryValue.Text)
                {
                    case "PT":
                        url = "https://www.google.pt/maps/place/";
                        break;
                    case "GB":
                        url = "https://www.google.co.uk/maps/place/";
                        break;
                    case "BR":
                        url = "https://www.google.com.br/maps/place/";
                        break;
                    default:
                        url = "https://www.google.pt/maps/place/";
                        break;
                }

                if (!string.IsNullOrWhiteSpace(uiCustomerLatitudeValue.Text) && !string.IsNullOrWhiteSpace(uiCustomerLongitudeValue.Text))
                {
                    url += uiCustomerLatitudeValue.Text + "," + uiCustomerLongitudeValue.Text;
                }
                else
                {
                    url += uiCustomerAddressValue.Text + "+" + uiCustomerPostalCodeValue.Text + "+" + uiCustomerCityValue.Text;
                }

                Process.Start(url);
            }
            else
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(36049), Language.Translate(36050));
            }
        }

        private void uiCustomerGeoButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.GeoLocalize(new CommandParameter("GeoLocalize"));
        }

        #region IView Members

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        #endregion

        /// <summary>
        /// Raises change notifications for PostCodeRegex and CountryLabel, so bindings re-read the
        /// postal-code pattern and the country label for the new country.
        /// </summary>
        private void uiCustomerCountryValue_SelectionChanged(object sender, EditValueChangedEventArgs e)
        {
            _viewModel.RaisePropertyChanged("PostCodeRegex");
            _viewModel.RaisePropertyChanged("CountryLabel");
        }


        /// <summary>
        /// Starts a mailto URI from the field text. Empty text does nothing, and any failure to
        /// start it is dropped.
        /// </summary>
        private void SendEmail(object sender, RoutedEventArgs e)
        {
            var textBox = (ButtonEdit)sender;
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                try
                {
                    Process.Start($"mailto:{textBox.Text}");
                }
                catch (Exception) { }
            }
        }

        private void OpenWeb(object sender, RoutedEventArgs e)
        {
            var textBox = (ButtonEdit)sender;
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                string url = textBox.Text;
                try
                {
                    if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
                        && !url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        url = "http://" + url;

                    Process.Start(url);
                }
                catch { }
            }
        }

        /// <summary>
        /// Asks for a yes or no first, and only on Yes starts a "skype:&lt;number&gt;?call" URI.
        /// </summary>
        private void OpenSkype(object sender, RoutedEventArgs e)
        {
            var textBox = (ButtonEdit)sender;
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                if (MessageBox.Show(Language.Translate(36051), Language.Translate(36052), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    string number = textBox.Text;

                    try
                    {
                        Process.Start($"skype:{number}?call");
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Stores the trimmed code text as PrevCustomerKeyId. Empty text leaves the previous value
        /// in place.
        /// </summary>
        private void uiCustomerCodeValue_OnTextChange(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(((TextButtonBox)sender).Text))
            {
                _viewModel.PrevCustomerKeyId = ((TextButtonBox)sender).Text.Trim();
            }
        }

        private void ExtraContactsClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowContactsView();
        }

        private void ExtraAddressesClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowAddressesView();
        }

        /// <summary>
        /// The types dialog is modal; once it closes, the list is reloaded so any newly added type
        /// shows up.
        /// </summary>
        private void uiAddEntityType_Click(object sender, RoutedEventArgs e)
        {
            var view = new EntityTypesWView();
            view.ShowDialog();
            _viewModel.UpdateListEntityTypes();
        }

        /// <summary>
        /// The selection is applied only when DialogResult is true; false or null changes nothing.
        /// </summary>
        private void uiSelectEntityType_Click(object sender, RoutedEventArgs e)
        {
            var view = new EntitySelectTypes(_viewModel.Customer);
            view.ShowDialog();

            if (view.DialogResult.GetValueOrDefault())
            {
                _viewModel.SetTypesEntity(view.EListTypesSelected);
            }

        }

        /// <summary>
        /// The send view is built with true and the numbers. Without an account, it shows its
        /// no-account message instead of the dialog.
        /// </summary>
        private void SendSms(IEnumerable<string> numbers)
        {
            var view = new QuameVelSendView(true, numbers);
            if (view.HasAccount)
            {
                view.ShowDialog();
            }
            else
            {
                view.ShowNoAccountMessage();
            }
        }

        private void SendSmsClick(object sender, RoutedEventArgs e)
        {
            var textBox = (ButtonEdit)sender;
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                SendSms(new List<string> { textBox.Text });
            }

        }

        /// <summary>
        /// Requires the internet check to pass. The country name is turned into an ISO acronym for
        /// the lookup. A null response returns quietly, and a failed one shows its own error.
        /// Holding Shift, or having Caps Lock on, uppercases the address before SetEntityAddress.
        /// ActiveProtectionExpiredException is shown as a warning; other exceptions are not caught
        /// here.
        /// </summary>
        private void uiCustomerPostalCodeButton_Click(object sender, RoutedEventArgs e)
        {
            if (NetworkUtils.CheckForInternetConnection(true))
            {
                try
                {
                    IStreetChooser sChooser = new CTTStreetChooser();
                    string iso_Nat_Code = Localization.GetCountryISOAcronymFromInternationalCountryName(uiCustomerCountryValue.Text);
                    var responseAddress = Localization.GetAddressFromPostalCode(uiCustomerPostalCodeValue.Text, sChooser, iso_Nat_Code);
                    if (responseAddress == null)
                        return;
                    if (responseAddress.Success == false)
                    {
                        responseAddress.ShowErrorMessage();
                        return;
                    }
                    EntityAddress selAddress = responseAddress.ResponseData;
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled)
                        selAddress.ToUpper();
                    _viewModel.SetEntityAddress(selAddress);

                }
                catch (ActiveProtectionExpiredException ex)
                {
                    RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(32290), ex.Message);
                }
            }
            else
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(13061));
            }
        }

        public string SubscriberKey
        {
            get { return _subscriberKey; }
        }

        /// <summary>
        /// Reacts only to Preferences. Create, Edit, Modified and Delete all rerun CheckTabs, and
        /// other actions are ignored. The entity is expected to be the Preferences instance.
        /// </summary>
        public void Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType == typeof(Preferences))
            {
                Preferences preferences = entity as Preferences;
                switch (action)
                {
                    case NotifyingAction.Create:
                    case NotifyingAction.Edit:
                    case NotifyingAction.Modified:
                    case NotifyingAction.Delete:
                        CheckTabs(preferences);
                        break;
                }
            }
        }

        public IEnumerable<Type> SubscribingTypes
        {
            get { return _subscribingTypes; }
        }

        /// <summary>
        /// Applies a preference change to an open view. With extra tabs off, it hides the tabs and
        /// builds the single extra-table panels, and also the multiple ones when
        /// ShowExtraFieldsPanels is set. With them on, it clears and rebuilds those panels, shows
        /// the contact and address buttons unless the view is for CRM use, and shows the automatic
        /// panel.
        /// </summary>
        private void CheckTabs(Preferences preferences)
        {
            if (!preferences.AllowEntityExtraTabs)
            {
                this.uiExtraContacts.Visibility = System.Windows.Visibility.Collapsed;
                this.uiExtraAddress.Visibility = System.Windows.Visibility.Collapsed;
                this.ExtraFieldsPanelAuto.Visibility = System.Windows.Visibility.Collapsed;

                GC.Utils.Utils.CreateSingleExtraTablesPanels(this, _viewModel, null);

                if (preferences.ShowExtraFieldsPanels)
                {
                    GC.Utils.Utils.CreateMutipleExtraTablePanels(this, _viewModel);
                }
            }
            else
            {
                GC.Utils.Utils.ClearSingleExtraTablePanels(this, _viewModel);
                GC.Utils.Utils.CreateSingleExtraTablesPanels(this, _viewModel, null);

                if (preferences.ShowExtraFieldsPanels)
                {
                    GC.Utils.Utils.ClearMultipleExtraTablePanels(this, _viewModel);
                    GC.Utils.Utils.CreateMutipleExtraTablePanels(this, _viewModel);
                }

                if (!this._viewModel.ForCrmPurpose)
                {
                    this.uiExtraContacts.Visibility = System.Windows.Visibility.Visible;
                    this.uiExtraAddress.Visibility = System.Windows.Visibility.Visible;
                }
                this.ExtraFieldsPanelAuto.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            EditCustomerInfo();
        }

        /// <summary>
        /// Acts only when the customer has a RelatedEntityKeyId that exists in
        /// GlobalDictionaryEntities. It then opens that related entity, in the CRM view when IsCRM
        /// is set and through the default entity view otherwise; in every other case it does
        /// nothing.
        /// </summary>
        public void EditCustomerInfo()
        {
            Entity customer = _viewModel.Customer;
            if (customer != null && !string.IsNullOrEmpty(customer.RelatedEntityKeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(customer.RelatedEntityKeyId))
            {
                customer = GlobalVars.GlobalDictionaryEntities[customer.RelatedEntityKeyId];

                var viewHelper = new ViewHelper();

                if (_viewModel.IsCRM)
                {
                    viewHelper.ShowView(new CommandParameter(typeof(CrmViewModel)) { ExtraData = customer });
                }
                else
                {
                    viewHelper.ShowView(customer);
                }
            }
        }

        /// <summary>
        /// The region dialog is modal; once it closes, the list is refreshed so a newly added
        /// region can be chosen.
        /// </summary>
        private void uiAddNewDeliveryRegion_Click(object sender, RoutedEventArgs e)
        {
            var view = new DeliveryRegionView();
            view.ShowDialog();
            _viewModel.UpdateListDeliveryRegion();
        }
    }
}
