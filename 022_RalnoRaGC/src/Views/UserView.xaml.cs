/*
 * Provides the code-behind for the user entity screen, a docked layout bound to a UserViewModel
 * that opens dialogs when the view model raises its password and e-mail requests. The constructor
 * translates captions, stores a snapshot of the untouched layout as default settings and
 * subscribes to the model's events. On first load it notifies the model, restores the saved layout
 * and hands the consent control its own view model. Button handlers open an external maps page or
 * mail client, look up an address from a postal code, or forward geolocation to the model, while
 * SaveSettings and LoadSettings move the layout through a base64 string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.UI.Views;
using RalnoRa.UI.Views.CustomControls;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Views.UserControls;
using RequestEventArgsViewModel = RalnoRa.Utils.RequestEventArgsViewModel;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    #region Converter
    /// <summary>
    /// Turns a System.Drawing.Color into a WPF brush with the same alpha, red, green and blue
    /// bytes; null or any other value type gives a transparent brush instead.
    /// </summary>
    public class CategoryColorConverter : System.Windows.Data.IValueConverter
    {
        object System.Windows.Data.IValueConverter.Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is System.Drawing.Color)
            {
                System.Drawing.Color c = (System.Drawing.Color)value;
                // Channels are copied one by one because WPF and System.Drawing use separate Color
                // types, so a semi-transparent color keeps its alpha.
                SolidColorBrush CategoryColorBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
                return CategoryColorBrush;
            }
            else
                return new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Only the forward direction produces a value; converting a brush back always yields null.
        /// </summary>
        object System.Windows.Data.IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion
    /// <summary>
    /// Interaction logic for UserView.xaml
    /// </summary>
    public partial class UserView : System.Windows.Controls.UserControl, IView<UserViewModel>, IViewConfig
    {
        #region Private Variables
        UserViewModel _viewModel;
        /// <summary>
        /// Snapshot of the layout as built from XAML, taken in the constructor and passed to
        /// RestoreLayout in LoadSettings.
        /// </summary>
        EntityModelSettings _defaultSettings;

        private DevExpress.Xpf.Docking.TabbedGroup _reportsPanel;
        /// <summary>
        /// Created on first request and then reused, so later requests show the same manager again.
        /// </summary>
        private SensitiveDataAdornerManager _sensitiveDataManager;

        #endregion

        #region Constructor

        /// <summary>
        /// The layout is captured before any saved layout is restored (LoadSettings on Loaded), as
        /// the other entity views do; the view model's password and e-mail requests open their
        /// dialogs here.
        /// </summary>
        public UserView(UserViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            translate();

            // The layout is serialized here to a base64 string together with the panel names and
            // panel count, giving the defaults that DefaultSettings exposes.
            using (var memory = new System.IO.MemoryStream())
            {
                this.uiLayoutManager.SaveLayoutToStream(memory);
                _defaultSettings = Framework.EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(memory.ToArray()),
                    RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
            }

            this.DataContext = _viewModel;
            this.Loaded += View_Loaded;
            // The handlers subscribed here are never unsubscribed in this class, so the view model
            // keeps a reference to the view for as long as the model itself lives.
            _viewModel.RequestChangePassword += RequestChangePassword;
            _viewModel.RequestEmailConfig += RequestEmailConfig;
        }

        #endregion

        #region Sensitive Data Button

        /// <summary>
        /// Opens the configuration of sensitive fields for the UserBE type.
        /// </summary>
        void ViewModel_OpenSensitiveDataConfigViewRequest(object sender, EventArgs e)
        {
            if(_sensitiveDataManager == null)
            {
                _sensitiveDataManager = new SensitiveDataAdornerManager(this, typeof(UserBE));
            }

            _sensitiveDataManager.Show();
        }

        /// <summary>
        /// Faz a chamada à view a custom que mostra os dados sensíveis das entidades.
        /// </summary>
        void ViewModel_OpenShowSensitiveDataViewRequest(object sender, EventArgs e)
        {
            // The data to show is taken from the model's current entity when the handler runs, so
            // it reflects the user loaded at that moment.
            ShowSensitiveData view = new ShowSensitiveData(RalnoRa.Framework.SensitiveDataManager.GetSensitiveDataToShow(_viewModel.Model));
            view.ShowDialog();
        }

        #endregion

        #region Events

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-parented by the docking manager;
            // unsubscribing first keeps model notification and layout restore to a single run.
            this.Loaded -= View_Loaded;

            _viewModel.OnViewLoaded();
            // The model is told the view loaded before the saved layout is restored, and the
            // consent control is given its view model only after both.
            LoadSettings();
            EntityConsentmentUserControl.ViewModel = _viewModel.EntityConsentmentUserControlViewModel;
        }

        /// <summary>
        /// Invocado quando se tem que alterar a password do utilizador na view
        /// </summary>
        private void RequestChangePassword(object sender, RequestChangePasswordEventArgs e)
        {
            // The dialog is modal, so CanLogin is read only after it has closed.
            ChangePasswordUserView w = new ChangePasswordUserView(false, e.User, e.IsReset);
            w.ShowDialog();
            //caso queira reverter a alteração da password
            if (!w.CanLogin)
            {
                // Handled stays false when the dialog reports the user cannot log in, which tells
                // the view model's caller not to keep the password change.
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }
        #endregion



        #region Methods

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        #endregion

        #region Properties
        public UserViewModel ViewModel
        {
            get { return _viewModel; }
        }
        #endregion

        #region IView
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Mostra a view
        /// </summary>
        public void Show()
        {
            this.Visibility = Visibility.Visible;
            SetBinding();
            // Passing null starts a blank user rather than reusing whatever entity the model held
            // before.
            _viewModel.NewEntity(null);
        }

        /// <summary>
        /// Mostra uma determinada entidade
        /// </summary>
        /// <param name="Entity"></param>
        public void Show(object Entity)
        {
            // A plain cast, so an object that is not a UserBE throws InvalidCastException, while
            // null is accepted and clears the user.
            _viewModel.User = (UserBE)Entity;
            this.Visibility = Visibility.Visible;
            SetBinding();
        }


        /// <summary>
        /// Fechar view
        /// </summary>
        public void Close()
        {
            // Hosting in a DocumentPanel is optional; if the parent chain differs, or setting
            // Closed throws, the error is swallowed and the model and listeners are still
            // notified.
            try
            {
                ContentPresenter cp = this.Parent as ContentPresenter;
                if (cp != null)
                {
                    DocumentPanel dp = cp.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (dp != null)
                    {
                        dp.Closed = true;
                    }
                }
            }
            catch (Exception)
            { }

            _viewModel.OnViewClosed();

            OnViewClosed();
        }

        /// <summary>
        /// informa que a view foi fechada
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The event carries the view model's ViewId so listeners can tell which open view
                // closed.
                var e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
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

        #endregion

        /// <summary>
        /// Handles the KeyUp event when the TxCode widget
        /// Loads the user information from the DB when the user is finished typing the code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxCode_KeyUp(object sender, KeyEventArgs e)
        {
            int value;
            // Example: pressing Return on "42" sets UserId to 42; on "abc" or "  " nothing happens
            // because parsing fails; on empty text a new user is started.
            if (e.Key.Equals(Key.Return) && !string.IsNullOrEmpty(uiUserCodeValue.Text) && int.TryParse(uiUserCodeValue.Text, out value))
            {
                _viewModel.UserId = value;
            }
            else if (e.Key.Equals(Key.Return) && string.IsNullOrEmpty(uiUserCodeValue.Text))
            {
                _viewModel.NewEntity(new CommandParameter("User"));
            }
        }

        /// <summary>
        /// Sends the focus to the next widget
        /// when the "Enter" key is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Enter and Key.Return are the same WPF key value, so this moves focus on the same
            // key that TxCode_KeyUp reacts to.
            if (e.Key == Key.Enter) Utils.Utils.FocusNext();
        }

        /// <summary>
        /// O evento é invoficado em situações em que truly é necessário puxar as configs de email a partir da view.
        /// </summary>
        private void RequestEmailConfig(object sender, RequestEventArgsViewModel e)
        {
            EmailConfigView w = new EmailConfigView(_viewModel);
            // A dialog closed without a true result (false or null) leaves Handled false.
            e.Handled = w.ShowDialog().GetValueOrDefault();
        }

        #region IView Members
        RalnoRa.Framework.ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }
        #endregion


        /// <summary>
        /// Sets the static captions and labels from translation IDs; it runs before the default
        /// layout is captured in the constructor.
        /// </summary>
        private void translate()
        {
            uiDataPanel.Caption = Language.Translate(30917);
            uiUserCodeLabel.Content = Language.Translate(30918);
            uiUserNameLabel.Content = Language.Translate(30919);
            uiUserVatLabel.Content = Language.Translate(30920);
            uiUserIdentLabel.Content = Language.Translate(30921);
            uiUserAddressLabel.Content = Language.Translate(30923);
            uiUserCityLabel.Content = Language.Translate(30926);
            uiUserPostalCodeLabel.Content = Language.Translate(30924);
            uiUserCountryLabel.Content = Language.Translate(30927);
            uiContactsPanel.Caption = Language.Translate(30930);
            uiUserPhoneLabel.Content = Language.Translate(30932);
            uiUserMobilePhoneLabel.Content = Language.Translate(30931);
            uiUserEmailLabel.Content = Language.Translate(30933);
            uiUserNotesPanel.Caption = Language.Translate(30934);
        }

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
            get { return true; }
        }


        public Framework.ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public void SaveSettings()
        {
            try
            {
                // The layout is stored as base64 text together with the layout manager and view
                // model; any failure while saving is ignored so closing or switching views is not
                // interrupted.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The load mode chooses how much of the stored layout is applied, and the
                // constructor's default settings are handed along with it.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);

                if (_reportsPanel != null)
                {
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        /// <summary>
        /// Marks this screen as an entity window for the code that hosts it.
        /// </summary>
        public RalnoRa.Utils.WindowTypes Type => RalnoRa.Utils.WindowTypes.Entity;

        private void uiUserAddressButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty address shows a translated error instead of opening the map.
            if (!String.IsNullOrEmpty(uiUserAddressValue.Text))
            {
                string url;
                // The country code only picks the regional maps host; any code other than the
                // three listed falls back to the same host as "PT".
                switch (uiUserCountryValue.Text)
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


                // Coordinates win over the address: with latitude "38.7" and longitude "-9.1" the
                // URL ends in "38.7,-9.1"; otherwise address, postal code and country are joined
                // with "+".
                if (!String.IsNullOrWhiteSpace(uiUserLatitudeValue.Text) && !String.IsNullOrWhiteSpace(uiUserLongitudeValue.Text))
                {
                    url = url + uiUserLatitudeValue.Text + "," + uiUserLongitudeValue.Text;
                }
                else
                {
                    url = url + uiUserAddressValue.Text + "+" + uiUserPostalCodeValue.Text + "+" + uiUserCountryValue.Text;
                }

                // Starting a URL hands it to the system's default handler, normally the browser.
                System.Diagnostics.Process.Start(url);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36049), Language.Translate(36050));
            }
        }

        private void uiUserCountryValue_SelectionChanged(object sender, EditValueChangedEventArgs e)
        {
            // Raising these two names makes bindings to the postal code pattern and country label
            // re-read their values after the country changes.
            _viewModel.RaisePropertyChanged("PostCodeRegex");
            _viewModel.RaisePropertyChanged("CountryLabel");
        }
        private void uiUserEmailButton_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(uiUserEmailValue.Text))
            {
                try
                {
                    // Opens the default mail client with a mailto address; any failure to start it
                    // is ignored.
                    System.Diagnostics.Process.Start(String.Format("mailto:{0}", uiUserEmailValue.Text));
                }
                catch (Exception)
                { }
            }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        private void uiCustomerPostalCodeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RalnoRa.Business.AddressSearch.IStreetChooser streetChooser = new CTTStreetChooser();
                // The country box holds a country name, so it is converted to an ISO acronym
                // before the postal code lookup.
                string CountryCode = RalnoRa.Utils.Localization.GetCountryISOAcronymFromInternationalCountryName(uiUserCountryValue.Text);
                FunctionResponse<EntityAddress> user_address = RalnoRa.Utils.Localization.GetAddressFromPostalCode(uiUserPostalCodeValue.Text, streetChooser, CountryCode);

                // A null response ends the handler silently, while a failed one shows its own
                // error message.
                if (user_address == null)
                {
                    return;
                }
                else if (!user_address.Success)
                {
                    user_address.ShowErrorMessage();
                }
                else
                {
                    //Se o utilizador manter a tecla Shift premida, não faz upper.
                    EntityAddress response = user_address.ResponseData;

                    // The address is uppercased when either Shift key is held, or when Caps Lock's
                    // state equals exactly Toggled, so Caps Lock still pressed down at that moment
                    // does not count.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled)
                    {
                        response.ToUpper();
                    }
                    // The model receives the address through SetEntityAddress instead of the view
                    // writing the fields directly.
                    _viewModel.SetEntityAddress(response);
                }
            }
            catch (RalnoRa.Exceptions.ActiveProtectionExpiredException ex)
            {
                // Only this exception type is caught and shown with a translated title; any other
                // exception leaves the handler.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(39314), ex.Message);
            }
        }
        private void uiUserGeoButton_Click(object sender, RoutedEventArgs e)
        {
            // Geolocation is done by the view model; the view only passes a command parameter
            // named "GeoLocalize".
            _viewModel.GeoLocalize(new CommandParameter("GeoLocalize"));
        }
    }
}
