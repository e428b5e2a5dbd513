/*
 * Edits an XDCloud settings object and validates it in layers: required base fields, an external
 * check of the main store account through XDCloudManager, and field checks for the server
 * connection. The main store and server each keep a tri-state result: null for untested, true or
 * false after a check. Editing a relevant field resets that result to null. The Valid and NotValid
 * visibility properties derive from these results and are refreshed through PropertyChanged. No
 * field check reports errors until StartValidating sets _canValidate. ValidateForm runs every
 * layer and combines them into one answer.
 */
using DevExpress.Xpf.Editors;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalnoRa.Business.XDCloud;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for XDCloudView.xaml
    /// </summary>
    public partial class XDCloudView : UserControl, INotifyPropertyChanged
    {
        #region Fields

        private bool _isNew;
        private bool _sameLicence;
        /// <summary>
        /// Stays false until StartValidating runs. Until then every validator accepts any value,
        /// and MainStoreValidation and ServerValidation return true, so a freshly opened form shows
        /// no errors.
        /// </summary>
        private bool _canValidate;
        private XDCloud _settings;
        /// <summary>
        /// Null means untested or invalidated by an edit, true means passed, false means failed;
        /// this value drives the main store icons.
        /// </summary>
        private bool? _mainStoreValidation;
        /// <summary>
        /// Same tri-state as _mainStoreValidation, but set only from the server field checks, not
        /// from any external call.
        /// </summary>
        private bool? _serverValidation;
        private XDCloudManager _xdCloudManager;

        #endregion

        #region Binding Properties

        /// <summary>
        /// This property acts as a trigger: assigning an XDCloudView runs MainStoreValidation with
        /// inverse true on that view. The callback ignores d and takes the view from the new value.
        /// The value is reset to null first, so assigning the same view again counts as a change
        /// and fires again. Assigning null or a non-view does nothing.
        /// </summary>
        public static readonly DependencyProperty ValidateMainStoreProperty =
            DependencyProperty.RegisterAttached("ValidateMainStore", typeof(object), typeof(XDCloudView),
            new PropertyMetadata(null, new PropertyChangedCallback((d, e) =>
            {
                if (e.NewValue != null && e.NewValue is XDCloudView)
                {
                    XDCloudView view = (XDCloudView)e.NewValue;
                    view.ValidateMainStore = null;
                    // With inverse true, the account and password fields are re-validated only
                    // while MainStoreConnect is false. Their validators flag empties only when
                    // MainStoreConnect is true, so this re-run reports no errors.
                    view.MainStoreValidation(inverse: true);
                }
            })));

        public object ValidateMainStore
        {
            set { SetValue(ValidateMainStoreProperty, value); }
        }

        /// <summary>
        /// Same trigger pattern as ValidateMainStoreProperty, applied to the five server fields
        /// through ServerValidation with inverse true.
        /// </summary>
        public static DependencyProperty ValidateServerProperty =
            DependencyProperty.RegisterAttached("ValidateServer", typeof(object), typeof(XDCloudView),
            new PropertyMetadata(null, new PropertyChangedCallback((d, e) =>
            {
                if (e.NewValue != null && e.NewValue is XDCloudView)
                {
                    XDCloudView view = (XDCloudView)e.NewValue;
                    view.ValidateServer = null;
                    view.ServerValidation(inverse: true);
                }
            })));

        public object ValidateServer
        {
            set { SetValue(ValidateServerProperty, value); }
        }

        #endregion

        #region Constructors
        public XDCloudView(XDCloud settings, bool isNew, bool sameLicence = true)
        {
            _isNew = isNew;
            _sameLicence = sameLicence;
            _settings = settings;
            // A flag already set on the incoming settings counts as a passed check. An unset flag
            // leaves the result null, so neither icon shows.
            _mainStoreValidation = _settings.MainStoreConnect ? true : (bool?)null;
            _serverValidation = _settings.ServerOnline ? true : (bool?)null;
            _xdCloudManager = new XDCloudManager();
            this.InitializeComponent();
        }
        #endregion

        #region Properties

        public bool IsNew => _isNew;
        public Visibility IsNewVisibility => _isNew ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// IsEditEnable is false only when the settings are not new and sameLicence is false.
        /// </summary>
        public bool IsEditEnable => _isNew || _sameLicence;


        public XDCloud Settings => _settings;

        public Visibility MainStoreTestingVisibility
        {
            get
            {
                return _mainStoreTestingVisibility;
            }
            set
            {
                _mainStoreTestingVisibility = value;
                RaisePropertyChanged("MainStoreTestingVisibility");
            }
        }

        private Visibility _mainStoreTestingVisibility = Visibility.Collapsed;
        /// <summary>
        /// Main store icons appear only for new settings. For example, isNew true with a true
        /// result shows the valid icon, while isNew false hides both icons whatever the result. A
        /// null result hides both.
        /// </summary>
        public Visibility MainStoreIsValidVisibility => (!_isNew || _mainStoreValidation != true) ? Visibility.Collapsed : Visibility.Visible;
        public Visibility MainStoreIsNotValidVisibility => (!_isNew || _mainStoreValidation != false) ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// Server icons ignore isNew, and a null result hides both.
        /// </summary>
        public Visibility ServerIsValidVisibility => _serverValidation != true ? Visibility.Collapsed : Visibility.Visible;
        public Visibility ServerIsNotValidVisibility => _serverValidation != false ? Visibility.Collapsed : Visibility.Visible;

        #endregion

        #region Validations

        private void PassValidate(object sender, ValidationEventArgs e)
        {
            // The base password and store fields are required whenever validation is enabled,
            // regardless of the connection flags.
            if (_canValidate && string.IsNullOrEmpty(e.Value as string))
            {
                e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
            }
        }

        private void StoreValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate && string.IsNullOrEmpty(e.Value as string))
            {
                e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
            }
        }

        private void MainStoreAccountValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate)
            {
                // Any edit to an account field discards the last main store test and hides both
                // icons until the account is tested again.
                _mainStoreValidation = null;
                if (_settings.MainStoreConnect && string.IsNullOrEmpty(e.Value as string))
                {
                    e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                RaiseMainStoreProperties();
            }
        }

        private void MainStorePassValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate)
            {
                _mainStoreValidation = null;
                if (_settings.MainStoreConnect && string.IsNullOrEmpty(e.Value as string))
                {
                    e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                RaiseMainStoreProperties();
            }
        }

        private void MainStoreConnectClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The account and password are checked on the UI thread first; XDCloudManager is
                // contacted only when both pass.
                if (MainStoreValidation())
                {
                    // The external check runs on a BackgroundWorker so the UI thread is not
                    // blocked. The testing indicator shows meanwhile and is hidden in
                    // RunWorkerCompleted, which goes through the Dispatcher before refreshing the
                    // icons.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (a, b) =>
                    {
                        _mainStoreValidation = ExternalMainStoreValidation();
                    };
                    worker.RunWorkerCompleted += (a, b) =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            MainStoreTestingVisibility = Visibility.Collapsed;
                            RaiseMainStoreProperties();
                        });
                    };
                    worker.RunWorkerAsync();
                    // A null result while the test runs hides both result icons until the worker
                    // stores its answer.
                    _mainStoreValidation = null;
                    MainStoreTestingVisibility = Visibility.Visible;
                }
                else
                {
                    // Failed field checks count as a failed test without contacting the store.
                    _mainStoreValidation = false;
                    MainStoreTestingVisibility = Visibility.Collapsed;
                }
            }
            catch
            {
                // Any exception while starting the test is treated as a failed test.
                _mainStoreValidation = false;
                MainStoreTestingVisibility = Visibility.Collapsed;
            }
            // This refresh runs on every branch. In the background case it shows the null state,
            // and the completion handler refreshes again with the real result.
            RaiseMainStoreProperties();
        }

        private void ServerAddressValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate)
            {
                // Editing any server field discards the last server check.
                _serverValidation = null;
                if (_settings.ServerOnline && string.IsNullOrEmpty(e.Value as string))
                {
                    e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                RaiseServerProperties();
            }
        }

        private void ServerPortValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate)
            {
                _serverValidation = null;

                if (_settings.ServerOnline)
                {
                    // For example, with ServerOnline true, a null or 0 port is rejected, and any
                    // non-int value also fails the pattern match. A non-zero int such as 5000 is
                    // accepted.
                    if (!(e.Value is int port) || port == 0)
                    {
                        e.SetError("Não pode ser zero ou vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                    }
                }
                RaiseServerProperties();
            }
        }

        private void ServerDbValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate)
            {
                _serverValidation = null;
                if (_settings.ServerOnline && string.IsNullOrEmpty(e.Value as string))
                {
                    e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                RaiseServerProperties();
            }
        }

        private void ServerUserValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate)
            {
                _serverValidation = null;
                if (_settings.ServerOnline && string.IsNullOrEmpty(e.Value as string))
                {
                    e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                RaiseServerProperties();
            }
        }

        private void ServerPassValidate(object sender, ValidationEventArgs e)
        {
            if (_canValidate)
            {
                _serverValidation = null;
                if (_settings.ServerOnline && string.IsNullOrEmpty(e.Value as string))
                {
                    e.SetError("Não pode ser vazio", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                RaiseServerProperties();
            }
        }

        private void ServerConnectClick(object sender, RoutedEventArgs e)
        {
            // Server validity comes only from the field checks in ServerValidation, and no
            // connection is attempted. The result is true when ServerOnline is false or validation
            // has not started.
            _serverValidation = ServerValidation();
            RaiseServerProperties();
        }

        private bool ExternalMainStoreValidation()
        {
            // This is a blocking call: MainStoreConnectClick runs it on a worker thread, while
            // ValidateForm runs it on the caller's thread.
            return _xdCloudManager.ValidateMainStoreAccount(_settings);
        }

        /// <summary>
        /// This function checks all validations and returns whether the form is valid
        /// </summary>
        public bool ValidateForm()
        {
            // restart validations
            bool result = true;

            // validate base fields
            if (!BaseValidation())
            {
                result = false;
            }

            // check for main store validation
            if (_settings.MainStoreConnect)
            {
                // Calls the external account check directly and synchronously, without first
                // running the main store field checks.
                _mainStoreValidation = ExternalMainStoreValidation();
                if (_mainStoreValidation != true)
                {
                    result = false;
                    MainStoreTestingVisibility = Visibility.Collapsed;
                    RaiseMainStoreProperties();
                }
            }

            // check for server validation
            if (_settings.ServerOnline)
            {
                // Reuses the click handler, which ignores its arguments, to run the server field
                // checks and refresh the server icons.
                ServerConnectClick(null, null);
                if (_serverValidation != true)
                {
                    result = false;
                }
            }

            // Every layer runs even after an earlier one fails, so all error marks show at once.
            // The result is true only if every enabled layer passed.
            return result;
        }

        private bool BaseValidation()
        {
            // DoValidate makes the editors validate now, so HasValidationError reflects the
            // current values even for fields the user never touched.
            this.uiPass.DoValidate();
            this.uiStore.DoValidate();
            return !this.uiPass.HasValidationError && !this.uiStore.HasValidationError;
        }

        private bool MainStoreValidation(bool inverse = false)
        {
            // The inverse flag flips which state of MainStoreConnect enables the checks. For
            // example, MainStoreConnect true and inverse false gives true != false, so both fields
            // are validated. With inverse true, the fields are validated only while the flag is
            // false.
            if (_canValidate && _settings.MainStoreConnect != inverse)
            {
                this.uiMainStoreAccount.DoValidate();
                this.uiMainStorePass.DoValidate();
                return !this.uiMainStoreAccount.HasValidationError && !this.uiMainStorePass.HasValidationError;
            }
            return true;
        }

        private bool ServerValidation(bool inverse = false)
        {
            // Same rule as MainStoreValidation, applied to the five server fields and keyed on
            // ServerOnline.
            if (_canValidate && _settings.ServerOnline != inverse)
            {
                this.uiServerAddress.DoValidate();
                this.uiServerPort.DoValidate();
                this.uiServerDb.DoValidate();
                this.uiServerUser.DoValidate();
                this.uiServerPass.DoValidate();
                return !this.uiServerAddress.HasValidationError
                    && !this.uiServerPort.HasValidationError
                    && !this.uiServerDb.HasValidationError
                    && !this.uiServerUser.HasValidationError
                    && !this.uiServerPass.HasValidationError;
            }
            return true;
        }

        public void StartValidating(object sender, EventArgs e)
        {
            // When the sender is a Window, the handler detaches itself, so only the first event
            // enables validation. Other senders, including null, simply enable it.
            if (sender != null && sender is System.Windows.Window)
            {
                ((System.Windows.Window)sender).Activated -= StartValidating;
            }
            _canValidate = true;
        }

        private void RaiseMainStoreProperties()
        {
            // These strings must match the property names exactly, or bound icons will not
            // refresh.
            RaisePropertyChanged("MainStoreIsValidVisibility");
            RaisePropertyChanged("MainStoreIsNotValidVisibility");
        }

        private void RaiseServerProperties()
        {
            RaisePropertyChanged("ServerIsValidVisibility");
            RaisePropertyChanged("ServerIsNotValidVisibility");
        }

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged Members
    }
}
