/*
 * Holds the entity classes for users, user groups and warehouses, and a small record of a user's
 * connection. A user's effective permissions live in a private set of action keys. Either
 * ReloadPermissions overload builds that set from the group in GlobalVars.GlobalListEmployeeGroup
 * whose Id matches the user's GroupId. CheckActionPermission, IsDeliveryManOnly and
 * SensitiveDataLevel then read the set, and IsAdmin overrides every check, so for other users a
 * reload must run before any check. UserBE, UserGroupBE and WarehouseBE each store their hash code
 * when constructed; HasChanges compares against that value, and Clone makes a shallow
 * member-by-member copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Drawing;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    /// <summary>
    /// User entity: identity, contact data, boolean operation flags, printer selections and the
    /// action set that permission checks read. The attributes name Name as the description field
    /// and Id as the unique key.
    /// </summary>
    [DescriptionField("Name")]
    [HasSensitiveData]
    [ClassTranslation(30008, 32020)]
    [UniqueKeyId("Id")]
    public class UserBE : ExtendableObject, IEntityGeoLocalize
    {
        /// <summary>
        /// Set once in the constructor and never updated, so HasChanges always measures from the
        /// object's construction. MemberwiseClone copies this value, so a clone compares itself
        /// against the original's construction value.
        /// </summary>
        private int _initialHashCode;
        private int _id;
        private int _groupId;
        private String _name;
        private String _password;
        private bool _startupPasswordRequest = false;
        private int _defaultSerieId = 0;
        private int _defaultDocumentTypeId = 0;
        private String _address;
        private String _postalCode;
        private String _city;
        private String _state;
        private String _country;
        private String _vat;
        private int _bi;
        private DateTime _lastSale;
        private decimal _limits;
        private decimal _commission;
        private DateTime _birthDate;
        private String _phone;
        private String _mobilePhone;
        private String _email;
        private String _obs;
        private bool _registerChange;
        private bool _registerCancel;
        private bool _transfers;
        private bool _supervisor;
        private bool _openDrawer;
        private bool _discount;
        private bool _closeAccount;
        private bool _partialPayments;
        private String _imagePath;
        private DateTime _lastLogin;
        private int _logins;
        private int _changePassword;
        private bool _xPrinter1;
        private bool _xPrinter2;
        private bool _xPrinter3;
        private bool _xPrinter4;
        private bool _xPrinter5;
        private bool _xPrinter6;
        private bool _xPrinter7;
        private bool _xPrinter8;
        private bool _xPrinter9;
        private bool _xPrinter10;
        private bool _xPrinter11;
        private bool _xPrinter12;
        private bool _xPrinter13;
        private bool _xPrinter14;
        private bool _xPrinter15;
        private bool _xPrinter16;
        private bool _xPrinter17;
        private bool _xPrinter18;
        private bool _xPrinter19;
        private bool _xPrinter20;
        private int _scontaPrinterId;
        private int _fcontaPrinterId;
        private bool _navigate;
        private bool _manager;
        private decimal _maxDiscount;
        private string _salesKeyId;
        private bool _deliveryMan;
        /// <summary>
        /// The effective permission keys, null until a ReloadPermissions overload finds the user's
        /// group. While it is null, every non-admin CheckActionPermission returns false and
        /// SensitiveDataLevel is 0.
        /// </summary>
        private HashSet<string> _actions;
        private DateTime _syncStamp;
        private List<EmailConfigurationUsage> _emailConfigs;
        private bool _internalConsumption;
        private string _icCustomerKeyId;
        private bool _isAdmin;
        private Preferences _preferences;
        /// <summary>
        /// Guid.Empty here and in _thumbId means no image; Picture reads only _thumbId.
        /// </summary>
        private Guid _pictureId = Guid.Empty;
        private Guid _thumbId = Guid.Empty;
        /// <summary>
        /// Left as Guid.Empty until the SchedulerResource getter first reads it and generates a
        /// value.
        /// </summary>
        private Guid _schedulerResource;
        private bool _isSchedulerResource;
        private bool _isPublicRelations;
        private bool _schedulerOwnEvents;
        private string _x64Password;
        private bool _fixedUser;
        private UserProfile _profile;
        private bool _inactive;
        private string _latitude;
        private string _longitude;
        private int _defaultAccountId;

        /// <summary>
        /// The hash code is taken before any property is assigned, so HasChanges compares against
        /// this freshly built state. SyncStamp starts at the local DateTime.Now.
        /// </summary>
        public UserBE()
        {
            _initialHashCode = this.GetHashCode();
            _syncStamp = DateTime.Now;
            _defaultAccountId = 0;
        }

        /// <summary>
        /// The key named by UniqueKeyId, and the number ToString prints in parentheses.
        /// </summary>
        [ColumnWidth(90)]
        [DisplayNameLocalized(31234, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [ColumnWidth(55)]
        [DisplayNameLocalized(31235)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        [ColumnWidth(150)]
        [DisplayNameLocalized(31236, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Browsable(false) keeps the password out of property grids that honour
        /// System.ComponentModel attributes.
        /// </summary>
        [DisplayNameLocalized(31237)]
        [Browsable(false)]
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        [DisplayNameLocalized(31320)]
        public int DefaultSerieId
        {
            get { return _defaultSerieId; }
            set { _defaultSerieId = value; }
        }

        [DisplayNameLocalized(31321)]
        public int DefaultDocumentTypeId
        {
            get { return _defaultDocumentTypeId; }
            set { _defaultDocumentTypeId = value; }
        }

        [ColumnWidth(180)]
        [DisplayNameLocalized(31238, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        public String Address
        {
            get { return _address; }
            set { _address = value; }
        }

        [ColumnWidth(85)]
        [DisplayNameLocalized(31239, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        public String PostalCode
        {
            get { return _postalCode; }
            set { _postalCode = value; }
        }

        [DisplayNameLocalized(31240, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        public String City
        {
            get { return _city; }
            set { _city = value; }
        }

        [DisplayNameLocalized(31241, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        public String State
        {
            get { return _state; }
            set { _state = value; }
        }

        [DisplayNameLocalized(31242, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        public String Country
        {
            get { return _country; }
            set { _country = value; }
        }

        [ColumnWidth(85)]
        [DisplayNameLocalized(31243, null)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String Vat
        {
            get { return _vat; }
            set { _vat = value; }
        }

        [ColumnWidth(80)]
        [DisplayNameLocalized(31244)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public int BI
        {
            get { return _bi; }
            set { _bi = value; }
        }

        [ColumnWidth(90)]
        [DisplayNameLocalized(31245)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public DateTime LastSale
        {
            get { return _lastSale; }
            set { _lastSale = value; }
        }

        [ColumnWidth(80)]
        [DisplayNameLocalized(31322)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public decimal Limits
        {
            get { return _limits; }
            set { _limits = value; }
        }

        [ColumnWidth(75)]
        [DisplayNameLocalized(31246, null)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public decimal Commission
        {
            get { return _commission; }
            set { _commission = value; }
        }

        [ColumnWidth(85)]
        [DisplayNameLocalized(31247, null)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public DateTime BirthDate
        {
            get { return _birthDate; }
            set { _birthDate = value; }
        }

        [ColumnWidth(75)]
        [DisplayNameLocalized(31248, null)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        [ColumnWidth(75)]
        [DisplayNameLocalized(31249, null), PhoneNumber()]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public String MobilePhone
        {
            get { return _mobilePhone; }
            set { _mobilePhone = value; }
        }

        [ColumnWidth(120)]
        [DisplayNameLocalized(31250)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [EmailAddress]
        [MailToCellTemplate]
        public String Email
        {
            get { return _email; }
            set { _email = value; }
        }

        [DisplayNameLocalized(31323)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public String Obs
        {
            get { return _obs; }
            set { _obs = value; }
        }

        /// <summary>
        /// These boolean flags are stored on the user only. CheckActionPermission never reads them;
        /// it reads IsAdmin and the action set.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool RegisterChange
        {
            get { return _registerChange; }
            set { _registerChange = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool RegisterCancel
        {
            get { return _registerCancel; }
            set { _registerCancel = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool Transfers
        {
            get { return _transfers; }
            set { _transfers = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool Supervisor
        {
            get { return _supervisor; }
            set { _supervisor = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool OpenDrawer
        {
            get { return _openDrawer; }
            set { _openDrawer = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool Discount
        {
            get { return _discount; }
            set { _discount = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool CloseAccount
        {
            get { return _closeAccount; }
            set { _closeAccount = value; }
        }
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool PartialPayments
        {
            get { return _partialPayments; }
            set { _partialPayments = value; }
        }

        [Browsable(false)]
        public String ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; }
        }

        [ColumnWidth(85)]
        [DisplayNameLocalized(31251)]
        public DateTime LastLogin
        {
            get { return _lastLogin; }
            set { _lastLogin = value; }
        }

        [Browsable(false)]
        public int Logins
        {
            get { return _logins; }
            set { _logins = value; }
        }

        [Browsable(false)]
        public int ChangePassword
        {
            get { return _changePassword; }
            set { _changePassword = value; }
        }

        #region Impressoras para perfis de impressã
        /// <summary>
        /// Twenty independent flags, one per printer slot, each hidden from browsing.
        /// SContaPrinterId and FContaPrinterId below are plain integer ids.
        /// </summary>
        [Browsable(false)]
        public bool XPrinter1
        {
            get { return _xPrinter1; }
            set { _xPrinter1 = value; }
        }
        [Browsable(false)]
        public bool XPrinter2
        {
            get { return _xPrinter2; }
            set { _xPrinter2 = value; }
        }
        [Browsable(false)]
        public bool XPrinter3
        {
            get { return _xPrinter3; }
            set { _xPrinter3 = value; }
        }
        [Browsable(false)]
        public bool XPrinter4
        {
            get { return _xPrinter4; }
            set { _xPrinter4 = value; }
        }
        [Browsable(false)]
        public bool XPrinter5
        {
            get { return _xPrinter5; }
            set { _xPrinter5 = value; }
        }
        [Browsable(false)]
        public bool XPrinter6
        {
            get { return _xPrinter6; }
            set { _xPrinter6 = value; }
        }
        [Browsable(false)]
        public bool XPrinter7
        {
            get { return _xPrinter7; }
            set { _xPrinter7 = value; }
        }
        [Browsable(false)]
        public bool XPrinter8
        {
            get { return _xPrinter8; }
            set { _xPrinter8 = value; }
        }
        [Browsable(false)]
        public bool XPrinter9
        {
            get { return _xPrinter9; }
            set { _xPrinter9 = value; }
        }
        [Browsable(false)]
        public bool XPrinter10
        {
            get { return _xPrinter10; }
            set { _xPrinter10 = value; }
        }
        [Browsable(false)]
        public bool XPrinter11
        {
            get { return _xPrinter11; }
            set { _xPrinter11 = value; }
        }
        [Browsable(false)]
        public bool XPrinter12
        {
            get { return _xPrinter12; }
            set { _xPrinter12 = value; }
        }
        [Browsable(false)]
        public bool XPrinter13
        {
            get { return _xPrinter13; }
            set { _xPrinter13 = value; }
        }
        [Browsable(false)]
        public bool XPrinter14
        {
            get { return _xPrinter14; }
            set { _xPrinter14 = value; }
        }
        [Browsable(false)]
        public bool XPrinter15
        {
            get { return _xPrinter15; }
            set { _xPrinter15 = value; }
        }
        [Browsable(false)]
        public bool XPrinter16
        {
            get { return _xPrinter16; }
            set { _xPrinter16 = value; }
        }
        [Browsable(false)]
        public bool XPrinter17
        {
            get { return _xPrinter17; }
            set { _xPrinter17 = value; }
        }
        [Browsable(false)]
        public bool XPrinter18
        {
            get { return _xPrinter18; }
            set { _xPrinter18 = value; }
        }
        [Browsable(false)]
        public bool XPrinter19
        {
            get { return _xPrinter19; }
            set { _xPrinter19 = value; }
        }
        [Browsable(false)]
        public bool XPrinter20
        {
            get { return _xPrinter20; }
            set { _xPrinter20 = value; }
        }

        [Browsable(false)]
        public int SContaPrinterId
        {
            get { return _scontaPrinterId; }
            set { _scontaPrinterId = value; }
        }

        [Browsable(false)]
        public int FContaPrinterId
        {
            get { return _fcontaPrinterId; }
            set { _fcontaPrinterId = value; }
        }

        #endregion

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool Navigate
        {
            get { return _navigate; }
            set { _navigate = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool Manager
        {
            get { return _manager; }
            set { _manager = value; }
        }

        [DisplayNameLocalized(39908)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public decimal MaxDiscount
        {
            get { return _maxDiscount; }
            set { _maxDiscount = value; }
        }

        [Browsable(false)]
        public string SalesKeyId
        {
            get { return _salesKeyId; }
            set { _salesKeyId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool DeliveryMan
        {
            get { return _deliveryMan; }
            set { _deliveryMan = value; }
        }

        /// <summary>
        /// Internal, so only this assembly can swap the set directly; other callers fill it through
        /// ReloadPermissions and query it through the check methods.
        /// </summary>
        [Browsable(false)]
        internal HashSet<string> Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                _actions = value;
            }
        }

        /// <summary>
        /// Rebuilds the action set from the keys of the matching group's Permissions dictionary.
        /// Example: a group whose Permissions has the keys "A" and "B" gives an action set of {"A",
        /// "B"}. A second group with the same Id is never used, because FirstOrDefault takes the
        /// first match.
        /// </summary>
        public void ReloadPermissions()
        {
            // When the global group list is null, or no group has this GroupId, the method returns
            // without touching _actions. Any set from an earlier reload stays in force.
            if (GlobalVars.GlobalListEmployeeGroup != null)
            {
                UserGroupBE auxGroup = GlobalVars.GlobalListEmployeeGroup.FirstOrDefault(
                    x => x.Id == _groupId);
                if (auxGroup != null)
                {
                    // The keys are copied into a new set. Later edits to the group's dictionary
                    // reach this user only after another reload.
                    _actions = new HashSet<string>(auxGroup.Permissions.Keys);
                }
            }
        }

        /// <summary>
        /// The POS's (036) reading of the group's rows: for the actions of its own tree (posActions, the
        /// "xdpos..." ids) a row means the group may NOT do it, so the user may do each action of the tree the
        /// group does not list; the group's other keys are granted as in ReloadPermissions.
        /// </summary>
        public void ReloadPermissions(UserActionBE posActions)
        {
            // Finds the group the same way the parameterless overload does, but also tolerates a
            // null list.
            UserGroupBE group = GlobalVars.GlobalListEmployeeGroup == null ? null : GlobalVars.GlobalListEmployeeGroup.FirstOrDefault(x => x.Id == _groupId);
            // With no action tree or no matching group, the method falls back to the plain reload.
            // With no group, that fallback leaves _actions as it was.
            if (posActions == null || group == null)
            {
                ReloadPermissions();
                return;
            }
            // Copies the group's keys, so building the result never changes the group's own
            // dictionary.
            HashSet<string> rows = new HashSet<string>(group.Permissions.Keys);
            HashSet<string> tree = new HashSet<string>();
            // Walks the tree depth-first with an explicit stack instead of recursion. The root's
            // own id goes into tree too, and an id met twice is stored once.
            Stack<UserActionBE> pending = new Stack<UserActionBE>();
            pending.Push(posActions);
            while (pending.Count > 0)
            {
                UserActionBE action = pending.Pop();
                tree.Add(action.Id);
                if (action.ChildActions != null)
                    foreach (UserActionBE child in action.ChildActions)
                        pending.Push(child);
            }
            // Builds the symmetric difference of rows and tree. Keys outside the tree are kept,
            // and tree ids the group does not list are added. Example: rows {"A", "xdpos_x"} and
            // tree {"xdpos", "xdpos_x", "xdpos_y"} give {"A", "xdpos", "xdpos_y"}.
            _actions = new HashSet<string>(rows.Where(key => !tree.Contains(key)));
            _actions.UnionWith(tree.Where(key => !rows.Contains(key)));
        }

        [Browsable(false)]
        public DateTime SyncStamp
        {
            get
            {
                return _syncStamp;
            }
            set
            {
                _syncStamp = value;
            }
        }

        /// <summary>
        /// The sensitive data levels this user may see, as a mask of SensitiveData.LevelBit: an
        /// administrator sees every level; otherwise the group's "SensitiveData_Show_N" permissions
        /// give the mask N (a plain "SensitiveData_Show" gives every level); none gives 0.
        /// </summary>
        [Browsable(false)]
        public int SensitiveDataLevel
        {
            // The admin test comes first, so an administrator's level never depends on the action
            // set. A null set gives 0.
            get
            {
                if (_isAdmin)
                    return SensitiveData.MaxUserSensitiveLevel;
                if (_actions == null)
                    return 0;

                int mask = 0;
                foreach (string action in _actions)
                {
                    // Returns at once on the plain key, ignoring any numbered keys already or
                    // still to be scanned.
                    if (action == "SensitiveData_Show")
                        return SensitiveData.MaxUserSensitiveLevel;
                    // Ordinal comparison, and only suffixes that int.TryParse accepts count; a key
                    // such as "SensitiveData_Show_x" is skipped. Example: "SensitiveData_Show_1"
                    // and "SensitiveData_Show_4" combine to a mask of 5.
                    if (action.StartsWith("SensitiveData_Show_", StringComparison.Ordinal) &&
                        int.TryParse(action.Substring("SensitiveData_Show_".Length), out int levels))
                        mask |= levels;
                }
                // Drops any bit outside SensitiveData.MaxUserSensitiveLevel, so a numbered key can
                // never grant more than the full mask.
                return mask & SensitiveData.MaxUserSensitiveLevel;
            }
        }

        [Browsable(false)]
        public bool CheckActionPermission(string actionKey)
        {
            // Exact, case-sensitive lookup in the set. Administrators pass every key, even keys no
            // group defines.
            return _isAdmin || (_actions != null && _actions.Contains(actionKey));
        }

        /// <summary>
        /// A delivery man without the delivery screen's operations: the screen shows him only the
        /// orders to take out and deliver.
        /// </summary>
        [Browsable(false)]
        public bool IsDeliveryManOnly()
        {
            // Relies on CheckActionPermission, so an administrator who is a delivery man never
            // counts as delivery-man-only.
            return DeliveryMan && !CheckActionPermission("xdpos_operations_delivery");
        }

        [Browsable(false)]
        public bool CheckActionPermission(XConfigDocumentsTypesBE document, DocAction action)
        {
            // The key is the document's KeyId, a dot, then the action's string form. Example:
            // KeyId "INV" and an action whose text is "Print" give "INV.Print". A null document
            // throws a NullReferenceException when KeyId is read.
            string actionKey = string.Format(
                "{0}.{1}",
                document.KeyId,
                action);
            return this.CheckActionPermission(actionKey);
        }

        /// <summary>
        /// Marked with a sensitive data cell template for EmailConfigurationBE and hidden by
        /// default in object views.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        [SensitiveDataCellTemplate(typeof(EmailConfigurationBE))]
        public List<EmailConfigurationUsage> EmailConfigs
        {
            get { return _emailConfigs; }
            set { _emailConfigs = value; }
        }
        [Browsable(false)]
        public bool InternalConsumption
        {
            get { return _internalConsumption; }
            set { _internalConsumption = value; }
        }

        [Browsable(false)]
        public string ICCustomerKeyId
        {
            get { return _icCustomerKeyId; }
            set { _icCustomerKeyId = value; }
        }

        [Browsable(false)] 
        public bool StartupPasswordRequest
        {
            get { return _startupPasswordRequest; }
            set { _startupPasswordRequest = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }

        [Browsable(false)]
        public Preferences Preferences
        {
            get
            {
                return _preferences;
            }
            set
            {
                _preferences = value;
            }
        }

        [EntityModelIgnore]
        [ImageTemplate(typeof(Guid))]
        public Guid PictureId
        {
            get { return _pictureId; }
            set { _pictureId = value; }
        }

        [EntityModelIgnore]
        [ImageTemplate(typeof(Guid))]
        public Guid ThumbId
        {
            get { return _thumbId; }
            set { _thumbId = value; }
        }

        /// <summary>
        /// Loads the thumbnail, not PictureId, through a new PictureResourceManager on every read,
        /// so each access fetches its own Bitmap. Returns null when ThumbId is Guid.Empty.
        /// </summary>
        [EntityModelIgnore]
        [ImageTemplate(typeof(Bitmap))]
        public Bitmap Picture
        {
            get
            {
                if (ThumbId != Guid.Empty)
                {
                    return new PictureResourceManager().GetBitmap(ThumbId);
                }
                return null;
            }
        }

        /// <summary>
        /// Reading this property can change the object. The first read while the value is
        /// Guid.Empty stores a new Guid, and later reads return that same Guid. Setting Guid.Empty
        /// makes the next read generate another one.
        /// </summary>
        [Browsable(false)]
        public Guid SchedulerResource 
        {
            get 
            { 
                if(_schedulerResource.Equals(Guid.Empty))
                    _schedulerResource = Guid.NewGuid();
                return _schedulerResource;
            }
            set { _schedulerResource = value; }
        }

        public bool IsSchedulerResource
        {
            get { return _isSchedulerResource; }
            set { _isSchedulerResource = value; }
        }

        public bool IsPublicRelations
        {
            get { return _isPublicRelations; }
            set { _isPublicRelations = value; }
        }

        public bool SchedulerOwnEvents
        {
            get { return _schedulerOwnEvents; }
            set { _schedulerOwnEvents = value; }
        }

        public String X64Password
        {
            get { return _x64Password; }
            set { _x64Password = value; }
        }

        public bool FixedUser
        {
            get { return _fixedUser; }
            set { _fixedUser = value; }
        }

        public UserProfile Profile
        {
            get { return _profile; }
            set { _profile = value; }
        }

        public bool Inactive
        {
            get { return _inactive; }
            set { _inactive = value; }
        }


        [Browsable(false)]
		public bool Signed
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden by default in object views but generated in windows and shown in lists. Longitude
        /// carries the same attributes and length limit.
        /// </summary>
        [DisplayNameLocalized(31288)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.InLists | BrowsableFlagTypes.DefaultNotVisibleInObject)]
        [Latitude]
        public string Latitude
        {
            get { return _latitude; }
            // The incoming value goes through StringUtils.ValidateStringLength with a limit of 20
            // before it is stored.
            set { _latitude = StringUtils.ValidateStringLength(value, 20); }
        }

        [DisplayNameLocalized(31289)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.InLists | BrowsableFlagTypes.DefaultNotVisibleInObject)]
        [Longitude]
        public string Longitude
        {
            get { return _longitude; }
            set { _longitude = StringUtils.ValidateStringLength(value, 20); }
        }
        [DisplayNameLocalized(39907)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public int DefaultAccountId
        {
            get { return _defaultAccountId; }
            set { _defaultAccountId = value; }
        }
        /// <summary>
        /// MemberwiseClone is shallow. The clone shares the same action set, EmailConfigs list,
        /// Preferences and Profile objects, so changing one of those through the clone also changes
        /// it for the original.
        /// </summary>
        public UserBE Clone()
        {
            return (UserBE)this.MemberwiseClone();
        }

        /// <summary>
        /// Returns true only when GetHashCode now differs from the value recorded in the
        /// constructor.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }

        public override String ToString()
        {
            // Example: Id 12 and Name "Cashier" give "(12) Cashier"; a null Name gives "(12) ".
            return String.Format("({0}) {1}", _id, _name);
        }
    }

    /// <summary>
    /// User group entity. Its Permissions keys are the action ids the two ReloadPermissions
    /// overloads read.
    /// </summary>
    [ClassTranslation(31506)]
    [UniqueKeyId("Id")]
    public class UserGroupBE: ExtendableObject
    {
        private int _initialHashCode;
        private int _id;
        private string _description;
        /// <summary>
        /// Starts as an empty dictionary, so a new group gives its users an empty action set
        /// instead of a failure.
        /// </summary>
        private Dictionary<string, UserActionConfigBE> _permissions = new Dictionary<string, UserActionConfigBE>();
        private DateTime _syncStamp;

        /// <summary>
        /// The hash code is recorded before any property is set, for HasChanges.
        /// </summary>
        public UserGroupBE()
        {
            _initialHashCode = this.GetHashCode();
        }

        [DisplayNameLocalized(31628)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        [ColumnWidth(75)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31629, null)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        [ColumnWidth(250)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [Browsable(false)]
        public DateTime SyncStamp
        {
            get
            {
                return _syncStamp;
            }
            set
            {
                _syncStamp = value;
            }
        }

        [Browsable(false)]
        public Dictionary<string, UserActionConfigBE> Permissions
        {
            get { return _permissions; }
            // ReloadPermissions reads Keys from this dictionary, so a null assigned here throws
            // there once a user of this group reloads.
            set { _permissions = value; }
        }

        /// <summary>
        /// Shallow copy: the clone and the original share one Permissions dictionary, so adding or
        /// removing a permission on either changes both.
        /// </summary>
        public UserGroupBE Clone()
        {
            return (UserGroupBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }

    [ClassTranslation(31874)]
    [UniqueKeyId("Id")]
    public partial class WarehouseBE : ExtendableObject
    {
        /// <summary>
        /// Warehouse entity with stock-warning and negative-stock flags. Like the other entities,
        /// it records its hash code for HasChanges.
        /// </summary>
        private int _initialHashCode;

        /// <summary>
        /// Records the hash code before any field is assigned.
        /// </summary>
        public WarehouseBE()
        {
            _initialHashCode = this.GetHashCode();
        }

        int _id;
        string _description;
        bool _allowWarningMinStock;
        bool _allowNegativeStock;
        bool _showNegativeStockWarning;

        [DisplayNameLocalized(31872)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        [ColumnWidth(100)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31873)]
        [BrowsableFlags(BrowsableFlagTypes.AutogenerateInWindows | BrowsableFlagTypes.AutogenerateInHtml)]
        [ColumnWidth(200)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public bool AllowWarningMinStock
        {
            get { return _allowWarningMinStock; }
            set { _allowWarningMinStock = value; }
        }

        public bool AllowNegativeStock
        {
            get { return _allowNegativeStock; }
            set { _allowNegativeStock = value; }
        }

        public bool ShowNegativeStockWarning
        {
            get { return _showNegativeStockWarning; }
            set { _showNegativeStockWarning = value; }
        }

        /// <summary>
        /// Shallow copy; every field here is a value type or a string.
        /// </summary>
        public WarehouseBE Clone()
        {
            return (WarehouseBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }

    /// <summary>
    /// Plain record pairing an IDX64 value with a salesman id and a logged-in state. It has no hash
    /// tracking or cloning.
    /// </summary>
    public class X64ConectionBE
    {
        public X64ConectionBE()
        { }

        /// <summary>
        /// Leaves Id at 0 and Name null; only the three given values are set.
        /// </summary>
        public X64ConectionBE(int IDX64, int IDSalesMan, bool isLoged)
        {
            _iDX64 = IDX64;
            _iDSalesMan = IDSalesMan;
            IsLoged = isLoged;
        }

        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _iDX64;
        public int IDX64
        {
            get { return _iDX64; }
            set { _iDX64 = value; }
        }

        private int _iDSalesMan;
        public int IDSalesMan
        {
            get { return _iDSalesMan; }
            set { _iDSalesMan = value; }
        }
        public string Name { get; set; }

        private bool _isLoged;
        public bool IsLoged
        {
            get { return _isLoged; }
            set { _isLoged = value; }
        }

        public string Loged
        {
            get
            {
                // Read-only display text: Language.Translate(22) when logged in,
                // Language.Translate(23) otherwise. It is looked up again on every read.
                return _isLoged ? Language.Translate(22) : Language.Translate(23);
            }
        }
    }
}
