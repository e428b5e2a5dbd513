/*
 * Drives a cashier-session management screen. It loads cashier account sessions through
 * CashierAccountSessionProvider and turns each one into a CashierAccountGrid row holding the
 * amount, the declared total and their difference, shown under a fixed set of grid columns. The
 * chosen filter in FilterSelectedId decides which provider query runs, and changing the filter,
 * user or business account reloads the rows and announces the new collection. Menu buttons and
 * commands first check the selected row, then raise events carrying the session reloaded by Id.
 * Printing, editing, opening and closing are left to whoever handles those events. Validation
 * results come back as FunctionResponse objects, and their error text is shown in an exclamation
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.BusinessAccountFlow.Utils;

namespace RalnoRa.ViewModel
{
    #region Underline Class

    /// <summary>
    /// Event data handed to the show-movements, print, edit-declared and close handlers. The
    /// session it carries is the entity loaded again by Id from the provider, not the grid row the
    /// user clicked.
    /// </summary>
    public class CashierSessionEventArgs : EventArgs
    {
        public readonly CashierAccountSession Session;

        public CashierSessionEventArgs(CashierAccountSession cas)
        {
            Session = cas;
        }
    }

    /// <summary>
    /// Event data for AlterFilterRequest, carrying the filter value that ChangeFilter has just
    /// applied to the grid.
    /// </summary>
    public class AlterFilterEventArgs : EventArgs
    {
        public readonly SessionFilterParameters FilterType;

        public AlterFilterEventArgs(SessionFilterParameters filterType)
        {
            FilterType = filterType;
        }
    }

    /// <summary>
    /// Definition of a entity to use of strutures from other layers.
    /// </summary>
    public class CashierAccountGrid
    {
        public int Id { get; set; }

        public int CashierAccountId { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// Null while the session is still open; the grid values, the edit check and the close
        /// check all branch on whether this has a value.
        /// </summary>
        public DateTime? EndDate { get; set; }

        public int OpenUserId { get; set; }

        public int CloseUserId { get; set; }

        /// <summary>
        /// Balance of a closed session as set by BuildCollectionGrid; it stays zero while EndDate
        /// is null.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Total declared in the session, read from CashierAccountSessionDeclarationProvider; zero
        /// for an open session.
        /// </summary>
        public decimal Declared { get; set; }

        /// <summary>
        /// Declared minus Amount, so a negative value means less was declared than the session
        /// balance; zero for open sessions.
        /// </summary>
        public decimal Difference { get; set; }
    }

    #endregion

    public partial class CashierManagementViewModel : ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// A single provider instance is reused for every filter query and for reloading a session
        /// by Id before an event is raised.
        /// </summary>
        private CashierAccountSessionProvider _cashierAccountProvider = new CashierAccountSessionProvider();

        private CashierAccountGrid _selectedCashierSession;

        /// <summary>
        /// Only mirrors the chosen pair; the queries read _filterSelectedId, which both
        /// FilterSelected and FilterSelectedId write.
        /// </summary>
        private KeyValuePair<SessionFilterParameters, string> _filterSelected = new KeyValuePair<SessionFilterParameters, string>();

        private int? _filterSelectedId;

        private UserBE _userSelected;

        private int? _userSelectedId;

        private BusinessAccount _businessAccountSelected;

        private int? _businessAccountSelectedId;

        private MenuGroups _menu;

        /// <summary>
        /// Fixed in the constructor; when false, CanEditDeclaredValuesInCashier skips the
        /// action-permission check entirely.
        /// </summary>
        private readonly bool _shouldValidatePermission;

        /// <summary>
        /// Permission used to validate if the action can be executed.
        /// </summary>
        private readonly string _permissionToValidate = SolroMex.IsGC ? "xdRetail_editCashierDeclaredInSession" : "xdpos_operations_editcashierdeclaredinsession";


        #endregion

        #region Properties

        public List<CashierAccountGrid> CashierSessionCollection { get; set; }

        public CashierAccountGrid SelectedCashierSession
        {
            get { return _selectedCashierSession; }
            // Every assignment, null included, runs UpdatePermissions right after the row is
            // stored.
            set
            {
                _selectedCashierSession = value;
                UpdatePermissions();
            }
        }

        public List<Column> CashierSessionColumns { get; set; }

        public bool CanEditDeclaredValuesInSession { get; set; }

        public bool CanPrintSession { get; set; }

        public bool CanCloseSession { get; set; }

        public List<SessionFilterParameters> SessionFilterParameter { get; set; }

        public List<KeyValuePair<SessionFilterParameters, string>> FilterCollection { get; set; }

        public KeyValuePair<SessionFilterParameters, string> FilterSelected
        {
            get { return _filterSelected; }
            // Writes the id field directly instead of going through FilterSelectedId, so choosing
            // a filter this way neither reloads the grid nor raises the
            // IsDate/IsUser/IsAccount/IsSessionId/IsOpenSession notifications.
            set { _filterSelected = value; _filterSelectedId = (int)_filterSelected.Key; }
        }

        public int FilterSelectedId
        {
            // When no filter has been chosen yet, this stores and returns 0. The query switches
            // then cast that 0 to SessionFilterParameters.
            get { return (_filterSelectedId ??= default(int)); }
            set
            {
                // The field must be set before ChangeFilter, which reads FilterSelectedId to pick
                // the query. The Is… notifications come afterwards so the view shows the inputs
                // that match the new filter.
                _filterSelectedId = value;
                ChangeFilter();
                RaisePropertyChanged("IsDate");
                RaisePropertyChanged("IsUser");
                RaisePropertyChanged("IsAccount");
                RaisePropertyChanged("IsSessionId");
                RaisePropertyChanged("IsOpenSession");
            }
        }

        public List<UserBE> UsersList { get; set; }

        public UserBE UserSelected
        {
            get { return _userSelected; }
            // A null user leaves _userSelectedId null, so the next read of UserSelectedId falls
            // back to the first entry of UsersList.
            set { _userSelected = value; _userSelectedId = _userSelected?.Id; }
        }

        public int UserSelectedId
        {
            // Falls back to the first user's Id and keeps it. First throws
            // InvalidOperationException when UsersList is empty.
            get { return (_userSelectedId ??= UsersList.First().Id); }
            set
            {
                _userSelectedId = value;
                // Reloads only while a user filter is active. Under any other filter, or while the
                // field is still null, the id is just stored.
                if (_filterSelectedId == (int)SessionFilterParameters.OpenUser ||
                    _filterSelectedId == (int)SessionFilterParameters.CloseUser)
                    FindSessionByUserOrAccount();
            }
        }

        public List<BusinessAccount> BusinessAccountList { get; set; }

        public BusinessAccount BusinessAccountSelected
        {
            get { return _businessAccountSelected; }
            // A null account leaves the id null, and BusinessAccountSelectedId then falls back to
            // the first account in the list.
            set { _businessAccountSelected = value; _businessAccountSelectedId = _businessAccountSelected?.Id; }
        }

        public int BusinessAccountSelectedId
        {
            // Same fallback as UserSelectedId: the first account's Id is stored. An empty
            // BusinessAccountList makes First throw InvalidOperationException.
            get { return (_businessAccountSelectedId ??= BusinessAccountList.First().Id); }
            set
            {
                _businessAccountSelectedId = value;
                // Only the BusinessAccount filter triggers a reload here; otherwise the id waits
                // for the next search.
                if (_filterSelectedId == (int)SessionFilterParameters.BusinessAccount)
                    FindSessionByUserOrAccount();
            }
        }

        /// <summary>
        /// Range used by the OpenDate and CloseDate filters. Both ends start as the moment the view
        /// model is constructed.
        /// </summary>
        public DateTime IniDate { get; set; }

        public DateTime FinDate { get; set; }

        /// <summary>
        /// Read only by the SessionId filter; it has no setter logic, so changing it does not
        /// reload anything by itself.
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Binding de propriedade que altera a visibilidade dos campos de filtro, quando a data está selecionada.
        /// </summary>
        public bool IsDate
        {
            get
            {
                // All Is… properties read FilterSelectedId, so evaluating any of them before a
                // filter is chosen also fixes the field at 0.
                return FilterSelectedId == (int)SessionFilterParameters.CloseDate ||
                       FilterSelectedId == (int)SessionFilterParameters.OpenDate;
            }
        }

        /// <summary>
        /// Binding de propriedade que altera a visibilidade dos campos de filtro, quando o usuário está selecionado.
        /// </summary>
        public bool IsUser
        {
            get
            {
                return FilterSelectedId == (int)SessionFilterParameters.OpenUser ||
                       FilterSelectedId == (int)SessionFilterParameters.CloseUser;
            }
        }

        /// <summary>
        /// Binding de propriedade que altera a visibilidade dos campos de filtro, quando a conta está selecionada.
        /// </summary>
        public bool IsAccount
        {
            get { return FilterSelectedId == (int)SessionFilterParameters.BusinessAccount; }
        }

        /// <summary>
        /// Binding de propriedade que altera a visibilidade dos campos de filtro, quando o ID da sessão está selecionado.
        /// </summary>
        public bool IsSessionId
        {
            get { return FilterSelectedId == (int)SessionFilterParameters.SessionId; }
        }
        
        /// <summary>
        /// Binding de propriedade que altera a visibilidade dos campos de filtro, quando Sessões Abertas está selecionado.
        /// </summary>
        public bool IsOpenSession
        {
            get { return FilterSelectedId == (int)SessionFilterParameters.OpenSession; }
        }
        
        #endregion

        #region Override

        public override Type ModelType
        {
            // Grid rows are of type CashierAccountGrid, not the provider's CashierAccountSession
            // entity.
            get { return typeof(CashierAccountGrid); }
        }

        public override string Title
        {
            get { return Language.Translate(47129);/*Cashier Management*/ }
        }

        public override MenuGroups Menu
        {
            get
            {
                // Built lazily on first read and reused afterwards, so the menu buttons are
                // created once per view model.
                if (_menu == null)
                    CreateMenu();

                return _menu;
            }
        }
        #endregion

        #region Override Unused
        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return null; }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each command is assigned a DelegateCommand in the constructor; the setters exist only
        /// for binding.
        /// </summary>
        public ICommand<CommandParameter> ListMovementsCommand { get; set; }
        public ICommand<CommandParameter> PrintSessionCommand { get; set; }
        public ICommand<CommandParameter> EditDeclaredValuesInSessionCommand { get; set; }
        public ICommand<CommandParameter> AlterFilterCommand { get; set; }
        public ICommand<CommandParameter> FindSessionByDateOrIdCommand { get; set; }
        public ICommand<CommandParameter> FindSessionByUserOrAccountCommand { get; set; }
        public ICommand<CommandParameter> ChangeItemSelectedInGrid { get; set; }
        public ICommand<CommandParameter> CloseSessionCommand { get; set; }
        public ICommand<CommandParameter> OpenSessionCommand { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Every event below is raised only when a handler is attached. With no handler, the
        /// matching action does nothing once its checks pass.
        /// </summary>
        public event EventHandler<CashierSessionEventArgs> ShowMovementListRequest;
        public event EventHandler<CashierSessionEventArgs> PrintCashierSessionRequest;
        public event EventHandler<CashierSessionEventArgs> EditDeclaredValuesInSessionRequest;
        public event EventHandler<CashierSessionEventArgs> CloseSessionRequest;
        public event EventHandler<EventArgs> OpenSessionRequest;
        public event EventHandler<AlterFilterEventArgs> AlterFilterRequest;

        #endregion

        #region ctor

        public CashierManagementViewModel() : this(false) { }

        public CashierManagementViewModel(bool isRetail)
        {
            // Permission checks are skipped only when isRetail is false and SolroMex.IsGC is true.
            // The parameterless constructor passes false.
            _shouldValidatePermission = isRetail || !SolroMex.IsGC;
            // Before any filter is chosen, the first rows come from the same call the OpenDate
            // filter makes, with the current time as both ends of the range.
            CashierSessionCollection = BuildCollectionGrid(_cashierAccountProvider.GetAllByDate(DateTime.Now, DateTime.Now));

            IniDate = DateTime.Now;
            FinDate = DateTime.Now;
            CreateFilterParameters();
            // Runs while no row is selected and before the columns and commands are created.
            UpdatePermissions();

            // Each Column's first argument matches a CashierAccountGrid property name. The three
            // money columns use AmountCellTemplateAttribute with IsPrice set.
            CashierSessionColumns = new List<Column>
            {
                new Column("Id", Language.Translate(46935), true) { PropertyType = typeof(int)},
                new Column("CashierAccountId", Language.Translate(46408), true) { PropertyType = typeof(int), CellTemplateAttribute = new BusinessAccountCellTemplateAttribute() },
                new Column("StartDate", Language.Translate(45458), true) { PropertyType = typeof (DateTime)},
                new Column("EndDate", Language.Translate(37506), true) { PropertyType = typeof(DateTime)},
                new Column("OpenUserId", Language.Translate(46936), true) { PropertyType = typeof(int), CellTemplateAttribute = new SalesmansCellTemplateAttribute() },
                new Column("CloseUserId", Language.Translate(46937), true) { PropertyType = typeof(int), CellTemplateAttribute = new SalesmansCellTemplateAttribute() },
                new Column("Amount", Language.Translate(46940), true) { PropertyType = typeof(decimal), CellTemplateAttribute = new AmountCellTemplateAttribute{IsPrice = true}},
                new Column("Declared", Language.Translate(46457), true) { PropertyType = typeof(decimal), CellTemplateAttribute = new AmountCellTemplateAttribute{IsPrice = true}},
                new Column("Difference", Language.Translate(5052), true) { PropertyType = typeof(decimal), CellTemplateAttribute = new AmountCellTemplateAttribute{IsPrice = true}}
            };

            #region Commands Definition

            // ListMovements, AlterFilter and both search commands ignore their parameter. Print,
            // edit, close and open receive it but never read it.
            ListMovementsCommand = new DelegateCommand<CommandParameter>("ListMovementsCommand",
                a => ShowMovementsList());

            PrintSessionCommand = new DelegateCommand<CommandParameter>("PrintSessionCommand", PrintCashierSession);

            EditDeclaredValuesInSessionCommand = new DelegateCommand<CommandParameter>(
                "EditDeclaredValuesInSessionCommand", EditDeclaredValuesInSession);

            AlterFilterCommand = new DelegateCommand<CommandParameter>("AlterFilterCommand", a => ChangeFilter());

            FindSessionByDateOrIdCommand = new DelegateCommand<CommandParameter>("FindSessionByDateOrIdCommand",
                a => FindSessionByDateOrId());

            FindSessionByUserOrAccountCommand = new DelegateCommand<CommandParameter>(
                "FindSessionByUserOrAccountCommand", a => FindSessionByUserOrAccount());

            // Changing the row in the grid reruns UpdatePermissions through this command, in
            // addition to the SelectedCashierSession setter.
            ChangeItemSelectedInGrid = new DelegateCommand<CommandParameter>("ChangeItemSelectedInGrid",
                a => UpdatePermissions());

            CloseSessionCommand = new DelegateCommand<CommandParameter>("CloseSessionCommand", CloseSession);

            OpenSessionCommand = new DelegateCommand<CommandParameter>("OpenSessionCommand", OpenSession);

            #endregion

            // Set after the commands. UserSelected goes through its setter, so _userSelectedId
            // gets the first employee's Id, or stays null for an empty list.
            UsersList = GlobalVars.GlobalListEmployee;
            UserSelected = UsersList.FirstOrDefault();

            // Only non-null accounts whose Type equals 1 are offered. An empty result leaves
            // BusinessAccountSelected and its id null.
            var accountList = GlobalVars.GlobalListBusinessAccount.Where(x => x != null && x.Type == 1).ToList();
            
            BusinessAccountList = accountList;
            BusinessAccountSelected = accountList.FirstOrDefault();
        }

        #endregion

        #region Functions

        /// <summary>
        /// The menu options are builded here.
        /// </summary>
        private void CreateMenu()
        {
            // Builds one "general" group holding four sub-groups, added in this order: print,
            // open/close session, edit declared values and close view.
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(47190); //Cashier Account

            var general = new MenuGroup("general", Language.Translate(47129)/*Cashier Management*/);

            var printSession = new MenuGroup("printSession", Language.Translate(46951));
            // The third argument, "printSession", is the same text CanExecute matches to return
            // CanPrintSession.
            printSession.Items.Add(CreateMenuButton("PrintSessionCommand", 
                Language.Translate(46951)/*Print Session*/, 
                "printSession", 
                "16x16/print_preview.png", 
                "32x32/print_preview.png", 
                PrintCashierSession));

            var closeSession = new MenuGroup("closeSession", Language.Translate(20397)/*Session*/);
            // "openSession" has no case in CanExecute, so that check returns true for this button.
            closeSession.Items.Add(CreateMenuButton("OpenSessionCommand",
                Language.Translate(47317)/*Open Session*/, 
                "openSession",
                "16x16/document-save.png",
                "32x32/document-save.png", 
                OpenSession));
            // "closeSession" is matched in CanExecute against CanCloseSession.
            closeSession.Items.Add(CreateMenuButton("CloseSessionCommand",
                Language.Translate(47187)/*Close Session*/, 
                "closeSession",
                "16x16/document-save.png",
                "32x32/document-save.png",
                CloseSession));

            var editDeclaredValuesInSession = new MenuGroup("editDeclaredValuesInSession", Language.Translate(46952));
            // "editDeclaredValuesInSession" is matched in CanExecute against
            // CanEditDeclaredValuesInSession; the click still runs the full checks in
            // EditDeclaredValuesInSession.
            editDeclaredValuesInSession.Items.Add(CreateMenuButton("EditDeclaredValuesInSessionCommand",
                Language.Translate(46952)/*Edit Declared Values in Session*/, 
                "editDeclaredValuesInSession",
                "16x16/document-edit.png",
                "32x32/document-edit.png", 
                EditDeclaredValuesInSession));

            var close = new MenuGroup("Close", Language.Translate(34326));
            // Empty caption; this button only asks for the view to close, through CloseView.
            close.Items.Add(CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            general.Items.Add(printSession);
            general.Items.Add(closeSession);
            general.Items.Add(editDeclaredValuesInSession);
            general.Items.Add(close);

            _menu.Items.Add(general);
        }        
        
        /// <summary>
        /// Function that builds de Collection of CashierAccountGrid type and returns it.
        /// </summary>
        /// <param name="listSessions">Collection of CashierAccountSession used to build the new CashierAccountGrid type collection.</param>
        /// <returns>The CashierAccountGrid(type used to wirte the grid) collection.</returns>
        private List<CashierAccountGrid> BuildCollectionGrid(List<CashierAccountSession> listSessions)
        {
            // Rows keep the provider's order, and an empty session list gives an empty grid.
            var cashierAccountGridList = new List<CashierAccountGrid>();

            foreach (var cashierAccountSession in listSessions)
            {
                // One declared-total lookup is made per session. It runs even for open sessions,
                // whose declared value is then replaced by zero.
                var totalDeclared = new CashierAccountSessionDeclarationProvider()
                    .GetTotalDeclaredInSession(cashierAccountSession.Guid);

                // For a closed session with Balance 100.00 and 95.00 declared, the row gets Amount
                // 100.00, Declared 95.00 and Difference -5.00. While EndDate is null, all three
                // are zero.
                var cashierAccountGrid = new CashierAccountGrid
                {
                    Id = cashierAccountSession.Id,
                    CashierAccountId = cashierAccountSession.CashierAccountId,
                    StartDate = cashierAccountSession.StartDate,
                    EndDate = cashierAccountSession.EndDate,
                    OpenUserId = cashierAccountSession.OpenSalesmanId,
                    CloseUserId = cashierAccountSession.CloseSalesmanId,
                    Amount = cashierAccountSession.EndDate == null ? decimal.Zero : cashierAccountSession.Balance,
                    Declared = cashierAccountSession.EndDate == null ? decimal.Zero : totalDeclared,
                    Difference = cashierAccountSession.EndDate == null ? decimal.Zero : totalDeclared - cashierAccountSession.Balance
                };

                cashierAccountGridList.Add(cashierAccountGrid);
            }
            return cashierAccountGridList;
        }        
        
        /// <summary>
        /// Function that search the list of CahierAccountSession by the parameters set at the filter.
        /// </summary>
        public void RebuildItensInGrid()
        {
            List<CashierAccountGrid> cagList = null;
            // Covers the same filters as FindSessionByDateOrId, FindSessionByUserOrAccount and the
            // OpenSession branch of ChangeFilter. Unlike them, it neither runs UpdatePermissions
            // nor raises AlterFilterRequest. Any value outside the seven cases throws
            // InvalidOperationException.
            switch ((SessionFilterParameters)FilterSelectedId)
            {
                case SessionFilterParameters.OpenDate:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllByDate(IniDate, FinDate));
                    break;
                case SessionFilterParameters.CloseDate:
                    // The extra true argument is the only difference between the close-date and
                    // open-date queries.
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllByDate(IniDate, FinDate, true));
                    break;
                case SessionFilterParameters.SessionId:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllBySessionId(SessionId));
                    break;
                case SessionFilterParameters.OpenUser:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllBySalesmanId(UserSelectedId));
                    break;
                case SessionFilterParameters.CloseUser:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllBySalesmanId(UserSelectedId, true));
                    break;
                case SessionFilterParameters.BusinessAccount:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllByCashierAccountId(BusinessAccountSelectedId));
                    break;
                case SessionFilterParameters.OpenSession:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllOpenSession());
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // The list is replaced as a whole and then announced by name, rather than being
            // changed in place.
            CashierSessionCollection = cagList;
            RaisePropertyChanged("CashierSessionCollection");
        }

        /// <summary>
        /// Function that creates all the Parameters avaible to use to filter the sessions.
        /// </summary>
        private void CreateFilterParameters()
        {
            // Adds one entry per enum value, in the order Enum.GetValues returns them, with
            // EnumTypeConverter's display name as the text.
            var enumConverter = new EnumTypeConverter(typeof(SessionFilterParameters));
            FilterCollection = new List<KeyValuePair<SessionFilterParameters, string>>();
            foreach (var en in Enum.GetValues(typeof(SessionFilterParameters)))
                FilterCollection.Add(new KeyValuePair<SessionFilterParameters, string>((SessionFilterParameters)en,
                    enumConverter.GetDisplayName(en)));
        }

        /// <summary>
        /// Raises change notifications for the listed properties only. CanCloseSession, SessionId
        /// and the Is… properties are not among them.
        /// </summary>
        public void RaiseAll()
        {
            RaisePropertyChanged("CashierSessionColumns");
            RaisePropertyChanged("SelectedCashierSession");
            RaisePropertyChanged("CashierSessionCollection");
            RaisePropertyChanged("CanEditDeclaredValuesInSession");
            RaisePropertyChanged("CanPrintSession");
            RaisePropertyChanged("FilterCollection");
            RaisePropertyChanged("FilterSelected");
            RaisePropertyChanged("UsersList");
            RaisePropertyChanged("UserSelected");
            RaisePropertyChanged("BusinessAccountList");
            RaisePropertyChanged("BusinessAccountSelected");
            RaisePropertyChanged("IniDate");
            RaisePropertyChanged("FinDate");
        }

        #region Grid Filtering

        private void FindSessionByUserOrAccount()
        {
            List<CashierAccountGrid> cagList = null;
            // Accepts only the user and account filters. ChangeFilter and the two Id setters call
            // it just for those; any other filter throws InvalidOperationException.
            switch ((SessionFilterParameters)FilterSelectedId)
            {
                case SessionFilterParameters.OpenUser:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllBySalesmanId(UserSelectedId));
                    break;
                case SessionFilterParameters.CloseUser:
                    // Uses the same user id as OpenUser; the true argument is the only difference.
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllBySalesmanId(UserSelectedId, true));
                    break;
                case SessionFilterParameters.BusinessAccount:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllByCashierAccountId(BusinessAccountSelectedId));
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // The rows are replaced before UpdatePermissions runs, and the notification comes
            // last.
            CashierSessionCollection = cagList;
            UpdatePermissions();
            RaisePropertyChanged("CashierSessionCollection");
        }

        /// <summary>
        /// Public and bound to FindSessionByDateOrIdCommand. IniDate, FinDate and SessionId are
        /// plain auto-properties, so this command is how a changed date range or id is applied.
        /// </summary>
        public void FindSessionByDateOrId()
        {
            List<CashierAccountGrid> cagList = null;
            // Only the two date filters and SessionId are accepted; any other filter throws
            // InvalidOperationException.
            switch ((SessionFilterParameters)FilterSelectedId)
            {
                case SessionFilterParameters.OpenDate:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllByDate(IniDate, FinDate));
                    break;
                case SessionFilterParameters.CloseDate:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllByDate(IniDate, FinDate, true));
                    break;
                case SessionFilterParameters.SessionId:
                    cagList = BuildCollectionGrid(_cashierAccountProvider.GetAllBySessionId(SessionId));
                    break;
                default:
                    throw new InvalidOperationException();
            }

            CashierSessionCollection = cagList;
            UpdatePermissions();
            RaisePropertyChanged("CashierSessionCollection");
        }

        #endregion

        public void ShowMovementsList()
        {
            // Without a selected row, the user gets a message and no event is raised.
            if (SelectedCashierSession == null)
            {
                MessageDispatcher.Show(Language.Translate(46491)/*You must Select a Session to Show a Session List.*/,
                                    Language.Translate(63), MessageButton.OK, MessageImage.Exclamation);
                return;
            }

            // Reloads the session by the row's Id, so handlers receive the provider's entity
            // rather than the grid row.
            var csea = new CashierSessionEventArgs(_cashierAccountProvider.Get(SelectedCashierSession.Id));

            if (ShowMovementListRequest != null)
                ShowMovementListRequest(this, csea);
        }

        public void PrintCashierSession(CommandParameter commandParameter)
        {
            if (SelectedCashierSession == null)
            {
                MessageDispatcher.Show(Language.Translate(46941)/*To print a session, you must select one session in the grid.*/,
                                    Language.Translate(63), MessageButton.OK, MessageImage.Exclamation);
                return;
            }

            // Same reload as the movements list: the print handler gets a freshly read
            // CashierAccountSession.
            var csea = new CashierSessionEventArgs(_cashierAccountProvider.Get(SelectedCashierSession.Id));

            if (PrintCashierSessionRequest != null)
                PrintCashierSessionRequest(this, csea);
        }

        public void EditDeclaredValuesInSession(CommandParameter commandParameter)
        {
            // CanEditDeclaredValuesInCashier always returns a new response, so this reads its
            // Success. A failed check shows its error and returns before SelectedCashierSession.Id
            // is read.
            var fr = CanEditDeclaredValuesInCashier();

            if (fr != null && !fr.Success)
            {
                MessageDispatcher.Show(fr.GetErrorMessage(), Language.Translate(63), MessageButton.OK, MessageImage.Exclamation);
                return;
            }

            var csea = new CashierSessionEventArgs(_cashierAccountProvider.Get(SelectedCashierSession.Id));

            if (EditDeclaredValuesInSessionRequest != null)
                EditDeclaredValuesInSessionRequest(this, csea);
        }

        public FunctionResponse CanEditDeclaredValuesInCashier()
        {
            var fr = new FunctionResponse
            {
                CanShowErrorMessage = true
            };

            // The default business account is resolved before any selection check, so this lookup
            // runs on every call, even when no row is selected.
            var defaultBankConfig = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = new TerminalProvider().Get(IniFile.Terminal)
            };

            var businessAccount =
                new DefaultBusinessAccountGetter(new BusinessAccountProvider()).GetDefaultBusinessAccount(defaultBankConfig);

            // Checks run in a fixed order and stop at the first failure, so at most one error is
            // appended: no selection, then a session still open, then a missing action permission,
            // then an account mismatch.
            if (SelectedCashierSession == null)
            {
                fr.AppendError(Language.Translate(46941)/*To print a session, you must select one session in the grid.*/);
            }
            else if (!SelectedCashierSession.EndDate.HasValue)
            {
                fr.AppendError(Language.Translate(46942)/*You can only edit values on closed Cashier Sessions.*/);
            }
            else if (_shouldValidatePermission && !SystemSettings.CurrentUser.CheckActionPermission(_permissionToValidate))
            {
                fr.AppendError(Language.Translate(46944)/*You cannot edit values on a closed Cashier Session.*/);
            }
            else if (businessAccount != null && businessAccount.Id != SelectedCashierSession.CashierAccountId)
            {
                // The mismatch rule applies only when a default business account was found. With
                // none, a closed session that passes the permission check is accepted.
                fr.AppendError(Language.Translate(46945)/*Session with inconsistence between accounts.*/);
            }

            return fr;
        }

        /// <summary>
        /// Called when SessionId or Filter values are changed.
        /// </summary>
        private void ChangeFilter()
        {
            // The three branches test different filters, so at most one query runs. Only this
            // OpenSession branch builds the rows inline.
            if (FilterSelectedId == (int) SessionFilterParameters.OpenSession)
            {
                CashierSessionCollection = BuildCollectionGrid(_cashierAccountProvider.GetAllOpenSession());
                UpdatePermissions();
                RaisePropertyChanged("CashierSessionCollection");
            }

            if (FilterSelectedId == (int)SessionFilterParameters.OpenDate ||
                FilterSelectedId == (int)SessionFilterParameters.CloseDate ||
                FilterSelectedId == (int)SessionFilterParameters.SessionId)
                FindSessionByDateOrId();

            if (FilterSelectedId == (int)SessionFilterParameters.OpenUser ||
                FilterSelectedId == (int)SessionFilterParameters.CloseUser ||
                FilterSelectedId == (int)SessionFilterParameters.BusinessAccount)
                FindSessionByUserOrAccount();

            // Raised for every filter value, including a value that none of the branches above
            // handled.
            var af = new AlterFilterEventArgs((SessionFilterParameters)FilterSelectedId);

            if (AlterFilterRequest != null)
                AlterFilterRequest(this, af);
        }

        private void CloseSession(CommandParameter commandParameter)
        {
            // Same pattern as the edit action: show the first error and stop, otherwise raise
            // CloseSessionRequest with the session reloaded by Id.
            var fr = CanCloseCashierSession();

            if (fr != null && !fr.Success)
            {
                MessageDispatcher.Show(fr.GetErrorMessage(), Language.Translate(63), MessageButton.OK, MessageImage.Exclamation);
                return;
            }

            var csea = new CashierSessionEventArgs(
                _cashierAccountProvider.Get(SelectedCashierSession.Id));

            if (CloseSessionRequest != null)
                CloseSessionRequest(this, csea);
        }

        private void OpenSession(CommandParameter commandParameter)
        {
            // No checks here; opening does not depend on the grid selection.
            if (OpenSessionRequest != null)
                OpenSessionRequest(this, new EventArgs());
        }

        /// <summary>
        /// Allows a close only for a selected row whose EndDate is still null. In the other two
        /// cases, a response holding one error is returned at once.
        /// </summary>
        private FunctionResponse CanCloseCashierSession()
        {
            var fr = new FunctionResponse
            {
                CanShowErrorMessage = true
            };
            if (SelectedCashierSession == null)
            {
                fr.AppendError(Language.Translate(46941)/*To print a session, you must select one session in the grid.*/);
                return fr;
            }

            if (SelectedCashierSession.EndDate != null)
            {
                fr.AppendError(Language.Translate(47188)/*This session is already closed.*/);
                return fr;
            }

            // No error has been appended on this path, which is the response for a session that
            // may be closed.
            return fr;
        }

        #endregion

        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter is always allowed, and so is any action text not listed in the
            // switch.
            if (param == null) return true;

            // These action texts are the third arguments given to CreateMenuButton in CreateMenu.
            switch (param.Action)
            {
                case "printSession":
                    return CanPrintSession;
                case "closeSession":
                    return CanCloseSession;
                case "editDeclaredValuesInSession":
                    return CanEditDeclaredValuesInSession;
            }
            return true;
        }

        /// <summary>
        /// Used only by the menu's close button.
        /// </summary>
        private void CloseView(CommandParameter param) { RaiseViewClosureRequest(); }
    }
}
