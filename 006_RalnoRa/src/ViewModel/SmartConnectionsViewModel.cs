using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities.SMS;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Business.SMS;
using RalnoRa.Data.DeviceAuth;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Utils.BackgroundProcess;
using System.Threading.Tasks;
using RalnoRa.Entities.B2B;
using RalnoRa.Business.XDCloud;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities.SIBS;
using System.Threading;
using RalnoRa.Loyalty_Processor;

namespace RalnoRa.ViewModel
{
	public class SmartConnectionsViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Read once from SolroMex.Number when the class is first used. It is the Username shown on
        /// screen, the default account or user name for new connections, and the SecondaryId that
        /// LoadQuameVel uses to look up the stored SMS config.
        /// </summary>
        private static readonly string _userName = SolroMex.Number;

        /// <summary>
        /// The client VAT read once at type initialization. It fills Nif only on a brand-new
        /// SIBSPayment built by CreateNewSibs.
        /// </summary>
        private static readonly string _vat = SolroMex.ClientVat;

        /// <summary>
        /// One manager per remote service, created for each view model instance. Each Save or
        /// Delete branch calls only the manager that belongs to the connection type it handles.
        /// </summary>
        private SmsManager _smsManager = new SmsManager();

        private QeroManager _qeroManager = new QeroManager();

        private ZENSALIAManager _b2bManager = new ZENSALIAManager();

        private XDCloudManager _cloudManager = new XDCloudManager();

        private XDWebApiBusinessModel _xdWebApi = new XDWebApiBusinessModel();

        /// <summary>
        /// A static readonly field, so it is built once per process when the class is first
        /// touched. The module checks inside GetAvailableConnectionTypes are therefore read once,
        /// and a module switched on or off later isn't reflected until the process restarts. The
        /// keys of this dictionary gate the loaders, the New menu buttons and the caption lookup in
        /// CanExecuteEdit.
        /// </summary>
        private readonly static Dictionary<SmartConnectionType, Tuple<Type, string>> _smartConnectionsInfo = GetAvailableConnectionTypes();
        /// <summary>
        /// Maps an entity type to the caption of the New submenu it appears under. It is built
        /// once, under the same module conditions as _smartConnectionsInfo.
        /// </summary>
        private readonly static Dictionary<Type, string> _categories = GetAvilableCategories();

        /// <summary>
        /// Shared by the credential, Qero, B2B and SMS paths for remote credential matching,
        /// adding, removing and updating, for billing data and for mobile ids.
        /// </summary>
        private TorveVoServiceManager _serviceManager = TorveVoServiceManager.CreateNew();
        private SIBSPaymentManager _sibsManager = new SIBSPaymentManager();
        private PaymentTypeProvider _paymentTypeProvider = new PaymentTypeProvider();
        /// <summary>
        /// One PaymentTypeBE instance that lives for the whole view model.
        /// AddOrEditPaymentMechanism writes its Inactive flag. CreateMethodPayment fills every
        /// field of it and saves it as a new row, so it keeps the values of the last created
        /// payment type.
        /// </summary>
        private PaymentTypeBE _paymentType = new PaymentTypeBE();
        /// <summary>
        /// _paymentMechanism is the key that GetByPaymentMechanism searches on. _paymentDescription
        /// is used only when a new payment type has to be created.
        /// </summary>
        private readonly string _paymentDescription = "MB Way";
        private readonly string _paymentMechanism = "MW";

        private SmartConnectManager _smartConnectManager = new SmartConnectManager();

        /// <summary>
        /// Reused by TerminalsList, which clears and refills it on every read of Terminals. The
        /// Terminal validator reads this same instance, so validation sees the list as it was last
        /// built for the view.
        /// </summary>
        private ObservableCollection<TerminalIdentification> _terminals = new ObservableCollection<TerminalIdentification>();

        /// <summary>
        /// The list the view binds to. Loaders and Save methods insert at computed indexes rather
        /// than appending. For example, with cloud, SMS and Qero loaded, B2B is inserted at 1 + 1 +
        /// 1 = 3. Credential entries are always appended at the end.
        /// </summary>
        private ObservableCollection<SmartConnection> _smartConnections = new ObservableCollection<SmartConnection>();

        /// <summary>
        /// Built lazily on the first read of Menu and never rebuilt. Buttons for connection types
        /// therefore reflect _smartConnectionsInfo as it was at that time.
        /// </summary>
        private MenuGroups _menu;

        /// <summary>
        /// Request and response state for the SIBS update calls. A worker thread writes the
        /// response fields, and the caller reads them after Join.
        /// </summary>
        private Response<SIBSSettings> _sibSettingsResponse;
        private Response<CreateAccountResponse> _userResponse;
        private SIBSSettings _sibsSettings;
        private UserRequest _userRequest;

        /// <summary>
        /// Cached single instances of each connection kind, or null when none is loaded. CanExecute
        /// uses null to enable the matching New button, and the insert-index arithmetic counts the
        /// non-null ones. _xdService holds the loaded web API credential, not a general credential.
        /// </summary>
        private B2BConfig _zensaLia;
        private XDCloud _xdCloud;
        private QeroCompany _qero;
        private SIBSPayment _sibs;
        private SmsSettings _smsSettings;
        private TorveVoCredentials _xdService;

        /// <summary>
        /// The object shown and selected in the list. Saving replaces it in the list by reference,
        /// so it must be the instance the editor was cloned from.
        /// </summary>
        private SmartConnection _smartConnectionSelected;

        /// <summary>
        /// The object being edited: a clone of the selection, or a new instance.
        /// VerifySmartConnectionChanges compares it with the selection through IsEqual to decide
        /// whether there is anything to save.
        /// </summary>
        private SmartConnection _smartConnectionEditing;

        private bool _isEditing;

        private IADocumentImporter _iaDocumentImporter;

        public static bool UpdatedSIBSConfig = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Loads every connection type first, so the first item is selected before the view binds.
        /// It then subscribes to the static device-authentication events; ViewClosed removes those
        /// subscriptions.
        /// </summary>
        public SmartConnectionsViewModel()
            : base()
        {
            AllowMultipleInstances = false;

            // Runs without clean on an empty collection. Each loader inserts its entry, and the
            // first entry ends up selected.
            LoadAll();

            // The events are static on SmartConnectManager, so while subscribed they keep this
            // instance reachable. They can also call in from another thread;
            // RefreshTorveVoCredentialsRequest handles that through ExecuteDispatcherRequest.
            BackgroundRequests();
        }

        #endregion

        #region DictionaryAvailableConnections

        /// <summary>
        /// Connection types available, each with the entity type used
        /// and the caption shown on its menu button.
        /// </summary>
        private static Dictionary<SmartConnectionType, Tuple<Type, string>> GetAvailableConnectionTypes()
        {
            // Seven entries are always present. Four of them share TorveVoCredentials as the
            // entity type and differ only by enum key, which becomes the CommandId suffix and the
            // image name in CreateMenu. Item2 is reused as the type name in the edit warning from
            // CanExecuteEdit.
            var result = new Dictionary<SmartConnectionType, Tuple<Type, string>>
            {
                { SmartConnectionType.XDService, new Tuple<Type, string>(typeof(TorveVoCredentials), "XD Orders") },
                { SmartConnectionType.XDServiceItems, new Tuple<Type, string>(typeof(TorveVoCredentials), "XD Items") },
                { SmartConnectionType.XDService_KitchenScreen, new Tuple<Type, string>(typeof(TorveVoCredentials), "Ecrã de Cozinha") },
                { SmartConnectionType.XDWEBAPI, new Tuple<Type, string>(typeof(TorveVoCredentials), "XD Web API") },
                { SmartConnectionType.QUAMEVEL, new Tuple<Type, string>(typeof(SmsSettings), "XD SMS") },
                { SmartConnectionType.XDCloud, new Tuple<Type, string>(typeof(XDCloud), "XD Cloud") },
                { SmartConnectionType.IADocumentImporter, new Tuple<Type, string>(typeof(IADocumentImporter), "Importador") }
            };

            // Qero, SIBS and ZENSALIA are added only when their module is active. When absent,
            // their loaders leave the cached field null and no New button is created for them.
            if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Qero))
            {
                result.Add(SmartConnectionType.Qero, new Tuple<Type, string>(typeof(QeroCompany), "Qero"));
            }

            if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.SIBS))
            {
                result.Add(SmartConnectionType.SIBS, new Tuple<Type, string>(typeof(SIBSPayment), "SIBS"));
            }

            if (ZENSALIAManager.IsActiveModule)
            {
                result.Add(SmartConnectionType.ZENSALIA, new Tuple<Type, string>(typeof(B2BConfig), "XD B2B"));
            }


            return result;
        }

        /// <summary>
        /// TorveVoCredentials maps to one caption and every other type maps to a second one. The
        /// New gallery in CreateMenu therefore groups the credential-based services apart from the
        /// rest. A type missing from this map would fall back to a third caption.
        /// </summary>
        private static Dictionary<Type, string> GetAvilableCategories()
        {
            // The three conditional entries below use the same checks as
            // GetAvailableConnectionTypes. Every entity type in that dictionary therefore has a
            // category here.
            var result = new Dictionary<Type, string>
            {
                { typeof(TorveVoCredentials), Language.Translate(42750) },
                { typeof(XDCloud), Language.Translate(42752) },
                { typeof(SmsSettings), Language.Translate(42752) },
                { typeof(IADocumentImporter), Language.Translate(42752) }
            };

            if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Qero))
                result.Add(typeof(QeroCompany), Language.Translate(42752));

            if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.SIBS))
                result.Add(typeof(SIBSPayment), Language.Translate(42752));

            if (ZENSALIAManager.IsActiveModule)
                result.Add(typeof(B2BConfig), Language.Translate(42752));

            return result;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the static dictionary so the view can show captions per type.
        /// </summary>
        public Dictionary<SmartConnectionType, Tuple<Type, string>> SmartConnectionsInfo
        {
            get { return _smartConnectionsInfo; }
        }

        public string Username
        {
            get { return _userName; }
        }

        /// <summary>
        /// Every read rebuilds _terminals through TerminalsList. A &lt;&lt;New&gt;&gt; entry may
        /// appear or vanish depending on what is being edited at the moment of the read.
        /// </summary>
        public ObservableCollection<TerminalIdentification> Terminals
        {
            get
            {
                return TerminalsList();
            }
        }

        public ObservableCollection<SmartConnection> SmartConnections
        {
            get { return _smartConnections; }
        }

        /// <summary>
        /// Set only by LoadSIBS when a stored SIBS config exists, and set before the remote check.
        /// It keeps the stored config even when LoadSIBS later nulls _sibs because the remote
        /// settings call failed. CreateNewSibs reuses it to open the dialog with those stored
        /// values.
        /// </summary>
        public SIBSPayment Sibs { get; private set; }

        /// <summary>
        /// Changing the selection first settles any pending edit. When VerifySmartConnectionChanges
        /// returns false (a save was requested but validation failed), the field keeps the old
        /// item, but PropertyChanged is still raised, so a bound list reads the unchanged value and
        /// moves back.
        /// </summary>
        public SmartConnection SmartConnectionSelected
        {
            get
            {
                return _smartConnectionSelected;
            }
            set
            {
                if (value != _smartConnectionSelected)
                {
                    if (VerifySmartConnectionChanges())
                    {
                        // Clears the editor before the new item is stored. This also sets
                        // IsEditing to false, so the new selection is never shown with the editor
                        // of the previous one.
                        SmartConnectionEditing = null;

                        _smartConnectionSelected = value;
                    }

                    RaisePropertyChanged("SmartConnectionSelected");
                }
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            private set
            {
                if (value != _isEditing)
                {
                    _isEditing = value;

                    RaisePropertyChanged("IsEditing");
                }
            }
        }

        /// <summary>
        /// IsEditing is derived from whether this is non-null. Several creation paths write
        /// _smartConnectionEditing directly instead, so IsEditing stays false and no change is
        /// raised while the view's dialog edits the object.
        /// </summary>
        public SmartConnection SmartConnectionEditing
        {
            get { return _smartConnectionEditing; }
            set
            {
                if (value != _smartConnectionEditing)
                {
                    // IsEditing is updated and raised before the field is assigned. A handler of
                    // IsEditing therefore still sees the previous editing object.
                    IsEditing = value != null;

                    _smartConnectionEditing = value;

                    RaisePropertyChanged("SmartConnectionEditing");
                }
            }
        }

        /// <summary>
        /// Reflects the last VerifyService result held by _xdWebApi. It isn't refreshed on read.
        /// </summary>
        public bool WebApiInstalled
        {
            get
            {
                return _xdWebApi != null && _xdWebApi.Installed;
            }
        }

        #endregion

        #region ViewModelBase Overrides

        public override Type ModelType
        {
            get { return typeof(SmartConnectionsViewModel); }
        }

        public override string Title
        {
            get { return "Smart Connect"; }
        }

        /// <summary>
        /// Built on the first read; later reads return the same MenuGroups.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                    CreateMenu();

                return _menu;
            }
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return this; }
        }

        /// <summary>
        /// Removes the static event subscriptions added by the constructor, so device
        /// authentication no longer reloads this closed instance.
        /// </summary>
        public override void ViewClosed()
        {
            BackgroundRequests(true);
        }

        /// <summary>
        /// A null parameter counts as allowed. Warnings are shown only when ExtraData is
        /// "ShowErrors", which OperationCommand sets before it calls this method. A plain framework
        /// query for button state therefore gets the same answer without message boxes.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;

            bool showErrors = param.ExtraData?.ToString() == "ShowErrors";
            bool canExecute = true;

            switch (param.Action)
            {
                case "SmartConnectionsOperationNew":
                    // New is blocked during any edit. Otherwise each CommandId below enables its
                    // button only while no instance of that single-instance type is loaded, and
                    // Qero and ZENSALIA also require their module. Credential CommandIds with no
                    // case here leave canExecute true.
                    if (_isEditing)
                    {
                        canExecute = false;
                    }
                    else
                    {
                        switch (param.CommandId)
                        {
                            // _xdService is the loaded web API credential, so this button is
                            // enabled only while no web API credential is loaded.
                            case "SmartConnectionsOperationNewXDService": canExecute = _xdService == null; break;
                            case "SmartConnectionsOperationNewZENSALIA": canExecute = _zensaLia == null && ZENSALIAManager.IsActiveModule; break;
                            case "SmartConnectionsOperationNewQUAMEVEL": canExecute = _smsSettings == null; break;
                            case "SmartConnectionsOperationNewXDCloud": canExecute = _xdCloud == null; break;
                            case "SmartConnectionsOperationNewQero": canExecute = _qero == null && SolroMex.IsModuleActive(License.LicenseModules.Qero); break;
                            case "SmartConnectionsOperationNewSIBS": canExecute = _sibs == null; break;
                            case "SmartConnectionsOperationNewIADocumentImporter": canExecute = _iaDocumentImporter == null; break;
                        }
                    }

                    break;

                case "SmartConnectionsOperationInstallWebApi":
                    canExecute = CanExecuteInstallWebApi(showErrors);

                    break;

                case "SmartConnectionsOperationEdit":
                    canExecute = CanExecuteEdit(showErrors);

                    break;

                case "SmartConnectionsOperationSave":
                    // Cloud connections are edited through the CreateNewSmartConnectionRequest
                    // dialog in OperationCommandEdit rather than the inline editor, so Save stays
                    // disabled whenever the cloud entry is selected or being edited.
                    canExecute = _isEditing
                        && !(_smartConnectionSelected is XDCloud)
                        && !(_smartConnectionEditing is XDCloud);

                    break;

                case "SmartConnectionsOperationDelete":
                    canExecute = CanExecuteDelete(showErrors);

                    break;

                case "SmartConnectionsOthersSmartConnectOffline":
                    canExecute = !_isEditing;

                    break;

                case "SmartConnectionsOthersRefresh":
                    // Refresh waits until no entry has IsUpdating set. That flag is set by the SMS
                    // background check and by the web API install, which write into entries a
                    // reload would replace.
                    canExecute = !_isEditing && _smartConnections.FirstOrDefault(x => x.IsUpdating == true) == null;
                    break;

                // close and any action without a case are always allowed.
                case "close": default: canExecute = true; break;
            }

            return canExecute;
        }

        /// <summary>
        /// Enabled only when the selected entry is the loaded web API credential, and only while no
        /// install is running on it.
        /// </summary>
        private bool CanExecuteInstallWebApi(bool showErrors)
        {
            bool result = _xdService != null && _smartConnectionSelected == _xdService;

            // A running install blocks a second one. The warning appears only on execution, not on
            // button polling.
            if (result && _smartConnectionSelected.IsUpdating)
            {
                result = false;

                if (showErrors)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42622));
            }

            return result;
        }

        /// <summary>
        /// Needs a selection and no open edit. SMS settings can never be deleted here, and an entry
        /// that is updating in the background can't be deleted until it finishes.
        /// </summary>
        private bool CanExecuteDelete(bool showErrors)
        {
            bool result = _smartConnectionSelected != null && !_isEditing;

            if (result)
            {
                // Kept in step with DeleteSmartConnection, whose SmsSettings case also returns
                // false.
                if (_smartConnectionSelected is SmsSettings)
                {
                    result = false;

                    if (showErrors)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42635));
                }
                else
                {
                    if (_smartConnectionSelected.IsUpdating)
                    {
                        result = false;

                        if (showErrors)
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42636));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Needs a selection, no open edit and no background update. The B2B, Qero and cloud
        /// entries then add their own conditions: module active, the alphanumeric form of
        /// SolroMex.ClientVat equal to the stored Vat, and for the cloud the Active flag that
        /// LoadXDCloud derives from the account.
        /// </summary>
        private bool CanExecuteEdit(bool showErrors)
        {
            bool result = _smartConnectionSelected != null && !_isEditing;

            if (result)
            {
                // Entries being updated in the background can't be edited, since the background
                // completion would write into the object being cloned.
                if (_smartConnectionSelected.IsUpdating)
                {
                    result = false;
                    if (showErrors)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42625, _smartConnectionsInfo[_smartConnectionSelected.Type].Item2));
                }
                else if (_smartConnectionSelected == _zensaLia)
                {
                    // The B2B entry is editable only while its module is active and the stored Vat
                    // still matches the current client VAT, once reduced to letters and digits.
                    result = ZENSALIAManager.IsActiveModule;
                    if (!result && showErrors)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(46470));
                    else
                    {
                        // Vat is compared with the alphanumeric form of SolroMex.ClientVat, while
                        // CreateNewZensaLia stores the raw ClientVat.
                        result = StringUtils.GetAlphaNumeric(SolroMex.ClientVat).Equals(_zensaLia.Vat);
                        if (!result && showErrors)
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(46471));
                    }
                }
				else if (_smartConnectionSelected == _qero)
                {
                    result = SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Qero);

                    if (!result && showErrors)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42628));
                }
                else if (_smartConnectionSelected == _xdCloud && !_xdCloud.Active)
                {
                    // A cloud entry whose Account doesn't match SolroMex.Number was loaded with
                    // Active false and can't be edited.
                    result = false;

                    if (showErrors)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42630));
                }
            }

            return result;
        }

        #endregion

        #region Menu

        /// <summary>
        /// Builds four groups under one top group: New, a gallery of category submenus with one
        /// button per entry in _smartConnectionsInfo; Operations, with Edit, Save and Delete;
        /// Others, with Offline and Refresh; and Close. Every button except Refresh and Close calls
        /// OperationCommand, so they all pass through CanExecute with warnings enabled.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            MenuGroup group = new MenuGroup("SmartConnectionsGroup", Title);
            _menu.Items.Add(group);

            // The gallery goes into this group only after every category submenu is collected.
            // Submenus appear in the order their first connection type appears in the dictionary.
            MenuGroup newGroup = new MenuGroup("SmartConnectionsOperationsNew", Language.Translate(42639));
            group.Items.Add(newGroup);

            var newCategories = new Dictionary<string, MenuGroup>();

            // One submenu per distinct category caption, in order of first appearance; all four
            // TorveVoCredentials types share one.
            foreach (var smartInfo in _smartConnectionsInfo)
            {
                string category = _categories.ContainsKey(smartInfo.Value.Item1)
                    ? _categories[smartInfo.Value.Item1]
                    : Language.Translate(42640);

                if (!newCategories.ContainsKey(category))
                    newCategories.Add(category, new MenuGroup("SmartConnectionsOperationNewCategory", category));

                // The image name comes from the enum name, e.g. smartconnect/QUAMEVEL_48x48.png.
                // CommandId SmartConnectionsOperationNewQUAMEVEL is what CanExecute matches.
                string image = "smartconnect/" + smartInfo.Key.ToString() + "_48x48.png";

                newCategories[category].Items.Add(
                    CreateMenuButton("SmartConnectionsOperationNew" + smartInfo.Key.ToString(), smartInfo.Value.Item2,
                    new CommandParameter("SmartConnectionsOperationNew", smartInfo.Key.ToString()), image, image,
                    OperationCommand));
            }

            // With five columns and captions hidden, the gallery shows only the category submenus.
            // Their buttons carry the captions.
            var newGallery =
                new GalleryMenuGroup("")
                {
                    Key = "SmartConnectionsOperationNewGallery",
                    ColCount = 5,
                    AllowItemSelection = false,
                    IsItemCaptionVisible = false,
                    IsItemDescriptionVisible = false
                };
            newGroup.Items.Add(newGallery);

            foreach (var newCategory in newCategories)
            {
                newGallery.Items.Add(newCategory.Value);
            }

            // The third argument of each button is the action string that OperationCommand
            // switches on and that CanExecute matches.
            MenuGroup operationsGroup = new MenuGroup("SmartConnectionsOperationsGroup", Language.Translate(42643));
            group.Items.Add(operationsGroup);
            operationsGroup.Items.Add(CreateMenuButton("SmartConnectionsOperationEdit", Language.Translate(42644), "SmartConnectionsOperationEdit",
                "16x16/tool_pencil.png", "32x32/tool_pencil.png", OperationCommand));
            operationsGroup.Items.Add(CreateMenuButton("SmartConnectionsOperationSave", Language.Translate(42645), "SmartConnectionsOperationSave",
                "16x16/save.png", "32x32/save.png", OperationCommand));
            operationsGroup.Items.Add(CreateMenuButton("SmartConnectionsOperationDelete", Language.Translate(42646), "SmartConnectionsOperationDelete",
                "16x16/delete.png", "32x32/delete.png", OperationCommand));

            MenuGroup othersGroup = new MenuGroup("OthersGroup", Language.Translate(32371));
            group.Items.Add(othersGroup);
            othersGroup.Items.Add(CreateMenuButton("SmartConnectionsOthersSmartConnectOffline", "SmartConnect Offline", "SmartConnectionsOthersSmartConnectOffline",
                "16x16/globe.png", "32x32/globe.png", OperationCommand));
            // Refresh doesn't go through OperationCommand. It settles any pending edit first,
            // since LoadAll(true) clears the list, and only then reloads everything and restarts
            // the SMS account check.
            othersGroup.Items.Add(CreateMenuButton("SmartConnectionsOthersRefresh", Language.Translate(37389), "SmartConnectionsOthersRefresh",
                "16x16/refresh_update.png", "32x32/refresh_update.png", (param) =>
                {
                    if (VerifySmartConnectionChanges())
                    {
                        LoadAll(true);

                        LoadAllBackgroundInfo();
                    }
                }));

            MenuGroup closeGroup = new MenuGroup("CloseGroup", Language.Translate(30429));
            group.Items.Add(closeGroup);
            // Closing raises the closure request; ViewClosed then removes the event subscriptions.
            closeGroup.Items.Add(CreateMenuButton("SmartConnectionsClose", string.Empty, "SmartConnectionsClose",
                "16x16/close_window.png", "32x32/close_window.png", (param) =>
                {
                    RaiseViewClosureRequest();
                }));
        }

        #endregion

        #region Commands

        private DelegateCommand<CommandParameter> _operationsCommand;
        /// <summary>
        /// Created once on first read and routed to the same handler as the menu buttons.
        /// </summary>
        public DelegateCommand<CommandParameter> OperationsCommand
        {
            get
            {
                return _operationsCommand ?? (_operationsCommand =
                    new DelegateCommand<CommandParameter>("SmartConnectionsOperation", OperationCommand));
            }
        }

        /// <summary>
        /// Every menu-driven action enters here. Setting ExtraData to "ShowErrors" makes the
        /// CanExecute call below show a warning explaining why the action is refused. Nothing runs
        /// when CanExecute returns false.
        /// </summary>
        private void OperationCommand(CommandParameter param)
        {
            if (param != null)
            {
                //To enable errors messages in CanExecute
                param.ExtraData = "ShowErrors";

                if (CanExecute(param))
                {
                    switch (param.Action)
                    {
                        case "SmartConnectionsOperationNew":
                            OperationCommandNew(param);
                            break;

                        case "SmartConnectionsOperationInstallWebApi":
                            // The selection is passed as a credential.
                            // InstallWebApiServiceInBackground ignores null or any type other than
                            // XDWEBAPI.
                            InstallWebApiServiceInBackground(_smartConnectionSelected as TorveVoCredentials);
                            break;

                        case "SmartConnectionsOperationEdit":
                            OperationCommandEdit();
                            break;

                        case "SmartConnectionsOperationDelete":
                            // CanExecuteDelete already required a selection; this check guards the
                            // call again.
                            if (_smartConnectionSelected != null)
                                DeleteSmartConnection();
                            break;

                        case "SmartConnectionsOperationSave":
                            // Save goes through the change check with askToSave false, so it saves
                            // without a question. Edit mode ends only when validation passes and
                            // the save runs.
                            VerifySmartConnectionChanges(false);
                            break;

                        case "SmartConnectionsOperationCancel":
                            // Cancel drops the clone and leaves the selection untouched, so
                            // unsaved changes are discarded.
                            SmartConnectionEditing = null;
                            break;

                        case "SmartConnectionsOthersSmartConnectOffline":
                            // Pending edits are settled first, and the view must have attached
                            // SmartConnectOfflineRequest. The credentials are reloaded only when
                            // the view doesn't set Cancel, because offline mode can change which
                            // credentials exist.
                            if (VerifySmartConnectionChanges() && SmartConnectOfflineRequest != null)
                            {
                                var arg = new CancelEventArgs();
                                SmartConnectOfflineRequest(this, arg);

                                if (!arg.Cancel)
                                {
                                    LoadTorveVoCredentials(true);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Public delegate fields attached by the view. The view shows the creation dialog for
        /// whatever is in _smartConnectionEditing and sets Cancel when the user backs out.
        /// OperationCommandNew starts a creation path only when this field isn't null.
        /// </summary>
        public EventHandler<CancelEventArgs> CreateNewSmartConnectionRequest;
        /// <summary>
        /// Raised by the Offline action. A Cancel set by the handler skips the credential reload.
        /// </summary>
        public EventHandler<CancelEventArgs> SmartConnectOfflineRequest;
        /// <summary>
        /// Invoked with an Action and null to run that action on the UI thread. Background results
        /// are applied only when a handler is attached; when it is null, the background updates are
        /// dropped.
        /// </summary>
        public EventHandler ExecuteDispatcherRequest;

        /// <summary>
        /// Works on a clone so nothing in the list changes until a save swaps the clone in. Cloud
        /// editing is the exception: the live _xdCloud object goes through the dialog and is
        /// reloaded afterwards.
        /// </summary>
        private void OperationCommandEdit()
        {
            // CanExecuteEdit already required a selection, so clone is expected to be non-null
            // here.
            SmartConnection clone = _smartConnectionSelected?.Clone();

            switch (clone.Type)
            {
                case SmartConnectionType.XDService:
                case SmartConnectionType.XDServiceItems:
                case SmartConnectionType.XDService_KitchenScreen:
                case SmartConnectionType.XDWEBAPI:
                    // Credential types get an empty DeviceAuthentication when none is stored, so
                    // the editor's device alias field has an object to bind to.
                    TorveVoCredentials cloneTorveVo = (TorveVoCredentials)(object)clone;

                    if (cloneTorveVo.Device == null)
                        cloneTorveVo.Device = new DeviceAuthentication();

                    SmartConnectionEditing = cloneTorveVo;

                    break;

                case SmartConnectionType.ZENSALIA:
                    B2BConfig cloneB2B = (B2BConfig)(object)clone;
                    SmartConnectionEditing = cloneB2B;

                    break;
                    

                case SmartConnectionType.QUAMEVEL:
                    SmartConnectionEditing = clone;

                    break;

                case SmartConnectionType.XDCloud:
                    // The cloud is edited only when the license option check passes. Otherwise the
                    // same warning used by the creation paths is shown.
                    if (FunctionValidation.LicenseCanUseOption())
                    {
                        // Assigned through the field so IsEditing stays false while the dialog is
                        // open. The setter call after the dialog clears it again.
                        _smartConnectionEditing = _xdCloud ?? new XDCloud { Account = _userName };

                        CancelEventArgs arg = new CancelEventArgs();

                        // The view's dialog handles the cloud account. A reload follows only when
                        // the dialog wasn't cancelled.
                        CreateNewSmartConnectionRequest(this, arg);

                        if (!arg.Cancel)
                        {
                            LoadXDCloud(true);
                        }

                        // Ends with no editor, so the Save button, disabled for the cloud anyway,
                        // has nothing to act on.
                        SmartConnectionEditing = null;

                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                            Language.Translate(42653), Language.Translate(42655));
                    }

                    break;

                case SmartConnectionType.Qero:
                    SmartConnectionEditing = clone;
                    break;

                case SmartConnectionType.SIBS:
                    SmartConnectionEditing = clone;
                    break;
                case SmartConnectionType.IADocumentImporter:
                    SmartConnectionEditing = clone;
                    break;
            }
        }

        /// <summary>
        /// ActionCategory is the enum name placed in the button's CommandParameter by CreateMenu.
        /// For example, "QUAMEVEL" continues, while a string that names no member returns at once,
        /// because Enum.IsDefined with a string matches member names exactly.
        /// </summary>
        private void OperationCommandNew(CommandParameter param)
        {
            // This guard runs before any dialog or pending-edit check, so an unknown category has
            // no side effects.
            if (!Enum.IsDefined(typeof(SmartConnectionType), param.ActionCategory))
                return;

            //Generate CreateNewSmartConnectionRequest
            if (CreateNewSmartConnectionRequest != null && VerifySmartConnectionChanges())
            {
                // Any previous editor is dropped after VerifySmartConnectionChanges has saved or
                // discarded it.
                SmartConnectionEditing = null;

                // Enum.Parse returns a boxed enum value that unboxes into the nullable type. After
                // the IsDefined check it is never null.
                var type = Enum.Parse(typeof(SmartConnectionType), param.ActionCategory) as SmartConnectionType?;

                if (type != null)
                {
                    switch (type.Value)
                    {
                        case SmartConnectionType.XDService:
                        case SmartConnectionType.XDServiceItems:
                        case SmartConnectionType.XDService_KitchenScreen:
                        case SmartConnectionType.XDWEBAPI:
                            // All four credential types start as a new credential with a fresh
                            // GUID as CredentialId, the default user name and an empty device. The
                            // dialog below edits this object; the save itself runs later through
                            // the save path.
                            _smartConnectionEditing = new TorveVoCredentials
                            {
                                Type = type.Value,
                                Username = _userName,
                                IsNew = true,
                                Device = new DeviceAuthentication(),
                                CredentialId = Guid.NewGuid().ToString()
                            };

                            // For the web API, Active starts as true only when the service is
                            // already installed on this machine.
                            if (type == SmartConnectionType.XDWEBAPI)
                            {
                                _xdWebApi.VerifyService();
                                _smartConnectionEditing.Active = _xdWebApi.Installed;
                            }

                            // No reload follows here. When isNew is set, SaveTorveVoCredentials
                            // inserts the saved credential into the list itself.
                            CancelEventArgs arg = new CancelEventArgs();

                            CreateNewSmartConnectionRequest(this, arg);

                            break;

                        case SmartConnectionType.Qero:

                            CreateNewQero();

                            break;
                        case SmartConnectionType.QUAMEVEL:

                            CreateNewQuameVel();

                            break;

                        case SmartConnectionType.XDCloud:

                            CreateNewXdCloud();

                            break;
                        case SmartConnectionType.SIBS:
                            CreateNewSibs();

                            break;
                        case SmartConnectionType.ZENSALIA:
                            CreateNewZensaLia();
                            break;
                        case SmartConnectionType.IADocumentImporter:
                            CreateNewIaImporter();
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Each CreateNew method follows the same pattern: a license check, a prepared object
        /// placed in _smartConnectionEditing, the view's dialog, then a reload of that type unless
        /// the dialog was cancelled.
        /// </summary>
        private void CreateNewIaImporter()
        {
            if (FunctionValidation.LicenseCanUseOption())
            {
                // The importer starts active and not expired. IsNew isn't set here;
                // LoadIAInvoiceImporter sets it to false on stored configs.
                _smartConnectionEditing = new IADocumentImporter
                {
                    Active = true,
                    IsExpired = false,
                    Type = SmartConnectionType.IADocumentImporter,
                    Username = _userName
                };

                var arg = new CancelEventArgs();
                CreateNewSmartConnectionRequest(this, arg);

                if (!arg.Cancel)
                    LoadIAInvoiceImporter(true);

                // The field is cleared directly, so IsEditing isn't touched and no change is
                // raised.
                _smartConnectionEditing = null;
            }
            else
            {
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(42655));
            }
        }

        /// <summary>
        /// The B2B object receives a fresh GUID as CredentialId. SaveB2B uses that id when it
        /// creates the remote credential and mobile id.
        /// </summary>
        private void CreateNewZensaLia()
        {
            if (FunctionValidation.LicenseCanUseOption())
            {
                // Vat is the raw client VAT. SaveB2B sends it as the DeviceId of the mobile id.
                _smartConnectionEditing = new B2BConfig
                {
                    IsNew = true,
                    Active = true,
                    Type = SmartConnectionType.ZENSALIA,
                    Username = _userName,
                    Vat = SolroMex.ClientVat,
                    CredentialId = Guid.NewGuid().ToString(),
                    Device = new DeviceAuthentication(),
                };

                var arg = new CancelEventArgs();
                CreateNewSmartConnectionRequest(this, arg);

                if (!arg.Cancel)
                    LoadB2B(true);

                _smartConnectionEditing = null;
            }
            else
            {
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, 
                    Language.Translate(42653), Language.Translate(42655));
            }
        }

        private void CreateNewSibs()
        {
            if (FunctionValidation.LicenseCanUseOption())
            {
                // Prefers Sibs, which LoadSIBS keeps even when it nulls _sibs after a failed
                // remote check. The dialog then opens with the stored config instead of an empty
                // one.
                _sibs = Sibs != null ? Sibs : _sibs;

                // An empty payment config only when nothing was stored. It is seeded with the user
                // name and client VAT, which the registration card validates as Name and Nif.
                _smartConnectionEditing = _sibs ?? new SIBSPayment
                {
                    Name = _userName,
                    Nif = _vat
                };

                // After the dialog, SIBS is reloaded only if not cancelled. LoadSIBS runs
                // asynchronously, so the entry may appear after this method returns.
                var arg = new CancelEventArgs();
                CreateNewSmartConnectionRequest(this, arg);

                if (!arg.Cancel)
                    LoadSIBS(true);

                SmartConnectionEditing = null;
            }
            else
            {
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(42655));
            }
        }

        /// <summary>
        /// An existing cloud config is reused so the dialog edits it in place. A new one defaults
        /// its Account to SolroMex.Number, the value LoadXDCloud requires for Active.
        /// </summary>
        private void CreateNewXdCloud()
        {
            if (FunctionValidation.LicenseCanUseOption())
            {
                _smartConnectionEditing = _xdCloud ?? new XDCloud { Account = _userName };

                CancelEventArgs arg = new CancelEventArgs();

                CreateNewSmartConnectionRequest(this, arg);

                if (!arg.Cancel)
                    LoadXDCloud(true);

                SmartConnectionEditing = null;
            }
            else
            {
				MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, 
                    Language.Translate(42653), Language.Translate(42655));
            }
        }

        /// <summary>
        /// Prepares SMS settings whose Active shows whether the remote account already exists.
        /// SaveSmsSettings creates the account only when Active is false.
        /// </summary>
        private void CreateNewQuameVel()
        {
            if (FunctionValidation.LicenseCanUseOption())
            {
                // A remote call made on the UI thread before the dialog opens.
                var response = _smsManager.CheckAccount();
                // Billing data comes from the service when it has some. Otherwise it is built from
                // the local client data, with the address line alone; CreateNewQero also appends
                // postal code and city.
                var billingData = _serviceManager.GetBillingData(_userName);
                billingData ??= new BillingData
                {
                    LicNumber = SolroMex.Number,
                    Email = SolroMex.ClientEmail,
                    PhoneNumber = SolroMex.ClientPhoneNumber,
                    Address = SolroMex.ClientAddress
                };

                _smartConnectionEditing =
                    new SmsSettings
                    {
                        Type = SmartConnectionType.QUAMEVEL,
                        Active = response,
                        SmsConfig = new RalnoRa.Entities.SMS.SmsConfig(),
                        BillingData = billingData
                    };

                CancelEventArgs arg = new CancelEventArgs();

                // No reload or editor reset follows here. The SMS entry reaches the list through
                // SaveSmsSettings.
                CreateNewSmartConnectionRequest(this, arg);
            }
            else
            {
				MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(42655));
            }
        }

        /// <summary>
        /// The module check comes before the license check, and each has its own warning. A missing
        /// module is therefore reported even when the license option would also fail.
        /// </summary>
        private void CreateNewQero()
        {
            if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Qero))
            {
				MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(42654));

                return;
            }

            if (FunctionValidation.LicenseCanUseOption())
            {
                var qero = new QeroCompany();
                // The address is always rebuilt from the local client fields, even when the
                // service returned billing data. For example, "Main St 1", "1000" and "Town" give
                // "Main St 1, 1000 Town".
                var billingData = _serviceManager.GetBillingData(_userName);
                if (billingData == null)
                {
                    billingData = new BillingData
                    {
                        LicNumber = SolroMex.Number,
                        Email = SolroMex.ClientEmail,
                        PhoneNumber = SolroMex.ClientPhoneNumber,
                        Address = SolroMex.ClientAddress + ", " + SolroMex.ClientPostalCode + " " + SolroMex.ClientCity
                    };
                }
                else
                {
                    billingData.Address = SolroMex.ClientAddress + ", " + SolroMex.ClientPostalCode + " " + SolroMex.ClientCity;
                }

                // Fill copies the billing data into the new Qero company, so the registration form
                // opens prefilled.
                qero.Fill(billingData);

                _smartConnectionEditing = qero;

                CancelEventArgs arg = new CancelEventArgs();

                CreateNewSmartConnectionRequest(this, arg);

                // The reload runs only when the dialog wasn't cancelled and some entry is
                // selected.
                if (!arg.Cancel && _smartConnectionSelected != null)
                    LoadQero(true);

                SmartConnectionEditing = null;
            }
			else
            {
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(42655));
            }
        }

        /// <summary>
        /// Returns true only when both name and password are non-empty and the remote service
        /// reports an active credential for that pair and the numeric value of the type. Empty
        /// input returns false without a remote call.
        /// </summary>
        public bool TorveVoCredentialsExits(string name, string pass, SmartConnectionType type)
        {
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(pass))
            {
                TorveVoLogin matchCredentials = new TorveVoLogin
                {
                    User = name,
                    Pass = pass,
                    AppType = (int)type
                };
                return _serviceManager.MatchActiveCredentials(matchCredentials) != null;
            }

            return false;
        }

        #endregion

        #region Load Methods

        //Used in ViewModel Constructor & Menu Command
        private void LoadAll(bool clean = false)
        {
            // The loaders run in an order the insert indexes depend on: the cloud goes to 0, SMS
            // after the cloud, Qero after both, B2B after those three, and credentials are
            // appended at the end. LoadSIBS isn't awaited; it runs up to its first await and
            // inserts its entry when the remote settings call finishes, which can be after the
            // selection below.
            if (clean) _smartConnections.Clear();

            LoadXDCloud();

            LoadQuameVel();

            LoadQero();

            LoadB2B();

            LoadTorveVoCredentials();

            LoadSIBS();

            LoadIAInvoiceImporter();

            // Selecting through the setter runs VerifySmartConnectionChanges, which with no open
            // edit only ensures IsEditing is false.
            if (_smartConnections.Count > 0)
                SmartConnectionSelected = _smartConnections[0];
        }

        //Used by LoadAll
        private void LoadXDCloud(bool clean = false)
        {
            // Removal iterates a ToList snapshot, because removing from the ObservableCollection
            // while enumerating it would throw.
            if (clean)
                _smartConnections.ToList().ForEach(x => { if (x is XDCloud) _smartConnections.Remove(x); });

            if (_smartConnectionsInfo.ContainsKey(SmartConnectionType.XDCloud))
            {
                // A null result means no cloud config is stored. No entry is added and _xdCloud
                // stays null for the index arithmetic.
                _xdCloud = ConfigHelper.Load<XDCloud>(XDCloud.IConfigId);

                if (_xdCloud != null)
                {
                    // Active is derived on every load: true only when Account is non-empty and
                    // equals SolroMex.Number, ignoring case. For example, "ab12" against "AB12" is
                    // active.
                    _xdCloud.Active = !string.IsNullOrEmpty(_xdCloud.Account) && _xdCloud.Account.Equals(SolroMex.Number, StringComparison.InvariantCultureIgnoreCase);

                    _smartConnections.Insert(0, _xdCloud);

                    // Refreshes the web API install state, which WebApiInstalled and later
                    // credential loads read.
                    _xdWebApi.VerifyService();
                }
            }
            else
            {
                _xdCloud = null;
            }

            // After a clean reload the selection survives if its object is still in the list.
            // Otherwise the first entry is selected; if the list is empty, the selection stays as
            // it was.
            if (clean)
            {
                if (_smartConnectionSelected == null || !_smartConnections.Contains(_smartConnectionSelected))
                {
                    if (_smartConnections.Count > 0)
                        SmartConnectionSelected = _smartConnections[0];
                }
            }
        }

        //Used by LoadAll
        public async Task LoadSIBS(bool clean = false)
        {
            // Loads the stored payment config, then asks the remote service for its current
            // settings. The entry is listed only when that call succeeds.
            if (clean)
                _smartConnections.ToList().ForEach(x => { if (x is SIBSPayment) _smartConnections.Remove(x); });

            if (_smartConnectionsInfo.ContainsKey(SmartConnectionType.SIBS))
            {
                // A fresh object that ConfigProvider.Get fills. A false return means nothing is
                // stored.
                _sibs = new SIBSPayment();

                if (new ConfigProvider().Get(_sibs))
                {
                    Sibs = _sibs;
                    // RowKey is stored encrypted and decrypted with SolroMex.Number to get the id
                    // used by the settings call.
                    var decryptId = SimpleCrypt.Decrypt(_sibs.RowKey, SolroMex.Number);

                    var sibSettingsResponse = await _sibsManager.GetSettingsAsync(decryptId);

                    // The entry is listed only when the call succeeds, its status isn't 404 and
                    // the stored config is Active. In every other case _sibs is nulled, while Sibs
                    // keeps the stored object.
                    if (sibSettingsResponse.Success && sibSettingsResponse.StatusCode != 404 && _sibs.Active)
                    {
                        // The entry goes after the cloud and SMS entries. For example, with both
                        // present the index is 2, which places it before a Qero entry loaded
                        // earlier.
                        var xdCloudIndex = _xdCloud != null ? 1 : 0;
                        var smsIndex = _smsSettings != null ? 1 : 0;

                        // The remote settings overwrite the local identifiers and keys, so the
                        // editor shows the current server values.
                        _sibs.ClientId = Convert.ToString(sibSettingsResponse.Data.ClientId);
                        _sibs.TerminalId = sibSettingsResponse.Data.TerminalId;
                        _sibs.SibsToken = sibSettingsResponse.Data.Token;
                        _sibs.Entity = sibSettingsResponse.Data.Entity;
                        _sibs.SecretKey = sibSettingsResponse.Data.SecretKey;
                        // The webhook endpoint is derived from the stored WebhookUserId and isn't
                        // read from the server.
                        _sibs.EndPointWebhook = $"https://payments-webhook.example/api/webhook/{_sibs.WebhookUserId}";
                        // These flags make the editor open the login-edit and settings-edit cards
                        // and the matching validators run. IsUpdateSettings also sends SaveSIBS
                        // down its update path.
                        _sibs.LoginCardEdit = _sibs.SettingCardEdit = true;
                        _sibs.IsUpdateSettings = true;
                        _sibs.MinimumExpirationDays = sibSettingsResponse.Data.MinimumExpirationDays;

                        _smartConnections.Insert(xdCloudIndex + smsIndex, _sibs);
                    }
                    else
                    {
                        _sibs = null;
                    }
                }
                else
                {
                    _sibs = null;
                }
            }

            if (clean)
            {
                if (_smartConnectionSelected == null || !_smartConnections.Contains(_smartConnectionSelected))
                {
                    if (_smartConnections.Count > 0)
                        SmartConnectionSelected = _smartConnections[0];
                }
            }
        }

        //Used by LoadAll
        private void LoadQuameVel(bool clean = false)
        {
            // Remembers whether SMS was selected, because the reload creates a new SmsSettings
            // object and the old reference won't be found in the list.
            var smsSettingsSelected = false;

            if (clean)
            {
                smsSettingsSelected = _smartConnectionSelected != null && _smartConnectionSelected is SmsSettings;

                _smartConnections.ToList().ForEach(x => { if (x is SmsSettings) _smartConnections.Remove(x); });
            }

            // Reset before the lookup, so a failed lookup leaves no stale SMS entry for the index
            // arithmetic in later loaders.
            _smsSettings = null;

            if (_smartConnectionsInfo.ContainsKey(SmartConnectionType.QUAMEVEL))
            {
                var dataProvider = new ConfigProvider();

                // The stored SMS config is keyed by the user name as SecondaryId.
                var smsConfig = new RalnoRa.Entities.SMS.SmsConfig
                {
                    SecondaryId = _userName
                };

                if (dataProvider.Get(smsConfig))
                {
                    // BillingData starts empty. LoadQuameVelBackgroundInfo fills it later from the
                    // service.
                    _smsSettings = new SmsSettings
                    {
                        SmsConfig = smsConfig,
                        BillingData = new BillingData()
                    };
                }
            }

            // Inserted just after the cloud entry, or at the top when no cloud is loaded.
            if (_smsSettings != null)
                _smartConnections.Insert(_xdCloud != null ? 1 : 0, _smsSettings);

            if (clean)
            {
                if (_smartConnectionSelected == null || !_smartConnections.Contains(_smartConnectionSelected))
                {
                    if (_smartConnections.Count > 0)
                        SmartConnectionSelected = smsSettingsSelected && _smsSettings != null ? _smsSettings : _smartConnections[0];
                }
            }
        }

        //Used by LoadAll
        private void LoadQero(bool clean = false)
        {
            // Same reselection approach as the SMS loader: the old Qero object is replaced, so
            // selection is restored by type, not by reference.
            var qeroSelected = false;

            if (clean)
            {
                qeroSelected = _smartConnectionSelected != null && _smartConnectionSelected is QeroCompany;

                _smartConnections.ToList().ForEach(x => { if (x is QeroCompany) _smartConnections.Remove(x); });
            }

            if (_smartConnectionsInfo.ContainsKey(SmartConnectionType.Qero))
            {
                _qero = new QeroCompany();

                if (new ConfigProvider().Get(_qero))
                {
                    // Inserted after the cloud and SMS entries. For example, with only SMS loaded,
                    // Qero goes to index 1.
                    var index = _xdCloud != null ? 1 : 0;
                    index += _smsSettings != null ? 1 : 0;

                    _smartConnections.Insert(index, _qero);
                }
                else
                {
                    _qero = null;
                }
            }
            else
            {
                _qero = null;
            }

            if (clean)
            {
                if (_smartConnectionSelected == null || !_smartConnections.Contains(_smartConnectionSelected))
                {
                    if (_smartConnections.Count > 0)
                        SmartConnectionSelected = qeroSelected && _qero != null ? _qero : _smartConnections[0];
                }
            }
        }

        /// <summary>
        /// B2B loads after Qero because its index counts the cloud, SMS and Qero entries.
        /// </summary>
        private void LoadB2B(bool clean = false)
        {
            var b2bSelected = false;

            if (clean)
            {
                // A type test that is false for null, so no separate null check is needed.
                b2bSelected = _smartConnectionSelected is B2BConfig;

                _smartConnections.ToList().ForEach(x => { if (x is B2BConfig) _smartConnections.Remove(x); });
            }

            if (_smartConnectionsInfo.ContainsKey(SmartConnectionType.ZENSALIA))
            {
                _zensaLia = new B2BConfig();

                if (new ConfigProvider().Get(_zensaLia))
                {
                    var xdCloudIndex = _xdCloud != null ? 1 : 0;
                    var smsIndex = _smsSettings != null ? 1 : 0;
                    var qeroIndex = _qero != null ? 1 : 0;

                    // For example, with cloud and Qero loaded but no SMS, the index is 1 + 0 + 1 =
                    // 2.
                    _smartConnections.Insert(xdCloudIndex + smsIndex + qeroIndex, _zensaLia);
                }
                else
                {
                    _zensaLia = null;
                }
            }
            else
            {
                _zensaLia = null;
            }

            if (clean)
            {
                if (_smartConnectionSelected == null || !_smartConnections.Contains(_smartConnectionSelected))
                {
                    if (_smartConnections.Count > 0)
                        SmartConnectionSelected = b2bSelected && _zensaLia != null ? _zensaLia : _smartConnections[0];
                }
            }
        }

        //Used by LoadAll
        private void LoadTorveVoCredentials(bool clean = false)
        {
            // Keeps the CredentialId of the selected credential, since the reload creates new
            // objects and only the id can find the same credential afterwards.
            string credentialIdSelected = null;

            if (clean)
            {
                if (_smartConnectionSelected != null && _smartConnectionSelected is TorveVoCredentials)
                {
                    TorveVoCredentials xdSelected = (TorveVoCredentials)_smartConnectionSelected;
                    if (!string.IsNullOrEmpty(xdSelected.CredentialId))
                    {
                        credentialIdSelected = xdSelected.CredentialId;
                    }
                }

                _smartConnections.ToList().ForEach(x => { if (x is TorveVoCredentials) _smartConnections.Remove(x); });
            }

            // Cleared before the reload. It is reassigned to the last web API credential in the
            // sorted list, or stays null when there is none.
            _xdService = null;

            // Only types present in _smartConnectionsInfo are kept. They are sorted by type, then
            // non-expired before expired, then active before inactive. For example, of two
            // XDService entries, the non-expired one is listed first.
            new TorveVoCredentialsProvider().GetAll().Where(y => _smartConnectionsInfo.ContainsKey(y.Type))
                .OrderBy(t => t.Type).ThenBy(e => e.IsExpired ? 1 : 0).ThenBy(a => !a.Active ? 1 : 0).ToList().ForEach(x =>
                {
                    // A credential without a device gets it from the device provider by
                    // CredentialId, so the DeviceAlias validation and the editor have data to work
                    // with.
                    if (x.Device == null)
                    {
                        x.Device = new DeviceAuthenticationProvider().GetWithCredentialId(x.CredentialId);
                    }

                    if (x.Type == SmartConnectionType.XDWEBAPI)
                    {
                        _xdService = x;

                        // Only for a web API bound to this machine's terminal do the live
                        // Installed and Running values replace the stored Active and Running.
                        if (_xdService.Terminal == IniFile.Terminal)
                        {
                            _xdWebApi.VerifyService();

                            _xdService.Active = _xdWebApi.Installed;

                            _xdService.Running = _xdWebApi.Running;
                        }
                    }

                    // Credentials are appended after all the single-instance entries.
                    _smartConnections.Add(x);
                });

            if (clean)
            {
                if (_smartConnectionSelected == null || !_smartConnections.Contains(_smartConnectionSelected))
                {
                    if (_smartConnections.Count > 0)
                    {
                        SmartConnection xdSelected = null;

                        if (!string.IsNullOrEmpty(credentialIdSelected))
                        {
                            // Finds the reloaded object with the same CredentialId. The first
                            // entry is used when none matches.
                            xdSelected = _smartConnections.FirstOrDefault(x => x is TorveVoCredentials y && y.CredentialId == credentialIdSelected);
                        }

                        SmartConnectionSelected = xdSelected == null ? _smartConnections[0] : xdSelected;
                    }
                }
            }
        }

        //Used by LoadAll
        private void LoadIAInvoiceImporter(bool clean = false)
        {
            // Loads the stored importer config and puts it after the cloud, SMS and Qero entries,
            // which places it before any B2B entry.
            if (clean)
                _smartConnections.ToList().ForEach(x => { if (x is IADocumentImporter) _smartConnections.Remove(x); });

            if (_smartConnectionsInfo.ContainsKey(SmartConnectionType.IADocumentImporter))
            {
                _iaDocumentImporter = new IADocumentImporter();

                if (new ConfigProvider().Get(_iaDocumentImporter))
                {
                    // A config loaded from storage is never new. SaveIAInvoiceImporter relies on
                    // this to require the password change path.
                    _iaDocumentImporter.IsNew = false;
                    // Counts only the cloud, SMS and Qero entries. For example, with all three
                    // loaded the importer goes to index 3.
                    int index = GetSmartConnectionIndex();

                    // The stored ConfirmedPassword is decrypted with SolroMex.Number into Password
                    // for the editor. OldPassword keeps the stored value unchanged.
                    var decryptedPassword = SimpleCrypt.Decrypt(_iaDocumentImporter.ConfirmedPassword, SolroMex.Number);
                    _iaDocumentImporter.OldPassword = _iaDocumentImporter.ConfirmedPassword;
                    _iaDocumentImporter.Password = decryptedPassword;

                    _smartConnections.Insert(index, _iaDocumentImporter);
                }
                else
                {
                    _iaDocumentImporter = null;
                }
            }
            else
            {
                _iaDocumentImporter = null;
            }

            if (clean)
            {
                if (_smartConnectionSelected == null || !_smartConnections.Contains(_smartConnectionSelected))
                {
                    if (_smartConnections.Count > 0)
                        SmartConnectionSelected = _smartConnections[0];
                }
            }
        }

        //Used by Terminals
        private ObservableCollection<TerminalIdentification> TerminalsList()
        {
            // Rebuilt on every read of Terminals. A <<New>> entry with id 0 is offered only while
            // a new web API connection is being edited, and SaveTorveVoCredentials turns 0 into a
            // fresh terminal id.
            _terminals.Clear();

            //If item is being edited add option <<New>>
            if (_smartConnectionEditing != null && _smartConnectionEditing != _smartConnectionSelected &&
                _smartConnectionEditing.Type == SmartConnectionType.XDWEBAPI)
            {
                // The <<New>> entry has id 0, which the Terminal validator accepts because it is
                // in the list. SaveTorveVoCredentials then replaces any Terminal of 0 or less with
                // a real id.
                _terminals.Add(new TerminalIdentification(0, "<<" + Language.Translate(42744) + ">>", 0));
            }

            // When the global list is null, only the optional <<New>> entry remains, and every
            // other terminal fails the Terminal validation.
            if (GlobalVars.GlobalListTerminals != null)
            {
                foreach (var distinct in GlobalVars.GlobalListTerminals)
                {
                    _terminals.Add(distinct);
                }
            }


            return _terminals;
        }

        #endregion

        #region Others Background Logic Methods

        /// <summary>
        /// Called by the Refresh button. The SMS account check is its only background task.
        /// </summary>
        public void LoadAllBackgroundInfo()
        {
            LoadQuameVelBackgroundInfo();
        }

        //Used in LoadAllBackgroundInfo
        private void LoadQuameVelBackgroundInfo()
        {
            // Runs only when SolroMex.IsPT holds, SMS is loaded, and a dispatcher is attached.
            if (SolroMex.IsPT && _smsSettings != null && ExecuteDispatcherRequest != null)
            {
                // IsUpdating blocks Refresh, Edit and Delete on the SMS entry until
                // RunWorkerCompleted clears it.
                _smsSettings.IsUpdating = true;
                BackgroundWorker background = new BackgroundWorker();

                // The account check and the billing-data call run on a worker thread. Their
                // results are applied to _smsSettings only inside the dispatched action, on the UI
                // thread.
                background.DoWork += delegate
                {
                    bool active = _smsManager.CheckAccount();

                    BillingData billingData = _serviceManager.GetBillingData(_userName);

                    if (ExecuteDispatcherRequest != null)
                    {
                        ExecuteDispatcherRequest(new Action(() =>
                        {
                            // Missing billing data is replaced with local client data, the same
                            // way CreateNewQuameVel builds it.
                            if (billingData == null)
                            {
                                billingData = new BillingData
                                {
                                    LicNumber = SolroMex.Number,
                                    Email = SolroMex.ClientEmail,
                                    PhoneNumber = SolroMex.ClientPhoneNumber,
                                    Address = SolroMex.ClientAddress
                                };
                            }

                            _smsSettings.Active = active;
                            _smsSettings.BillingData = billingData;
                            _smsSettings.RaisePropertyChanged("Active");
                        }), null);
                    }

                    // The 5 second wait runs on the worker thread, before RunWorkerCompleted is
                    // raised on the synchronization context captured when the worker started.
                    System.Threading.Thread.Sleep(5000);
                };

                // Raises Active again and clears IsUpdating, which enables Refresh and the other
                // actions again.
                background.RunWorkerCompleted += delegate
                {
                    _smsSettings.RaisePropertyChanged("Active");
                    _smsSettings.IsUpdating = false;
                };

                background.RunWorkerAsync();
            }
        }

        #endregion

        #region SaveSmartConnection

        /// <summary>
        /// The view's creation dialog calls this. Because of short-circuit evaluation,
        /// SaveSmartConnection runs only when validation passes, and the returned value tells the
        /// view whether to close.
        /// </summary>
        public bool NewSmartConnectionValidateAndSave()
        {
            return ValidateSmartConnection() && SaveSmartConnection();
        }

        /// <summary>
        /// Returns false in only one case: a save was chosen and validation failed. In every other
        /// case edit mode ends, either after a save or by discarding the edits. The selection
        /// setter and the New, Refresh and Offline actions rely on this to decide whether they may
        /// continue.
        /// </summary>
        private bool VerifySmartConnectionChanges(bool askToSave = true)
        {
            bool canChange = true;

            // Nothing is pending when not editing. The else branch still resets IsEditing to
            // false.
            if (IsEditing && _smartConnectionEditing != null)
            {
                // A changed editor, or an editor with no selection at all (a new item), counts as
                // pending changes.
                if (_smartConnectionSelected == null || (_smartConnectionSelected != null &&
                        !_smartConnectionSelected.IsEqual(_smartConnectionEditing)))
                {
                    bool save = true;

                    // With askToSave true, the user is asked only when the preference is on. When
                    // it is off, save becomes false and the edits are discarded without a
                    // question. The Save button passes false and always saves.
                    if (askToSave)
                    {
                        if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty)
                        {
                            save = MessageDispatcher.Show(Language.Translate(42661), Language.Translate(42645),
                                       MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes;
                        }
                        else
                        {
                            save = false;
                        }
                    }

                    if (save)
                    {
                        if (ValidateSmartConnection())
                        {
                            //To Disable Edit Mode without raise SmartConnectionSelected Property Changed
                            IsEditing = false;

                            // canChange stays true even if this save reports failure.
                            // SaveSmartConnection shows its own warning, and the caller goes ahead
                            // as though the edit were resolved.
                            SaveSmartConnection();
                        }
                        else
                        {
                            canChange = false;
                        }
                    }
                    else
                    {
                        //To Disable Edit Mode without raise SmartConnectionSelected Property Changed
                        IsEditing = false;
                    }
                }
            }
            else
            {
                //To Disable Edit Mode without raise SmartConnectionSelected Property Changed
                IsEditing = false;
            }

            return canChange;
        }

        /// <summary>
        /// Queries the indexer for every name in _allFields and stops at the first error. It shows
        /// _error, which the indexer set during that query. Names a type's validator doesn't handle
        /// come back null.
        /// </summary>
        private bool ValidateSmartConnection()
        {
            bool result = true;

            foreach (string field in _allFields)
            {
                // Importer validators set _error to an empty string on success, and empty counts
                // as no error here.
                if (!string.IsNullOrEmpty(this[field]))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), _error);

                    result = false;

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Picks the save routine by the runtime type of the editor. A cloud editor and a null
        /// editor match no case, so the result stays true.
        /// </summary>
        private bool SaveSmartConnection()
        {
            bool result = true;

            string error = null;

            switch (_smartConnectionEditing)
            {
                case B2BConfig b2b:
                    result = SaveB2B(b2b, out error);

                    break;

                case TorveVoCredentials torveVoCredentials:
                    result = SaveTorveVoCredentials(torveVoCredentials, out error);

                    break;

                case SmsSettings smsSettings:
                    result = SaveSmsSettings(smsSettings, out error);

                    break;

                case QeroCompany qero:
                    result = SaveQero(qero, out error);

                    break;

                case SIBSPayment sibs:
                    result = SaveSIBS(sibs, out error);

                    break;
                case IADocumentImporter importer:
                    result = SaveIAInvoiceImporter(importer, out error);
                    break;
            }

            // A specific error message takes priority and forces false. A plain false without a
            // message shows the generic save warning instead. For example, ChangePasswordImporter
            // returns false with an empty error on a null response, so the generic warning follows
            // its own.
            if (!string.IsNullOrEmpty(error))
            {
                result = false;
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), error);
            }
            else if (!result)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42673));
            }

            return result;
        }

        /// <summary>
        /// Asks for confirmation only when the user preference is on. Each type removes its remote
        /// state before its local config. On success the captured entry is removed and the first
        /// remaining entry is selected.
        /// </summary>
        private bool DeleteSmartConnection()
        {
            if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation &&
                MessageDispatcher.Show(Language.Translate(14164), Language.Translate(37878), MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
            {
                return false;
            }

            bool result = true;

            // Edit mode ends before deleting, so a later reload doesn't collide with an open
            // editor.
            SmartConnectionEditing = null;

            // Captured because the reload calls below can move the selection before the final
            // Remove.
            var deletedConnection = _smartConnectionSelected;

            switch (_smartConnectionSelected)
            {
                case B2BConfig config:
                    result = _b2bManager.DeleteAccessConfig(config);
                    // The &= operator doesn't short-circuit, so the remote credential is removed
                    // even when DeleteAccessConfig failed. Both must succeed for the reload to
                    // run.
                    result &= _serviceManager.RemoveCredentials(config.CredentialId);

                    if (result)
                        LoadB2B(true);

                    break;

                case TorveVoCredentials torveVoCredentials:
                    // The remote credential goes first. The local device link and the stored
                    // credential are deleted only after it succeeds.
                    result = _serviceManager.RemoveCredentials(torveVoCredentials.CredentialId);

                    if (result)
                    {
                        new DeviceAuthenticationProvider().Delete(torveVoCredentials.CredentialId);

                        result = new TorveVoCredentialsProvider().Delete(torveVoCredentials);
                        if (result && torveVoCredentials == _xdService)
                        {
                            _xdService = null;

                            // Deleting the web API credential offers to uninstall the service, but
                            // only when CanUninstall allows it and the user agrees.
                            if (_xdWebApi.CanUninstall())
                            {
                                if (MessageDispatcher.Show(Language.Translate(42675), Language.Translate(42681),
                                        MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                                {
                                    UninstallWebApiServiceInBackground();
                                }
                            }
                        }
                    }

                    break;

                case SmsSettings _:
                    // Also blocked by CanExecuteDelete, so SMS settings are never removed here.
                    result = false;
                    break;

                case XDCloud xdCloud:
                    // The cloud is reloaded whether or not the remote delete worked, so the list
                    // always reflects what is stored. Only result decides the final removal.
                    result = _cloudManager.DeleteCredentials(xdCloud);

                    if (result)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(42646), Language.Translate(42686));
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42687));
                    }

                    LoadXDCloud(true);

                    break;

                case QeroCompany qero:
                    // MainConnect and CorporateConnect configs delete only the local config.
                    // Otherwise the remote credential under ExternalApiKey must be removed first,
                    // and a failure there keeps the local config.
                    if (qero.MainConnect || qero.CorporateConnect)
                    {
                        result = new ConfigProvider().Delete(qero);
                    }
                    else if (_serviceManager.RemoveCredentials(qero.ExternalApiKey))
                    {
                        result = new ConfigProvider().Delete(qero);
                    }
                    else
                    {
                        result = false;
                    }

                    if (result)
                    {
                        LoadQero(true);
                        // The global Qero settings are reset to an empty instance instead of null,
                        // and other parts are notified of the deletion.
                        GlobalVars.GlobalQeroSettings = new QeroCompany();
                        DataOperationsManager.OnDelete(qero);
                    }
                    break;

                case SIBSPayment sibs:
                    // The branch taken depends on whether IConfigId is set: with it, only the
                    // local config is deleted.
                    if (sibs.IConfigId != null)
                    {
                        result = new ConfigProvider().Delete(sibs);
                    }
                    else if (_serviceManager.RemoveCredentials(sibs.IConfigId))
                    {
                        result = new ConfigProvider().Delete(sibs);
                    }
                    else
                    {
                        result = false;
                    }

                    if (result)
                    {
                        // Passing false deactivates the payment type for _paymentMechanism if one
                        // exists, and creates nothing.
                        AddOrEditPaymentMechanism(false);
                        LoadSIBS(true);
                        GlobalVars.GlobalSIBSSettings = new SIBSPayment();
                        DataOperationsManager.OnDelete(sibs);
                        MessageDispatcher.Show(Language.Translate(46084), Language.Translate(41780), MessageButton.OK);
                        // The application restarts after the user confirms the message, so the
                        // deleted payment settings don't stay in memory.
                        RestartApplication();
                    }
                    break;

                case IADocumentImporter importer:
                    // An importer without an Id skips the delete call. result stays true, so the
                    // entry is still reloaded and removed.
                    if (importer.Id != null)
                    {
                        result = new ConfigProvider().Delete(importer);
                    }

                    if (result)
                    {
                        LoadIAInvoiceImporter(true);
                        DataOperationsManager.OnDelete(importer);
                    }
                    break;

                default:
                    result = false;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), " not implemented");
                    break;
            }

            if (result)
            {
                // For types that reloaded above, the captured object may already be gone. Remove
                // then does nothing, and only the selection update matters.
                _smartConnections.Remove(deletedConnection);

                SmartConnectionSelected = _smartConnections.Count > 0 ? _smartConnections[0] : null;
            }

            return result;
        }

        /// <summary>
        /// Writes a credential to the remote service and then to local storage, and places it in
        /// the list. The remote work depends on whether the credential is new, its type and its
        /// Active flag, traced below.
        /// </summary>
        private bool SaveTorveVoCredentials(TorveVoCredentials torveVoCredentials, out string error)
        {
            error = null;

            bool resultWs = true;

            // Captured first. torveVoCredentials may be replaced by FillAuthorizationCode, and IsNew
            // is cleared after the local save.
            bool isNew = torveVoCredentials.IsNew;

            // Credentials other than the web API get an expiry one day ahead, converted to Unix
            // time, and an authorization code. FillAuthorizationCode may return a different
            // instance, and that instance is the one saved and listed.
            if (torveVoCredentials.Type != SmartConnectionType.XDWEBAPI)
            {
                torveVoCredentials.ExpirationDate = default(DateTime).ToUnix(DateTime.Now.AddDays(1));

                torveVoCredentials = _smartConnectManager.FillAuthorizationCode(torveVoCredentials);
            }

            //Web Service Request
            if (isNew)
            {
                // A new web API is first matched against an active remote account with the same
                // user and password. A match adopts that account's terminal, Active flag and
                // CredentialId instead of creating a new one.
                if (torveVoCredentials.Type == SmartConnectionType.XDWEBAPI)
                {
                    // Holds the Active value the user chose, because the remote match below can
                    // overwrite torveVoCredentials.Active.
                    var changeActive = torveVoCredentials.Active;

                    TorveVoLogin matchCredentials = new TorveVoLogin
                    {
                        AppType = SmartConnectionType.XDWEBAPI.ToInt(),
                        User = torveVoCredentials.Username,
                        Pass = torveVoCredentials.Password
                    };


                    TorveVoCredentials matchCredentialsResult = _serviceManager.MatchActiveCredentials(matchCredentials);

                    //Creates the service Account if not exists
                    if (matchCredentialsResult != null)
                    {
                        torveVoCredentials.Terminal = matchCredentialsResult.Terminal;

                        torveVoCredentials.Active = matchCredentialsResult.Active;

                        torveVoCredentials.CredentialId = matchCredentialsResult.CredentialId;
                    }
                    else
                    {
                        // A terminal of 0 or less comes from the <<New>> entry and becomes the
                        // highest known terminal id plus one. For example, ids 1, 2 and 7 give 8.
                        // When the highest id is 0, the fixed value 999999 is used.
                        if (torveVoCredentials.Terminal <= 0)
                        {
                            torveVoCredentials.Terminal = GlobalVars.GlobalListTerminals.Max(x => x.Id);

                            if (torveVoCredentials.Terminal == 0)
                                torveVoCredentials.Terminal = 999999;
                            else
                                torveVoCredentials.Terminal += 1;
                        }

                        // The credential is active only when the remote add succeeds. The same
                        // value decides whether the local save runs.
                        torveVoCredentials.Active = resultWs = _serviceManager.AddCredentials(torveVoCredentials);
                    }

                    // The cloud account learns about the web API credential only when the remote
                    // side succeeded.
                    if (resultWs && _xdCloud != null)
                    {
                        _cloudManager.UpdateWebAPI(_xdCloud, torveVoCredentials);
                    }

                    // The install starts only when the user asked for an active web API and
                    // VerifyService finds it missing. A web API that is already installed isn't
                    // reinstalled.
                    if (changeActive)
                    {
                        //Verify the installation
                        _xdWebApi.VerifyService();

                        //Download Zip, install, initialize
                        if (!_xdWebApi.Installed)
                        {
                            InstallWebApiServiceInBackground(torveVoCredentials);
                        }
                    }
                }
                else
                {
                    // Other new credential types are only added remotely. Their local save
                    // follows.
                    resultWs = _serviceManager.AddCredentials(torveVoCredentials);
                }
            }
            else
            {
                // For an existing credential, the remote update runs only when it was deactivated
                // or is the web API. Saving an active credential of another type changes only
                // local storage, and resultWs stays true.
                if (!torveVoCredentials.Active || torveVoCredentials.Type == SmartConnectionType.XDWEBAPI)
                {
                    if (_xdCloud != null)
                    {
                        _cloudManager.UpdateWebAPI(_xdCloud, torveVoCredentials);
                    }

                    resultWs = _serviceManager.UpdateCredentials(torveVoCredentials);
                }
            }

            if (resultWs)
            {
                // IsNew is still set at this point, so the provider chooses insert or update
                // correctly. It is cleared only after the save succeeds.
                resultWs = new TorveVoCredentialsProvider().Save(torveVoCredentials, torveVoCredentials.IsNew);

                if (resultWs)
                {
                    // Web API credentials become the cached _xdService. Every other type is
                    // announced by UDP so the platform reloads its configuration.
                    torveVoCredentials.IsNew = false;

                    if (torveVoCredentials.Type == SmartConnectionType.XDWEBAPI)
                    {
                        _xdService = torveVoCredentials;
                    }
                    else
                    {
                        //Send UDP messages to request the ReloadConfigs to the platform
                        _smartConnectManager.RequestUdpInitialization(torveVoCredentials);
                    }

                    if (isNew)
                    {
                        // A new credential is placed among the existing credentials with the same
                        // sort used by LoadTorveVoCredentials, so a later reload doesn't reorder
                        // the list.
                        var torveVoCred = _smartConnections
                            .Where(x => x is TorveVoCredentials)
                            .Select(y => (TorveVoCredentials)y)
                            .ToList();

                        torveVoCred.Add(torveVoCredentials);

                        // Uses the same order as LoadTorveVoCredentials. Example: with cloud and SMS
                        // present and the new entry third among the credentials, the insert index
                        // is 2 + 2 = 4.
                        torveVoCred = torveVoCred.OrderBy(t => t.Type).ThenBy(e => e.IsExpired ? 1 : 0).ThenBy(a => !a.Active ? 1 : 0).ToList();
                        int insertIndex = (_xdCloud != null ? 1 : 0) + (_smsSettings != null ? 1 : 0) + torveVoCred.IndexOf(torveVoCredentials);

                        _smartConnections.Insert(insertIndex, torveVoCredentials);
                    }
                    else
                    {
                        // An existing credential replaces the selected entry in place. This relies
                        // on the selection being the object the editor was cloned from.
                        _smartConnections[_smartConnections.IndexOf(_smartConnectionSelected)] = torveVoCredentials;
                    }

                    SmartConnectionSelected = torveVoCredentials;
                }
                else
                {
                    // A local save failure and a remote failure produce different messages. For
                    // the remote case, resultWs is already false when this branch is reached.
                    error = Language.Translate(37889);
                }
            }
            else
            {
                error = Language.Translate(37890);
            }

            return resultWs;
        }

        /// <summary>
        /// Creates the remote SMS account or changes its password when needed, saves the config
        /// locally, pushes billing data when it changed, and swaps the saved object into the list.
        /// </summary>
        private bool SaveSmsSettings(SmsSettings smsSettings, out string error)
        {
            error = null;

            // resultWs starts true, so after a successful CreateAccount the password change below
            // runs too.
            bool resultWs = true, resultBillingData = true;

            //Hash de Password
            smsSettings.SmsConfig.PasswordHash = Hash.GetHash(smsSettings.SmsConfig.Password, Hash.HashType.SHA1, new System.Text.ASCIIEncoding());

            //Web Service Request
            if (!smsSettings.Active)
            {
                // An inactive setting means no remote account exists yet. A failed create stops
                // everything before any local save.
                var response = _smsManager.CreateAccount(_userName, smsSettings.SmsConfig.Password);

                if (!response.Success)
                {
                    error = "QUAMEVEL CREATE ACCOUNT " + response.GetErrorMessage();
                    Log.Write(error);
                    return false;
                }
            }
            else
            {
                // For an active account, the password is changed remotely only when its SHA1 hash
                // differs from the loaded settings. Billing data is pushed only when it differs or
                // no settings were loaded. For example, same password and same billing data mean
                // no remote calls at all.
                resultWs = _smsSettings != null && !smsSettings.SmsConfig.PasswordHash.Equals(_smsSettings.SmsConfig.PasswordHash);
                resultBillingData = _smsSettings == null || !smsSettings.BillingData.IsEquals(_smsSettings.BillingData);
            }

            if (resultWs)
            {
                // A failed password change returns false before the local config is touched, so
                // the stored hash stays in step with the server.
                var response = _smsManager.ChangePassword(smsSettings.SmsConfig.Password);

                if (!response.Success)
                {
                    error = "QUAMEVEL CHANGE ACCOUNT PASSWORD " + response.GetErrorMessage();
                    Log.Write(error);
                    return false;
                }
            }

            //Persist
            if (new ConfigProvider().Save(smsSettings.SmsConfig))
            {
                // The global SMS config gets a clone, so later edits to this object don't leak
                // into it.
                GlobalVars.GlobalSMSConfig = smsSettings.SmsConfig.Clone();

                if (_serviceManager != null && resultBillingData)
                {
                    _serviceManager.AddOrUpdateBillingData(smsSettings.BillingData.Clone());
                }
            }
            else
            {
                error = "QUAMEVEL ERROR SAVING CONFIG ";
                Log.Write(error);
                return false;
            }

            // The previously loaded object is found by reference and replaced. When it wasn't in
            // the list, the new object is inserted right after the cloud entry.
            var currentSmsConnection = _smsSettings;

            _smsSettings = smsSettings;

            if (_smartConnections.Contains(currentSmsConnection))
            {
                _smartConnections[_smartConnections.IndexOf(currentSmsConnection)] = _smsSettings;
            }
            else
            {
                _smartConnections.Insert(_xdCloud != null ? 1 : 0, _smsSettings);
            }

            SmartConnectionSelected = _smsSettings;

            return true;
        }

        /// <summary>
        /// Qero has three modes. MainConnect matches an existing account and creates a store.
        /// CorporateConnect matches an existing account or creates the credential and its mobile
        /// id. The default mode matches an account or creates a client and its credential. Any
        /// error string skips the persist step.
        /// </summary>
        private bool SaveQero(QeroCompany qero, out string error)
        {
            error = null;

            // isNew marks a credential created in this call and leads to ChangeStoreName.
            // hasMobileId marks a MainConnect match and leads to CreateStore.
            bool isNew = false, hasMobileId = false;

            //Web Service Request
            if (qero.IsNew)
            {
                TorveVoLogin matchCredentials = new TorveVoLogin
                {
                    AppType = SmartConnectionType.Qero.ToInt(),
                };

                if (qero.MainConnect)
                {
                    matchCredentials.User = qero.MainName;
                    matchCredentials.Pass = qero.MainPassword;

                    // MainConnect never creates remote accounts. No active match is an error.
                    TorveVoCredentials matchCredentialsResult = _serviceManager.MatchActiveCredentials(matchCredentials);

                    if (matchCredentialsResult != null)
                    {
                        qero.ExternalApiKey = matchCredentialsResult.CredentialId;
                        qero.QeroApiKey = matchCredentialsResult.Authorization;

                        var deviceInfo = _serviceManager.GetMobileIdentificationFromCredentials(matchCredentialsResult.CredentialId);

                        if (deviceInfo != null)
                        {
                            qero.FillCorporateConnectInfo(deviceInfo.DeviceId);
                        }
                        
                        // Set even when no device info was found, so CreateStore runs after the
                        // config is persisted.
                        hasMobileId = true;
                    }
                    else
                    {
                        error = Language.Translate(42743);
                    }
                }
                else if (qero.CorporateConnect)
                {
                    // Corporate mode authenticates with the company name and password rather than
                    // the main account fields.
                    matchCredentials.User = qero.Name;
                    matchCredentials.Pass = qero.Password;


                    TorveVoCredentials matchCredentialsResult = _serviceManager.MatchActiveCredentials(matchCredentials);

                    //Creates the Qero Corporate connect Account if not exists
                    if (matchCredentialsResult != null)
                    {
                        qero.ExternalApiKey = matchCredentialsResult.CredentialId;
                        qero.QeroApiKey = matchCredentialsResult.Authorization;

                        var deviceInfo = _serviceManager.GetMobileIdentificationFromCredentials(matchCredentialsResult.CredentialId);

                        if (deviceInfo != null)
                        {
                            qero.FillCorporateConnectInfo(deviceInfo.DeviceId);
                        }
                    }
                    else
                    {
                        // The new remote credential reuses the API keys typed into the corporate
                        // card, and is bound to this machine's terminal.
                        TorveVoCredentials corporateCredentials = new TorveVoCredentials
                        {
                            Username = matchCredentials.User,
                            Password = matchCredentials.Pass,
                            Active = true,
                            CredentialId = qero.ExternalApiKey,
                            Authorization = qero.QeroApiKey,
                            Terminal = IniFile.Terminal,
                            Type = SmartConnectionType.Qero,
                        };

                        if (!_serviceManager.AddCredentials(corporateCredentials))
                        {
                            error = Language.Translate(42739);
                        }
                        else
                        {
                            // The mobile id records the API and back-office URLs as a JSON
                            // DeviceId. When this fails, the credential just added is removed
                            // again so no half-created account is left.
                            TorveVoMobileId mobileId = new TorveVoMobileId();
                            mobileId.CredentialsId = corporateCredentials.CredentialId;
                            mobileId.ConfigurationId = corporateCredentials.CredentialId;
                            mobileId.ApplicationId = SmartConnectionType.Qero.ToInt().ToString();
                            mobileId.Alias = "Qero CorporateConnect";
                            var deviceInfo = Newtonsoft.Json.Linq.JObject.FromObject(new
                            {
                                ApiUrl = qero.ApiUrl, BackofficeUrl = qero.BackofficeUrl
                            });

                            mobileId.DeviceId = deviceInfo.ToJson();

                            if (_serviceManager.SaveMobileId(mobileId))
                            {
                                isNew = true;
                            }
                            else
                            {
                                _serviceManager.RemoveCredentials(qero.ExternalApiKey);

                                error = Language.Translate(42739);
                            }
                        }
                    }
                }
                else
                {
                    // The default mode uses the screen's user name, not a name typed on the card.
                    matchCredentials.User = _userName;
                    matchCredentials.Pass = qero.Password;


                    TorveVoCredentials matchCredentialsResult = _serviceManager.MatchActiveCredentials(matchCredentials);

                    //Creates the new Qero Account if not exists
                    if (matchCredentialsResult != null)
                    {
                        qero.ExternalApiKey = matchCredentialsResult.CredentialId;
                        qero.QeroApiKey = matchCredentialsResult.Authorization;
                    }
                    else if (_qeroManager.CreateClient(qero, out error))
                    {
                        // Built after CreateClient returns, taking CredentialId and Authorization
                        // from the keys now held on qero.
                        TorveVoCredentials newQeroCredentials = new TorveVoCredentials
                        {
                            Username = matchCredentials.User,
                            Password = matchCredentials.Pass,
                            Active = true,
                            CredentialId = qero.ExternalApiKey,
                            Authorization = qero.QeroApiKey,
                            Terminal = IniFile.Terminal,
                            Type = SmartConnectionType.Qero,
                        };

                        if (!_serviceManager.AddCredentials(newQeroCredentials))
                        {
                            error = Language.Translate(42739);
                        }
                        else
                        {
                            isNew = true;
                        }
                    }
                    else
                    {
                        // The client-creation error is appended under a generic heading on its own
                        // line.
                        error = Language.Translate(42736) + "\n" + error;
                    }
                }
            }
            else
            {
                // For an existing config, the selection is the object the editor was cloned from
                // and carries the stored store name.
                QeroCompany selectedQero = (QeroCompany)SmartConnectionSelected;

                // The warning appears only when StoreName is non-null and differs from the stored
                // name. A null StoreName gives a null comparison, which isn't equal to true, so no
                // warning is shown.
                if (!qero.StoreName?.Equals(selectedQero.StoreName) == true)
                {
                    var result = MessageDispatcher.ShowWin8Style(
                         Language.Translate(42689), Language.Translate(42653), MessageButton.OKCancel, 
                         MessageImage.Warning, MessageResult.Cancel);
                    // Cancelling returns true without saving. SaveSmartConnection treats that as
                    // success and edit mode ends with the edits dropped.
                    if (result == MessageResult.Cancel)
                        return true;
                }
            }

            if (string.IsNullOrEmpty(error))
            {
                //Persist the Qero
                if (new ConfigProvider().Save(qero))
                {
                    // Loyalty settings are rebuilt from the newly stored config before other parts
                    // are notified.
                    LoyaltyProcessor.InitializeLoyaltySettings();

                    DataOperationsManager.OnUpdate(qero);

                    // A store failure only shows a message. The config is already saved and the
                    // method still returns true.
                    if (hasMobileId)
                    {
                        if (!_qeroManager.CreateStore(qero))
                        {
                            MessageDispatcher.Show(Language.Translate(42692), Language.Translate(32275), MessageButton.OK);
                        }
                    }
                    else if (isNew && !_qeroManager.ChangeStoreName(qero, 1))
                    {
                        MessageDispatcher.Show(Language.Translate(42693), Language.Translate(32275), MessageButton.OK);
                    }

                    // The old object is replaced in the list. When no Qero was loaded, the new one
                    // goes after the cloud and SMS entries.
                    QeroCompany currentQero = _qero;

                    _qero = qero;

                    if (_smartConnections.Contains(currentQero))
                    {
                        _smartConnections[_smartConnections.IndexOf(currentQero)] = _qero;
                    }
                    else
                    {
                        var index = (_xdCloud != null ? 1 : 0);
                        index += (_smsSettings != null ? 1 : 0);
                        _smartConnections.Insert(index, _qero);
                    }

                    SmartConnectionSelected = _qero;

                    return true;
                }
                else
                {
                    error = Language.Translate(42734);
                }
            }

            return false;
        }

        /// <summary>
        /// Every saved SIBS config is marked active. Configs loaded from the server take the update
        /// path. Other configs go through the first save, which stores locally and restarts the
        /// application.
        /// </summary>
        private bool SaveSIBS(SIBSPayment sibs, out string error)
        {
            error = null;

            sibs.Active = true;

            // On the update path the payment type is adjusted first. Then either the settings card
            // or the user card is sent, and only a successful remote call leads to ResetSIBS. A
            // failure in both falls through to return false.
            if (sibs.IsUpdateSettings)
            {
                if (!AddOrEditPaymentMechanism(sibs.IsMBWayActive))
                {
                    return false;
                }

                if (sibs.SettingCardEdit)
                {
                    // UpdateSIBSSettings also calls UpdateUser itself when a password was entered.
                    if (UpdateSIBSSettings(sibs))
                        return ResetSIBS(sibs, error);
                }
                else if(UpdateUser(sibs))
                {
                    return ResetSIBS(sibs, error);
                }
            }
            else
            {

                // The payment type is switched on or off according to IsMBWayActive before
                // anything is stored. A failure stops the save.
                if (!AddOrEditPaymentMechanism(sibs.IsMBWayActive))
                {
                    return false;
                }

                // SecretKey and MainPassword are cleared before the config is stored, so they
                // aren't written to the local config.
                ResetsSIBSConfig(sibs);

                // The global settings point at this same object, other parts are notified, and the
                // entry replaces the loaded one or goes after the cloud and SMS entries.
                if (new ConfigProvider().Save(sibs))
                {
                    GlobalVars.GlobalSIBSSettings = sibs;

                    DataOperationsManager.OnUpdate(sibs);
                    var currentSibs = _sibs;

                    _sibs = sibs;

                    if (_smartConnections.Contains(currentSibs))
                    {
                        _smartConnections[_smartConnections.IndexOf(currentSibs)] = _sibs;
                    }
                    else
                    {
                        var index = (_xdCloud != null ? 1 : 0);
                        index += (_smsSettings != null ? 1 : 0);
                        _smartConnections.Insert(index, _sibs);
                    }

                    SmartConnectionSelected = _sibs;

                    // A message is shown, then the application restarts.
                    MessageDispatcher.Show(Language.Translate(46084), Language.Translate(41780), MessageButton.OK);

                    RestartApplication();
                    return true;
                }
                else
                {
                    error = Language.Translate(42734);
                }
            }
            return false;
        }

        /// <summary>
        /// The shared tail of the update path: clear the secrets, persist, update globals and the
        /// list, then restart.
        /// </summary>
        private bool ResetSIBS(SIBSPayment sibs, string error)
        {
            ResetsSIBSConfig(sibs);

            if (new ConfigProvider().Save(sibs))
            {
                GlobalVars.GlobalSIBSSettings = sibs;

                DataOperationsManager.OnUpdate(sibs);
                var currentSibs = _sibs;

                _sibs = sibs;

                if (_smartConnections.Contains(currentSibs))
                {
                    _smartConnections[_smartConnections.IndexOf(currentSibs)] = _sibs;
                }
                else
                {
                    var index = (_xdCloud != null ? 1 : 0);
                    index += (_smsSettings != null ? 1 : 0);
                    _smartConnections.Insert(index, _sibs);
                }

                // The saved entry is selected only when IsMBWayActive is set. Otherwise the
                // current selection is kept.
                if (sibs.IsMBWayActive)
                {
                    SmartConnectionSelected = _sibs;
                }

                MessageDispatcher.Show(Language.Translate(46084), Language.Translate(41780), MessageButton.OK);

                // Returning true matters only if RestartApplication returns.
                RestartApplication();
                return true;
            }
            else
            {
                error = Language.Translate(42734);
            }

            return false;
        }

        /// <summary>
        /// An existing importer must pass the remote password change before anything is stored. New
        /// importers skip it.
        /// </summary>
        private bool SaveIAInvoiceImporter(IADocumentImporter importer, out string error)
        {
            error = string.Empty;
            try
            {
                // On failure, error holds the message from ChangePasswordImporter, or stays empty
                // so SaveSmartConnection shows its generic warning.
                if (!importer.IsNew)
                {
                    if (!ChangePasswordImporter(importer, out error))
                        return false;
                }
                // OldPassword is set to the confirmed password before saving, matching
                // LoadIAInvoiceImporter, which fills OldPassword from the stored
                // ConfirmedPassword.
                importer.OldPassword = importer.ConfirmedPassword;
                if (!new ConfigProvider().Save(importer))
                {
                    error = Language.Translate(42734);
                    return false;
                }

                // Globals and notifications are updated first, then the list. UpdateSmartImporter
                // makes this object the cached _iaDocumentImporter, which is selected next.
                GlobalVars.SetGlobalIAImporterSettings(importer);

                DataOperationsManager.OnUpdate(importer);

                UpdateSmartImporter(importer);

                SmartConnectionSelected = _iaDocumentImporter;
                _iaDocumentImporter.IsNew = false;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and rethrown to the caller.
                Log.Write(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Checks that the new password is non-empty and passes IsSecurePassword before any remote
        /// call. Success requires both status 200 and the Success flag.
        /// </summary>
        private bool ChangePasswordImporter(IADocumentImporter importer, out string error)
        {
            error = string.Empty;
            try
            {
                // Local checks fail with a specific error string, which SaveSmartConnection then
                // shows.
                if (string.IsNullOrEmpty(importer.Password))
                {
                    error = Language.Translate(42701);
                    return false;
                }

                if (!importer.IsSecurePassword(importer.Password))
                {
                    error = Language.Translate(47022);
                    return false;
                }

                using DocumentImporterManager manager = new DocumentImporterManager();
                // The manager is created with a using declaration, so it is disposed when this try
                // block exits, including on exceptions.
                var response = manager.ChangePassword(importer);

                // A null response shows its own warning and returns false with an empty error, so
                // the generic save warning follows as well.
                if (response == null)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                        Language.Translate(65), Language.Translate(14392));
                    return false;
                }

                if (response.StatusCode == 200 && response.Success)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Success,
                        Language.Translate(32275),
                        Language.Translate(41637));
                    return true;
                }

                // Any other status or a false Success becomes this error.
                error = Language.Translate(44423);
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions show a warning, are logged and are rethrown.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(41776),
                    Language.Translate(46827));

                Log.Write(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Replaces the cached importer in the list when the old object is there. Otherwise the new
        /// object is inserted after the cloud, SMS and Qero entries.
        /// </summary>
        private void UpdateSmartImporter(IADocumentImporter importer)
        {
            var currentImporterConnection = _iaDocumentImporter;
            _iaDocumentImporter = importer;

            // The returned object in the replace path keeps its passwords as they are; only the
            // insert path rewrites ConfirmedPassword.
            if (_smartConnections.Contains(currentImporterConnection))
            {
                _smartConnections[_smartConnections.IndexOf(currentImporterConnection)] = _iaDocumentImporter;
                return;
            }

            int index = GetSmartConnectionIndex();

            // For an inserted importer, ConfirmedPassword becomes the decryption of Password with
            // SolroMex.Number.
            _iaDocumentImporter.ConfirmedPassword = SimpleCrypt.Decrypt(_iaDocumentImporter.Password, SolroMex.Number);
            _smartConnections.Insert(index, _iaDocumentImporter);
        }

        /// <summary>
        /// Counts the loaded cloud, SMS and Qero entries. The result is the index just after them,
        /// so 0 to 3.
        /// </summary>
        private int GetSmartConnectionIndex()
        {
            var index = 0;

            if (_xdCloud != null)
            {
                index++;
            }

            if (_smsSettings != null)
            {
                index++;
            }

            if (_qero != null)
            {
                index++;
            }

            return index;
        }

        /// <summary>
        /// When a payment type with the mechanism code exists, its Inactive flag is set to the
        /// opposite of isMBWayActive and saved. When none exists, disabling succeeds without doing
        /// anything. For example, false with no row returns true, and true with no row creates one.
        /// </summary>
        private bool AddOrEditPaymentMechanism(bool isMBWayActive)
        {
            var paymentTypeByMechanism = _paymentTypeProvider.GetByPaymentMechanism(_paymentMechanism);

            if (paymentTypeByMechanism != null)
            {
                // The shared _paymentType gets the same flag, so its state follows the last call.
                paymentTypeByMechanism.Inactive = _paymentType.Inactive = !isMBWayActive;

                return _paymentTypeProvider.Save(paymentTypeByMechanism, false);
            }

            // Short-circuit: CreateMethodPayment runs only when the mechanism must be active and
            // no row exists.
            return !isMBWayActive || CreateMethodPayment();
        }

        /// <summary>
        /// Fills the shared _paymentType as a new active payment type and saves it with insert set
        /// to true. The suggested id also becomes its sort order.
        /// </summary>
        private bool CreateMethodPayment()
        {
            // For example, a suggested id of 12 gives Id 12 and SortOrder 12.
            var newId = _paymentTypeProvider.GetNextSugestedId();

            _paymentType.Id = newId;
            _paymentType.Description = _paymentDescription;
            _paymentType.RequiresExchange = false;
            _paymentType.SendToCheckingAccount = false;
            _paymentType.Inactive = false;
            _paymentType.VisibleDelivery = true;
            _paymentType.Group = 2;
            _paymentType.CurrencyId = 1;
            _paymentType.SortOrder = newId;
            _paymentType.PaymentMechanism = _paymentMechanism;

            return _paymentTypeProvider.Save(_paymentType, true);
        }
        /// <summary>
        /// Clears the two secrets on the object, so the following save doesn't store them and later
        /// use needs them entered again.
        /// </summary>
        private void ResetsSIBSConfig(SIBSPayment sibs)
        {
            sibs.SecretKey = null;
            sibs.MainPassword = null;
        }

        /// <summary>
        /// Matches an active remote credential for the B2B user and password. When none exists, it
        /// creates one from the object's CredentialId plus a mobile id holding the VAT. The access
        /// config is then saved and the entry swapped into the list.
        /// </summary>
        private bool SaveB2B(B2BConfig b2b, out string error)
        {
            error = null;

            try
            {
                TorveVoLogin args = new TorveVoLogin { AppType = 7, User = b2b.Username, Pass = b2b.Password };

                // A match means the account already exists remotely, and its CredentialId replaces
                // the one generated by CreateNewZensaLia.
                var credential = _serviceManager.MatchActiveCredentials(args);

                if (credential == null)
                {
                    credential = new TorveVoCredentials
                    {
                        Active = true,
                        Terminal = 0,
                        Type = SmartConnectionType.ZENSALIA,
                        Username = b2b.Username,
                        Password = b2b.Password,
                        CredentialId = b2b.CredentialId
                    };


                    // Both remote creations are attempted even if the first fails. Either failure
                    // sets the same error, which stops the method before the access config is
                    // saved.
                    if (!_serviceManager.AddCredentials(credential))
                    {
                        error = Language.Translate(42739);
                    }

                    // The mobile id links the credential to the client's VAT.
                    var mobileId = new TorveVoMobileId
                    {
                        DeviceId = b2b.Vat,
                        ApplicationId = SmartConnectionType.ZENSALIA.ToInt().ToString(),
                        CredentialsId = b2b.CredentialId,
                        ConfigurationId = b2b.CredentialId
                    };

                    if (!_serviceManager.SaveMobileId(mobileId))
                    {
                        error = Language.Translate(42739);
                    }
                }
                else
                {
                    b2b.CredentialId = credential.CredentialId;
                }

                if (!string.IsNullOrEmpty(error))
                {
                    return false;
                }

                // Reached only when the remote credential is in place.
                if (!_b2bManager.SaveAccessConfig(b2b))
                {
                    error = Language.Translate(46473);
                    return false;
                }

                // The old object is replaced by reference. A new one goes after the cloud, SMS and
                // Qero entries.
                var currentB2B = _zensaLia;
                _zensaLia = b2b;

                if (_smartConnections.Contains(currentB2B))
                    _smartConnections[_smartConnections.IndexOf(currentB2B)] = _zensaLia;
                else
                {
                    var index = (_xdCloud != null ? 1 : 0);
                    index += (_smsSettings != null ? 1 : 0);
                    index += (_qero != null ? 1 : 0);

                    _smartConnections.Insert(index, _zensaLia);
                }

                SmartConnectionSelected = _zensaLia;
                
                return true;
            }
            catch (Exception ex)
            {
                // Any exception becomes the access-config error, so SaveSmartConnection reports it
                // instead of crashing.
                Log.Write(ex);
                error = Language.Translate(46473);
                return false;
            }
        }
        #endregion


        #region AsyncDispatcher Requests From Other Threads

        /// <summary>
        /// Both the online and offline authentication events call the same handler. cancel true
        /// detaches exactly what cancel false attached.
        /// </summary>
        private void BackgroundRequests(bool cancel = false)
        {
            if (cancel)
            {
                SmartConnectManager.DeviceAuthenticated -= RefreshTorveVoCredentialsRequest;
                SmartConnectManager.OfflineDeviceAuthenticated -= RefreshTorveVoCredentialsRequest;
            }
            else
            {
                SmartConnectManager.DeviceAuthenticated += RefreshTorveVoCredentialsRequest;
                SmartConnectManager.OfflineDeviceAuthenticated += RefreshTorveVoCredentialsRequest;
            }
        }

        /// <summary>
        /// Called from the authentication events, possibly off the UI thread. All its work runs
        /// inside ExecuteDispatcherRequest, and nothing happens when no dispatcher is attached.
        /// </summary>
        private void RefreshTorveVoCredentialsRequest()
        {
            if (ExecuteDispatcherRequest != null)
            {
                ExecuteDispatcherRequest(new Action(() =>
                {
                    // During an edit the user is asked first. Setting the selection to null runs
                    // VerifySmartConnectionChanges, which saves or discards the edit. Restoring
                    // the old selection then returns to it.
                    if (_isEditing)
                    {
                        if (MessageDispatcher.Show(Language.Translate(42694), Language.Translate(32275), MessageButton.YesNo) == MessageResult.Yes)
                        {
                            var selected = _smartConnectionSelected;
                            SmartConnectionSelected = null;
                            SmartConnectionSelected = selected;

                            // When validation kept the edit open, IsEditing stays true and the
                            // reload is skipped, so the editor isn't replaced under the user.
                            if (!_isEditing)
                                LoadTorveVoCredentials(true);
                        }
                    }
                    else
                    {
                        // With no open edit, the credentials are reloaded right away, keeping the
                        // selection by CredentialId.
                        LoadTorveVoCredentials(true);
                    }

                }), null);
            }
        }

        #endregion

        #region IDataErrorInfo

        /// <summary>
        /// Written by each indexer call and read by ValidateSmartConnection right after, so it
        /// always holds the result of the last column queried.
        /// </summary>
        private string _error = null;

        public string Error
        {
            get { return _error; }
        }

        /// <summary>
        /// Validates one column of the editing object by delegating to its type's validator. A null
        /// editor, the cloud type or unknown columns leave the result null. Each call resets _error
        /// first, so results don't carry over between columns.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                _error = null;

                switch (_smartConnectionEditing)
                {
                    case B2BConfig b2b:
                        ValidateB2BConfigColumn(columnName, b2b);

                        break;

                    case TorveVoCredentials torveVoCredentials:
                        ValidateTorveVoCredentialsColumn(columnName, torveVoCredentials);

                        break;

                    case SmsSettings smsSettings:
                        ValidateSmsSettingsColumn(columnName, smsSettings);

                        break;

                    case QeroCompany qero:
                        ValidateQeroCompanyColumn(columnName, qero);
                        break;

                    case SIBSPayment sibs:
                        ValidateSIBSPaymentColumn(columnName, sibs);
                        break;

                    case IADocumentImporter importer:
                        ValidateIADocumentImporterColumn(columnName, importer);
                        break;
                }

                return _error;
            }
        }

        /// <summary>
        /// The column names ValidateSmartConnection queries before a save. A name handled by a
        /// validator must also be listed here to block a save.
        /// </summary>
        private readonly static string[] _allFields = new string[]
        {
            "Terminal",
            "DeviceAlias",
            "Password",
            "Email",
            "PhoneNumber",
            "AlfaSender",
            "ReportMode",
            "Mobile",
            "MainName",
            "MainPassword",
            "StoreName",
            "BranchStoreName",
            "BackofficeUrl",
            "ApiUrl",
            "QeroApiKey",
            "ExternalApiKey",
            "CorporatePassword",
            "CorporateStoreName",
            "ClientId",
            "TerminalId",
            "Entity",
            "MinimumExpirationDays",
            "SibsToken",
            "SecretKey",
            "AccessType",
            "RegisterPassword",
            "ConfirmedPassword",
            "NewPassword",
            "EmailVerificationCode"
        };

        private void ValidateB2BConfigColumn(string columnName, B2BConfig b2b)
        {
            switch (columnName)
            {
                case "AccessType":
                    // A BusinessAccess of 0 means no access type was chosen.
                    if (b2b.BusinessAccess == 0)
                        _error = Language.Translate(46474);

                    break;

                case "Password":
                    if (string.IsNullOrEmpty(b2b.Password))
                        _error = Language.Translate(42701);

                    break;
            }
        }

        /// <summary>
        /// The terminal must be one of the ids in _terminals, and a web API can't use this
        /// machine's own terminal. A device alias is required only for existing credentials other
        /// than the web API.
        /// </summary>
        private void ValidateTorveVoCredentialsColumn(string columnName, TorveVoCredentials torveVoCredentials)
        {
            switch (columnName)
            {
                case "Terminal":
                    // Uses the list last built by Terminals. For example, Terminal 0 passes only
                    // while the <<New>> entry is present.
                    if (_terminals == null || _terminals.FirstOrDefault(x => x.Id == torveVoCredentials.Terminal) == null)
                    {
                        _error = Language.Translate(42697);
                    }
                    else if (torveVoCredentials.Type == SmartConnectionType.XDWEBAPI && torveVoCredentials.Terminal == IniFile.Terminal)
                    {
                        // Binding a web API to IniFile.Terminal is refused.
                        _error = Language.Translate(42698);
                    }

                    break;

                case "DeviceAlias":
                    if (!torveVoCredentials.IsNew && torveVoCredentials.Type != SmartConnectionType.XDWEBAPI &&
                        (torveVoCredentials.Device == null || string.IsNullOrEmpty(torveVoCredentials.Device.Alias)))
                    {
                        _error = Language.Translate(42699);
                    }

                    break;

                case "Password":
                    if (string.IsNullOrEmpty(torveVoCredentials.Password))
                        _error = Language.Translate(42701);

                    break;
            }
        }

        /// <summary>
        /// Each of the four required SMS fields only has to be non-empty.
        /// </summary>
        private void ValidateSmsSettingsColumn(string columnName, SmsSettings smsSettings)
        {
            switch (columnName)
            {
                case "Password":
                    if (string.IsNullOrEmpty(smsSettings.Password))
                        _error = Language.Translate(42701);

                    break;

                case "Email":
                    if (string.IsNullOrEmpty(smsSettings.Email))
                        _error = Language.Translate(42704);

                    break;

                case "PhoneNumber":
                    if (string.IsNullOrEmpty(smsSettings.PhoneNumber))
                        _error = Language.Translate(42705);

                    break;
                   
                case "AlfaSender":
                    if (string.IsNullOrEmpty(smsSettings.AlfaSender))
                        _error = Language.Translate(42706);

                    break;
            }
        }

        /// <summary>
        /// The active card decides which rules apply. MainConnect is checked before
        /// CorporateConnect, so when both are set the main-connect rules win.
        /// </summary>
        private void ValidateQeroCompanyColumn(string columnName, QeroCompany qero)
        {
            if (qero.MainConnect)
            {
                ValidateQeroCompanyMainConnectCard(columnName, qero);
            }
            else if (qero.CorporateConnect)
            {
                ValidateQeroCompanyCorporateConnectCard(columnName, qero);
            }
            else
            {
                switch (columnName)
                {
                    case "Mobile":
                        if (string.IsNullOrEmpty(qero.Mobile))
                            _error = Language.Translate(42705);

                        break;

                    case "Email":
                        if (string.IsNullOrEmpty(qero.Email))
                            _error = Language.Translate(42704);

                        break;

                    case "Password":
                        // Passwords must be at least 8 characters. For example, "abc12345" passes
                        // and "abc1234" fails.
                        if (string.IsNullOrEmpty(qero.Password))
                            _error = Language.Translate(42701);
                        else if (qero.Password.Length < 8)
                            _error = Language.Translate(42708);

                        break;

                    case "StoreName":
                        if (string.IsNullOrEmpty(qero.StoreName))
                            _error = Language.Translate(42710);

                        break;
                }
            }
        }

        /// <summary>
        /// Both URLs share one message and both API keys share another. The corporate password is
        /// read from Password under its own column name.
        /// </summary>
        private void ValidateQeroCompanyCorporateConnectCard(string columnName, QeroCompany qero)
        {
            switch (columnName)
            {
                case "BackofficeUrl":
                    if (string.IsNullOrEmpty(qero.BackofficeUrl))
                        _error = Language.Translate(42712);

                    break;

                case "ApiUrl":
                    if (string.IsNullOrEmpty(qero.ApiUrl))
                        _error = Language.Translate(42712);

                    break;

                case "QeroApiKey":
                    if (string.IsNullOrEmpty(qero.QeroApiKey))
                        _error = Language.Translate(42713);

                    break;

                case "ExternalApiKey":
                    if (string.IsNullOrEmpty(qero.ExternalApiKey))
                        _error = Language.Translate(42713);

                    break;

                case "CorporatePassword":
                    if (string.IsNullOrEmpty(qero.Password))
                        _error = Language.Translate(42701);
                    else if (qero.Password.Length < 8)
                        _error = Language.Translate(42708);

                    break;

                case "StoreName":
                case "CorporateStoreName":
                    if (string.IsNullOrEmpty(qero.StoreName))
                        _error = Language.Translate(42710);

                    break;
            }
        }

        /// <summary>
        /// StoreName and BranchStoreName both check the same StoreName property.
        /// </summary>
        private void ValidateQeroCompanyMainConnectCard(string columnName, QeroCompany qero)
        {
            switch (columnName)
            {
                case "MainName":
                    if (string.IsNullOrEmpty(qero.MainName))
                        _error = Language.Translate(42707);

                    break;

                case "MainPassword":
                    if (string.IsNullOrEmpty(qero.MainPassword))
                        _error = Language.Translate(42701);
                    else if (qero.MainPassword.Length < 8)
                        _error = Language.Translate(42708);

                    break;

                case "StoreName":
                case "BranchStoreName":
                    if (string.IsNullOrEmpty(qero.StoreName))
                        _error = Language.Translate(42710);

                    break;
            }
        }

        /// <summary>
        /// Several cards can be active together. Each matching validator runs for the same column,
        /// and a later one can set _error again. The configuration rules run twice when both
        /// ConfigurationCard and SettingCardEdit are set.
        /// </summary>
        private void ValidateSIBSPaymentColumn(string columnName, SIBSPayment sibs)
        {
            if (sibs.RegistrationCard)
                ValidateSIBSPaymentRegistrationCard(columnName, sibs);

            if (sibs.ForgotPassword)
                ValidateSIBSPaymentForgotPasswordCard(columnName, sibs);

            if (sibs.ConfigurationCard)
                ValidateSIBSPaymentConfiguration(columnName, sibs);

            if (sibs.LoginCard)
                ValidateSIBSPaymentLoginCard(columnName, sibs);

            if (sibs.LoginCardEdit)
                ValidateSIBSPaymentLoginCardEdit(columnName, sibs);

            if (sibs.SettingCardEdit)
                ValidateSIBSPaymentConfiguration(columnName, sibs);
        }

        /// <summary>
        /// Checks the identifiers and keys required to talk to the payment service.
        /// </summary>
        private void ValidateSIBSPaymentConfiguration(string columnName, SIBSPayment sibs)
        {
            switch (columnName)
            {
                case "ClientId":
                    if (string.IsNullOrEmpty(sibs.ClientId))
                        _error = Language.Translate(45863);

                    break;

                case "TerminalId":
                    if (string.IsNullOrEmpty(sibs.TerminalId))
                        _error = Language.Translate(45864);

                    break;

                case "SibsToken":
                    if (string.IsNullOrEmpty(sibs.SibsToken))
                        _error = Language.Translate(45865);

                    break;

                case "SecretKey":
                    if (string.IsNullOrEmpty(sibs.SecretKey))
                        _error = Language.Translate(46070);

                    break;

                case "MinimumExpirationDays":
                    // Zero is allowed; only negative values are rejected.
                    if (sibs.MinimumExpirationDays < 0)
                        _error = Language.Translate(47312);

                    break;
            }
        }

        private void ValidateSIBSPaymentLoginCardEdit(string columnName, SIBSPayment sibs)
        {
            switch (columnName)
            {
                case "Password":
                    // On the login-edit card the password is optional. A non-null value must still
                    // be at least 8 characters.
                    if (sibs.Password != null && sibs.Password.Length < 8)
                        _error = Language.Translate(42708);

                    break;
            }
        }

        private void ValidateSIBSPaymentLoginCard(string columnName, SIBSPayment sibs)
        {
            switch (columnName)
            {
                case "MainName":
                    if (string.IsNullOrEmpty(sibs.MainName))
                        _error = Language.Translate(42707);

                    break;

                case "MainPassword":
                    if (string.IsNullOrEmpty(sibs.MainPassword))
                        _error = Language.Translate(42701);
                    else if (sibs.MainPassword.Length < 8)
                        _error = Language.Translate(42708);

                    break;
            }
        }

        /// <summary>
        /// Both fields share one message, so either missing value gives the same text.
        /// </summary>
        private void ValidateSIBSPaymentForgotPasswordCard(string columnName, SIBSPayment sibs)
        {
            switch (columnName)
            {
                case "SibsToken":
                    if (string.IsNullOrEmpty(sibs.SibsToken))
                        _error = Language.Translate(43044);

                    break;

                case "SecretKey":
                    if (string.IsNullOrEmpty(sibs.SecretKey))
                        _error = Language.Translate(43044);

                    break;
            }
        }

        /// <summary>
        /// Name and Nif reuse the phone and email messages of the other validators.
        /// </summary>
        private void ValidateSIBSPaymentRegistrationCard(string columnName, SIBSPayment sibs)
        {
            switch (columnName)
            {
                case "Name":
                    if (string.IsNullOrEmpty(sibs.Name))
                        _error = Language.Translate(42705);

                    break;

                case "Nif":
                    if (string.IsNullOrEmpty(sibs.Nif))
                        _error = Language.Translate(42704);

                    break;

                case "Password":
                    if (string.IsNullOrEmpty(sibs.Password))
                        _error = Language.Translate(42701);
                    else if (sibs.Password.Length < 8)
                        _error = Language.Translate(42708);

                    break;
            }
        }

        /// <summary>
        /// The three importer groups are checked in order. When groups share a column such as
        /// ConfirmedPassword, the last one to run sets _error.
        /// </summary>
        private void ValidateIADocumentImporterColumn(string columnName, IADocumentImporter importer)
        {
            if (importer.IsRegistration)
                ValidateIADocumentImporterRegistrationCard(columnName, importer);

            if (importer.IsPasswordRecoveryGroupVisible)
                ValidateIADocumentImporterPasswordRecoveryCard(columnName, importer);

            if (importer.IsForgotPasswordGroupVisible)
                ValidateIADocumentImporterForgotPasswordCard(columnName, importer);
        }

        /// <summary>
        /// Success sets _error to an empty string rather than leaving it null.
        /// ValidateSmartConnection treats both as no error.
        /// </summary>
        private void ValidateIADocumentImporterForgotPasswordCard(string columnName, IADocumentImporter importer)
        {
            switch (columnName)
            {
                case "RecoverEmail":
                    if (string.IsNullOrEmpty(importer.Email))
                    {
                        _error = Language.Translate(112);
                        break;
                    }

                    if (!importer.ValidateEmail(importer.Email))
                    {
                        _error = Language.Translate(112);
                        break;
                    }

                    _error = string.Empty;
                    break;

                case "EmailVerificationCode":
                    if (string.IsNullOrEmpty(importer.EmailVerificationCode))
                    {
                        _error = Language.Translate(47031);
                        break;
                    }

                    _error = string.Empty;
                    break;

                case "NewPassword":
                    {
                        // The password and confirmation rules come from the importer itself. The
                        // result, null or empty included, becomes the column's error.
                        _error = importer.ValidatePassword(importer.NewPassword, importer.ConfirmedPassword);
                        break;
                    }
                case "ConfirmedPassword":
                    {
                        _error = importer.ValidateConfirmedPassword(importer.NewPassword, importer.ConfirmedPassword);
                        break;
                    }


            }


        }

        /// <summary>
        /// The same code and password rules as the forgot-password card, without the email check.
        /// </summary>
        private void ValidateIADocumentImporterPasswordRecoveryCard(string columnName, IADocumentImporter importer)
        {
            switch (columnName)
            {
                case "EmailVerificationCode":
                    if (string.IsNullOrEmpty(importer.EmailVerificationCode))
                    {
                        _error = Language.Translate(47031);
                        break;
                    }

                    _error = string.Empty;
                    break;

                case "NewPassword":
                    {
                        _error = importer.ValidatePassword(importer.NewPassword, importer.ConfirmedPassword);
                        break;
                    }
                case "ConfirmedPassword":
                    {
                        _error = importer.ValidateConfirmedPassword(importer.NewPassword, importer.ConfirmedPassword);
                        break;
                    }

            }
        }

        /// <summary>
        /// Registration checks the email, then the password pair, using Password rather than
        /// NewPassword.
        /// </summary>
        private void ValidateIADocumentImporterRegistrationCard(string columnName, IADocumentImporter importer)
        {
            switch (columnName)
            {
                case "RegisterEmail":
                    if (string.IsNullOrEmpty(importer.Email))
                    {
                        _error = Language.Translate(42701);
                        break;
                    }

                    if (!importer.ValidateEmail(importer.Email))
                    {
                        _error = Language.Translate(112);
                        break;
                    }

                    _error = string.Empty;
                    break;

                case "RegisterPassword":
                    {
                        _error = importer.ValidatePassword(importer.Password, importer.ConfirmedPassword);
                        break;
                    }
                case "ConfirmedPassword":
                    {
                        _error = importer.ValidateConfirmedPassword(importer.Password, importer.ConfirmedPassword);
                        break;
                    }
            }
        }

        #endregion

        #region WebApi Background

        /// <summary>
        /// Runs only for a web API credential. The credential and the cloud entry are marked busy,
        /// which blocks Refresh and a second install. The five-step process is registered so it
        /// shows in the process list, and it carries the credential through to the completion
        /// handler.
        /// </summary>
        private void InstallWebApiServiceInBackground(TorveVoCredentials torveVoCredentials)
        {
            if (torveVoCredentials != null && torveVoCredentials.Type == SmartConnectionType.XDWEBAPI)
            {
                torveVoCredentials.IsUpdating = true;

                if (_xdCloud != null) _xdCloud.IsUpdating = true;

                var process = new BackgroundProcess(
                    Guid.NewGuid(),
                    InstallWebApiServiceProcess,
                    InstallWebApiServiceCompleted)
                {
                    Name = Language.Translate(42681),
                    Description = Language.Translate(42715),
                    MaxProgress = 5,
                    AllowLog = true,
                    AllowCancelation = true
                };

                BackgroundProcessManager.Register(process);

                // The credential is passed as the process argument. InstallWebApiServiceProcess
                // copies it to e.Result for the completion handler.
                process.Start(torveVoCredentials, true);
            }
        }

        /// <summary>
        /// Runs four steps in order: download, extract, install on the credential's terminal,
        /// verify. Cancellation is checked before each one, and any failure skips the rest. Cleanup
        /// always runs at the end. Exceptions in a step count as failure.
        /// </summary>
        private void InstallWebApiServiceProcess(object sender, ProcessEventArgs e)
        {
            // Set first, so the completion handler gets the credential even if a later step fails.
            e.Result = e.Argument;

            int i = 0;

            bool success = true;

            TorveVoCredentials torveVoCredentials = (TorveVoCredentials)e.Argument;

            var process = (BackgroundProcess)sender;

            if (e.CancellationPending)
            {
                process.AddLog(Language.Translate(42716));

                success = false;
            }
            else
            {
                // The progress value is posted before the increment and the text after it. The
                // first step therefore reports value 0 and text "1/5", the second value 1 and
                // "2/5".
                process.UpdateCurrentProcessValue(i++);

                process.ProgressDescription = i.ToString() + "/" + process.MaxProgress.ToString() + Language.Translate(42717);
                process.AddLog(process.ProgressDescription);

                try
                {
                    success = _xdWebApi.DownloadZip();
                }
                catch
                {
                    success = false;
                }

                process.AddLog(success ? Language.Translate(42720) : Language.Translate(42721));
            }

            // Each later step repeats the same pattern, and success carries the result of the step
            // before.
            if (success)
            {
                if (e.CancellationPending)
                {
                    process.AddLog(Language.Translate(42716));

                    success = false;
                }
                else
                {
                    process.UpdateCurrentProcessValue(i++);

                    process.ProgressDescription = i.ToString() + "/" + process.MaxProgress.ToString() + Language.Translate(42723);
                    process.AddLog(process.ProgressDescription);

                    try
                    {
                        success = _xdWebApi.ExtractZip();
                    }
                    catch
                    {
                        success = false;
                    }

                    process.AddLog(success ? Language.Translate(42720) : Language.Translate(42721));
                }
            }

            if (success)
            {
                if (e.CancellationPending)
                {
                    process.AddLog(Language.Translate(42716));

                    success = false;
                }
                else
                {
                    process.UpdateCurrentProcessValue(i++);

                    process.ProgressDescription = i.ToString() + "/" + process.MaxProgress.ToString() + Language.Translate(42724);
                    process.AddLog(process.ProgressDescription);

                    try
                    {
                        // The service is installed for the terminal stored in the credential,
                        // which SaveTorveVoCredentials may have just assigned.
                        success = _xdWebApi.Install(torveVoCredentials.Terminal);
                    }
                    catch
                    {
                        success = false;
                    }

                    process.AddLog(success ? Language.Translate(42720) : Language.Translate(42721));
                }
            }

            if (success)
            {
                if (e.CancellationPending)
                {
                    process.AddLog(Language.Translate(42716));

                    success = false;
                }
                else
                {
                    process.UpdateCurrentProcessValue(i++);

                    process.ProgressDescription = i.ToString() + "/" + process.MaxProgress.ToString() + Language.Translate(42725);
                    process.AddLog(process.ProgressDescription);

                    // The verify step only logs its outcome. An error string from VerifyService
                    // doesn't change success.
                    string error = null;

                    try
                    {
                        error = _xdWebApi.VerifyService();
                    }
                    catch { }

                    if (string.IsNullOrEmpty(error)) process.AddLog(Language.Translate(42720));
                    else process.AddLog(Language.Translate(42721) + ": " + error);
                }
            }

            // Cleanup uses fixed values, value 4 and text "5/5", since i depends on how many steps
            // ran.
            process.UpdateCurrentProcessValue(4);

            process.ProgressDescription = 5.ToString() + "/" + process.MaxProgress.ToString() + Language.Translate(42729);
            process.AddLog(process.ProgressDescription);

            try
            {
                success = _xdWebApi.CleanTmpfiles();
            }
            catch
            {
                success = false;
            }

            process.AddLog(success ? Language.Translate(42720) : Language.Translate(42721));
        }

        /// <summary>
        /// Copies the real install state into the credential and clears the busy flags. The Active
        /// and Running notifications are raised on the UI thread through the dispatcher.
        /// </summary>
        private void InstallWebApiServiceCompleted(object sender, ProcessCompletedEventArgs e)
        {
            TorveVoCredentials torveVoCredentials = (TorveVoCredentials)e.Result;

            torveVoCredentials.Active = _xdWebApi.Installed;

            torveVoCredentials.Running = _xdWebApi.Running;

            torveVoCredentials.IsUpdating = false;

            if (_xdCloud != null) _xdCloud.IsUpdating = false;

            if (ExecuteDispatcherRequest != null)
            {
                ExecuteDispatcherRequest(new Action(() =>
                {
                    torveVoCredentials.RaisePropertyChanged("Active");
                    torveVoCredentials.RaisePropertyChanged("Running");
                }), null);
            }
        }

        /// <summary>
        /// Two steps: uninstall, then remove install files. Cleanup runs only after a successful
        /// uninstall. The work is attached through DoWork, and the process starts with no argument.
        /// </summary>
        private void UninstallWebApiServiceInBackground()
        {
            var process = new BackgroundProcess(Guid.NewGuid())
            {
                Name = Language.Translate(42681),
                Description = Language.Translate(42730),
                MaxProgress = 2,
                AllowLog = true,
                AllowCancelation = true
            };

            process.DoWork += (sender, e) =>
            {
                int i = 0;

                bool success = true;

                if (e.CancellationPending)
                {
                    process.AddLog(Language.Translate(42716));

                    success = false;

                    // Returning from the handler ends the process. The local success flag is only
                    // for the log.
                    return;
                }

                process.UpdateCurrentProcessValue(i++);

                process.ProgressDescription = i.ToString() + "/" + process.MaxProgress.ToString() + Language.Translate(42731);
                process.AddLog(process.ProgressDescription);

                try
                {
                    success = _xdWebApi.Uninstall();
                }
                catch
                {
                    success = false;
                }

                process.AddLog(success ? Language.Translate(42720) : Language.Translate(42721));

                if (!success)
                    return;

                if (e.CancellationPending)
                {
                    process.AddLog(Language.Translate(42716));

                    success = false;

                    return;
                }

                process.UpdateCurrentProcessValue(i++);

                process.ProgressDescription = i.ToString() + "/" + process.MaxProgress.ToString() + Language.Translate(42732);
                process.AddLog(process.ProgressDescription);

                try
                {
                    success = _xdWebApi.CleanInstallFiles();
                }
                catch
                {
                    success = false;
                }

                process.AddLog(success ? Language.Translate(42720) : Language.Translate(42721));
            };

            BackgroundProcessManager.Register(process);

            process.Start(null, true);
        }

        #endregion

        #region SIBS Background

        /// <summary>
        /// Sends the settings card to the remote service for the id decrypted from RowKey. On
        /// success it clears the local secrets, updates the user when a password was entered, and
        /// reports the outcome. Any exception becomes false with a message.
        /// </summary>
        public bool UpdateSIBSSettings(SIBSPayment sibs)
        {
            try
            {
                // A fresh response object, so a failure inside the worker thread leaves this
                // object rather than an earlier reply.
                _sibSettingsResponse = new Response<SIBSSettings>();

                var decryptId = SimpleCrypt.Decrypt(sibs.RowKey, SolroMex.Number);
                if (string.IsNullOrEmpty(decryptId))
                {
                    var errorMessage = _sibSettingsResponse.Report[0]?.ToString();
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), errorMessage);
                    Log.Write("Error: " + Language.Translate(42172), errorMessage);
                    return false;
                }

                _sibsSettings = new SIBSSettings(sibs);
                // The call runs on a new thread that has no UI synchronization context. Blocking
                // on Result there, while the calling thread waits in Join, doesn't need the UI
                // thread to resume the asynchronous call.
                var requestSettingsThread = new Thread(() =>
                {
                    try
                    {
                        _sibSettingsResponse = _sibsManager.UpdateSettingsAsync(decryptId, _sibsSettings).Result;
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), ex.Message);
                    }
                });


                // Join makes this method synchronous. The response field is read only after the
                // thread has finished.
                requestSettingsThread.Start();
                requestSettingsThread.Join();

                if (_sibSettingsResponse.Success)
                {
                    ResetsSIBSConfig(sibs);

                    // The user update result is ignored. Only the settings response decides the
                    // return value.
                    if (sibs.Password != null)
                    {
                        UpdateUser(sibs);
                    }

                    MessageDispatcher.ViewMessage(ViewMessageImage.Success, Language.Translate(15041), Language.Translate(14311));
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), _sibSettingsResponse.Report[0]?.ToString());
                }

                return _sibSettingsResponse.Success;
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), ex.Message);
                Log.Write("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends the name, VAT and password to the remote user endpoint, using the same
        /// thread-and-Join pattern as UpdateSIBSSettings. It returns the response's Success flag.
        /// </summary>
        public bool UpdateUser(SIBSPayment sibs)
        {
            try
            {

                _userResponse = new Response<CreateAccountResponse>();

                var decryptId = SimpleCrypt.Decrypt(sibs.RowKey, SolroMex.Number);
                if (string.IsNullOrEmpty(decryptId))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), Language.Translate(32275));
                    Log.Write("Error: " + Language.Translate(42172), Language.Translate(32275));
                    return false;
                }

                _userRequest = new UserRequest
                {
                    UserName = sibs.Name,
                    Vat = sibs.Nif,
                    Password = sibs.Password
                };

                var requestThread = new Thread(() =>
                {
                    try
                    {
                        _userResponse = _sibsManager.UpdateUserAsync(decryptId, _userRequest).Result;
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), ex.Message);
                    }
                });

                // The UI thread waits here until the request thread ends.
                requestThread.Start();
                requestThread.Join();

                return _userResponse.Success;
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32275), ex.Message);
                Log.Write("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts the launcher and then shuts this process down. Non-default ini and license file
        /// names are passed along. For example, IniFile "shop.ini" gives the arguments "
        /// /IniFile=shop.ini", since appending to the initially unset Arguments yields just the new
        /// text.
        /// </summary>
        private static void RestartApplication()
        {
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "RalnoRa.GC.Launcher.exe"
                };

                if (Constant.IniFile != "xd.ini")
                {
                    startInfo.Arguments += " /IniFile=" + Constant.IniFile;
                }

                if (Constant.LicFile != "xd.lic")
                {
                    startInfo.Arguments += " /LicFile=" + Constant.LicFile;
                }


                // A failure to start the launcher is ignored. The shutdown below happens either
                // way.
                System.Diagnostics.Process.Start(startInfo);
            }
            catch
            {
            }

            Shutdown.Now();
        }

        #endregion
    }
}
