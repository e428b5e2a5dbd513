/*
 * Drives the startup screen. It exposes configuration values, splash progress and a set of panel
 * flags that clear each other, so a bound view shows one startup step at a time. Most values are
 * read from and written to a StartupPresenter or to the static IniFile settings, and many setters
 * also raise notifications for properties that depend on them. InitializeApplication runs the
 * startup sequence on two chained background workers, asks the presenter for the application and
 * database state, and turns each outcome or caught exception into one visible panel. Splash and
 * offline progress arrive through events subscribed in the constructor, and CloseView detaches
 * most of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.UpdateScript;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.GC.Core.Presenter.StartupPresenter;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Each IsXxxVisible flag with a helper works the same way. Setting the flag to true calls its
    /// private SetXxxVisible helper, which writes its own backing field directly and sets most
    /// other flags to false through their properties. Setting a flag to false never calls a helper,
    /// so the cascade stops after one level. Which flags a helper clears differs from helper to
    /// helper, so check the helper before assuming a panel gets hidden.
    /// </summary>
    public class StartupViewModel : BindableBase
    {
        /// <summary>
        /// Receives the demo licenses in the constructor. It is passed to the presenter each time
        /// LicenseList is read, so it must be filled before anything binds to that list.
        /// </summary>
        private StartupData _startupData;
        /// <summary>
        /// The presenter owns almost all startup state. Most properties here only forward to it and
        /// add change notifications.
        /// </summary>
        private RalnoRa.GC.Core.Presenter.StartupPresenter _startupPresenter;
        private bool _isConfigLanguageVisible = false;
        private bool _isConfigApplicationVisible = false;
        private bool _isConfigBusinessVisible = false;
        private bool _isConfigDatabaseVisible = false;
        private bool _isConfigMySqlVisible = false;
        private bool _isConfigSqliteVisible = false;
        private bool _isConfigNewDatabaseVisible = false;
        private bool _isLoadingInitialConfigurations = false;
        private bool _isGeneralWaitOperationVisible = false;
        private bool _isDatabaseErrorVisible = false;
        private bool _isLicenseErrorVisible = false;
        /// <summary>
        /// This flag has no public property. Only the two license error helpers set it, and it
        /// decides whether LicenseErrorDetail returns the active protection text or the presenter's
        /// license error.
        /// </summary>
        private bool _isActiveProtectionErrorVisible = false;
        private bool _isLoginVisible = false;
        private bool _isTestingConnectionVisible = false;
        private bool _isCountersMessageVisible = false;
        private bool _isContinueCancelVisible = false;
        private bool _isDefaultsWarningVisible = false;
        private bool _isAutoUpdateVisible = false;
        private bool _isInvalidLogin = false;
        private bool _isStartupInitialize = false;
        /// <summary>
        /// Set to false when TestDatabaseConnection starts its worker, and set back to true in that
        /// worker's completion handler. It is exposed read-only through DatabaseTestFinished.
        /// </summary>
        private bool _databaseTestFinished = false;
        private bool _isDatabaseOfflineModeVisible = false;
        private bool _isWaitingVisible = false;
        public string _splashMessage;
        private int _splashMaxCounter;
        private int _splashCurrentCount;
        public string _splashMessageLoadGC;
        private int _splashMaxCounterLoadGC;
        private int _splashCurrentCountLoadGC;
        public string _splashTimeRemainingLoadGC;
        private int _startupCurrentCount;
        private int _startupMaxCounter;
        private string _generalOperationMessage;
        private string _progTitle;
        private string _services;
        private string _version;
        private string _copyright;
        private string _loadingUser;
        private string _informationText;
        private string _postNumber;
        /// <summary>
        /// Starts true. In the existing-database path of InitializeApplication, several MySQL
        /// server check failures turn it off, and nothing in this class turns it back on.
        /// </summary>
        private bool _canReturnInDatabaseError = true;
        /// <summary>
        /// Cache behind UsersList. Null means not yet loaded. SetLoginVisible replaces it with a
        /// freshly fetched list every time the login panel is shown.
        /// </summary>
        private List<UserBE> _users = null;
        /// <summary>
        /// Set when a selected user must change the password. Only the RedefinePassword setter
        /// clears it.
        /// </summary>
        private bool _redefinePassword = false;
        private DelegateCommand<CommandParameter> _buttonCommand;
        /// <summary>
        /// Built in the constructor with an execute action that does nothing. Whether a button can
        /// run is decided by the presenter's CanExecute.
        /// </summary>
        public DelegateCommand<CommandParameter> ButtonCommand
        {
            get { return _buttonCommand; }
            set { _buttonCommand = value; }
        }

        /// <summary>
        /// Rebuilt by the presenter on every read. Nothing is cached here.
        /// </summary>
        public List<KeyValuePair<String, String>> LanguageList
        {
            get { return _startupPresenter.GetApplicationLanguages(); }
        }

        /// <summary>
        /// Built on each read from the demo licenses in _startupData and the current IniFile
        /// language. This is why the Language setter also raises LicenseList.
        /// </summary>
        public List<KeyValuePair<String, String>> LicenseList
        {
            get
            {
                return _startupPresenter.GetLicenseList(_startupData, IniFile.Lang);
            }
        }

        /// <summary>
        /// Reads 0 while the presenter has no DemoData. Otherwise it casts the enum value of the
        /// demo data to int for binding.
        /// </summary>
        public int TaxCountryRegion
        {
            get { return _startupPresenter.DemoData != null ? (int)_startupPresenter.DemoData.TaxCountryRegion : 0; }
            // Only an integer that Enum.IsDefined accepts for TaxCountryRegion is stored, both on
            // the demo data and on the presenter. An undefined value is ignored, but the
            // notification is still raised, so a bound control reads back the value that was kept.
            set
            {
                if (Enum.IsDefined(typeof(TaxCountryRegion), value))
                {
                    _startupPresenter.DemoData.TaxCountryRegion = (TaxCountryRegion)value;
                    _startupPresenter.TaxCountryRegion = (TaxCountryRegion)value;
                }
                RaisePropertyChanged("TaxCountryRegion");
            }
        }

        public List<KeyValuePair<Int32, String>> DatabaseTypesList
        {
            get { return _startupPresenter.GetDatabaseTypes(); }
        }

        public List<KeyValuePair<BusinessModel, String>> BusinessModelList
        {
            get { return _startupPresenter.GetApplicationBusinessModelList(); }
        }

        public List<KeyValuePair<DemoCodes, String>> AvailableDemos
        {
            get { return _startupPresenter.GetAvailableDemos(); }
        }

        public StartupPresenter StartupPresenter
        {
            get { return _startupPresenter; }
        }

        /// <summary>
        /// The language is held in IniFile.Lang rather than in the presenter. Changing it also
        /// refreshes LicenseList, because that list is built for the current language.
        /// </summary>
        public String Language
        {
            get { return IniFile.Lang; }
            set
            {
                IniFile.Lang = value;
                RaisePropertyChanged("Language");
                RaisePropertyChanged("LicenseList");
            }
        }

        /// <summary>
        /// Changing the license also raises IsTaxCountryRegionVisible, so the view re-evaluates
        /// that field together with the license.
        /// </summary>
        public String LicenseFile
        {
            get { return _startupPresenter.LicenseFile; }
            set
            {
                _startupPresenter.LicenseFile = value;
                RaisePropertyChanged("LicenseFile");
                RaisePropertyChanged("IsTaxCountryRegionVisible");
            }
        }

        /// <summary>
        /// PostNumber is a separate string copied from the presenter's TerminalId in
        /// LoadLabelsLogin. This setter does not refresh it.
        /// </summary>
        public int TerminalId
        {
            get { return _startupPresenter.TerminalId; }
            set
            {
                _startupPresenter.TerminalId = value;
                RaisePropertyChanged("TerminalId");
            }
        }

        /// <summary>
        /// While the database configuration panel is visible, the panel helper runs again so the
        /// MySQL or SQLite sub-panel is re-chosen. That choice is made from IniFile.DbType.
        /// </summary>
        public Int32 DatabaseType
        {
            get { return _startupPresenter.DatabaseType; }
            set
            {
                _startupPresenter.DatabaseType = value;
                RaisePropertyChanged("DatabaseType");
                if (_isConfigDatabaseVisible)
                {
                    SetConfigDatabaseVisible();
                }
            }
        }

        public String DatabaseServer
        {
            get { return _startupPresenter.DatabaseServer; }
            set
            {
                _startupPresenter.DatabaseServer = value;
                RaisePropertyChanged("DatabaseServer");
            }
        }

        public Int32 DatabasePort
        {
            get { return _startupPresenter.DatabasePort; }
            set
            {
                _startupPresenter.DatabasePort = value;
                RaisePropertyChanged("DatabasePort");
            }
        }

        public String DatabaseName
        {
            get { return _startupPresenter.DatabaseName; }
            set
            {
                _startupPresenter.DatabaseName = value;
                RaisePropertyChanged("DatabaseName");
            }
        }

        public String DatabaseUser
        {
            get { return _startupPresenter.DatabaseUser; }
            set
            {
                _startupPresenter.DatabaseUser = value;
                RaisePropertyChanged("DatabaseUser");
            }
        }

        /// <summary>
        /// Unlike the other connection fields, the password is stored directly in
        /// IniFile.DbPassword rather than in the presenter.
        /// </summary>
        public String DatabasePassword
        {
            get { return IniFile.DbPassword; }
            set
            {
                IniFile.DbPassword = value;
                RaisePropertyChanged("DatabasePassword");
            }
        }

        /// <summary>
        /// The list of demos depends on the business model, so AvailableDemos is announced as
        /// changed together with the model.
        /// </summary>
        public BusinessModel BusinessModel
        {
            get { return _startupPresenter.CurrentBusinessModel; }
            set
            {
                _startupPresenter.CurrentBusinessModel = value;
                RaisePropertyChanged("BusinessModel");
                RaisePropertyChanged("AvailableDemos");
            }
        }

        public DemoDataBE DemoData
        {
            get { return _startupPresenter.DemoData; }
            set
            {
                _startupPresenter.DemoData = value;
                RaisePropertyChanged("DemoData");
            }
        }

        public String GeneralOperationMessage
        {
            get { return _generalOperationMessage; }
            set
            {
                _generalOperationMessage = value;
                RaisePropertyChanged("GeneralOperationMessage");
            }
        }

        /// <summary>
        /// Forwarded to the presenter's CurrentDemoCode. SetConfigBusinessVisible also sets it when
        /// it picks a default business model.
        /// </summary>
        public DemoCodes DemoCode
        {
            get { return _startupPresenter.CurrentDemoCode; }
            set
            {
                _startupPresenter.CurrentDemoCode = value;
                RaisePropertyChanged("DemoCode");
            }
        }

        public String DatabaseErrorDetail
        {
            get { return _startupPresenter.DatabaseErrorDetail; }
        }

        /// <summary>
        /// The license error panel serves two cases. While the active protection flag is set, the
        /// text comes from SolroMex; otherwise the presenter's license error detail is used.
        /// </summary>
        public String LicenseErrorDetail
        {
            get
            {
                if (_isActiveProtectionErrorVisible)
                {
                    return SolroMex.GetExpiredActiveProtectionForBackofficeMessage();
                }
                else
                {
                    return _startupPresenter.LicenseErrorDetail;
                }
            }
        }

        /// <summary>
        /// Setting this to true hides the configuration, error, login, general wait and testing
        /// panels through SetIsWaitingVisible.
        /// </summary>
        public bool IsWaitingVisible
        {
            get { return _isWaitingVisible; }
            set
            {
                SetProperty(ref _isWaitingVisible, value, "IsWaitingVisible");
                if (value)
                {
                    SetIsWaitingVisible();
                }
            }
        }

        public bool IsConfigLanguageVisible
        {
            get { return _isConfigLanguageVisible; }
            set
            {
                SetProperty(ref _isConfigLanguageVisible, value, "IsConfigLanguageVisible");
                if (value)
                {
                    SetConfigLanguageVisible();
                }
            }
        }

        public bool IsConfigApplicationVisible
        {
            get { return _isConfigApplicationVisible; }
            set
            {
                SetProperty(ref _isConfigApplicationVisible, value, "IsConfigApplicationVisible");
                if (value)
                {
                    SetConfigApplicationVisible();
                }
            }
        }

        /// <summary>
        /// IsTaxCountryRegionVisible depends on this flag, so it is raised whether the flag goes on
        /// or off.
        /// </summary>
        public bool IsConfigBusinessVisible
        {
            get { return _isConfigBusinessVisible; }
            set
            {
                SetProperty(ref _isConfigBusinessVisible, value, "IsConfigBusinessVisible");
                if (value)
                {
                    SetConfigBusinessVisible();
                }
                RaisePropertyChanged("IsTaxCountryRegionVisible");
            }
        }

        /// <summary>
        /// True only while the business configuration panel is visible and
        /// SolroMex.ClientCountryCode equals 351.
        /// </summary>
        public bool IsTaxCountryRegionVisible
        {
            get
            {
                return _isConfigBusinessVisible && SolroMex.ClientCountryCode == 351;
            }
        }

        /// <summary>
        /// Turning this on shows the database configuration panel and, through the helper, exactly
        /// one of the MySQL or SQLite sub-panels, or neither for any other database type.
        /// </summary>
        public bool IsConfigDatabaseVisible
        {
            get { return _isConfigDatabaseVisible; }
            set
            {
                SetProperty(ref _isConfigDatabaseVisible, value, "IsConfigDatabaseVisible");
                if (value)
                {
                    SetConfigDatabaseVisible();
                }
            }
        }

        /// <summary>
        /// The MySQL and SQLite sub-panel flags have no cascade of their own.
        /// SetConfigDatabaseVisible turns one of them on after clearing both.
        /// </summary>
        public bool IsConfigMySqlVisible
        {
            get { return _isConfigMySqlVisible; }
            set
            {
                SetProperty(ref _isConfigMySqlVisible, value, "IsConfigMySqlVisible");
            }
        }

        public bool IsConfigSqliteVisible
        {
            get { return _isConfigSqliteVisible; }
            set
            {
                SetProperty(ref _isConfigSqliteVisible, value, "IsConfigSqliteVisible");
            }
        }

        /// <summary>
        /// InitializeApplication turns this on at the start of its first worker, replacing the
        /// general wait panel while the presenter starts the application.
        /// </summary>
        public bool IsConfigNewDatabaseVisible
        {
            get { return _isConfigNewDatabaseVisible; }
            set
            {
                SetProperty(ref _isConfigNewDatabaseVisible, value, "IsConfigNewDatabaseVisible");
                if (value)
                {
                    SetConfigNewDatabaseVisible();
                }
            }
        }

        /// <summary>
        /// Shown while demo data is loaded into a database that does not exist yet. Turning it on
        /// also hides the login panel.
        /// </summary>
        public bool IsLoadingInitialConfigurations
        {
            get { return _isLoadingInitialConfigurations; }
            set
            {
                SetProperty(ref _isLoadingInitialConfigurations, value, "IsLoadingInitialConfigurations");
                if (value)
                {
                    SetLoadInitialConfigurationsLoad();
                }
            }
        }

        /// <summary>
        /// SetDatabaseErrorVisible raises DatabaseErrorDetail after switching panels, so set the
        /// presenter's error detail before turning this on.
        /// </summary>
        public bool IsDatabaseErrorVisible
        {
            get { return _isDatabaseErrorVisible; }
            set
            {
                SetProperty(ref _isDatabaseErrorVisible, value, "IsDatabaseErrorVisible");
                if (value)
                {
                    SetDatabaseErrorVisible();
                }
            }
        }

        /// <summary>
        /// Shown when StartApplication reports that connection retries were exceeded.
        /// RestartInOfflineMode and RetryOnlineConnection are the two ways forward from it.
        /// </summary>
        public bool IsDatabaseOfflineModeVisible
        {
            get { return _isDatabaseOfflineModeVisible; }
            set
            {
                SetProperty(ref _isDatabaseOfflineModeVisible, value, "IsDatabaseOfflineModeVisible");
                if (value)
                {
                    SetDatabaseOfflineModeVisible();
                }
            }
        }

        /// <summary>
        /// Turning this on clears the active protection flag, so LicenseErrorDetail shows the
        /// presenter's license error.
        /// </summary>
        public bool IsLicenseErrorVisible
        {
            get { return _isLicenseErrorVisible; }
            set
            {
                SetProperty(ref _isLicenseErrorVisible, value, "IsLicenseErrorVisible");
                if (value)
                {
                    SetLicenseErrorVisible();
                }
            }
        }

        /// <summary>
        /// This uses the same backing field and notification name as IsLicenseErrorVisible, so the
        /// same panel becomes visible. The only difference is the helper it calls, which sets the
        /// active protection flag and so switches the detail text.
        /// </summary>
        public bool IsActiveProtectionExpiredVisible
        {
            get { return _isLicenseErrorVisible; }
            set
            {
                SetProperty(ref _isLicenseErrorVisible, value, "IsLicenseErrorVisible");
                if (value)
                {
                    SetActiveProtectionErrorVisible();
                }
            }
        }

        /// <summary>
        /// InitializeApplication turns this on first. Its helper hides the offline mode panel among
        /// others.
        /// </summary>
        public bool IsGeneralWaitOperationVisible
        {
            get { return _isGeneralWaitOperationVisible; }
            set
            {
                SetProperty(ref _isGeneralWaitOperationVisible, value, "IsGeneralWaitOperationVisible");
                if (value)
                {
                    SetGeneralWaitOperationVisible();
                }
            }
        }

        /// <summary>
        /// XDRetail gets a fixed name. Every other program uses the translated name.
        /// </summary>
        public string ProgramName
        {
            get
            {
                if (SolroMex.XDProgram == XDProg.XDRetail)
                {
                    return "XD Retail";
                }
                else
                {
                    return Localization.Language.Translate(30885);// "Sistema TPV FÁCIL"
                }
            }
        }

        /// <summary>
        /// When the converter returns the text "Não Valido" for the current product and language,
        /// an empty service name is shown instead.
        /// </summary>
        public string ServiceName
        {
            get
            {
                var serviceName = Converter.ProductToName(SolroMex.XDProduct, IniFile.Lang, false);

                if (serviceName == "Não Valido")
                {
                    return "";
                }
                else
                {
                    return serviceName;
                }
            }
        }

        /// <summary>
        /// IsXDGC and IsXDBackoffice test the same two program values with opposite results, so
        /// exactly one of them is true at any time.
        /// </summary>
        public bool IsXDGC
        {
            get
            {
                return SolroMex.XDProgram == XDProg.XDGCS || SolroMex.XDProgram == XDProg.XDRetail;
            }
        }

        public bool IsXDBackoffice
        {
            get
            {
                return SolroMex.XDProgram != XDProg.XDGCS && SolroMex.XDProgram != XDProg.XDRetail;
            }
        }

        /// <summary>
        /// The checks run in order, so the palanca image wins even for a program that would
        /// otherwise count as Backoffice or GC.
        /// </summary>
        public Uri SplashImage
        {
            get
            {
                if (IsPalanca)
                {
                    return new Uri(@"pack://application:,,,/RalnoRa.Resources;component/Images/login/palanca.png");
                }
                else if (SolroMex.XDProgram != XDProg.XDGCS && SolroMex.XDProgram != XDProg.XDRetail) //Backoffice
                {
                    return new Uri(@"pack://application:,,,/RalnoRa.Resources;component/Images/login/splash2.png");
                }
                else //GC
                {
                    return new Uri(@"pack://application:,,,/RalnoRa.Resources;component/Images/login/splash.png");
                }
            }
        }

        /// <summary>
        /// Turning this on reloads and sorts the user list in SetLoginVisible before the other
        /// panels are hidden.
        /// </summary>
        public bool IsLoginVisible
        {
            get { return _isLoginVisible; }
            set
            {
                SetProperty(ref _isLoginVisible, value, "IsLoginVisible");
                RaisePropertyChanged("IsLoginVisible");
                if (value)
                {
                    SetLoginVisible();
                }
            }
        }

        /// <summary>
        /// TestDatabaseConnection turns this on. Its helper hides the database configuration panel
        /// while the test runs.
        /// </summary>
        public bool IsTestingConnectionVisible
        {
            get { return _isTestingConnectionVisible; }
            set
            {
                SetProperty(ref _isTestingConnectionVisible, value, "IsTestingConnectionVisible");
                if (value)
                {
                    SetTestingConnectionVisible();
                }
            }
        }

        /// <summary>
        /// CountersMessage is raised together with the flag, so the panel reads the text that
        /// matches the current demo state.
        /// </summary>
        public bool IsCountersMessageVisible
        {
            get { return _isCountersMessageVisible; }
            set
            {
                SetProperty(ref _isCountersMessageVisible, value, "IsCountersMessageVisible");
                RaisePropertyChanged("CountersMessage");
                if (value)
                {
                    SetCountersMessageVisible();
                }
            }
        }

        /// <summary>
        /// The message text is raised with the flag, and raised again by the helper after the panel
        /// switch.
        /// </summary>
        public bool IsContinueCancelVisible
        {
            get { return _isContinueCancelVisible; }
            set
            {
                SetProperty(ref _isContinueCancelVisible, value, "IsContinueCancelVisible");
                RaisePropertyChanged("ContinueCancelMessage");
                if (value)
                {
                    SetContinueCancelVisible();
                }
            }
        }

        /// <summary>
        /// Turning this on also marks GlobalVars.GlobalShownMySqlUserCheck through
        /// SetDefaultsWarningVisible.
        /// </summary>
        public bool IsDefaultsWarningVisible
        {
            get { return _isDefaultsWarningVisible; }
            set
            {
                SetProperty(ref _isDefaultsWarningVisible, value, "IsDefaultsWarningVisible");
                RaisePropertyChanged("DefaultsWarning");
                if (value)
                {
                    SetDefaultsWarningVisible();
                }
            }
        }

        /// <summary>
        /// Shown when loading the database configuration throws MustUpdateVersionException.
        /// </summary>
        public bool IsAutoUpdateVisible
        {
            get { return _isAutoUpdateVisible; }
            set
            {
                SetProperty(ref _isAutoUpdateVisible, value, "IsAutoUpdateVisible");
                if (value)
                {
                    SetAutoUpdateVisible();
                }
            }
        }

        /// <summary>
        /// The text comes from Constant and changes with SolroMex.IsDemo.
        /// </summary>
        public string CountersMessage
        {
            get
            {
                return Constant.GetCountersMessage(SolroMex.IsDemo);
            }
        }

        /// <summary>
        /// The text is set by InitializeApplication when the MySQL server version is not the
        /// recommended one.
        /// </summary>
        public string ContinueCancelMessage
        {
            get
            {
                return _startupPresenter.ContinueCancelMessage;
            }
        }

        /// <summary>
        /// Filled with the message of a MySqlServerUserWarningException caught during startup.
        /// </summary>
        public string DefaultsWarning
        {
            get
            {
                return _startupPresenter.DefaultsWarning;
            }
        }

        public bool CanReturnInDatabaseError
        {
            get { return _canReturnInDatabaseError; }
            set { SetProperty(ref _canReturnInDatabaseError, value, "CanReturnInDatabaseError"); }
        }

        /// <summary>
        /// A plain flag for the view. Nothing in this class sets it.
        /// </summary>
        public bool IsInvalidLogin
        {
            get { return _isInvalidLogin; }
            set
            {
                SetProperty(ref _isInvalidLogin, value, "IsInvalidLogin");
            }
        }

        public string SplashMessage
        {
            get { return _splashMessage; }
            set { SetProperty(ref _splashMessage, value, "SplashMessage"); }
        }

        /// <summary>
        /// The current count is reset to 0 before the new maximum is stored. For example, setting
        /// the maximum to 10 while the count is 7 leaves the bar at 0 of 10.
        /// </summary>
        public int SplashMaxCounter
        {
            get { return _splashMaxCounter; }
            set { SplashCurrentCount = 0; SetProperty(ref _splashMaxCounter, value, "SplashMaxcounter"); RaisePropertyChanged("SplashMaxCounter"); }
        }

        public int SplashCurrentCount
        {
            get { return this._splashCurrentCount; }
            set
            {
                this.SetProperty<int>(ref this._splashCurrentCount, value, "SplashCurrentCount");
                RaisePropertyChanged("SplashCurrentCount");
            }
        }

        public string SplashMessageLoadGC
        {
            get { return _splashMessageLoadGC; }
            set { SetProperty(ref _splashMessageLoadGC, value, "SplashMessageLoadGC"); }
        }
        /// <summary>
        /// Same reset rule as SplashMaxCounter. Setting the maximum first zeroes
        /// SplashCurrentCountLoadGC.
        /// </summary>
        public int SplashMaxCounterLoadGC
        {
            get { return _splashMaxCounterLoadGC; }
            set { SplashCurrentCountLoadGC = 0; SetProperty(ref _splashMaxCounterLoadGC, value, "SplashMaxCounterLoadGC"); }
        }
        public int SplashCurrentCountLoadGC
        {
            get { return this._splashCurrentCountLoadGC; }
            set
            {
                this.SetProperty<int>(ref this._splashCurrentCountLoadGC, value, "SplashCurrentCountLoadGC");
            }
        }
        public string SplashTimeRemainingLoadGC
        {
            get { return _splashTimeRemainingLoadGC; }
            set { SetProperty(ref _splashTimeRemainingLoadGC, value, "SplashTimeRemainingLoadGC"); }
        }

        /// <summary>
        /// Loaded from the presenter on first read only. Every read then returns a new list sorted
        /// by Name, so changes made to the returned list do not reach the cache.
        /// </summary>
        public List<UserBE> UsersList
        {
            get
            {
                if (_users == null)
                {
                    _users = StartupPresenter.GetUsersList();
                }

                return _users.OrderBy(x => x.Name).ToList();
            }
        }

        /// <summary>
        /// The setter raises no notification, so a bound view does not see changes made here.
        /// </summary>
        public bool RedefinePassword
        {
            get { return _redefinePassword; }
            set { _redefinePassword = value; }
        }

        /// <summary>
        /// The selection lives on the presenter. Besides notifying, the setter decides whether the
        /// chosen user must redefine the password.
        /// </summary>
        public UserBE SelectedUser
        {
            get
            {
                return this._startupPresenter.SelectedUser;
            }
            set
            {
                this._startupPresenter.SelectedUser = value;
                RaisePropertyChanged("SelectedUser");


                // Id 0 is excluded from the check. A real user with ChangePassword equal to 1, or
                // with a null or empty password, sets the redefine flag. Selecting another user
                // later does not clear it.
                if (_startupPresenter != null && _startupPresenter.SelectedUser != null && _startupPresenter.SelectedUser.Id != 0)
                {
                    if (_startupPresenter.SelectedUser.ChangePassword == 1 || string.IsNullOrEmpty(_startupPresenter.SelectedUser.Password))
                    {
                        _redefinePassword = true;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only. The view polls or binds to it to know when the connection test's worker has
        /// completed.
        /// </summary>
        public bool DatabaseTestFinished
        {
            get { return _databaseTestFinished; }
        }

        public int StartupMaxCounter
        {
            get { return _startupMaxCounter; }
            set
            {
                _startupMaxCounter = value;
                SetProperty(ref _splashMaxCounter, value, "StartupMaxCounter");
                RaisePropertyChanged("StartupMaxCounter");
            }
        }

        public int StartupCurrentCount
        {
            get { return _startupCurrentCount; }
            set
            {
                _startupCurrentCount = value;
                SetProperty(ref _splashMaxCounter, value, "StartupCurrentCount");
                RaisePropertyChanged("StartupCurrentCount");
            }
        }

        /// <summary>
        /// Turning this on calls StartupInitialization, which turns on the login panel. The login
        /// helper then sets this flag back to false without a further cascade.
        /// </summary>
        public bool IsStartupInitialize
        {
            get { return _isStartupInitialize; }
            set
            {
                _isStartupInitialize = value;
                SetProperty(ref _isStartupInitialize, value, "IsStartupInitialize");
                RaisePropertyChanged("IsStartupInitialize");
                if (value)
                {
                    StartupInitialization();
                }
            }
        }

        public String ProgTitle
        {
            get { return _progTitle; }
            set
            {
                _progTitle = value;
                RaisePropertyChanged("ProgTitle");
            }
        }

        public String Title
        {
            get { return Localization.Language.Translate(31116); }
        }

        public String Services
        {
            get { return _services; }
            set
            {
                _services = value;
                RaisePropertyChanged("Services");
            }
        }

        public String Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        public String Copyright
        {
            get
            {
                return _copyright;
            }
            set
            {
                _copyright = value;
                RaisePropertyChanged("Copyright");
            }
        }

        public String LoadingUser
        {
            get
            {
                return _loadingUser;
            }
            set
            {
                _loadingUser = value;
                RaisePropertyChanged("LoadingUser");
            }
        }

        /// <summary>
        /// ServiceName is raised here as well, so the product name refreshes whenever the fiscal
        /// information text changes.
        /// </summary>
        public String InformationText
        {
            get { return _informationText; }
            set
            {
                _informationText = value;
                RaisePropertyChanged("InformationText");
                RaisePropertyChanged("ServiceName");
            }
        }

        public String PostNumber
        {
            get
            {
                return _postNumber;
            }
            set
            {
                _postNumber = value;
                RaisePropertyChanged("PostNumber");
            }
        }

        /// <summary>
        /// The order matters. Demo licenses must be in _startupData before anything reads
        /// LicenseList. The presenter must exist before the command takes its CanExecute. The
        /// labels read the presenter's TerminalId.
        /// </summary>
        public StartupViewModel()
        {
            _startupData = new StartupData();
            _startupPresenter = new StartupPresenter();

            LoadDemoLicenses();
            // The license state returned here is discarded. The call is made for its effect on the
            // presenter.
            LoadLicense();

            this.RaisePropertyChanged("TerminalId");

            // The command runs the do-nothing Dummy action. Its availability is delegated to the
            // presenter.
            _buttonCommand = new DelegateCommand<CommandParameter>("startupButtons", Dummy);
            _buttonCommand.CanExecuteDelegate = _startupPresenter.CanExecute;

            LoadLabelsLogin();

            //Init Bootsplash Events
            Db.IncrementedSplash += OnIncrementedSplash;
            // Splash progress comes from Db, GlobalVars and the presenter, and all of them feed
            // the same three handlers. Their counts and messages therefore share one progress bar.
            Db.SetSplashCounter += OnSetSplashCounter;
            GlobalVars.IncrementedSplash += OnIncrementedSplash;
            GlobalVars.SetSplashCounter += OnSetSplashCounter;
            GlobalVars.ResetSplashCounter += OnResetSplashCounter;
            Db.ResetSplashCounter += OnResetSplashCounter;

            // Offline database status changes are shown both as the general operation message and
            // as a splash step.
            OfflineDatabaseManager.StatusChanged += OfflineDatabaseManager_StatusChanged;

            _startupPresenter.IncrementedSplash += OnIncrementedSplash;
            _startupPresenter.SetSplashCounter += OnSetSplashCounter;
            _startupPresenter.ResetSplashCounter += OnResetSplashCounter;
        }

        /// <summary>
        /// Detaches the handlers the constructor attached, so these event sources stop updating
        /// this instance after the startup view closes.
        /// </summary>
        public void CloseView()
        {
            //Close Bootsplash Events
            Db.IncrementedSplash -= OnIncrementedSplash;
            Db.SetSplashCounter -= OnSetSplashCounter;
            GlobalVars.IncrementedSplash -= OnIncrementedSplash;
            GlobalVars.SetSplashCounter -= OnSetSplashCounter;
            Db.ResetSplashCounter -= OnResetSplashCounter;

            OfflineDatabaseManager.StatusChanged -= OfflineDatabaseManager_StatusChanged;

            _startupPresenter.IncrementedSplash -= OnIncrementedSplash;
            _startupPresenter.SetSplashCounter -= OnSetSplashCounter;
            _startupPresenter.ResetSplashCounter -= OnResetSplashCounter;
        }

        /// <summary>
        /// Fills the login labels from the current constants and presenter. InitializeApplication
        /// calls it again after the terminal configuration is loaded.
        /// </summary>
        public void LoadLabelsLogin()
        {
            Version = Constant.ApplicationVersion;
            // A single leading space is added before the client's fiscal name.
            InformationText = " " + SolroMex.ClientFiscalName;
            PostNumber = _startupPresenter.TerminalId.ToString();
        }

        private void Dummy(CommandParameter param)
        {
        }

        /// <summary>
        /// Loads IniFile when it exists, and switches the translation language only if the stored
        /// language differs.
        /// </summary>
        public void InitLanguage()
        {
            if (IniFile.Exists())
            {
                IniFile.Load();

                // The comparison ignores case, so a stored language that differs only in letter
                // case keeps the current Languages instance.
                if (!Localization.Language.CurrentLanguage.Equals(IniFile.Lang, StringComparison.InvariantCultureIgnoreCase))
                {
                    Localization.Language = new Languages(IniFile.Lang);
                }
            }

            // DefaultXDProg is set to XDGCS whether or not the settings file was found.
            SolroMex.DefaultXDProg = XDProg.XDGCS;
        }

        /// <summary>
        /// Solicita a aplicação para iniciar
        /// </summary>
        public void InitializeApplication()
        {
            // Turning on the general wait panel runs SetGeneralWaitOperationVisible, which also
            // hides the offline mode panel before the check below reads that flag. This is how
            // RestartInOfflineMode gets past the check.
            GeneralOperationMessage = Localization.Language.Translate(30882); //"A carregar..."
            IsGeneralWaitOperationVisible = true;

            if (IsDatabaseOfflineModeVisible == false)
            {
                // Shared by both workers through the closures. It starts as ErrorChecking, and the
                // second worker does its work only when the first has left it at Exists.
                DatabaseCheckState state = DatabaseCheckState.ErrorChecking;

                // DoWork runs on a thread-pool thread, so the presenter calls and the property
                // changes inside it happen off the thread that started the worker.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    IsConfigNewDatabaseVisible = true;

                    // Each early outcome shows its panel and ends the worker, leaving state at
                    // ErrorChecking so the second worker does nothing.
                    StartupState appState = _startupPresenter.StartApplication();

                    // A first run or a new license starts the configuration wizard at the language
                    // step. Language is re-assigned so its notifications, including LicenseList,
                    // fire.
                    if (appState == StartupState.FirstRun || appState == StartupState.NewLicense)
                    {
                        IsConfigLanguageVisible = true;
                        Language = IniFile.Lang;
                        return;
                    }
                    else if (appState == StartupState.InvalidLicense || appState == StartupState.InvalidLicenseVersion)
                    {
                        IsLicenseErrorVisible = true;
                        return;
                    }
                    else if (appState == StartupState.ExpiredActiveProtection)
                    {
                        IsActiveProtectionExpiredVisible = true;
                        return;
                    }
                    else if (appState == StartupState.ConnectionRetriesExceeded)
                    {
                        IsDatabaseOfflineModeVisible = true;
                        return;
                    }

                    // Reaching here means StartApplication returned none of the early outcomes
                    // above. The database check then picks one of three paths: error, missing
                    // database or existing database.
                    state = _startupPresenter.DatabaseExists();
                    if (state == DatabaseCheckState.ErrorChecking)
                    {
                        IsDatabaseErrorVisible = true;
                        return;
                    }
                    else if (state == DatabaseCheckState.NotExists)
                    {
                        // Carregamento de demonstração existente
                        if (this.DemoData == null)
                        {
                            // Without demo data the user must choose a business model first. state
                            // stays NotExists, so the second worker does nothing.
                            IsConfigBusinessVisible = true;
                        }
                        else
                        {
                            // Shows the loading panel before the long load below, which creates
                            // the database from the demo data.
                            IsLoadingInitialConfigurations = true;

                            try
                            {
                                /* Erros são capturados aqui  */
                                _startupPresenter.LoadInitialDatabaseConfigurations();
                                // Setting state to Exists is what lets the completion handler go
                                // on to the login step after a new database was built.
                                state = DatabaseCheckState.Exists;
                            }
                            #region Catch errors
                            catch (MustUpdateVersionException)
                            {
                                // In this branch, each handler sets state to ErrorChecking after
                                // showing its panel. The second worker then does not open the
                                // login.
                                IsAutoUpdateVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (CountersNotSignedException)
                            {
                                IsCountersMessageVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (UnableToCheckMySQLServerConfigurationException)
                            {
                                _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38120); // Não foi possível validar as variáveis de configuração do MySQL Server.\n Certifique-se que o utilizador tem privilégios de SLAVE e que é feita a gestão da base de dados desta empresa apenas através de utilizadores autorizados.";
                                IsDatabaseErrorVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (MySqlServerLowerCaseTableNamesException)
                            {
                                _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38121);// O parâmetro lower_case_table_names do mysql-server não se encontra definido para 2. Contacte a sua empresa de informática e peça-lhe para definir o lower_case_table_names no ficheiro my.ini.\n\nSolicite à sua empresa de informática que reinicie o serviço MySQLServer após verificação do parâmetro.";
                                IsDatabaseErrorVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (MySqlServerInnoDbException)
                            {
                                _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38122);
                                IsDatabaseErrorVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (MySqlServerInvalidVersionException)
                            {
                                _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38123);
                                IsDatabaseErrorVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (MySqlServerNotRecommendedVersion)
                            {
                                // A MySQL version that is not recommended asks the user to
                                // continue or cancel instead of showing an error.
                                _startupPresenter.ContinueCancelMessage = Localization.Language.Translate(38124);

                                IsContinueCancelVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (MySqlServerUserWarningException ex)
                            {
                                // The warning text is taken straight from the exception message.
                                _startupPresenter.DefaultsWarning = ex.Message;
                                IsDefaultsWarningVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (ApplicationIsAlreadyUpdatingException ex)
                            {
                                // The translated text is formatted with the terminal reported by
                                // the exception as the one already updating.
                                _startupPresenter.DatabaseErrorDetail = String.Format(Localization.Language.Translate(39234), ex.TerminalUpdating); ;
                                IsDatabaseErrorVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (CriticalUpdateScriptException ex)
                            {
                                // The script identification from the exception is passed as the
                                // argument of the translated message.
                                _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(46063, new[] { ex.ScriptIdentification.ToString() });
                                IsDatabaseErrorVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                            }
                            catch (Exception ex)
                            {
                                // Any other exception shows its own message as the database error
                                // detail.
                                _startupPresenter.DatabaseErrorDetail = ex.Message;
                                IsDatabaseErrorVisible = true;
                                state = DatabaseCheckState.ErrorChecking;
                                return;
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // An existing database is loaded here. On success, users, user groups and
                        // terminal configuration are loaded before the worker ends with state
                        // still at Exists.
                        try
                        {
                            /* Erros são capturados aqui  */
                            _startupPresenter.LoadInitialDatabaseConfigurations();
                        }
                        #region Catch errors
                        catch (MustUpdateVersionException)
                        {
                            state = DatabaseCheckState.ErrorChecking;
                            IsAutoUpdateVisible = true;
                            return;
                        }
                        catch (CountersNotSignedException)
                        {
                            state = DatabaseCheckState.ErrorChecking;
                            IsCountersMessageVisible = true;
                            return;
                        }
                        catch (UnableToCheckMySQLServerConfigurationException)
                        {
                            _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38120); // Não foi possível validar as variáveis de configuração do MySQL Server.\n Certifique-se que o utilizador tem privilégios de SLAVE e que é feita a gestão da base de dados desta empresa apenas através de utilizadores autorizados.";
                            // For failures on an existing database, the error panel is told the
                            // user cannot go back.
                            CanReturnInDatabaseError = false;
                            IsDatabaseErrorVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                        }
                        catch (MySqlServerLowerCaseTableNamesException)
                        {
                            _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38121);// O parâmetro lower_case_table_names do mysql-server não se encontra definido para 2. Contacte a sua empresa de informática e peça-lhe para definir o lower_case_table_names no ficheiro my.ini.\n\nSolicite à sua empresa de informática que reinicie o serviço MySQLServer após verificação do parâmetro.";
                            CanReturnInDatabaseError = false;
                            IsDatabaseErrorVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                            return;
                        }
                        catch (MySqlServerInnoDbException)
                        {
                            _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38122);
                            CanReturnInDatabaseError = false;
                            IsDatabaseErrorVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                            return;
                        }
                        catch (MySqlServerInvalidVersionException)
                        {
                            _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(38123);
                            CanReturnInDatabaseError = false;
                            IsDatabaseErrorVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                            return;
                        }
                        catch (MySqlServerNotRecommendedVersion)
                        {
                            _startupPresenter.ContinueCancelMessage = Localization.Language.Translate(38124);
                            CanReturnInDatabaseError = false;
                            IsContinueCancelVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                            return;
                        }
                        catch (MySqlServerUserWarningException ex)
                        {
                            _startupPresenter.DefaultsWarning = ex.Message;
                            CanReturnInDatabaseError = false;
                            IsDefaultsWarningVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                            return;
                        }
                        catch (ApplicationIsAlreadyUpdatingException ex)
                        {
                            _startupPresenter.DatabaseErrorDetail = String.Format(Localization.Language.Translate(39234), ex.TerminalUpdating);
                            IsDatabaseErrorVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                            return;
                        }
                        catch (CriticalUpdateScriptException ex)
                        {
                            _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(46063, new[] { ex.ScriptIdentification.ToString() });
                            IsDatabaseErrorVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                        }
                        catch (Exception ex)
                        {
                            _startupPresenter.DatabaseErrorDetail = ex.Message;
                            IsDatabaseErrorVisible = true;
                            state = DatabaseCheckState.ErrorChecking;
                            return;
                        }
                        #endregion

                        // Each load step is announced through Db's splash event, so the bar
                        // advances by one step and shows the step name before that load runs.
                        Db.OnIncrementedSplash(this, new IncrementSplashArgs { Message = Localization.Language.Translate(39250) }); //"A carregar Utilizadores..."
                        GlobalVars.LoadListEmployees();
                        Db.OnIncrementedSplash(this, new IncrementSplashArgs { Message = Localization.Language.Translate(40583) }); // "A carregar Grupos de Utilizadores..."
                        GlobalVars.LoadListEmployeeGroup();
                        Db.OnIncrementedSplash(this, new IncrementSplashArgs { Message = Localization.Language.Translate(40584) }); // "A carregar Configuração do Terminal..."
                        GlobalVars.LoadTerminalConfig();
                        // Refreshes version, fiscal name and post number once the loads above have
                        // finished.
                        LoadLabelsLogin();
                    }
                };
                // The completion handler starts a second worker instead of doing the work itself,
                // so LoadInitialConfigurations also runs off the thread that receives the
                // completion.
                bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                    BackgroundWorker bw1 = new BackgroundWorker();
                    bw1.DoWork += (object sender1, DoWorkEventArgs e1) =>
                    {
                        // Only a database that already existed, or one just built from demo data,
                        // leads to the login and the full configuration load.
                        if (state == DatabaseCheckState.Exists)
                        {
                            try
                            {
                                // Setting this flag shows the login panel through
                                // StartupInitialization before LoadInitialConfigurations(true)
                                // runs. The user list is fetched for the login at that point.
                                IsStartupInitialize = true;
                                _startupPresenter.LoadInitialConfigurations(true);
                            }
                            catch (Exception ex)
                            {
                                // A failure here is also written to the log, and the database
                                // error panel replaces the login panel.
                                _startupPresenter.DatabaseErrorDetail = ex.Message;
                                Log.Write(ex);
                                IsDatabaseErrorVisible = true;
                            }
                        }
                    };
                    bw1.RunWorkerAsync();
                };
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// A null argument is ignored. Otherwise the status is turned into text by
        /// OfflineDatabaseManager, and the splash count advances by one step.
        /// </summary>
        private void OfflineDatabaseManager_StatusChanged(object sender, OfflineProgressArgs e)
        {
            if (e == null)
            {
                return;
            }

            string statusMessage = OfflineDatabaseManager.GetStatusMessage(e.Status);
            GeneralOperationMessage = statusMessage;
            SplashCurrentCount++;
            SplashMessage = statusMessage;

        }

        /// <summary>
        /// The offline setting is saved to the settings file before the startup sequence runs
        /// again.
        /// </summary>
        public void RestartInOfflineMode()
        {
            IniFile.IsOffline = true;
            IniFile.Save();
            InitializeApplication();
        }

        /// <summary>
        /// Runs the startup sequence again with the current settings, unchanged.
        /// </summary>
        public void RetryOnlineConnection()
        {
            InitializeApplication();
        }

        /// <summary>
        /// Returns the presenter's license state. The constructor calls it and ignores the result.
        /// </summary>
        public LicenseState LoadLicense()
        {
            return _startupPresenter.InitializeLicense();
        }

        /// <summary>
        /// A null argument is ignored. Setting the maximum also resets the current count to 0
        /// through the SplashMaxCounter setter.
        /// </summary>
        private void OnSetSplashCounter(object sender, SetSplashCounterArgs e)
        {
            if (e == null)
            {
                return;
            }

            SplashMaxCounter = e.Count;
        }

        /// <summary>
        /// Zeroes the count and sets a new maximum. For example, with Count 5 the bar goes to 0 of
        /// 5, and the maximum setter resets the count to 0 a second time.
        /// </summary>
        private void OnResetSplashCounter(object sender, SetSplashCounterArgs e)
        {
            if (e == null)
            {
                return;
            }

            SplashCurrentCount = 0;
            SplashMaxCounter = e.Count;
        }

        /// <summary>
        /// A null argument is ignored. For example, after a counter of 3, three increments show 3
        /// of 3, with the message of the last event.
        /// </summary>
        private void OnIncrementedSplash(object sender, IncrementSplashArgs e)
        {
            if (e == null)
            {
                return;
            }

            SplashCurrentCount++;
            SplashMessage = e.Message;
        }

        /// <summary>
        /// The presenter saves first, so the restarted startup sequence reads the new settings.
        /// </summary>
        public void SaveCurrentSettings()
        {
            _startupPresenter.SaveCurrentSettings();
            InitializeApplication();
        }

        /// <summary>
        /// Forwards to the presenter. It does not restart the startup sequence.
        /// </summary>
        public void SaveInitialUserIdSettings()
        {
            _startupPresenter.SaveInitialUserIdSettings();
        }

        /// <summary>
        /// Hides the configuration, loading, error, offline, login, general wait, license and
        /// testing panels. It leaves the counters, continue, defaults and update panels as they
        /// are.
        /// </summary>
        private void SetIsWaitingVisible()
        {
            _isWaitingVisible = true;
            IsConfigLanguageVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigMySqlVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigNewDatabaseVisible = false;
            IsLoadingInitialConfigurations = false;
            IsDatabaseErrorVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsLoginVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
        }

        private void SetConfigLanguageVisible()
        {
            _isConfigLanguageVisible = true;
            IsConfigApplicationVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigMySqlVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigNewDatabaseVisible = false;
            IsLoadingInitialConfigurations = false;
            IsDatabaseErrorVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsLoginVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// When the license file is an empty or blank string and licenses exist, the last entry
        /// becomes the default. With three entries, the one at index 2 is chosen. A null license
        /// file is left unchanged.
        /// </summary>
        private void SetConfigApplicationVisible()
        {
            if (_startupPresenter.LicenseFile != null && _startupPresenter.LicenseFile.Trim() == "" && LicenseList.Count > 0)
            {
                _startupPresenter.LicenseFile = LicenseList[LicenseList.Count - 1].Value;
            }
            RaisePropertyChanged("LicenseFile");

            _isConfigApplicationVisible = true;
            IsConfigLanguageVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigMySqlVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigNewDatabaseVisible = false;
            IsLoadingInitialConfigurations = false;
            IsDatabaseErrorVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsLoginVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// When the model is still EN_UK, the last business model in the list is chosen, and then
        /// the last demo for it. Because of this order, AvailableDemos reflects the newly chosen
        /// model.
        /// </summary>
        private void SetConfigBusinessVisible()
        {
            RaisePropertyChanged("BusinessModelList");
            if (this.BusinessModel == BusinessModel.EN_UK && BusinessModelList.Count > 0)
            {
                this.BusinessModel = BusinessModelList[BusinessModelList.Count - 1].Key;
                if (AvailableDemos.Count > 0)
                    this.DemoCode = AvailableDemos[AvailableDemos.Count - 1].Key;
            }

            _isConfigBusinessVisible = true;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigMySqlVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigNewDatabaseVisible = false;
            IsLoadingInitialConfigurations = false;
            IsDatabaseErrorVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsLoginVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsContinueCancelVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Both sub-panel flags are cleared first, so at most one of them is on after the switch
        /// below.
        /// </summary>
        private void SetConfigDatabaseVisible()
        {
            _isConfigDatabaseVisible = true;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsLoadingInitialConfigurations = false;
            IsDatabaseErrorVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsLoginVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsContinueCancelVisible = false;
            IsWaitingVisible = false;

            // The sub-panel follows IniFile.DbType. Any type other than MYSQL or SQLITE shows
            // neither.
            switch (RalnoRa.Utils.IniFile.DbType)
            {
                case DbTypes.MYSQL:
                    IsConfigMySqlVisible = true;
                    break;
                case DbTypes.SQLITE:
                    IsConfigSqliteVisible = true;
                    break;
            }
        }

        /// <summary>
        /// Writes both its own flag and the database flag directly, so the database panel stays on
        /// without running its helper.
        /// </summary>
        private void SetConfigMySqlVisible()
        {
            _isConfigMySqlVisible = true;
            _isConfigDatabaseVisible = true;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigSqliteVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Same as the MySQL variant, but for the SQLite sub-panel. Only the MySQL flag is cleared
        /// among the sub-panels.
        /// </summary>
        private void SetConfigSqliteVisible()
        {
            _isConfigSqliteVisible = true;
            _isConfigDatabaseVisible = true;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigMySqlVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Does not hide the loading, database error, login or defaults warning panels.
        /// </summary>
        private void SetConfigNewDatabaseVisible()
        {
            _isConfigNewDatabaseVisible = true;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Hides the login panel together with the configuration, error and message panels while
        /// the initial data is loaded.
        /// </summary>
        private void SetLoadInitialConfigurationsLoad()
        {
            _isLoadingInitialConfigurations = true;
            IsLoginVisible = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// DatabaseErrorDetail is raised last, so the panel that just became visible reads the
        /// detail set before the flag was turned on.
        /// </summary>
        private void SetDatabaseErrorVisible()
        {
            _isDatabaseErrorVisible = true;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
            RaisePropertyChanged("DatabaseErrorDetail");
        }

        /// <summary>
        /// Also hides the database error panel, so the offline prompt replaces any earlier error.
        /// </summary>
        private void SetDatabaseOfflineModeVisible()
        {
            _isDatabaseOfflineModeVisible = true;
            IsDatabaseErrorVisible = false;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsWaitingVisible = false;

        }

        /// <summary>
        /// Sets both the shared license flag and the active protection flag before raising
        /// LicenseErrorDetail, so the getter picks the active protection text.
        /// </summary>
        private void SetActiveProtectionErrorVisible()
        {
            _isLicenseErrorVisible = true;
            _isActiveProtectionErrorVisible = true;
            IsDatabaseErrorVisible = false;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
            RaisePropertyChanged("LicenseErrorDetail");
        }

        /// <summary>
        /// Clears the active protection flag before raising LicenseErrorDetail, so the getter falls
        /// back to the presenter's license error.
        /// </summary>
        private void SetLicenseErrorVisible()
        {
            _isLicenseErrorVisible = true;
            _isActiveProtectionErrorVisible = false;
            IsDatabaseErrorVisible = false;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
            RaisePropertyChanged("LicenseErrorDetail");
        }

        /// <summary>
        /// Fetches users again each time, sorts them by Name when any exist, and keeps a null or
        /// empty result as it is. The selection is then re-announced against the new list.
        /// </summary>
        private void SetLoginVisible()
        {
            var userList = StartupPresenter.GetUsersList();
            if (userList != null && userList.Count > 0)
            {
                _users = userList.OrderBy(x => x.Name).ToList();
            }
            else
            {
                _users = userList;
            }

            RaisePropertyChanged("UsersList");
            RaisePropertyChanged("SelectedUser");

            _isLoginVisible = true;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsDatabaseErrorVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsTestingConnectionVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Hides the database configuration panel, among others, while the connection test runs.
        /// </summary>
        private void SetTestingConnectionVisible()
        {
            _isTestingConnectionVisible = true;
            IsLoginVisible = false;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsDatabaseErrorVisible = false;
            IsGeneralWaitOperationVisible = false;
            IsLicenseErrorVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Does not change the testing connection panel.
        /// </summary>
        private void SetGeneralWaitOperationVisible()
        {
            _isGeneralWaitOperationVisible = true;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsDatabaseErrorVisible = false;
            IsLoginVisible = false;
            IsLicenseErrorVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Records in GlobalVars that the counters message was shown.
        /// </summary>
        private void SetCountersMessageVisible()
        {
            GlobalVars.GlobalShownCountersMessage = true;
            _isCountersMessageVisible = true;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsDatabaseErrorVisible = false;
            IsLoginVisible = false;
            IsLicenseErrorVisible = false;
            IsStartupInitialize = false;
            IsAutoUpdateVisible = false;
            IsContinueCancelVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Records in GlobalVars that the MySQL version check was shown, then raises the message
        /// text after the panel switch.
        /// </summary>
        private void SetContinueCancelVisible()
        {
            GlobalVars.GlobalShownMySqlVersionCheck = true;
            _isContinueCancelVisible = true;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsDatabaseErrorVisible = false;
            IsLoginVisible = false;
            IsLicenseErrorVisible = false;
            IsStartupInitialize = false;
            IsAutoUpdateVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
            RaisePropertyChanged("ContinueCancelMessage");
        }

        /// <summary>
        /// Records in GlobalVars that the MySQL user check was shown, then raises the warning text
        /// after the panel switch.
        /// </summary>
        private void SetDefaultsWarningVisible()
        {
            GlobalVars.GlobalShownMySqlUserCheck = true;
            _isDefaultsWarningVisible = true;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsDatabaseErrorVisible = false;
            IsLoginVisible = false;
            IsLicenseErrorVisible = false;
            IsStartupInitialize = false;
            IsAutoUpdateVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
            RaisePropertyChanged("DefaultsWarning");
        }

        /// <summary>
        /// Does not change the continue, defaults warning or testing panels.
        /// </summary>
        private void SetAutoUpdateVisible()
        {
            _isAutoUpdateVisible = true;
            IsLoadingInitialConfigurations = false;
            IsConfigNewDatabaseVisible = false;
            IsConfigBusinessVisible = false;
            IsConfigApplicationVisible = false;
            IsConfigLanguageVisible = false;
            IsConfigDatabaseVisible = false;
            IsConfigSqliteVisible = false;
            IsConfigMySqlVisible = false;
            IsDatabaseErrorVisible = false;
            IsLoginVisible = false;
            IsLicenseErrorVisible = false;
            IsStartupInitialize = false;
            IsCountersMessageVisible = false;
            IsDatabaseOfflineModeVisible = false;
            IsWaitingVisible = false;
        }

        /// <summary>
        /// Stores the presenter's demo licenses in _startupData, where LicenseList reads them.
        /// </summary>
        private void LoadDemoLicenses()
        {
            _startupData.DemoLicenses = _startupPresenter.GetDemoLicenses();
        }

        /// <summary>
        /// Forwards the typed password to the presenter, which checks it against the selected user.
        /// </summary>
        public Boolean ValidateSelectedUser(string password)
        {
            return _startupPresenter.ValidateSeletedUser(password);
        }

        public void CancelStartupConfigurations()
        {
            _startupPresenter.CancelStartupConfigurations();
        }

        /// <summary>
        /// The connection is tested on a background worker. The view follows DatabaseTestFinished
        /// and DatabaseErrorDetail to learn the result.
        /// </summary>
        public void TestDatabaseConnection()
        {
            // Raising the connection fields first makes the view push its current entries before
            // they are copied into IniFile.
            RaisePropertyChanged("DatabaseServer");
            RaisePropertyChanged("DatabaseName");
            RaisePropertyChanged("DatabasePort");
            RaisePropertyChanged("DatabaseUser");
            RaisePropertyChanged("DatabasePassword");

            IsTestingConnectionVisible = true;
            // Saved so it can be restored in the worker's finally block, whatever the test
            // outcome.
            String originalDatabaseName = IniFile.DbName;
            bool connectionOk = false;

            // The test connects to information_schema, which MySQL servers provide, so the server
            // and credentials can be checked whether or not the configured database exists. The
            // server, port, user and password copied here stay in IniFile after the test.
            IniFile.DbName = "information_schema";
            IniFile.DbServer = DatabaseServer;
            IniFile.DbPort = DatabasePort;
            IniFile.DbUser = DatabaseUser;
            IniFile.DbPassword = DatabasePassword;

            // The progress text is shown through the error detail field, which the worker later
            // overwrites with the result.
            _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(32777); // "A testar ligação à base de dados..."
            RaisePropertyChanged("DatabaseErrorDetail");

            _databaseTestFinished = false;
            RaisePropertyChanged("DatabaseTestFinished");

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object sendre1, DoWorkEventArgs e1) =>
            {
                try
                {
                    // The detail is cleared first, so after a failure it holds only what
                    // InitializeDatabaseConnection wrote during this attempt.
                    _startupPresenter.DatabaseErrorDetail = "";
                    connectionOk = _startupPresenter.InitializeDatabaseConnection();
                    if (connectionOk)
                    {
                        _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(32778); // "Servidor ligado com sucesso."
                    }
                    else
                    {
                        // The translated failure line is placed above any detail the presenter
                        // recorded, separated by a newline.
                        _startupPresenter.DatabaseErrorDetail = Localization.Language.Translate(32779) + "\n" + _startupPresenter.DatabaseErrorDetail; // "Ocorreu um erro na ligação ao servidor."
                    }
                }
                catch (Exception ex)
                {
                    _startupPresenter.DatabaseErrorDetail = ex.Message;
                }
                finally
                {
                    // Runs on success, on failure and on exceptions, so the configured database
                    // name always comes back.
                    IniFile.DbName = originalDatabaseName;
                }
            };
            // Raises the finished flag and the final detail once the worker's work has ended.
            bw.RunWorkerCompleted += delegate (object sendre1, RunWorkerCompletedEventArgs e1)
            {
                Console.WriteLine("Finished!" + _startupPresenter.DatabaseErrorDetail);
                _databaseTestFinished = true;
                RaisePropertyChanged("DatabaseTestFinished");
                RaisePropertyChanged("DatabaseErrorDetail");
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Only turns on the login panel. Its helper loads the users.
        /// </summary>
        public void StartupInitialization()
        {
            IsLoginVisible = true;
        }

        /// <summary>
        /// True only when SolroMex.ClientCountryCode equals 244 and the program line is XDPalanca.
        /// SplashImage gives this check priority over the program type.
        /// </summary>
        public bool IsPalanca
        {
            get
            {
                return SolroMex.ClientCountryCode == 244 && SolroMex.XDProgramLine == XDProgLine.XDPalanca;
            }
        }
    }
}
