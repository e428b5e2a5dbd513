/*
 * Holds a deep copy of one selected UserBE for editing, exposes its fields to data binding and
 * raises property-change notifications after each change. Every load goes through the User setter.
 * It copies the entity, loads its email configurations and stored picture, records the record's
 * list position for navigation and passes the copy to SetModel. NewEntity, UserId, UpdateModel and
 * the Navigate methods all reach it. SaveEntity checks permissions and validation, writes or
 * removes the picture resources, then saves the user and its email configurations and refreshes
 * the session user when the edited record is the logged-in one. Other members drive password
 * dialogs through RequestChangePassword, open a budget view, geocode the address, fill fields from
 * a citizen card, check the commission for IDataErrorInfo and supply map-qualifier settings.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports.MapControl;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class UserViewModel : EntityViewModel<UserBE>, IDataErrorInfo, IExtendableScriptEnabled, IMapQualifier
    {
        /// <summary>
        /// True while the edited record has not been saved yet. Only IsNew writes it.
        /// SensitiveDataEntityValue, Title, CanExecute, the UserId setter and the Can checks read
        /// it.
        /// </summary>
        private bool _isnew = false;

        /// <summary>
        /// Map of country code to name from Localization.GetISO31661Alpha2, filled once in the
        /// constructor. The Country property looks names up here and falls back to the client
        /// country when the user's code is missing or unknown.
        /// </summary>
        private Dictionary<string, string> _countries;

        /// <summary>
        /// Built on the first read of Menu and cached, so the password and budget groups are added
        /// only once.
        /// </summary>
        private MenuGroups _menu;

        /// <summary>
        /// Event to request to change the password
        /// </summary>
        public System.EventHandler<RequestChangePasswordEventArgs> RequestChangePassword;

        /// <summary>
        /// Event to request to config the email
        /// </summary>
        public System.EventHandler<RequestEventArgsViewModel> RequestEmailConfig;

        private List<EmailConfigurationUsage> _emailConfigUsage;

        private int _selectEmailFunc;

        /// <summary>
        /// Picture stream of the loaded user. The UserPicture getter rewinds it before and after
        /// building a bitmap, so each reader starts at position 0.
        /// </summary>
        private Stream _userPicture;
        private Bitmap _userBitmap;

        /// <summary>
        /// True when the current picture came from the picture store and has not been replaced
        /// since. SaveEntity skips every picture write while it is true, and sets it to true after
        /// each save attempt.
        /// </summary>
        private bool _loadedPicsFromResource = false;

        /// <summary>
        /// Zero-based position of the loaded user in the presenter's ordered list. CanExecute and
        /// the Navigate methods compare it against LastUserIndex. A new record is placed at
        /// LastUserIndex + 1.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Set by UpdateModel when the record was filled from an entity model. While it and _isnew
        /// are both true, changing UserId only renumbers the current copy. The User setter resets
        /// it to false.
        /// </summary>
        private bool _isModel;

        /// <summary>
        /// Groups for the selector: a detached copy of the global employee groups with an Id 0
        /// entry inserted first.
        /// </summary>
        private List<UserGroupBE> _userGroups = new List<UserGroupBE>();

        private DelegateCommand<CommandParameter> _geoLocalizer;

        public override string ColumnGenerator => "columnGeneratorStyleWithWidth";

        /// <summary>
        /// Builds the view model for a single-record view rather than an entity list.
        /// </summary>
        public UserViewModel()
            : this(false)
        {
        }

        /// <summary>
        /// Working copy bound to the view. The User setter replaces it with a JSON round-trip copy,
        /// so edits stay on this object and do not reach the object the caller passed in.
        /// </summary>
        private UserBE _user = new UserBE();

        private UserPresenter _presenter = new UserPresenter();

        /// <summary>
        /// Accounts for the cashier selector: an Id 0 entry first, then the global business
        /// accounts whose Type is 1.
        /// </summary>
        private List<BusinessAccount> _businessCashierAccounts;

        private DelegateCommand<CommandParameter> _ccReader;

        /// <summary>
        /// True when the presenter reports no documents linked to the user. CanDeleteUser refuses
        /// deletion when it is false. The User setter refreshes it on each load.
        /// </summary>
        private bool _whithoutDocuments = true;
        /// <summary>
        /// Consent editor linked to the User property. It is created only for a single-record view,
        /// so it stays null when ForEntityList is true.
        /// </summary>
        private EntityConsentmentUCViewModel _entityConsentmentUCViewModel;

        /// <summary>
        /// Sets the view capabilities, builds the account and group lookups and the two commands,
        /// and creates the email provider. The User setter calls that provider, so it must exist
        /// before any user is assigned.
        /// </summary>
        public UserViewModel(bool forEntityList)
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            SupportsDigitalArchive = true;
            AllowEntityReports = true;

            _businessCashierAccounts = new List<BusinessAccount>();
            // The Id 0 entry sits ahead of the Type 1 accounts, so the selector has an entry that
            // refers to no real account.
            _businessCashierAccounts.Add(new BusinessAccount() { Id = 0, Name = Language.Translate(14053) });
            _businessCashierAccounts.AddRange(GlobalVars.GlobalListBusinessAccount.FindAll(x => x.Type == 1));
            _geoLocalizer = new DelegateCommand<CommandParameter>("GeoLocalize", GeoLocalize);
            _ccReader = new DelegateCommand<CommandParameter>("CitizenCardReader", ReadCC); 
            ForEntityList = forEntityList;
            _countries = Localization.GetISO31661Alpha2();
            FillUserGroups();
           _emailConfigUsageProvider = new EmailConfigurationUsageProvider();

            if (!ForEntityList)
            {
                _entityConsentmentUCViewModel = new EntityConsentmentUCViewModel();
                // Binds the consent editor's Model to this view model's User property, so it
                // follows each loaded user.
                LinkTo(_entityConsentmentUCViewModel, nameof(User), "Model", false);
            }
        }

        ~UserViewModel()
        {
            RequestChangePassword = null;
            RequestEmailConfig = null;
            _geoLocalizer = null;
            _ccReader = null;
        }

        private void FillUserGroups()
        {
            _userGroups = new List<UserGroupBE>();
            // Round-trips the global group list through JSON, so the selector gets its own
            // UserGroupBE objects. Inserting the Id 0 entry below therefore leaves the global list
            // unchanged.
            _userGroups.AddRange(JsonConvert.DeserializeObject<List<UserGroupBE>>(JsonConvert.SerializeObject(RalnoRa.Utils.GlobalVars.GlobalListEmployeeGroup)));
            _userGroups.Insert(0, new UserGroupBE() { Id = 0, Description = Language.Translate(32277) });
        }

        /// <summary>
        /// Runs only when address, state and country are all non-empty; otherwise it returns
        /// without a message. The connection is checked before the API key, so an offline machine
        /// shows the network message even when no key is configured.
        /// </summary>
        public void GeoLocalize(CommandParameter param)
        {
            try
            {
                if (User != null && !string.IsNullOrEmpty(User.Address) && !string.IsNullOrEmpty(User.State) &&
                    !string.IsNullOrEmpty(User.Country))
                {
                    string apiKey = GlobalVars.GlobalXConfigBE.OtherConfigurations.BingMapsApiKey;
                    if (NetworkUtils.CheckForInternetConnection(true))
                    {
                        if (!string.IsNullOrWhiteSpace(apiKey))
                        {
                            // Line breaks are stripped from the multi-line address before it is
                            // sent. The result is read as [0] latitude and [1] longitude. A null
                            // result leaves both fields as they were, with no message.
                            double[] coordinates =
                                Business.BingMaps.GetCoordinates(User.Address.Replace("\n", "").Replace("\r", ""), User.State,
                                    User.Country, apiKey);
                            if (coordinates != null)
                            {
                                // ToString uses the current culture, so under a comma-decimal
                                // culture 38,72 becomes "38.72" after the replace. The stored text
                                // keeps a dot as its separator.
                                User.Latitude = coordinates[0].ToString().Replace(",", ".");
                                User.Longitude = coordinates[1].ToString().Replace(",", ".");
                                RaisePropertyChanged("User");
                            }
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290),
                                Language.Translate(40090));
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290),
                            Language.Translate(13061));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from the geocoding call, is logged and shown with the
                // exception text appended.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290),
                    Language.Translate(32311) + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the user only for a saved record and null while the record is new.
        /// RaiseProperties notifies it on each load.
        /// </summary>
        public UserBE SensitiveDataEntityValue
        {
            get
            {
                if (!_isnew)
                {
                    return _user;
                }
                return null;
            }
        }

        /// <summary>
        /// Assigning a user loads a record. The value must be non-null, since its Id is read first.
        /// The setter copies it, refreshes the document flag, email configurations and picture,
        /// recalculates the list position and notifies the bound properties.
        /// </summary>
        public UserBE User
        {
            get
            {
                return _user;
            }

            set
            {
                // IsBeingEdited is reset first. CheckModelEdition runs only when Permission.Any is
                // true, so without any permission the flag stays false.
                IsBeingEdited = false;
                if (Permission.Any)
                {
                    CheckModelEdition(value.Id);
                }

                // The JSON round-trip gives a detached deep copy, and every later edit goes to
                // _user only.
                _user = JsonConvert.DeserializeObject<UserBE>(JsonConvert.SerializeObject(value));

                _whithoutDocuments = !_presenter.HasDocumentsAssociated(_user.Id);

                // With ?. a null list makes the comparison false, so a null EmailConfigs stays
                // null. Only an empty list is reloaded from the provider for this user's Id.
                if (User.EmailConfigs?.Count <= 0)
                {
                    User.EmailConfigs =
                        _emailConfigUsageProvider.GetAll(EmailEntityType.User, User.Id.ToString());
                }

                // The bitmap is cleared first, so an empty ThumbId or a missing stream leaves no
                // picture from the previous user. The resource flag becomes true only when a
                // bitmap was actually built from the stored thumbnail; otherwise the stream is
                // dropped.
                UserBitmap = null;
                _loadedPicsFromResource = false;
                if (!Equals(User.ThumbId, Guid.Empty))
                {
                    _userPicture = new PictureResourceManager().GetImageStream(User.ThumbId);
                    if (_userPicture != null)
                        UserBitmap = new Bitmap(_userPicture);
                    if (UserBitmap != null)
                        _loadedPicsFromResource = true;
                    else
                        _userPicture = null;
                }
                else
                {
                    _userPicture = null;
                }

                // Computed from the new copy, so navigation starts from the loaded user's
                // position. NewEntity and the Navigate methods overwrite it afterwards.
                _currentIndex = _presenter.GetUserIndex(_user);
                // Loading any record ends the entity-model mode that UpdateModel turns on.
                if (_isModel)
                {
                    _isModel = false;
                }
                SetModel(_user);
                RaiseProperties();
            }
        }

        /// <summary>
        /// Notifies every property derived from the user, including the email fields, permission
        /// flags, title, picture and country. A freshly loaded record then refreshes all its
        /// bindings in one pass.
        /// </summary>
        protected override void RaiseProperties()
        {
            RaisePropertyChanged("User");
            RaisePropertyChanged("UserId");
            RaisePropertyChanged("EmailConfigs");
            RaisePropertyChanged("EmailConfig");
            RaisePropertyChanged("EmailBody");
            RaisePropertyChanged("SmtpPassword");
            RaisePropertyChanged("SmtpUser");
            RaisePropertyChanged("SenderEmail");
            RaisePropertyChanged("SmtpPort");
            RaisePropertyChanged("SmtpServer");
            RaisePropertyChanged("UseSSL");
            RaisePropertyChanged("EmailSubject");
            RaisePropertyChanged("ReceiverEmail1");
            RaisePropertyChanged("ReceiverEmail2");
            RaisePropertyChanged("ReceiverEmail3");
            RaisePropertyChanged("ReceiverEmail4");
            RaisePropertyChanged("EnableGroupSelector");
            RaisePropertyChanged("Profile");
            RaisePropertyChanged("CanChangeIsAdmin");
            RaisePropertyChanged("CanChangeXDPermissions");
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged("UserPicture");
            RaisePropertyChanged("Country");
            RaisePropertyChanged("UserCommission");
            RaisePropertyChanged("IsSchedulerResource");

            RaisePropertyChanged("SensitiveDataEntityValue");
        }

        /// <summary>
        /// Command created in the constructor under the name GeoLocalize. It calls GeoLocalize with
        /// the command parameter.
        /// </summary>
        public DelegateCommand<CommandParameter> GeoLocalizer
        {
            get
            {
                return _geoLocalizer;
            }
            set
            {
                _geoLocalizer = value;
            }
        }

        /// <summary>
        /// Built from the base menu on the first read; later reads return the cached groups.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu;
            }
        }

        /// <summary>
        /// The getter returns 1 when _user is null. The setter acts only when the Id differs from
        /// the current one.
        /// </summary>
        public int UserId
        {
            get
            {
                if (_user != null)
                {
                    return _user.Id;
                }
                return 1;
            }
            set
            {
                if (_user != null && _user.Id != value)
                {
                    // A stored user with that Id is loaded. Otherwise a blank record with that Id
                    // is started, e.g. entering 42 with no user 42 gives a new UserBE with Id 42
                    // and IsNew true.
                    var user = _presenter.GetUser(value);
                    bool isNew = false;
                    if (user == null)
                    {
                        user = new UserBE();
                        user.Id = value;
                        isNew = true;
                    }
                    // IsNew is set before the branch, so _isnew in the check below already
                    // describes the requested Id.
                    IsNew = isNew;

                    // In entity-model mode with a free Id, only the Id of the current copy
                    // changes, which keeps the fields copied from the model. In every other case
                    // the loaded or blank user replaces it through the User setter.
                    if (_isModel && _isnew)
                    {
                        _user.Id = value;
                    }
                    else
                    {
                        User = user;
                    }

                    // Repeats the permission check against the requested Id. This also covers the
                    // entity-model branch, where the User setter did not run.
                    IsBeingEdited = false;
                    if (Permission.Any)
                    {
                        CheckModelEdition(user.Id);
                    }

                    RaisePropertyChanged("UserId");
                    RaisePropertyChanged("User");
                    RaisePropertyChanged("Country");
                    RaisePropertyChanged("ImagePath");
                    RaisePropertyChanged("EnableGroupSelector");
                    RaisePropertyChanged("Profile");
                    RaisePropertyChanged("CanChangeIsAdmin");
                    RaisePropertyChanged("CanChangeXDPermissions");
                    RaisePropertyChanged("UserCommission");
                }
            }
        }

        /// <summary>
        /// Each read rebuilds UserBitmap from the stream. The stream is rewound before and after,
        /// so both the bitmap and the caller read from the start.
        /// </summary>
        public Stream UserPicture
        {
            get
            {
                if (_userPicture != null)
                {
                    _userPicture.Position = 0;
                    UserBitmap = new Bitmap(_userPicture);
                    _userPicture.Position = 0;
                }

                return _userPicture;
            }
            // Replacing the stream marks the picture as not from the store, so the next save
            // writes it.
            set
            {
                _userPicture = value;
                _loadedPicsFromResource = false;
                RaisePropertyChanged("UserPicture");
            }
        }
        /// <summary>
        /// Bitmap that SaveEntity writes to the picture store. A null bitmap at save time, with a
        /// ThumbId set, deletes the stored picture and thumbnail.
        /// </summary>
        public Bitmap UserBitmap
        {
            get
            {
                return _userBitmap;
            }
            set
            {
                _userBitmap = value;
                RaisePropertyChanged("UserBitmap");
            }
        }
        /// <summary>
        /// Returns false when no user is loaded, and the setter then does nothing.
        /// </summary>
        public bool IsSchedulerResource
        {
            get
            {
                if (_user == null)
                    return false;
                return _user.IsSchedulerResource;
            }
            set
            {
                if (_user != null)
                {
                    // Turning the flag off also clears SchedulerOwnEvents when it is set, so a
                    // user that is not a resource does not keep that option.
                    if (!value)
                    {
                        if (_user.SchedulerOwnEvents)
                        {
                            _user.SchedulerOwnEvents = false;
                            RaisePropertyChanged("User");
                        }
                    }
                    _user.IsSchedulerResource = value;
                    RaisePropertyChanged("IsSchedulerResource");
                }
            }
        }

        /// <summary>
        /// Loads the camera settings on every read and reports whether at least one camera is
        /// listed.
        /// </summary>
        public bool ExistCameras
        {
            get
            {
                if (CamerasSettings.LoadCameras().Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Queries the scanner helper on every read, with no caching.
        /// </summary>
        public bool ExistScans
        {
            get
            {
                return WIAScanner.HaveScanners();
            }
        }

        /// <summary>
        /// Only an administrator can change the admin flag, and not on their own record. Reads
        /// _user.Id, so a user must be loaded.
        /// </summary>
        public bool CanChangeIsAdmin
        {
            get
            {
                return SystemSettings.CurrentUser.IsAdmin && SystemSettings.CurrentUser.Id != _user.Id;
            }
        }
        /// <summary>
        /// Disables the group selector when the record being edited is the logged-in user.
        /// </summary>
        public bool EnableGroupSelector
        {
            get
            {
                return SystemSettings.CurrentUser.Id != _user.Id;
            }
        }
        /// <summary>
        /// Depends only on the logged-in user being an administrator, not on the edited record.
        /// </summary>
        public bool CanChangeXDPermissions
        {
            get
            {
                return SystemSettings.CurrentUser.IsAdmin;
            }
        }

        /// <summary>
        /// True when XDActualProgramLine equals 999999999, or when any configured document series
        /// has a certification number equal to one of the two program certification numbers. False
        /// when the series list is null or nothing matches.
        /// </summary>
        public bool CanShowXDPermissions
        {
            get
            {
                if ((int)SolroMex.XDActualProgramLine == 999999999)
                    return true;

                if (GlobalVars.GlobalListXConfigDocumentsSeries != null)
                {
                    // The two certification numbers are fetched once per read, then each series is
                    // compared against both and the first match returns.
                    int[] certNumbers = new[]
                    {
                        XDCrypt.GetInstance().GetProgramCertificationNumber(XDProg.PEOPLEENTERPRISE),
                        XDCrypt.GetInstance().GetProgramCertificationNumber(XDProg.RalnoRa)
                    };

                    for (int j = 0; j < GlobalVars.GlobalListXConfigDocumentsSeries.Count; j++)
                    {
                        for (int i = 0; i < certNumbers.Length; i++)
                        {
                            if (GlobalVars.GlobalListXConfigDocumentsSeries[j].CertificationNumber == certNumbers[i])
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True only for a saved record whose Id, as text, equals the key, and only when
        /// Permission.Any is set. The key is cast to string, so a non-string key throws into the
        /// catch and returns false: "7" matches user 7, but the int 7 does not.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string userIdToSearch = (string)(KeyId);
                string userIdString = _user.Id.ToString();
                return (_user != null &&
                        !_isnew &&
                        userIdString == userIdToSearch &&
                        Permission.Any);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Dictionary<string, string> Countries => _countries;

        /// <summary>
        /// Postal-code pattern for the user's current country, recomputed on each read.
        /// </summary>
        public string PostCodeRegex => Localization.GetCountryPostalCodeRegex(_user.Country);

        public List<UserGroupBE> UserGroups
        {
            get { return _userGroups; }

            set { _userGroups = value; }
        }

        public string CountryLabel
        {
            get
            {
                if (_user != null)
                {
                    return _user.Country;
                }
                return "";
            }
        }

        /// <summary>
        /// Returns the user's code and its name when the code is in Countries. A null or empty code
        /// is looked up as "", which, like any unknown code, falls back to the client country's
        /// code. That fallback also writes the code into _user.Country, so reading this property
        /// can change the record. The indexer throws if the client code is not in the map.
        /// </summary>
        public KeyValuePair<string, string> Country
        {
            get
            {
                // ContainsKey throws on null, so a null code is replaced by "" before the lookup.
                if (Countries.ContainsKey(string.IsNullOrEmpty(User.Country) ? "" : User.Country))
                {
                    return new KeyValuePair<string, string>(User.Country, Countries[User.Country]);
                }
                else
                {
                    var defaultCountry =
                        new KeyValuePair<string, string>(Localization.GetCountryCode(SolroMex.ClientCountryCode),
                            Countries[Localization.GetCountryCode(SolroMex.ClientCountryCode)]);
                    _user.Country = defaultCountry.Key;
                    return defaultCountry;
                }
            }
            // Only the code is stored on the user; the name is looked up again on the next read.
            set
            {
                User.Country = value.Key;
                RaisePropertyChanged("Country");
                RaisePropertyChanged("IsPT");
            }
        }

        public List<BusinessAccount> BusinessCashierAccounts
        {
            get
            {
                return _businessCashierAccounts;
            }
        }

        /// <summary>
        /// Negative values are stored as entered. Error then returns a message and SaveEntity
        /// refuses to save until the value is corrected.
        /// </summary>
        public decimal UserCommission
        {
            get
            {
                return _user.Commission;
            }
            set
            {
                _user.Commission = value;
                RaisePropertyChanged("UserCommission");
            }
        }

        /// <summary>
        /// Passes _isnew and two captions to Utils.SetTitle; the second joins a translated label,
        /// ": " and the user's name. Empty when no user is loaded.
        /// </summary>
        public override string Title
        { 
            get
            {
                if (_user != null)
                {
                    return Utils.Utils.SetTitle(_isnew, Language.Translate(32382), Language.Translate(6006) + ": " + _user.Name);
                }
                else
                    return string.Empty;
            }
        }

        public override UserBE Model
        {
            get { return _user; }
        }

        public override PresenterBase<UserBE> Presenter
        {
            get { return _presenter; }
        }

        /// <summary>
        /// Decides command availability without showing messages. A null parameter or an unknown
        /// action is allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
            {
                return true;
            }

            switch (param.Action)
            {
                case "save":
                    return CanSaveUser(false);
                case "delete":
                    return CanDeleteUser(false);
                case "resetPassword":
                    return CanResetPasswordUser(false);
                case "changePassword":
                    return CanChangePasswordUser(false);
                // && binds tighter than ||, so a new record enables all four navigation actions
                // whatever its index. Otherwise next and last need a position before
                // LastUserIndex, and previous and first need one after 0. With LastUserIndex 4 and
                // index 4, next and last are disabled while previous stays enabled. An empty list
                // (-1) disables them.
                case "next":
                    return _currentIndex < _presenter.LastUserIndex && _presenter.LastUserIndex >= 0 || _isnew;
                case "previous":
                    return _currentIndex > 0 && _presenter.LastUserIndex >= 0 || _isnew;
                case "first":
                    return _currentIndex > 0 && _presenter.LastUserIndex >= 0 || _isnew;
                case "last":
                    return _currentIndex < _presenter.LastUserIndex && _presenter.LastUserIndex >= 0 || _isnew;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Pushes pending view edits into the model first, so the checks below see the latest
        /// values. The order is: permission checks with messages, the Error text, the confirmation
        /// prompt, then Validate.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            RaiseForceCommitEditing();

            if (!CanSaveUser(true))
            {
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(Error))
                {
                    MessageResult answer = MessageResult.None;
                    string action = string.Empty;
                    // An ExtraData of "onClose" marks a save triggered by closing the view. It
                    // skips the prompt and counts as Yes.
                    try
                    {
                        if (param != null && param.ExtraData != null)
                        {
                            action = param.ExtraData.ToString();
                        }
                    }
                    catch
                    {
                        //Ignore
                    }
                    // Only edits of existing records ask for confirmation, and only when the
                    // logged-in user's preferences request it.
                    if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && action != "onClose")
                    {
                        answer = MessageDispatcher.Show(Language.Translate(32383),
                            Language.Translate(32384),
                            MessageButton.YesNo,
                            MessageImage.Question);
                    }
                    if (action == "onClose")
                    {
                        answer = MessageResult.Yes;
                    }

                    // Proceeds for a new record, a Yes answer or when confirmation is off. A No
                    // answer leaves the record unsaved, with no message.
                    if (_isnew || answer == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                    {

                        FunctionResponse response = Validate(param);
                        if (response.Success)
                        {
                            {
                                // Picture sync runs only when the picture is not the unchanged
                                // stored one. Existing ThumbId plus a bitmap updates both stored
                                // images. No ThumbId plus a bitmap saves a new picture, with [0]
                                // as PictureId and [1] as ThumbId. Existing ThumbId without a
                                // bitmap deletes both and clears the ids. Write errors are shown
                                // but do not stop the save.
                                if (!_loadedPicsFromResource)
                                {
                                    PictureResourceManager prm = new PictureResourceManager();

                                    if (!Equals(User.ThumbId, Guid.Empty) && UserBitmap != null)
                                    {
                                        try
                                        {
                                            prm.UpdatePicture(User.PictureId, User.ThumbId, UserBitmap);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageDispatcher.Show(ex.Message, Language.Translate(32290));
                                        }
                                    }

                                    // Runs after the update branch, which keeps ThumbId non-empty,
                                    // so at most one of the first two branches applies on a save.
                                    if (Equals(User.ThumbId, Guid.Empty) && UserBitmap != null)
                                    {
                                        try
                                        {
                                            var resourceIds = prm.SavePicture(UserBitmap, false);
                                            User.PictureId = resourceIds[0];
                                            User.ThumbId = resourceIds[1];
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageDispatcher.Show(ex.Message, Language.Translate(32290));
                                        }
                                    }

                                    if (!Equals(User.ThumbId, Guid.Empty) && UserBitmap == null)
                                    {
                                        prm.Delete<Guid>(User.ThumbId);
                                        prm.Delete<Guid>(User.PictureId);
                                        User.ThumbId = Guid.Empty;
                                        User.PictureId = Guid.Empty;
                                    }
                                }

                                // Set before the presenter save, so it stays true even when that
                                // save returns false.
                                _loadedPicsFromResource = true;
                                if (_presenter.Save(_user, _isnew))
                                {
                                    // Email configurations are saved only after the user. The
                                    // session user is replaced only when both saves succeed and
                                    // the edited record is the logged-in one.
                                    if (User.EmailConfigs != null && _emailConfigUsageProvider.Save(User.EmailConfigs))
                                    {
                                        if (SystemSettings.CurrentUser.Id == User.Id)
                                        {
                                            // The session's preferences are copied onto the saved
                                            // user before it replaces SystemSettings.CurrentUser,
                                            // so they survive the swap.
                                            User.Preferences = SystemSettings.CurrentUser.Preferences;
                                            GlobalVars.GlobalEmployeeNumber = User.Id;
                                            SystemSettings.CurrentUser = User;
                                        }
                                    }

                                    OnResponseSuccess();
                                    // Reads _isnew before IsNew is cleared below, so the choice
                                    // between the two message texts reflects the state before the
                                    // save.
                                    string message = Language.Translate(32385) + " \"" + _user.Name + "\" " + Language.Translate(_isnew ? 32386 : 32387);
                                    MessageDispatcher.ViewMessage(Language.Translate(32296), message);

                                    // From here the record counts as saved. SetModel and
                                    // OnEntitySaved receive the saved copy.
                                    IsNew = false;

                                    RaisePropertyChanged("UserId");
                                    RaisePropertyChanged("User");
                                    RaisePropertyChanged("ImagePath");
                                    RaisePropertyChanged("Country");
                                    RaisePropertyChanged("UserCommission");
                                    RaisePropertyChanged("Title");
                                    RaiseRefreshData();
                                    SetModel(_user);
                                    OnEntitySaved(_user);
                                }
                            }

                        }
                        else
                        {
                            OnResponseUnsuccess(response);
                        }
                    }
                }
                else
                {
                    // A non-empty Error, currently only a negative commission, is shown and
                    // nothing is saved.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception during saving is logged and replaced by a generic message.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32388));
            }
        }

        /// <summary>
        /// Runs only when CanCloseRecord agrees. It takes the next free Id from the presenter, sets
        /// MaxDiscount to 100, starts with an empty email list and makes the user a scheduler
        /// resource.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (CanCloseRecord())
            {
                try
                {
                    // The picture fields are cleared before the User setter runs. The setter also
                    // clears the bitmap and nulls the stream for an empty ThumbId.
                    _userPicture = null;
                    _userBitmap = null;
                    _loadedPicsFromResource = false;
                    User = new UserBE() { Id = _presenter.GetNextFreeUserId() };
                    _user.MaxDiscount = 100;
                    // Assigned after the setter ran, so the new record starts with no email
                    // configurations whatever the setter loaded.
                    _user.EmailConfigs = new List<EmailConfigurationUsage>();
                    IsNew = true;
                    // Overrides the index the setter computed. With LastUserIndex 4 the new record
                    // sits at 5, so navigation stays enabled only through _isnew, and next wraps
                    // to the first user.
                    _currentIndex = _presenter.LastUserIndex + 1;
                    // Set through the property, so its change notification is raised.
                    IsSchedulerResource = true;

                    RaisePropertyChanged("UserId");
                    RaisePropertyChanged("User");
                    RaisePropertyChanged("ImagePath");
                    RaisePropertyChanged("Country");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("Country");
                    RaisePropertyChanged("UserCommission");
                    RaisePropertyChanged("IsSchedulerResource");

                    SetModel(_user);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32389));
                }

                try
                {
                    // Extra fields are initialized in their own try, so a failure there shows its
                    // own message and keeps the new record.
                    NewExtraFieldsRegistries();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32390));
                }
            }
        }

        /// <summary>
        /// CanDeleteUser runs with messages. After a successful presenter delete, it removes the
        /// extra-field records, clears the model and asks the view to close. A false from Delete
        /// leaves the view open with no message, and exceptions reach the caller.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!CanDeleteUser(true))
            {
                return;
            }

            try
            {
                if (_presenter.Delete(_user))
                {
                    DeleteExtraFieldsRegistries();

                    RaisePropertyChanged("UserId");
                    RaisePropertyChanged("User");
                    RaisePropertyChanged("ImagePath");
                    RaisePropertyChanged("Country");
                    RaisePropertyChanged("UserCommission");
                    RaiseRefreshData();

                    SetModel(null);
                    CloseView(null);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override Type ModelType
        {
            get { return typeof(UserBE); }
        }

        /// <summary>
        /// Returns the base presenter
        /// </summary>
        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _user; }
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Determines if the user can be deleted
        /// </summary>
        private bool CanDeleteUser(bool showMessage = true)
        {
            // Missing delete permission is reported alone. Otherwise an edit in progress is
            // reported alone, or else a new record and linked documents can both be reported. The
            // offline reason is added in every case. Any reason blocks deletion, and with
            // showMessage true all of them are listed in one dialog.
            List<string> errors = new List<string>();
            if (!Permission.Delete)
                errors.Add(Language.Translate(32334));
            else
            {
                if (IsBeingEdited)
                    errors.Add(Language.Translate(32391));
                else
                {
                    if (User != null)
                    {
                        if (_isnew)
                            errors.Add(Language.Translate(32392));
                        if (!_whithoutDocuments)
                            errors.Add(Language.Translate(32393));
                    }
                }
            }
            if (GlobalVars.IsOffline)
            {
                errors.Add(Language.Translate(38543));
            }

            if (errors.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290),
                        Language.Translate(32394),
                        Language.Translate(32395),
                        errors,
                        ViewMessageImage.Warning,
                        false);
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Determines if the user can be saved
        /// </summary>
        private bool CanSaveUser(bool showMessage = true)
        {
            // The first four checks are exclusive, so only the first failing one is reported:
            // permission for new or edit, then an edit in progress, then an empty name. The
            // offline reason is added on top. An offline edit with an empty name and edit
            // permission gives two reasons.
            List<string> errors = new List<string>();
            if (_isnew && !Permission.New)
            {
                errors.Add(Language.Translate(32396));
            }
            else if (!_isnew && !Permission.Edit)
            {
                errors.Add(Language.Translate(32397));
            }
            else if (IsBeingEdited)
            {
                errors.Add(Language.Translate(32398));
            }
            else if (_user != null && string.IsNullOrEmpty(_user.Name))
            {
                errors.Add(Language.Translate(32399));
            }

            if (GlobalVars.IsOffline)
            {
                errors.Add(Language.Translate(38543));
            }

            if (errors.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290),
                        Language.Translate(32400),
                        Language.Translate(32401),
                        errors,
                        ViewMessageImage.Warning,
                        false);
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Determines if the current user can reset the selected password
        /// </summary>
        private bool CanResetPasswordUser(bool showMessage = true)
        {
            // Only an administrator may reset a password, and not their own. With no user loaded
            // the check passes.
            string errors = string.Empty;
            if (User != null)
            {
                if (!SystemSettings.CurrentUser.IsAdmin)
                {
                    errors += Language.Translate(32402);
                }
                else if (SystemSettings.CurrentUser.Id == _user.Id)
                {
                    errors += Language.Translate(32403);
                }
            }

            if (!string.IsNullOrEmpty(errors))
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), errors);
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Determines if the current user can change his password
        /// </summary>
        private bool CanChangePasswordUser(bool showMessage = true)
        {
            // A password can be changed only on the logged-in user's own record. With no user
            // loaded the check passes.
            string errors = string.Empty;
            if (User != null && SystemSettings.CurrentUser.Id != _user.Id)
            {
                errors += Language.Translate(32404);
            }

            if (!string.IsNullOrEmpty(errors))
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), errors);
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Both password menu buttons route here by action. Nothing opens for a new record or when
        /// no handler is attached to RequestChangePassword. A failed Can check shows its own
        /// message and returns.
        /// </summary>
        private void PasswordButton(CommandParameter param)
        {

            if (RequestChangePassword != null && !_isnew)
            {
                if (param.Action == "changePassword")
                {
                    if (CanChangePasswordUser())
                    {
                        PasswordWindow(false);
                        return;
                    }
                }
                else if (param.Action == "resetPassword")
                {
                    if (CanResetPasswordUser())
                    {
                        PasswordWindow(true);
                        return;
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290),
                        Language.Translate(32405));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290),
                    Language.Translate(32406));
            }
        }

        /// <summary>
        /// Reloads the user from the presenter first, so the dialog works on stored data and any
        /// unsaved edits in _user are discarded. This replaces _user without the copy or
        /// notifications of the User setter. Only when a handler sets Handled are the Id, Password
        /// and ChangePassword passed to UpdatePassword.
        /// </summary>
        private void PasswordWindow(bool isReset)
        {
            _user = _presenter.GetUser(_user.Id);
            RequestChangePasswordEventArgs args = new RequestChangePasswordEventArgs(_user, isReset);
            RequestChangePassword(this, args);
            if (args.Handled)
            {
                _presenter.UpdatePassword(_user.Id, _user.Password, _user.ChangePassword);
            }
        }

        /// <summary>
        /// Uses the view service registered for BudgetViewModel to open a
        /// UserFamiliesBudgetViewModel for the current user. A new view is created when both the
        /// view model and the preference allow multiple views, or when no view with that ViewId
        /// exists; otherwise the existing one is shown.
        /// </summary>
        private void ShowBudgetView(CommandParameter param)
        {
            try
            {
                var service = Services.ViewFactoryService.GetService(typeof(BudgetViewModel));
                if (service != null)
                {
                    UserFamiliesBudgetViewModel vm;
                    if (_user != null)
                    {
                        vm = new UserFamiliesBudgetViewModel(_user);
                    }
                    else
                    {
                        vm = new UserFamiliesBudgetViewModel();
                    }

                    if ((vm.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) ||
                        !service.ViewManager.ViewExists(vm.ViewId))
                    {
                        service.CreateOrAppendView(vm).Show();
                    }
                    else
                    {
                        service.ViewManager.ShowView(vm.ViewId, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported from the inner exception when there is one. An
                // XDGeneralException with both a help link and an action command gets a message
                // carrying them; the others get the plain text.
                if (ex.InnerException != null)
                {
                    Log.Write(ex.InnerException);
                    if (ex.InnerException is XDGeneralException)
                    {
                        var xdException = ex.InnerException as XDGeneralException;
                        if ((!string.IsNullOrEmpty(xdException.HelpLink)) && xdException.ActionCommand != null)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(32284), xdException.Message, xdException.HelpLink, xdException.ActionCommand, ViewMessageImage.Warning);
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                Language.Translate(32284),
                                Language.Translate(32758) + ":\n" +
                                xdException.Message);
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                            Language.Translate(32284),
                            Language.Translate(32758) + ":\n" +
                            ex.InnerException.Message);
                    }
                }
                else
                {
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                        Language.Translate(32284),
                        Language.Translate(32758) + ":\n" +
                        ex.Message);
                }

            }
        }

        /// <summary>
        /// Creates the menu for the view
        /// </summary>
        private void CreateMenu()
        {
            // Adds a password group and a budget group to the first group of the base menu, so the
            // base menu needs at least one group. The third argument of each password button
            // matches an action text that PasswordButton tests.
            _menu = base.Menu;

            MenuGroup fp = _menu.Items[0];

            //Here the password menu options are created
            MenuGroup passMenu = new MenuGroup("password", Language.Translate(31123));

            passMenu.Items.Add(CreateMenuButton("changePassword",
                Language.Translate(31124),
                "changePassword",
                "16x16/employee-key.png",
                "32x32/employee-key.png",
                PasswordButton));
            passMenu.Items.Add(CreateMenuButton("resetPassowrd",
                Language.Translate(31125),
                "resetPassword",
                "16x16/employee-lock.png",
                "32x32/employee-lock.png",
                PasswordButton));

            fp.Items.Add(passMenu);

            MenuGroup budgetMenu = new MenuGroup("Budget",
                Language.Translate(37691));

            budgetMenu.Items.Add(CreateMenuButton("UserFamiliesBudget",
                Language.Translate(37691) + " " + Language.Translate(4138),
                "showBudget",
                "16x16/report_graph.png",
                "32x32/report_graph.png",
                ShowBudgetView));

            fp.Items.Add(budgetMenu);
        }

        public DelegateCommand<CommandParameter> CitizenCardReader
        {
            get
            {
                return _ccReader;
            }
        }

        /// <summary>
        /// Requires the licensed module. It shows a waiting dialog, reads the card synchronously
        /// and copies the identity, photo and address fields onto the user. The identification
        /// number must parse as an Int32. The photo goes through UserPicture, so the next save
        /// writes it.
        /// </summary>
        private void ReadCC(CommandParameter obj)
        {
            if (!SolroMex.IsModuleActive(LicenseModules.FiscalAndLegalfixes))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905),
                    Language.Translate(42811));
                return;
            }

            CancellationTokenSource cancellationSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(42812), true);


            CitizenCardInfo cc = CCReader.ReadCard(out var response);

            if (cc != null)
            {
                _user.Name = cc.Name;
                _user.BI = Convert.ToInt32(cc.IdentificationNumber);
                _user.BirthDate = cc.DateOfBirth;
                _user.Vat = cc.Vat;
                UserPicture = cc.Photo;

                _user.Address = cc.FullAddress;
                _user.City = cc.City;
                _user.State = cc.State;
                _user.PostalCode = cc.PostalCode;

                _user.Country = cc.Country;

                RaisePropertyChanged("User");
                RaisePropertyChanged("Country");
            }
            // The waiting dialog is cancelled and disposed before any result message appears.
            if (cancellationSource != null)
            {
                cancellationSource.Cancel();
                cancellationSource.Dispose();
            }
            if (response.Success)
            {
                MessageDispatcher.ViewMessage(Language.Translate(41676), Language.Translate(42813));
            }
            else
            {
                // A failed read with an empty error list shows a generic warning. A null list or
                // one with entries goes to ShowErrorMessage.
                if (response.ErrorList != null && response.ErrorList.Count == 0)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905),
                        Language.Translate(42814));
                    return;
                }
                response.ShowErrorMessage(true, false);
            }
        }


        private EmailConfigurationUsageProvider _emailConfigUsageProvider;
        /// <summary>
        /// The setter stores a JSON deep copy of the given list on the user, so later changes to
        /// the caller's list do not reach the record.
        /// </summary>
        public List<EmailConfigurationUsage> EmailConfigs
        {
            get { return User.EmailConfigs; }
            set
            {
                User.EmailConfigs = JsonConvert.DeserializeObject<List<EmailConfigurationUsage>>(
                                    JsonConvert.SerializeObject(value));
                RaisePropertyChanged("EmailConfig");
            }
        }

        /// <summary>
        /// Does nothing when the list is empty (LastUserIndex -1). The index is set after the User
        /// setter, replacing the position the setter looked up.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.LastUserIndex >= 0)
            {
                User = _presenter.GetUserByIndex(0);
                _currentIndex = 0;

                IsNew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("UserID");
            }
        }

        /// <summary>
        /// Loads the user at LastUserIndex and sets the index to it after the setter, like
        /// NavigateFirst.
        /// </summary>
        protected override void NavigateLast()
        {
            if (_presenter.LastUserIndex >= 0)
            {
                User = _presenter.GetUserByIndex(_presenter.LastUserIndex);
                _currentIndex = _presenter.LastUserIndex;

                IsNew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("UserID");
            }
        }

        /// <summary>
        /// Wraps around: at the last position, or on a new record past the end, it loads the first
        /// user. With LastUserIndex 4 and index 5 after NewEntity, the next step loads index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastUserIndex >= 0 && _currentIndex < _presenter.LastUserIndex)
            {
                _currentIndex++;
                User = _presenter.GetUserByIndex(_currentIndex);

                IsNew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("UserID");
            }
            else
            {
                NavigateFirst();
            }
        }

        /// <summary>
        /// At index 0 it wraps to the last user, and on an empty list it does nothing.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastUserIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex--;
                User = _presenter.GetUserByIndex(_currentIndex);

                IsNew = false;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("UserID");
            }
            else
            {
                NavigateLast();
            }
        }

        /// <summary>
        /// Based only on the stored PictureId, not on the bitmap in memory.
        /// </summary>
        public bool HavePicture
        {
            get
            {
                if (_user.PictureId != Guid.Empty)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The binding key is the model's Id as text, or "" when there is no model.
        /// </summary>
        public override string[] BindingEntityKeysValues => new[] { Model != null ? Model.Id.ToString() : "" };
        public override Type ModelKeyType => Model.Id.GetType();
        public override string ModelKeyString => Model.Id.ToString();

        /// <summary>
        /// Entity-level error for IDataErrorInfo. SaveEntity refuses to save while it is non-empty,
        /// and only the commission is checked.
        /// </summary>
        public string Error
        {
            get
            {
                if (UserCommission < 0)
                {
                    return Language.Translate(32022);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Per-column error: only UserCommission is checked, with a message for negative values.
        /// Every other column returns "".
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if (columnName == "UserCommission")
                {
                    if (UserCommission < 0)
                        result = Language.Translate(31330);
                }
                return result;
            }
        }

        public override bool IsNew
        {
            get
            {
                return _isnew;
            }

            protected set
            {
                _isnew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        public override bool AllowEntityModel => true;

        /// <summary>
        /// Loads the given user as a template. It goes through the User setter, which resets
        /// _isModel, and then gets a fresh SchedulerResource so the copy does not reuse the
        /// source's value. Only afterwards is _isModel set, so the flag survives. Objects that are
        /// not UserBE are ignored.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is UserBE)
            {
                User = (UserBE)model;
                User.SchedulerResource= Guid.NewGuid();
                _isModel = isEntityModel;
            }
        }

        /// <summary>
        /// Copies only state, city and address. Postal code and country stay as they were.
        /// </summary>
        public void SetEntityAddress(EntityAddress entityAddress)
        {
            _user.State = entityAddress.State;
            _user.City = entityAddress.City;
            _user.Address = entityAddress.Address;
            RaisePropertyChanged("User");
        }
        List<System.Drawing.Color> _colors;
        /// <summary>
        /// Ignores the qualifier. It fetches a one-colour list, caches it in _colors for the Colors
        /// property and returns its only entry. Colors is null until this has run.
        /// </summary>
        public Color GetColor(object qualifier)
        {
            _colors = RalnoRa.Utils.MapControls.getColor(1);
            return _colors[0];
        }

        /// <summary>The legend shows the value of each colour's range.</summary>
        public string GetLegendCaption(double legendValue)
        {
            // Formats with the current culture's default double format.
            return legendValue.ToString();
        }

        /// <summary>
        /// Exposes the profile enum as an int for binding, with None when no user is loaded. The
        /// setter casts any int and is ignored without a user.
        /// </summary>
        public int Profile
        {
            get {
                if (_user != null)
                    return (int)_user.Profile;
                else
                    return (int)UserProfile.None;
            }
            set {
                if (_user != null)
                    _user.Profile = (UserProfile)value;
            }
        }

        public Type ScriptInterfaceType => typeof(IEntityScript);
        public EntityConsentmentUCViewModel EntityConsentmentUserControlViewModel => _entityConsentmentUCViewModel;

        /// <summary>
        /// Map-qualifier settings: a vectorized map labelled by Name, tooltips from the
        /// User_ToolTipTemplate key, legend captions on and a fixed width of 400.
        /// </summary>
        public string Header => Language.Translate(32153);
        public string Description => string.Empty;
        public string Format => string.Empty;
        public string QualifierField => "Name";
        public string ToolTipDataField => "UserBE";
        public string ToolTipContentTemplateKey => "User_ToolTipTemplate";
        public bool UseLegendCaption => true;

        public double Width => 400;

        /// <summary>
        /// Returns a new empty list on each read, so no value ranges are defined.
        /// </summary>
        public IEnumerable<double> Ranges => new List<double>();

        public IEnumerable<Color> Colors => _colors;

        public MapQualifierType Type => MapQualifierType.Vectorized;
    }
}
